/*
 * Exercises the Singlechip serial client against a board program that SerialPair runs on the far
 * end of a pseudo-terminal pair, plus one frame-parsing check that needs no port. Each test opens
 * a pair and opens a chip on its port through Open. It then drives commands, reads the values back
 * and closes the chip before the pair is disposed. Stored records are built by Blank and compared
 * as marshalled bytes. Events such as measurement completion and clicks are awaited through
 * TaskCompletionSource with a time limit set by Within.
 */
using Singlechips.Cmd;
using Singlechips.Entities;
using Singlechips.Enums;
using Singlechips.Structs;
using System;
using System.Collections.Generic;
using System.Linq;
using System.Runtime.InteropServices;
using System.Threading.Tasks;
using Tests;
using Xunit;

namespace Singlechips.Tests
{
    public class SinglechipTests
    {
        /// <summary>
        /// File name of the board program; SerialPair looks for it beside the test binaries and
        /// gives it the far end of the pair.
        /// </summary>
        private const string Board = "SinglechipBoard.dll";

        /// <summary>
        /// Shared first step: a new chip must report a successful open on the pair's port, or the
        /// test stops here.
        /// </summary>
        private static async Task<Singlechip> Open(SerialPair pair)
        {
            var chip = new Singlechip();
            Assert.True(await chip.Open(pair.Port));
            return chip;
        }

        /// <summary>
        /// A record with every marshalled array allocated, as the board's records are.
        /// </summary>
        private static T Blank<T>() where T : struct
        {
            // Zeroed bytes of the marshalled size are turned into the struct, so array fields come
            // back allocated. With default(T) they would be null, and the element writes in the
            // tests would throw.
            return new byte[Marshal.SizeOf<T>()].ToStruct<T>();
        }

        /// <summary>
        /// Waits for whichever finishes first, the source's task or the delay; the assertion fails
        /// if the delay wins, so reading Result afterwards does not block.
        /// </summary>
        private static async Task<T> Within<T>(TaskCompletionSource<T> source, int milliseconds)
        {
            Assert.Same(source.Task, await Task.WhenAny(source.Task, Task.Delay(milliseconds)));
            return source.Task.Result;
        }

        [Fact]
        public async Task OpenHeartbeatClose()
        {
            // The extra argument goes to the board program and comes back as the serial number
            // read on open.
            using (var pair = new SerialPair(Board, "SN-0042"))
            {
                var chip = new Singlechip();
                var changes = new List<bool>();
                // Records true only for a connect event naming this port, so the expected list
                // below means exactly one connect followed by one disconnect.
                chip.ConnectChange += (name, connected) => changes.Add(connected && name == pair.Port);
                Assert.True(await chip.Open(pair.Port));
                Assert.Equal("SN-0042", chip.Info.SerialNumber);
                Assert.Equal("Simulated board", chip.Info.DisplayModel);
                Assert.True(chip.Info.BlackCalibrationShutter && chip.Info.EnableMotor && chip.Info.EnableWavelength);
                var heartbeat = await chip.SendHeartbeat(true, 7);
                Assert.True(heartbeat.Success);
                Assert.Equal(EnumHeartbeatStatus.Switchable, heartbeat.Value);
                chip.Close();
                Assert.False(chip.IsConnected);
                Assert.Equal(new[] { true, false }, changes);
            }
            // No board program is started, so nothing answers: open fails and Info holds no serial
            // number.
            using (var nothing = new SerialPair(null))
            {
                var chip = new Singlechip();
                Assert.False(await chip.Open(nothing.Port));
                Assert.Null(chip.Info.SerialNumber);
            }
        }

