/*
 * Writes a caller-supplied short to the subdivision register, 26, on a slave. Handle ignores the
 * reply and returns an empty string.
 */
namespace StepMotors.Cmd
{
    public class SetSubdivisionCmd : WriteSingleRegistersCmd<string>
    {
        public SetSubdivisionCmd(byte slaveAddress, short value) : base(slaveAddress, (short)EnumRegusterAddress.TYPE_SUBDIVISION, 8, value)
        {
        }

        public override string Handle(byte[] buf)
        {
            return "";
        }
    }
}
