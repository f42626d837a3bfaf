/*
 * Same members, order and values as the API namespace's PTZCommandType, declared as a separate
 * internal type.
 */
namespace b900Cam.ZenroRel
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
