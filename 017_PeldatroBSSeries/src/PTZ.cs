/*
 * Sends pan, tilt, zoom, focus, brush, lamp and preset commands to a camera as HTTP CGI requests,
 * with the camera's channel and login in the query string. Movement, zoom, focus, brush and lamp
 * commands are queued by the public methods and sent one at a time by a background thread started
 * in the constructor. A semaphore and the queue lock link the two threads: every enqueue is
 * followed by exactly one Release. Presets and speed changes skip the queue and are sent
 * synchronously on the caller's thread. Dispose aborts the worker thread.
 */
using System;
using System.Collections.Generic;
using System.Text.RegularExpressions;
using System.Windows.Forms;
using System.IO;
using System.Net;
using VideoSource;
using Peldatro.Camera;
using System.Threading;

namespace Peldatro.BSSeries
{
    /// <summary>
    /// Класс для выполнения команд PTZ-камерами BS-серии
    /// </summary>
    public class PTZ : IAMPTZ, IDisposable
    {
        /// <summary>
        /// Signature of the event raised after a preset call succeeds; presetNum is the id passed
        /// to GoToPreset.
        /// </summary>
        public delegate void GoPresetHandler(object sender, int presetNum);

        /// <summary>
        /// Needs at least one character before "HSpeed=" and at least one after the VSpeed digits;
        /// for example "x HSpeed=20 VSpeed=30\n" matches, with group titlSpeed = 20 from HSpeed and
        /// group panSpeed = 30 from VSpeed.
        /// </summary>
        private static Regex speedTemplate = new Regex("^(([\\S\\s])+)HSpeed=(?<titlSpeed>(\\d+))\\sVSpeed=(?<panSpeed>(\\d+))([\\S\\s])+", RegexOptions.IgnoreCase | RegexOptions.Compiled);

        private GoPresetHandler goPresetDelegate;

        /// <summary>
        /// Custom accessors update goPresetDelegate without a lock: each attempt builds a new
        /// combined delegate and retries whenever another thread has replaced the field in the
        /// meantime.
        /// </summary>
        public event GoPresetHandler goPresetHandler
        {
            add
            {
                GoPresetHandler presetHandler, expectedHandler;

                presetHandler = goPresetDelegate;

                do
                {
                    expectedHandler = presetHandler;
                    GoPresetHandler combinedHandler = (GoPresetHandler)MulticastDelegate.Combine(expectedHandler, value);
                    // CompareExchange writes only if the field still holds expectedHandler, and
                    // returns what it found; a different value means a concurrent change, so the
                    // loop rebuilds from that value.
                    presetHandler = System.Threading.Interlocked.CompareExchange(ref goPresetDelegate, combinedHandler, expectedHandler);
                }
                while (presetHandler != expectedHandler);
            }

            remove
            {
                GoPresetHandler presetHandler, expectedHandler;

                presetHandler = goPresetDelegate;

                do
                {
                    expectedHandler = presetHandler;
                    // Remove returns null when the last handler goes, so the field becomes null
                    // again and GoToPreset skips the invoke.
                    GoPresetHandler removedHandler = (GoPresetHandler)MulticastDelegate.Remove(expectedHandler, value);
                    presetHandler = System.Threading.Interlocked.CompareExchange(ref goPresetDelegate, removedHandler, expectedHandler);
                }
                while (presetHandler != expectedHandler);
            }
        }

        #region Установка скоростей PTZ

        /// <summary>
        /// Raw camera units (MinSpeed..MaxSpeed), not percent; SetSpeed sends this value as HSpeed,
        /// and Stop resets it to 0.
        /// </summary>
        private int panSpeed = 0;
        /// <summary>
        /// Обеспечивает установку значения скорости вращения камеры вокруг горизонтальной оси и возвращает текущее значение скорости вращения камеры вокруг горизонтальной оси.
        /// Значения скорости находится в диапазоне: [0 – 100%].
        /// </summary>
        public int TiltSpeed
        {
            // Converts raw units to percent, truncating: raw 32 with MaxSpeed 64 gives 32*100/64 =
            // 50.
            get { return (int)(tiltSpeed * 100d / MaxSpeed); }
            // Percent to raw units, truncating: 50 gives 50*64/100 = 32, while 1 gives 0.64, which
            // becomes 0.
            private set { tiltSpeed = (int)(value * MaxSpeed / 100d); }
        }

