/*
 * Builds the function 0x06 request: address, code, register address and a 16-bit value, each high
 * byte first, then CRC. The register count passed to the base is 0 and never written to the frame.
 */
using System;

namespace StepMotors
{
	public abstract class WriteSingleRegistersCmd<T>: ModBusCmd<T>
    {
			private readonly short value;

			protected WriteSingleRegistersCmd(byte slaveAddress, short registerAddress, int receiveLength, short value)
				: base(slaveAddress, 0x06, registerAddress, 0, receiveLength) {
				this.value = value;
			}
			public override byte[] Send() {
				var frame = new byte[8];
				frame[0] = SlaveAddress;
				frame[1] = Code;
				RegisterAddress.GetBytes(false).CopyTo(frame, 2);
				this.value.GetBytes(false).CopyTo(frame, 4);
				CRC16(frame);
				return frame;
			}

			
			public override string Check(byte[] buf) {
				return VerifyGeneral(buf, SlaveAddress, Code);
			}
    }
		
}
