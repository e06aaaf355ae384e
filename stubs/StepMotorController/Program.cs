// Stand-in for the Modbus RTU step-motor controller that 003_StepMotors drives; it is not the
// device's firmware. It answers one slave address on a serial port (the far end of a socat
// pseudo-terminal pair), holds the controller's registers and computes the motion from them.
// Usage: StepMotorController <port> [slave address, default 1]
using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.IO;
using System.Threading;

namespace StepMotorController {
	public static class Program {
		// Register addresses, as EnumRegusterAddress numbers them.
		private const int SlaveAddress = 0, Subdivision = 26, CurrentRunSpeed = 35, MotorPosition = 33, RunMode = 57;
		private const int RunningState = 81, Direction = 82, TargetPosition = 83, TargetSpeed = 85, MaxSpeed = 91;
		private const int MinSpeed = 93, Acceleration = 95, Deceleration = 97, FindOriginSpeed = 108;

		private static readonly object Sync = new object();
		private static readonly ushort[] Registers = new ushort[128];
		private static byte _address;
		// Motion: speeds in pulses per second, accelerations in pulses per second squared.
		private static double _position, _speed, _target, _vmax;
		private static bool _moving, _endless;

		public static void Main(string[] args) {
			_address = args.Length > 1 ? byte.Parse(args[1]) : (byte) 1;
			Registers[SlaveAddress] = _address;
			Registers[Subdivision] = 3;
			Registers[RunMode] = 1;
			Registers[Direction] = 1;
			SetInt(TargetSpeed, 2000);
			SetInt(MaxSpeed, 2000);
			SetInt(MinSpeed, 100);
			SetInt(Acceleration, 8000);
			SetInt(Deceleration, 8000);
			SetInt(FindOriginSpeed, 2000);
			SetInt(110, 200);
			new Thread(Motion) {IsBackground = true}.Start();
			using (var port = new FileStream(args[0], FileMode.Open, FileAccess.ReadWrite, FileShare.ReadWrite, 1)) {
				Console.WriteLine($"controller {_address} on {args[0]}");
				var frame = new List<byte>();
				var buffer = new byte[256];
				int count;
				while ((count = port.Read(buffer, 0, buffer.Length)) > 0) {
					for (var i = 0; i < count; i++) {
						frame.Add(buffer[i]);
					}
					while (frame.Count >= 2) {
						// WriteMultipleRegistersCmd always sends 13 bytes; the other requests are 8.
						var length = frame[1] == 0x10 ? 13 : frame[1] == 0x03 || frame[1] == 0x04 || frame[1] == 0x06 ? 8 : 1;
						if (frame.Count < length) {
							break;
						}
						var request = frame.GetRange(0, length).ToArray();
						if (length == 1 || Crc(request, length - 2) != (request[length - 2] | request[length - 1] << 8)) {
							frame.RemoveAt(0);
							continue;
						}
						frame.RemoveRange(0, length);
						if (request[0] == _address) {
							byte[] reply;
							lock (Sync) {
								reply = Answer(request);
							}
							port.Write(reply, 0, reply.Length);
							port.Flush();
						}
					}
				}
			}
		}

		private static byte[] Answer(byte[] request) {
			var register = request[2] << 8 | request[3];
			var word = request[4] << 8 | request[5];
			byte[] reply;
			if (request[1] == 0x03 || request[1] == 0x04) {
				reply = new byte[5 + 2 * word];
				reply[2] = (byte) (2 * word);
				for (var i = 0; i < word; i++) {
					reply[3 + 2 * i] = (byte) (Registers[register + i] >> 8);
					reply[4 + 2 * i] = (byte) Registers[register + i];
				}
			} else {
				reply = new byte[8];
				Array.Copy(request, 2, reply, 2, 4);
				if (request[1] == 0x06) {
					Write(register, (ushort) word);
				} else {
					// The request carries one 32-bit value; a one-register write takes its low word.
					var value = request[7] << 24 | request[8] << 16 | request[9] << 8 | request[10];
					if (word == 2) {
						Registers[register] = (ushort) (value >> 16);
					}
					Write(register + word - 1, (ushort) value);
				}
			}
			reply[0] = request[0];
			reply[1] = request[1];
			var crc = Crc(reply, reply.Length - 2);
			reply[reply.Length - 2] = (byte) crc;
			reply[reply.Length - 1] = (byte) (crc >> 8);
			return reply;
		}

