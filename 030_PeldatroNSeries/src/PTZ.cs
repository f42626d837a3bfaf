/*
 * Drives camera pan, tilt, zoom, iris and focus over HTTP through a producer/consumer queue.
 * Public move, stop, zoom, iris and focus calls only build a timestamped command, enqueue it under
 * a lock on the queue and release the semaphore once, returning no-error at once. A single
 * background thread, started by the constructor, waits on the semaphore, paces sends at least 250
 * ms apart, drops commands older than three seconds unless they are stops, and sends each one as a
 * GET to the ptzset CGI. Preset calls skip the queue and run synchronously on the caller's thread.
 * Dispose aborts the worker.
 */
using System;
using System.Collections.Generic;
using System.Threading;
using VideoSource;
using System.Net;
using Peldatro.WebSourceView;
using Peldatro.Camera;

namespace Peldatro.NSeries
{
    public class PTZ : IAMPTZ, IDisposable
    {
        /// <summary>
        /// Preset ids become names by appending the number, so id 4 is sent as "Preset_4".
        /// </summary>
        private const string presetNamePrefix = "Preset_";
        /// <summary>
        /// Cached speeds come from the camera response at construction and stay 0 when a key is
        /// missing. Pan and tilt speeds are also updated by the move methods.
        /// </summary>
        private int panSpeed;
        private int tiltSpeed;
        private int zoomSpeed;
        private int focusesSpeed;
        private int irisSpeed;
        private int autoPanSpeed;
        /// <summary>
        /// Shared between caller threads and the worker. Every access is wrapped in
        /// lock(ptzCommands), and each Enqueue is followed by one semaphore Release.
        /// </summary>
        private Queue<PTZCommandDescription> ptzCommands = new Queue<PTZCommandDescription>();
        private readonly IAMCamera device;
        /// <summary>
        /// Starts at 0 and allows at most 5000, so its count tracks the number of queued commands.
        /// Release beyond the maximum throws SemaphoreFullException on the calling thread.
        /// </summary>
        private Semaphore sendCommandSemaphore = new Semaphore(0, 5000);
        private Thread ptzCommandThread;

        /// <summary>
        /// Seconds. When the worker reaches a command created more than 3 s earlier, it skips it
        /// unless it is a StopMoveCommand.
        /// </summary>
        private int commandTimeLife = 3;

        /// <summary>
        /// Reads each speed only if its key is present. A value that Convert.ToInt32 cannot convert
        /// throws out of the constructor before the worker thread is created.
        /// </summary>
        public PTZ(IAMCamera device, CameraResponse ptzParams)
        {
            this.device = device;

            if (ptzParams.BodyLines.ContainsKey("root.ptz.speed.panspeed"))
            {
                panSpeed = Convert.ToInt32(ptzParams.BodyLines["root.ptz.speed.panspeed"]);
            }
            if (ptzParams.BodyLines.ContainsKey("root.ptz.speed.tiltspeed"))
            {
                tiltSpeed = Convert.ToInt32(ptzParams.BodyLines["root.ptz.speed.tiltspeed"]);
            }
            if (ptzParams.BodyLines.ContainsKey("root.ptz.speed.zoomspeed"))
            {
                zoomSpeed = Convert.ToInt32(ptzParams.BodyLines["root.ptz.speed.zoomspeed"]);
            }
            if (ptzParams.BodyLines.ContainsKey("root.ptz.speed.focusesspeed"))
            {
                focusesSpeed = Convert.ToInt32(ptzParams.BodyLines["root.ptz.speed.focusesspeed"]);
            }
            if (ptzParams.BodyLines.ContainsKey("root.ptz.speed.irisspeed"))
            {
                irisSpeed = Convert.ToInt32(ptzParams.BodyLines["root.ptz.speed.irisspeed"]);
            }
            if (ptzParams.BodyLines.ContainsKey("root.ptz.speed.autopanspeed"))
            {
                autoPanSpeed = Convert.ToInt32(ptzParams.BodyLines["root.ptz.speed.autopanspeed"]);
            }

            // Started last, after the speeds are set, so the worker only ever sees a fully
            // initialised object.
            CreatePTZExecuteCommandThread();
        }

