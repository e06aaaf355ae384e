/*
 * Asks for two holding registers but decodes only the first, bytes 3–4, as an unsigned index.
 */
namespace StepMotors.Cmd
{
	public class GetSubdivisionCmd:ReadHoldingRegistersCmd<int>
    {
			public GetSubdivisionCmd(byte slaveAddress) : base(slaveAddress, (short)EnumRegusterAddress.TYPE_SUBDIVISION, 2, 9) {
			}

			 public override int Handle(byte[] buf) {
				return buf.ToUInt16(false, 3);
			}


    }
}