		/// <summary>
		/// Running state: bit 3 lets the motor run (cleared, it stops at once); in speed mode that
		/// alone runs it, in position and origin mode the rising edge of bit 4 starts the move, and
		/// bit 6 makes the position target relative.
		/// </summary>
		private static void Write(int register, ushort value) {
			var old = Registers[register];
			Registers[register] = value;
			if (register != RunningState) {
				return;
			}
			if ((value & 8) == 0) {
				_moving = false;
				_speed = 0;
			} else if (Registers[RunMode] == 2) {
				_moving = _endless = true;
				_vmax = Speed();
			} else if ((value & 0x10) != 0 && (old & 0x10) == 0) {
				_endless = false;
				_moving = true;
				if (Registers[RunMode] == 3) {
					_target = 0;
					_vmax = GetInt(FindOriginSpeed);
				} else {
					_target = GetInt(TargetPosition) + ((value & 0x40) != 0 ? Math.Round(_position) : 0);
					_vmax = Speed();
				}
			}
		}

		private static double Speed() {
			var max = GetInt(MaxSpeed);
			var target = GetInt(TargetSpeed);
			return max > 0 ? Math.Min(max, target) : target;
		}

		private static void Motion() {
			var clock = Stopwatch.StartNew();
			var last = clock.Elapsed.TotalSeconds;
			while (true) {
				Thread.Sleep(5);
				lock (Sync) {
					var now = clock.Elapsed.TotalSeconds;
					Step(now - last);
					last = now;
					SetInt(MotorPosition, (int) Math.Round(_position));
					SetInt(CurrentRunSpeed, (int) Math.Round(_speed));
				}
			}
		}

		/// <summary>
		/// Ramps from the min speed up with the acceleration, cruises at the speed limit and ramps
		/// down with the deceleration so that a position move ends on its target.
		/// </summary>
		private static void Step(double dt) {
			if (!_moving) {
				return;
			}
			var acceleration = GetInt(Acceleration);
			var speed = acceleration > 0 ? _speed + acceleration * dt : _vmax;
			speed = Math.Max(Math.Min(speed, _vmax), Math.Min(Math.Max(GetInt(MinSpeed), 1), _vmax));
			if (_endless) {
				_speed = speed;
				_position += (Registers[Direction] == 1 ? 1 : -1) * speed * dt;
				return;
			}
			var remaining = Math.Abs(_target - _position);
			var deceleration = GetInt(Deceleration);
			if (deceleration > 0) {
				speed = Math.Max(Math.Min(speed, Math.Sqrt(2 * deceleration * remaining)), Math.Min(GetInt(MinSpeed), speed));
			}
			if (speed * dt >= remaining || speed <= 0) {
				_position = _target;
				_speed = 0;
				_moving = false;
				return;
			}
			_speed = speed;
			_position += Math.Sign(_target - _position) * speed * dt;
		}

		private static int GetInt(int register) {
			return Registers[register] << 16 | Registers[register + 1];
		}

		private static void SetInt(int register, int value) {
			Registers[register] = (ushort) (value >> 16);
			Registers[register + 1] = (ushort) value;
		}

		private static int Crc(byte[] buf, int length) {
			var crc = 0xFFFF;
			for (var i = 0; i < length; i++) {
				crc ^= buf[i];
				for (var j = 0; j < 8; j++) {
					crc = (crc & 1) == 1 ? crc >> 1 ^ 0xA001 : crc >> 1;
				}
			}
			return crc;
		}
	}
}
