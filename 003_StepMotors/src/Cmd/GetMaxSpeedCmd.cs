/*
 * Reads two holding registers; the 9-byte reply's data bytes 3–6 become the maximum speed.
 */
namespace StepMotors.Cmd
{
	public class GetMaxSpeedCmd:ReadHoldingRegistersCmd<int>
    {
			public GetMaxSpeedCmd(byte slaveAddress) : base(slaveAddress, (short)EnumRegusterAddress.TYPE_MAX_SPEED, 2, 9) {
			}

			 public override int Handle(byte[] buf) {
				return buf.ToInt32(false, 3);
			}


    }
}