        /// <summary>
        /// If the speed differs from the cached tilt speed, a speed change is enqueued before the
        /// move, and FIFO order sends it first. For example, with tiltSpeed 3, Up(5) queues
        /// "tiltSpeed=5" then "move=up&amp;move=repeat"; a second Up(5) queues only the move. The
        /// cache changes at enqueue time, not when the camera accepts it.
        /// </summary>
        public HHERR_CODE Up(int speed)
        {
            HHERR_CODE code = HHERR_CODE.HHERR_NOERROR;

            if (speed != tiltSpeed)
            {
                tiltSpeed = speed;
                PTZCommandDescription commandDescription = CreatePTZCommand("tiltSpeed=" + tiltSpeed, PTZCommandType.SpeedChangeCommand);

                lock (ptzCommands)
                {
                    ptzCommands.Enqueue(commandDescription);
                }
                sendCommandSemaphore.Release();
            }

            PTZCommandDescription command = CreatePTZCommand("move=up&move=repeat", PTZCommandType.StartMoveCommand);

            lock (ptzCommands)
            {
                ptzCommands.Enqueue(command);
            }
            sendCommandSemaphore.Release();

            return code;
        }

        /// <summary>
        /// Shares tiltSpeed with Up, so switching between Up and Down at the same speed sends no
        /// extra speed command.
        /// </summary>
        public HHERR_CODE Down(int speed)
        {
            HHERR_CODE code = HHERR_CODE.HHERR_NOERROR;

            if (speed != tiltSpeed)
            {
                tiltSpeed = speed;
                PTZCommandDescription commandDescription = CreatePTZCommand("tiltSpeed=" + tiltSpeed, PTZCommandType.SpeedChangeCommand);

                lock (ptzCommands)
                {
                    ptzCommands.Enqueue(commandDescription);
                }
                sendCommandSemaphore.Release();
            }

            PTZCommandDescription command = CreatePTZCommand("move=down&move=repeat", PTZCommandType.StartMoveCommand);

            lock (ptzCommands)
            {
                ptzCommands.Enqueue(command);
            }
            sendCommandSemaphore.Release();

            return code;
        }

        /// <summary>
        /// Uses panSpeed, shared with Right, in the same speed-then-move order as Up.
        /// </summary>
        public HHERR_CODE Left(int speed)
        {
            HHERR_CODE code = HHERR_CODE.HHERR_NOERROR;

            if (speed != panSpeed)
            {
                panSpeed = speed;
                PTZCommandDescription commandDescription = CreatePTZCommand("panSpeed=" + panSpeed, PTZCommandType.SpeedChangeCommand);

                lock (ptzCommands)
                {
                    ptzCommands.Enqueue(commandDescription);
                }
                sendCommandSemaphore.Release();
            }

            PTZCommandDescription command = CreatePTZCommand("move=left&move=repeat", PTZCommandType.StartMoveCommand);

            lock (ptzCommands)
            {
                ptzCommands.Enqueue(command);
            }
            sendCommandSemaphore.Release();

            return code;
        }

        public HHERR_CODE Right(int speed)
        {
            HHERR_CODE code = HHERR_CODE.HHERR_NOERROR;

            if (speed != panSpeed)
            {
                panSpeed = speed;
                PTZCommandDescription commandDescription = CreatePTZCommand("panSpeed=" + panSpeed, PTZCommandType.SpeedChangeCommand);

                lock (ptzCommands)
                {
                    ptzCommands.Enqueue(commandDescription);
                }
                sendCommandSemaphore.Release();
            }

            PTZCommandDescription command = CreatePTZCommand("move=right&move=repeat", PTZCommandType.StartMoveCommand);

            lock (ptzCommands)
            {
                ptzCommands.Enqueue(command);
            }
            sendCommandSemaphore.Release();

            return code;
        }

