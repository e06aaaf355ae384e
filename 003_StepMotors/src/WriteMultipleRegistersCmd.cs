/*
 * Builds the function 0x10 request that writes one int across consecutive registers; the
 * subclasses shown pass 2 registers and a byte count of 4 to match it. The reply is checked only
 * on address and function code.
 */
using System;

namespace StepMotors
{
	public abstract class WriteMultipleRegistersCmd<T>: ModBusCmd<T>
    {
        private readonly int value;
				private readonly byte byteCount;
				protected WriteMultipleRegistersCmd(byte slaveAddress, short registerAddress, short registerCount, int receiveLength, int value, byte byteCount)
				: base(slaveAddress, 0x10, registerAddress, registerCount, receiveLength) {
				this.value = value;
				this.byteCount = byteCount;
			}
			public override byte[] Send() {
				// 13 bytes: seven header bytes, four value bytes high byte first, then two CRC
				// bytes.
				var frame = new byte[13];
				frame[0] = SlaveAddress;
				frame[1] = Code;
				RegisterAddress.GetBytes(false).CopyTo(frame, 2);
				RegisterCount.GetBytes(false).CopyTo(frame, 4);
				frame[6] = byteCount;
				this.value.GetBytes(false).CopyTo(frame, 7);
				CRC16(frame);
				return frame;
			}

			
			public override string Check(byte[] buf) {
				return VerifyGeneral(buf, SlaveAddress, Code);
			}
    }
		
}
