/*
 * Writes an int target speed to register 85 on a slave through the multiple-register base. Handle
 * returns an empty string.
 */
namespace StepMotors.Cmd
{
    public class SetTargetSpeedCmd : WriteMultipleRegistersCmd<string>
    {
        public SetTargetSpeedCmd(byte slaveAddress, int value) : base(slaveAddress, (short)EnumRegusterAddress.TYPE_TARGET_SPEED, 2, 8, value, 4)
        {
        }

        public override string Handle(byte[] buf)
        {
            return "";
        }
    }
}
