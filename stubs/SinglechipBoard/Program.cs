// Stand-in for the instrument board that 004_Singlechips talks to; it is not the board's firmware.
// It answers the library's frames on a serial port (the far end of a socat pseudo-terminal pair),
// keeps the board's state and its stored records, and sends the click and measurement-complete
// frames by itself. Each line on standard input presses the button once.
// Usage: SinglechipBoard <port> [device serial number]
using Singlechips;
using Singlechips.Enums;
using Singlechips.Structs;
using System;
using System.Collections.Generic;
using System.IO;
using System.Threading;
using System.Threading.Tasks;

namespace SinglechipBoard
{
    public static class Program
    {
        private const short FocusMax = 1000;
        private const byte ApertureMax = 10;
        /// <summary>
        /// Motor travel in mm/s when a move gives no speed.
        /// </summary>
        private const float MotorSpeed = 100f;

        private static readonly object Sync = new object();
        private static FileStream port;
        // Stored records by command group (device info under 0xaa), and uploads not yet closed.
        private static readonly Dictionary<int, byte[]> records = new Dictionary<int, byte[]>();
        private static readonly Dictionary<int, byte[]> uploads = new Dictionary<int, byte[]>();
        private static readonly byte[] chipSN = new byte[12];
        private static readonly byte[] grabParams = new byte[9];
        private static byte connectionType, motorMode, aperture = ApertureMax / 2, laserAccuracy, laserRange;
        private static short focus = FocusMax / 2;
        private static bool lamp, shutter, laserOpen, measuring, poweredOff, chargeLearned, dischargeLearned;
        private static float motorPosition;
        private static int measurement;
        private static EnumBatteryState batteryState = EnumBatteryState.Normal;
        private static double batteryLevel = 80;
        private static DateTime batteryTime = DateTime.Now, bootedAt = DateTime.Now;

        public static void Main(string[] args)
        {
            var random = new Random();
            records[0xaa] = DeviceInfo.Parse(new DeviceInfo
            {
                DeviceCode = 80,
                InternalNumber = "SIM-BOARD",
                DisplayModel = "Simulated board",
                SerialNumber = args.Length > 1 ? args[1] : "SN" + random.Next(100000, 999999),
                SoftwareVersion = "1.0.0",
                HardwareVersion = "1.0",
                BlackCalibrationShutter = true,
                EnableMotor = true,
                EnableWavelength = true,
            }).ToBytes();
            // Default grab params: 100 frames a second, 50 lines, no binning.
            BitConverter.GetBytes(100f).CopyTo(grabParams, 0);
            BitConverter.GetBytes(50).CopyTo(grabParams, 4);
            grabParams[8] = 1;
            random.NextBytes(chipSN);
            chipSN[0] |= 0x10;
            port = new FileStream(args[0], FileMode.Open, FileAccess.ReadWrite, FileShare.ReadWrite, 1);
            Console.WriteLine("board on " + args[0]);
            new Thread(() =>
            {
                while (Console.ReadLine() != null)
                {
                    lock (Sync)
                    {
                        Send(Frame(0x06, 0x01, 0x01));
                    }
                }
            }) { IsBackground = true }.Start();

            var received = new List<byte>();
            var buffer = new byte[256];
            int count;
            while ((count = port.Read(buffer, 0, buffer.Length)) > 0)
            {
                for (int i = 0; i < count; i++)
                {
                    received.Add(buffer[i]);
                }
                while (received.Count > 0)
                {
                    var length = received[0] == 0x13 ? 11 : received[0] == 0x01 ? 38 : received[0] == 0x12 || received[0] == 0xaa || received[0] == 0xbb ? 60 : 0;
                    if (length > received.Count)
                    {
                        break;
                    }
                    var frame = length > 0 ? received.GetRange(0, length).ToArray() : null;
                    if (frame == null || frame[length - 2] != 0xff || frame[length - 1] != CmdHelper.Sum(frame))
                    {
                        received.RemoveAt(0);
                        continue;
                    }
                    received.RemoveRange(0, length);
                    lock (Sync)
                    {
                        Handle(frame);
                    }
                }
            }
        }