        private int tiltSpeed = 0;
        /// <summary>
        /// Обеспечивает установку значения скорости вращения камеры вокруг вертикальной оси и возвращает текущее значение скорости вращения камеры вокруг вертикальной оси.
        /// Значения скорости находится в диапазоне: [0 – 100%].
        /// </summary>
        public int PanSpeed
        {
            get { return (int)(panSpeed * 100d / MaxSpeed); }
            private set { panSpeed = (int)(value * MaxSpeed / 100d); }
        }

        /// <summary>
        /// Возвращает минимально возможное значение скорости вращения или наклона PTZ;
        /// </summary>
        public int MinSpeed { get; private set; }

        /// <summary>
        /// Возвращает максимально возможное значение скорости вращения или наклона PTZ;
        /// </summary>
        public int MaxSpeed { get; private set; }

        #endregion

        #region Работа с очередью PTZ-команд

        /// <summary>
        /// Age in seconds after which a queued command other than a stop is dropped by the worker
        /// thread.
        /// </summary>
        int commandTimeLife = 3;

        /// <summary>
        /// Shared between caller threads and the worker, so every Enqueue and Dequeue happens under
        /// lock(ptzCommands).
        /// </summary>
        Queue<PTZCommandDescription> ptzCommands = new Queue<PTZCommandDescription>();

        /// <summary>
        /// Семафор, освобождаемый при добавлении PTZ-команд в очередь. По этому семафору выполняется синхронизация потока потока выполняющего PTZ-команды
        /// с потоком приложения.
        /// </summary>
        Semaphore sendCommandSemaphore = new Semaphore(0, 5000);

        public static readonly ushort MinCommandTime_MinValue = 100;

        public static readonly ushort MinCommandTime_MaxValue = 700;

        /// <summary>
        /// Static initializers run in textual order, so MinCommandTime_MinValue and
        /// MinCommandTime_MaxValue are already set when AlignMinCommandTime runs here; the default
        /// comes out as 100.
        /// </summary>
        public static readonly ushort MinCommandTime_DefaultValue = PTZ.AlignMinCommandTime(PTZ.MinCommandTime_MinValue);

        private ushort _MinCommandTime = AlignMinCommandTime(MinCommandTime_DefaultValue);

        /// <summary>
        /// Минимальное время в миллисекундах между по записам PTZ-команды в камеру. Чем меньше значение MinCommandTime_ms - тем плавнее будет осуществлятся PTZ-движение,
        /// такде от этого параметра будет зависить время, которое необходимо для передачи варьирующихся параметров скоростей.
        /// По умолчанию значение MinCommandTime_ms равно 100 мс, 
        /// минимально возможное значение MinCommandTime_ms равно 100мс.
        /// Максимально возможное значение MinCommandTime_ms равно 700 мс.
        /// </summary>
        public ushort MinCommandTime
        {
            get { return _MinCommandTime; }
            set { _MinCommandTime = AlignMinCommandTime(value); }
        }

        /// <summary>
        /// Clamps into [100, 700] ms: 50 becomes 100, 900 becomes 700, and 300 stays 300.
        /// </summary>
        private static ushort AlignMinCommandTime(ushort minCommandTime)
        {
            if (minCommandTime < MinCommandTime_MinValue)
            {
                return MinCommandTime_MinValue;
            }
            else if (minCommandTime > MinCommandTime_MaxValue)
            {
                return MinCommandTime_MaxValue;
            }

            return minCommandTime;
        }

        #endregion

        readonly IAMCamera device;

