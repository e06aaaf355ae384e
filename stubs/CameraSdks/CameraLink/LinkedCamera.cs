// Stand-in part: what a simulated camera puts on its CameraLink cable.
using System;

namespace CameraSdks
{
    internal interface ILinkedCamera
    {
        /// <summary>
        /// False while the camera waits for an external trigger or is stopped.
        /// </summary>
        bool Running { get; }

        double Fps { get; }

        /// <summary>
        /// One frame of 16-bit pixels.
        /// </summary>
        byte[] Frame();
    }

    internal class LinkedCamera : ILinkedCamera
    {
        private readonly Func<bool> running;
        private readonly Func<double> fps;
        private readonly Func<byte[]> frame;

        public LinkedCamera(Func<bool> running, Func<double> fps, Func<byte[]> frame)
        {
            this.running = running;
            this.fps = fps;
            this.frame = frame;
        }

        public bool Running => running();

        public double Fps => fps();

        public byte[] Frame() => frame();
    }
}
