/*
 * Reads two holding registers; the 9-byte reply's data bytes 3–6 become the minimum speed.
 */
namespace StepMotors.Cmd
{
	public class GetMinSpeedCmd:ReadHoldingRegistersCmd<int>
    {
			public GetMinSpeedCmd(byte slaveAddress) : base(slaveAddress, (short)EnumRegusterAddress.TYPE_MIN_SPEED, 2, 9) {
			}

			 public override int Handle(byte[] buf) {
				return buf.ToInt32(false, 3);
			}


    }
}
