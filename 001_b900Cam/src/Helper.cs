/*
 * Rescales value from 0..initialMaxLim to 0..finalMaxLim, rounding halves up: 50 of 100 on 255
 * gives 128.
 */
using System;

namespace b900Cam
{
    public static class Helper
    {
        #region Public Methods

        public static Byte Scaling(float value, float initialMaxLim, float finalMaxLim)
        {
            return (byte)Math.Round(value / initialMaxLim * finalMaxLim,
                MidpointRounding.AwayFromZero);
        }
        #endregion
    }
}
