using System;
using System.ComponentModel;
using System.Threading;
using log4net;
using VideoSource;

namespace Peldatro.MotionDetection
{
    /// <summary>
    /// message is the alarm data the listener read (an ALARM_STATUS_OUTPUT, AlarmStatusOutput or
    /// MotionDetectorPacket, as the listener gives).
    /// </summary>
    public delegate void AlarmEventHandler(object sender, object message);

    /// <summary>
    /// Raised before a listener stops; setting e.Cancel keeps it running (a listener shared by
    /// several users stops with the last one).
    /// </summary>
    public delegate void CausedCommandHandler(object sender, CommandStatus status, CancelEventArgs e);

    public enum CommandStatus
    {
        Stopped
    }

    public interface IAlarmListener
    {
        void Start();
        void Stop();
    }

    /// <summary>
    /// Base of the camera alarm listeners: WorkerThread runs on its own thread from Start until
    /// Stop and reads the camera's alarm channel while isRunning holds.
    /// </summary>
    public abstract class AlarmListener : IAlarmListener, IDisposable
    {
        private static readonly ILog log = LogManager.GetLogger(typeof(AlarmListener));

        /// <summary>
        /// The same error is published once in this time.
        /// </summary>
        private static readonly TimeSpan repeatedExceptionInterval = TimeSpan.FromMinutes(1);

        protected ConString conString;
        protected IRequestTimeout requestTimeout;
        protected volatile bool isRunning;

        private Thread workerThread;
        private string lastPublishedError;
        private DateTime lastPublishedTime = DateTime.MinValue;

        public event CausedCommandHandler CausedCommand;

        protected AlarmListener(ConString conString)
            : this(conString, NetworkTimeoutAggregator.Default)
        {
        }

        protected AlarmListener(ConString conString, IRequestTimeout requestTimeout)
        {
            this.conString = conString;
            this.requestTimeout = requestTimeout;
        }

        protected abstract void WorkerThread();

        public virtual void Start()
        {
            if (isRunning)
                return;

            isRunning = true;
            workerThread = new Thread(WorkerThread);
            workerThread.IsBackground = true;
            workerThread.Name = GetType().Name + " " + conString.ip;
            workerThread.Start();
        }

        public virtual void Stop()
        {
            if (IsCancelled(CommandStatus.Stopped))
                return;

            isRunning = false;
            var thread = workerThread;
            workerThread = null;
            if (thread != null && thread != Thread.CurrentThread && !thread.Join(5000))
            {
                thread.Abort();
            }
        }

        public virtual void Dispose()
        {
            Stop();
        }

        private bool IsCancelled(CommandStatus status)
        {
            var handler = CausedCommand;
            if (handler == null)
                return false;

            var args = new CancelEventArgs();
            handler(this, status, args);
            return args.Cancel;
        }

        /// <summary>
        /// False for an error equal to the last published one within a minute, so a camera
        /// that stays unreachable does not flood the log.
        /// </summary>
        protected bool IsAllowedToPublishException(Exception e)
        {
            string error = e.GetType().FullName + e.Message;
            DateTime now = DateTime.Now;
            if (error == lastPublishedError && now - lastPublishedTime < repeatedExceptionInterval)
                return false;

            lastPublishedError = error;
            lastPublishedTime = now;
            return true;
        }

        /// <summary>
        /// level 0 is debug, 1 information, 2 warning, higher error.
        /// </summary>
        protected void PublishLogFormat(int level, string format, params object[] args)
        {
            string message = conString.ip + ": " + string.Format(format, args);
            switch (level)
            {
                case 0: log.Debug(message); break;
                case 1: log.Info(message); break;
                case 2: log.Warn(message); break;
                default: log.Error(message); break;
            }
        }
    }

    /// <summary>
    /// Alarm state change read from a camera's alarm channel: 1 alarm on, 2 alarm off, 0 no
    /// change, for the detector or input DetectorId.
    /// </summary>
    [Serializable]
    public class AlarmStatusOutput
    {
        public int StatusMotionAlarm { get; set; }
        public int StatusSensorAlarm { get; set; }
        public int DetectorId { get; set; }
    }
}
