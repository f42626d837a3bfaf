/*
 * Drives file playback through DirectShow graphs with a control loop that blocks on a semaphore
 * and runs one pass each time a control call, status change, clock tick or clip completion
 * releases it. The public overrides run the base behaviour and then wake the loop. Each pass in
 * PlayersControlMethod promotes the prepared next graph, or builds one from the playback list, and
 * applies the requested status. It also retires graphs through the deadGraphs queue, forwards the
 * reference time point and prepares the graph for the following file. Dispose sets stopSignal
 * under stopSignalLock and wakes the loop, which then queues, stops and disposes every remaining
 * graph.
 */
using System;
using System.Windows.Forms;
using VisualComponents;
using Microsoft.ApplicationBlocks.ExceptionManagement;
using System.Threading;
using Peldatro.DirectShow;


namespace Peldatro.FilePlayer
{
    /// <summary>Контроллер FilePlayerControllerNT предназначен для работы с файлами для новой технологии трансляции потоков (Team 10)</summary>
    public class FilePlayerControllerNT : FilePlayerController
    {
        /// <summary>
        /// Starts at zero, so the loop blocks until the first release, and holds at most 1000
        /// pending wake-ups; for example, ten control calls made before the loop runs leave a count
        /// of ten and give ten passes.
        /// </summary>
        private Semaphore workCycleSemaphore = new Semaphore(0, 1000);
        /// <summary>
        /// Holds a boxed bool once the constructor runs, and every reader casts it back; true ends
        /// the control loop.
        /// </summary>
        private object stopSignal = new object();
        private readonly object stopSignalLock = new object();

        /// <summary>
        /// Wakes the control loop for one more pass; once 1000 wake-ups are already pending, the
        /// extra release is discarded rather than thrown.
        /// </summary>
        private void ReleaseWorkCycle()
        {
            try { workCycleSemaphore.Release(); }
            catch (SemaphoreFullException) { }
        }
		/// <summary>
		/// A single message filter is shared by every graph that CreateVideoGraph builds.
		/// </summary>
		private GraphMessageFilter graphMessageFilter = new GraphMessageFilter();

        /// <summary>Конструктор</summary>
        /// <param name="videoPanel">Элемент управления, в котором будет осуществляться воспроизведение</param>
        public FilePlayerControllerNT(VideoPanel videoPanel)
            : base(videoPanel)
        {
            // With isSynchronized false, the wait for a scheduled next file and the clocking mark
            // are both skipped; audio stays disabled for every graph built here.
            isSynchronized = false;
            isAudioDisabled = true;
            stopSignal = false;
        }

        /// <summary>Инициализация контроллера</summary>
        /// <param name="timePoint">Начальная временная точка</param>
        public override void Init(DateTime timePoint)
        {
            // The stop flag is cleared before base initialisation, so a controller that was
            // stopped can run its loop again.
            lock (stopSignalLock) { stopSignal = false; }
            base.Init(timePoint);
            ReleaseWorkCycle();
        }

        /// <summary>Метод воспроизведения файла</summary>
        public override void Start()
        {
            base.Start();
            ReleaseWorkCycle();
        }

        /// <summary>Метод остановки воспроизведения файла</summary>
        public override void Stop()
        {
            base.Stop();
            ReleaseWorkCycle();
        }

        /// <summary>Активная пауза (ожидание включения записи)</summary>
        public override void Pause()
        {
            base.Pause();
            ReleaseWorkCycle();
        }

        /// <summary>Обработчик изменения статуса управляемого файлового плеера</summary>
        /// <param name="status">Новый статус</param>
        public override void PlayerStatusChangedHandler(VideoSource.PlayerStatus status)
        {
            // A status equal to the requested one is ignored: the base handler does not run and
            // the loop is not woken.
            if (reqStatus != status)
            {
                base.PlayerStatusChangedHandler(status);
                ReleaseWorkCycle();
            }
        }

