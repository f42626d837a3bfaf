using System;

namespace Peldatro.BDSeries
{
    /// <summary>
    /// The Washer parameter group of a B89X-3218 as the camera lists it: the enable flag
    /// ("yes"/"no", or "1"/"0") and the delays and duration in whole seconds.
    /// </summary>
    internal class B89X3218WasherOptions
    {
        public B89X3218WasherOptionsEnabled Enabled { get; private set; }
        public int WasherOnDelay { get; private set; }
        public int WiperOnDelay { get; private set; }
        public int WashingDuration { get; private set; }

        public B89X3218WasherOptions(string enabled, string washerOnDelay, string wiperOnDelay, string washingDuration)
        {
            Enabled = enabled == "yes" || enabled == "1" ? B89X3218WasherOptionsEnabled.Yes : B89X3218WasherOptionsEnabled.No;
            WasherOnDelay = Convert.ToInt32(washerOnDelay);
            WiperOnDelay = Convert.ToInt32(wiperOnDelay);
            WashingDuration = Convert.ToInt32(washingDuration);
        }
    }
}
