/*
 * Polls the camera's alarm-state endpoint and raises SensorOn or SensorOff when the sensor's state
 * changes. Each pass of WorkerThread sends one GET through HttpSource and reads the response to
 * its end. The sensor counts as on if parseSensorString matched a SensorAlarm line anywhere in
 * that response. isSensorRaised holds the last reported state so each event fires only on a
 * change, and the config property and the parser share a lock on this instance. After a poll that
 * did not throw, the thread waits requestsSendingInterval milliseconds before the next one.
 */
using System;
using System.IO;
using System.Net;
using System.Net.Sockets;
using System.Runtime.CompilerServices;
using System.Text;
using System.Text.RegularExpressions;
using System.Threading;
using Peldatro.CameraStream;
using Peldatro.MotionDetection;
using Peldatro.WebSourceView;
using Microsoft.ApplicationBlocks.ExceptionManagement;
using VideoSource;

namespace b900Cam.ZenroRel
{
public class SensorAlarmListener : AlarmListener
{
  #region Fields

  /// <summary>
  /// Last reported state; it is cleared only by a reported Off or when the worker stops.
  /// </summary>
  private bool isSensorRaised;
  private BSeriesSensorConfig sensorConfig;
  /// <summary>
  /// Delay in milliseconds between successful polls; it is 500 unless the constructor is given
  /// another value.
  /// </summary>
  private int requestsSendingInterval;
  #endregion

  #region Events

  private AlarmEventHandler sensorOn;

  public event AlarmEventHandler SensorOn
  {
    [MethodImpl(MethodImplOptions.Synchronized)]
    add
    {
      // Remove-then-add keeps a handler from being subscribed twice; Synchronized locks this
      // instance, the same monitor as SensorConfig and parseSensorString.
      sensorOn -= value;
      sensorOn += value;
    }
    [MethodImpl(MethodImplOptions.Synchronized)]
    remove { this.sensorOn -= value; }
  }

  private AlarmEventHandler sensorOff;

  public event AlarmEventHandler SensorOff
  {
    [MethodImpl(MethodImplOptions.Synchronized)]
    add
    {
      sensorOff -= value;
      sensorOff += value;
    }
    [MethodImpl(MethodImplOptions.Synchronized)]
    remove { sensorOff -= value; }
  }

  #endregion

  #region Properties

  // Отображает, установлен ли сейчас датчик. True - да, false - нет.
  public bool IsSensorRaised
  {
    get { return isSensorRaised; }
  }
 
/// <summary>
/// Предоставляет конфигурацию для датчика тревоги.
/// </summary>
  public BSeriesSensorConfig SensorConfig
  {
    get
    {
      lock (this)
        return sensorConfig;
    }
    set
    {
      lock (this)
        sensorConfig = value;
    }
  }

  #endregion

  #region Worker Method

