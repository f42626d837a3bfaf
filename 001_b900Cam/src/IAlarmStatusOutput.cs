/*
 * Exposes one alarm status snapshot: its timestamp and the alarm strings it carries.
 */
using System;
using System.Collections.Generic;
using b900Cam.API;

namespace b900Cam
{
    public interface IAlarmStatusOutput
    {
        DateTime DateTime { get; }
        IEnumerable<AlarmString> AlarmStrings { get; }
    }
}