        [Fact]
        public async Task StoredRecordsReadBackEqual()
        {
            using (var pair = new SerialPair(Board))
            {
                var chip = await Open(pair);
                var info = chip.Info;
                info.SerialNumber = "SN-7";
                info.EnableMotor = false;
                // DeviceInfo is built from the edited Info; comparing marshalled bytes checks
                // every field, array contents included.
                var device = DeviceInfo.Parse(info);
                Assert.True(await chip.SendDeviceInfo(device));
                Assert.Equal(device.ToBytes(), (await chip.ReadDeviceInfo()).Value.ToBytes());

                var sn = await chip.ReadChipSN();
                Assert.True(sn.Success);
                // 23 or 24 uppercase hex characters, and a second read must return the same value.
                Assert.Matches("^[0-9A-F]{23,24}$", sn.Value);
                Assert.Equal(sn.Value, (await chip.ReadChipSN()).Value);

                var caliber = Blank<StructCaliberInfo>();
                caliber.Num = 1;
                caliber.StartX[0] = 12.5f;
                caliber.Motor_MaxSpeed = 1666;
                Assert.True(await chip.SendCaliberInfoCmd(caliber));
                Assert.Equal(caliber.ToBytes(), (await chip.ReadCaliberInfo()).Value.ToBytes());

                var wave = Blank<StructWaveLength>();
                wave.Bands = 224;
                wave.A = 400f;
                // Elements set away from index 0, here and below, make the byte comparison fail on
                // a round trip that loses the tail of an array.
                wave.Wavelengths[29] = 1000f;
                Assert.True(await chip.SendWaveLength(wave));
                Assert.Equal(wave.ToBytes(), (await chip.ReadWaveLength()).Value.ToBytes());

                var fixedWave = Blank<StructFixedWave>();
                fixedWave.Num = 3;
                fixedWave.FixedWavelengths[2] = 850;
                Assert.True(await chip.SendFixedWave(fixedWave));
                Assert.Equal(fixedWave.ToBytes(), (await chip.ReadFixedWave()).Value.ToBytes());

                var msWave = Blank<StructMSWave>();
                msWave.SensorNum = 2;
                msWave.Wavelength[15].E = 0.5f;
                msWave.Reserve[42] = 9;
                Assert.True(await chip.SendMSWave(msWave));
                Assert.Equal(msWave.ToBytes(), (await chip.ReadMSWave()).Value.ToBytes());
                chip.Close();
            }
        }

        [Fact]
        public async Task AcquisitionPositionsAndEvents()
        {
            using (var pair = new SerialPair(Board))
            {
                var chip = await Open(pair);
                var grab = new StructGrabParams { AcquisitionFrameRate = 100f, SpatialPixel = 30, SpatialBinning = 2 };
                Assert.True(await chip.SendGrabParams(grab));
                Assert.Equal(grab, (await chip.ReadGrabParams()).Value);
                Assert.True(await chip.SendMotorMode(EnumMotorMode.Line));
                Assert.Equal(EnumMotorMode.Line, (await chip.ReadMotorMode()).Value);

                var complete = new TaskCompletionSource<EnumGrabCompleteStatus>();
                chip.MeasureComplete += status => complete.TrySetResult(status);
                Assert.True(await chip.SendMeasure());
                // In Line mode the measurement reports DataAndMotorCompletion within three
                // seconds.
                Assert.Equal(EnumGrabCompleteStatus.DataAndMotorCompletion, await Within(complete, 3000));

                // A stopped measurement does not complete.
                var stopped = new TaskCompletionSource<EnumGrabCompleteStatus>();
                // The first handler stays attached, but its source is already completed, so its
                // TrySetResult has no effect.
                chip.MeasureComplete += status => stopped.TrySetResult(status);
                Assert.True(await chip.SendMotorMode(EnumMotorMode.Preview));
                Assert.True(await chip.SendMeasure());
                Assert.True(await chip.SendStop());
                // Passes only if no completion arrives within 800 ms of the stop.
                Assert.NotSame(stopped.Task, await Task.WhenAny(stopped.Task, Task.Delay(800)));

                var caliber = Blank<StructCaliberInfo>();
                caliber.PreviewX = 5f;
                caliber.StartX[0] = 10f;
                caliber.EndX[0] = 30f;
                Assert.True(await chip.SendCaliberInfoCmd(caliber));
                // Preview goes to PreviewX (5) and measure to StartX[0] (10); lens centre gives
                // 20, the midpoint of StartX[0] 10 and EndX[0] 30.
                Assert.True(await chip.SendPreviewPosition());
                Assert.Equal(5f, (await chip.ReadMotorPosition()).Value);
                Assert.True(await chip.SendMeasurePosition());
                Assert.Equal(10f, (await chip.ReadMotorPosition()).Value);
                Assert.True(await chip.SendLensCenterPosition());
                Assert.Equal(20f, (await chip.ReadMotorPosition()).Value);
                Assert.True(await chip.SendMotorPosition(2.5f, 50f));
                Assert.Equal(2.5f, (await chip.ReadMotorPosition()).Value);

                Assert.True(await chip.SendLamp(true));
                Assert.True(await chip.SendLamp(false));
                Assert.True(await chip.SendBlackCalibrationShutter(true));

                var click = new TaskCompletionSource<bool>();
                chip.Click += () => click.TrySetResult(true);
                // Writes a line to the board program's standard input, after which the chip must
                // raise Click within two seconds.
                pair.Send("press");
                Assert.True(await Within(click, 2000));
                chip.Close();
            }
        }

