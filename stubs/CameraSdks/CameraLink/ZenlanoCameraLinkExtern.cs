// Stand-in for the CameraLink frame grabber SDK wrapper that ZenlanoCameraLinkCamera reads
// frames through: the grabber's servers and resources, its .ccf configuration (frame width and
// height) and the end-of-frame callback, fed by the simulated camera cabled to the resource. It is
// not the grabber maker's SDK.
using CameraSdks;
using Cameras.Entitys;
using Cameras.ToupcamCameraLink.Expands;
using Cameras.ZenlanoCameraLink.Expands;
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Threading;

namespace Cameras.CameraLink.Expands
{
    public class ZenlanoCameraLinkExtern : IDisposable
    {
        private readonly ResourceEntity resource;
        private Thread thread;
        private volatile bool running;

        /// <summary>
        /// Raised with each frame of Width x Height pixels.
        /// </summary>
        public event Action<byte[]> EndOfFrameHandler;

        public int Width { get; private set; }

        public int Height { get; private set; }

        /// <summary>
        /// One grabber board with a base and a full CameraLink port; the Toupcam CameraLink camera is
        /// on the base port, the Zenlano camera on the full port.
        /// </summary>
        public static List<ServerEntity> GetServers()
        {
            var server = new ServerEntity { ServerName = "Grabber_1" };
            server.Resources.Add(new ResourceEntity { ServerName = server.ServerName, ResourceName = "CameraLink Base Mono #1", Camera = ToupcamCameraLinkSdk.Cable });
            server.Resources.Add(new ResourceEntity { ServerName = server.ServerName, ResourceName = "CameraLink Full Mono #1", Camera = ZenlanoComSdk.Camera });
            return new List<ServerEntity> { server };
        }

        /// <summary>
        /// Reads the frame size from the configuration file's Width= and Height= lines.
        /// </summary>
        public ZenlanoCameraLinkExtern(ResourceEntity resource, string configPath)
        {
            this.resource = resource;
            foreach (var line in File.ReadAllLines(configPath).Select(l => l.Split('=')).Where(p => p.Length == 2))
            {
                switch (line[0].Trim())
                {
                    case "Width":
                        Width = int.Parse(line[1]);
                        break;
                    case "Height":
                        Height = int.Parse(line[1]);
                        break;
                }
            }
        }

        /// <summary>
        /// Acquires frames of width x height at the camera's frame rate until Stop.
        /// </summary>
        public void Start(int width, int height)
        {
            Stop();
            Width = width;
            Height = height;
            running = true;
            thread = new Thread(() =>
            {
                var clock = new FrameClock();
                while (running)
                {
                    clock.Wait(resource.Camera?.Fps ?? 1);
                    var frame = resource.Camera != null && resource.Camera.Running ? resource.Camera.Frame() : null;
                    if (running && frame != null && frame.Length % (Width * Height) == 0)
                    {
                        EndOfFrameHandler?.Invoke(frame);
                    }
                }
            }) { IsBackground = true };
            thread.Start();
        }

        public void Stop()
        {
            running = false;
            thread?.Join();
            thread = null;
        }

        public void Dispose()
        {
            Stop();
        }
    }
}
