/*
 * Drives a CameraLink camera through two channels: settings, commands and start or stop go to the
 * device opened by serial number, while pixel data arrives from the frame grabber resource as
 * end-of-frame callbacks queued in a blocking collection. Open needs a .ccf file in the program's
 * base folder and must succeed before Start, Stop, Execute or GetFrame, which use device and
 * cameraLink as Open left them. Start reads Width and Height from the device's features, empties
 * stale frames, starts the device and then the grabber. GetFrame takes queued frames with a
 * timeout.
 */
using Cameras.CameraLink.Expands;
using Cameras.ToupcamCameraLink.Entitys;
using Cameras.ToupcamCameraLink.Expands;
using System;
using System.Collections.Concurrent;
using System.IO;
using System.Linq;

namespace Cameras.ToupcamCameraLink
{
    /// <summary>
    /// Camera driver for the Toupcam CameraLink device: set up over its SDK's named features, read
    /// through the frame grabber configured by the first .ccf file in the program's folder.
    /// </summary>
    public class ToupcamCameraLinkCamera : FeatureCamera
    {
        readonly ToupcamCameraLinkInfo senser;
        /// <summary>
        /// Filled on the grabber's callback and drained by GetFrame; frames nobody takes stay
        /// queued until the next Start clears them.
        /// </summary>
        readonly BlockingCollection<byte[]> frames = new BlockingCollection<byte[]>();
        ToupcamCameraLinkDevice device;
        ZenlanoCameraLinkExtern cameraLink;

        public ToupcamCameraLinkCamera(ICameraInfo senser, BrireToInf inf) : base(senser, inf)
        {
            this.senser = senser as ToupcamCameraLinkInfo;
        }

        protected override bool Open()
        {
            var configPath = Directory.GetFiles(AppDomain.CurrentDomain.BaseDirectory, "*.ccf", SearchOption.TopDirectoryOnly).FirstOrDefault();
            // The assignment inside the condition runs only when a .ccf file exists, so without
            // one the device is never opened.
            if (configPath == null || (device = ToupcamCameraLinkSdk.Open(senser.SensorSN)) == null)
            {
                return false;
            }
            cameraLink = new ZenlanoCameraLinkExtern(senser.Resource, configPath);
            cameraLink.EndOfFrameHandler += frames.Add;
            return true;
        }

        protected override void Close()
        {
            cameraLink?.Dispose();
            device?.Close();
        }

        protected override bool Start()
        {
            // The grabber is started with the size the camera reports here, not with a size read
            // again from the .ccf file.
            GetInteger("Width", out int width, out _, out _, out _);
            GetInteger("Height", out int height, out _, out _, out _);
            // Drops frames left from an earlier run, so GetFrame returns only frames from this
            // start.
            while (frames.TryTake(out _))
            {
            }
            // The device starts first; if it fails, the grabber is never started and Start reports
            // false.
            if (!device.Start())
            {
                return false;
            }
            cameraLink.Start(width, height);
            return true;
        }

        protected override bool Stop()
        {
            // The grabber stops before the device, and only the device's result is returned.
            cameraLink.Stop();
            return device.Stop();
        }

        protected override bool Execute(string command) => device.Execute(command);

        protected override byte[] GetFrame(int timeout, out int width, out int height)
        {
            // Size comes from the grabber as Start last set it, and is filled even when the wait
            // times out and null is returned.
            width = cameraLink.Width;
            height = cameraLink.Height;
            return frames.TryTake(out byte[] frame, timeout) ? frame : null;
        }

        protected override bool GetFloat(string name, out float value, out float min, out float max) => device.GetFloat(name, out value, out min, out max);

        protected override bool SetFloat(string name, float value) => device.SetFloat(name, value);

        protected override bool GetInteger(string name, out int value, out int min, out int max, out int inc) => device.GetInteger(name, out value, out min, out max, out inc);

        protected override bool SetInteger(string name, int value) => device.SetInteger(name, value);

        protected override bool GetEnum(string name, out string value, out string[] entries) => device.GetEnum(name, out value, out entries);

        protected override bool SetEnum(string name, string value) => device.SetEnum(name, value);
    }
}
