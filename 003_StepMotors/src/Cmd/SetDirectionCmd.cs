/*
 * Writes the motor direction register on a slave: 1 when isPositive is true, 0 otherwise. Handle
 * discards the reply.
 */
namespace StepMotors.Cmd
{
    public class SetDirectionCmd : WriteSingleRegistersCmd<string>
    {
        public SetDirectionCmd(byte slaveAddress, bool isPositive) : base(slaveAddress, (short)EnumRegusterAddress.TYPE_MOTOR_DIRECTION, 8, (short)(isPositive ? 0x01 : 0x00))
        {
        }

        public override string Handle(byte[] buf)
        {
            return "";
        }
    }
}
