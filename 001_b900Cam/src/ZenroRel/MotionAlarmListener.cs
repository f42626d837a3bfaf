/*
 * Keeps one raw TCP connection to the camera's motion-state endpoint open, reads the lines it
 * streams, and turns each reading into events for subscribers. WorkerThread sends a single
 * keep-alive GET, splits each received chunk on newlines and hands every line to
 * parseMotionDetectionString, which checks detector=level pairs against the thresholds in
 * MotionDetectorConfig. Every parsed reading goes to MotionDetectorSignalGet, and the readings
 * from one line share a packet number. isDetectionRaised tracks the On/Off edge, so
 * MotionDetectionOn and MotionDetectionOff fire only when the state changes. The config property,
 * the parser and the event accessors all lock this instance, so a config swap waits for any line
 * being parsed.
 */
using System;
using System.Collections.Generic;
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
/// <summary>
/// Класс тревоги на заданные детекторы.
/// </summary>
public class MotionAlarmListener : AlarmListener
{
  #region Fields

  /// <summary>
  /// Edge flag: set when an On reading arrives while it is clear, cleared by an Off reading while
  /// it is set, and reset by ClearAlarmStatus after every pass of the connection loop.
  /// </summary>
  private bool isDetectionRaised;
  private MotionDetectorConfig motionDetectorConfig;
  /// <summary>
  /// Stamped on every MotionDetectorPacket; all readings from one line share a value, and it
  /// restarts at 0 once it reaches Int64.MaxValue - 1.
  /// </summary>
  private Int64 packetNumber;
  /// <summary>
  /// Counts consecutive zero-byte reads on the current socket; any data resets it, and it also
  /// resets when it reaches 100.
  /// </summary>
  private int attemptReceiveData;
  #endregion

  #region Events

  private AlarmEventHandler motionDetectionOn;

  public event AlarmEventHandler MotionDetectionOn
  {
    [MethodImpl(MethodImplOptions.Synchronized)]
    add
    {
      // Removing before adding means a handler subscribed twice is still called only once; the
      // Synchronized attribute locks this instance, the same monitor the config property and the
      // parser use.
      motionDetectionOn -= value;
      motionDetectionOn += value;
    }
    [MethodImpl(MethodImplOptions.Synchronized)]
    remove { motionDetectionOn -= value; }
  }


  private AlarmEventHandler motionDetectionOff;

  public event AlarmEventHandler MotionDetectionOff
  {
    [MethodImpl(MethodImplOptions.Synchronized)]
    add
    {
      motionDetectionOff -= value;
      motionDetectionOff += value;
    }
    [MethodImpl(MethodImplOptions.Synchronized)]
    remove { motionDetectionOff -= value; }
  }
  private AlarmEventHandler motionDetectorSignalGet;

  public event AlarmEventHandler MotionDetectorSignalGet
  {
    [MethodImpl(MethodImplOptions.Synchronized)]
    add
    {
      motionDetectorSignalGet -= value;
      motionDetectorSignalGet += value;
    }
    [MethodImpl(MethodImplOptions.Synchronized)]
    remove { motionDetectorSignalGet -= value; }
  }

  #endregion

  #region Properties

  // Отображает, система тревоги принимает сигнал от детектора.
  //true-да; false-нет.
  public bool IsDetectionRaised
  {
    get { return isDetectionRaised; }
  }
 
/// <summary>
/// Конфигурация детектора движения.
/// </summary>
  public MotionDetectorConfig MotionDetectorConfig
  {
    get
    {
      // Shares its lock with parseMotionDetectionString, so a new config never replaces the old
      // one while a line is being matched.
      lock (this)
        return motionDetectorConfig;
    }
    set
    {
      lock (this)
        motionDetectorConfig = value;
    }
  }


  #endregion

  #region Worker Method

  protected void ClearAlarmStatus()
  {
    // Resets the edge without raising MotionDetectionOff, so after a reconnect the next On reading
    // fires MotionDetectionOn again.
    isDetectionRaised = false;
  }

