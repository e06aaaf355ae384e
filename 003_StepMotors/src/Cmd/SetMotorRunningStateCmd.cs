/*
 * Writes a caller-supplied short to the motor running-state register, 81, on a slave. Handle
 * returns an empty string and ignores the reply.
 */
namespace StepMotors.Cmd
{
    public class SetMotorRunningStateCmd : WriteSingleRegistersCmd<string>
    {
        public SetMotorRunningStateCmd(byte slaveAddress, short value) : base(slaveAddress, (short)EnumRegusterAddress.TYPE_MOTOR_RUNNING_STATE, 8, value)
        {
        }

        public override string Handle(byte[] buf)
        {
            return "";
        }
    }
}
