/*
 * Event data reporting a percentage for a logon handle, built either from explicit values or
 * copied field by field from an HH_PERCENT_NOTIFY structure.
 */
using System;
using Peldatro.BSeries.CamSettings;

namespace b900Cam
{
    public class PercentNotifyChangedArgs : EventArgs
    {
        public IntPtr HLogon { get; private set; }
        public int Percent { get; private set; }

        public PercentNotifyChangedArgs(IntPtr hLogon, int percent)
            : base()
        {
            this.HLogon = hLogon;
            this.Percent = percent;
        }

        public PercentNotifyChangedArgs(HH_PERCENT_NOTIFY notify)
        {
            this.HLogon = notify.hLogon;
            this.Percent = notify.dwPercent;
        }
    }
}