        /// <summary>
        /// Every stop variant enqueues the same "move=stop". Its StopMoveCommand type exempts it
        /// from the three-second expiry, so a stop is sent even after a long backlog.
        /// </summary>
        public HHERR_CODE StopUp()
        {
            PTZCommandDescription command = CreatePTZCommand("move=stop", PTZCommandType.StopMoveCommand);

            lock (ptzCommands)
            {
                ptzCommands.Enqueue(command);
            }
            sendCommandSemaphore.Release();

            return HHERR_CODE.HHERR_NOERROR;
        }

        public HHERR_CODE StopDown()
        {
            PTZCommandDescription command = CreatePTZCommand("move=stop", PTZCommandType.StopMoveCommand);

            lock (ptzCommands)
            {
                ptzCommands.Enqueue(command);
            }
            sendCommandSemaphore.Release();

            return HHERR_CODE.HHERR_NOERROR;
        }

        public HHERR_CODE StopLeft()
        {
            PTZCommandDescription command = CreatePTZCommand("move=stop", PTZCommandType.StopMoveCommand);

            lock (ptzCommands)
            {
                ptzCommands.Enqueue(command);
            }
            sendCommandSemaphore.Release();

            return HHERR_CODE.HHERR_NOERROR;
        }

        public HHERR_CODE StopRight()
        {
            PTZCommandDescription command = CreatePTZCommand("move=stop", PTZCommandType.StopMoveCommand);

            lock (ptzCommands)
            {
                ptzCommands.Enqueue(command);
            }
            sendCommandSemaphore.Release();

            return HHERR_CODE.HHERR_NOERROR;
        }

        /// <summary>
        /// Same command as the direction-specific stops: it halts whatever movement is active.
        /// </summary>
        public HHERR_CODE Stop()
        {
            PTZCommandDescription command = CreatePTZCommand("move=stop", PTZCommandType.StopMoveCommand);

            lock (ptzCommands)
            {
                ptzCommands.Enqueue(command);
            }
            sendCommandSemaphore.Release();

            return HHERR_CODE.HHERR_NOERROR;
        }

        /// <summary>
        /// Synchronous: sends to the ptzconfig CGI on the caller's thread and returns its result,
        /// so it is not ordered with commands still waiting in the queue.
        /// </summary>
        public HHERR_CODE FixedPreset(int id)
        {
            return ExecutePresetRequery(device.conString, "setserverpresetname=" + presetNamePrefix + id);
        }

        public HHERR_CODE RemovePreset(int id)
        {
            return ExecutePresetRequery(device.conString, "removeserverpresetname=" + presetNamePrefix + id);
        }

        /// <summary>
        /// Uses the ptzset endpoint like queued moves but runs immediately, so it can reach the
        /// camera ahead of moves still queued.
        /// </summary>
        public HHERR_CODE GoToPreset(int id)
        {
            return ExecutePtzRequery(device.conString, "gotoserverpresetname=" + presetNamePrefix + id);
        }

        /// <summary>
        /// Queued as ZoomFocusCommand, so it is dropped if it waits more than three seconds. The
        /// "1" and "0" values separate the plus and minus directions for zoom, iris and focus.
        /// </summary>
        public HHERR_CODE ZoomPlus()
        {
            PTZCommandDescription command = CreatePTZCommand("zoom=1", PTZCommandType.ZoomFocusCommand);

            lock (ptzCommands)
            {
                ptzCommands.Enqueue(command);
            }
            sendCommandSemaphore.Release();

            return HHERR_CODE.HHERR_NOERROR;
        }

        public HHERR_CODE ZoomMinus()
        {
            PTZCommandDescription command = CreatePTZCommand("zoom=0", PTZCommandType.ZoomFocusCommand);

            lock (ptzCommands)
            {
                ptzCommands.Enqueue(command);
            }
            sendCommandSemaphore.Release();

            return HHERR_CODE.HHERR_NOERROR;
        }

