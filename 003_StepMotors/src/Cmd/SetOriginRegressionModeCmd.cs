/*
 * Writes the fixed value 0x03 to the run-mode register, 57, on a slave. Handle ignores the reply
 * and returns an empty string.
 */
namespace StepMotors.Cmd
{
    public class SetOriginRegressionModeCmd : WriteSingleRegistersCmd<string>
    {
        public SetOriginRegressionModeCmd(byte slaveAddress) : base(slaveAddress, (short)EnumRegusterAddress.TYPE_RUN_MODE, 8, 0x03)
        {
        }

        public override string Handle(byte[] buf)
        {
            return "";
        }
    }
}
