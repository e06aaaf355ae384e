/*
 * Request side of function 0x03: an 8-byte frame of address, code, start register and count high
 * byte first, then CRC; subclasses decode the reply data.
 */
using System;

namespace StepMotors
{
	public abstract class ReadHoldingRegistersCmd<T>: ModBusCmd<T>
    {
			protected ReadHoldingRegistersCmd(byte slaveAddress, short registerAddress, short registerCount, int receiveLength)
				: base(slaveAddress, 0x03, registerAddress, registerCount, receiveLength) {
			}
			public override byte[] Send() {
				var frame = new byte[8];
				frame[0] = SlaveAddress;
				frame[1] = Code;
				RegisterAddress.GetBytes(false).CopyTo(frame, 2);
				RegisterCount.GetBytes(false).CopyTo(frame, 4);
				CRC16(frame);
				return frame;
			}

			
			public override string Check(byte[] buf) {
				return VerifyGeneral(buf, SlaveAddress, Code);
			}

    }
		
}