        /// <summary>
        /// Speeds read from ptzParams are raw units; with no parameters, or text that does not
        /// match, both stay 0.
        /// </summary>
        public PTZ(IAMCamera device, Peldatro.WebSourceView.CameraResponse ptzParams)
        {
            this.device = device;

            if (ptzParams != null && !string.IsNullOrEmpty(ptzParams.BodyLinesStr))
            {
                Match m = speedTemplate.Match(ptzParams.BodyLinesStr);
                // A failed match yields Match.Empty, so only a successful parse overwrites the
                // speeds; digit runs too large for int make Convert.ToInt32 throw out of the
                // constructor.
                if (m != Match.Empty)
                {
                    // The HSpeed value goes to panSpeed and VSpeed to tiltSpeed, the same pairing
                    // SetSpeed uses when it sends them back.
                    panSpeed = Convert.ToInt32(m.Groups["titlSpeed"].Value);
                    tiltSpeed = Convert.ToInt32(m.Groups["panSpeed"].Value);
                }
            }

            // Set after parsing because only the percent properties depend on MaxSpeed; the raw
            // fields are assigned directly above.
            MaxSpeed = 64;
            MinSpeed = 1;
            // Starts the worker that drains ptzCommands; until then, queued commands would just
            // wait on the semaphore.
            CreatePTZExecuteCommandThread();
        }

        #region Методы PTZ

        public HHERR_CODE Up(int speed)
        {
            int newSpeed = speed;
            int currSpeed = TiltSpeed;
            // The command carries only action, channel and credentials, and is stamped with the
            // current time so the worker can drop it once it is older than commandTimeLife.
            PTZCommandDescription cmd = CreatePTZCommand(
                string.Format("action=Up&channel={0}&user={1}&pwd={2}",
                    device.conString.channel,
                    device.conString.login,
                    device.conString.password),
                PTZCommandType.StartMoveCommand);
            // Enqueue must come before Release: the worker dequeues as soon as the semaphore lets
            // it through, and an empty queue would make Dequeue throw.
            lock (ptzCommands)
            {
                ptzCommands.Enqueue(cmd);
            }
            // One Release per queued command keeps the semaphore count equal to the queue length;
            // going past 5000 pending releases throws SemaphoreFullException.
            sendCommandSemaphore.Release();
            return HHERR_CODE.HHERR_NONE;
        }

        public HHERR_CODE Down(int speed)
        {
            int newSpeed = speed;
            int currSpeed = TiltSpeed;
            PTZCommandDescription cmd = CreatePTZCommand(
                 string.Format("action=Down&channel={0}&user={1}&pwd={2}",
                     device.conString.channel,
                     device.conString.login,
                     device.conString.password),
                 PTZCommandType.StartMoveCommand);
            lock (ptzCommands)
            {
                ptzCommands.Enqueue(cmd);
            }
            sendCommandSemaphore.Release();
            return HHERR_CODE.HHERR_NONE;
        }

        public HHERR_CODE Left(int speed)
        {
            int newSpeed = speed;
            int currSpeed = PanSpeed;
            PTZCommandDescription cmd = CreatePTZCommand(
                 string.Format("action=Left&channel={0}&user={1}&pwd={2}",
                     device.conString.channel,
                     device.conString.login,
                     device.conString.password),
                 PTZCommandType.StartMoveCommand);
            lock (ptzCommands)
            {
                ptzCommands.Enqueue(cmd);
            }
            sendCommandSemaphore.Release();
            return HHERR_CODE.HHERR_NONE;
        }

        public HHERR_CODE Right(int speed)
        {
            int newSpeed = speed;
            int currSpeed = PanSpeed;
            PTZCommandDescription cmd = CreatePTZCommand(
                 string.Format("action=Right&channel={0}&user={1}&pwd={2}",
                     device.conString.channel,
                     device.conString.login,
                     device.conString.password),
                 PTZCommandType.StartMoveCommand);
            lock (ptzCommands)
            {
                ptzCommands.Enqueue(cmd);
            }
            sendCommandSemaphore.Release();
            return HHERR_CODE.HHERR_NONE;
        }

