/*
 * Tests the Zenlano USB driver and the helpers it uses. It covers saving and loading the encrypted
 * BrireToInf calibration file and opening the one enumerated camera. It checks setting each
 * parameter while recording lifecycle events and ParamChanged groups, fixed-wavelength devices and
 * the order in which OpenCamera applies parameters. It also checks band ROI clamping and merging,
 * and the WavelengthHandler and GrabDataHandler functions. Find and Inf give every test a fresh
 * info and a 128-band calibration with coefficients {400, 5}; no test depends on another's state.
 */
using Cameras.Parms;
using Cameras.Tools;
using Cameras.Zenlano;
using Hyperspectral.Tools;
using System;
using System.Collections.Generic;
using System.Globalization;
using System.IO;
using System.Linq;
using Xunit;

namespace Cameras.Tests
{
    public class ZenlanoCameraTests
    {
        private static ICameraInfo Find()
        {
            return new ZenlanoEnumerate().GetCameras().Single();
        }

        /// <summary>
        /// Sets the sensor type to CamTH whatever the info says. The coefficients {400, 5} put
        /// adjacent bands 5 nm apart, which the wavelength checks below build on.
        /// </summary>
        private static BrireToInf Inf(ICameraInfo info)
        {
            return new BrireToInf { SensorSN = info.SensorSN, SensorType = EnumSensorType.CamTH, Bands = 128, Coefficients = new[] { 400f, 5f } };
        }

        [Fact]
        public void ParameterFileSavesAndLoads()
        {
            // The temp path has no extension because Save appends ".briretoinf", as the read below
            // shows.
            var file = Path.Combine(Path.GetTempPath(), Guid.NewGuid().ToString("N"));
            // The text carries "lamp hours = 12" as well as the calibration keys; the Decrypt
            // check below shows that line is still in the saved text.
            var text = string.Join(Environment.NewLine, "device code = 5030", "sensor sn = 5A3C19", "sensor type = 7", "coefficients = 400,5.5,0.01",
                "bands = 224", "binning = 2", "band start = 12", "band number = 100", "fixed wavelengths = 450,550", "reverse x = True", "lamp hours = 12");
            var inf = BrireToInf.FromText(text);
            // DisplayModel and InstrumentSN are not in the text; they are set here so the round
            // trip covers them too.
            inf.DisplayModel = "HS-Line";
            inf.InstrumentSN = "N-1";
            // A culture with decimal commas still saves the values apart.
            var culture = CultureInfo.CurrentCulture;
            CultureInfo.CurrentCulture = new CultureInfo("de-DE");
            BrireToInf.Save(file, inf);
            // The culture is restored right after Save, so FromFile runs under the original
            // culture.
            CultureInfo.CurrentCulture = culture;

            var read = BrireToInf.FromFile(file + ".briretoinf");
            Assert.Equal((5030, "HS-Line", "N-1", "5A3C19", EnumSensorType.CamTH), (read.DeviceCode, read.DisplayModel, read.InstrumentSN, read.SensorSN, read.SensorType));
            Assert.Equal(new[] { 400f, 5.5f, 0.01f }, read.Coefficients);
            // Worked example: the file gives binning 2, band start 12 and band number 100, and
            // GetBandStart and GetBandNumber return 24 and 200, the stored values times the
            // binning. FixedCount 2 is the count of the two fixed wavelengths.
            Assert.Equal((224u, (byte)2, 24, 200, 2), (read.Bands, read.Binning, read.GetBandStart(), read.GetBandNumber(), read.FixedCount));
            Assert.Equal(new[] { 450f, 550f }, read.FixedWavelengths);
            Assert.True(read.ReverseX);
            // ReverseY was not in the text and reads back false.
            Assert.False(read.ReverseY);
            // CreateTime is compared through ToString, so any precision that ToString does not
            // show is not checked.
            Assert.Equal(inf.CreateTime.ToString(), read.CreateTime.ToString());
            // The saved file holds encrypted text; decrypting it with the key the saver uses shows
            // the extra key survived.
            Assert.Contains("lamp hours = 12", EncryptTool.Decrypt(File.ReadAllText(file + ".briretoinf"), "ENCRYPTION_KEY_PLACEHOLDER"));

            File.Copy(file + ".briretoinf", file + ".txt");
            // The same bytes under a .txt name throw FormatException, so FromFile rejects the file
            // by its extension and not by its content.
            Assert.Throws<FormatException>(() => BrireToInf.FromFile(file + ".txt"));
            // A missing file throws FileNotFoundException.
            Assert.Throws<FileNotFoundException>(() => BrireToInf.FromFile(file + ".none.briretoinf"));
            File.Delete(file + ".txt");
            File.Delete(file + ".briretoinf");
        }

