// Stand-in types of the CameraLink frame grabber SDK wrapper (see ZenlanoCameraLinkExtern.cs).
using System.Collections.Generic;

namespace Cameras.Entitys
{
    /// <summary>
    /// A frame grabber board and its acquisition resources.
    /// </summary>
    public class ServerEntity
    {
        public string ServerName { get; set; }

        public List<ResourceEntity> Resources { get; set; } = new List<ResourceEntity>();
    }

    /// <summary>
    /// One acquisition port of a grabber, with the camera cabled to it.
    /// </summary>
    public class ResourceEntity
    {
        public string ServerName { get; set; }

        public string ResourceName { get; set; }

        internal CameraSdks.ILinkedCamera Camera { get; set; }
    }
}
