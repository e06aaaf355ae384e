/*
 * Writes 0x11 to register 107, which has no EnumRegusterAddress member, on a slave. Handle returns
 * an empty string.
 */
namespace StepMotors.Cmd
{
    public class SetOriginRegressionTypeCmd : WriteSingleRegistersCmd<string>
    {
        public SetOriginRegressionTypeCmd(byte slaveAddress) : base(slaveAddress, 107, 8, 0x11)
        {
        }

        public override string Handle(byte[] buf)
        {
            return "";
        }

    }
}
