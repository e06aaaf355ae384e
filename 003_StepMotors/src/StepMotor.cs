/*
 * Drives one stepper controller over serial Modbus: device properties map to register reads and
 * writes through one SerialStream around a private SerialPort, and motion methods send sequences
 * of running-state words, then poll the current speed until it reaches zero. Open must succeed
 * before any command, since it opens the port and pushes the subdivision. Millimetre and pulse
 * conversions combine step angle, the local subdivision copy and the screw pitch. A shared
 * _executing flag keeps Rest, MoveAbs, MoveRel and MoveAlways from overlapping.
 */
using System;
using System.IO.Ports;
using System.Threading;
using System.Threading.Tasks;
using StepMotors.Cmd;
using StepMotors.Enums;


namespace StepMotors
{
	public class StepMotor {
		private readonly SerialStream _stream;
		private readonly byte _slaveAddress;
		/// <summary>
		/// Millimetres per screw turn; it divides pulses per turn to give pulses per millimetre.
		/// </summary>
		private readonly float _screwsPitch;
		private readonly float _stepAngle;
		/// <summary>
		/// Local microstep factor used only for conversions; starts as the constructor value and is
		/// replaced by the power of two the Subdivision setter actually sends.
		/// </summary>
		private int _subdivision;
		/// <summary>
		/// 115200 baud, 8 data bits, no parity, one stop bit; the 2000 ms read timeout is also the
		/// wait budget HandleData uses for each reply.
		/// </summary>
		private readonly SerialPort _serialPort = new SerialPort {
			BaudRate = 115200,
			Parity = Parity.None,
			StopBits = StopBits.One,
			DataBits = 8,
			ReadTimeout = 2000,
			WriteTimeout = 500
		};
		/// <summary>
		/// Set only when Open's whole sequence succeeds and cleared by Close.
		/// </summary>
		private bool _connected;
		private bool _executing;






		/// <summary>
		/// The cast truncates: 360 / 1.8 gives 200 full steps per turn, 360 / 0.9 gives 400.
		/// </summary>
		private int SingleTurnStep => (int) (360.0f / _stepAngle);
		/// <summary>
		/// Example: 200 steps per turn at subdivision 8 gives 1600 pulses per turn.
		/// </summary>
		private int SingleTurnPulses => SingleTurnStep * _subdivision;
		/// <summary>
		/// Example: 200 steps, subdivision 8, pitch 5 mm gives 1600 / 5 = 320 pulses per mm; a
		/// 3 mm pitch gives 533.33.
		/// </summary>
		private float OneMillimeterPulses => SingleTurnPulses / _screwsPitch;

		/// <summary>
		/// Every get and set is a Modbus round trip; failures, including timeouts, are rethrown
		/// with a fixed message and the original as inner exception, the pattern most properties
		/// below follow.
		/// </summary>
		private int MaxSpeed {
			get {
				try {
					return _stream.SendCmd(new GetMaxSpeedCmd(_slaveAddress));
				} catch (Exception e) {
					throw new Exception("获取最大速度失败", e);
				}
			}
			set {
				try {
					_stream.SendCmd(new SetMaxSpeedCmd(_slaveAddress, value));
				} catch (Exception e) {
					throw new Exception("设置最大速度失败", e);
				}
			}
		}

		private int TargetSpeed {
			get {
				try {
					return _stream.SendCmd(new GetTargetSpeedCmd(_slaveAddress));
				} catch (Exception e) {
					throw new Exception("获取目标速度失败", e);
				}
			}
			set {
				try {
					_stream.SendCmd(new SetTargetSpeedCmd(_slaveAddress, value));
				} catch (Exception e) {
					throw new Exception("设置目标速度失败", e);
				}
			}
		}

		/// <summary>
		/// True only after a successful Open while the port is still open, so a port closed
		/// elsewhere reads as disconnected.
		/// </summary>
		public bool IsConnected => _connected && _serialPort.IsOpen;

