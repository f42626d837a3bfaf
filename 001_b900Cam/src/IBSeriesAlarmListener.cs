/*
 * Disposable alarm listener that reports whether motion detection or the input sensor is raised,
 * and exposes on and off alarm events.
 */
using System;
using Peldatro.MotionDetection;


namespace b900Cam
{
    public interface IBSeriesAlarmListener : IAlarmListener, IDisposable
    {
        bool IsMotionDetectionRaised { get; }
        bool IsInputSensorRaised { get; }

        event AlarmEventHandler AlarmOn;
        event AlarmEventHandler AlarmOff;
    }
}
