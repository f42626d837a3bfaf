using System;
using System.Threading;
using VideoSource;

namespace Peldatro.FilePlayerEx
{
    /// <summary>
    /// State of the auto-present thread of a FramePresentController: the shown time and its bounds,
    /// the pending seek demand, and the run/stop signals.
    /// </summary>
    internal class AutoPresentControl
    {
        public Thread autoPresentThread;
        public ManualResetEvent autoPresentRun = new ManualResetEvent(false);
        public volatile bool stop;

        public DateTime presentTime = DateTime.MinValue;
        public TimeSpanBound presentBounds = new TimeSpanBound();

        public DateTime demandPresentTime = DateTime.MinValue;
        public TimeSpanBound demandPresentBounds;
        public bool demandPresenterReset;
        public PositionSeekType seekType = PositionSeekType.Accurate;
    }
}