        public HHERR_CODE IrisPlus()
        {
            PTZCommandDescription command = CreatePTZCommand("iris=1", PTZCommandType.ZoomFocusCommand);

            lock (ptzCommands)
            {
                ptzCommands.Enqueue(command);
            }
            sendCommandSemaphore.Release();

            return HHERR_CODE.HHERR_NOERROR;
        }

        public HHERR_CODE IrisMinus()
        {
            PTZCommandDescription command = CreatePTZCommand("iris=0", PTZCommandType.ZoomFocusCommand);

            lock (ptzCommands)
            {
                ptzCommands.Enqueue(command);
            }
            sendCommandSemaphore.Release();

            return HHERR_CODE.HHERR_NOERROR;
        }

        public HHERR_CODE FocusPlus()
        {
            PTZCommandDescription command = CreatePTZCommand("focus=1", PTZCommandType.ZoomFocusCommand);

            lock (ptzCommands)
            {
                ptzCommands.Enqueue(command);
            }
            sendCommandSemaphore.Release();

            return HHERR_CODE.HHERR_NOERROR;
        }

        public HHERR_CODE FocusMinus()
        {
            PTZCommandDescription command = CreatePTZCommand("focus=0", PTZCommandType.ZoomFocusCommand);

            lock (ptzCommands)
            {
                ptzCommands.Enqueue(command);
            }
            sendCommandSemaphore.Release();

            return HHERR_CODE.HHERR_NOERROR;
        }

        /// <summary>
        /// The zoom, iris and focus stop calls and AutoFocus send nothing and just report no-error.
        /// </summary>
        public HHERR_CODE StopZoomPlus()
        {
            return HHERR_CODE.HHERR_NOERROR;
        }

        public HHERR_CODE StopZoomMinus()
        {
            return HHERR_CODE.HHERR_NOERROR;
        }

        public HHERR_CODE StopIrisPlus()
        {
            return HHERR_CODE.HHERR_NOERROR;
        }

        public HHERR_CODE StopIrisMinus()
        {
            return HHERR_CODE.HHERR_NOERROR;
        }

        public HHERR_CODE StopFocusPlus()
        {
            return HHERR_CODE.HHERR_NOERROR;
        }

        public HHERR_CODE StopFocusMinus()
        {
            return HHERR_CODE.HHERR_NOERROR;
        }

        public HHERR_CODE AutoFocus()
        {
            return HHERR_CODE.HHERR_NOERROR;
        }

        /// <summary>
        /// The null check keeps a single worker. Marking it as a background thread lets the process
        /// exit without waiting for it.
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
        /// Worker loop. executingTime starts at DateTime.MinValue, so the first command is not
        /// delayed. A skipped stale command does not update executingTime, so it does not hold back
        /// the next one. Send results are discarded because callers already received no-error.
        /// </summary>
        private void ExecutePTZCommand()
        {
            int executingInterval = 250;
            DateTime executingTime = DateTime.MinValue;
            PTZCommandDescription commandDes = null; ;

            while (true)
            {
                // Blocks until a Release. Because each Release follows one Enqueue, the queue
                // holds an item here and Dequeue does not hit an empty queue.
                sendCommandSemaphore.WaitOne();
                lock (ptzCommands)
                {
                    commandDes = ptzCommands.Dequeue();
                }

                if (commandDes != null)
                {
                    // Pacing example: if the last send was 100 ms ago, the worker sleeps 250 - 100
                    // = 150 ms before continuing.
                    if ((DateTime.Now - executingTime).TotalMilliseconds < executingInterval)
                    {
                        Thread.Sleep((int)(executingInterval - (DateTime.Now - executingTime).TotalMilliseconds));
                    }


                    // The age check comes after the pacing sleep, so the sleep time counts toward
                    // the command's age. A move created 3.2 s ago is skipped, while a stop of the
                    // same age is still sent.
                    if ((DateTime.Now - commandDes.CommandTime).TotalMilliseconds > commandTimeLife * 1000)
                    {
                        if (commandDes.Type != PTZCommandType.StopMoveCommand)
                        {
                            continue;
                        }
                    }

                    // Uses the camera captured in the command when it was created, which is always
                    // this object's device.
                    ExecutePtzRequery(commandDes.Camera.conString, commandDes.Command);
                    executingTime = DateTime.Now;
                }
            }
        }

