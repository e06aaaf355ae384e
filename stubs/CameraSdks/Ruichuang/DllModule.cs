// Stand-in for the Ruichuang GigE camera SDK (DllModule.INS_*): device enumeration and the calls
// RuichuangCamera makes, simulating one NS-615A-GE camera cabled to this machine's first Ethernet
// adapter, beside a camera of another model. It is not the vendor's SDK.
using CameraSdks;
using System;
using System.Linq;
using System.Net;
using System.Net.NetworkInformation;
using System.Net.Sockets;
using System.Runtime.InteropServices;

namespace Cameras.Ruichuang
{
    public enum INS_DeviceType
    {
        GigeDevice = 1,
        UsbDevice = 2,
    }

    /// <summary>
    /// Addresses packed with the first octet in the high byte.
    /// </summary>
    [StructLayout(LayoutKind.Sequential)]
    public struct INS_NetworkConfig
    {
        public uint IP;
        public uint SubnetMask;
        public uint Gateway;
    }

    [StructLayout(LayoutKind.Sequential)]
    public struct INS_GigeDeviceInfo
    {
        public INS_NetworkConfig NetworkConfig;
    }

    [StructLayout(LayoutKind.Sequential)]
    public struct INS_SpecialInfo
    {
        public INS_GigeDeviceInfo Gige;

        public INS_GigeDeviceInfo ToGigeDeviceInfo() => Gige;
    }

    [StructLayout(LayoutKind.Sequential, CharSet = CharSet.Ansi)]
    public struct INS_DeviceInfo
    {
        [MarshalAs(UnmanagedType.ByValTStr, SizeConst = 64)]
        public string ModelName;
        [MarshalAs(UnmanagedType.ByValTStr, SizeConst = 128)]
        public string DeviceName;
        [MarshalAs(UnmanagedType.ByValTStr, SizeConst = 64)]
        public string SerialNumber;
        public INS_SpecialInfo DeviceInfo;
    }

    [StructLayout(LayoutKind.Sequential)]
    public struct INS_DeviceList
    {
        public uint DeviceNum;
        public IntPtr pDevInfo;
    }

    public struct INS_FloatValue
    {
        public float CurValue;
        public float Max;
        public float Min;
    }

    public struct INS_IntValue
    {
        public int CurValue;
        public int Max;
        public int Min;
        public int Inc;
    }

    public struct INS_EnumValue
    {
        public string CurValue;
        public string[] Entries;
    }

    public struct INS_FrameOut
    {
        public byte[] Data;
        public int Width;
        public int Height;
    }

    /// <summary>
    /// Calls return INS_OK (0) on success.
    /// </summary>
    public static class DllModule
    {
        public const int INS_OK = 0, INS_ERROR = -1;

        private static readonly SimulatedCamera camera = new SimulatedCamera("RC20A1077", "NS-615A-GE", 320, 100);
        private static readonly IntPtr handle = new IntPtr(1);
        private static IntPtr devices;

        /// <summary>
        /// The IPv4 address of the adapter the cameras are cabled to: this machine's first Ethernet
        /// adapter with one, unless set.
        /// </summary>
        public static string AdapterAddress { get; set; }

        /// <summary>
        /// In this stub nothing is discovered on the network. A GigE request with an adapter
        /// address lists two fixed cameras placed on that adapter's subnet, any other request gives
        /// an empty list, and only the NS-615A-GE serial can be opened afterwards. The vendor SDK
        /// instead reports the cameras its discovery actually reaches.
        /// </summary>
        public static int INS_EnumDevices(ref INS_DeviceList list, INS_DeviceType type)
        {
            var adapter = NetworkInterface.GetAllNetworkInterfaces().Where(n => n.NetworkInterfaceType == NetworkInterfaceType.Ethernet)
                .SelectMany(n => n.GetIPProperties().UnicastAddresses).FirstOrDefault(a => a.Address.AddressFamily == AddressFamily.InterNetwork);
            var address = AdapterAddress ?? adapter?.Address.ToString();
            var found = type != INS_DeviceType.GigeDevice || address == null ? new INS_DeviceInfo[0] : new[]
            {
                Device("NS-1600B-GE", "RC20B0031", address, 0xC8, adapter),
                Device(camera.Model, camera.SerialNumber, address, 0x66, adapter),
            };
            var size = Marshal.SizeOf<INS_DeviceInfo>();
            Marshal.FreeHGlobal(devices);
            devices = Marshal.AllocHGlobal(size * Math.Max(1, found.Length));
            for (int i = 0; i < found.Length; i++)
            {
                Marshal.StructureToPtr(found[i], devices + i * size, false);
            }
            list.DeviceNum = (uint)found.Length;
            list.pDevInfo = devices;
            return INS_OK;
        }

