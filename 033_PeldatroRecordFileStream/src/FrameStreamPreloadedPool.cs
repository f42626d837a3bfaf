using System;
using System.Collections.Generic;
using System.Linq;
using System.Collections;
using System.Diagnostics;
using log4net;

namespace Peldatro.RecordFileStream
{
    /// <summary>
    /// Пул асинхронной подгрузки файлов архивов камер B-series
    /// </summary>
    public class FrameStreamPreloadedPool : IDisposable
    {
        #region VARIABLES
        //----------------------------------------------------------------------
        //: Feature variables
        /// <summary>
        /// Признак отмены всех операций
        /// </summary>
        volatile bool isDisposed = false;
        //----------------------------------------------------------------------
        //: Logger facilities

        private static readonly ILog log = LogManager.GetLogger(typeof(FrameStreamPreloadedPool));
      
        //----------------------------------------------------------------------
        /// <summary>
        /// Недавно добавленные источники аудио/видео архивов, ожидающие подгрузки
        /// </summary>
        Dictionary<string, FrameStream> sources = new Dictionary<string, FrameStream>();
        
        /// <summary>
        /// Источники аудио/видео архивов, для которых запущена подгрузка
        /// </summary>
        List<string> loadingSources = new List<string>();

        /// <summary>
        /// Название файла, задающего состояние пула архивов камер
        /// Может определять точку входа при парралельной подгрузки архивов
        /// </summary>
        string initialLoadingFileName = "";

        /// <summary>
        /// Количество файлов, подгружаемых в параллель
        /// </summary>
        int loadingSourcesCapacity = 2;

        /// <summary>
        /// Количество файлов, участвующих в подгрузке (за исключением pивущих)
        /// </summary>
        int preloadedSourcesCount = 2;
        //----------------------------------------------------------------------
        #endregion

        #region PROPERTIES
        //----------------------------------------------------------------------
        /// <summary>
        /// Признак поддержки паралельной подгрузки
        /// </summary>
        public bool IsParallelLoadSupperted
        {
            get;
            set;
        }

        /// <summary>
        /// Признак способа сортировки файловый источников архивов
        /// </summary>
        public bool IsSortFilesDescending
        {
            get;
            set;
        }
        //----------------------------------------------------------------------
        #endregion

        #region METHODS
        //----------------------------------------------------------------------
        //: Public

        /// <summary>
        /// Добавить файл архива
        /// </summary>
        /// <param name="source">архив</param>
        public void AddSource(FrameStream source)
        {
            // Only sources that implement IPreloaded and have a file name are kept, because the
            // pool casts to IPreloaded everywhere else.
            if (source == null || string.IsNullOrEmpty(source.FileFullName) || !(source is IPreloaded))
                return;

            // Checked outside the lock; a duplicate name that slips past it makes Dictionary.Add
            // throw.
            if (sources.ContainsKey(source.FileFullName))
                return;

            lock (sources)
            {
                sources.Add(source.FileFullName, source);
            }
        }

        /// <summary>
        /// Необходимо ли подгружать файл
        /// </summary>
        /// <param name="fileName">полное имя файла</param>
        public bool IsLoadRequired(string fileName)
        {
            // A file already being loaded is never loaded again, and files that are unknown or
            // already loaded need no loading.
            bool isLoadedRequired = true;

            lock (loadingSources)
            {
                isLoadedRequired = !loadingSources.Contains(fileName);
            }

            if (isLoadedRequired)
                isLoadedRequired = sources.ContainsKey(fileName) && !((IPreloaded)sources[fileName]).IsLoaded;

            return isLoadedRequired;
        }

        /// <summary>
        /// Подгрузить данные файла
        /// </summary>
        /// <param name="fileName">название файла, данные которого нужно подгрузить</param>
        public void Load(string fileName)
        {
            if (!sources.ContainsKey(fileName))
                return;

            // Asking again for the current entry file does nothing, so repeated calls during
            // playback do not restart preloading.
            if (initialLoadingFileName == fileName)
                return;

            initialLoadingFileName = fileName;
            bool isLoadingRequired = IsLoadRequired(initialLoadingFileName);

            List<string> lastestFileNames = null;
            
            lock (loadingSources)
            {
                // One slot is kept back for the requested file when it still needs loading.
                // Including files already in progress lets them count as still wanted.
                lastestFileNames = GetNextUnloadedSources(initialLoadingFileName, loadingSourcesCapacity - (isLoadingRequired ? 1 : 0), true);

                // Loads queued before the requested file that are not among the following files
                // are stopped, which frees slots near the new position.
                for (int i = 0; i < loadingSources.Count; i++)
                {
                    if(loadingSources[i] == fileName)
                        break;

                    if (lastestFileNames == null || !lastestFileNames.Contains(loadingSources[i]))
                    {
                        string terminatedFileName = loadingSources[i];
                        ((IPreloaded)sources[terminatedFileName]).EndLoad(0);
                        loadingSources.Remove(terminatedFileName);
                        // Steps back so the element that shifted into this index is not skipped.
                        i--;

                        if (log.IsDebugEnabled)
                            log.Debug(string.Format(Messages.Log_PreloadPoolLoadForcedTermination, terminatedFileName, fileName));
                    }
                }
            }

            if(isLoadingRequired)
                BeginLoad(fileName);

            StartPreloading();
        }

