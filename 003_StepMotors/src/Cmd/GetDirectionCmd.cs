/*
 * Reads two holding registers; true only when data byte 4, the first register's low byte, is 1.
 */
namespace StepMotors.Cmd
{
	public class GetDirectionCmd:ReadHoldingRegistersCmd<bool>
    {
			public GetDirectionCmd(byte slaveAddress) : base(slaveAddress, (short)EnumRegusterAddress.TYPE_MOTOR_DIRECTION, 2, 9) {
			}

			 public override bool Handle(byte[] buf) {
				return buf[4] == 1;
			}


    }
}