        [Fact]
        public void ZenlanoCameraWorks()
        {
            var info = Find();
            Assert.Equal(("5A3C19", EnumSensorType.CamTH, EnumConnectionMethod.USB3), (info.SensorSN, info.SensorType, info.ConnectionMethod));
            var camera = new ZenlanoCamera(info, Inf(info));
            var events = new List<string>();
            camera.CameraOpened += () => events.Add("opened");
            camera.GrabStarted += () => events.Add("started");
            camera.GrabStopped += () => events.Add("stopped");
            camera.CameraClosed += () => events.Add("closed");
            // Each ParamChanged array is kept as one entry, so the grouping and the order of the
            // types per call are checked below.
            var changes = new List<EnumParamType[]>();
            camera.ParamChanged += types => changes.Add(types);

            // OpenCamera takes its parameters in any order; here they are exposure, gain, band
            // binning and a band zone.
            camera.OpenCamera(new ExposureTime(0, 0, 2000), new Gain(0, 0, 50), new BandBinning(null, EnumBinning.Binning2), CameraJob.Zone(1, 10, 20));
            Assert.Equal(new[] { "opened" }, events);
            // Applying parameters inside OpenCamera raises no ParamChanged.
            Assert.Empty(changes);
            Assert.Equal((2000f, 10f), (camera.GetExposureTime().Value, camera.GetExposureTime().Min));
            Assert.Equal((50f, 255f, 0f), (camera.GetGain().Value, camera.GetGain().Max, camera.GetGain().Min));
            Assert.Equal(EnumBinning.Binning2, camera.GetBandBinning().Value);
            // Worked example: Value 20 is the zone size, Max 64 is the 128 rows at binning 2, and
            // Inc 2 is the step for band sizes.
            Assert.Equal((20u, 64u, 2u), (camera.GetBands().Value, camera.GetBands().Max, camera.GetBands().Inc));
            // 320 samples at sample binning 1.
            Assert.Equal(320u, camera.GetSamples().Value);

            // 2 bands a row at binning 2: 400 + 10 i, rows 10 to 29 of the zone.
            var wavelength = camera.GetWavelength();
            // Pixels covers all 64 binned rows, while Wavelengths below covers only the 20 rows of
            // the zone.
            Assert.Equal(64, wavelength.Pixels.Length);
            // Worked example: coefficients 400 and 5 at binning 2 give 400 + 10 i per binned row
            // i. The zone at offset 10 with size 20 gives i = 10 to 29, that is 500 to 690.
            Assert.Equal(Enumerable.Range(10, 20).Select(i => 400f + 10 * i), wavelength.Wavelengths);

            Assert.True(camera.SetAcquisitionFrameRate(40f));
            // The frame-rate range is 1 to 500, and 40 is accepted within it.
            Assert.Equal((40f, 1f, 500f), (camera.GetAcquisitionFrameRate().Value, camera.GetAcquisitionFrameRate().Min, camera.GetAcquisitionFrameRate().Max));
            Assert.True(camera.SetExposureTime(1000f));
            Assert.True(camera.SetGain(0f));
            Assert.True(camera.SetExposureMode(EnumExposureMode.Continuous));
            // The set call returns true but the value reads back as Gradient, so the driver stores
            // Continuous under another mode.
            Assert.Equal(EnumExposureMode.Gradient, camera.GetExposureMode().Value);
            Assert.True(camera.SetExposureMode(EnumExposureMode.Off));
            Assert.True(camera.SetPixelFormat(EnumPixelFormat.Mono12));
            // Mono8 is refused, and the next assertion shows Mono12 is kept.
            Assert.False(camera.SetPixelFormat(EnumPixelFormat.Mono8));
            Assert.Equal(EnumPixelFormat.Mono12, camera.GetPixelFormat().Value);
            Assert.True(camera.SetTriggerMode(EnumTriggerMode.Line1));
            Assert.Equal(EnumTriggerMode.Line1, camera.GetTriggerMode().Value);
            Assert.True(camera.SetTriggerMode(EnumTriggerMode.Off));
            Assert.True(camera.SetTriggerActivation(EnumTriggerActivation.LevelLow));
            Assert.Equal(EnumTriggerActivation.LevelLow, camera.GetTriggerActivation().Value);
            // Four trigger activations are offered.
            Assert.Equal(4, camera.GetTriggerActivation().List.Count);
            Assert.True(camera.SetSampleBinning(EnumBinning.Binning2));
            // Sample binning 2 halves the samples: 320 / 2 = 160.
            Assert.Equal((EnumBinning.Binning2, 160u), (camera.GetSampleBinning().Value, camera.GetSamples().Value));
            Assert.True(camera.SetSampleBinning(EnumBinning.Binning1));
            Assert.True(camera.SetSampleDirection(EnumDirection.Reverse));
            Assert.Equal(EnumDirection.Reverse, camera.GetSampleDirection().Value);
            Assert.True(camera.SetBandDirection(EnumDirection.Reverse));
            Assert.Equal(EnumDirection.Reverse, camera.GetBandDirection().Value);
            // Reversed, the first wavelength is that of binned row 29: 400 + 290 = 690.
            Assert.Equal(690f, camera.GetWavelength().Wavelengths[0]);
            Assert.True(camera.SetBandDirection(EnumDirection.Original));
            // Worked example: one entry per set call that changed something. SetExposureTime also
            // reports AcquisitionFrameRate. The repeated ExposureMode, TriggerMode, SampleBinning
            // and BandDirection entries come from the pairs of calls above. Sample binning also
            // reports Samples and AcquisitionFrameRate, and band direction reports Wavelength
            // first.
            Assert.Equal(new[]
            {
                "AcquisitionFrameRate", "ExposureTime,AcquisitionFrameRate", "Gain", "ExposureMode", "ExposureMode", "PixelFormat", "TriggerMode", "TriggerMode",
                "TriggerActivation", "SampleBinning,Samples,AcquisitionFrameRate", "SampleBinning,Samples,AcquisitionFrameRate", "SampleDirection",
                "Wavelength,BandDirection", "Wavelength,BandDirection",
            }, changes.Select(c => string.Join(",", c)));

            var frames = CameraJob.Grab(camera, 3);
            // Worked example: sample binning is back at 1 and the zone has 20 rows, with two bytes
            // per Mono12 value: 320 × 20 × 2 = 12800 bytes.
            Assert.All(frames, f => Assert.Equal((320, 20, 320 * 20 * 2, EnumPixelFormat.Mono12), (f.Samples, f.Bands, f.Values.Length, f.PixelFormat)));
            Assert.True(frames[2].Milliseconds > frames[0].Milliseconds);
            // Exposure doubles from 1000 to 2000 between the two grabs.
            camera.SetExposureTime(2000f);
            var brighter = CameraJob.Grab(camera, 1)[0];
            // Precision 1 rounds the ratio to one decimal, so it must lie from 1.95 up to, but not
            // including, 2.05.
            Assert.Equal(2.0, CameraJob.Mean(brighter) / CameraJob.Mean(frames[0]), 1);
            // Each of the two Grab calls adds its own started and stopped; SetExposureTime between
            // them adds no event.
            Assert.Equal(new[] { "opened", "started", "stopped", "started", "stopped" }, events);
            camera.CloseCamera();
            Assert.Equal("closed", events.Last());
            // IsOpen turns false once CloseCamera has run.
            Assert.False(camera.IsOpen);
        }