        /// <summary>
        /// Подгрузить данные файла
        /// </summary>
        /// <param name="fileName">название файла, данные которого нужно подгрузить</param>
        private void BeginLoad(string fileName)
        {
            IPreloaded preloadedFile = sources[fileName] as IPreloaded;

            lock (loadingSources)
            {
                loadingSources.Add(fileName);
            }

            // The handler is removed again in preloaded_OnLoadComplete, so each load registers it
            // once.
            preloadedFile.LoadComplete += new LoadCompleteDelegate(preloaded_OnLoadComplete);
            preloadedFile.BeginLoad();

            if (log.IsDebugEnabled)
                log.Debug(string.Format(Messages.Log_PreloadPoolLoadInit, fileName));
        }

        /// <summary>
        /// Запустить преподгрузку данных файлов
        /// </summary>
        private void StartPreloading()
        {
            if (isDisposed || string.IsNullOrEmpty(initialLoadingFileName))
                return;

            List<string> nextFileNames = null;
            
            lock (loadingSources)
            {
                // Fills only the free slots, counted from the current entry file.
                nextFileNames = GetNextUnloadedSources(initialLoadingFileName, loadingSourcesCapacity - loadingSources.Count);

                if (nextFileNames != null)
                    foreach (string nextFileName in nextFileNames)
                        BeginLoad(nextFileName);
            }
        }

        /// <summary>
        /// При завершении подгрузки файла
        /// </summary>
        /// <param name="sender">источник события</param>
        /// <param name="args">параметры события</param>
        private void preloaded_OnLoadComplete(object sender, LoadCompleteEventArgs args)
        {
            lock (loadingSources)
            {
                if (loadingSources.Contains(args.FileName))
                    loadingSources.Remove(args.FileName);
            }

            lock (sources)
            {
                if (sources.ContainsKey(args.FileName))
                    ((IPreloaded)sources[args.FileName]).LoadComplete -= preloaded_OnLoadComplete;
            }

            if(log.IsDebugEnabled && !args.IsLoggingDone)
            {
                 // Equal byte counts count as complete; anything less is logged as a stopped load.
                 if (args.DowloadedBytes == args.TotalBytes)
                    log.Debug(string.Format(Messages.Log_FileLoadSuccessful, args.FileName, args.TotalBytes));
                else 
                    log.Debug(string.Format(Messages.Log_FileLoadTermination, args.FileName, args.DowloadedBytes, args.TotalBytes, ""));
            }
            
            // Every finished load frees a slot, and this call chains on to the next files.
            StartPreloading();
        }

        /// <summary>
        /// Получить список последующих архивов
        /// (которые ещё не были переведены в резидентное состояние)
        /// </summary>
        /// <param name="fileName">название первого архива, для которого ещё не запущен процесс подгрузки</param>
        /// <param name="count">количество запрошенных архивов</param>
        private List<string> GetNextUnloadedSources(string fileName, int count, bool withoutDownloads = false)
        {
            // Returns null rather than an empty list when nothing qualifies.
            List<string> lastestSourcesNames = null;
            if (count > 0)
            {
                lock (sources)
                {
                    
                    IEnumerable<FrameStream> lastSources = null;
                     // Only files after the entry file in sort order qualify; a descending sort
                     // looks at smaller names. Dictionary order is not guaranteed, so these files
                     // are sorted by name.
                     if(IsSortFilesDescending)
                        lastSources = sources.Values.Where(source => fileName.CompareTo(source.FileFullName) > 0).OrderByDescending(source => source.FileFullName);
                    else
                        lastSources = sources.Values.Where(source => fileName.CompareTo(source.FileFullName) < 0).OrderBy(source => source.FileFullName);  
                   
                    if (lastSources != null)
                    {
                        int index = 0;
                        foreach (FrameStream source in lastSources)
                        {
                            if (index >= preloadedSourcesCount)
                                break;

                            if (!((IPreloaded)source).IsLoaded)
                            {
                                if(withoutDownloads || !loadingSources.Contains(source.FileFullName))
                                {
                                    if (lastestSourcesNames == null)
                                        lastestSourcesNames = new List<string>(1);

                                    lastestSourcesNames.Add(source.FileFullName);

                                    // Without parallel loading at most one file is returned.
                                    if (!IsParallelLoadSupperted || lastestSourcesNames.Count == count)
                                        break;
                                    
                                }
                            }
                            index++;
                        }
                    }
                }
            }
            return lastestSourcesNames;
        }

        /// <summary>
        /// Объект удаляется
        /// </summary>
        public void Dispose()
        {
            // Set first, so completion handlers that fire during shutdown do not start new loads.
            isDisposed = true;

            lock (loadingSources)
            {
                foreach (string unloadedSource in loadingSources)
                    try
                    {
                        ((IPreloaded) sources[unloadedSource]).EndLoad(0);
                    }
                    catch
                    {
                    }
            }

            lock (sources)
            {
                sources.Clear();
            }
        }
        //----------------------------------------------------------------------
        #endregion
    }
}
