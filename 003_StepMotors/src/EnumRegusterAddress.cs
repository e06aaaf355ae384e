/*
 * Names the register addresses that the command classes cast to short and pass to their write base
 * classes.
 */
namespace StepMotors
{
    public enum EnumRegusterAddress
    {
        TYPE_SLAVE_ADDRESS = 0,
        TYPE_SUBDIVISION = 26,
        TYPE_CURRENT_RUN_SPEED = 35,
        TYPE_RUN_MODE = 57,
        TYPE_MOTOR_RUNNING_STATE = 81,
        TYPE_MOTOR_DIRECTION = 82,
        /// <summary>
        /// From 83 to 103 the addresses step by two. Of these, the commands write int values to 83,
        /// 85, 91 and 93 through the multiple-register base.
        /// </summary>
        TYPE_TARGET_POSITION = 83,
        TYPE_TARGET_SPEED = 85,
        TYPE_MAX_SPEED = 91,
        TYPE_MIN_SPEED = 93,
        TYPE_ACCELERATION = 95,
        TYPE_DECELERATION = 97,
        TYPE_MAX_ACCELERATION = 99,
        TYPE_MAX_DECELERATION = 101,
        TYPE_STOP_DECELERATION = 103,
        TYPE_FIND_ORIGIN_SPEED = 108,
        TYPE_APPROACHING_ORIGIN_SPEED = 110,
        TYPE_MOTOR_POSITION = 33
    }
}
