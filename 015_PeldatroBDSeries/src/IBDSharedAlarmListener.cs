/*
 * Declares a shared alarm listener contract. It extends IAlarmListener with a listening port,
 * raised-state flags for detection and sensor input, a settable motion-detection schedule held as
 * a list of ScheduleTask arrays, and three alarm events.
 */
using System;
using System.Collections.Generic;
using Peldatro.MotionDetection;
using Schedule;
using Peldatro.NVR;

namespace Peldatro.BDSeries
{
    public interface IBDSharedAlarmListener : 
        IAlarmListener, IDisposable
    {
        ushort Port
        {
            get;
        }
        bool IsDetectionRaised
        {
            get;
        }
        bool IsSensorRaised
        {
            get;
        }
        List<ScheduleTask[]> MotionDetectionSchedule
        {
            get;
            set;
        }
       event AlarmEventHandler AlarmOn;
       event AlarmEventHandler AlarmOff;
       event AlarmEventHandler MotionDetectorSignalGet;
    }
}
