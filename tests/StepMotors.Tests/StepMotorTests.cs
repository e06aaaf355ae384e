/*
 * Tests StepMotor against a controller program on a SerialPair port, covering settings read-back,
 * moves and their callbacks, unit conversions and subdivision fallback. One test needs no port: a
 * private ICommStream answers every request with a fixed reply, so the slave-address and
 * function-code checks can be reached directly. Pulse counts asserted after moves follow from the
 * pitch, steps per turn and subdivision given to the constructor.
 */
using System;
using System.Threading;
using System.Threading.Tasks;
using StepMotors;
using StepMotors.Cmd;
using Tests;
using Xunit;

namespace StepMotors.Tests {
	public class StepMotorTests {
		private const string Controller = "StepMotorController.dll";

		[Fact]
		public async Task OpensReadsAndWritesSettings() {
			using (var nothing = new SerialPair(null))
			using (var pair = new SerialPair(Controller, "3")) {
				// The same instance makes the failed open and then the successful one; the first
				// constructor argument matches the "3" passed to the controller.
				var motor = new StepMotor(3, 5f);
				// No controller answers there; the failed open gives that port back.
				Assert.False(await motor.Open(nothing.Port));
				Assert.True(await motor.Open(pair.Port));
				Assert.True(motor.IsConnected);
				// Subdivision read from the controller before any change is 8.
				Assert.Equal(8, motor.Subdivision);
				motor.Subdivision = 16;
				motor.MinSpeed = 150;
				motor.RunSpeed = 3000;
				motor.Acceleration = 9000;
				motor.Deceleration = 7000;
				motor.FindOriginSpeed = 2500;
				motor.ApproachingOriginSpeed = 300;
				motor.Direction = false;
				Assert.Equal(16, motor.Subdivision);
				Assert.Equal(150, motor.MinSpeed);
				Assert.Equal(9000, motor.Acceleration);
				Assert.Equal(7000, motor.Deceleration);
				Assert.Equal(2500, motor.FindOriginSpeed);
				Assert.Equal(300, motor.ApproachingOriginSpeed);
				Assert.False(motor.Direction);
				// FindOriginSpeed also set the max speed, so RunSpeed raises it back to the target.
				Assert.Equal(3000, motor.RunSpeed);
				Assert.Equal(0, motor.Position);
				Assert.Equal(0, motor.CurrentRunSpeed);
				await motor.Close();
				Assert.False(motor.IsConnected);
			}
		}

		[Fact]
		public async Task HomesAndMoves() {
			using (var pair = new SerialPair(Controller)) {
				// 800 pulses a millimetre: 1.05f * 800 is 839.99994 in float, so the moves must round.
				var motor = new StepMotor(1, 4f, subdivision: 16);
				Assert.True(await motor.Open(pair.Port));
				motor.RunSpeed = 2000;
				await motor.MoveAbs(1.05f);
				Assert.Equal(840, motor.Position);
				await motor.MoveRel(0.59f);
				// 0.59 mm is 472 pulses, added to the 840 already reached.
				Assert.Equal(840 + 472, motor.Position);
				await motor.Rest();
				Assert.Equal(0, motor.Position);
				// A move asked for while another runs is not made.
				var first = motor.MoveAbs(1f);
				await Task.Delay(100);
				await motor.MoveRel(5f);
				await first;
				Assert.Equal(800, motor.Position);
				await motor.MoveAbs(0f);

				int starts = 0, ends = 0, stops = 0;
				// Start, end and stop callbacks must each fire exactly once within the next 200
				// ms; 2.4 mm is 1920 pulses.
				await motor.MoveAbs(2.4f, () => Interlocked.Increment(ref starts), () => Interlocked.Increment(ref ends), () => Interlocked.Increment(ref stops));
				await Task.Delay(200);
				Assert.Equal(new[] {1, 1, 1}, new[] {starts, ends, stops});
				Assert.Equal(1920, motor.Position);

				motor.Direction = true;
				// A continuous run reaches RunSpeed 2000 within 500 ms; after Stop, speed falls to
				// 0 and the position holds.
				await motor.MoveAlways();
				await Task.Delay(500);
				Assert.Equal(2000, motor.CurrentRunSpeed);
				await motor.Stop();
				var stopped = motor.Position;
				Assert.True(stopped > 1920 + 500);
				await Task.Delay(200);
				Assert.Equal(0, motor.CurrentRunSpeed);
				Assert.Equal(stopped, motor.Position);
				await motor.Close();
			}
		}

