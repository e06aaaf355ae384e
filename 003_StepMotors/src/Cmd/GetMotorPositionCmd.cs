/*
 * Reads two input registers with function 0x04; reply bytes 3–6 become the position in pulses.
 */
namespace StepMotors.Cmd
{
	public class GetMotorPositionCmd:ReadInputRegistersCmd<int>
    {
			public GetMotorPositionCmd(byte slaveAddress) : base(slaveAddress, (short)EnumRegusterAddress.TYPE_MOTOR_POSITION, 2, 9) {
			}

			 public override int Handle(byte[] buf) {
				return buf.ToInt32(false, 3);
			}


    }
}
