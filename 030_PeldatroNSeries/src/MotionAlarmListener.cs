/*
 * Receives motion-detection values from a camera over a plain TCP connection and turns them into
 * alarm events. WorkerThread loops while isRunning holds, reads ASCII messages that end in a blank
 * line, splits each into per-group values and hands each value to DetectionLevelProcess. That
 * method compares the value with the matching entry in thresholds, a list built by
 * UpdateThresholds from the monitored areas, and fires MotionDetectionOn or MotionDetectionOff
 * when a group's raised state changes. thresholdsLocker guards thresholds and the config, and
 * every ended connection clears all raised states before the next connection is made.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Net;
using System.Net.Sockets;
using System.Text;
using log4net;
using Peldatro.Camera;
using VideoSource;
using Peldatro.MotionDetection;
using Peldatro.WebSourceView;
using Microsoft.ApplicationBlocks.ExceptionManagement;
using Peldatro.CameraStream;

namespace Peldatro.NSeries
{
    internal class MotionAlarmListener : AlarmListener
    {
        private static readonly ILog log = LogManager.GetLogger(typeof(MotionAlarmListener));

        protected ushort port;
        protected MotionDetectorConfig motionDetectorConfig;
        /// <summary>
        /// Holds one entry per monitored area, in the config's order, so a list index is the group
        /// index used by DetectionLevelProcess. UpdateThresholds replaces the whole list.
        /// </summary>
        protected List<ThresholdDefinition> thresholds;
        /// <summary>
        /// Guards thresholds and motionDetectorConfig. C# lock is re-entrant, so
        /// DetectionLevelProcess can call RaisedAtLeastOne while the worker thread already holds
        /// this lock.
        /// </summary>
        protected object thresholdsLocker = new object();
        /// <summary>
        /// Sequence number for MotionDetectorPacket. It advances only when MotionDetectorSignalGet
        /// has subscribers.
        /// </summary>
        protected long packetNumber;
        /// <summary>
        /// Together with lastExceptionTime, decides in WorkerThread whether a receive error is
        /// published again.
        /// </summary>
        protected Exception lastException;
        protected DateTime lastExceptionTime = DateTime.MinValue;
        /// <summary>
        /// True while at least one enabled group is raised. It is recomputed whenever a group
        /// drops.
        /// </summary>
        protected bool isDetectionRaised;

        /// <summary>
        /// Backing delegates for the custom events below. Code that raises them copies the delegate
        /// to a local first, so a concurrent removal cannot null it between the null check and the
        /// call.
        /// </summary>
        private AlarmEventHandler motionDetectionOn;
        private AlarmEventHandler motionDetectionOff;
        private AlarmEventHandler motionDetectorSignalGet;

        public event AlarmEventHandler MotionDetectionOn
        {
            [System.Runtime.CompilerServices.MethodImplAttribute(System.Runtime.CompilerServices.MethodImplOptions.Synchronized)]
            add
            {
                // Removing before adding keeps a handler from being subscribed twice, so repeated
                // adds still deliver each event to it once. Synchronized makes add and remove lock
                // the instance.
                this.motionDetectionOn -= value;
                this.motionDetectionOn += value;
                if (log.IsDebugEnabled)
                    PublishLogFormat(0, Messages.Log_SubscribeToEvent, "MotionDetectionOn", value.Method.Name);
            }
            [System.Runtime.CompilerServices.MethodImplAttribute(System.Runtime.CompilerServices.MethodImplOptions.Synchronized)]
            remove
            {
                this.motionDetectionOn -= value;
                if (log.IsDebugEnabled)
                    PublishLogFormat(0, Messages.Log_UnSubscribeToEvent, "MotionDetectionOn", value.Method.Name);
            }
        }

        public event AlarmEventHandler MotionDetectionOff
        {
            [System.Runtime.CompilerServices.MethodImplAttribute(System.Runtime.CompilerServices.MethodImplOptions.Synchronized)]
            add
            {
                // Uses the same remove-then-add guard against double subscription as
                // MotionDetectionOn.
                this.motionDetectionOff -= value;
                this.motionDetectionOff += value;
                if (log.IsDebugEnabled)
                    PublishLogFormat(0, Messages.Log_SubscribeToEvent, "MotionDetectionOff", value.Method.Name);
            }
            [System.Runtime.CompilerServices.MethodImplAttribute(System.Runtime.CompilerServices.MethodImplOptions.Synchronized)]
            remove
            {
                this.motionDetectionOff -= value;
                if (log.IsDebugEnabled)
                    PublishLogFormat(0, Messages.Log_UnSubscribeToEvent, "MotionDetectionOff", value.Method.Name);
            }
        }

        public event AlarmEventHandler MotionDetectorSignalGet
        {
            [System.Runtime.CompilerServices.MethodImplAttribute(System.Runtime.CompilerServices.MethodImplOptions.Synchronized)]
            add
            {
                this.motionDetectorSignalGet -= value;
                this.motionDetectorSignalGet += value;
                if (log.IsDebugEnabled)
                    PublishLogFormat(0, Messages.Log_SubscribeToEvent, "MotionDetectorSignalGet", value.Method.Name);
            }
            [System.Runtime.CompilerServices.MethodImplAttribute(System.Runtime.CompilerServices.MethodImplOptions.Synchronized)]
            remove
            {
                this.motionDetectorSignalGet -= value;
                if (log.IsDebugEnabled)
                    PublishLogFormat(0, Messages.Log_UnSubscribeToEvent, "MotionDetectorSignalGet", value.Method.Name);
            }
        }

        public virtual ushort Port => port;
        public bool IsDetectionRaised => isDetectionRaised;

        public MotionDetectorConfig MotionDetectorConfig
        {
            get
            {
                // Reads and writes take thresholdsLocker, so the worker thread sees a new config
                // and its rebuilt thresholds together.
                lock (thresholdsLocker)
                    return motionDetectorConfig;
            }
            set
            {
                lock (thresholdsLocker)
                {
                    if (value == null)
                        throw new ArgumentNullException("MotionDetectorConfig");

                    if (value.MonitoredAreas == null &&
                        value.MonitoredAreas.Count == 0)
                        throw new ArgumentNullException("MotionDetectorConfig.MonitoredAreas");

                    motionDetectorConfig = value;
                    // Rebuilding inside the lock means the worker never pairs the new config with
                    // the old list. Raised states held in the old list are discarded with it.
                    UpdateThresholds(motionDetectorConfig);
                }
            }
        }

        /// <summary>
        /// Builds a fresh list with one ThresholdDefinition per monitored area, disabled areas
        /// included, copying IsEnabled and a clone of the area. The setter calls it under
        /// thresholdsLocker, and the constructor calls it before returning.
        /// </summary>
        protected virtual void UpdateThresholds(MotionDetectorConfig value)
        {
            if (log.IsDebugEnabled)
                PublishLogFormat(0, Messages.Log_BeginMethod, "UpdateThresholds");

            // The info log counts only enabled areas, although every area gets an entry.
            if (log.IsInfoEnabled)
                PublishLogFormat(1, Messages.Log_TotalDetectionArea,
                    value.MonitoredAreas.Where(a => a.IsEnabled).Count());

            thresholds = new List<ThresholdDefinition>();
            foreach (MonitoredArea ma in value.MonitoredAreas)
            {
                thresholds.Add(new ThresholdDefinition
                    {
                        IsEnabled = ma.IsEnabled,
                        MonitoredArea = (MonitoredArea)ma.Clone()
                    });
            }

            if (log.IsDebugEnabled)
                PublishLogFormat(0, Messages.Log_EndMethod, "UpdateThresholds");
        }

        /// <summary>
        /// Scans under the lock for any entry that is both enabled and raised. It returns false
        /// when thresholds is null.
        /// </summary>
        private bool RaisedAtLeastOne()
        {
            if (thresholds != null)
                lock (thresholdsLocker)
                    foreach (ThresholdDefinition th in thresholds)
                        if (th.IsEnabled && th.IsRaised)
                            return true;
            return false;
        }

        /// <summary>
        /// Applies one detection value to one group, firing events only when the group's raised
        /// state flips. Example with threshold 50: the values 40, 51, 70, 50 give no event, On, no
        /// event, Off. Both callers shown hold thresholdsLocker while calling it.
        /// </summary>
        protected virtual void DetectionLevelProcess(int group, int detectValue, VideoSource.ALARM_STATUS_OUTPUT alarmStatus)
        {
            try
            {
                // Values for groups with no thresholds entry are ignored. For example, six values
                // against four monitored areas drop groups 4 and 5.
                if (group >= thresholds.Count)
                    return;

                AlarmEventHandler motionDetectorSignalGet = this.motionDetectorSignalGet;
                if (motionDetectorSignalGet != null)
                {
                    // Wraps before reaching long.MaxValue, so packet numbers run from 0 to
                    // long.MaxValue - 2 and the increment below cannot overflow.
                    if (packetNumber == long.MaxValue - 1)
                        packetNumber = 0L;
                    var packet = new MotionDetectorPacket(packetNumber, group, detectValue);
                    motionDetectorSignalGet(this, packet);
                    packetNumber++;
                }

                // A group disabled while raised is lowered here with an Off event, whatever its
                // value, and the enabled checks below skip it.
                if (!thresholds[group].IsEnabled && thresholds[group].IsRaised)
                {
                    thresholds[group].IsRaised = false;
                    this.isDetectionRaised = RaisedAtLeastOne();

                    AlarmEventHandler MotionDetectionOff = this.motionDetectionOff;
                    if (MotionDetectionOff != null)
                    {
                        // Off events carry statusMotionAlarm 2 and MotionAlarmRec {2}; On events
                        // further down carry 1.
                        alarmStatus.statusMotionAlarm = 2;
                        alarmStatus.MotionAlarmRec = new byte[] { 2 };

                        try
                        {
                            MotionDetectionOff(this, alarmStatus);
                        }
                        catch (System.Threading.ThreadAbortException)
                        {
                        }
                        catch (Exception ex)
                        {
                            // The raised state was changed before the handler ran, so it stays
                            // changed even if the handler throws. The wrapped exception goes to
                            // the outer catch, which publishes it, and the rest of this call is
                            // skipped.
                            throw new OffAlarmProcessingException(conString, ex);
                        }
                    }
                }

                if (thresholds[group].IsEnabled)
                {
                    // Only a value strictly greater than the threshold raises the group; an equal
                    // value counts as below. The !IsRaised test stops repeated On events while the
                    // value stays high.
                    if (detectValue > thresholds[group].MonitoredArea.Threshold && !thresholds[group].IsRaised)
                    {
                        thresholds[group].IsRaised = true;
                        this.isDetectionRaised = true;

                        AlarmEventHandler MotionDetectionOn = this.motionDetectionOn;
                        if (MotionDetectionOn != null)
                        {
                            alarmStatus.statusMotionAlarm = 1;
                            alarmStatus.MotionAlarmRec = new byte[] { 1 };

                            try
                            {
                                MotionDetectionOn(this, alarmStatus);
                            }
                            catch (System.Threading.ThreadAbortException)
                            {
                            }
                            catch (Exception ex)
                            {
                                throw new OnAlarmProcessingException(conString, ex);
                            }
                        }
                    }
                    // This runs after the rising check but cannot also fire in the same call,
                    // since a value cannot be both above and at-or-below the threshold.
                    if (detectValue <= thresholds[group].MonitoredArea.Threshold && thresholds[group].IsRaised)
                    {
                        thresholds[group].IsRaised = false;
                        this.isDetectionRaised = RaisedAtLeastOne();

                        AlarmEventHandler MotionDetectionOff = this.motionDetectionOff;
                        if (MotionDetectionOff != null)
                        {
                            alarmStatus.statusMotionAlarm = 2;
                            alarmStatus.MotionAlarmRec = new byte[] { 2 };

                            try
                            {
                                MotionDetectionOff(this, alarmStatus);
                            }
                            catch (System.Threading.ThreadAbortException)
                            {
                            }
                            catch (Exception ex)
                            {
                                throw new OffAlarmProcessingException(conString, ex);
                            }
                        }
                    }
                }
            }
            catch (System.Threading.ThreadAbortException)
            {
            }
            catch (Exception ex)
            {
                // Any exception here, including an index error from a negative group, is published
                // instead of reaching the worker loop, so reception continues.
                ExceptionManager.Publish(new MotionDetectionProcessingException(conString, ex));
            }
        }

        /// <summary>
        /// Lowers every group without firing MotionDetectionOff, so subscribers get no Off event
        /// for alarms that were active when the connection ended. After reconnecting, a high value
        /// raises a fresh On.
        /// </summary>
        protected virtual void ClearAlarmStatus()
        {
            if (thresholds != null)
                lock (thresholdsLocker)
                    thresholds.ForEach(delegate(ThresholdDefinition th) { th.IsRaised = false; });
            this.isDetectionRaised = false;
        }

        /// <summary>
        /// Runs until isRunning is false, opening one TCP connection per pass of the outer loop. An
        /// error or a closed socket ends the pass, the finally clears alarm states, and the next
        /// pass reconnects.
        /// </summary>
        protected override void WorkerThread()
        {
            if (log.IsDebugEnabled)
                PublishLogFormat(0, Messages.Log_BeginMethod, "WorkerThread");

            try
            {
                while (isRunning)
                {
                    try
                    {
                        // Constants
                        int rcvBufferSize = 64 * 1024;
                        // The 64 KB buffer holds bytes until a full message is seen. readBytes is
                        // its fill level and startReceivedMessage is the start of the unprocessed
                        // message.
                        byte[] rcvBuffer = new byte[rcvBufferSize];

                        // Each Read takes at most 24 bytes, written at offset readBytes.
                        int chunkSize = 24;

                        int startReceivedMessage = 0;
                        int readBytes = 0;
                        int tempEndPosition = 0;
                        int readCount = 0;

                        string messageContent = "";

                        char[] chekParameterSeparators = new char[] { ',', '=', '\n', '\r' };

                        // Messages end in CRLF CRLF, a four-byte terminator.
                        byte[] chekMsgEnd = new System.Text.ASCIIEncoding().GetBytes("\r\n\r\n");
                        int chekMsgEndLength = chekMsgEnd.Length;

                        if (log.IsInfoEnabled)
                            PublishLogFormat(1, Messages.Log_ConnectingRequestMotionDetectorPort, port);

                        using (TcpClient tcpClient = new TcpClient(conString.ip, port))
                        {
                            if (log.IsInfoEnabled)
                                PublishLogFormat(1, Messages.Log_ConnectingDoneMotionDetectorPort, port);

                            using (NetworkStream networkStream = tcpClient.GetStream())
                            {
                                while (isRunning)
                                {
                                    // Read is called only when data is waiting, so the loop keeps
                                    // checking isRunning instead of blocking.
                                    if (networkStream.DataAvailable)
                                        readCount = networkStream.Read(rcvBuffer, readBytes, chunkSize);
                                    else
                                    {
                                        System.Threading.Thread.Sleep(250);
                                        // A readable socket with zero bytes available means the
                                        // peer has closed the connection. Breaking out leaves the
                                        // using blocks, and the outer loop reconnects.
                                        if (tcpClient.Client.Poll(0, SelectMode.SelectRead) && tcpClient.Client.Available == 0)
                                            break;
                                        continue;
                                    }

                                    // A zero-byte read is skipped; the closed-socket check above
                                    // then ends the connection on a later pass.
                                    if (readCount == 0)
                                        continue;

                                    readBytes += readCount;

                                    // Searching starts only once the unprocessed bytes are at
                                    // least as long as the terminator.
                                    if (readBytes - startReceivedMessage >= chekMsgEndLength)
                                    {
                                        DateTime currentTime = DateTime.Now;

                                        // One timestamped status object is shared by every group
                                        // and every message found in this read.
                                        VideoSource.ALARM_STATUS_OUTPUT alarmStatus = new VideoSource.ALARM_STATUS_OUTPUT();

                                        // Only the low four bits of the year are kept, giving a
                                        // value from 0 to 15.
                                        alarmStatus.year = (byte)(currentTime.Year & 0x0f);
                                        alarmStatus.month = (byte)currentTime.Month;
                                        // The week counts Monday as 0. Sunday gives -1, which the
                                        // byte cast turns into 255 in an unchecked context.
                                        alarmStatus.week = (byte)(currentTime.DayOfWeek - DayOfWeek.Monday);
                                        alarmStatus.day = (byte)currentTime.Day;
                                        alarmStatus.hour = (byte)currentTime.Hour;
                                        alarmStatus.minute = (byte)currentTime.Minute;
                                        alarmStatus.second = (byte)currentTime.Second;

                                        // Gives the position of the next terminator in the
                                        // unprocessed range, with -1 meaning none has arrived yet.
                                        tempEndPosition = ToolsClass.Find(rcvBuffer, chekMsgEnd, startReceivedMessage, readBytes - startReceivedMessage);

                                        while (tempEndPosition != -1)
                                        {
                                            // A terminator right at the message start is an empty
                                            // message; it is skipped by stepping over its four
                                            // bytes.
                                            if (tempEndPosition == startReceivedMessage)
                                            {
                                                startReceivedMessage += chekMsgEndLength;
                                            }
                                            else
                                            {
                                                // Define, the raw message data
                                                messageContent = Encoding.ASCII.GetString(rcvBuffer, startReceivedMessage, tempEndPosition - startReceivedMessage);

                                                // Handle, the alarm, if the message is correct.
                                                string[] parameters = messageContent.Split(chekParameterSeparators);

                                                // Messages with fewer than six parts are ignored.
                                                // Group i reads part 2i+1: "a=10,b=20,c=30" splits
                                                // into a,10,b,20,c,30, giving 10, 20 and 30 to
                                                // groups 0, 1 and 2.
                                                if (parameters.Length > 5)
                                                {
                                                    // The whole message is applied under one lock, so a
                                                    // config change cannot replace thresholds partway
                                                    // through the groups.
                                                    lock (thresholdsLocker)
                                                        for (int groupIndex = 0; groupIndex < thresholds.Count && groupIndex * 2 + 1 < parameters.Length; groupIndex++)
                                                        {
                                                            // Handle, the detection alarm status.
                                                            if (parameters[groupIndex * 2 + 1].Length != 0)
                                                            {
                                                                // An empty part is skipped, but a non-numeric part
                                                                // makes Convert.ToInt32 throw. That exception
                                                                // reaches the catch below, which ends this
                                                                // connection, and the outer loop reconnects.
                                                                int thresholdValue = Convert.ToInt32(parameters[groupIndex * 2 + 1]);

                                                                DetectionLevelProcess(groupIndex, thresholdValue, alarmStatus);
                                                            }
                                                        }
                                                }

                                                // When this test holds, both counters are reset and
                                                // the next read fills the buffer from index 0.
                                                // Otherwise the bytes after the terminator are moved
                                                // to the front and readBytes shrinks by the amount
                                                // removed.
                                                if (startReceivedMessage + chekMsgEndLength == readBytes)
                                                {
                                                    // New packet.
                                                    startReceivedMessage = 0;
                                                    readBytes = 0;
                                                }
                                                else
                                                {
                                                    // Swap buffers.
                                                    startReceivedMessage = tempEndPosition + chekMsgEndLength;

                                                    Buffer.BlockCopy(rcvBuffer, startReceivedMessage, rcvBuffer, 0, readBytes - startReceivedMessage + 1);
                                                    readBytes -= startReceivedMessage;

                                                    startReceivedMessage = 0;
                                                }
                                            }

                                            // Define, if the end of message exist.

                                            if (readBytes - startReceivedMessage >= chekMsgEndLength)
                                                tempEndPosition = ToolsClass.Find(rcvBuffer, chekMsgEnd, startReceivedMessage, readBytes - startReceivedMessage);
                                            else
                                                tempEndPosition = -1;
                                        }
                                    }
                                }
                            }
                        }
                    }
                    catch (System.Threading.ThreadAbortException)
                    {
                    }
                    catch (Exception ex)
                    {
                        // A receive error is published when none is stored, when its type differs
                        // from the stored one's, or when more than a minute has passed since the
                        // last publish.
                        if (lastException == null || lastException.GetType() != ex.GetType() ||
                            (DateTime.Now - lastExceptionTime).TotalMinutes > 1)
                        {
                            lastExceptionTime = DateTime.Now;
                            // This object is kept only for the type and time comparison; the
                            // published exception is a separate instance.
                            lastException = new CameraMotionDetectionSignalReceivingException(conString, ex);
                            ExceptionManager.Publish(new CameraMotionDetectionSignalReceivingException(conString, ex));
                        }
                        // After a web or socket error the thread waits 2.5 s before reconnecting.
                        if (ex is WebException || ex is SocketException)
                            System.Threading.Thread.Sleep(2500);
                    }
                    finally
                    {
                        // Runs after every connection, failed or closed, so no group stays raised
                        // across a reconnect.
                        ClearAlarmStatus();
                    }
                }
            }
            catch (System.Threading.ThreadAbortException)
            {
            }
            catch { }

            // Reached when isRunning turns false or when an exception escapes the outer loop.
            if (log.IsDebugEnabled)
                PublishLogFormat(0, Messages.Log_EndMethod, "WorkerThread");
        }

        /// <summary>
        /// Stores the port that WorkerThread connects to at conString.ip, and builds thresholds
        /// from the config before returning.
        /// </summary>
        public MotionAlarmListener(ConString conString, ushort port, MotionDetectorConfig motionDetectorConfig)
            : base(conString)
        {
            if (motionDetectorConfig == null)
                throw new ArgumentNullException("motionDetectorConfig");

            if (motionDetectorConfig.MonitoredAreas == null &&
                motionDetectorConfig.MonitoredAreas.Count == 0)
                throw new ArgumentNullException("motionDetectorConfig.MonitoredAreas");

            this.port = port;
            this.motionDetectorConfig = motionDetectorConfig;
            UpdateThresholds(motionDetectorConfig);
        }
    }
}