        [Fact]
        public void FixedWavelengthDevice()
        {
            var info = Find();
            var inf = Inf(info);
            inf.DeviceCode = 5030;
            inf.Bands = 30;
            // Worked example: with coefficients 401 and 20 the calibration gives 401 + 20 i. The
            // expected wavelengths are these calibrated values, not the device grid's own numbers.
            inf.Coefficients = new[] { 401f, 20f };
            var camera = new ZenlanoCamera(info, inf);
            camera.OpenCamera();
            // The bands nearest the built-in grid of 5030: 30 from 400 nm, 20 nm apart.
            Assert.Equal(Enumerable.Range(0, 30).Select(i => 401f + 20 * i), camera.GetWavelength().Wavelengths);
            camera.CloseCamera();

            inf = Inf(info);
            inf.Bands = 3;
            inf.Coefficients = new[] { 400f, 100f };
            // Worked example: coefficients 400 and 100 over 3 bands give 400, 500 and 600. The
            // fixed list asks for them in the order 600, 400, 500, that is bands 2, 0, 1.
            inf.FixedWavelengths = new[] { 600f, 400f, 500f };
            camera = new ZenlanoCamera(info, inf);
            camera.OpenCamera(new ExposureTime(0, 0, 5000), new BandBinning(null, EnumBinning.Binning2));
            // The requested band binning 2 is not applied; binning stays 1 while fixed wavelengths
            // are in use.
            Assert.Equal(EnumBinning.Binning1, camera.GetBandBinning().Value);
            // The wavelengths keep the order of the fixed list rather than being sorted.
            Assert.Equal(new[] { 600f, 400f, 500f }, camera.GetWavelength().Wavelengths);
            var frame = CameraJob.Grab(camera, 1)[0];
            camera.CloseCamera();
            // Worked example: 3 bands × 320 samples × 2 bytes = 1920 bytes.
            Assert.Equal((3, 320 * 3 * 2), (frame.Bands, frame.Values.Length));
            // The rows come in the order of the fixed wavelengths; the scene brightens with the row.
            var rows = Enumerable.Range(0, 3).Select(r => BitConverter.ToUInt16(frame.Values, r * 640)).ToArray();
            // Worked example: the rows are sensor bands 2, 0 and 1, so by brightness row 0 (band
            // 2) is highest, then row 2 (band 1), then row 1 (band 0).
            Assert.True(rows[0] > rows[2] && rows[2] > rows[1]);
        }

