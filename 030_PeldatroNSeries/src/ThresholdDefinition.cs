/*
 * Holds an enabled flag, a raised flag and a monitored area for one threshold, and can produce a
 * copy of itself.
 */
using System;
using Peldatro.MotionDetection;

namespace Peldatro.NSeries
{
    public class ThresholdDefinition : ICloneable
    {
        public bool IsEnabled;
        public bool IsRaised;
        public MonitoredArea MonitoredArea = new MonitoredArea();

        #region ICloneable Members

        public object Clone()
        {
            ThresholdDefinition thresholdDefinition = new ThresholdDefinition();
            thresholdDefinition.IsEnabled = this.IsEnabled;
            thresholdDefinition.IsRaised = this.IsRaised;
            // The area is copied through MonitoredArea.Clone rather than by assigning the
            // reference. A null MonitoredArea would throw here.
            thresholdDefinition.MonitoredArea = (MonitoredArea)(this.MonitoredArea.Clone());

            return thresholdDefinition;
        }

        #endregion
    }
}
