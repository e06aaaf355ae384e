/*
 * Writes an int maximum speed to register 91 on a slave through the multiple-register base. Handle
 * returns string.Empty.
 */
namespace StepMotors.Cmd
{
    public class SetMaxSpeedCmd : WriteMultipleRegistersCmd<string>
    {
        public SetMaxSpeedCmd(byte slaveAddress, int value) : base(slaveAddress, (short)EnumRegusterAddress.TYPE_MAX_SPEED,0x02,8, value,4)
        {
        }

        public override string Handle(byte[] buf)
        {
            return string.Empty;
        }
    }
}