        [Fact]
        public void OpenCameraAppliesParametersInTypeOrderWithFileDirections()
        {
            var info = Find();
            var inf = Inf(info);
            // ReverseY in the file is applied at open as a reversed band direction, while the
            // sample direction stays Original.
            inf.ReverseY = true;
            var camera = new ZenlanoCamera(info, inf);
            // Binning goes before the band ROI whatever the order given, so the zone is in binned rows.
            camera.OpenCamera(CameraJob.Zone(0, 4, 20), new BandBinning(null, EnumBinning.Binning2));
            // The 20 rows are binned rows of the 64 available at binning 2.
            Assert.Equal(20u, camera.GetBands().Value);
            Assert.Equal(EnumDirection.Reverse, camera.GetBandDirection().Value);
            Assert.Equal(EnumDirection.Original, camera.GetSampleDirection().Value);
            camera.CloseCamera();

            camera = new ZenlanoCamera(info, inf);
            // A null entry among the parameters is accepted, and the explicit directions override
            // the file's ReverseY.
            camera.OpenCamera(null, new BandDirection { Value = EnumDirection.Original }, new SampleDirection { Value = EnumDirection.Reverse });
            Assert.Equal(EnumDirection.Original, camera.GetBandDirection().Value);
            Assert.Equal(EnumDirection.Reverse, camera.GetSampleDirection().Value);
            camera.SetSampleDirection(EnumDirection.Original);
            camera.CloseCamera();
            // A null calibration is refused by the constructor, before any camera is opened.
            Assert.Throws<ArgumentNullException>(() => new ZenlanoCamera(info, null));
        }

