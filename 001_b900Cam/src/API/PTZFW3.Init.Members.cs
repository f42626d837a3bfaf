/*
 * Turns pan, tilt, zoom, focus, lamp, wiper and preset calls into query strings for the camera's
 * CGI endpoints, and sends most of them through one background worker. Each queued method builds a
 * timestamped command, enqueues it under a lock on the queue and releases the semaphore once, so
 * the semaphore count follows the number of queued commands. The worker waits on the semaphore and
 * dequeues one command. It keeps requests at least MinCommandTime apart, drops aged commands that
 * are not stops and sends the rest over a socket. Preset save and remove skip the queue and block
 * the caller. Dispose stops the worker by clearing isRunning and releasing the semaphore one extra
 * time.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading;

namespace b900Cam.API
{
    /// <summary>
    /// PTZ камеры FW3.X.X.
    /// </summary>
    public partial class PTZFW3 : Peldatro.Camera.IAMPTZ, IDisposable
    {
        #region Членs_класса

        /// <summary>
        /// Время жизни команды (сек).
        /// </summary>
        private int commandTimeLife;

        /// <summary>
        /// Минимальное время выполнения команды в ms.
        /// </summary>
        private ushort minCommandTime;

        /// <summary>
        /// Очередь команд.
        /// </summary>
        private Queue<PTZCommandDescription> ptzCommands;

        /// <summary>
        /// Поток выполнения команд.
        /// </summary>
        private Thread ptzCommandThread;

        /// <summary>
        /// Семафор управления выполнением команд.
        /// </summary>
        private Semaphore sendCommandSemaphore;

        /// <summary>
        /// This is set once the worker has been stopped, so later Dispose calls and the finalizer
        /// return at once.
        /// </summary>
        private bool disposed = false;

        /// <summary>
        /// Работает ли поток.
        /// </summary>
        protected bool isRunning = false;

        /// <summary>
        /// Камера, к которой подключен PTZ.
        /// </summary>
        private readonly Peldatro.Camera.IAMCamera device;

        /// <summary>
        /// Минимальное время выполнения команды в ms.
        /// </summary>
        public ushort MinCommandTime
        {
            get
            {
                return minCommandTime;
            }
            // Clamps the value to 100–1000 ms: 50 becomes 100, 1500 becomes 1000 and 400 stays
            // 400. The value sets the spacing between requests in the worker and also limits how
            // long KillPTZCommandThread waits for the thread to end.
            set
            {
                if (value < 100)
                {
                    minCommandTime = 100;
                } 
                else if(value > 1000)
                {
                    minCommandTime = 1000;
                } 
                else
                {
                    minCommandTime = value;
                }
            }
        }

        #endregion

        #region Функции

        /// <summary>
        /// Clamps a speed to 0–100 in place; Down and Left negate it afterwards. For example, 150
        /// becomes 100, so Down sends -100, and -20 becomes 0, so every direction sends 0.
        /// </summary>
        private void RegulateSpeedValue(ref int speed)
        {
            if (speed < 0)
            {
                speed = 0;
            }
            if (speed > 100)
            {
                speed = 100;
            }
        }

        #region Методы_для_выполнения_команд

        /// <summary>
        /// Создать поток выполнения PTZ команд.
        /// </summary>
        private void CreatePTZCommandThread()
        {
            // Set before Start so the worker's loop condition is already true on its first check.
            isRunning = true;

            ptzCommandThread = new Thread(ExecutePTZCommand);
            // The name joins the runtime type name with the camera host and channel, so device
            // must be assigned before this runs; a null device throws here.
            ptzCommandThread.Name = string.Format("{0} - {1}({2})",
                                            GetType().Name,
                                            device.conString.Host,
                                            device.conString.channel);
            // The worker runs under the application's culture instead of the process default.
            ptzCommandThread.CurrentCulture = ptzCommandThread.CurrentUICulture =
                                                Peldatro.ApplicationEnviroment.ApplicationEnviroment.AppCulture;
            // As a background thread it does not keep the process alive if Dispose is never
            // called.
            ptzCommandThread.IsBackground = true;           
            ptzCommandThread.Start();
        } 

        /// <summary>
        /// Остановить поток выполнения PTZ команд.
        /// </summary>
        private void KillPTZCommandThread()
        {
            // Cleared before the release so the woken worker sees it and returns instead of
            // dequeuing.
            isRunning = false;

            // This extra signal wakes a worker blocked in WaitOne; without it the worker would
            // stay blocked until another command arrived.
            sendCommandSemaphore.Release();

            // Join is tried only on a started thread, and it waits at most MinCommandTime, which
            // is 100–1000 ms, before the thread is aborted.
            if (ptzCommandThread.ThreadState != ThreadState.Unstarted)
            {
                if (!ptzCommandThread.Join(MinCommandTime))
                {
                    ptzCommandThread.Abort();
                }
            }
            // With the reference cleared, a second call would throw on ThreadState; the disposed
            // flag in Dispose keeps that from happening.
            ptzCommandThread = null; 
        }

        /// <summary>
        /// Выполнить PTZ команду.
        /// </summary>
        private void ExecutePTZCommand()
        {
            // The outer catch ends the worker silently on any exception that escapes the loop.
            try
            {
                // Starting at MinValue makes the first elapsed time huge, so the first command is
                // sent with no delay.
                DateTime lastReqTime = DateTime.MinValue;
                PTZCommandDescription command = null;
                while (isRunning)
                {
                    // The inner catch swallows any failure in one iteration, such as a send error,
                    // so one bad command does not end the worker.
                    try
                    {
                        // Each release matches one enqueued command, except the extra one from
                        // KillPTZCommandThread, which the isRunning check below absorbs.
                        sendCommandSemaphore.WaitOne();
                        #region

                        if (!isRunning)
                        {
                            return;
                        }
                        // Callers enqueue under this same lock from other threads. On an empty
                        // queue Dequeue would throw InvalidOperationException, which the inner
                        // catch swallows before the next wait.
                        lock (ptzCommands)
                        {
                            command = ptzCommands.Dequeue();                            
                        }
                        // Checked again after the lock, so a stop requested meanwhile ends the
                        // loop without sending.
                        if (!isRunning)
                        {
                            return;
                        }
                        if (command != null)
                        {                           
                            // For example, with MinCommandTime 100 and the last request sent 30 ms
                            // ago, the worker sleeps 70 ms. If 150 ms have passed, it sends at
                            // once.
                            ushort commandperform = MinCommandTime; 
                            TimeSpan reqLapsedTime = DateTime.Now - lastReqTime;

                            if (reqLapsedTime.TotalMilliseconds < commandperform)
                            {
                                Thread.Sleep(
                                     (int)(commandperform - reqLapsedTime.TotalMilliseconds));
                            }
                            // A stop may have been requested during the sleep.
                            if (!isRunning)
                            {
                                return;
                            }                            
                            // Drops a command older than commandTimeLife * 1000 ms unless its type
                            // is StopMoveCommand. Stop, StopZoom and StopFocus all use that type,
                            // so stop requests are never dropped for age. With the default of
                            // 3000, the threshold is 3,000,000 ms.
                            if ((((DateTime.Now - command.CommandTime).TotalMilliseconds) >
                                (commandTimeLife * 1000)) &&
                                (command.Type != PTZCommandType.StopMoveCommand))
                            {
                                continue;
                            }
                            // Uses the connection and timeouts of the device stored in the
                            // command, which CreatePTZCommand sets to this.device.
                            ExecutePtzRequery(command.Device.conString,
                                                   command.Device.NetworkTimeouts,
                                                   command.Command);
                            // Taken after the send returns, so the spacing runs from the end of
                            // one request to the start of the next. Dropped commands do not reset
                            // it.
                            lastReqTime = DateTime.Now;
                        }
                        #endregion
                    }
                    catch
                    {
                    }
                } 
            }
            catch
            {
            }
        }

        /// <summary>
        /// Создать PTZ команду.
        /// </summary>
        private PTZCommandDescription CreatePTZCommand(string command, PTZCommandType type)
        {
            // CommandTime is stamped when the command is created, so time spent waiting in the
            // queue counts toward the worker's age check.
            return new PTZCommandDescription()
            {
                Type = type,
                CommandTime = DateTime.Now,
                Command = command,
                Device = device
            };
        }

        /// <summary>
        /// Выполнить PTZ запрос.
        /// </summary>
        private VideoSource.HHERR_CODE ExecutePtzRequery(VideoSource.ConString connectionString,
            VideoSource.IRequestTimeout requestTimeout, string requestText)
        {
            // Any exception from the socket send becomes RecvTimeout whatever its cause; otherwise
            // the result is Success. The URL uses the ptz_cgi path with requestText as its query.
            VideoSource.HHERR_CODE status = VideoSource.HHERR_CODE.Success;
            try
            {
                #region

                Peldatro.WebSourceView.HttpSource.SendRequestOverSocket(
                    "http://" + connectionString.HttpHost + "/cgi-bin/ptz_cgi?" + requestText, 
                    connectionString, requestTimeout, false);

                #endregion
            }
            catch
            {
                status = VideoSource.HHERR_CODE.RecvTimeout;
            }
            return status;
        }

        /// <summary>
        /// Выполнить PTZ запрос.
        /// </summary>
        private VideoSource.HHERR_CODE ExecutePresetRequery(VideoSource.ConString connectionString,
            VideoSource.IRequestTimeout requestTimeout, string requestText)
        {
            // Unlike ExecutePtzRequery, this sends a web request to the ptzconfig_cgi path on the
            // caller's thread and blocks until the response arrives or fails.
            System.Net.HttpWebRequest httpRequest = null;
            VideoSource.HHERR_CODE status = VideoSource.HHERR_CODE.Success;
            try
            {
                #region

                try
                {
                    httpRequest = Peldatro.WebSourceView.HttpSource.GetWebRequest(
                        "http://" + connectionString.HttpHost + "/cgi-bin/ptzconfig_cgi?" + requestText,
                        connectionString, requestTimeout, true, true);
                    
                    // The response only shows success or failure; its content is not read.
                    httpRequest.GetResponse();
                }
                catch (ThreadAbortException)
                {
                }
                catch (Exception)
                {

                    // Any exception except a thread abort becomes RecvTimeout; an abort leaves
                    // status as Success.
                    status = VideoSource.HHERR_CODE.RecvTimeout;
                }

                #endregion
            }
            finally
            {
                // The finally block runs on every path, including failures before GetResponse
                // returns, and the null check covers GetWebRequest itself throwing.
                if (httpRequest != null)
                {
                    httpRequest.Abort();
                    httpRequest = null;
                }
            }
            return status;
        }
        #endregion

        #region Реализация_интерфейса_IAMPTZ

        /// <summary>
        /// Повернуть вверх.
        /// </summary>
        /// <param name="speed">Скорость.</param>
        public VideoSource.HHERR_CODE Up(int speed)
        {
            // Up puts the clamped speed in the second value of continuouspantilt, and Down puts
            // its negation there; Left and Right use the first value the same way. The call
            // returns Success once the command is queued, before anything is sent.
            RegulateSpeedValue(ref speed);

            PTZCommandDescription command = CreatePTZCommand(
            string.Format("continuouspantilt=0,{0}&channel={1}&user={2}&pwd={3}",
                            speed,
                            device.conString.channel,
                            device.conString.login,
                            device.conString.password),
                            PTZCommandType.StartMoveCommand);

            // Enqueue comes before the release, so the worker never wakes for a command that is
            // not yet in the queue. Each release raises a count capped at 5000, and a release past
            // that cap throws SemaphoreFullException.
            lock (ptzCommands)
            {
                ptzCommands.Enqueue(command);
            }
            sendCommandSemaphore.Release();

            return VideoSource.HHERR_CODE.Success;
        }

        /// <summary>
        /// Перестать поворачивать вверх.
        /// </summary>
        public VideoSource.HHERR_CODE StopUp()
        {
            // StopUp, StopDown, StopLeft and StopRight all go through Stop, which sends
            // continuouspantilt=0,0, so none of them is specific to its direction.
            return Stop();
        }

        /// <summary>
        /// Повернуть вниз.
        /// </summary>
        /// <param name="speed">Скорость.</param>
        public VideoSource.HHERR_CODE Down(int speed)
        {
            // Speed is clamped before it is negated, so Down sends a value from -100 to 0.
            RegulateSpeedValue(ref speed);

            PTZCommandDescription command = CreatePTZCommand(
            string.Format("continuouspantilt=0,{0}&channel={1}&user={2}&pwd={3}",
                            -speed,
                            device.conString.channel,
                            device.conString.login,
                            device.conString.password),
                            PTZCommandType.StartMoveCommand);

            lock (ptzCommands)
            {
                ptzCommands.Enqueue(command);
            }
            sendCommandSemaphore.Release();
            
            return VideoSource.HHERR_CODE.Success;
        }

        /// <summary>
        /// Перестать поворачивать вниз.
        /// </summary>
        public VideoSource.HHERR_CODE StopDown()
        {
            return Stop();
        }

        /// <summary>
        /// Повернуть влево.
        /// </summary>
        /// <param name="speed">Скорость.</param>
        public VideoSource.HHERR_CODE Left(int speed)
        {
            // Left negates the clamped speed in the first value; for example, Left(60) sends
            // continuouspantilt=-60,0.
            RegulateSpeedValue(ref speed);

            PTZCommandDescription command = CreatePTZCommand(
            string.Format("continuouspantilt={0},0&channel={1}&user={2}&pwd={3}",
                            -speed,
                            device.conString.channel,
                            device.conString.login,
                            device.conString.password),
                            PTZCommandType.StartMoveCommand);

            lock (ptzCommands)
            {
                ptzCommands.Enqueue(command);
            }
            sendCommandSemaphore.Release();
            
            return VideoSource.HHERR_CODE.Success;
        }

        /// <summary>
        /// Перестать поворачивать влево.
        /// </summary>
        public VideoSource.HHERR_CODE StopLeft()
        {
            return Stop();
        }
        /// <summary>
        /// Повернуть вправо.
        /// </summary>
        /// <param name="speed">Скорость.</param>
        public VideoSource.HHERR_CODE Right(int speed)
        {
            RegulateSpeedValue(ref speed);

            PTZCommandDescription command = CreatePTZCommand(
            string.Format("continuouspantilt={0},0&channel={1}&user={2}&pwd={3}",
                            speed,
                            device.conString.channel,
                            device.conString.login,
                            device.conString.password),
                            PTZCommandType.StartMoveCommand);

            lock (ptzCommands)
            {
                ptzCommands.Enqueue(command);
            }
            sendCommandSemaphore.Release();

            return VideoSource.HHERR_CODE.Success;
        }

        /// <summary>
        /// Перестать поворачивать вправо.
        /// </summary>
        public VideoSource.HHERR_CODE StopRight()
        {
            return Stop();
        }

        /// <summary>
        /// Остановить поворот.
        /// </summary>
        public VideoSource.HHERR_CODE Stop()
        {
            // Typed as StopMoveCommand so the worker sends it even after it has aged past the
            // limit.
            PTZCommandDescription command = CreatePTZCommand(
            string.Format("continuouspantilt=0,0&channel={0}&user={1}&pwd={2}",
                            device.conString.channel,
                            device.conString.login,
                            device.conString.password),
                            PTZCommandType.StopMoveCommand);

            lock (ptzCommands)
            {
                ptzCommands.Enqueue(command);
            }
            sendCommandSemaphore.Release();

            return VideoSource.HHERR_CODE.Success;
        }

        /// <summary>
        /// Увеличение.
        /// </summary>
        public VideoSource.HHERR_CODE ZoomPlus()
        {
            // As a ZoomFocusCommand, an aged zoom start is dropped by the worker, while StopZoom
            // uses StopMoveCommand and is never dropped for age.
            PTZCommandDescription command = CreatePTZCommand(
            string.Format("continuouszoom=1&channel={0}&user={1}&pwd={2}",
                            device.conString.channel,
                            device.conString.login,
                            device.conString.password),
                            PTZCommandType.ZoomFocusCommand);

            lock (ptzCommands)
            {
                ptzCommands.Enqueue(command);
            }            
            sendCommandSemaphore.Release();

            return VideoSource.HHERR_CODE.Success;
        }

        /// <summary>
        /// Перестать увеличивать.
        /// </summary>
        public VideoSource.HHERR_CODE StopZoomPlus()
        {
            return StopZoom();
        }

        /// <summary>
        /// Уменьшение.
        /// </summary>
        public VideoSource.HHERR_CODE ZoomMinus()
        {
            PTZCommandDescription command = CreatePTZCommand(
            string.Format("continuouszoom=-1&channel={0}&user={1}&pwd={2}",
                            device.conString.channel,
                            device.conString.login,
                            device.conString.password),
                            PTZCommandType.ZoomFocusCommand);

            lock (ptzCommands)
            {
                ptzCommands.Enqueue(command);
            }           
            sendCommandSemaphore.Release();

            return VideoSource.HHERR_CODE.Success;
        }

        /// <summary>
        /// Перестать уменьшать.
        /// </summary>
        public VideoSource.HHERR_CODE StopZoomMinus()
        {
            return StopZoom();
        }

        /// <summary>
        /// Остановить зум.
        /// </summary>
        public VideoSource.HHERR_CODE StopZoom()
        {
            // Shares StopMoveCommand with Stop and StopFocus, so it passes the age check however
            // long it waited.
            PTZCommandDescription command = CreatePTZCommand(
            string.Format("continuouszoom=0&channel={0}&user={1}&pwd={2}",
                            device.conString.channel,
                            device.conString.login,
                            device.conString.password),
                            PTZCommandType.StopMoveCommand);

            lock (ptzCommands)
            {
                ptzCommands.Enqueue(command);
            }            
            sendCommandSemaphore.Release();

            return VideoSource.HHERR_CODE.Success;
        }

        /// <summary>
        /// Автофокус.
        /// </summary>
        public VideoSource.HHERR_CODE AutoFocus()
        {
            // Returns Success without queuing or sending anything.
            return VideoSource.HHERR_CODE.Success;
        }

        /// <summary>
        /// Сфокусироваться ближе.
        /// </summary>
        public VideoSource.HHERR_CODE FocusPlus()
        {
            PTZCommandDescription command = CreatePTZCommand(
            string.Format("continuousfocus=1&channel={0}&user={1}&pwd={2}",
                            device.conString.channel,
                            device.conString.login,
                            device.conString.password),
                            PTZCommandType.ZoomFocusCommand);

            lock (ptzCommands)
            {
                ptzCommands.Enqueue(command);
            }            
            sendCommandSemaphore.Release();

            return VideoSource.HHERR_CODE.Success;
        }

        /// <summary>
        /// Перестать фокусироваться ближе.
        /// </summary>
        public VideoSource.HHERR_CODE StopFocusPlus()
        {
            return StopFocus();
        }

        /// <summary>
        /// Сфокусироваться дальше.
        /// </summary>
        public VideoSource.HHERR_CODE FocusMinus()
        {
            PTZCommandDescription command = CreatePTZCommand(
            string.Format("continuousfocus=-1&channel={0}&user={1}&pwd={2}",
                            device.conString.channel,
                            device.conString.login,
                            device.conString.password),
                            PTZCommandType.ZoomFocusCommand);

            lock (ptzCommands)
            {
                ptzCommands.Enqueue(command);
            }           
            sendCommandSemaphore.Release();

            return VideoSource.HHERR_CODE.Success;
        }

        /// <summary>
        /// Перестать фокусироваться дальше.
        /// </summary>
        public VideoSource.HHERR_CODE StopFocusMinus()
        {
            return StopFocus();
        }

        /// <summary>
        /// Остановить фокусировку.
        /// </summary>
        public VideoSource.HHERR_CODE StopFocus()
        {
            // Zeroes focus motion; FocusPlus and FocusMinus both end here.
            PTZCommandDescription command = CreatePTZCommand(
            string.Format("continuousfocus=0&channel={0}&user={1}&pwd={2}",
                            device.conString.channel,
                            device.conString.login,
                            device.conString.password),
                            PTZCommandType.StopMoveCommand);

            lock (ptzCommands)
            {
                ptzCommands.Enqueue(command);
            }           
            sendCommandSemaphore.Release();

            return VideoSource.HHERR_CODE.Success;
        }

        /// <summary>
        /// Включить подсветку.
        /// </summary>
        public VideoSource.HHERR_CODE LampOn()
        {
            // Lamp and wiper commands go through the same queue, spacing and age check as movement
            // commands, since only StopMoveCommand is exempt.
            PTZCommandDescription command = CreatePTZCommand(
            string.Format("light=on&channel={0}&user={1}&pwd={2}",
                            device.conString.channel,
                            device.conString.login,
                            device.conString.password),
                            PTZCommandType.LampCommand);

            lock (ptzCommands)
            {
                ptzCommands.Enqueue(command);
            }           
            sendCommandSemaphore.Release();

            return VideoSource.HHERR_CODE.Success;
        }

        /// <summary>
        /// Выключить подсветку.
        /// </summary>
        public VideoSource.HHERR_CODE LampOff()
        {
            PTZCommandDescription command = CreatePTZCommand(
            string.Format("light=off&channel={0}&user={1}&pwd={2}",
                            device.conString.channel,
                            device.conString.login,
                            device.conString.password),
                            PTZCommandType.LampCommand);

            lock (ptzCommands)
            {
                ptzCommands.Enqueue(command);
            }            
            sendCommandSemaphore.Release();

            return VideoSource.HHERR_CODE.Success;
        }

        /// <summary>
        /// Включить дворник.
        /// </summary>
        public VideoSource.HHERR_CODE BrushOn()
        {
            PTZCommandDescription command = CreatePTZCommand(
            string.Format("wiper=on&channel={0}&user={1}&pwd={2}",
                            device.conString.channel,
                            device.conString.login,
                            device.conString.password),
                            PTZCommandType.BrushCommand);

            lock (ptzCommands)
            {
                ptzCommands.Enqueue(command);
            }            
            sendCommandSemaphore.Release();

            return VideoSource.HHERR_CODE.Success;
        }

        /// <summary>
        /// Выключить дворник.
        /// </summary>
        public VideoSource.HHERR_CODE BrushOff()
        {
            PTZCommandDescription command = CreatePTZCommand(
            string.Format("wiper=off&channel={0}&user={1}&pwd={2}",
                            device.conString.channel,
                            device.conString.login,
                            device.conString.password),
                            PTZCommandType.BrushCommand);

            lock (ptzCommands)
            {
                ptzCommands.Enqueue(command);
            }            
            sendCommandSemaphore.Release();

            return VideoSource.HHERR_CODE.Success;
        }

        /// <summary>
        /// Открыть диафрагму.
        /// </summary>
        public VideoSource.HHERR_CODE IrisPlus()
        {
            // The four iris methods return Success without queuing or sending anything.
            return VideoSource.HHERR_CODE.Success;
        }

        /// <summary>
        /// Перестать открывать диафрагму.
        /// </summary>
        public VideoSource.HHERR_CODE StopIrisPlus()
        {
            return VideoSource.HHERR_CODE.Success;
        }

        /// <summary>
        /// Закрыть диафрагму.
        /// </summary>
        public VideoSource.HHERR_CODE IrisMinus()
        {
            return VideoSource.HHERR_CODE.Success;
        }

        /// <summary>
        /// Перестать закрывать диафрагму.
        /// </summary>
        public VideoSource.HHERR_CODE StopIrisMinus()
        {
            return VideoSource.HHERR_CODE.Success;
        }

        /// <summary>
        /// Сохранить в фиксированный пресет.
        /// </summary>
        /// <param name="id">Номер пресета.</param>
        public VideoSource.HHERR_CODE FixedPreset(int id)
        {
            // Preset save and remove skip the queue, the spacing and the age check, and block the
            // caller. Their status comes from ExecutePresetRequery, so a failed request returns
            // RecvTimeout. The id is formatted exactly as given.
            return ExecutePresetRequery(device.conString, device.NetworkTimeouts,
                    string.Format("setpresetno={0}&user={1}&pwd={2}&channel={3}",                        
                        id,
                        device.conString.login,
                        device.conString.password,
                        device.conString.channel));
        }

        /// <summary>
        /// Удалить фиксированный пресет.
        /// </summary>
        /// <param name="id">Номер пресета.</param>
        public VideoSource.HHERR_CODE RemovePreset(int id)
        {
            return ExecutePresetRequery(device.conString, device.NetworkTimeouts,
                    string.Format("removepresetno={0}&user={1}&pwd={2}&channel={3}",                       
                        id,
                        device.conString.login,
                        device.conString.password,
                        device.conString.channel));
        }

        /// <summary>
        /// Перейти к фиксированному пресету.
        /// </summary>
        /// <param name="id">Номер пресета.</param>
        public VideoSource.HHERR_CODE GoToPreset(int id)
        {
            // Going to a preset is queued as a StartMoveCommand, so it is spaced like a movement
            // and dropped if it ages past the limit. The caller gets Success before it is sent.
            PTZCommandDescription command = CreatePTZCommand(
            string.Format("gotopresetno={0}&channel={1}&user={2}&pwd={3}",
                            id,
                            device.conString.channel,
                            device.conString.login,
                            device.conString.password),
                            PTZCommandType.StartMoveCommand);

            lock (ptzCommands)
            {
                ptzCommands.Enqueue(command);
            }            
            sendCommandSemaphore.Release();

            return VideoSource.HHERR_CODE.Success;
        }

        #endregion
        #region Реализация_интерфейса_IDisposable

        /// <summary>
        /// Освобождение ресурсов.
        /// </summary>
        public void Dispose()
        {
            // Dispose(true) stops the worker once, and SuppressFinalize keeps the finalizer from
            // running it again.
            Dispose(true);
            GC.SuppressFinalize(this);
        }

        protected virtual void Dispose(bool disposing)
        {
            // This makes repeated Dispose calls and a later finalizer do nothing, since
            // KillPTZCommandThread would throw on the cleared thread reference.
            if (this.disposed)
            {
                return;
            }

            // The same stop runs for explicit disposal and for finalization, since disposing is
            // not checked.
            KillPTZCommandThread();

            disposed = true;
        }

        ~PTZFW3()
        {
            // Runs only if Dispose was not called, and takes the same path with disposing set to
            // false.
            Dispose(false);
        }
        #endregion
        #endregion
    }
}
