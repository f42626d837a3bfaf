/*
 * Wraps the native network SDK as one process-wide instance that starts the SDK, registers a
 * notification callback and routes each notification to registered cameras and event observers.
 * The callback marshals the native structure for known message types. It then either queues the
 * message for a background worker or, with no worker running, parses it at once on the calling
 * thread. The worker runs once anything registers through RegEventObserver or RegCam, and stops
 * when the last observer leaves. Parsing always informs cameras first, then observers chosen by
 * logon or open-channel ID.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using Peldatro.BSeries.CamSettings;
using VideoSource;
using Peldatro.BSeries.Interface;
using System.Threading;
using System.Runtime.InteropServices;
using Microsoft.ApplicationBlocks.ExceptionManagement;

namespace b900Cam
{
    internal class NetClientStartup
    {

        /// <summary>
        /// The static initializer builds this instance, so the SDK starts once per process, before
        /// the instance is first used.
        /// </summary>
        public static NetClientStartup instance = new NetClientStartup();
        #region Constructors

        private NetClientStartup()
        {
            stopEvent = new ManualResetEvent(false);
            eventObserverList = new List<IEventObserver>();
            messageEvent = new ManualResetEvent(false);
            messageQueue = new Queue<SDKMessage>();
            messageProcessLockObject = new object();
            // Startup receives the main form's handle, and the message callback is registered only
            // after startup.
            IntPtr hWND = Peldatro.ApplicationEnviroment.ApplicationEnviroment.MainFormHandle;
            ExecNetClient.HHNET_Startup(hWND, 1124);
            var convertCallback = new Peldatro.ApplicationEnviroment.MessageNotifyCallback(MessageCallBack);
            // The GCHandle keeps the delegate from being collected while native code holds the
            // callback; the finalizer frees it.
            gcMessageNotifyCallback = GCHandle.Alloc(convertCallback);
            ExecNetClient.HHNET_MessageCallback(convertCallback);            
        }        
        /// <summary>
        /// At finalization the SDK is cleaned up, the worker stopped and the callback handle freed.
        /// Any failure is swallowed, because an exception escaping a finalizer would end the
        /// process.
        /// </summary>
        ~NetClientStartup()
        {
            try
            {
                ExecNetClient.HHNET_Cleanup();
                StopMessageProcess();
                if (gcMessageNotifyCallback.IsAllocated)
                    gcMessageNotifyCallback.Free();
            }
            catch { }
        }
        #endregion

        #region Supporting Methods

        /// <summary>
        /// Returns increasing IDs, thread-safe and shared across the process; the first call
        /// returns 1.
        /// </summary>
        public static long GetID()
        {
            return Interlocked.Increment(ref genID);
        }
        public void RegEventObserver(IEventObserver value)
        {
            // The worker starts before the observer is added, so the observer's messages are
            // queued rather than parsed on the callback's thread. Adding the same observer twice
            // has no effect.
            StartMessageProcess();
            lock (eventObserverList)
            {
                if (!eventObserverList.Contains(value))
                    eventObserverList.Add(value);
            }
        }
        public void UnRegEventObserver(IEventObserver value)
        {
            lock (eventObserverList)
            {
                int index = eventObserverList.IndexOf(value);
                if (index >= 0)
                    eventObserverList.RemoveAt(index);
                // When the last observer leaves, the worker stops even if cameras are still
                // registered; their messages are then parsed directly inside the callback.
                if (eventObserverList.Count == 0)
                    StopMessageProcess();
            }
        }
        public void RegCam(B900Cam cam)
        {
            StartMessageProcess();
            // by reference: a camera equals another of the same device (BaseCamera.Equals), which the service keeps after a new configuration
            lock (camList)
            {
                if (!camList.Any(c => ReferenceEquals(c, cam)))
                    camList.Add(cam);
            }
        }
        public void UnRegCam(B900Cam cam)
        {
            lock (camList)
                camList.RemoveAll(c => ReferenceEquals(c, cam));
        }
        /// <summary>
        /// The matches are copied into a list under the lock, so callers can iterate while other
        /// threads change the registrations.
        /// </summary>
        private IEnumerable<IEventObserver> GetRegEventObserverByLogonID(long value)
        {
            lock (eventObserverList)
                return eventObserverList.Where(m => m.LogonID == value).ToList();
        }
        private IEnumerable<IEventObserver> GetRegEventObserverByOpenChannelID(long value)
        {
            lock (eventObserverList)
                return eventObserverList.Where(m => m.OpenChannelID == value).ToList();
        }
        #endregion

        #region Message Processing Support Methods

        /// <summary>
        /// Does nothing if a worker exists. Otherwise both events are reset, so a stop signal left
        /// from an earlier run does not end the new thread at once.
        /// </summary>
        private void StartMessageProcess()
        {
            lock (messageProcessLockObject)
            {
                if (messageThread != null)
                    return;

                stopEvent.Reset();
                messageEvent.Reset();

                messageThread = new Thread(MessageProcess);
                messageThread.Name = "Message thread " + GetType().Name;
                messageThread.IsBackground = true;
                messageThread.Start();
            }
        }
        private void StopMessageProcess()
        {
            lock (messageProcessLockObject)
            {
                if (messageThread == null)
                    return;

                // Queued messages are dropped, both events are set to wake the worker, and the
                // thread is aborted. messageThread then becomes null, so a later registration
                // starts a new worker.
                lock (messageQueue)
                    messageQueue.Clear();
                messageEvent.Set();
                stopEvent.Set();

                if (messageThread.ThreadState != ThreadState.Unstarted)
                {
                    try
                    {
                        messageThread.Abort();
                    }
                    catch { }
                    finally
                    {
                        messageThread = null;
                    }
                }
            }
        }
        private void MessageProcess()
        {           
            // The ThreadAbortException from StopMessageProcess is rethrown to end the thread. Any
            // other failure is published and also ends the loop.
            try
            {
                // The stop signal is checked without blocking, and the wait for new messages lasts
                // at most one second, so a stop is noticed within about a second even when idle.
                while (!stopEvent.WaitOne(0, true))
                {
                    if (messageEvent.WaitOne(1000, true))
                    {
                        // The queue is drained with the lock held only around each Dequeue, so the
                        // callback can enqueue while a message is being parsed.
                        while (messageQueue.Count != 0)
                        {
                            SDKMessage message;
                            lock (messageQueue)
                                message = messageQueue.Dequeue();   
                            MessageParse(message.WParam, message.LParam);
                            messageEvent.Reset();
                        }
                    }
                }
            }
            catch (ThreadAbortException) { throw; }
            catch (Exception ex) {ExceptionManager.Publish(ex); }
        }

        #region CallBacks

        private int MessageCallBack(IntPtr wParam, IntPtr lParam)
        {
            try
            {
                Type structType = null;
                // Each known message type selects the native structure lParam points to; any other
                // type is ignored and answered with 0.
                switch (wParam.ToInt32())
                {
                    case (int)SDKMessageType.AlarmLost:
                    case (int)SDKMessageType.AlarmOutput:
                        structType = typeof(ALARM_MSG_NOTIFY);
                        break;
                    case (int)SDKMessageType.UpdateSendPercent:
                    case (int)SDKMessageType.UpdateSavePercent:
                        structType = typeof(HH_PERCENT_NOTIFY);
                        break;
                    case (int)SDKMessageType.AlarmOutputNew:
                    case (int)SDKMessageType.AlarmLostNew:
                        structType = typeof(ALARM_MSG_NOTIFY_NEW);
                        break;
                    case (int)SDKMessageType.ChannelClose:
                        structType = typeof(HH_CHANNEL_INFO);
                        break;
                    case (int)SDKMessageType.ConnectClose:
                        structType = typeof(HH_SERVER_INFO);
                        break;
                }
                if (structType == null)
                    return 0;                

                // PtrToStructure copies the native data into a managed object, so the queued
                // message no longer refers to lParam.
                var message = new SDKMessage((SDKMessageType)wParam.ToInt32(), Marshal.PtrToStructure(lParam, structType));

                // With a worker running, the message is queued and the worker woken; otherwise it
                // is parsed at once on the calling thread.
                if (messageThread != null)
                {
                    lock (messageQueue)
                        messageQueue.Enqueue(message);
                    messageEvent.Set();
                }
                else
                {
                    MessageParse(message.WParam, message.LParam);
                }
            }
            catch (ThreadAbortException) { }
            catch (Exception ex) { ExceptionManager.Publish(new SDKMessageProcessingException(ex)); }
            // The callback answers 0 in every case, including after a published failure.
            return 0;
        }

        #endregion

        #region Message Parse

        private int MessageParse(SDKMessageType wParam, object lParam)
        {
            try
            {
                // Cameras are served before the observer check, so they still get messages when no
                // observer is registered.
                CamMessageParse(wParam, lParam);
                if (eventObserverList == null || eventObserverList.Count == 0)
                    return 0;
                switch (wParam)
                {
                    case SDKMessageType.AlarmOutput:
                    case SDKMessageType.AlarmLost:
                        AlarmMessageParse(wParam, (ALARM_MSG_NOTIFY)lParam);
                        break;
                    case SDKMessageType.AlarmOutputNew:
                    case SDKMessageType.AlarmLostNew:
                        AlarmMessageParseNew(wParam, (ALARM_MSG_NOTIFY_NEW)lParam);
                        break;

                    case SDKMessageType.UpdateSavePercent:
                        HH_PERCENT_NOTIFY hhPercentNotify = (HH_PERCENT_NOTIFY)lParam;
                        // Progress and connection-close notices go to observers whose LogonID
                        // equals the notice's client ID; channel-close notices match OpenChannelID
                        // instead.
                        var saveService = GetRegEventObserverByLogonID(hhPercentNotify.dwClientID);
                        foreach (IEventObserver observer in saveService)
                        {
                            observer.MessageUpdateSavePercent(hhPercentNotify);
                        }
                        break;
                    case SDKMessageType.ChannelClose:
                        HH_CHANNEL_INFO hhChannelInfo = (HH_CHANNEL_INFO)lParam;
                        var observers1 = GetRegEventObserverByOpenChannelID(hhChannelInfo.dwClientID);
                        foreach (IEventObserver observer in observers1)
                        {
                            observer.MessageChannelClose(hhChannelInfo);
                        }
                        break;
                    case SDKMessageType.ConnectClose:
                        HH_SERVER_INFO hhServerInfo = (HH_SERVER_INFO)lParam;
                        var observers2 = GetRegEventObserverByLogonID(hhServerInfo.dwClientID);
                        foreach (IEventObserver observer in observers2)
                        {
                            observer.MessageConnectClose(hhServerInfo);
                        }
                        break;
                }

                return 0;
            }
            catch (ThreadAbortException) { throw; }
            catch (Exception ex)
            {
                ExceptionManager.Publish(ex);
                // -1 marks a failed parse, though both callers here ignore the returned value.
                return -1;
            }
        }

        /// <summary>
        /// Hands a message to the registered cameras it belongs to.
        /// </summary>
        private void CamMessageParse(SDKMessageType wParam, object lParam)
        {
            // Delivery works on a copy of the camera list, so cameras can register or leave during
            // delivery.
            B900Cam[] cams;
            lock (camList)
                cams = camList.ToArray();
            if (lParam is ALARM_MSG_NOTIFY_NEW)
            {
                var n = (ALARM_MSG_NOTIFY_NEW)lParam;
                // New-format alarms are rewritten to the old message type and structure, so
                // cameras handle a single alarm format.
                wParam = (wParam == SDKMessageType.AlarmOutputNew) ? SDKMessageType.AlarmOutput : SDKMessageType.AlarmLost;
                lParam = new ALARM_MSG_NOTIFY() { hLogonServer = n.hLogonServer, alarmStatus = n.alarmStatus.ConvertToAlarmStatusOutput() };
            }
            foreach (B900Cam cam in cams)
            {
                // Every camera gets each alarm output and each progress notice, while alarm-lost
                // messages never reach cameras. Channel and server notices go only to the camera
                // whose open-channel or logon handle matches.
                if (lParam is ALARM_MSG_NOTIFY && wParam == SDKMessageType.AlarmOutput)
                    cam.MessageCallBack((int)wParam, (ALARM_MSG_NOTIFY)lParam);
                else if (lParam is HH_PERCENT_NOTIFY)
                    cam.MessageCallBack((int)wParam, (HH_PERCENT_NOTIFY)lParam);
                else if (lParam is HH_CHANNEL_INFO && ((HH_CHANNEL_INFO)lParam).hOpenChannel == cam.hOpenChannel)
                    cam.MessageCallBack((int)wParam, (HH_CHANNEL_INFO)lParam);
                else if (lParam is HH_SERVER_INFO && ((HH_SERVER_INFO)lParam).hServer == cam.hLogon)
                    cam.MessageCallBack((int)wParam, (HH_SERVER_INFO)lParam);
            }
        }

        private void AlarmMessageParse(SDKMessageType wParam, ALARM_MSG_NOTIFY lParam)
        {
            // Observers are matched by the alarm's client ID against their LogonID, and each one
            // receives either the lost or the output call.
            IEnumerable<IEventObserver> observers = GetRegEventObserverByLogonID(lParam.dwClientID);
            foreach (IEventObserver observer in observers)
            {
                if (wParam == SDKMessageType.AlarmLost)
                    observer.MessageAlarmLost(lParam.alarmStatus);
                if (wParam == SDKMessageType.AlarmOutput)
                    observer.MessageAlarmOutput(lParam.alarmStatus);
            }

        }
        private void AlarmMessageParseNew(SDKMessageType wParam, ALARM_MSG_NOTIFY_NEW lParam)
        {
            // The new alarm kinds map to the old ones, and the fields are copied with the status
            // converted, so observers see a single alarm format.
            var messageType = (wParam == SDKMessageType.AlarmOutputNew) ? SDKMessageType.AlarmOutput : SDKMessageType.AlarmLost;
            ALARM_MSG_NOTIFY message = new ALARM_MSG_NOTIFY()
            {
                hLogonServer = lParam.hLogonServer,
                dwClientID = (uint)lParam.dwClientID,
                dwServerIP = (uint)lParam.dwServerIP,
                dwServerPort = (uint)lParam.dwServerPort,
                alarmStatus = lParam.alarmStatus.ConvertToAlarmStatusOutput()
            };
            AlarmMessageParse(messageType, message);
        }

        #endregion

        #endregion

        #region Fields        

        private ManualResetEvent stopEvent;
        private List<IEventObserver> eventObserverList;
        /// <summary>
        /// The camera list is locked on itself, like eventObserverList, for every change and
        /// snapshot.
        /// </summary>
        private readonly List<B900Cam> camList = new List<B900Cam>();
        private ManualResetEvent messageEvent;
        private Queue<SDKMessage> messageQueue;
        private object messageProcessLockObject;
        private Thread messageThread;
        private GCHandle gcMessageNotifyCallback;
        /// <summary>
        /// The counter is static, so IDs from GetID are unique across the process.
        /// </summary>
        private static long genID;
        #endregion
    }
}
