/*
 * Reads two holding registers; data bytes 3–6 of the 9-byte reply become the approaching-origin
 * speed.
 */
namespace StepMotors.Cmd
{
	public class GetApproachingOriginSpeedCmd:ReadHoldingRegistersCmd<int>
    {
			public GetApproachingOriginSpeedCmd(byte slaveAddress) : base(slaveAddress, (short)EnumRegusterAddress.TYPE_APPROACHING_ORIGIN_SPEED, 2, 9) {
			}

			 public override int Handle(byte[] buf) {
				return buf.ToInt32(false, 3);
			}


    }
}
