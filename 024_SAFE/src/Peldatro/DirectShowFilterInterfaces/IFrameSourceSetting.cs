namespace Peldatro.DirectShowFilterInterfaces
{
    /// <summary>
    /// Marks the frame source filter (PeldatroFrameFilter); the DirectShow host calls its methods.
    /// </summary>
    public interface IFrameSourceSetting
    {
    }
}