        /// <summary>
        /// All directional stops send the same Stop command, so ending movement on one axis halts
        /// the camera completely.
        /// </summary>
        public HHERR_CODE StopUp()
        {
            return Stop();
        }

        public HHERR_CODE StopDown()
        {
            return Stop();
        }

        public HHERR_CODE StopLeft()
        {
            return Stop();
        }

        public HHERR_CODE StopRight()
        {
            return Stop();
        }

        public HHERR_CODE Stop()
        {
            // StopMoveCommand is the only type the worker sends even after it has gone stale, so a
            // stop always reaches the camera.
            PTZCommandDescription cmd = CreatePTZCommand(
                 string.Format("action=Stop&channel={0}&user={1}&pwd={2}",
                     device.conString.channel,
                     device.conString.login,
                     device.conString.password),
                 PTZCommandType.StopMoveCommand);
            lock (ptzCommands)
            {
                ptzCommands.Enqueue(cmd);
            }
            sendCommandSemaphore.Release();
            // Clears the stored raw speeds, so TiltSpeed and PanSpeed read 0 until SetSpeed is
            // called again.
            panSpeed = tiltSpeed = 0;
            return HHERR_CODE.HHERR_NONE;
        }

        public HHERR_CODE ZoomPlus()
        {
            PTZCommandDescription cmd = CreatePTZCommand(
                 string.Format("action=ZoomAdd&channel={0}&user={1}&pwd={2}",
                     device.conString.channel,
                     device.conString.login,
                     device.conString.password),
                 PTZCommandType.ZoomFocusCommand);
            lock (ptzCommands)
            {
                ptzCommands.Enqueue(cmd);
            }
            sendCommandSemaphore.Release();
            return HHERR_CODE.HHERR_NONE;
        }

        public HHERR_CODE ZoomMinus()
        {
            PTZCommandDescription cmd = CreatePTZCommand(
                 string.Format("action=ZoomSub&channel={0}&user={1}&pwd={2}",
                     device.conString.channel,
                     device.conString.login,
                     device.conString.password),
                 PTZCommandType.ZoomFocusCommand);
            lock (ptzCommands)
            {
                ptzCommands.Enqueue(cmd);
            }
            sendCommandSemaphore.Release();
            return HHERR_CODE.HHERR_NONE;
        }

        public HHERR_CODE IrisPlus()
        {
            return HHERR_CODE.HHERR_NONE;
        }

        public HHERR_CODE IrisMinus()
        {
            return HHERR_CODE.HHERR_NONE;
        }

        public HHERR_CODE FocusPlus()
        {
            PTZCommandDescription cmd = CreatePTZCommand(
                 string.Format("action=FocusAdd&channel={0}&user={1}&pwd={2}",
                     device.conString.channel,
                     device.conString.login,
                     device.conString.password),
                 PTZCommandType.ZoomFocusCommand);
            lock (ptzCommands)
            {
                ptzCommands.Enqueue(cmd);
            }
            sendCommandSemaphore.Release();
            return HHERR_CODE.HHERR_NONE;
        }

        public HHERR_CODE FocusMinus()
        {
            PTZCommandDescription cmd = CreatePTZCommand(
                 string.Format("action=FocusSub&channel={0}&user={1}&pwd={2}",
                     device.conString.channel,
                     device.conString.login,
                     device.conString.password),
                 PTZCommandType.ZoomFocusCommand);
            lock (ptzCommands)
            {
                ptzCommands.Enqueue(cmd);
            }
            sendCommandSemaphore.Release();
            return HHERR_CODE.HHERR_NONE;
        }

        /// <summary>
        /// Zoom and focus also end through the shared Stop, which also zeroes the stored pan and
        /// tilt speeds.
        /// </summary>
        public HHERR_CODE StopZoomPlus()
        {
            return Stop();
        }

        public HHERR_CODE StopZoomMinus()
        {
            return Stop();
        }

