/*
 * Reads two input registers with function 0x04; reply bytes 3–6 become the current speed.
 */
namespace StepMotors.Cmd
{
	public class GetCurrentRunSpeedCmd:ReadInputRegistersCmd<int>
    {
			public GetCurrentRunSpeedCmd(byte slaveAddress) : base(slaveAddress, (short)EnumRegusterAddress.TYPE_CURRENT_RUN_SPEED, 2, 9) {
			}

			 public override int Handle(byte[] buf) {
				return buf.ToInt32(false, 3);
			}


    }
}
