/*
 * Reads two holding registers; the 9-byte reply's data bytes 3–6 become the deceleration int.
 */
namespace StepMotors.Cmd
{
	public class GetDecelerationCmd:ReadHoldingRegistersCmd<int>
    {
			public GetDecelerationCmd(byte slaveAddress) : base(slaveAddress, (short)EnumRegusterAddress.TYPE_DECELERATION, 2, 9) {
			}

			 public override int Handle(byte[] buf) {
				return buf.ToInt32(false, 3);
			}


    }
}
