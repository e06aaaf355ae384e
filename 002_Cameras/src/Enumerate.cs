/*
 * Declares an abstract enumerator that returns the available cameras as a list of ICameraInfo.
 */
using System.Collections.Generic;

namespace Cameras
{
    public abstract class Enumerate
    {
        public abstract List<ICameraInfo> GetCameras();
    }
}