        [Fact]
        public void BandROIIsClampedAndOverlappingZonesMerge()
        {
            var info = Find();
            var camera = new ZenlanoCamera(info, Inf(info));
            // Band binning 1 leaves the full 128 rows for the zones below.
            camera.OpenCamera(new BandBinning(null, EnumBinning.Binning1));
            // Offset pulled in so the zone fits the 128 rows, sizes and offsets rounded down to the step of 2.
            Assert.True(camera.SetBandROI(CameraJob.Zone(1, 120, 21)));
            var zone = camera.GetBandROI().BandZones.Single(z => z.Enable);
            // Worked example: 128 − 21 = 107 is rounded down to offset 106, and size 21 is rounded
            // down to 20, so the zone covers rows 106 to 125.
            Assert.Equal((1, 106, 20), (zone.Index, zone.Offset.Value, zone.Size.Value));
            Assert.Equal(20u, camera.GetBands().Value);
            // An overlapping zone merges with it into one read-out span of rows 90 to 125.
            Assert.True(camera.SetBandROI(CameraJob.Zone(2, 90, 30)));
            // Worked example: rows 90 to 119 overlap rows 106 to 125, and the merged span 90 to
            // 125 has 36 rows, not 20 + 30.
            Assert.Equal(36u, camera.GetBands().Value);
            // Merging changes only the read-out; both zones stay listed as enabled.
            Assert.Equal(2, camera.GetBandROI().BandZones.Count(z => z.Enable));
            // A separate zone adds its own rows; the wavelengths follow the zones.
            Assert.True(camera.SetBandROI(CameraJob.Zone(3, 0, 10)));
            // Rows 0 to 9 overlap nothing, so 36 + 10 = 46.
            Assert.Equal(46u, camera.GetBands().Value);
            Assert.Equal(46, camera.GetWavelength().Wavelengths.Length);
            // A zone disabled goes back to the full height.
            foreach (var index in new[] { 1, 2, 3 })
            {
                // A zone is switched off by passing Enable false; its offset and size are then
                // irrelevant.
                Assert.True(camera.SetBandROI(new BandZone(index, false, new Integer(0, 0, 0, 0), new Integer(0, 0, 0, 0))));
            }
            // With all three zones off, the full 128 rows are read again.
            Assert.Equal(128u, camera.GetBands().Value);
            camera.CloseCamera();
        }

        [Fact]
        public void WavelengthPolynomialFixedSelectionAndKeepBands()
        {
            // 400 + 2 p + 0.01 p² at p = 0, 2, 4, 6 (4 positions over 8 bands).
            Assert.Equal(new[] { 400f, 404.04f, 408.16f, 412.36f }, WavelengthHandler.GetWaveLength(8, new[] { 400f, 2f, 0.01f }, 4));
            var pixels = new[] { 1f, 2f, 3f, 4f };
            var wavelengths = new[] { 400f, 410f, 420f, 430f };
            // Worked example: 428 is nearest 430 at index 3, and 390 lies below the range and
            // takes index 0. Both ref arrays are replaced by the chosen entries, in the order of
            // the targets.
            Assert.Equal(new[] { 3, 0 }, WavelengthHandler.GetFixedWavelengths(ref pixels, ref wavelengths, new[] { 428f, 390f }));
            Assert.Equal(new[] { 4f, 1f }, pixels);
            Assert.Equal(new[] { 430f, 400f }, wavelengths);
            pixels = wavelengths = new[] { 400f, 405f, 410f, 415f, 420f };
            // Worked example: 3 targets starting at 400, 10 nm apart, are 400, 410 and 420, at
            // indices 0, 2 and 4. Both refs point to the same array here.
            Assert.Equal(new[] { 0, 2, 4 }, WavelengthHandler.GetFixedWavelengths(ref pixels, ref wavelengths, 3, 10f, 400f));
            var zones = new List<BandZone> { CameraJob.Zone(0, 3, 1), CameraJob.Zone(1, 0, 2), new BandZone(2, false, new Integer(0, 0, 0, 1), new Integer(0, 0, 0, 1)) };
            // Worked example: zone 0 gives element 3 (value 4) and zone 1 gives elements 0 and 1
            // (values 1 and 2); the disabled zone adds nothing. The result follows position order,
            // not zone order.
            Assert.Equal(new[] { 1f, 2f, 4f }, WavelengthHandler.WaveLengthROI(new[] { 1f, 2f, 3f, 4f, 5f }, zones));
            // When no zone is enabled, the whole array comes back.
            Assert.Equal(new[] { 1f, 2f }, WavelengthHandler.WaveLengthROI(new[] { 1f, 2f }, zones.Skip(2).ToList()));

            // 2 samples × 3 bands with 4 bytes per band row, that is 2 bytes per sample.
            var frame = new GrabData { Samples = 2, Bands = 3, Values = new byte[] { 1, 1, 1, 1, 2, 2, 2, 2, 3, 3, 3, 3 } };
            // Bands 2 and 0 are kept in the requested order, and Bands drops to 2.
            GrabDataHandler.KeepBands(frame, new[] { 2, 0 });
            Assert.Equal(2, frame.Bands);
            Assert.Equal(new byte[] { 3, 3, 3, 3, 1, 1, 1, 1 }, frame.Values);
        }
    }
}
