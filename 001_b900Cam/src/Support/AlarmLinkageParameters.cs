/*
 * Holds the alarm-output capabilities of a device: the default switch state and output duration,
 * the allowed duration range, and whether each of the two settings can be changed. The three
 * groups are filled independently by assembly-internal setters, so they can be called in any
 * order. Until a setter runs, every flag is false and every number is 0.
 */
namespace b900Cam.Support
{
    public sealed class AlarmLinkageParameters
    {
        #region Свойства Default
        private bool outputSwitchDefault = false;
        private int outputDurationDefault = 0;

        public bool OutputSwitchDefault
        {
            get { return outputSwitchDefault; }
        }

        public int OutputDurationDefault
        {
            get { return outputDurationDefault; }
        }
        #endregion

        #region Свойства Min Max
        /// <summary>
        /// The range starts at 0..0. Unlike the defaults and support flags, it can also be changed
        /// from outside the assembly through the public setters.
        /// </summary>
        private int outputDurationMin = 0;
        private int outputDurationMax = 0;

        public int OutputDurationMin
        {
            get { return outputDurationMin; }
            set { outputDurationMin = value; }
        }

        public int OutputDurationMax
        {
            get { return outputDurationMax; }
            set { outputDurationMax = value; }
        }

        #endregion

        #region Свойства Supported
        private bool outputSwitchSupported = false;
        private bool outputDurationSupported = false;


        public bool OutputSwitchSupported
        {
            get { return outputSwitchSupported; }
        }

        public bool OutputDurationSupported
        {
            get { return outputDurationSupported; }
        }
        #endregion

        #region private functions

        /// <summary>
        /// The duration is stored as given, so keeping it within
        /// OutputDurationMin..OutputDurationMax is up to the caller.
        /// </summary>
        internal void SetDefaultValue(bool outputSwitch, int outputDuration)
        {
            outputSwitchDefault = outputSwitch;
            outputDurationDefault = outputDuration;
        }

        /// <summary>
        /// Both bounds are stored as given; this method does not enforce min &lt;= max.
        /// </summary>
        internal void SetAvailableValue(int outputDurationMin, int outputDurationMax)
        {
            this.outputDurationMin = outputDurationMin;
            this.outputDurationMax = outputDurationMax;
        }

        internal void SetSupportedValue(bool outputSwitch, bool outputDuration)
        {
            outputSwitchSupported = outputSwitch;
            outputDurationSupported = outputDuration;
        }
        #endregion
    }
}
