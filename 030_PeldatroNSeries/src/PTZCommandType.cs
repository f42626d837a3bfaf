/*
 * Kinds of pan-tilt-zoom commands.
 */
namespace Peldatro.NSeries
{
    internal enum PTZCommandType
    {
        StartMoveCommand,
        StopMoveCommand,
        ZoomFocusCommand,
        SpeedChangeCommand,
        /// <summary>
        /// None is last, so an unset value reads as StartMoveCommand.
        /// </summary>
        None
    }
}