        /// <summary>
        /// A reply starts with the request's first five bytes; the rest is zero (status bytes 0 mean
        /// success) unless the command fills it.
        /// </summary>
        private static void Handle(byte[] f)
        {
            if (poweredOff || DateTime.Now < bootedAt)
            {
                return;
            }
            var r = new byte[f.Length];
            Array.Copy(f, r, 5);
            switch (f[0])
            {
                case 0x13:
                    r[6] = (byte)(measuring ? 0 : 1);
                    break;
                case 0x01:
                    lamp = f[1] == 0x02;
                    break;
                case 0xaa:
                    if (f[1] == 0x0a)
                    {
                        Page(0xaa, f[2], r, 5);
                    }
                    else
                    {
                        Store(0xaa, f[2], f, 5);
                    }
                    break;
                case 0xbb:
                    chipSN.CopyTo(r, 4);
                    break;
                default:
                    if (!Command(f, r))
                    {
                        return;
                    }
                    break;
            }
            Send(r);
        }

        /// <summary>
        /// The 0x12 commands by group (byte 1); false when the reply is sent later or not at all.
        /// </summary>
        private static bool Command(byte[] f, byte[] r)
        {
            switch (f[1])
            {
                case 0x00:
                    Lens(f, r);
                    return true;
                case 0x01:
                    Laser(f, r);
                    return true;
                case 0x02:
                    if (f[2] == 0x00)
                    {
                        Autofocus(r);
                    }
                    else if (f[3] == 0x00)
                    {
                        Upload(0x02, f, 5);
                    }
                    else
                    {
                        Page(0x02, f[4], r, 5);
                    }
                    return true;
                case 0x03:
                case 0x04:
                case 0x07:
                case 0x08:
                    if (f[2] == 0x01)
                    {
                        Page(f[1], f[4], r, 7);
                    }
                    else
                    {
                        Upload(f[1], f, 7);
                    }
                    return true;
                case 0x05:
                    return Motor(f, r);
                case 0x06:
                    return Control(f, r);
                case 0x09:
                    shutter = f[2] == 0x01;
                    return true;
            }
            return false;
        }

        private static void Lens(byte[] f, byte[] r)
        {
            switch (f[2])
            {
                case 0x01:
                    BitConverter.GetBytes(FocusMax).CopyTo(r, 7);
                    break;
                case 0x02:
                    r[7] = aperture;
                    r[9] = ApertureMax;
                    break;
                case 0x03:
                    // Byte 3: 0 opens fully, 1 opens and 2 closes by the step in byte 4 (the
                    // library sends the opening step negated).
                    var value = f[3] == 0x00 ? ApertureMax : f[3] == 0x01 ? aperture + Math.Abs((sbyte)f[4]) : aperture - f[4];
                    aperture = (byte)Math.Clamp(value, 0, ApertureMax);
                    break;
                case 0x04:
                    // Byte 3: 0 releases the motor, 1 reads, 2 moves (byte 4: 0 min, 1 max, else by
                    // the signed step in bytes 5 and 6), 3 resets to the near end.
                    if (f[3] == 0x01)
                    {
                        BitConverter.GetBytes(focus).CopyTo(r, 7);
                    }
                    else if (f[3] == 0x02)
                    {
                        var target = f[4] == 0x00 ? 0 : f[4] == 0x01 ? FocusMax : focus + BitConverter.ToInt16(f, 5);
                        focus = (short)Math.Clamp(target, 0, FocusMax);
                    }
                    else if (f[3] == 0x03)
                    {
                        focus = 0;
                    }
                    break;
            }
        }

