/*
 * Writes the int as four bytes into two registers; the 8-byte echo is only header-checked.
 */
namespace StepMotors.Cmd
{
	public class SetDecelerationCmd:WriteMultipleRegistersCmd<string>
    {
			public SetDecelerationCmd(byte slaveAddress,int value) : base(slaveAddress, (short)EnumRegusterAddress.TYPE_DECELERATION, 2, 8, value,4) {
			}
			public override string Handle(byte[] buf) {
				return string.Empty;
			}

    }
		
}
