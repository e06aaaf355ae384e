/*
 * Writes an int target position to register 83 on a slave through the multiple-register base.
 * Handle returns an empty string.
 */
namespace StepMotors.Cmd
{
    public class SetTargetPositionCmd : WriteMultipleRegistersCmd<string>
    {
        public SetTargetPositionCmd(byte slaveAddress, int value) : base(slaveAddress, (short)EnumRegusterAddress.TYPE_TARGET_POSITION, 0x02, 8, value, 4)
        {
        }

        public override string Handle(byte[] buf)
        {
            return "";
        }
    }
}