		/// <summary>
		/// The controller stores an index 0–4 standing for factors 1, 2, 4, 8 and 16; the getter
		/// asks the device each time rather than returning the local copy.
		/// </summary>
		public int Subdivision {
			get {
				try {
					// Example: a stored index 2 returns 4; any index outside 0–4 is reported as 8.
					switch (_stream.SendCmd(new GetSubdivisionCmd(_slaveAddress))) {
						case 0:
							return 1;
						case 1:
							return 2;
						case 2:
							return 4;
						case 3:
							return 8;
						case 4:
							return 16;
						default:
							return 8;
					}
				} catch (Exception e) {
					throw new Exception("获取细分失败", e);
				}
			}
			set {
				try {
					var subdivision = 0;
					// Example: 16 sends index 4; an unlisted factor such as 10 or 32 falls back to
					// index 3.
					switch (value) {
						case 1:
							subdivision = 0;
							break;
						case 2:
							subdivision = 1;
							break;
						case 4:
							subdivision = 2;
							break;
						case 8:
							subdivision = 3;
							break;
						case 16:
							subdivision = 4;
							break;
						default:
							subdivision = 3;
							break;
					}
					_stream.SendCmd(new SetSubdivisionCmd(_slaveAddress, (short)subdivision));
					// The local copy stores the subdivision of the index sent, 8 when it fell back to
					// index 3, so pulse conversions match the controller.
					_subdivision = 1 << subdivision;
				} catch (Exception e) {
					throw new Exception("设置细分失败", e);
				}
			}
		}

		public int MinSpeed {
			get {
				try {
					return _stream.SendCmd(new GetMinSpeedCmd(_slaveAddress));
				} catch (Exception e) {
					throw new Exception("获取最小速度失败", e);
				}
			}
			set {
				try {
					_stream.SendCmd(new SetMinSpeedCmd(_slaveAddress, value));
				} catch (Exception e) {
					throw new Exception("设置最小速度失败", e);
				}
			}
		}

		public int FindOriginSpeed {
			get {
				try {
					return _stream.SendCmd(new GetFindOriginSpeedCmd(_slaveAddress));
				} catch (Exception e) {
					throw new Exception("获取寻找原点速度失败", e);
				}
			}
			// Writes the find-origin register, then the same value into the maximum speed; if that
			// second write fails the first has already taken effect.
			set {
				try {
					_stream.SendCmd(new SetFindOriginSpeed(_slaveAddress, value));
					MaxSpeed = value;
				} catch (Exception e) {
					throw new Exception("设置寻找原点速度失败", e);
				}
			}
		}

		public int ApproachingOriginSpeed {
			get {
				try {
					return _stream.SendCmd(new GetApproachingOriginSpeedCmd(_slaveAddress));
				} catch (Exception e) {
					throw new Exception("获取接近原点速度失败", e);
				}
			}
			set {
				try {
					_stream.SendCmd(new SetApproachingOriginSpeedCmd(_slaveAddress, value));
				} catch (Exception e) {
					throw new Exception("设置接近原点速度失败", e);
				}
			}
		}

		public int Acceleration {
			get {
				try {
					return _stream.SendCmd(new GetAccelerationCmd(_slaveAddress));
				} catch (Exception e) {
					throw new Exception("获取加速度失败", e);
				}
			}
			set {
				try {
					_stream.SendCmd(new SetAccelerationCmd(_slaveAddress, value));
				} catch (Exception e) {
					throw new Exception("设置加速度失败", e);
				}
			}
		}

		public int Deceleration {
			get {
				try {
					return _stream.SendCmd(new GetDecelerationCmd(_slaveAddress));
				} catch (Exception e) {
					throw new Exception("获取减速度失败", e);
				}
			}
			set {
				try {
					_stream.SendCmd(new SetDecelerationCmd(_slaveAddress, value));
				} catch (Exception e) {
					throw new Exception("设置减速度失败", e);
				}
			}
		}

