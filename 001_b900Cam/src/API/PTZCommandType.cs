/*
 * Lists PTZ command kinds with implicit values from 0; None is last, with value 7.
 */
namespace b900Cam.API
{
    internal enum PTZCommandType
    {
        StartMoveCommand,
        StopMoveCommand,
        ZoomFocusCommand,
        SpeedChangeCommand,
        LampCommand,
        BrushCommand,
        SetParamsCommand,
        None
    }

}