        private static void Laser(byte[] f, byte[] r)
        {
            switch (f[2])
            {
                case 0x00:
                    var distance = Distance();
                    r[6] = (byte)(distance < 0 ? 1 : 0);
                    BitConverter.GetBytes(Math.Max(distance, 0)).CopyTo(r, 7);
                    break;
                case 0x01:
                    laserAccuracy = f[3];
                    break;
                case 0x02:
                    laserRange = f[3];
                    break;
                case 0x03:
                    laserOpen = f[3] == 0x00;
                    break;
            }
        }

        /// <summary>
        /// The target lies 300 mm beyond the motor's zero, so the distance follows the motor. It is
        /// rounded to the accuracy (0: 0.1 mm, 1: 1 mm); a closed laser, or a target beyond a range
        /// given in metres, gives -1.
        /// </summary>
        private static float Distance()
        {
            var step = laserAccuracy == 0 ? 0.1f : 1f;
            var distance = MathF.Round((300f + motorPosition) / step) * step;
            return !laserOpen || (laserRange > 0 && distance > laserRange * 1000f) ? -1 : distance;
        }

        /// <summary>
        /// Focuses by the stored length coefficients: lens position = A + B d + C d² + D d³ + E d⁴.
        /// </summary>
        private static void Autofocus(byte[] r)
        {
            var d = Distance();
            var c = Record(0x02).ToStruct<StructLensLenght>();
            if (d < 0)
            {
                r[6] = 1;
                return;
            }
            var position = c.A + d * (c.B + d * (c.C + d * (c.D + d * c.E)));
            focus = (short)Math.Clamp(MathF.Round(position), 0, FocusMax);
            BitConverter.GetBytes(d).CopyTo(r, 7);
            BitConverter.GetBytes(focus).CopyTo(r, 11);
        }

        /// <summary>
        /// Moves take |distance| / speed; preview, measure and lens-centre positions come from the
        /// stored caliber info (PreviewX, the first area's StartX, and that area's middle).
        /// </summary>
        private static bool Motor(byte[] f, byte[] r)
        {
            var caliber = Record(0x03).ToStruct<StructCaliberInfo>();
            var startX = caliber.StartX?[0] ?? 0f;
            var speed = 0f;
            float target;
            switch (f[2])
            {
                case 0x01:
                    target = 0;
                    Send(r);
                    break;
                case 0x02:
                    target = caliber.PreviewX;
                    break;
                case 0x03:
                    target = startX;
                    break;
                case 0x04:
                    if (f[3] == 0x01)
                    {
                        BitConverter.GetBytes(motorPosition).CopyTo(r, 6);
                        return true;
                    }
                    target = BitConverter.ToSingle(f, 6);
                    speed = BitConverter.ToSingle(f, 10);
                    break;
                case 0x05:
                    target = (startX + (caliber.EndX?[0] ?? 0f)) / 2;
                    break;
                default:
                    return false;
            }
            var seconds = Math.Abs(target - motorPosition) / (speed > 0 ? speed : MotorSpeed);
            Later(seconds, () =>
            {
                motorPosition = target;
                Send(r);
            });
            return false;
        }

        private static bool Control(byte[] f, byte[] r)
        {
            switch (f[2])
            {
                case 0x00:
                    // The measurement runs for the grab params' lines at their frame rate.
                    var id = ++measurement;
                    var frameRate = BitConverter.ToSingle(grabParams, 0);
                    measuring = true;
                    Later(BitConverter.ToInt32(grabParams, 4) / Math.Max(frameRate, 1f), () =>
                    {
                        if (measuring && id == measurement)
                        {
                            measuring = false;
                            Send(Frame(0x06, 0x00, 0x00, (byte)(motorMode == (byte)EnumMotorMode.Preview ? 0x01 : 0x02)));
                        }
                    });
                    break;
                case 0x02:
                    if (f[3] == 0x00)
                    {
                        connectionType = f[4];
                    }
                    r[4] = connectionType;
                    break;
                case 0x03:
                    if (f[3] == 0x00)
                    {
                        Array.Copy(f, 4, grabParams, 0, grabParams.Length);
                    }
                    grabParams.CopyTo(r, 4);
                    break;
                case 0x04:
                    Battery();
                    r[3] = (byte)batteryState;
                    BitConverter.GetBytes((float)batteryLevel).CopyTo(r, 4);
                    r[25] = (byte)(chargeLearned ? 0x55 : 0);
                    r[26] = (byte)(dischargeLearned ? 0x55 : 0);
                    break;
                case 0x05:
                    measuring = false;
                    break;
                case 0x06:
                    Send(r);
                    poweredOff = true;
                    return false;
                case 0x07:
                    if (f[3] == 0x00)
                    {
                        motorMode = f[4];
                    }
                    r[4] = motorMode;
                    break;
                case 0x08:
                    Battery();
                    batteryState = f[3] == 0x01 ? EnumBatteryState.Discharge : EnumBatteryState.Charging;
                    r[3] = 1;
                    break;
                case 0x09:
                    // Restarts the motor and the DSP: a second of silence, then the motor at zero.
                    Send(r);
                    bootedAt = DateTime.Now.AddSeconds(1);
                    motorPosition = 0;
                    measuring = lamp = laserOpen = false;
                    return false;
                default:
                    return false;
            }
            return true;
        }