		public int CurrentRunSpeed {
			get {
				try {
					return _stream.SendCmd(new GetCurrentRunSpeedCmd(_slaveAddress));
				} catch (Exception e) {
					throw new Exception("获取当前电机运动速度失败", e);
				}
			}
		}

		/// <summary>
		/// The getter reads target and maximum and, when they differ, writes the target into the
		/// maximum, so reading can change the device.
		/// </summary>
		public int RunSpeed {
			get {
				var targetSpeed = TargetSpeed;
				var maxSpeed = MaxSpeed;
				if (targetSpeed != maxSpeed) {
					MaxSpeed = targetSpeed;
				}
				return targetSpeed;
			}
			// Maximum is written before target; if the target write fails the maximum has already
			// changed.
			set {
				MaxSpeed = value;
				TargetSpeed = value;
			}
		}

		public int Position {
			get {
				try {
					return _stream.SendCmd(new GetMotorPositionCmd(_slaveAddress));
				} catch (Exception e) {
					throw new Exception("获取电机当前位置失败", e);
				}
			}
		}

		/// <summary>
		/// True when the low byte of the direction register is 1.
		/// </summary>
		public bool Direction {
			get {
				try {
					return _stream.SendCmd(new GetDirectionCmd(_slaveAddress));
				} catch (Exception e) {
					throw new Exception("获取电机运动方向失败", e);
				}
			}
			set {
				try {
					_stream.SendCmd(new SetDirectionCmd(_slaveAddress, value));
				} catch (Exception e) {
					throw new Exception("设置电机运动方向", e);
				}
			}
		}

		/// <summary>
		/// Does no I/O; the default 1.8 degree step gives 200 steps per turn, and the subdivision
		/// is only sent to the controller by Open.
		/// </summary>
		public StepMotor(byte slaveAddress, float screwsPitch, float stepAngle = 1.8f, int subdivision = 8) {
			_slaveAddress = slaveAddress;
			_screwsPitch = screwsPitch;
			_stepAngle = stepAngle;
			_subdivision = subdivision;
			_stream = new SerialStream(_serialPort);
		}

	  /// <summary>
	  /// Runs on the thread pool and completes with true or false rather than throwing.
	  /// </summary>
	  public Task<bool> Open(string portName) {
			return Task.Run(() => {
				try {
					_serialPort.PortName = portName;
					_serialPort.Open();
					// State word 6 sets bits 1 and 2, the same word the motion sequences send
					// first.
					_stream.SendCmd(new SetMotorRunningStateCmd(_slaveAddress, 1 << 2 | 1 << 1));
					// The address value read back is discarded; the exchange only proves the
					// controller answers.
					_stream.SendCmd(new GetSlaveAddressCmd(_slaveAddress));
					// Goes through the setter, so the controller gets the index and _subdivision
					// becomes the power of two actually sent.
					Subdivision = _subdivision;
					_connected = true;
					return _connected;
				} catch (Exception e) {
					// Errors are printed and reported as false instead of being thrown; a port this
					// call opened is closed again so a later Open can take it.
					Console.WriteLine(e);
					// _connected is still true here only when an earlier Open succeeded, and that
					// session's port is left open.
					if (!_connected) {
						_serialPort.Close();
					}
					return false;
				}
			});
		}

		/// <summary>
		/// Closes and disposes the port if open, then disposes the stream, which closes the same
		/// port again; the finally clears _connected even if closing throws.
		/// </summary>
		public Task Close() {
			return Task.Run(() => {
				try {
					if (_serialPort.IsOpen) {
						_serialPort.Close();
						_serialPort.Dispose();
					}
					_stream.Dispose();
				} finally {
					_connected = false;
				}
			});
		}






