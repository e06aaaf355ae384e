/*
 * Writes the run mode as one register on a slave. PositionMode sends 0x01, and any other
 * EnumRunMode value, here SpeedMode, sends 0x02. Handle returns an empty string.
 */
using StepMotors.Enums;

namespace StepMotors.Cmd
{
    public class SetRunModeCmd : WriteSingleRegistersCmd<string>
    {
        public SetRunModeCmd(byte slaveAddress, EnumRunMode runMode) : base(slaveAddress, (short)EnumRegusterAddress.TYPE_RUN_MODE, 8, (runMode == EnumRunMode.PositionMode ? (short)0x01 : (short)0x02))
        {
        }

        public override string Handle(byte[] buf)
        {
            return "";
        }
    }
}
