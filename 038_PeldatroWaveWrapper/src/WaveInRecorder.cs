using System;

namespace Peldatro.WaveWrapper
{
    /// <summary>
    /// Capture from the wave-in device. Talk handlers now capture through DirectSoundCapturer; this
    /// recorder only has to be released where a handler still holds one.
    /// </summary>
    public class WaveInRecorder : IDisposable
    {
        public void Dispose()
        {
        }
    }
}
