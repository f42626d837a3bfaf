/*
 * Declares two shared enums, for alarm states and command kinds, and three event-handler delegate
 * types for motion detection, two of which take a VideoSource.ALARM_MSG_NOTIFY message.
 */
using System.Windows.Forms;
using Microsoft.ApplicationBlocks.ExceptionManagement;
using Peldatro.Camera;

namespace Peldatro.BSSeries
{
    public enum AlarmState
    {
        Inactive,
        Active,
        Disable,
        /// <summary>
        /// None is the last member here and in PTZCommandType, so it has the highest underlying
        /// value in both.
        /// </summary>
        None
    };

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

    public delegate void MotionDetectorSignalGetHandler(object sender, object signal);
    /// <summary>
    /// The off and on delegates have the same signature, so a method that fits one can be attached
    /// to either.
    /// </summary>
    public delegate void MotionDetectionOffHandler(object sender, VideoSource.ALARM_MSG_NOTIFY message);
    public delegate void MotionDetectionOnHandler(object sender, VideoSource.ALARM_MSG_NOTIFY message);
}
