/*
 * Selects the value SetRunModeCmd writes: PositionMode sends 0x01 and SpeedMode sends 0x02.
 */
namespace StepMotors.Enums
{
    public enum EnumRunMode
    {
        PositionMode,
        SpeedMode
    }
}
