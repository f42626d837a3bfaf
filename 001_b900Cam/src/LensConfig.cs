namespace b900Cam
{
    /// <summary>
    /// Image and lens control settings (white balance, gain, backlight, iris, exposure, shutter).
    /// A speed or shutter value of -1 is not written to the device.
    /// </summary>
    public class LensConfig
    {
        public bool AWB;
        public bool AGC;
        public bool BLC;
        public bool AutoIrisConfig;
        public bool IsAGCSupport;
        public bool ME;
        public int MESpeed = -1;
        public bool SlowShutter;
        public int SlowShutterSpeed = -1;
        public bool AutoShutter;
        public int FixedShutterValue = -1;
        public bool ColorConvertion;
    }
}
