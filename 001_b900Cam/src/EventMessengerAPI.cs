/*
 * Shares one alarm listener among all event observers that have the same LogonID and fans that
 * listener's alarms out to them, through a single process-wide instance. RegEventObserver records
 * the observer and, for the first observer of a LogonID, creates and starts a listener through the
 * supplied callback. UnRegEventObserver stops and disposes the listener when the last observer
 * leaves. Alarm events are routed back by finding the joint element whose Parameters is the
 * sending listener, then notifying every observer under that key. It also hands out sequential
 * ids, with one stable id per MAC address.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using Peldatro;
using Peldatro.MotionDetection;
using System.Threading;
using Peldatro.Camera;

namespace b900Cam
{
    internal class EventMessengerAPI
    {
        /// <summary>
        /// Конструктор.
        /// </summary>
        private EventMessengerAPI()
        {
            dicIDs = new Dictionary<byte[], long>();
            dicEventObservers = new Dictionary<long, List<IEventObserver>>();
            dicJointElements = new Dictionary<long, JointUseElement>();
        }
        /// <summary>
        /// The constructor is private, so this static field is the only instance and all
        /// registrations share its dictionaries.
        /// </summary>
        public static EventMessengerAPI instance = new EventMessengerAPI();
        private long genID = 0;

        public long GetID()
        {
            // Interlocked keeps ids unique across concurrent calls; the first id returned is 1.
            return Interlocked.Increment(ref genID);
        }

        public long GetID(byte[] macAddress)
        {
            if (macAddress == null) throw new ArgumentNullException("macAddress");
            lock (dicIDs)
            {
                // A Dictionary compares byte[] keys by reference, so the lookup scans the entries
                // with CompareMac instead; two separate arrays with the same bytes get the same
                // id.
                foreach (KeyValuePair<byte[], long> item in dicIDs)
                    if (VideoSource.ToolsClass.CompareMac(item.Key, macAddress)) return item.Value;
                // The new id is stored under the caller's array reference.
                long id = GetID(); dicIDs[macAddress] = id; return id;
            }
        }
        private JointUseElement GetJointElement(IEventObserver value)
        {
            // FirstOrDefault yields a default pair when the LogonID is absent, so the result is
            // null in that case.
            lock (dicJointElements)
                return
                  dicJointElements.FirstOrDefault(item => item.Key == value.LogonID).Value;
        }
        private JointUseElement CreateJointElement(IEventObserver value)
        {
            JointUseElement jointElement = new JointUseElement();
            lock (dicJointElements)
                dicJointElements[value.LogonID] = jointElement;
            return jointElement;
        }
        private bool RemoveJointElement(IEventObserver value)
        {
            lock (dicJointElements)
                return dicJointElements.Remove(value.LogonID);
        }
        private KeyValuePair<long, JointUseElement> GetDicJointElement(object parameters)
        {
            // Matches by reference equality on Parameters, that is, the listener that raised the
            // event; a default pair with a null Value means no element owns that sender.
            lock (dicJointElements) return dicJointElements.FirstOrDefault(item => item.Value.Parameters == parameters);
        }
        private IBSeriesAlarmListener CreateAlarmListener(CreateAlarmListenerHandler createCallBack)
        {
            // Handlers are attached before Start, so an alarm raised right after starting is not
            // missed.
            IBSeriesAlarmListener alarmListener = createCallBack();
            alarmListener.AlarmOn += new AlarmEventHandler(alarmListener_AlarmOn);
            alarmListener.AlarmOff += new AlarmEventHandler(alarmListener_AlarmOff);
            alarmListener.Start();
            return alarmListener;
        }
        private void DestroyCreateAlarmListener(IBSeriesAlarmListener alarmListener)
        {
            if (alarmListener == null) return;
            try
            {
                // Stopped before unsubscribing; new delegates with the same target and method
                // remove the ones added in CreateAlarmListener.
                alarmListener.Stop();
                alarmListener.AlarmOn -= new AlarmEventHandler(alarmListener_AlarmOn);
                alarmListener.AlarmOff -= new AlarmEventHandler(alarmListener_AlarmOff);
                alarmListener.Dispose();
            }
            finally { alarmListener = null; }
        }
        void alarmListener_AlarmOn(object sender, object message)
        {
            if (!(message is VideoSource.ALARM_STATUS_OUTPUT)) return;
            VideoSource.ALARM_STATUS_OUTPUT data = (VideoSource.ALARM_STATUS_OUTPUT)message;
            // The sender is the listener itself, since SharedAlarmListenerMultichannel passes this
            // when raising its events.
            KeyValuePair<long, JointUseElement> pair = GetDicJointElement(sender);
            if (pair.Value != null)
            {
                // A copy of the observer list, so observers run outside the lock and may register
                // or unregister during the call.
                List<IEventObserver> list = GetEventObserversByKey(pair.Key);
                foreach (IEventObserver item in list) item.MessageAlarmOutput(data);
            }
        }
        void alarmListener_AlarmOff(object sender, object message)
        {
            if (!(message is VideoSource.ALARM_STATUS_OUTPUT)) return;
            VideoSource.ALARM_STATUS_OUTPUT data = (VideoSource.ALARM_STATUS_OUTPUT)message;
            KeyValuePair<long, JointUseElement> pair = GetDicJointElement(sender);
            if (pair.Value != null)
            {
                List<IEventObserver> list = GetEventObserversByKey(pair.Key);
                // The AlarmOff mask goes to MessageAlarmLost, while the AlarmOn mask goes to
                // MessageAlarmOutput.
                foreach (IEventObserver item in list) item.MessageAlarmLost(data);
            }
        }
        public void RegEventObserver(IEventObserver value, CreateAlarmListenerHandler createCallBack)
        {
            if (value == null) throw new ArgumentNullException("value");
            if (createCallBack == null) throw new ArgumentNullException("createCallBack");
            // Add EventObserver
            if (!ContainsEventObserver(value)) AddEventObserver(value);
            try
            {
                // Holding the lock across lookup and creation stops two concurrent registrations
                // with the same LogonID from each creating a listener; Monitor is reentrant, so
                // the nested locks in the helpers do not block.
                lock (dicJointElements)
                {
                    // Если по данному порту (хосту) уже открыт альтернативный канал передачи данных. Использовать его.
                    JointUseElement jointElement = GetJointElement(value);
                    if (jointElement == null)
                    {
                        // Создать новый альтернативный канал при помощи вызова метода
                        jointElement = CreateJointElement(value);
                        // If the callback or Start throws, the catch below rolls the registration
                        // back.
                        jointElement.Parameters = CreateAlarmListener(createCallBack);
                    }
                    jointElement.RegElement(value);
                }
            }
            catch
            {
                // Undoes whatever part of the registration already happened, then rethrows the
                // original exception.
                UnRegEventObserver(value);
                throw;
            }
        }
        public void UnRegEventObserver(IEventObserver value)
        {
            if (value == null) throw new ArgumentNullException("value");
            // The outer finally removes the observer from dicEventObservers even if tearing down
            // the listener throws.
            try
            {
                JointUseElement jointElement = GetJointElement(value);
                if (jointElement != null)
                {
                    jointElement.UnregElement(value);
                    // Only the last observer of a LogonID tears the listener down; the inner
                    // finally drops the joint element even if stopping or disposing fails.
                    if (jointElement.CountElements == 0)
                        try { DestroyCreateAlarmListener((IBSeriesAlarmListener)jointElement.Parameters); }
                        finally { RemoveJointElement(value); }
                }
            }
            finally
            {
                // Remove EventObserver
                RemoveEventObserver(value);
            }
        }
        #region Dictionary Primitives
        private bool ContainsEventObserver(IEventObserver value)
        {
            lock (dicEventObservers) return dicEventObservers.ContainsKey(value.LogonID) && dicEventObservers[value.LogonID].Contains(value);
        }
        private void AddEventObserver(IEventObserver value)
        {
            lock (dicEventObservers)
                if (dicEventObservers.ContainsKey(value.LogonID))
                    dicEventObservers[value.LogonID].Add(value);
                else
                    dicEventObservers[value.LogonID] = new List<IEventObserver> { value };
        }
        /// <summary>
        /// Removes only this observer; an emptied list stays in the dictionary under its LogonID.
        /// </summary>
        private bool RemoveEventObserver(IEventObserver value)
        {
            lock (dicEventObservers)
                if (dicEventObservers.ContainsKey(value.LogonID))
                    return dicEventObservers[value.LogonID].Remove(value);
            return false;
        }
        /// <summary>
        /// Returns a copy, or an empty list for an unknown key, so callers never receive null.
        /// </summary>
        private List<IEventObserver> GetEventObserversByKey(long value)
        {
            lock (dicEventObservers)
                if (dicEventObservers.ContainsKey(value))
                    return new List<IEventObserver>(dicEventObservers[value]);
            return new List<IEventObserver>();
        }
        #endregion
        /// <summary>
        /// Keys are MAC byte arrays, which GetID(byte[]) compares by content.
        /// </summary>
        private Dictionary<byte[], long> dicIDs;
        private Dictionary<long, List<IEventObserver>> dicEventObservers;           // Логический идентификатор, Аллерт сообщения от сервера
        private Dictionary<long, JointUseElement> dicJointElements;                 // Логический идентификатор, Сокет который приняли от сервера

        public delegate IBSeriesAlarmListener CreateAlarmListenerHandler();    // Делегат позовленый на серверную часть для создания нового сокета.
    }
}
