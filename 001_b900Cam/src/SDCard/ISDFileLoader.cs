/*
 * Disposable asynchronous load. BeginLoad starts it and returns a wait handle, and EndLoad waits
 * up to a timeout and returns a bool. State flags, byte counters and the ProgressChanged and
 * LoadComplete events report progress and completion.
 */
using System;
using Microsoft.ApplicationBlocks.ExceptionManagement;
using System.Threading;
using Peldatro.Camera;

namespace b900Cam.SDCard
{
    public interface ISDFileLoader : IDisposable
    {
        string TmpFileName { get;  }
        bool IsImage { get; }
        bool IsLoaded { get; }
        bool IsLoading { get; }
        long DownloadedBytes { get; }
        long TotalBytes { get; }

        WaitHandle BeginLoad();
        bool EndLoad(int timeout);

        event EventHandler<SDFileLoadArgs> ProgressChanged;
        event EventHandler<SDFileLoadArgs> LoadComplete;
    }
}
