/*
 * Sends 0x06 to the running-state register, 81, through the multiple-register base, unlike
 * SetMotorRunningStateCmd. Handle returns an empty string.
 */
namespace StepMotors.Cmd
{
    public class StopCmd : WriteMultipleRegistersCmd<string>
    {
        public StopCmd(byte slaveAddress) : base(slaveAddress, (short)EnumRegusterAddress.TYPE_MOTOR_RUNNING_STATE, 0x01, 8, 0x06, 2)
        {
        }

        public override string Handle(byte[] buf)
        {
            return "";
        }
    }
}