        /// <summary>
        /// Stamps the creation time that the worker compares against commandTimeLife.
        /// </summary>
        private PTZCommandDescription CreatePTZCommand(string commandStr, PTZCommandType type)
        {
            PTZCommandDescription commandDescription = new PTZCommandDescription();
            commandDescription.Type = type;
            commandDescription.CommandTime = DateTime.Now;
            commandDescription.Command = commandStr;
            commandDescription.Camera = device;
            return commandDescription;
        }

        #region IAMPTZ Members


        public HHERR_CODE BrushOn()
        {
            throw new Exception("The method or operation is not implemented.");
        }

        public HHERR_CODE BrushOff()
        {
            throw new Exception("The method or operation is not implemented.");
        }

        public HHERR_CODE LampOn()
        {
            throw new Exception("The method or operation is not implemented.");
        }

        public HHERR_CODE LampOff()
        {
            throw new Exception("The method or operation is not implemented.");
        }

        #endregion

        private HHERR_CODE ExecutePtzRequery(ConString connectionString, string requestText)
        {
            HttpWebRequest request = null;
            HHERR_CODE answerCode = HHERR_CODE.HHERR_NOERROR; ;
            try
            {
                string queryString = "http://" + connectionString.Host + @"/cgi-bin/operator/ptzset?" + requestText;

                request = HttpSource.GetWebRequest(queryString, connectionString, true, true);

                request.GetResponse();
            }
            catch (ThreadAbortException)
            {

            }
            catch (Exception)
            {
                answerCode = HHERR_CODE.HHERR_NETWORK_EXCEPTION;
            }
            finally
            {
                if (request != null)
                {
                    request.Abort();
                }
            }

            return answerCode;
        }

        /// <summary>
        /// Same flow and error mapping as ExecutePtzRequery, but it targets the ptzconfig CGI used
        /// for storing and removing presets.
        /// </summary>
        private HHERR_CODE ExecutePresetRequery(ConString connectionString, string requestText)
        {
            HttpWebRequest request = null;
            HHERR_CODE answerCode = HHERR_CODE.HHERR_NOERROR; ;
            try
            {
                string queryString = "http://" + connectionString.Host + @"/cgi-bin/operator/ptzconfig?" + requestText;

                request = HttpSource.GetWebRequest(queryString, connectionString, true, true);

                request.GetResponse();
            }
            catch (ThreadAbortException)
            {

            }
            catch (Exception)
            {
                answerCode = HHERR_CODE.HHERR_NETWORK_EXCEPTION;
            }
            finally
            {
                if (request != null)
                {
                    request.Abort();
                }
            }

            return answerCode;
        }


        #region IDisposable Members

        /// <summary>
        /// Aborts the worker and clears the reference, so a second call does nothing. Commands
        /// still queued are never sent.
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
    /// One queued request: the query text, its creation time, its type and the camera it targets.
    /// If CommandTime is never set it stays DateTime.MinValue, and the worker would treat a
    /// non-stop command as expired.
    /// </summary>
    class PTZCommandDescription
    {
        private string command = "";
        private DateTime commandTime;
        private PTZCommandType type = PTZCommandType.None;
        private IAMCamera camera;
        public string Command
        {
            get
            {
                return command;
            }
            set
            {
                command = value;
            }
        }
        public DateTime CommandTime
        {
            get
            {
                return commandTime;
            }
            set
            {
                commandTime = value;
            }
        }
        public PTZCommandType Type
        {
            get
            {
                return type;
            }
            set
            {
                type = value;
            }
        }

        public IAMCamera Camera
        {
            get
            {
                return camera;
            }
            set
            {
                camera = value;
            }
        }
    }
}
