/*
 * Reads this machine's network adapters of one NetworkInterfaceType. For each adapter it collects
 * the IPv4 unicast addresses with their masks and the IPv4 gateways, all as strings, and drops
 * IPv6 entries. IPAddress and IPv4Mask are projected from the same filtered list, so index i of
 * one matches index i of the other.
 */
using System.Collections.Generic;
using System.Linq;
using System.Net.NetworkInformation;
using System.Net.Sockets;

namespace Cameras.Tools
{
    /// <summary>
    /// 本机网卡的IPv4地址、掩码、网关
    /// </summary>
    public class IPHandler
    {
        /// <summary>
        /// This machine's adapters of the type; an adapter without an IPv4 gateway lists 0.0.0.0.
        /// </summary>
        public List<SysIPInfo> GetSysIPInfo(NetworkInterfaceType type)
        {
            // Adapters are matched by exact type. An adapter with no IPv4 address still appears,
            // with empty address and mask lists.
            return NetworkInterface.GetAllNetworkInterfaces().Where(n => n.NetworkInterfaceType == type).Select(n =>
            {
                var properties = n.GetIPProperties();
                // Filtered once and reused, so both projections below walk the same order.
                var addresses = properties.UnicastAddresses.Where(a => a.Address.AddressFamily == AddressFamily.InterNetwork).ToList();
                var gateways = properties.GatewayAddresses.Where(g => g.Address.AddressFamily == AddressFamily.InterNetwork).Select(g => g.Address.ToString()).ToList();
                return new SysIPInfo
                {
                    Name = n.Name,
                    IPAddress = addresses.Select(a => a.Address.ToString()).ToList(),
                    IPv4Mask = addresses.Select(a => a.IPv4Mask.ToString()).ToList(),
                    GatewayAddresses = gateways.Count > 0 ? gateways : new List<string> { "0.0.0.0" },
                };
            }).ToList();
        }
    }

    /// <summary>
    /// 网卡信息：地址与掩码一一对应
    /// </summary>
    public class SysIPInfo
    {
        public string Name { get; set; }

        public List<string> IPAddress { get; set; }

        public List<string> IPv4Mask { get; set; }

        public List<string> GatewayAddresses { get; set; }
    }
}
