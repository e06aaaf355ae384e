/*
 * Drives one camera through a whole session for the device tests and returns the frames grabbed.
 * Run subscribes to the lifecycle and ParamChanged events and opens the camera with an exposure
 * and one band zone. It then checks the reported geometry against that zone and grabs through
 * Grab. When asked, it also checks software triggering, then cycles every setting through
 * SetAndGetEach and closes the camera. Last, it compares the recorded event sequence. Range and
 * Choices both put each setting back to its starting value, and Near accepts a reading within 1%
 * or 0.011 of the expected value, whichever is larger.
 */
using Cameras.Parms;
using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading;
using Xunit;

namespace Cameras.Tests
{
    /// <summary>
    /// Test helper: a camera's job through the Camera surface.
    /// </summary>
    internal static class CameraJob
    {
        /// <summary>
        /// Opens the camera with an exposure and a band zone, checks the zone's bands and
        /// wavelengths and the frames grabbed (and a software-triggered frame), sets every setting
        /// to each of its choices and reads it back, closes it, and checks the events; returns the
        /// frames.
        /// </summary>
        public static List<GrabData> Run(Camera camera, float exposure, BandZone zone, bool softwareTrigger)
        {
            // Events are recorded in the order they arrive, so the last assertion checks both
            // which lifecycle events fired and their sequence.
            var events = new List<string>();
            camera.CameraOpened += () => events.Add("opened");
            camera.GrabStarted += () => events.Add("started");
            camera.GrabStopped += () => events.Add("stopped");
            camera.CameraClosed += () => events.Add("closed");
            var changes = new List<EnumParamType>();
            camera.ParamChanged += types => changes.AddRange(types);

            // Opening must raise CameraOpened and nothing through ParamChanged, even though it
            // applies an exposure and a zone.
            camera.OpenCamera(new ExposureTime(0, 0, exposure), zone);
            Assert.Equal(new[] { "opened" }, events);
            Assert.Empty(changes);
            Assert.True(camera.IsOpen);
            Near(exposure, camera.GetExposureTime().Value);
            // The band count must equal the zone size; for example, a zone at offset 20 with size
            // 40 must report 40 bands and 40 wavelengths.
            Assert.Equal((uint)zone.Size.Value, camera.GetBands().Value);
            // Single requires exactly one enabled zone in the ROI list.
            var roi = camera.GetBandROI().BandZones.Single(z => z.Enable);
            Assert.Equal((zone.Offset.Value, zone.Size.Value), (roi.Offset.Value, roi.Size.Value));
            Assert.Equal(zone.Size.Value, camera.GetWavelength().Wavelengths.Length);

            var samples = (int)camera.GetSamples().Value;
            // Mono8 values take one byte and every other format two, so a frame of 100 samples by
            // 40 bands in a two-byte format must hold 8000 bytes.
            var bytes = camera.GetPixelFormat().Value == EnumPixelFormat.Mono8 ? 1 : 2;
            var frames = Grab(camera, 3);
            Assert.All(frames, f => Assert.Equal((samples, zone.Size.Value, samples * zone.Size.Value * bytes), (f.Samples, f.Bands, f.Values.Length)));
            // Timestamps must rise across the three frames, not just differ.
            Assert.True(frames[2].Milliseconds > frames[0].Milliseconds);
            if (softwareTrigger)
            {
                // In trigger mode a frame comes for each software trigger only.
                Assert.True(camera.SetTriggerMode(EnumTriggerMode.Line1));
                var count = 0;
                // Interlocked is used because the handler may run on a thread other than the
                // test's.
                GrabedDataEvent handler = data => Interlocked.Increment(ref count);
                camera.GrabedData += handler;
                camera.StartGrab();
                // Each 300 ms wait is long enough for a free-running camera to send frames. A
                // count of zero therefore shows that trigger mode holds frames back, and exactly
                // one after SoftwareTrigger shows one frame per trigger.
                Thread.Sleep(300);
                Assert.Equal(0, count);
                Assert.True(camera.SoftwareTrigger());
                Thread.Sleep(300);
                Assert.Equal(1, count);
                camera.StopGrab();
                camera.GrabedData -= handler;
                // Trigger mode is turned off so the camera is free-running again before the
                // settings are cycled.
                Assert.True(camera.SetTriggerMode(EnumTriggerMode.Off));
            }

            SetAndGetEach(camera);
            // Only gain and band direction changes must be reported through ParamChanged; the
            // other setting types are not required to be.
            Assert.Contains(EnumParamType.Gain, changes);
            Assert.Contains(EnumParamType.BandDirection, changes);
            camera.CloseCamera();
            Assert.False(camera.IsOpen);
            // Each grab, the three-frame one and the triggered one, adds one started/stopped pair
            // between opened and closed.
            var grabs = softwareTrigger ? new[] { "started", "stopped", "started", "stopped" } : new[] { "started", "stopped" };
            Assert.Equal(grabs.Prepend("opened").Append("closed"), events);
            return frames;
        }

