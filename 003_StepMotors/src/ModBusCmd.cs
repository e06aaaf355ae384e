/*
 * Holds the Modbus RTU request fields that the read and write command bases share, and supplies
 * the checksum and reply-header test they use.
 */
using StepMotors.Enums;

namespace StepMotors
{
	public abstract class ModBusCmd<T>:BaseCmd<T>
    {
			public readonly byte SlaveAddress;
			public readonly byte Code;
			public readonly short RegisterAddress;
			public readonly short RegisterCount;
			

			protected ModBusCmd(byte slaveAddress,byte code, short registerAddress,short registerCount,int receiveLength):base(receiveLength)
			{
				SlaveAddress = slaveAddress;
				Code = code;
				RegisterAddress = registerAddress;
				RegisterCount = registerCount;
				
			}
/// <summary>
/// Computes the standard Modbus CRC-16 (start 0xFFFF, reflected polynomial 0xA001) over every byte
/// except the last two, then stores it low byte first in those two slots, so callers must size
/// frames with two free trailing bytes.
/// </summary>
public void CRC16(byte[] buf) {
				int crc = 0xFFFF;
				int polynomial = 0xA001;


				for (int i = 0; i < buf.Length - 2; i++) {
					crc ^= buf[i];
					for (int j = 0; j < 8; j++) {
						if ((crc & 0x0001) == 1) {
							crc >>= 1;
							crc ^= polynomial;
						} else {
							crc >>= 1;
						}
					}
				}
				buf[buf.Length - 2] = (byte)(crc & 0x00FF);
				buf[buf.Length - 1] = (byte)(crc >> 8);
			}

			 /// <summary>
			 /// Returns an empty string when reply byte 0 matches the address and byte 1 the
			 /// function code; otherwise returns the first mismatch as text.
			 /// </summary>
			 public string VerifyGeneral(byte[] buf, byte slaveAddress, byte code) {
				if (buf[0] != slaveAddress) {
					return $"Wrong response slave address. Expected {slaveAddress}, actual {buf[0]}";
				}
				if (buf[1] != code) {
					return $"Wrong response function code. Expected {code}, actual {buf[1]}";
				}
				return string.Empty;
			}



    }
		
}