		/// <summary>
		/// Homing sequence: stop, set regression type and mode, raise running-state bits in steps,
		/// wait for the motor to halt, and end enabled with word 6.
		/// </summary>
		public  Task Rest() {
			// A skipped call completes its Task normally, the same as a finished sequence.
			return Task.Run(async () => {
				// One sequence runs at a time; a call while one runs returns at once.
				if (_executing) return;
				_executing = true;
				// The state words below build up bit by bit: 6 (bits 1 and 2), then 7, 15 and 31
				// adding bits 0, 3 and 4, and return to 6 once the speed reads zero; each SendCmd
				// waits for its reply before the next frame goes out.
				try {
					//复位间隔之前可能有急停操作导致状态没有复位，所以先复位
					await Stop();

					_stream.SendCmd(new SetMotorRunningStateCmd(_slaveAddress, 1 << 2 | 1 << 1));

					//设置回归方式 0  找原点回归方式，只有首次通电后或原点位置改变后需要执行找原点，找完原点后，不掉电重新 回归原点不需要找原点，直接返回原点即可
					_stream.SendCmd(new SetOriginRegressionTypeCmd(_slaveAddress));

					//设置回归模式 0 按方向模式归零位，如果发送回归零位的模式时,方向位不正确，将会在无效区内来回振荡到限位。
					_stream.SendCmd(new SetOriginRegressionModeCmd(_slaveAddress));

					//设置复位电机位置并使能电机
					_stream.SendCmd(new SetMotorRunningStateCmd(_slaveAddress, 1 << 2 | 1 << 1));

					//设置电机运行状态
					_stream.SendCmd(new SetMotorRunningStateCmd(_slaveAddress, 1 << 2 | 1 << 1 | 1 << 0));

					//设置电机运行状态
					_stream.SendCmd(new SetMotorRunningStateCmd(_slaveAddress, 1 << 3 | 1 << 2 | 1 << 1 | 1 << 0));

					//设置电机运行状态
					_stream.SendCmd(new SetMotorRunningStateCmd(_slaveAddress, 1 << 4 | 1 << 3 | 1 << 2 | 1 << 1 | 1 << 0));

					//等到电机跑完
					await WaitMotorStop();

					//使能电机完成复位动作
					_stream.SendCmd(new SetMotorRunningStateCmd(_slaveAddress, 1 << 2 | 1 << 1));
				} catch (Exception e) {
					// Failures, including one from Stop, reach the caller through the returned
					// Task with this message; the finally releases _executing either way.
					throw new Exception("电机复位失败", e);
				} finally {
					_executing = false;
				}
			});
		}

		/// <summary>
		/// Moves to a position given in millimetres, converted to pulses; with no callbacks it just
		/// waits for the speed to reach zero.
		/// </summary>
		public  Task MoveAbs(float position, Action start = null, Action end = null, Action stop = null) {
			return Task.Run(async () => {
				if (_executing) return;
				_executing = true;
				try {
					// Example: 200 steps, subdivision 8 and a 5 mm pitch give 320 pulses per mm,
					// so 10 mm becomes 3200 pulses.
					var pulses = Millimeter2Pulses(position);

					//设置复位电机位置并使能电机
					_stream.SendCmd(new SetMotorRunningStateCmd(_slaveAddress, 1 << 2 | 1 << 1));

					//设置运行方式
					_stream.SendCmd(new SetRunModeCmd(_slaveAddress, EnumRunMode.PositionMode));

					//设置目标位置
					_stream.SendCmd(new SetTargetPositionCmd(_slaveAddress, pulses));

					//设置电机运行状态
					_stream.SendCmd(new SetMotorRunningStateCmd(_slaveAddress, 1 << 3 | 1 << 2 | 1 << 1 | 1 << 0));

					//设置电机运行状态
					_stream.SendCmd(new SetMotorRunningStateCmd(_slaveAddress, 1 << 4 | 1 << 3 | 1 << 2 | 1 << 1 | 1 << 0));

					// With any callback the wait compares speed against RunSpeed, whose getter may
					// rewrite the maximum speed, and compares the stop position against these
					// pulses.
					if (start != null || end != null || stop != null) {
						await WaitMotorStopWithTargetSpeed(RunSpeed, pulses, start, end, stop);
					}else {
						await WaitMotorStop();
					}
				} catch (Exception e) {
					throw new Exception("移动电机失败", e);
				} finally {
					_executing = false;
				}
			});
		}

