namespace Peldatro.RecordFileStream
{
    /// <summary>
    /// A frame stream whose data is copied from its source before it is read; FrameStreamPreloadedPool
    /// loads such streams ahead of playback.
    /// </summary>
    public interface IPreloaded
    {
        bool IsLoaded { get; }

        bool IsParallelLoadSupported { get; }

        event LoadCompleteDelegate LoadComplete;

        void BeginLoad();

        bool EndLoad(int timeout);
    }
}