        /// <summary>
        /// Each choice a setting offers, set and read back; a range is tried a quarter of the way
        /// up. The setting is left as it was.
        /// </summary>
        public static void SetAndGetEach(Camera camera)
        {
            // Each helper puts its setting back to where it started, so a trial value from one
            // setting does not carry over into the checks of the next.
            Range(camera.GetAcquisitionFrameRate(), camera.SetAcquisitionFrameRate, camera.GetAcquisitionFrameRate);
            Range(camera.GetExposureTime(), camera.SetExposureTime, camera.GetExposureTime);
            Range(camera.GetGain(), camera.SetGain, camera.GetGain);
            Choices(camera.GetExposureMode(), camera.SetExposureMode, camera.GetExposureMode);
            Choices(camera.GetPixelFormat(), camera.SetPixelFormat, camera.GetPixelFormat);
            Choices(camera.GetTriggerMode(), camera.SetTriggerMode, camera.GetTriggerMode);
            Choices(camera.GetTriggerActivation(), camera.SetTriggerActivation, camera.GetTriggerActivation);
            Choices(camera.GetSampleBinning(), camera.SetSampleBinning, camera.GetSampleBinning);
            Choices(camera.GetBandBinning(), camera.SetBandBinning, camera.GetBandBinning);
            Choices(camera.GetSampleDirection(), camera.SetSampleDirection, camera.GetSampleDirection);
            Choices(camera.GetBandDirection(), camera.SetBandDirection, camera.GetBandDirection);
        }

        private static void Range(RangeParam param, Func<float, bool> set, Func<RangeParam> get)
        {
            // The trial value is a quarter of the way up the range; for example, a 0 to 20 range
            // is set to 5. The ParamType names the setting if the write fails.
            var value = param.Min + (param.Max - param.Min) / 4;
            Assert.True(set(value), param.ParamType.ToString());
            Near(value, get().Value);
            // The value captured before the trial is written back, leaving the setting as it was.
            Assert.True(set(param.Value));
        }

        private static void Choices<V>(ListParam<V> param, Func<V, bool> set, Func<ListParam<V>> get)
        {
            // Distinct keeps a repeated choice from being set twice.
            foreach (var value in param.List.Distinct())
            {
                Assert.True(set(value), param.ParamType + " " + value);
                Assert.Equal(value, get().Value);
            }
            // Without this write, the last choice tried would stay set.
            Assert.True(set(param.Value));
        }

        private static void Near(float expected, float actual)
        {
            // Two examples of the allowed range: 2000 may read anywhere from 1980 to 2020, and 0.5
            // may read 0.489 to 0.511.
            Assert.InRange(actual, expected - Math.Max(0.011f, expected / 100), expected + Math.Max(0.011f, expected / 100));
        }

        /// <summary>
        /// Grabs until count frames have arrived, then stops.
        /// </summary>
        public static List<GrabData> Grab(Camera camera, int count)
        {
            var frames = new List<GrabData>();
            var done = new ManualResetEventSlim();
            // The handler runs on the grab callback while the test thread waits, so the list is
            // locked. done is set once count frames are in, and more may still arrive before
            // StopGrab takes effect.
            GrabedDataEvent handler = data =>
            {
                lock (frames)
                {
                    frames.Add(data);
                    if (frames.Count >= count)
                    {
                        done.Set();
                    }
                }
            };
            camera.GrabedData += handler;
            camera.StartGrab();
            // If count frames have not arrived within five seconds, the test fails instead of
            // hanging.
            Assert.True(done.Wait(5000));
            camera.StopGrab();
            camera.GrabedData -= handler;
            // Take drops any frames that arrived after done was set but before the handler was
            // removed.
            return frames.Take(count).ToList();
        }

        public static double Mean(GrabData frame)
        {
            // The bytes are read as 16-bit values in the host's byte order, so the mean is a pixel
            // level only for two-byte formats; an odd trailing byte is ignored.
            return Enumerable.Range(0, frame.Values.Length / 2).Average(i => BitConverter.ToUInt16(frame.Values, 2 * i));
        }

        public static BandZone Zone(int index, int offset, int size)
        {
            return new BandZone(index, true, new Integer(0, 0, 0, offset), new Integer(0, 0, 0, size));
        }
    }
}
