/*
 * Carries the BSeriesSystemOptions of a device-type change to event handlers; the constructor
 * rejects null, so handlers can read SystemOptions without checking.
 */
using System;

namespace b900Cam
{
    public class DeviceTypeChangeEventArgs : EventArgs
    {
        public BSeriesSystemOptions SystemOptions
        {
            get;
            protected set;
        }

        public DeviceTypeChangeEventArgs(BSeriesSystemOptions systemOptions)
            : base()
        {
            if (systemOptions == null)
                throw new ArgumentNullException("systemOptions");
            SystemOptions = systemOptions;
        }
    }
}
