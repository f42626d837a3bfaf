namespace b900Cam
{
    /// <summary>
    /// Sound captured here and sent to the camera (talk), as offered to CapitureAudioFrameRecived.
    /// </summary>
    public class CapturedAudioFrame
    {
        public byte[] AudioData;
    }
}