  public void ClearAlarmStatus()
  {
    // Resets the state without raising SensorOff.
    isSensorRaised = false;
  }
  protected override void WorkerThread()
  {
    try
    {
      while (isRunning)
      {
        HttpWebRequest req = null;
        WebResponse resp = null;
        try
        {
          // Формируем строку запроса. Пример http://192.168.99.77/cgi-bin/alarmstate_cgi?action=get 
          var url = String.Format("http://{0}/cgi-bin/{1}?action={2}",
            conString.HttpHost, "alarmstate_cgi", "get");
          // Получаем HTTP запрос.
          req = HttpSource.GetWebRequest(url, conString, requestTimeout,true, true);
          // Получаем ответ на наш запрос.
          resp = req.GetResponse();
          // Извлекем поток, содержащий тело трансляции.
          Stream stream = resp.GetResponseStream();
          // Начинем чтение.
          using (StreamReader reader = new StreamReader(stream, Encoding.UTF8))
          {
            // The sensor counts as on when any line of the response reports it, so another alarm's
            // line does not switch it off.
            var sensorString = new SensorString(0, AlarmState.Off);
            // Reading stops early when the listener stops; the lines already read still decide the
            // state below.
            while (!reader.EndOfStream && isRunning)
            {
              string s = reader.ReadLine();
              if (parseSensorString(s).State == AlarmState.On)
                sensorString = new SensorString(0, AlarmState.On);
            }
              //Заполняем структуру статуса.
              ALARM_STATUS_OUTPUT status = new ALARM_STATUS_OUTPUT();
              DateTime t = DateTime.Now;
              // The same packed timestamp as the motion listener: the year keeps its low four bits
              // and the week field is DayOfWeek minus one.
              status.year = (byte) (t.Year & 0xF);
              status.month = (byte) t.Month;
              status.week = (byte) (t.DayOfWeek - 1);
              status.day = (byte) t.Day;
              status.hour = (byte) t.Hour;
              status.minute = (byte) t.Minute;
              status.second = (byte) t.Second;
              // Events fire only on a change, so repeated On polls raise nothing after the first.
              // Example: polls On, On, Off raise SensorOn once (status 1) and then SensorOff once
              // (status 2). The flag flips even when no handler is attached.
              if (sensorString.State == AlarmState.On)
              {
                if (!isSensorRaised)
                {
                  isSensorRaised = true;
                  // Оповещения о том, что датчик тревоги установлен.
                  var so = sensorOn;
                  if (so != null)
                  {
                    status.statusSensorAlarm = 1;
                    so(this, status);
                  }
                }
              }
              else if (sensorString.State == AlarmState.Off)
              {
                if (isSensorRaised)
                {
                  isSensorRaised = false;
                  // Оповещения о том, что датчик тревоги снят.
                  var so = sensorOff;
                  if (so != null)
                  {
                    status.statusSensorAlarm = 2;
                    so(this, status);
                  }
                }
              }
          }
          // Reached only after a poll that did not throw; a WebException waits 2.5 s instead, and
          // any other exception retries at once.
          Thread.Sleep(requestsSendingInterval);
        }
        catch (ThreadAbortException)
        {
          throw;
        }
        catch (Exception e)
        {
          if (IsAllowedToPublishException(e))
          {
            ExceptionManager.Publish(new CameraSensorSignalReceivingException(conString,e));
          }

          if (e is WebException)
          {
            Thread.Sleep(2500);
          }
        }
        finally
        {
          if (req != null)
          {
            // Aborting the request and closing the response here releases the connection whether
            // the poll succeeded or threw.
            req.Abort();
          }

          if (resp != null)
          {
            resp.Close();
          }
          // Clears the flag only when the listener stops, so a restart begins with no alarm raised.
          if (!isRunning)
            ClearAlarmStatus();
        }
      }
    }
    catch (ThreadAbortException) { }
    catch { }
  }
  
/// <summary>
/// Only whether a line matches is used; the channel, date and time groups are not read.
/// </summary>
private static Regex sensorAlarmRegex = new Regex(
      @"Alarm Type=SensorAlarm channel=(\d) date=(\d+)-(\d+)-(\d+) time=(\d+):(\d+):(\d+)");
  /// <summary>
  /// Парсит строку датчика
  /// </summary>
  /// <param name="sensorString">строка датчика.</param>
  private SensorString parseSensorString(string sensorString)
  {

    lock (this)
    {

      //предзаполнение результата
      SensorString result = new SensorString(0, AlarmState.Off);

      //если конфиг равен null или датчик выключен, то нечего и обрабатывать
      if (sensorConfig == null || (!sensorConfig.IsSensorOn))
        return result;

      MatchCollection alarmMatches = sensorAlarmRegex.Matches(sensorString);

      if (alarmMatches.Count > 0)
        result = new SensorString(0, AlarmState.On);
      return result;
    }

  }
  #endregion

  #region Constructors

  public SensorAlarmListener(ConString conString, IRequestTimeout requestTimeout,
    BSeriesSensorConfig sensorConfig, int requestsSendingInterval = 500)
    : base(conString, requestTimeout)
  {
    this.sensorConfig = sensorConfig;
    this.requestsSendingInterval = requestsSendingInterval;

  }

  #endregion
}

internal struct SensorString
{
  public int NumberSensor;
  public AlarmState State;

  public SensorString(int numberSensor, AlarmState state)
  {
    NumberSensor = numberSensor;
    State = state;
  }
}
}