  protected override void WorkerThread()
  {
    try
    {
      int bufferSize = 1024;
      var buffer = new byte[bufferSize];
      Int32 bytesRead = 0;
      while (isRunning)
      {
        try
        {
          var request = "GET /cgi-bin/motiondetectionstate_cgi HTTP/1.1\r\n";
          // Basic credentials are login:password taken as Encoding.Default bytes and
          // Base64-encoded; the final blank line (\r\n\r\n) ends the header block.
          request += "Authorization: Basic " + Convert.ToBase64String(Encoding.Default.GetBytes(conString.login + ":" + conString.password)) + "\r\n";
          request += "Host: " + conString.ip + "\r\n";
          request += "Connection: Keep-Alive\r\n\r\n";
          using (var socket = new Socket(AddressFamily.InterNetwork, SocketType.Stream, ProtocolType.Tcp))
          {
            // The receive timeout is looked up per camera IP; a Receive that times out throws,
            // which sends control to the catch below and, after 2.5 s, to a fresh connection.
            socket.ReceiveTimeout = requestTimeout.GetRequestTimeoutByIP(conString.ip);
            socket.Connect(new IPEndPoint(IPAddress.Parse(conString.ip), (int) conString.HttpPort));
            var _request = Encoding.UTF8.GetBytes(request);
            socket.Send(_request, _request.Length, SocketFlags.None);
            while (isRunning)
            {
              // A zero-byte read is retried after 100 ms; 100 such reads in a row (about 10 s of
              // sleeping) break the loop, so the outer loop opens a new socket and resends the
              // request.
              bytesRead = socket.Receive(buffer, 0, bufferSize, SocketFlags.None);
              if (bytesRead == 0)
              {
                ++attemptReceiveData;
                if (attemptReceiveData >= 100) // сокет "мёртв", переоткрываем его
                {
                  attemptReceiveData = 0;
                  break;

                }
                else
                {
                  Thread.Sleep(100);
                  continue;
                }
              }
              attemptReceiveData = 0;
              String s = Encoding.UTF8.GetString(buffer, 0, bytesRead);
              // Each line is handled on its own; a line with no detector=level pair yields an
              // empty array and is skipped.
              var ss = s.Split('\n');

              foreach (var sm in ss)
              {
                if (!isRunning)
                  break;
                var motionArray = parseMotionDetectionString(sm);
                if (motionArray.Length == 0)
                  continue;
                // оповещения о наличии данных (текущего уровня тревоги)
                var mgs = motionDetectorSignalGet;
                if (mgs != null)
                {
                  // Example: once a batch has been stamped with MaxValue - 2, the counter reaches
                  // MaxValue - 1, and the next batch is stamped 0.
                  if (packetNumber == Int64.MaxValue - 1)
                    packetNumber = 0;// на случай firm слетит
                  foreach (var ms in motionArray)
                  {
                    var mdp = new MotionDetectorPacket(packetNumber, ms.NumberDetector, ms.Level);
                    mgs(this, mdp);
                  }
                  ++packetNumber;
                }


                //Заполняем структуру статуса.
                ALARM_STATUS_OUTPUT status = new ALARM_STATUS_OUTPUT();
                DateTime t = DateTime.Now;
                // Only the low four bits of the year are kept, e.g. 2024 is 0x7E8 and gives 8; the
                // week field shifts DayOfWeek down by one, so Monday gives 0.
                status.year = (byte) (t.Year & 0xF);
                status.month = (byte) t.Month;
                status.week = (byte) (t.DayOfWeek - 1);
                status.day = (byte) t.Day;
                status.hour = (byte) t.Hour;
                status.minute = (byte) t.Minute;
                status.second = (byte) t.Second;
                foreach (var ms in motionArray)
                {
                  // A line causes at most one transition: the first reading that changes the edge
                  // updates isDetectionRaised and ends the loop, even when no handler is
                  // subscribed. Example: with the flag clear, readings Off, On, On fire a single
                  // MotionDetectionOn carrying status 1.
                  if (ms.State == AlarmState.On && !isDetectionRaised)
                  {
                    isDetectionRaised = true;
                    // Оповещения о начале движения.
                    var md = motionDetectionOn;
                    if (md == null)
                      break;
                    status.statusMotionAlarm = 1;
                    md(this, status);
                    break;
                  }
                  // While the flag is raised, On readings pass through, and any Off detector in
                  // the line clears it and fires MotionDetectionOff with status 2, even if another
                  // detector in the same line is On.
                  if (ms.State == AlarmState.Off && isDetectionRaised)
                  {
                    isDetectionRaised = false;
                    // Оповещения о том, что движение окончено
                    var md = motionDetectionOff;
                    if (md == null)
                      break;
                    status.statusMotionAlarm = 2;
                    md(this, status);
                    break;
                  }
                }
              }
            }
          }
        }
        catch (ThreadAbortException)
        {
          // Rethrown so that a thread abort reaches the outer handler and ends the worker instead
          // of being retried.
          throw;
        }
        catch (Exception exc)
        {
          // IsAllowedToPublishException decides whether the error is published; the 2.5 s sleep
          // happens either way and spaces out reconnect attempts.
          if (IsAllowedToPublishException(exc))
          {
            ExceptionManager.Publish(new CameraMotionDetectionSignalReceivingException(conString, exc));
          }

          Thread.Sleep(2500);
        }
        finally
        {
          // Runs after every connection ends, normally or by error, so a new connection starts
          // with the edge clear.
          ClearAlarmStatus();
        }
      }
    }
    catch (ThreadAbortException) { }
    catch { }
  }

