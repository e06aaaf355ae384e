/*
 * Delegate types for camera notifications; GrabedData hands over each frame, and ParamChanged
 * lists the parameter types a setter may have changed.
 */
namespace Cameras
{
    public delegate void CameraOpenedEvent();

    public delegate void CameraClosedEvent();

    public delegate void GrabStartedEvent();

    public delegate void GrabStoppedEvent();

    public delegate void ConnectionLostEvent();

    public delegate void GrabedDataEvent(GrabData grabData);

    public delegate void ParamChangedEvent(EnumParamType[] paramTypes);
}
