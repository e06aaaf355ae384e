/*
 * Base for device commands: Send builds the request frame, Check returns an empty string or an
 * error text, Handle decodes a reply of ReceiveLength bytes.
 */
using System.IO.Ports;
namespace StepMotors {
	public abstract class BaseCmd<T> {
		public readonly int ReceiveLength;
		public abstract byte[] Send();
		public abstract T Handle(byte[] buf);
		public abstract string Check(byte[] buf);


		protected BaseCmd(int receiveLength) {
			ReceiveLength = receiveLength;
		}

		public override string ToString() {
			return $"{GetType()}=>\nSend=>{Modbus.PrintHex(Send())}";
		}
	}
}
