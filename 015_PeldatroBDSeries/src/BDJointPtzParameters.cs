/*
 * Declares a PTZ contract and the command and result enums used with it. IAMBDPTZ extends IAMPTZ
 * with per-axis capability queries and disposal.
 */
using System;
using Peldatro.Camera;

namespace Peldatro.BDSeries
{
    public interface IAMBDPTZ:Peldatro.Camera.IAMPTZ, IDisposable
    {
        bool IsPanSupported
        {
            get;
        }
        bool IsTiltSupported
        {
            get;
        }
        bool IsZoomSupported
        {
            get;
        }
    }

    /// <summary>
    /// These values are sequential rather than flags, so None is the last member with value 7, and
    /// default(PTZCommandType) is StartMoveCommand.
    /// </summary>
    internal enum PTZCommandType
    {
        StartMoveCommand,
        StopMoveCommand,
        ZoomStartCommand,
        ZoomStopCommand,
        FocusStartCommand,
        FocusStopCommand,
        SpeedChangeCommand,
        None
    }

    /// <summary>
    /// Pan and Tilt start at 1, so a default-initialised EPTZFunction (0) matches no member.
    /// </summary>
    public enum EPTZFunction
    {
        Pan=1,
        Tilt=2
    }

    /// <summary>
    /// Result of a PTZ command, returned as the HHERR_CODE of the same value.
    /// </summary>
    internal enum CAM_RESULT_CODE
    {
        PTZ_OK = VideoSource.HHERR_CODE.HHERR_SUCCESS,
        PTZ_ERROR = VideoSource.HHERR_CODE.HHERR_FAILURE
    }

    internal enum B89X3218WasherOptionsEnabled
    {
        Yes,
        No
    }

    /// <summary>
    /// Each command is one bit. For example, StartUpCommand|StartLeftCommand is 1+4 = 5, which
    /// holds both moves at once.
    /// </summary>
    [FlagsAttribute]
    internal enum EPTZCommandType
    {
        None=0,
        StartUpCommand=1,
        StartDownCommand=2,
        StartLeftCommand=4,
        StartRightCommand=8,

        StopMoveCommand=16,

        StartPlusZoomCommand=32,
        StartMinusZoomCommand=64

    }
}
