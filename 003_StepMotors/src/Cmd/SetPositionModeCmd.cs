/*
 * Writes 0x01 to the run-mode register, 57, which is the value SetRunModeCmd sends for
 * PositionMode. Handle returns an empty string.
 */
namespace StepMotors.Cmd
{
    public class SetPositionModeCmd : WriteSingleRegistersCmd<string>
    {
        public SetPositionModeCmd(byte slaveAddress) : base(slaveAddress, (short)EnumRegusterAddress.TYPE_RUN_MODE, 8, 0x01)
        {
        }

        public override string Handle(byte[] buf)
        {
            return "";
        }

    }
}