        [Fact]
        public async Task PowerAndLink()
        {
            using (var pair = new SerialPair(Board))
            {
                var chip = await Open(pair);
                var battery = await chip.ReadBattery();
                Assert.True(battery.Success);
                Assert.Equal(EnumBatteryState.Normal, battery.Value.State);
                Assert.Equal(80f, battery.Value.ElectricityLevel);
                Assert.True(await chip.SendBattery(true));
                // After SendBattery(true) and 1.1 s, the state is Discharge and the level has
                // dropped from 80 to between 77 and 79.
                await Task.Delay(1100);
                battery = await chip.ReadBattery();
                Assert.Equal(EnumBatteryState.Discharge, battery.Value.State);
                Assert.InRange(battery.Value.ElectricityLevel, 77f, 79f);

                foreach (var type in new[] { EnumConnectionType.PC_OUT, EnumConnectionType.PC_IN })
                {
                    Assert.True(await chip.SendConnectionType(type));
                    Assert.Equal(type, (await chip.ReadConnectionType()).Value);
                }

                Assert.True(await chip.SendMotorPosition(1f, 10f));
                // Reset brings the motor back from 1 to 0.
                Assert.True(await chip.SendReset());
                Assert.Equal(0f, (await chip.ReadMotorPosition()).Value);
                Assert.True(await chip.SendRestart());
                Assert.True(chip.IsConnected);
                // Restart left the chip connected, but after shutdown a battery read no longer
                // succeeds.
                Assert.True(await chip.SendShutdown());
                Assert.False((await chip.ReadBattery()).Success);
                chip.Close();
            }
        }

        [Fact]
        public async Task LensReadsAndMoves()
        {
            using (var pair = new SerialPair(Board))
            {
                var chip = await Open(pair);
                Assert.True(await chip.ReadLensParameters());
                Assert.Equal(new byte[] { 0xe8, 0x03 }, (await chip.ReadLensFocusParameters()).Value);
                // Focus starts at 500: +100 gives 600, then -50 gives 550, then max is 1000 and
                // min is 0.
                Assert.Equal((short)500, (await chip.ReadLensFocus()).Value);
                Assert.True(await chip.SendLensFocusIncrease(100));
                Assert.Equal((short)600, (await chip.ReadLensFocus()).Value);
                Assert.True(await chip.SendLensFocusReduction(50));
                Assert.Equal((short)550, (await chip.ReadLensFocus()).Value);
                Assert.True(await chip.SendLensFocusMax());
                Assert.Equal((short)1000, (await chip.ReadLensFocus()).Value);
                Assert.True(await chip.SendLensFocusMin());
                Assert.Equal((short)0, (await chip.ReadLensFocus()).Value);
                // The increase after SendLensFocusEmpty is not checked; reset then returns focus
                // to 0.
                Assert.True(await chip.SendLensFocusEmpty());
                Assert.True(await chip.SendLensFocusIncrease(30));
                Assert.True(await chip.SendLensReset());
                Assert.Equal((short)0, (await chip.ReadLensFocus()).Value);

                // The first byte follows the aperture: 5 plus 2 is 7, minus 3 is 4, and max gives
                // 10, the same value as the third byte.
                Assert.Equal(new byte[] { 5, 0, 10 }, (await chip.ReadLensApertureParameters()).Value);
                Assert.True(await chip.SendLensApertureIncrease(2));
                Assert.Equal(7, (await chip.ReadLensApertureParameters()).Value[0]);
                Assert.True(await chip.SendLensApertureReduction(3));
                Assert.Equal(4, (await chip.ReadLensApertureParameters()).Value[0]);
                Assert.True(await chip.SendLensApertureMax());
                Assert.Equal(10, (await chip.ReadLensApertureParameters()).Value[0]);
                chip.Close();
            }
        }

