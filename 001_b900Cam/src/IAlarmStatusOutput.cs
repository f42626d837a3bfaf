using System;
using System.Collections.Generic;

namespace b900Cam
{
    /// <summary>
    /// A set of alarm lines reported together with one timestamp.
    /// </summary>
    public interface IAlarmStatusOutput
    {
        DateTime DateTime { get; }
        IEnumerable<AlarmString> AlarmStrings { get; }
    }
}
