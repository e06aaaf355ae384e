/*
 * Tests the Zenlano CameraLink driver against its one enumerated camera. The first test opens it
 * with exposure, gain and a band zone, then checks the reported ranges and sets every parameter.
 * Along the way it records the lifecycle events and ParamChanged types, then grabs three frames.
 * The second test checks how an unaligned band range is rounded and that ROI offsets stay relative
 * to the band start. It also checks that opening fails while the grabber configuration file is
 * moved away. Find and Inf give each test a fresh info and a 256-band calibration with
 * coefficients {400, 2}.
 */
using Cameras.Parms;
using Cameras.ZenlanoCameraLink;
using Cameras.ZenlanoCameraLink.Entitys;
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using Xunit;

namespace Cameras.Tests
{
    public class ZenlanoCameraLinkTests
    {
        /// <summary>
        /// Single() throws unless exactly one camera is found; the cast exposes Resource for the
        /// resource-name check.
        /// </summary>
        private static ZenlanoCameraLinkInfo Find()
        {
            return (ZenlanoCameraLinkInfo)new ZenlanoCameraLinkEnumerate().GetCameras().Single();
        }

        /// <summary>
        /// Uses a fixed serial number and sensor type, which the first test asserts the enumerated
        /// camera reports. BandStart and BandNumber select the file's band range the camera reads.
        /// </summary>
        private static BrireToInf Inf(int bandStart, int bandNumber)
        {
            return new BrireToInf { SensorSN = "7C21E4", SensorType = EnumSensorType.CamTHCL, Bands = 256, Coefficients = new[] { 400f, 2f }, BandStart = bandStart, BandNumber = bandNumber };
        }

        [Fact]
        public void ZenlanoCameraLinkWorks()
        {
            var info = Find();
            Assert.Equal(("7C21E4", EnumSensorType.CamTHCL, EnumConnectionMethod.CameraLink), (info.SensorSN, info.SensorType, info.ConnectionMethod));
            Assert.Equal("CameraLink Full Mono #1", info.Resource.ResourceName);
            var camera = new ZenlanoCameraLinkCamera(info, Inf(40, 100));
            // The events list keeps the order of the lifecycle events, so the final assertion
            // checks both which events were raised and their sequence.
            var events = new List<string>();
            camera.CameraOpened += () => events.Add("opened");
            camera.GrabStarted += () => events.Add("started");
            camera.GrabStopped += () => events.Add("stopped");
            camera.CameraClosed += () => events.Add("closed");
            // The array from each ParamChanged call is flattened into one list, so only membership
            // is checked below, not how the types were grouped per call.
            var changes = new List<EnumParamType>();
            camera.ParamChanged += types => changes.AddRange(types);

            // The file's bands 40 to 139 are the ROI; the zone is 8 rows into it.
            camera.OpenCamera(new ExposureTime(0, 0, 2f), new Gain(0, 0, 20), CameraJob.Zone(0, 8, 40));
            // Opening with parameters raises only CameraOpened; no grab is started by OpenCamera.
            Assert.Equal(new[] { "opened" }, events);
            Assert.Equal((2f, 100f, 0.01f), (camera.GetExposureTime().Value, camera.GetExposureTime().Max, camera.GetExposureTime().Min));
            Assert.Equal((20f, 255f), (camera.GetGain().Value, camera.GetGain().Max));
            // Value 40 is the zone size, and Max 100 is the BandNumber given to Inf(40, 100).
            Assert.Equal((40u, 100u), (camera.GetBands().Value, camera.GetBands().Max));
            Assert.Equal((640u, 640u), (camera.GetSamples().Value, camera.GetSamples().Max));
            var zone = camera.GetBandROI().BandZones.Single();
            Assert.Equal((true, 8, 40), (zone.Enable, zone.Offset.Value, zone.Size.Value));
            // Worked example: the ROI starts at band 40 and the zone is 8 rows into it, so the
            // first absolute band is 48. With coefficients 400 and 2 the wavelengths are 400 + 2 i
            // for i = 48 to 87, that is 496 to 574.
            Assert.Equal(Enumerable.Range(48, 40).Select(i => 400f + 2 * i), camera.GetWavelength().Wavelengths);

            Assert.True(camera.SetAcquisitionFrameRate(100f));
            Assert.Equal((100f, 300f), (camera.GetAcquisitionFrameRate().Value, camera.GetAcquisitionFrameRate().Max));
            Assert.True(camera.SetExposureTime(1f));
            Assert.Equal(1f, camera.GetExposureTime().Value);
            Assert.True(camera.SetGain(0f));
            Assert.Equal(0f, camera.GetGain().Value);
            Assert.True(camera.SetTriggerMode(EnumTriggerMode.Line1));
            Assert.Equal(EnumTriggerMode.Line1, camera.GetTriggerMode().Value);
            Assert.True(camera.SetTriggerMode(EnumTriggerMode.Off));
            Assert.Equal(EnumTriggerMode.Off, camera.GetTriggerMode().Value);
            Assert.True(camera.SetSampleDirection(EnumDirection.Reverse));
            Assert.Equal(EnumDirection.Reverse, camera.GetSampleDirection().Value);
            Assert.True(camera.SetBandDirection(EnumDirection.Reverse));
            Assert.Equal(EnumDirection.Reverse, camera.GetBandDirection().Value);
            // Reversed, the first wavelength is that of band 87, the last band of the zone: 400 +
            // 174 = 574.
            Assert.Equal(400f + 2 * 87, camera.GetWavelength().Wavelengths[0]);
            // Both directions go back to Original before the grab below.
            Assert.True(camera.SetBandDirection(EnumDirection.Original));
            Assert.True(camera.SetSampleDirection(EnumDirection.Original));
            // Fixed settings: only their one value is accepted.
            Assert.True(camera.SetPixelFormat(EnumPixelFormat.Mono14) && !camera.SetPixelFormat(EnumPixelFormat.Mono12));
            Assert.True(camera.SetSampleBinning(EnumBinning.Binning1) && !camera.SetSampleBinning(EnumBinning.Binning2));
            Assert.True(camera.SetBandBinning(EnumBinning.Binning1) && !camera.SetBandBinning(EnumBinning.Binning2));
            Assert.True(camera.SetExposureMode(EnumExposureMode.Off) && !camera.SetExposureMode(EnumExposureMode.Continuous));
            Assert.True(camera.SetTriggerActivation(EnumTriggerActivation.RisingEdge) && !camera.SetTriggerActivation(EnumTriggerActivation.LevelHigh));
            // Reading back after the refused calls shows that each fixed setting kept its one
            // value.
            Assert.Equal((EnumPixelFormat.Mono14, EnumBinning.Binning1, EnumBinning.Binning1, EnumExposureMode.Off, EnumTriggerActivation.RisingEdge),
                (camera.GetPixelFormat().Value, camera.GetSampleBinning().Value, camera.GetBandBinning().Value, camera.GetExposureMode().Value, camera.GetTriggerActivation().Value));
            Assert.Contains(EnumParamType.AcquisitionFrameRate, changes);
            Assert.Contains(EnumParamType.BandDirection, changes);

            var frames = CameraJob.Grab(camera, 3);
            // Values holds two bytes per sample and band: 640 × 40 × 2 = 51200 bytes.
            Assert.All(frames, f => Assert.Equal((640, 40, 640 * 40 * 2, EnumPixelFormat.Mono14), (f.Samples, f.Bands, f.Values.Length, f.PixelFormat)));
            // Mono14 values lie from 0 to 16383, so the mean must be inside that range and a frame
            // of all zeros fails.
            Assert.InRange(CameraJob.Mean(frames[0]), 1, 16383);
            // The frame times must increase across the three grabs.
            Assert.True(frames[2].Milliseconds > frames[0].Milliseconds);
            camera.CloseCamera();
            // The single Grab call adds one started and one stopped around its three frames, and
            // CloseCamera adds closed.
            Assert.Equal(new[] { "opened", "started", "stopped", "closed" }, events);
        }