        public HHERR_CODE StopIrisPlus()
        {
            return HHERR_CODE.HHERR_NONE;
        }

        public HHERR_CODE StopIrisMinus()
        {
            return HHERR_CODE.HHERR_NONE;
        }

        public HHERR_CODE StopFocusPlus()
        {
            return Stop();
        }

        public HHERR_CODE StopFocusMinus()
        {
            return Stop();
        }

        public HHERR_CODE AutoFocus()
        {
            return HHERR_CODE.HHERR_NONE;
        }

        public HHERR_CODE FixedPreset(int id)
        {
            // Argument {3} is used twice, so id 5 produces Title=preset5&PresetNum=5; the request
            // goes to domecontrol_cgi synchronously rather than through the queue.
            return ExecutePresetRequery(device.conString, string.Format("action=PresetSet&user={0}&pwd={1}&channel={2}&Title=preset{3}&PresetNum={3}", device.conString.login, device.conString.password, device.conString.channel, id));
        }

        public HHERR_CODE RemovePreset(int id)
        {
            return ExecutePresetRequery(device.conString, string.Format("action=PresetClear&user={0}&pwd={1}&channel={2}&Title=preset{3}&PresetNum={3}", device.conString.login, device.conString.password, device.conString.channel, id));
        }

        public HHERR_CODE GoToPreset(int id)
        {
            // Blocks the caller until the camera replies or the request fails.
            HHERR_CODE res = ExecutePresetRequery(device.conString, string.Format("action=PresetCall&user={0}&pwd={1}&channel={2}&Title=preset{3}&PresetNum={3}", device.conString.login, device.conString.password, device.conString.channel, id));

            // Handlers are notified only when the request returned without an exception, and they
            // run on the caller's thread.
            if (res == HHERR_CODE.HHERR_NONE)
            {
                if (goPresetDelegate != null)
                {
                    goPresetDelegate.Invoke(this, id);
                }
            }
            return res;
        }

        #region Свойства PTZ

        public HHERR_CODE BrushOn()
        {
            PTZCommandDescription cmd = CreatePTZCommand(
                 string.Format("action=BrushOn&channel={0}&user={1}&pwd={2}",
                     device.conString.channel,
                     device.conString.login,
                     device.conString.password),
                 PTZCommandType.BrushCommand);
            lock (ptzCommands)
            {
                ptzCommands.Enqueue(cmd);
            }
            sendCommandSemaphore.Release();
            return HHERR_CODE.HHERR_NONE;
        }

        public HHERR_CODE BrushOff()
        {
            PTZCommandDescription cmd = CreatePTZCommand(
                 string.Format("action=BrushOff&channel={0}&user={1}&pwd={2}",
                     device.conString.channel,
                     device.conString.login,
                     device.conString.password),
                 PTZCommandType.BrushCommand);
            lock (ptzCommands)
            {
                ptzCommands.Enqueue(cmd);
            }
            sendCommandSemaphore.Release();
            return HHERR_CODE.HHERR_NONE;
        }

        public HHERR_CODE LampOn()
        {
            PTZCommandDescription cmd = CreatePTZCommand(
                 string.Format("action=LampOn&channel={0}&user={1}&pwd={2}",
                     device.conString.channel,
                     device.conString.login,
                     device.conString.password),
                 PTZCommandType.LampCommand);
            lock (ptzCommands)
            {
                ptzCommands.Enqueue(cmd);
            }
            sendCommandSemaphore.Release();
            return HHERR_CODE.HHERR_NONE;
        }

        public HHERR_CODE LampOff()
        {
            PTZCommandDescription cmd = CreatePTZCommand(
                 string.Format("action=LampOff&channel={0}&user={1}&pwd={2}",
                     device.conString.channel,
                     device.conString.login,
                     device.conString.password),
                 PTZCommandType.LampCommand);
            lock (ptzCommands)
            {
                ptzCommands.Enqueue(cmd);
            }
            sendCommandSemaphore.Release();
            return HHERR_CODE.HHERR_NONE;
        }