        /// <summary>Управляющий метод осуществляет контроль над воспроизведением файлов</summary>
        protected override void PlayersControlMethod()
        {
            // This empty lock waits until any thread holding stopSignalLock, such as Dispose, has
            // finished, so the stop flag read next is current.
            lock (stopSignalLock) { }
            bool isMultiFileSupport   = false;
            DateTime playFileTimePoint    = DateTime.MaxValue;
            DateTime nextPlayFileTimePoint = DateTime.MaxValue;
            while (!(bool)stopSignal)
            { 
                // Blocks until a control call, a handler or the loop itself releases the
                // semaphore.
                workCycleSemaphore.WaitOne();
                try
                {
                    lock (stopSignalLock) { }

                    if (curGraph == null && !(bool)stopSignal)
                    // Если нет текущего плеера то запускаем следующий файл
                    {
                        // Установка следующего проигрываемого файла в качестве текущего
                        if (isSynchronized && nextPlayFileTimePoint != DateTime.MaxValue && nextPlayFileTimePoint > generalTimePoint)
                        {
                            // Есть установленный с сервера следующий проигрываемый файл
                            // и он еще не наступил - ожидаем наступления
                            Thread.Sleep(500);
                            // Sleeps 500 ms, re-arms the semaphore and skips the rest of the pass,
                            // so the loop keeps polling until generalTimePoint reaches the next
                            // file's time point.
                            workCycleSemaphore.Release();
                            continue;
                        }

                        // Т.к. следующий проигрываемый файл уже наступил
                        // или нет настройки с сервера по его наследованию то обнуляем состояние
                        isMultiFileSupport   = false;
                        
                        // Смотрим что следующий файл был установлен
                        // и запоминаем его в качестве текущего
                        if (nextPlayFileTimePoint != DateTime.MinValue && nextPlayFileTimePoint != DateTime.MaxValue)
                        {
                            // DateTime.MinValue and MaxValue both mean that no next file is set;
                            // otherwise the next time point becomes the current one, both in the
                            // base field and in the local copy.
                            curFileTimePoint = playFileTimePoint = nextPlayFileTimePoint;

                            // Если уже есть назначенный прединциализированный плеер
                            // то используем его в каччестве текущего
                            if (nextGraph != null)
                            {
                                // A graph prepared on an earlier pass is taken over, so the file
                                // does not have to be opened again.
                                curGraph = nextGraph;
                                nextGraph = null;
                            }
                            // Если нет назначенного прединциализированного плеера
                            // создаем плеер на основе следующего имени файла
                            else if (playbackFiles.Count > 0)
                            {
                                string fileName = playbackFiles[playFileTimePoint];
                                // A blank name builds no graph; curGraph stays null, but the next
                                // time point is still cleared below.
                                if (fileName.Trim().Length > 0)
                                    CreateVideoGraph(ref curGraph, fileName);
                            }
                            // обнуляем следующий файл
                            nextPlayFileTimePoint = DateTime.MaxValue;
                        }

                        // Если текущий плеер определен то 
                        // 1. Определяем поддержку многофайловой конфигурации
                        // 2. Проверяем задана ли громкость, если не задана то устанавливаем минимальную
                        // 3. Указываем элемент управления, в котором будет происходить отображение
                        // 4. Проверяем поддержку многофайловой конфигурации и если она есть то
                        //    устанавливаем список файлов для воспроизведения и подписываемся на события плеера
                        lock (stopSignalLock)
                            if (curGraph != null && !(bool)stopSignal)
                            {
                                curGraph.SetDisplayControl(videoPanel);
                                // Multi-file support is read once per graph, and it decides
                                // whether the controller or the graph itself tracks file changes
                                // for the rest of the loop.
                                isMultiFileSupport = curGraph.IsMultiFileSupport;
                                // int.MinValue marks a volume that was never set; the graph's
                                // minimum is used instead.
                                if (curVolume == int.MinValue) curVolume = curGraph.MinVolumeValue;
                                curGraph.Volume = curVolume;
                                if (isMultiFileSupport)
                                {
                                    playbackFiles.isStartAcknowledgementRequired = true;
                                    // The graph receives a clone of the list, with start
                                    // acknowledgement required, and reports file changes through
                                    // the two events subscribed below.
                                    curGraph.SetPlaybackFileList((Peldatro.DirectShowFilterInterfaces.PlaybackFileList)playbackFiles.Clone());
                                    curGraph.FileStartPlayHandlers += new FileStartPlayHandler(curGraph_FileStartPlayHandlers);
                                    curGraph.FileEndPlayHandlers += new FileEndPlayHandler(curGraph_FileEndPlayHandlers);
                                }
                            }
                    }

                    // The status is applied only when a current graph exists and its status
                    // differs from the requested one.
                    if (curGraph != null && curStatus != reqStatus)
                    {
                        lock (stopSignalLock)
                        {
                            if (reqStatus == VideoSource.PlayerStatus.Run && !(bool)stopSignal)
                            { 
                                Start();
                                // In multi-file mode the graph reports file starts itself, so only
                                // single-file mode raises the controller's start event here.
                                if (!isMultiFileSupport && controllerFileStartPlayHandlers != null)
                                {
                                    string fileName = "";
                                    try
                                    {
                                        // Any failure in the lookup or in a subscriber becomes a
                                        // FileStartProcessingException carrying the file name. An
                                        // existing FileStartProcessingException is thrown again
                                        // unwrapped. Either way, the outer catch publishes it and
                                        // the loop goes on.
                                        fileName = playbackFiles[playFileTimePoint];
                                        controllerFileStartPlayHandlers(this, fileName, playFileTimePoint);
                                    }
                                    catch (FileStartProcessingException ex) { throw ex; }
                                    catch (Exception ex) { throw new FileStartProcessingException(fileName, ex); }
                                }
                            }
                            else if (reqStatus == VideoSource.PlayerStatus.Pause && !(bool)stopSignal)
                                Pause();
                            else if (reqStatus == VideoSource.PlayerStatus.Unknown)
                            {
                                // Unknown is applied even after a stop: the graph is stopped,
                                // queued for release, and curGraph is cleared so a later pass can
                                // choose a new file.
                                Stop();
                                lock (deadGraphs) { deadGraphs.Add(curGraph); }
                                curGraph = null;
                            }
                        }
                    }

                    lock (deadGraphs)
                    {
                        // Освобождение плеера
                        if (deadGraphs.Count > 0)
                        {
                            // Only the head of the queue is handled on each pass. A running graph
                            // is first stopped, and it is released only once its status reads
                            // Stopped.
                            if (deadGraphs[0] == null)
                                deadGraphs.RemoveAt(0);
                            // Остановка плеера
                            else if (deadGraphs[0].Status != VideoSource.PlayerStatus.Stopped)
                            {
                                // The loop wakes itself so that a later pass can see whether the
                                // graph has reached Stopped.
                                deadGraphs[0].Stop();
                                workCycleSemaphore.Release();
                            }
                            // Освобождение ресурсов плеера
                            else
                            {
                                // A stopped graph is disposed and dequeued, and a collection is
                                // forced afterwards.
                                deadGraphs[0].Dispose();
                                deadGraphs.RemoveAt(0);
                                GC.Collect();
                            }
                        }
                    }

                    // Установка опорной временной точки
                    if (isGeneralTimePointChanged)
                    {
                        lock (stopSignalLock)
                        {
                            // The clocking mark is sent only to a synchronized multi-file graph.
                            if (!(bool)stopSignal && isSynchronized && curGraph != null && curGraph.IsMultiFileSupport)
                                curGraph.SetPlayerClockingMark(generalTimePoint);
                        }
                        // The flag is cleared even when no mark was sent, so each change of the
                        // time point is handled on one pass only.
                        isGeneralTimePointChanged = false;
                    }

                    if (!isMultiFileSupport)
                    {
                        string nextPlayFileName = "";
                        lock (stopSignalLock)
                        {
                            // The name is read under the lock, but the graph is built outside it
                            // below.
                            if (!(bool)stopSignal && nextPlayFileTimePoint != DateTime.MaxValue && nextGraph == null && playbackFiles.Count > 0)
                                nextPlayFileName = playbackFiles[nextPlayFileTimePoint];
                        }
                        // Создание плеера следующего файла
                        if (!(bool)stopSignal)
                        {
                            if (nextPlayFileName.Trim().Length > 0)
                                CreateVideoGraph(ref nextGraph, nextPlayFileName);

                            // Получение следующего файла
                            lock (stopSignalLock)
                            {
                                // A new next file is looked up only when none is pending. Without
                                // a current graph, the first file is taken. Otherwise the file
                                // after the current one is taken, and DateTime.MinValue from
                                // GetNextFile wraps back to the first file.
                                if (!(bool)stopSignal && playbackFiles.Count > 0 && nextPlayFileTimePoint == DateTime.MaxValue)
                                {
                                    if (curGraph == null)
                                        playbackFiles.GetFirstFile(out nextPlayFileTimePoint);
                                    else
                                    {
                                        playbackFiles.GetNextFile(curGraph.FileName, out nextPlayFileTimePoint);
                                        if (nextPlayFileTimePoint == DateTime.MinValue)
                                            playbackFiles.GetFirstFile(out nextPlayFileTimePoint);
                                    }
                                    // The extra pass then builds the graph for the file just
                                    // chosen.
                                    workCycleSemaphore.Release();
                                }
                            }
                        }
                    }
                }
                catch (ThreadAbortException) { Thread.ResetAbort(); break; }
                catch (Exception e)
                {
                    ExceptionManager.Publish(e);
                    // A failure to build a graph ends the loop and falls through to the cleanup
                    // below; any other error is published and the loop continues.
                    if (e is DirectShowGraphCreatingException) break;
                }
            }

            // Останов плеера если он еще не по останавливался и помещение его в очередь на освобождение
            if (curGraph != null)
                lock (deadGraphs)
                {
                    // Graphs still held when the loop exits join the release queue.
                    deadGraphs.Add(curGraph);
                    curGraph = null;
                }
            if (nextGraph != null)
                lock (deadGraphs) 
                {
                    deadGraphs.Add(nextGraph);
                    nextGraph = null;
                }
            // Освобождение плееров
            lock (deadGraphs)
            {
                // Repeats until the queue is empty. A graph whose status never reaches Stopped
                // keeps the loop calling Stop.
                while (deadGraphs.Count > 0)
                {
                    if (deadGraphs[0] == null)
                        deadGraphs.RemoveAt(0);
                    else if (deadGraphs[0].Status != VideoSource.PlayerStatus.Stopped)
                        deadGraphs[0].Stop();
                    else
                    {
                        deadGraphs[0].Dispose();
                        deadGraphs.RemoveAt(0);
                    }
                }
            }
            // Forces a collection after every queued graph has been disposed.
            GC.Collect();
        }