		/// <summary>
		/// Same prefix as MoveAbs, but the last two state words are 79 and 95, that is 15 and 31
		/// with bit 6 (value 64) added.
		/// </summary>
		public  Task MoveRel(float position) {
				return Task.Run(async () => {
					if (_executing) return;
					_executing = true;
					try {
						// Negative millimetres give negative pulses; rounding is as in
						// Millimeter2Pulses.
						var pulses = Millimeter2Pulses(position);

						//设置复位电机位置并使能电机
						_stream.SendCmd(new SetMotorRunningStateCmd(_slaveAddress, 1 << 2 | 1 << 1));

						//设置运行方式
						_stream.SendCmd(new SetRunModeCmd(_slaveAddress, EnumRunMode.PositionMode));


						//设置目标位置
						_stream.SendCmd(new SetTargetPositionCmd(_slaveAddress, pulses));

						//设置方向 立即执行
						_stream.SendCmd(new SetMotorRunningStateCmd(_slaveAddress, 1 << 6 | 1 << 3 | 1 << 2 | 1 << 1 | 1 << 0 ));

						//设置电机运行状态
						_stream.SendCmd(new SetMotorRunningStateCmd(_slaveAddress, 1 << 6 | 1 << 4 | 1 << 3 | 1 << 2 | 1 << 1 | 1 << 0));

						// There are no callbacks here; the call returns once a speed poll reads
						// zero or below.
						await WaitMotorStop();
					} catch (Exception e) {
						throw new Exception("移动电机失败", e);
					} finally {
						_executing = false;
					}
				});
			}

		/// <summary>
		/// Switches to speed mode and sends words 6 then 15, returning without waiting; the motor
		/// keeps running until Stop, and _executing is freed as soon as the frames are
		/// acknowledged.
		/// </summary>
		public  Task MoveAlways() {
			return Task.Run(() => {
				if (_executing) return;
				_executing = true;
				try {
					//设置运行方式
					_stream.SendCmd(new SetRunModeCmd(_slaveAddress, EnumRunMode.SpeedMode));

					//设置复位电机位置并使能电机
					_stream.SendCmd(new SetMotorRunningStateCmd(_slaveAddress, 1 << 2 | 1 << 1));

					//设置电机运行状态
					_stream.SendCmd(new SetMotorRunningStateCmd(_slaveAddress, 1 << 3 | 1 << 2 | 1 << 1 | 1 << 0));
				} catch (Exception e) {
					throw new Exception("移动电机失败", e);
				} finally {
					_executing = false;
				}
			});
		}

		/// <summary>
		/// Does not check or set _executing, so it can be issued during a sequence; the stream lock
		/// slots its frame between that sequence's exchanges.
		/// </summary>
		public  Task Stop() {
			return Task.Run(() => {
				try {
					_stream.SendCmd(new StopCmd(_slaveAddress));
				} catch (Exception e) {
					throw new Exception("电机急停失败", e);
				}
			});
		}

		/// <summary>
		/// Counts full steps and ignores subdivision. Example: 5 mm pitch and 200 steps turn 2.5 mm
		/// into 100 steps; Math.Round sends midpoints to the even integer.
		/// </summary>
		public int Millimeter2Step(float millimeter) {
			return (int) Math.Round(millimeter / _screwsPitch * SingleTurnStep, 0);
		}

		/// <summary>
		/// Inverse of Millimeter2Step: 100 steps at 200 per turn and a 5 mm pitch give 2.5 mm.
		/// </summary>
		public float Step2Millimeter(int step) {
			return step / (float) SingleTurnStep * _screwsPitch;
		}

