/*
 * Writes the int into two registers with function 0x10; the 8-byte echo is only header-checked,
 * nothing decoded.
 */
namespace StepMotors.Cmd {
	public class SetApproachingOriginSpeedCmd : WriteMultipleRegistersCmd<string> {
		public SetApproachingOriginSpeedCmd(byte slaveAddress, int value) : base(slaveAddress, (short)EnumRegusterAddress.TYPE_APPROACHING_ORIGIN_SPEED, 2, 8, value, 4) {
		}
		public override string Handle(byte[] buf) {
			return "";
		}

	}

}