        /// <summary>
        /// The level moves one percent a second while charging or discharging; reaching full or
        /// empty completes that learning cycle.
        /// </summary>
        private static void Battery()
        {
            var seconds = (DateTime.Now - batteryTime).TotalSeconds;
            batteryTime = DateTime.Now;
            if (batteryState == EnumBatteryState.Charging)
            {
                batteryLevel = Math.Min(100, batteryLevel + seconds);
                chargeLearned |= batteryLevel >= 100;
            }
            else if (batteryState == EnumBatteryState.Discharge)
            {
                batteryLevel = Math.Max(0, batteryLevel - seconds);
                dischargeLearned |= batteryLevel <= 0;
            }
        }

        private static byte[] Record(int key)
        {
            return records.TryGetValue(key, out var record) ? record : new byte[0];
        }

        private static void Store(int key, int page, byte[] frame, int offset)
        {
            records[key] = Put(Record(key), page, frame, offset);
        }

        /// <summary>
        /// An upload's pages (index in byte 4) are kept until its closing frame (index 0xff) stores them.
        /// </summary>
        private static void Upload(int key, byte[] frame, int offset)
        {
            uploads.TryGetValue(key, out var upload);
            if (frame[4] == 0xff)
            {
                records[key] = upload ?? new byte[0];
                uploads.Remove(key);
            }
            else
            {
                uploads[key] = Put(upload ?? new byte[0], frame[4], frame, offset);
            }
        }

        private static byte[] Put(byte[] record, int page, byte[] frame, int offset)
        {
            if (record.Length < (page + 1) * 50)
            {
                Array.Resize(ref record, (page + 1) * 50);
            }
            Array.Copy(frame, offset, record, page * 50, 50);
            return record;
        }

        private static void Page(int key, int page, byte[] reply, int offset)
        {
            var record = Record(key);
            if (page * 50 < record.Length)
            {
                Array.Copy(record, page * 50, reply, offset, Math.Min(50, record.Length - page * 50));
            }
        }

        private static byte[] Frame(byte group, byte command, byte b3, byte b4 = 0)
        {
            var frame = new byte[60];
            frame[0] = 0x12;
            frame[1] = group;
            frame[2] = command;
            frame[3] = b3;
            frame[4] = b4;
            return frame;
        }

        private static void Later(double seconds, Action action)
        {
            Task.Delay(TimeSpan.FromSeconds(seconds)).ContinueWith(_ =>
            {
                lock (Sync)
                {
                    action();
                }
            });
        }

        /// <summary>
        /// Ends the frame with 0xff and the sum that CmdHelper.Sum makes.
        /// </summary>
        private static void Send(byte[] frame)
        {
            frame[frame.Length - 2] = 0xff;
            frame[frame.Length - 1] = CmdHelper.Sum(frame);
            port.Write(frame, 0, frame.Length);
            port.Flush();
        }
    }
}