        /// <summary>
        /// Takes percentages, stores them as raw units through the private setters, and sends the
        /// raw values straight away with a synchronous request.
        /// </summary>
        public HHERR_CODE SetSpeed(int tiltSpeed, int panSpeed)
        {
            HHERR_CODE _result = HHERR_CODE.HHERR_NONE;
            try
            {
                // The fields are updated before the request, so they keep the new values even if
                // the request then fails and the method returns HHERR_NORESPONSE.
                TiltSpeed = tiltSpeed;
                PanSpeed = panSpeed;
                // For example, SetSpeed(100, 50) gives tiltSpeed 64 and panSpeed 32, so the query
                // carries HSpeed=32&VSpeed=64.
                HttpWebRequest request = Peldatro.WebSourceView.HttpSource.GetWebRequest(
                    "http://" + device.conString.ip + (device.conString.port > 0 ? ":" + device.conString.port.ToString() : "")
                    + string.Format("/cgi-bin/ptzsetting_cgi?action=set&user={0}&pwd={1}&HSpeed={2}&VSpeed={3}&channel={4}",
                                    device.conString.login,
                                    device.conString.password,
                                    this.panSpeed,
                                    this.tiltSpeed,
                                    device.conString.channel),
                                    device.conString, true, true);
                // The body is read to the end and discarded; a response of any content counts as
                // success.
                using (StreamReader sr = new StreamReader(request.GetResponse().GetResponseStream()))
                {
                    sr.ReadToEnd();
                }
            }
            catch (Exception)
            {
                // Any failure (connection, HTTP error status, reading) is reported as no response,
                // never rethrown.
                _result = HHERR_CODE.HHERR_NORESPONSE;
            }
            return _result;
        }

        #endregion

        #endregion

        #region Обработка очереди PTZ-команд

        /// <summary>
        /// The null check makes a second call a no-op; IsBackground lets the process exit while the
        /// thread waits on the semaphore.
        /// </summary>
        private void CreatePTZExecuteCommandThread()
        {
            if (ptzCommandThread == null)
            {
                ptzCommandThread = new Thread(ExecutePTZCommand);
                ptzCommandThread.IsBackground = true;
                ptzCommandThread.Start();
            }
        }

        /// <summary>
        /// Worker loop: wait for a command, keep at least MinCommandTime between sends, drop stale
        /// non-stop commands, then send. It never returns on its own.
        /// </summary>
        private void ExecutePTZCommand()
        {
            DateTime lastExecuteTime = DateTime.MinValue;

            //Цикл пока поток не принудительно прерван, принудительное прерывание происходит в методе Dispose, вызываемом при отпускании ссылки на источник (PTZ)
            while (true)
            {
                // Blocks until some Release has signalled a queued command; every successful wait
                // matches exactly one item in the queue.
                sendCommandSemaphore.WaitOne();

                PTZCommandDescription ptzCommand = null;
                lock (ptzCommands)
                {
                    ptzCommand = ptzCommands.Dequeue();
                }

                //По идее запрос PTZ-команды не должен вернуть null, однако на случай ошибки- лучше проверить
                if (ptzCommand != null)
                {
                    //Ограничение интенсивности команд: выдерживается минимальный интервал между командами
                    ushort execute_delay_time = MinCommandTime;
                    // On the first pass lastExecuteTime is DateTime.MinValue, so the interval is
                    // huge and nothing waits.
                    TimeSpan execute_delay_interval = DateTime.Now - lastExecuteTime;
                    if (execute_delay_interval.TotalMilliseconds < execute_delay_time)
                    {
                        // Sleeps only for the remainder: with MinCommandTime 100 and the last send
                        // 40 ms ago, it sleeps 60 ms.
                        Thread.Sleep((int)(execute_delay_time - execute_delay_interval.TotalMilliseconds));
                    }

                    //Пропуск устаревших команд, кроме команд остановки
                    if ((DateTime.Now - ptzCommand.CommandTime).TotalMilliseconds > commandTimeLife * 1000)
                    {
                        // With commandTimeLife 3, a move queued 3.5 s ago is dropped here while a
                        // Stop of the same age is still sent; a dropped command does not update
                        // lastExecuteTime, so the next one is not delayed for it.
                        if (ptzCommand.Type != PTZCommandType.StopMoveCommand)
                        {
                            continue;
                        }
                    }

                    // Uses the connection string captured in the command; the returned status is
                    // ignored, so a failed send is not retried.
                    ExecutePtzRequery(ptzCommand.Device.conString, ptzCommand.Command);

                    // Taken after the send finishes, so the minimum gap is measured from the end
                    // of one request to the start of the next.
                    lastExecuteTime = DateTime.Now;
                }
            }
        }