        /// <summary>Инициализация видеографа</summary>
        /// <param name="graph">Видеограф</param>
        /// <param name="fileName">Файл воспроизведения</param>
        protected override void CreateVideoGraph(ref FileVideoGraph graph, string fileName)
        {
            try
            { 
                // Builds the graph with the shared filter and the audio flag, starts at minimum
                // volume, and copies the current rate and file-info setting. It also subscribes to
                // clip completion so that the end of a clip wakes the loop.
                graph = new FileVideoGraph(graphMessageFilter);
                graph.CreateFileGraph(fileName, isAudioDisabled);
                graph.Volume = graph.MinVolumeValue;
                graph.SetRate(rate);
                graph.IsFileInfoOnPictureShow = isFileInfoOnPictureShow;
                graph.ClipCompletedHandlers += new ClipCompletedHandler(graph_ClipCompletedHandlers);
            }
            catch (ThreadAbortException) { }
            catch (Exception e)
            {
                // A partly built graph is disposed and the reference is set to null before the
                // failure is rethrown with the file name.
                if (graph != null)
                {
                    graph.Dispose();
                    graph = null;
                }
                throw new DirectShowGraphCreatingException(fileName, e);
            }
        }

        /// <summary>Обработчик тактирования контроллера</summary>
        /// <param name="timePoint">Временная точка</param>
        public override void playerClockingHandler(DateTime timePoint)
        {
            base.playerClockingHandler(timePoint);
            ReleaseWorkCycle();
        }
        