        [Fact]
        public void BandStartRoundingRelativeOffsetsAndGrabberConfiguration()
        {
            var info = Find();
            // BandStart 130 and BandNumber 101 are both off the step, so the values read after
            // construction show how they are rounded.
            var inf = Inf(130, 101);
            var camera = new ZenlanoCameraLinkCamera(info, inf);
            // Both values are rounded down: 130 to 128 and 101 to 100.
            Assert.Equal((128, 100), (inf.GetBandStart(), inf.GetBandNumber()));
            camera.OpenCamera();
            // Max follows the rounded band number, not the 101 that was asked for.
            Assert.Equal(100u, camera.GetBands().Max);
            Assert.True(camera.SetBandROI(CameraJob.Zone(0, 12, 20)));
            // The offset is kept relative to the band start: it reads 12, not 140.
            Assert.Equal(12, camera.GetBandROI().BandZones[0].Offset.Value);
            // Worked example: absolute band 128 + 12 = 140 gives 400 + 280 = 680.
            Assert.Equal(400f + 2 * (128 + 12), camera.GetWavelength().Wavelengths[0]);
            camera.CloseCamera();

            // The grabber configuration file sits in the test output folder; it is renamed so that
            // OpenCamera cannot find it.
            var ccf = Path.Combine(AppContext.BaseDirectory, "ZenlanoCameraLink.ccf");
            File.Move(ccf, ccf + ".away");
            try
            {
                // Assert.Throws matches the exact type, so OpenCamera must throw System.Exception
                // itself and not a derived type.
                var error = Assert.Throws<Exception>(() => new ZenlanoCameraLinkCamera(info, Inf(0, 0)).OpenCamera());
                // The driver's message text must match exactly.
                Assert.Equal("未找到采集卡配置文件", error.Message);
            }
            finally
            {
                // Running in finally restores the file even when an assertion fails, so later
                // tests can still open the camera.
                File.Move(ccf + ".away", ccf);
            }
        }
    }
}
