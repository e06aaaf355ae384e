/*
 * Tests the USB camera class and its lower-level extern wrapper against one enumerated device.
 * Find requires that exactly one camera is listed. Open builds a ToupcamCameraExtern from that
 * camera's Id and flag, but with a sensor model and FPGA version chosen by the test, so
 * model-specific rules can be exercised on the same device. The tests cover a full CameraJob
 * session, a binning that spans both axes, and fixed wavelengths. They also cover a parameter
 * record written to and read from the camera, and how binning, frame rate and pixel formats become
 * device options.
 */
using Cameras.Toupcam;
using System;
using System.Linq;
using Xunit;

namespace Cameras.Tests
{
    public class ToupcamCameraTests
    {
        private static ToupcamCameraInfo Find()
        {
            return (ToupcamCameraInfo)new ToupcamEnumerate().GetCameras().Single();
        }

        private static ToupcamCameraExtern Open(ToupcamCameraInfo info, string model, string fpga)
        {
            // Only Id and CameraFlag are taken from the enumerated info, so the model and FPGA
            // strings passed in decide which rules the wrapper applies.
            var camera = new ToupcamCameraExtern(new ToupcamCameraInfo { Id = info.Id, SensorModel = model, FpgaVersion = fpga, CameraFlag = info.CameraFlag }, null);
            Assert.True(camera.OpenCamera());
            return camera;
        }

        [Fact]
        public void ToupcamCameraWorks()
        {
            var info = Find();
            // The serial number loses its leading T and P; flag 64 is a USB3 connection.
            Assert.Equal(("2025A0117", EnumSensorType.CamT, EnumConnectionMethod.Usb30, false), (info.SensorSN, info.SensorType, info.ConnectionMethod, info.USB30_OVER_USB20));
            Assert.Equal(("SIM1280KMA", "1.3"), (info.SensorModel, info.FpgaVersion));
            var inf = new BrireToInf { SensorSN = info.SensorSN, SensorType = EnumSensorType.CamT, Bands = 96, Coefficients = new[] { 400f, 5f } };
            // Software triggering is not tested here, so Run expects one started/stopped pair.
            var frames = CameraJob.Run(new ToupcamCamera(info, inf), 2000f, CameraJob.Zone(0, 16, 32), false);
            Assert.InRange(CameraJob.Mean(frames[0]), 1, 4095);

            // One binning option bins both axes on this model, so a sample binning change resets the band zone too.
            var camera = new ToupcamCamera(info, inf);
            camera.OpenCamera(CameraJob.Zone(0, 16, 32));
            Assert.True(camera.SetSampleBinning(EnumBinning.Binning2));
            var (samples, bands) = (camera.GetSamples(), camera.GetBands());
            // After the change the band zone covers every band, with Value equal to Max at 48
            // instead of the 32 opened with, and band binning reads Binning2 although it was never
            // set.
            Assert.Equal((128u, 48u, 48u, EnumBinning.Binning2), (samples.Max, bands.Max, bands.Value, camera.GetBandBinning().Value));
            var frame = CameraJob.Grab(camera, 1)[0];
            // Frames and wavelengths follow the reset zone, with 48 bands and as many samples as
            // GetSamples reports.
            Assert.Equal(((int)samples.Value, 48, 48), (frame.Samples, frame.Bands, camera.GetWavelength().Wavelengths.Length));
            camera.CloseCamera();

            // With fixed wavelengths the band zone is the whole sensor at any band binning.
            inf.FixedWavelengths = new[] { 450f, 600f };
            camera = new ToupcamCamera(info, inf);
            camera.OpenCamera();
            // No zone is passed to OpenCamera here, and binning must succeed going to 2 and back
            // to 1.
            Assert.True(camera.SetBandBinning(EnumBinning.Binning2));
            Assert.True(camera.SetBandBinning(EnumBinning.Binning1));
            camera.CloseCamera();
        }

        [Fact]
        public void ParameterFileInTheCameraEeprom()
        {
            var info = Find();
            var camera = Open(info, info.SensorModel, info.FpgaVersion);
            var inf = new BrireToInf
            {
                DeviceCode = 5030, DisplayModel = "HS-T", InternalSN = "I-9", InstrumentSN = "N-9", SensorSN = info.SensorSN, SensorType = EnumSensorType.CamT,
                SoftwareVersion = "2.1.0", HardwareVersion = "3", Description = "bench", Coefficients = new[] { 400f, 2.5f, 0.001f, 0f, 0f, 0f },
                Bands = 96, Binning = 2, BandStart = 4, BandNumber = 40, FixedWavelengths = new[] { 450.5f, 600f }, PixelSize = 3.45f, ReverseX = true, IsNeutral = true,
            };
            // The record is written and read back on one open handle, which is then closed
            // directly through toupcam because this wrapper was opened without CloseCamera's
            // session.
            Assert.True(camera.SetBrireToInf(inf));
            Assert.True(camera.GetBrireToInf(out var read));
            camera.toupcam.Close();
            Assert.Equal((5030, "HS-T", "I-9", "N-9", info.SensorSN, EnumSensorType.CamT), (read.DeviceCode, read.DisplayModel, read.InternalSN, read.InstrumentSN, read.SensorSN, read.SensorType));
            // ReverseY and IsPrototype were never set and must read back false.
            Assert.Equal(("2.1.0", "3", "bench", 3.45f, true, false, true, false), (read.SoftwareVersion, read.HardwareVersion, read.Description, read.PixelSize, read.ReverseX, read.ReverseY, read.IsNeutral, read.IsPrototype));
            // GetBandStart and GetBandNumber return 8 and 80 for the 4 and 40 written alongside
            // Binning 2.
            Assert.Equal((96u, (byte)2, 8, 80), (read.Bands, read.Binning, read.GetBandStart(), read.GetBandNumber()));
            Assert.Equal(inf.Coefficients, read.Coefficients);
            Assert.Equal(inf.FixedWavelengths, read.FixedWavelengths);
            // CreateTime is compared as text, so it only has to survive to the precision that
            // ToString shows.
            Assert.Equal(inf.CreateTime.ToString(), read.CreateTime.ToString());
        }