        /// <summary>
        /// Обработчик события завершения воспроизведения файла
        /// </summary>
        /// <param name="sender">инициатор события</param>
        protected override void graph_ClipCompletedHandlers(object sender)
        {
            base.graph_ClipCompletedHandlers(sender);
            ReleaseWorkCycle();
        }

        /// <summary>Освобождение ресурсов объекта</summary>
        public override void Dispose()
        {
	        // Requests Unknown first, so the loop stops and queues the current graph before the
	        // stop flag ends it.
	        PlayerStatusChangedHandler(VideoSource.PlayerStatus.Unknown);
            if (!(bool)stopSignal)
            {
                lock (stopSignalLock)
                {
                    // Setting the flag under the lock makes the loop's empty lock wait until this
                    // write is done, and the release wakes the loop so it can see the flag.
                    stopSignal = true;
                    ReleaseWorkCycle();
                }
            }
            base.Dispose();
        }

        public override string PlaybackFile
        {
            get
            {
                // Gives the file of the current graph, or an empty string when no graph is active.
                if (curGraph != null)
                    return curGraph.FileName;
                else
                    return string.Empty;
            }
        }

        private double rate = 1;
        /// <summary>Скорость</summary>
        public double Rate
        {
            set
            {
                // Zero and negative rates are ignored. A rate such as 2.0 is stored, applied to
                // the base Graph and to any prepared next graph, and passed to every graph built
                // later.
                if (value > 0)
                {
                    rate = value;
                    if (Graph != null)
                        Graph.SetRate(rate);
                    if (nextGraph != null)
                        nextGraph.SetRate(rate);
                }
            }
            get { return rate; }
        }
    }
}
