/*
 * Writes an int minimum speed to register 93 on a slave through the multiple-register base. Handle
 * returns an empty string.
 */
namespace StepMotors.Cmd
{
    public class SetMinSpeedCmd : WriteMultipleRegistersCmd<string>
    {
        public SetMinSpeedCmd(byte slaveAddress, int value) : base(slaveAddress, (short)EnumRegusterAddress.TYPE_MIN_SPEED, 0x02, 8, value, 4)
        {
        }

        public override string Handle(byte[] buf)
        {
            return "";
        }
    }
}