		[Fact]
		public void UnitConversionsFollowPitchStepAngleAndSubdivision() {
			// 200 steps a turn, subdivision 8, pitch 5 mm: 320 pulses a millimetre.
			var motor = new StepMotor(1, 5f);
			// 200 steps a turn over 5 mm is 40 steps a millimetre, so 10 mm is 400 steps; pulses
			// multiply by subdivision 8.
			Assert.Equal(400, motor.Millimeter2Step(10f));
			Assert.Equal(10f, motor.Step2Millimeter(400));
			Assert.Equal(3200, motor.Millimeter2Pulses(10f));
			Assert.Equal(10f, motor.Pulses2Millimeter(3200));
			// With 0.9 and subdivision 1, 10 mm is 800 pulses: 80 a millimetre, or 400 a turn at 5
			// mm pitch.
			Assert.Equal(800, new StepMotor(1, 5f, 0.9f, 1).Millimeter2Pulses(10f));
		}

		[Fact]
		public async Task SubdivisionIndexMappingAndFallback() {
			using (var pair = new SerialPair(Controller)) {
				var motor = new StepMotor(1, 5f, subdivision: 4);
				Assert.True(await motor.Open(pair.Port));
				Assert.Equal(4, motor.Subdivision);
				// 200 steps times subdivision 4, over 5 mm, gives 160 pulses a millimetre.
				Assert.Equal(160, motor.Millimeter2Pulses(1f));
				// An unknown subdivision falls back to 8, on the controller and in the conversions.
				motor.Subdivision = 3;
				Assert.Equal(8, motor.Subdivision);
				Assert.Equal(320, motor.Millimeter2Pulses(1f));
				await motor.Close();
			}
		}

		[Fact]
		public void WrongSlaveAddressOrFunctionCodeIsAnError() {
			var address = Assert.Throws<Exception>(() => new ReplyStream(2, 0x03).SendCmd(new GetMaxSpeedCmd(1)));
			Assert.Equal("Wrong response slave address. Expected 1, actual 2", address.Message);
			var code = Assert.Throws<Exception>(() => new ReplyStream(1, 0x04).SendCmd(new GetMaxSpeedCmd(1)));
			Assert.Equal("Wrong response function code. Expected 3, actual 4", code.Message);
			// With matching address and code the command returns 1000.
			Assert.Equal(1000, new ReplyStream(1, 0x03).SendCmd(new GetMaxSpeedCmd(1)));
		}

		/// <summary>
		/// A stream whose reply to any request is a 9-byte register read of 1000.
		/// </summary>
		private class ReplyStream : ICommStream {
			/// <summary>
			/// Fixed 9-byte answer; _read counts how much of it Read has handed out.
			/// </summary>
			private readonly byte[] _reply;
			private int _read;

			public ReplyStream(byte address, byte code) {
				// Only the address and function code vary between instances; the rest of the reply
				// is the same.
				_reply = new byte[] {address, code, 4, 0, 0, 0x03, 0xe8, 0, 0};
			}

			/// <summary>
			/// Shrinks as Read consumes the reply and reaches 0 at its end.
			/// </summary>
			public int Available => _reply.Length - _read;
			public int ReadTimeout { get; set; } = 500;
			/// <summary>
			/// Requests are discarded, so the reply does not depend on the command sent.
			/// </summary>
			public void Write(byte[] buffer, int offset, int length) { }

			public int Read(byte[] buffer, int offset, int length) {
				// Copies the next length bytes, advances the position and always reports the full
				// length as read.
				Array.Copy(_reply, _read, buffer, offset, length);
				_read += length;
				return length;
			}

			public void Dispose() { }
		}
	}
}
