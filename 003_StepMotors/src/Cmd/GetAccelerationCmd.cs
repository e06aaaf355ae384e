/*
 * Reads two holding registers; the 9-byte reply's data bytes 3–6 become the acceleration int.
 */
namespace StepMotors.Cmd
{
	public class GetAccelerationCmd:ReadHoldingRegistersCmd<int>
    {
			public GetAccelerationCmd(byte slaveAddress) : base(slaveAddress, (short)EnumRegusterAddress.TYPE_ACCELERATION, 2, 9) {
			}

			 public override int Handle(byte[] buf) {
				return buf.ToInt32(false, 3);
			}


    }
}
