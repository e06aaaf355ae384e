/*
 * Writes an int find-origin speed to register 108 on a slave through the multiple-register base.
 * Handle returns an empty string.
 */
namespace StepMotors.Cmd
{
    public class SetFindOriginSpeed : WriteMultipleRegistersCmd<string>
    {
        public SetFindOriginSpeed(byte slaveAddress, int value) : base(slaveAddress, (short)EnumRegusterAddress.TYPE_FIND_ORIGIN_SPEED, 0x02, 8, value, 4)
        {
        }

        public override string Handle(byte[] buf)
        {
            return "";
        }
    }
}
