/*
 * Reads two input registers with function 0x04; reply bytes 3–6 become the returned address value.
 */
namespace StepMotors.Cmd
{
	public class GetSlaveAddressCmd:ReadInputRegistersCmd<int>
    {
			public GetSlaveAddressCmd(byte slaveAddress) : base(slaveAddress, (short)EnumRegusterAddress.TYPE_SLAVE_ADDRESS, 2, 9) {
			}

			 public override int Handle(byte[] buf) {
				return buf.ToInt32(false, 3);
			}


    }
}
