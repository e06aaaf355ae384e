/*
 * Runs one demonstration picked by the first argument and returns its result as the process exit
 * code: 0 on success, 1 on a failure or an unknown section. The hyperspectral section needs no
 * hardware. The cameras section saves a parameter file for the first listed Zenlano camera and
 * grabs one frame. The stepmotor and singlechip sections open the serial port given as the second
 * argument.
 */
using Cameras;
using Cameras.Enumerates;
using Cameras.Parms;
using Cameras.Zenlano;
using Hyperspectral.Index;
using Hyperspectral.Tools;
using Singlechips;
using StepMotors;
using System;
using System.IO;
using System.Linq;
using System.Threading.Tasks;

namespace Example
{
    /// <summary>
    /// One short section per library: dotnet run --project example -- &lt;section&gt; [port]
    /// </summary>
    public static class Program
    {
        public static async Task<int> Main(string[] args)
        {
            // With no argument the switch sees the empty string, which falls through to the usage
            // message.
            switch (args.Length > 0 ? args[0] : "")
            {
                case "hyperspectral":
                    return HyperspectralSection();
                case "cameras":
                    return CamerasSection();
                case "stepmotor":
                    // The port is read from the second argument, so these two sections need it to
                    // be given.
                    return await StepMotorSection(args[1]);
                case "singlechip":
                    return await SinglechipSection(args[1]);
                default:
                    Console.WriteLine("usage: <hyperspectral|cameras|stepmotor|singlechip> [port]");
                    return 1;
            }
        }

        private static int HyperspectralSection()
        {
            var index = new SoilPHIndex();
            foreach (var param in index.GetIndexParams())
            {
                Console.WriteLine($"{param.Name} {param.Value} nm: {param.DescriptionEN}");
            }
            // Two reflectances are derived from fixed sample numbers; both feed the soil pH index
            // and, against a fixed reference of 0.5 and 0.7, the spectral angle.
            var blue = Calculate.ReflexCalibration(600f, 100f, 1100f, 0.99f);
            var infrared = Calculate.ReflexCalibration(800f, 100f, 1100f, 0.99f);
            Console.WriteLine($"reflectance blue {blue}, infrared {infrared}: soil pH {index.Calculate(blue, infrared)}");
            Console.WriteLine("spectral angle " + Calculate.SpectralAngle(new[] { blue, infrared }, new[] { 0.5f, 0.7f }));
            return 0;
        }

        private static int CamerasSection()
        {
            // A parameter file for the Zenlano camera: its serial number and wavelength calibration.
            var sensorSN = new ZenlanoEnumerate().GetCameras().First().SensorSN;
            var file = Path.Combine(Path.GetTempPath(), "zenlano.briretoinf");
            // The file is written and read back, so the camera is found through its parameters;
            // Single throws unless exactly one camera matches them.
            BrireToInf.Save(file, new BrireToInf { SensorSN = sensorSN, SensorType = EnumSensorType.CamTH, DisplayModel = "HS-Line", Bands = 128, Coefficients = new[] { 400f, 5f } });
            var camera = CameraEnumerate.GetCameras(BrireToInf.FromFile(file)).Single();
            camera.OpenCamera(new ExposureTime(0, 0, 2000f));
            // The handler fires for each grabbed frame; TrySetResult keeps the first and ignores
            // later ones, so further frames do not throw.
            var frame = new TaskCompletionSource<GrabData>();
            camera.GrabedData += data => frame.TrySetResult(data);
            camera.StartGrab();
            // Waits up to 5000 ms, and grabbing is stopped either way before the result is
            // checked.
            var grabbed = frame.Task.Wait(5000);
            camera.StopGrab();
            if (!grabbed)
            {
                Console.WriteLine("no frame");
                camera.CloseCamera();
                return 1;
            }
            // Reading Result does not block here, because the wait already confirmed the task
            // completed.
            Console.WriteLine($"{camera.Info.DisplayModel} {camera.Info.SensorSN}: frame of {frame.Task.Result.Samples} samples x {frame.Task.Result.Bands} bands, {frame.Task.Result.Values.Length} bytes");
            Console.WriteLine("first wavelengths: " + string.Join(", ", camera.GetWavelength().Wavelengths.Take(5)));
            camera.CloseCamera();
            return 0;
        }

        private static async Task<int> StepMotorSection(string port)
        {
            var motor = new StepMotor(1, 5f);
            if (!await motor.Open(port))
            {
                Console.WriteLine("no controller on " + port);
                return 1;
            }
            await motor.Rest();
            await motor.MoveAbs(10f);
            // Position is printed twice: as raw pulses, and converted to millimetres through
            // Pulses2Millimeter.
            Console.WriteLine($"position {motor.Position} pulses = {motor.Pulses2Millimeter(motor.Position)} mm");
            await motor.Close();
            return 0;
        }

        private static async Task<int> SinglechipSection(string port)
        {
            var chip = new Singlechip();
            if (!await chip.Open(port))
            {
                Console.WriteLine("no board on " + port);
                return 1;
            }
            Console.WriteLine($"{chip.Info.DisplayModel} {chip.Info.SerialNumber} software {chip.Info.SoftwareVersion}");
            var complete = new TaskCompletionSource<bool>();
            chip.MeasureComplete += status =>
            {
                Console.WriteLine("measure complete: " + status);
                complete.TrySetResult(true);
            };
            await chip.SendMeasure();
            // Waits for MeasureComplete or 10 s, whichever comes first; the exit code is 0 only if
            // the event fired.
            await Task.WhenAny(complete.Task, Task.Delay(10000));
            chip.Close();
            return complete.Task.IsCompleted ? 0 : 1;
        }
    }
}