        /// <summary>
        /// A camera on the adapter's subnet at the given host number.
        /// </summary>
        private static INS_DeviceInfo Device(string model, string serial, string address, uint host, UnicastIPAddressInformation adapter)
        {
            var mask = Pack(adapter?.IPv4Mask ?? IPAddress.Parse("255.255.255.0"));
            return new INS_DeviceInfo
            {
                ModelName = model,
                SerialNumber = serial,
                DeviceName = $"[{model}][{serial}][{address}]",
                DeviceInfo = new INS_SpecialInfo { Gige = new INS_GigeDeviceInfo { NetworkConfig = new INS_NetworkConfig { IP = Pack(IPAddress.Parse(address)) & mask | host, SubnetMask = mask, Gateway = Pack(IPAddress.Parse(address)) & mask | 1 } } },
            };
        }

        private static uint Pack(IPAddress address)
        {
            return (uint)IPAddress.NetworkToHostOrder(BitConverter.ToInt32(address.GetAddressBytes(), 0));
        }

        public static int INS_OpenDeviceBySerialNumber(string serialNumber, out IntPtr device)
        {
            device = serialNumber == camera.SerialNumber && camera.Open() ? handle : IntPtr.Zero;
            return device == handle ? INS_OK : INS_ERROR;
        }

        public static int INS_CloseDevice(IntPtr device)
        {
            if (device != handle)
            {
                return INS_ERROR;
            }
            camera.Close();
            return INS_OK;
        }

        public static int INS_GetFloatValue(IntPtr device, string key, ref INS_FloatValue value)
        {
            return device == handle && camera.GetFloat(key, out value.CurValue, out value.Min, out value.Max) ? INS_OK : INS_ERROR;
        }

        public static int INS_SetFloatValue(IntPtr device, string key, float value)
        {
            return device == handle && camera.SetFloat(key, value) ? INS_OK : INS_ERROR;
        }

        public static int INS_GetIntValue(IntPtr device, string key, ref INS_IntValue value)
        {
            return device == handle && camera.GetInteger(key, out value.CurValue, out value.Min, out value.Max, out value.Inc) ? INS_OK : INS_ERROR;
        }

        public static int INS_SetIntValue(IntPtr device, string key, int value)
        {
            return device == handle && camera.SetInteger(key, value) ? INS_OK : INS_ERROR;
        }

        public static int INS_GetEnumValue(IntPtr device, string key, ref INS_EnumValue value)
        {
            return device == handle && camera.GetEnum(key, out value.CurValue, out value.Entries) ? INS_OK : INS_ERROR;
        }

        public static int INS_SetEnumValue(IntPtr device, string key, string value)
        {
            return device == handle && camera.SetEnum(key, value) ? INS_OK : INS_ERROR;
        }

        public static int INS_ExecuteCommand(IntPtr device, string key)
        {
            return device == handle && camera.Execute(key) ? INS_OK : INS_ERROR;
        }

        public static int INS_StartGrabbing(IntPtr device)
        {
            return device == handle && camera.Start() ? INS_OK : INS_ERROR;
        }

        public static int INS_StopGrabbing(IntPtr device)
        {
            return device == handle && camera.Stop() ? INS_OK : INS_ERROR;
        }

        public static int INS_GetOneFrameTimeout(IntPtr device, ref INS_FrameOut frame, int timeout)
        {
            frame.Data = device == handle ? camera.Frame(timeout, out frame.Width, out frame.Height) : null;
            return frame.Data != null ? INS_OK : INS_ERROR;
        }
    }
}