		/// <summary>
		/// Depends on the current _subdivision, so results change after Subdivision is set.
		/// Example: 3200 pulses at 320 per mm give 10 mm.
		/// </summary>
		public float Pulses2Millimeter(int pulses) {
			return pulses / OneMillimeterPulses;
		}

		/// <summary>
		/// Example: 10 mm at 320 pulses per mm gives 3200; midpoints round to even.
		/// </summary>
		public int Millimeter2Pulses(float millimeter) {
			return (int) Math.Round(millimeter * OneMillimeterPulses, 0);
		}

		/// <summary>
		/// The first poll comes 500 ms after the call and the loop ends at the first reading of
		/// zero or below, so the motor must already be moving by then.
		/// </summary>
		private Task WaitMotorStop() {
			return Task.Run(() => {
				try {
					int speed;
					do {
						Thread.Sleep(500);
						speed = CurrentRunSpeed;
					} while (speed > 0);
				} catch (Exception e) {
					throw new Exception("等待电机停止失败", e);
				}
			});
		}

		/// <summary>
		/// Polls the current speed until the move ends. With a start or end callback it polls back
		/// to back, limited only by round-trip time, and slows to 500 ms once both have fired. The
		/// start callback fires when speed first comes within 5 of the target, the end callback
		/// when speed later differs by 5 or more, and the stop callback after the motor halts.
		/// Callbacks run on their own tasks and are not awaited, so their exceptions never reach
		/// this method's caller.
		/// </summary>
		private Task WaitMotorStopWithTargetSpeed(int speed, int pulses, Action startUniformSpeedAction,  Action endUniformSpeedAction, Action stopAction) {
			return Task.Run(() => {
				try {
					int curSpeed = 0;
					var sleepTime = startUniformSpeedAction == null && endUniformSpeedAction == null ? 500 : 0;
					var isMoved = false;
					var isStart = false;
					var isEnd = false;
					var beginTime = DateTime.Now;
					do {
						if (sleepTime > 0) {
							Thread.Sleep(sleepTime);
						}
						curSpeed = CurrentRunSpeed;
						// Example with target 1000: readings 800 then 996 fire start at 996; a
						// later 995 (difference exactly 5, which meets the 5-or-more test) fires
						// end.
						if (curSpeed > 0)	{
							isMoved = true;
							//开始等速
						  if (!isStart && (Math.Abs(speed - curSpeed) <= 5)) {
								isStart = true;
								if (startUniformSpeedAction != null) {
									Task.Factory.StartNew(() => startUniformSpeedAction?.Invoke());
								}
							} else if (isStart && !isEnd && (Math.Abs(speed - curSpeed) >= 5)) {
								isEnd = true;
								//结束等速
								if (endUniformSpeedAction != null) {
									Task.Factory.StartNew(() => endUniformSpeedAction?.Invoke());
								}
							} else if (isStart && isEnd) {
								sleepTime = 500;
							}
						}else {
							// Zero speed before any motion was seen: while the position is more
							// than 5 pulses from the target and under 5 s have passed, continue
							// jumps to the loop test, where !isMoved keeps polling; otherwise the
							// move counts as done. Example: target 3200 with position 3198 ends at
							// once.
							if (!isMoved) {
								var currentPosition = Position;
								if (Math.Abs(pulses - currentPosition) > 5) {
									if (!(Math.Abs((DateTime.Now - beginTime).TotalSeconds) > 5)) {
										continue;
									}
								}
								isMoved = true;
							}
						}
					}  while (curSpeed > 0 || !isMoved);

					// Started without being awaited, so the returned Task may complete before the
					// callback runs.
					if (stopAction != null) {
						Task.Factory.StartNew(() => stopAction?.Invoke());
					}
				} catch (Exception e) {
					throw new Exception("等待电机到达目标速度失败", e);
				}
			});
		}
	}
}
