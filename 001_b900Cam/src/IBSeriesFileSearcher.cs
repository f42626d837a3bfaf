namespace b900Cam
{
    using System;
    using System.Collections.Generic;
    using System.Data;
    using Peldatro.Camera;
    using Peldatro.RecordFileStream;
    using VideoSource;

    /// <summary>
    /// Интерфейс для поисковика
    /// </summary>
    public interface IBSeriesFileSearcher : IDisposable
    {
        /// <summary>
        /// Поиск потоков кадров для интервала interval
        /// </summary>
        /// <param name="interval">сам интервал</param>
        /// <param name="streams">полученные потоки</param>
        /// <param name="descriptor">получившийся объект, описывающий полученные данные</param>
        /// <returns>код ошибки</returns>
        HHERR_CODE GetFrameStreams(TimeSpanBound interval, out List<FrameStream> streams, out DataTable descriptor, bool snapshot);

        /// <summary>
        /// событие запроса обновления прогресса
        /// </summary>
        event FileSearcherProgressChangedHandler ProgressChanged;
    }    

    /// <summary>
    /// Called with progress arguments while GetFrameStreams searches.
    /// </summary>
    public delegate void FileSearcherProgressChangedHandler(GetFrameStreamsInProgressArgs args);
}