        [Fact]
        public void BinningSizeIndexAndPixelFormatCasts()
        {
            var info = Find();
            // This sensor takes binning as a size index in a 3 x 3 grid: column horizontal, row vertical.
            var grid = Open(info, "I3CMOS02300KMA", "1.3");
            // Each axis has three binnings, so horizontal 2 is column 1 and vertical 4 is row 2,
            // giving index 2 × 3 + 1 = 7.
            Assert.True(grid.SetSizeIndex(0));
            Assert.True(grid.SetHorizontalBinning(2, null, null));
            Assert.True(grid.SetVerticalBinning(4, null, null));
            Assert.True(grid.GetSizeIndex(out var index));
            Assert.Equal(7u, index);
            grid.GetHorizontalBinning(out var horizontal, out _);
            grid.GetVerticalBinning(out var vertical, out var binnings);
            Assert.Equal((EnumBinning.Binning2, EnumBinning.Binning4, 3), (horizontal, vertical, binnings.Count));
            grid.SetSizeIndex(0);
            // The bandwidth is the rate in tenths over (max + min) / (2 bandwidth): 300 / (1510 / 200) = 39.7.
            Assert.True(grid.SetFrameRate(30f));
            grid.toupcam.get_Option(ToupcamExtern.eOPTION.OPTION_BANDWIDTH, out var bandwidth);
            // The computed 39.7 is stored as 39, so the option is truncated rather than rounded.
            Assert.Equal(39, bandwidth);
            // Bandwidth is set back to 100 before closing, so the shared device does not keep the
            // reduced value.
            grid.toupcam.put_Option(ToupcamExtern.eOPTION.OPTION_BANDWIDTH, 100);
            grid.toupcam.Close();

            var camera = Open(info, info.SensorModel, info.FpgaVersion);
            // Every value the enum defines must be accepted and read back as itself.
            foreach (var format in Enum.GetValues<EnumPixelFormat>())
            {
                Assert.True(camera.SetPixelFormat(format));
                Assert.True(camera.GetPixelFormat(out var read));
                Assert.Equal(format, read);
            }
            camera.toupcam.get_Option(ToupcamExtern.eOPTION.OPTION_PIXEL_FORMAT, out var raw);
            // The raw option shows what the format set last in the loop became on this model.
            Assert.Equal(ToupcamExtern.ePIXELFORMAT.PIXELFORMAT_RAW16, (ToupcamExtern.ePIXELFORMAT)raw);
            // Mono12 is set before every close here and below, so the device is left in one known
            // format.
            camera.SetPixelFormat(EnumPixelFormat.Mono12);
            camera.toupcam.Close();

            // Mono16 is HDR12HL on these models, but for IUA4200KMB with FPGA 2.16.
            foreach (var (model, fpga, expected) in new[] { ("sMAX04BM", "1.0", ToupcamExtern.ePIXELFORMAT.PIXELFORMAT_HDR12HL), ("IUA4200KMB", "2.15", ToupcamExtern.ePIXELFORMAT.PIXELFORMAT_HDR12HL), ("IUA4200KMB", "2.16", ToupcamExtern.ePIXELFORMAT.PIXELFORMAT_RAW16) })
            {
                // Each pass reopens the same device under a different model and FPGA version, so
                // only the model rule decides which raw format Mono16 maps to, while
                // GetPixelFormat must still report Mono16.
                camera = Open(info, model, fpga);
                Assert.True(camera.SetPixelFormat(EnumPixelFormat.Mono16));
                camera.toupcam.get_Option(ToupcamExtern.eOPTION.OPTION_PIXEL_FORMAT, out raw);
                Assert.Equal(expected, (ToupcamExtern.ePIXELFORMAT)raw);
                Assert.True(camera.GetPixelFormat(out var read));
                Assert.Equal(EnumPixelFormat.Mono16, read);
                camera.SetPixelFormat(EnumPixelFormat.Mono12);
                camera.toupcam.Close();
            }
        }
    }
}
