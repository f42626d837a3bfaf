/*
 * Disposable search that returns frame streams for a time interval, given a snapshot flag and a
 * descriptions table, and reports progress through an event.
 */
using System;
using System.Collections.Generic;
using System.Data;
using Peldatro.Camera;
using Peldatro.RecordFileStream;
using VideoSource;


namespace b900Cam.SDCard
{
    public interface ISDFileSearcher : IDisposable
    {
        event EventHandler<GetFrameStreamsInProgressArgs> ProgressChanged;

        List<FrameStream> GetFrameStreams(TimeSpanBound interval, bool snapshot, DataTable descriptions);
    }
}