        private PTZCommandDescription CreatePTZCommand(string commandStr, PTZCommandType type)
        {
            // Stamps the creation time that the worker's age check compares against.
            return new PTZCommandDescription() { Type = type, CommandTime = DateTime.Now, Command = commandStr, Device = device };
        }

        private HHERR_CODE ExecutePtzRequery(ConString connectionString, string requestText)
        {
            HHERR_CODE _result = HHERR_CODE.HHERR_NONE;
            try
            {
                // Sent to ptz_cgi over a raw socket; the port is added only when it is positive,
                // otherwise the URL has none.
                Peldatro.WebSourceView.HttpSource.SendRequestOverSocket("http://" + connectionString.ip + (connectionString.port > 0 ? ":" + connectionString.port.ToString() : "")
                    + "/cgi-bin/ptz_cgi?" + requestText, connectionString, false);
            }
            catch (Exception)
            {
                _result = HHERR_CODE.HHERR_NORESPONSE;
            }
            return _result;
        }

        /// <summary>
        /// Synchronous request to domecontrol_cgi; only an exception marks failure, and the
        /// response body is never read.
        /// </summary>
        private HHERR_CODE ExecutePresetRequery(ConString connectionString, string requestText)
        {
            HttpWebRequest request = null;

            HHERR_CODE _result = HHERR_CODE.HHERR_NONE;
            try
            {
                request = Peldatro.WebSourceView.HttpSource.GetWebRequest(
                    "http://" + connectionString.ip + (connectionString.port > 0 ? ":" + connectionString.port.ToString() : "")
                    + "/cgi-bin/domecontrol_cgi?" + requestText, connectionString, true, true);
                // Any exception, including an HTTP error status, turns into HHERR_NORESPONSE
                // below, except a thread abort, which leaves the result at HHERR_NONE.
                request.GetResponse();
            }
            catch (ThreadAbortException) { }
            catch (Exception)
            {
                _result = HHERR_CODE.HHERR_NORESPONSE;
            }
            finally
            {
                // Runs on success and on failure, so the request created above is always aborted
                // once the call is over.
                if (request != null)
                {
                    request.Abort();
                }
            }

            return _result;
        }

        #endregion

        Thread ptzCommandThread;

        #region IDisposable Members

        /// <summary>
        /// Aborts the command thread, so commands still in the queue are never sent; a second call
        /// finds the field null and does nothing.
        /// </summary>
        public void Dispose()
        {
            if (ptzCommandThread != null)
            {
                ptzCommandThread.Abort();
                ptzCommandThread = null;
            }
        }

        #endregion
    }

    /// <summary>
    /// One queued command: query text, creation time, type used for the staleness rule, and the
    /// camera whose connection string is used to send it.
    /// </summary>
    class PTZCommandDescription
    {
        string command = "";
        DateTime commandTime;
        PTZCommandType type = PTZCommandType.None;
        IAMCamera device;

        public string Command { get { return command; } set { command = value; } }
        public DateTime CommandTime { get { return commandTime; } set { commandTime = value; } }
        public PTZCommandType Type { get { return type; } set { type = value; } }
        public IAMCamera Device { get { return device; } set { device = value; } }
    }
}
