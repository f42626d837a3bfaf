/*
 * Polls the camera's alarm-state CGI page over HTTP in a loop and turns each response into
 * per-channel motion and sensor alarm bitmasks. WorkerThread requests the page and feeds every
 * line to ParseMotionAlarmState and ParseSensorAlarmState, which mark channels in two freshly
 * built AlarmString arrays. RaiseAlarm then folds both arrays into an "on" and an "off"
 * ALARM_STATUS_OUTPUT. OnAlarmOn and OnAlarmOff deliver these to each subscriber separately, so
 * every poll raises both events whether or not anything changed. Repeated failures are published
 * at most once per exception type per hour, and the loop paces itself to RequestsSendingInterval.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Net;
using System.Text;
using Peldatro.MotionDetection;
using VideoSource;
using Peldatro.WebSourceView;
using Microsoft.ApplicationBlocks.ExceptionManagement;
using System.Text.RegularExpressions;
using Peldatro.Camera;
using System.Threading;
using Peldatro.WebSourceView.Interface;

namespace b900Cam.API
{
    internal class SharedAlarmListenerMultichannel : AlarmListener, IBSeriesAlarmListener
    {
        /// <param name="conString"></param>
        /// <param name="totalChannels"></param>
        /// <param name="requestTimeout"></param>
        /// <param name="requestsSendingInterval"></param>
        public SharedAlarmListenerMultichannel(VideoSource.ConString conString, int totalChannels, IRequestTimeout requestTimeout, int requestsSendingInterval = 500)
            : base(conString, requestTimeout)
        {
            // TotalChannels sizes both AlarmString arrays built on every poll; channel numbers
            // parsed from the response that fall outside 0..TotalChannels-1 are dropped.
            this.TotalChannels = totalChannels;
            this.RequestsSendingInterval = requestsSendingInterval;
            // Groups: 1 = channel (a single digit, so only channels 0-9 can match), 2 = detect
            // area, 3 = alarm status, 4 = area again, 5 = alarm level; the two spaces between the
            // fields must appear exactly as in the response.
            this.motionAlarmRegex = new Regex("Ch_(\\d) DetectArea(\\d)_AlarmStatus=(\\d+)  DetectArea(\\d)_AlarmLevel=(\\d+)"); // Ch_2 DetectArea0_AlarmStatus=0  DetectArea0_AlarmLevel=1 
            // Group 1 is the single-digit channel; groups 2-7 capture the date and time, but the
            // parser reads only the channel.
            this.sensorAlarmRegex = new Regex("Alarm Type=SensorAlarm channel=(\\d) date=(\\d+)-(\\d+)-(\\d+) time=(\\d+):(\\d+):(\\d+)");   // Alarm Type=SensorAlarm channel=5 date=2017-05-30 time=05:52:35
            // MinValue makes the first exception look older than 60 minutes, and lastException
            // being null also forces the first one to be published.
            this.lastExceptionTime = DateTime.MinValue;
        }
        #region Properties

        /// <summary>
        /// Общее количество виртуальных каналов. Устанавливается при создании объекта.
        /// </summary>
        public int TotalChannels { get; protected set; }
        /// <summary>
        /// Период отправки запросов в миллисекундах. Устанавливается при создании объекта.
        /// </summary>
        /// <remarks>
        /// По умолчанию устанавливается в 500 миллисекунд.
        /// </remarks>
        public int RequestsSendingInterval { get; protected set; }

        /// <summary>
        /// Определяется ли на текущий момент сигнал детектирования движения.
        /// </summary>
        bool IBSeriesAlarmListener.IsMotionDetectionRaised
        {
            get { return false; /* ничгео не делаю, так как не требуется по спецификации */ }
        }
        /// <summary>
        /// Определяется ли на текущий момент сигнал детектирования сигнала с сенсора.
        /// </summary>
        bool IBSeriesAlarmListener.IsInputSensorRaised
        {
            get { return false; /* ничгео не делаю, так как не требуется по спецификации */ }
        }

        #endregion
        #region AlarmEvents

        public event AlarmEventHandler AlarmOn
        {
            // Synchronized locks on the instance, so concurrent add and remove calls cannot lose a
            // subscriber; removing before adding stops a handler from being subscribed twice, so a
            // repeated subscription still gets one call per alarm.
            [System.Runtime.CompilerServices.MethodImpl(System.Runtime.CompilerServices.MethodImplOptions.Synchronized)]
            add { alarmOn -= value; alarmOn += value; }
            [System.Runtime.CompilerServices.MethodImpl(System.Runtime.CompilerServices.MethodImplOptions.Synchronized)]
            remove { alarmOn -= value; }
        }
        /// <summary>
        /// Copies the delegate to a local first, so a concurrent unsubscribe cannot null it between
        /// the check and the call. Each handler is invoked on its own through reflection, so one
        /// that throws is published as an EventProcessingException and the rest still run. Thread
        /// aborts are passed up so they can end the worker.
        /// </summary>
        protected virtual void OnAlarmOn(ALARM_STATUS_OUTPUT message)
        {
            AlarmEventHandler AlarmOn = this.alarmOn;
            if (AlarmOn != null)
            {
                foreach (Delegate item in AlarmOn.GetInvocationList())
                {
                    try
                    {
                        // MethodInfo.Invoke wraps a handler's exception in
                        // TargetInvocationException, and that wrapper is what the catch below
                        // receives and publishes.
                        item.Method.Invoke(item.Target, new object[] { this, message });
                    }
                    catch (ThreadAbortException) { throw; }
                    catch (Exception e)
                    {
                        ExceptionManager.Publish(new Peldatro.Camera.EventProcessingException("OnAlarmOn", conString, e));
                    }
                }
            }
        }

        public event AlarmEventHandler AlarmOff
        {
            // Same duplicate-proof, instance-locked subscription as AlarmOn.
            [System.Runtime.CompilerServices.MethodImpl(System.Runtime.CompilerServices.MethodImplOptions.Synchronized)]
            add { alarmOff -= value; alarmOff += value; }
            [System.Runtime.CompilerServices.MethodImpl(System.Runtime.CompilerServices.MethodImplOptions.Synchronized)]
            remove { alarmOff -= value; }
        }
        /// <summary>
        /// Same isolated per-handler dispatch as OnAlarmOn, here for the mask of channels not in
        /// alarm.
        /// </summary>
        protected virtual void OnAlarmOff(ALARM_STATUS_OUTPUT message)
        {
            AlarmEventHandler AlarmOff = this.alarmOff;
            if (AlarmOff != null)
            {
                foreach (Delegate item in AlarmOff.GetInvocationList())
                {
                    try
                    {
                        item.Method.Invoke(item.Target, new object[] { this, message });
                    }
                    catch (ThreadAbortException) { throw; }
                    catch (Exception e)
                    {
                        ExceptionManager.Publish(new Peldatro.Camera.EventProcessingException("OnAlarmOff", conString, e));
                    }
                }
            }
        }

        #endregion

        /// <summary>
        /// Runs until isRunning becomes false. Each pass is one complete request, parse and raise
        /// cycle, so an exception loses only that poll and the loop goes on.
        /// </summary>
        protected override void WorkerThread()
        {
            HttpWebRequest request = null;
            WebResponse webResponse = null;
            while (isRunning)
            {
                try
                {
                    try
                    {
                        // Прочитать списки каналов.
                        string url = string.Format("http://{0}/cgi-bin/{1}?action={2}&user={3}&pwd={4}", conString.HttpHost, "alarmstate_cgi", "get", conString.login, conString.password);
                        // Credentials travel in the query string as user and pwd; the request uses
                        // the connection string and timeout object handed to the constructor.
                        request = HttpSource.GetWebRequest(url, conString, requestTimeout, true, true);
                        webResponse = request.GetResponse();
                        // Timing starts after GetResponse returns, so the wait for the server's
                        // reply is not counted against the interval.
                        DateTime startRequesTime = DateTime.Now;
                        using (System.IO.Stream stream = webResponse.GetResponseStream())
                        {
                            // Построить читателя входного потока
                            using (System.IO.StreamReader reader = new System.IO.StreamReader(stream, Encoding.UTF8))
                            {
                                // Построить объект результирующий на выходе событиям.
                                AlarmString[] motionAlarmList = CreateAlarmStrings(TotalChannels, AlarmType.Motion, AlarmState.No);
                                // Both arrays start with every channel at AlarmState.No and are
                                // rebuilt on each poll, so a channel is reported as in alarm only
                                // if this response marks it.
                                AlarmString[] sensorAlarmList = CreateAlarmStrings(TotalChannels, AlarmType.Sensor, AlarmState.No);
                                // Ожидать данные до тех пор пока не станет EndOfStream
                                while (!reader.EndOfStream && isRunning)
                                {
                                    // Прочитаем строку файла
                                    string line = reader.ReadLine();
                                    // Распарсим состояние детектирования движения
                                    ParseMotionAlarmState(motionAlarmList, line);
                                    // Распарсим состояние детектирования сенсора
                                    ParseSensorAlarmState(sensorAlarmList, line);
                                }
                                // Motion entries go first, then sensor entries; RaiseAlarm checks
                                // each entry's Type, so the order does not change the masks.
                                List<AlarmString> alarmList = new List<AlarmString>();
                                alarmList.AddRange(motionAlarmList);
                                alarmList.AddRange(sensorAlarmList);
                                RaiseAlarm(alarmList);
                            }
                        }
                        // Example: with the default 500 ms and 120 ms spent reading, the thread
                        // sleeps 380 ms; if reading took 600 ms the value is -100 and the next
                        // poll starts at once.
                        int delta_time = Convert.ToInt32(RequestsSendingInterval - (DateTime.Now - startRequesTime).TotalMilliseconds); // Рассчитать время до следующей итерации.
                        if (delta_time > 0) Thread.Sleep(delta_time);
                    }
                    catch (ThreadAbortException) { throw; /* Throw a message - abort processing */ }
                    catch (Exception e)
                    {
                        // Example: if the same WebException type occurs every 3 seconds, it is
                        // published once, then again only after more than 60 minutes have passed
                        // since that publish; a different exception type is published at once and
                        // becomes the new reference.
                        TimeSpan deltaTime = DateTime.Now - lastExceptionTime; // Дельта от последнего вызова метода
                        // Отображать вызовов сообщений  на эксепшины в час. Но если тип эксепшина не совпадает
                        // с ранее отображенным или кол-во минут равно больше 60
                        // refrash LastException отображает возикший Exception на экран. Остальные подавляем.
                        if (lastException == null || lastException.GetType() != e.GetType() || deltaTime.TotalMinutes > 60)
                        {
                            lastExceptionTime = DateTime.Now; // отмечаем когда возник даннй тип сообщений.
                            lastException = e;  // и сохраняем его для следующуего сравнения.
                            ExceptionManager.Publish(new CameraAlarmStateSignalReceivingException(conString, e));
                        }
                        if (e is WebException)
                        {
                            // Возникли проблемы с веб-серверов - ожидать 2.5 секунды при подключении.
                            Thread.Sleep(2500);
                        }
                    }
                }
                finally
                {
                    // Aborting in finally releases the connection on every pass, including after a
                    // parse error and when the loop ends.
                    if (request != null) request.Abort();
                }
            }
        }
        /// <summary>
        /// Builds count entries numbered 0..count-1, so an entry's array index equals its channel;
        /// the parsers rely on this when they index by the parsed channel number.
        /// </summary>
        protected AlarmString[] CreateAlarmStrings(int count, AlarmType type, AlarmState state)
        {
            AlarmString[] res = new AlarmString[count];
            for (int i = 0; i < res.Length; i++)
            {
                res[i] = new AlarmString(i, 0, type, state);
            }
            return res;
        }
        /// <summary>
        /// Fills only the date and time fields; the alarm mask fields keep their default value and
        /// are set bit by bit in RaiseAlarm.
        /// </summary>
        protected ALARM_STATUS_OUTPUT CreateAlarmStatusOutput(DateTime value)
        {
            return new ALARM_STATUS_OUTPUT()
            {
                year = (byte)(value.Year & 0x0F),
                month = (byte)(value.Month),
                week = (byte)(value.DayOfWeek - 1),
                day = (byte)(value.Day),
                hour = (byte)(value.Hour),
                minute = (byte)(value.Minute),
                second = (byte)(value.Second)
            };
        }
        /// <summary>
        /// Every entry lands in exactly one of the two masks: Yes sets the channel's bit in on, and
        /// any other state sets it in off. Example: with 4 channels and motion only on channel 2,
        /// on.statusMotionAlarm is 0x04 and off.statusMotionAlarm is 0x0B (channels 0, 1 and 3).
        /// </summary>
        protected virtual void RaiseAlarm(List<AlarmString> alarmStrings)
        {
            DateTime now = DateTime.Now;
            // Both records share one timestamp, so the two events of a poll carry the same time.
            ALARM_STATUS_OUTPUT on = CreateAlarmStatusOutput(now);
            ALARM_STATUS_OUTPUT off = CreateAlarmStatusOutput(now);
            foreach (AlarmString item in alarmStrings)
            {
                if (item.Channel >= 8 * sizeof(byte)) continue; // канал не помещается в байтовую маску
                // Channels below 8 give at most 0x80, so OR-ing into the mask stays within 255 and
                // Convert.ToByte cannot overflow.
                int chBitValue = 0x1 << item.Channel;
                if (item.Type == AlarmType.Motion)
                {
                    if (item.State == AlarmState.Yes)
                    {
                        on.statusMotionAlarm = Convert.ToByte(on.statusMotionAlarm | chBitValue);
                    }
                    else
                    {
                        off.statusMotionAlarm = Convert.ToByte(off.statusMotionAlarm | chBitValue);
                    }
                }
                else if (item.Type == AlarmType.Sensor)
                {
                    if (item.State == AlarmState.Yes)
                    {
                        on.statusSensorAlarm = Convert.ToByte(on.statusSensorAlarm | chBitValue);
                    }
                    else
                    {
                        off.statusSensorAlarm = Convert.ToByte(off.statusSensorAlarm | chBitValue);
                    }
                }
            }
            // On is raised before off on every poll, even when a mask is zero.
            OnAlarmOn(on);
            OnAlarmOff(off);
        }
        /// <summary>
        /// Данная функция была изменена в соответствии с запросом
        /// на добавление возможности разделения виртуальных каналов.<br/>
        /// Изменения касаются разбора ответа видеокамеры и он не вызывает сбой системы.<br/>
        /// </summary>
        /// <param name="inputString">
        /// Разбираемая строка выглядит следующим образом: <code>Ch_6 DetectArea0_AlarmStatus=0  DetectArea0_AlarmLevel=1, В других случаях ответом является нечто пронзительное. .. No Alarms</code>
        /// Где выводимый литерал <b>6</b> обозначает виртуальный канал камеры.
        /// </param>
        protected virtual void ParseMotionAlarmState(AlarmString[] collectionStrings, string inputString)
        {
            // Если строка содержит "No Alarm" выходим немедленно.
            if (inputString.Contains("No Alarm")) return;
            // Matches is used rather than Match because one line can carry several channel
            // entries, as in the second variant listed for motionAlarmRegex.
            foreach (Match match in motionAlarmRegex.Matches(inputString))
            if (match.Length != 0 && match.Groups.Count >= 4 && match.Groups[1].Length != 0 && match.Groups[3].Length != 0)
            {
                // Группа 1 = виртуальный канал камеры.
                // Группа 2 = ?.
                // Группа 3 - булевый индикатор = призак активности детектора движения.
                int alarmChannel = Convert.ToInt32(match.Groups[1].Value);
                // Only status 1 counts as motion; any other number leaves the channel at No.
                // Example: "Ch_2 DetectArea0_AlarmStatus=1  DetectArea0_AlarmLevel=1" sets entry 2
                // to Yes when TotalChannels is at least 3.
                int motionState = Convert.ToInt32(match.Groups[3].Value);
                if (motionState == 1 && alarmChannel >= 0 && alarmChannel < collectionStrings.Length)
                {
                    // Entries are only ever switched to Yes, so when several areas of one channel
                    // appear, any active area keeps the channel in alarm.
                    collectionStrings[alarmChannel].State = AlarmState.Yes;
                }
            }
        }
        /// <summary>
        /// Данная функция была изменена в соответствии с запросом
        /// на добавление возможности разделения виртуальных каналов.<br/>
        /// Изменения касаются разбора ответа видеокамеры и он не вызывает сбой системы.<br/>
        /// </summary>
        protected virtual void ParseSensorAlarmState(AlarmString[] collectionStrings, string inputString)
        {
            // Если строка содержит "No Alarm" выходим немедленно.
            if (inputString.Contains("No Alarm")) return;
            // Match takes only the first sensor entry on a line; any further entries on the same
            // line are ignored.
            Match match = sensorAlarmRegex.Match(inputString);
            if (match.Length != 0 && match.Groups.Count >= 2 && match.Groups[1].Length != 0)
            {
                // Группа 1 = виртуальный канал камеры.
                int alarmChannel = Convert.ToInt32(match.Groups[1].Value);
                // Any SensorAlarm line marks its channel; there is no status value to check, and
                // the date and time are not used.
                if (alarmChannel >= 0 && alarmChannel < collectionStrings.Length)
                {
                    collectionStrings[alarmChannel].State = AlarmState.Yes;
                }
            }
        }

        #region Members

        /// <summary>
        /// Параметры выборочного чтения данных.
        /// </summary>
        /// <remarks>
        /// Первоначальный вариант:
        /// Ch_2 DetectArea0_AlarmStatus=0  DetectArea0_AlarmLevel=1 
        /// Второй вариант
        /// Ch_2 DetectArea0_AlarmStatus=0  DetectArea0_AlarmLevel=1  Ch_1 DetectArea0_AlarmStatus=0  DetectArea0_AlarmLevel=1
        /// Третий вариант
        /// Ch_6 DetectArea0_AlarmStatus=0  DetectArea0_AlarmLevel=1
        /// Четвертый вариант
        /// Ch_6 DetectArea1_AlarmStatus=0  DetectArea1_AlarmLevel=1
        /// </remarks>
        protected Regex motionAlarmRegex;
        /// <summary>
        /// Both regexes are built once in the constructor and reused for every line of every poll.
        /// </summary>
        protected Regex sensorAlarmRegex;
        /// <summary>
        /// In this class, lastException and lastExceptionTime are touched only by the worker's
        /// catch block, where they decide whether a new failure gets published.
        /// </summary>
        protected Exception lastException;
        protected DateTime lastExceptionTime;
        /// <summary>
        /// Backing delegates for AlarmOn and AlarmOff, read through a local copy when the events
        /// are raised.
        /// </summary>
        protected AlarmEventHandler alarmOn;
        protected AlarmEventHandler alarmOff;

        #endregion
    }
}