        [Fact]
        public async Task LaserCommands()
        {
            using (var pair = new SerialPair(Board))
            {
                var chip = await Open(pair);
                // Distance reads 0 while the laser is closed, both before open and after close.
                Assert.Equal(0f, (await chip.ReadLaserDistance()).Value);
                Assert.True(await chip.SendLaserOpen());
                Assert.True(await chip.SendLaserAccuracy(EnumLaserAccuracy.零点一毫米));
                Assert.True(await chip.SendMotorPosition(12.34f, 100f));
                // Compared to three decimal places; the coarser accuracy below reads 312 at the
                // same position, and SendLaserRange(1) leaves that unchanged.
                Assert.Equal(312.3f, (await chip.ReadLaserDistance()).Value, 3);
                Assert.True(await chip.SendLaserAccuracy(EnumLaserAccuracy.一毫米));
                Assert.Equal(312f, (await chip.ReadLaserDistance()).Value);
                Assert.True(await chip.SendLaserRange(1));
                Assert.Equal(312f, (await chip.ReadLaserDistance()).Value);

                var coefficient = Blank<StructLensLenght>();
                coefficient.Num = 2;
                coefficient.A = 10f;
                coefficient.B = 2f;
                coefficient.Raw[29] = 3f;
                // The board stores the coefficient once its closing frame (index 255) arrives.
                Assert.True(await chip.SendLaserCoefficient(coefficient));
                Assert.Equal(coefficient.ToBytes(), (await chip.ReadLaserCoefficient()).Value.ToBytes());
                Assert.True(await chip.SendLaserAutofocus());
                // Autofocus sets the lens focus to 634.
                Assert.Equal((short)634, (await chip.ReadLensFocus()).Value);

                Assert.True(await chip.SendLaserClose());
                Assert.Equal(0f, (await chip.ReadLaserDistance()).Value);
                chip.Close();
            }
        }

        [Fact]
        public async Task ReplyMatchingRules()
        {
            var olock = new object();
            // A 60-byte battery reply with four leading bytes and then the level 55 as a float at
            // offset 4; it parses below as Charging.
            var battery = new byte[60];
            battery[0] = 0x12;
            battery[1] = 0x06;
            battery[2] = 0x04;
            battery[3] = 0x01;
            BitConverter.GetBytes(55f).CopyTo(battery, 4);

            // Junk bytes before a reply are skipped, and only the reply is taken from the buffer.
            var buffer = new List<byte> { 0x00, 0x12, 0x13 };
            buffer.AddRange(battery);
            // CheckAndHandle gets olock and the shared buffer and returns true on finding its
            // reply. It removes only those 60 bytes and leaves the three leading bytes in place.
            Assert.True(new ReadBattery().CheckAndHandle(olock, buffer, out Battery read));
            Assert.Equal(EnumBatteryState.Charging, read.State);
            Assert.Equal(55f, read.ElectricityLevel);
            Assert.Equal(new List<byte> { 0x00, 0x12, 0x13 }, buffer);

            // A frame of another command is not taken as the reply.
            battery[2] = 0x02;
            buffer = battery.ToList();
            // With byte 2 changed the frame is refused, and the buffer keeps all 60 bytes.
            Assert.False(new ReadBattery().CheckAndHandle(olock, buffer, out _));
            Assert.Equal(60, buffer.Count);

            // A second synchronous command is refused while one waits for its reply.
            using (var pair = new SerialPair(Board))
            {
                var chip = await Open(pair);
                // Not awaited, so the move is still waiting for its reply when the battery read is
                // issued.
                var move = chip.SendMotorPosition(50f, 50f);
                // Fails while the move is pending; once the move completes, the same read
                // succeeds.
                Assert.False((await chip.ReadBattery()).Success);
                Assert.True(await move);
                Assert.True((await chip.ReadBattery()).Success);
                chip.Close();
            }
        }
    }
}
