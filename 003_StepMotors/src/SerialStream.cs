/*
 * Adapts a SerialPort to ICommStream. With a null port it reports nothing available and a timeout
 * of 0, reads return -1, and writes are ignored.
 */
using System;
using System.IO.Ports;

namespace StepMotors {
	public class SerialStream : ICommStream, IDisposable {
		private readonly SerialPort _serialPort;

		public SerialStream(SerialPort serialPort) {
			_serialPort = serialPort;
			if (_serialPort?.IsOpen == true) {
				serialPort.DiscardInBuffer();
			}
		}

		public int Available => _serialPort?.BytesToRead ?? 0;

		public int ReadTimeout {
			get => _serialPort?.ReadTimeout ?? 0;
			set {
				if (_serialPort != null) {
					_serialPort.ReadTimeout = value;
				}
			}
		}

		public int Read(byte[] buffer, int offset, int length) {
			if (_serialPort != null) {
				return _serialPort.Read(buffer, offset, length);
			}
			return -1;
		}

		public void Write(byte[] buffer, int offset, int length) {
			if (_serialPort != null) {
				// Dropping unread input before each write discards bytes left from an earlier
				// reply, so the next read starts at this command's answer.
				_serialPort.DiscardInBuffer();
				_serialPort.BaseStream.Flush();
				_serialPort.Write(buffer, offset, length);
				_serialPort.BaseStream.Flush();
			}
		}
		public void Dispose() {
			_serialPort?.Close();
		}
	}
}