  /// <summary>
  /// Matches pairs such as "2=75": group 1 is the detector index and group 2 a level of up to three
  /// digits.
  /// </summary>
  private static Regex motionAlarmRegex = new Regex(@"(\d+)=(\d{1,3})");

  /// <summary>
  /// Парсит строку уровня тревоги
  /// </summary>
  /// <param name="motionDetectionString">строка уровня тревоги</param>
  private MotionString[] parseMotionDetectionString(string motionDetectionString)
  {

    // Holding the lock keeps the config and its area list unchanged for the whole line.
    lock (this)
    {

      //создаю результат
      List<MotionString> result = new List<MotionString>();

      //если конфиг равен null или детектор выключен, то нечего и обрабатывать
      if (motionDetectorConfig == null || (!motionDetectorConfig.IsDetectorOn) ||
          motionDetectorConfig.MonitoredAreas == null || motionDetectorConfig.MonitoredAreas.Count == 0)
        return result.ToArray();
      List<MonitoredArea> monitoredAreas = motionDetectorConfig.MonitoredAreas;

      MatchCollection alarmMatches = motionAlarmRegex.Matches(motionDetectionString);

      //цикл по детекторам
      foreach (Match alarmMatch in alarmMatches)
      {
        //номер детектора                
        Int32 num = Convert.ToInt32(alarmMatch.Groups[1].Value);
        //уровень тревоги
        Int32 alarmLevel = Convert.ToInt32(alarmMatch.Groups[2].Value);

        AlarmState detState = AlarmState.Off;

        // Detector numbers index MonitoredAreas directly; any number beyond the end of the list is
        // dropped.
        if (num >= monitoredAreas.Count)
          continue;

        //если пришла тревога - запомним уровень срабатывания   
        if (alarmLevel > monitoredAreas[num].Threshold)
          detState = AlarmState.On;
        var ms = new MotionString(num, alarmLevel, detState);
        result.Add(ms);
      }
      return result.ToArray();
    }

  }
  #endregion

  #region Constructors

  public MotionAlarmListener(ConString conString, IRequestTimeout requestTimeout, MotionDetectorConfig motionDetectorConfig)
    : base(conString, requestTimeout)
  {
    // The config may be null; the parser then returns no readings, so no events fire until
    // MotionDetectorConfig is set.
    this.motionDetectorConfig = motionDetectorConfig;

  }
  #endregion
}
// структура для передачи данных о том, что детектор генерит тревогу
internal struct MotionString
{
  /// <summary>
  /// Номер детектора(0-3).
  /// </summary>
  public int NumberDetector;
  /// <summary>
  /// Уровень детектора.
  /// </summary>
  public int Level;
  /// <summary>
  /// Состояние тревоги.
  /// </summary>
  public AlarmState State;

  public MotionString(int numberDetector, int detectionLevel, AlarmState detectiorState)
  {
    NumberDetector = numberDetector;
    Level = detectionLevel;
    State = detectiorState;
  }

}
}
