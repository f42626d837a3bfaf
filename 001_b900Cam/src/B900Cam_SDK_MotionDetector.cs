/*
 * Reads and writes a camera channel's motion-detector settings, translating between the shared
 * MotionDetectorConfig model and three device formats. Devices at or above
 * DVS_MACHINE_TYPE_B900_BEGIN, and B441 units with more than five channels, use the HTTP
 * motion_cgi endpoint through the ByAPI pair of methods. Other devices use the ExecNetClient SDK
 * calls, where IsNewModel chooses between a rectangle-based structure and a bitmask-grid
 * structure. Both the getter and the setter check securityLevel first. If status is not Connected
 * they open a temporary connection and close it in finally, so a caller's existing session stays
 * open. GetDetectedAreas turns the bitmask grid into rectangles for the getter, and
 * GetCopyForChannel clones the camera for another channel.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using System.Drawing;
using System.Text.RegularExpressions;
using Peldatro.Camera;
using Peldatro.WebSourceView;
using Peldatro.MotionDetection;
using Peldatro.BSeries.CamSettings;
using System.Net;
using VideoSource;
using Schedule;

namespace b900Cam
{
  public partial class B900Cam : BSeriesBaseCamera
  {
    #region IAMCamera Members

    #region Функции работы с камерой (получение / сохранение параметров)

    /// <summary>
    /// Получение конфигурации датчика движения (реализация)
    /// </summary>
    /// <returns>Описание конфигурации датчика движения</returns>
    /// <exception cref="PermissionRestrictionException">Не хватает прав на выполнение метода</exception>
    public override MotionDetectorConfig GetMotionDetectorConfig()
    {
      // проверка прав
      if (securityLevel == UserSecurityLevelType.Undefined)
        securityLevel = GetUserSecurityLevel();
      // securityLevel is fetched once and cached; any level below Operator is rejected before a
      // connection is opened.
      if (securityLevel < UserSecurityLevelType.Operator)
        throw new PermissionRestrictionException(_conString);
      // локальные переменные
      MotionDetectorConfig mdc = null;
      // Records whether this call opened the connection, so the finally block disconnects only a
      // connection it opened and leaves a caller's session alone.
      bool _isTempLogon = false;
      // Starts as no error, so the HTTP branch, which never sets res, reaches the successful
      // return below.
      HHERR_CODE res = HHERR_CODE.ERR_NOERROR;
      // если текущее соединение было разорвано - связаться с камерой
      if (status != ConStatus.Connected)
      {
        // A failed connect is reported as a reception error at once, and no device call is tried.
        res = Connect();
        if (res != HHERR_CODE.ERR_NOERROR)
          throw new CameraParamsReceptionException(conString, "MotionDetectorConfig", "");
        // получен временный коннект
        _isTempLogon = true;
      }
      // если указатель на коннект не получен - выход
      if (_hLogon == IntPtr.Zero)
        throw new CameraParamsReceptionException(conString, "MotionDetectorConfig", "");
      try
      {
        // прочитано конфигурация детектора движения
        if (chineseDeviceType >= VideoSource.DVS_MACHINE_TYPE.DVS_MACHINE_TYPE_B900_BEGIN
          || (chineseDeviceType==DVS_MACHINE_TYPE.DVS_MACHINE_TYPE_B441 && channelNum>5))
        {
          // The HTTP path builds its own config and throws on failure, so res stays ERR_NOERROR
          // here.
          mdc = GetMotionDetectorConfigByAPI();
        }
        else
        {
          if (IsNewModel)
          { 
            // Capabilities for the rectangle-based model: one sensitivity and one alarm delay for
            // all areas, no threshold, and at most 4 non-overlapping areas in a 704 by 576
            // coordinate space, with sensitivity moving in steps of 25.
            mdc = new MotionDetectorConfig();
            mdc.IsAlarmDelayShared = true;
            mdc.IsSensitivityShared = true;
              mdc.IsThresholdShared = false;
              mdc.IsThresholdEnabled = false;
              mdc.MonitoredAreaMaxCount = 4;
            mdc.IsAreaIntersectPossible = false;
            mdc.MonitoredRowCount = 576;
            mdc.MonitoredColumnCount = 704;                   
            mdc.SensetivityStep = 25;

            DVS_Parameter_New dvsParams = new DVS_Parameter_New();
            // Fetches the whole device configuration, of which only this channel's motion entry is
            // used. Any other result skips the block and leaves res set, so the method throws with
            // that code after disconnecting.
            res = ExecNetClient.HHNET_GetServerConfig_New<DVS_Parameter_New>(_hLogon, HHCMD_NET.CMD_GET_DVS_CFG, out dvsParams);
            if (res == HHERR_CODE.ERR_NOERROR)
            {
              // выбран параметр work.config.net.sysVideoMotion на текщем канале            
              VIDEOMOTION_CONFIG_NEW sysVideoMotion = dvsParams.sysVideoMotion[conString.channel];
              int detectLevel = sysVideoMotion.DetectLevel;
              int autoClearTime = sysVideoMotion.stAlarmLink.AutoClearTime;
              mdc.DetectorOnOff = Convert.ToBoolean(sysVideoMotion.DetectOpen);
              // Schedule slot i, from 1 up to MONITORED_PERIODS_COUNT minus 2, is read from device
              // table entry i + 1; for example, slot 1 comes from entry 2. Slots 0 and 7 are
              // filled after the loop. Hour and minute come from the entry and the rest of each
              // DateTime is constant, so only hour and minute carry meaning, and only they are
              // written back by the setter.
              for (int i = 1; i < MotionDetectorConfig.MONITORED_PERIODS_COUNT - 1; i++)
              {
                MotionDetectorDaySchedule daySchedule = 
                  (MotionDetectorDaySchedule)mdc.WeeklySchedule[i];
                daySchedule.DayOfWeek = i;
                daySchedule.IsUsed = Convert.ToBoolean(sysVideoMotion.tSchTable1[i + 1].bDetectOpen);
                daySchedule.BeginTime = new DateTime(2000, 1, 1,
                  sysVideoMotion.tSchTable1[i + 1].nBgnHour, sysVideoMotion.tSchTable1[i + 1].nBgnMinute, 1);
                daySchedule.EndTime = new DateTime(2000, 1, 1,
                  sysVideoMotion.tSchTable1[i + 1].nEndHour, sysVideoMotion.tSchTable1[i + 1].nEndMinute, 1);
                mdc.WeeklySchedule[i] = daySchedule;
              }

              // Slot 0 is read straight from table entry 0.
              int j = 0;
              {
                MotionDetectorDaySchedule daySchedule =
                  (MotionDetectorDaySchedule)mdc.WeeklySchedule[j];
                daySchedule.DayOfWeek = j;
                daySchedule.IsUsed = Convert.ToBoolean(sysVideoMotion.tSchTable1[j].bDetectOpen);
                daySchedule.BeginTime = new DateTime(2000, 1, 1,
                  sysVideoMotion.tSchTable1[j].nBgnHour, sysVideoMotion.tSchTable1[j].nBgnMinute, 1);
                daySchedule.EndTime = new DateTime(2000, 1, 1,
                  sysVideoMotion.tSchTable1[j].nEndHour, sysVideoMotion.tSchTable1[j].nEndMinute, 1);
                mdc.WeeklySchedule[j] = daySchedule;
              }
              {
                // Slot 7 is filled from table entry 1, the one entry the loop never reads; the
                // setter writes slot 7 back to the same entry.
                int k = 7;
                MotionDetectorDaySchedule daySchedule =
                  (MotionDetectorDaySchedule)mdc.WeeklySchedule[k];
                daySchedule.DayOfWeek = k;
                daySchedule.IsUsed = Convert.ToBoolean(sysVideoMotion.tSchTable1[1].bDetectOpen);
                daySchedule.BeginTime = new DateTime(2000, 1, 1,
                  sysVideoMotion.tSchTable1[1].nBgnHour, sysVideoMotion.tSchTable1[1].nBgnMinute, 1);
                daySchedule.EndTime = new DateTime(2000, 1, 1,
                  sysVideoMotion.tSchTable1[1].nEndHour, sysVideoMotion.tSchTable1[1].nEndMinute, 1);
                mdc.WeeklySchedule[k] = daySchedule;
              }

              // Each device rectangle gets the shared alarm delay and sensitivity of the channel.
              foreach (var area in sysVideoMotion.DetectArea)
              {
                MonitoredArea detectedArea = new MonitoredArea();
                detectedArea.Bounds = new Rectangle(area.X, area.Y, area.W, area.H);
                // The alarm delay is raised to at least 5: an AutoClearTime of 2 gives 5, and 10
                // stays 10.
                detectedArea.AlarmDelay = autoClearTime < 5 ? 5 : autoClearTime;
                // The device level is scaled by the 25-point step and capped at 100; for example,
                // level 3 gives 75, and level 5 gives 125, which is cut to 100.
                detectedArea.Sensitivity = detectLevel*25;
                if (detectedArea.Sensitivity > 100)
                  detectedArea.Sensitivity = 100;
                // Only areas whose IsBoundSquare is true are kept. The loop stops once
                // MonitoredAreaMaxCount areas are collected, so any further device areas are
                // dropped.
                if (detectedArea.IsBoundSquare)
                  mdc.MonitoredAreas.Add(detectedArea);
                if (mdc.MonitoredAreas.Count == mdc.MonitoredAreaMaxCount)
                  break;
              }
            }
          }
          else
          {
            // Capabilities for the grid model: the same shared sensitivity and delay, but areas
            // live on a cell grid of 22 columns and 18 rows, and sensitivity moves in steps of 5.
            mdc = new MotionDetectorConfig();
            mdc.IsAlarmDelayShared = true;
            mdc.IsSensitivityShared = true;
              mdc.IsThresholdShared = false;
              mdc.IsThresholdEnabled = false;
              mdc.MonitoredAreaMaxCount = 4;
            mdc.IsAreaIntersectPossible = false;
            mdc.MonitoredRowCount = 18;
            mdc.MonitoredColumnCount = 22;
            mdc.SensetivityStep = 5;

            object obj = null;
            // The grid model returns the parameter block as an object, which is cast below to
            // DVS_Parameter. The channel is passed to the call and is also used to index
            // sysVideoMotion.
            res = ExecNetClient.HHNET_GetServerConfig(_hLogon, HHCMD_NET.CMD_GET_ALL_PARAMETER, conString.channel, out obj);
            if (res == HHERR_CODE.ERR_NOERROR)
            {
              // выбран параметр work.config.net.sysVideoMotion на текщем канале            
              DVS_Parameter work = (DVS_Parameter)obj;
              VIDEO_MOTION_CONFIG sysVideoMotion = work.sysVideoMotion[conString.channel];
              int detectLevel = sysVideoMotion.DetectLevel;
              int autoClearTime = sysVideoMotion.AutoClearTime;
              mdc.DetectorOnOff = Convert.ToBoolean(sysVideoMotion.DetectOpen);
              // Uses the same slot-to-entry mapping as the rectangle model: slot i from entry i +
              // 1, slot 0 from entry 0 and slot 7 from entry 1.
              for (int i = 1; i < MotionDetectorConfig.MONITORED_PERIODS_COUNT - 1; i++)
              {
                MotionDetectorDaySchedule daySchedule =
                  (MotionDetectorDaySchedule)mdc.WeeklySchedule[i];
                daySchedule.DayOfWeek = i;
                daySchedule.IsUsed = Convert.ToBoolean(sysVideoMotion.tSchTable[i + 1].bDetectOpen);
                daySchedule.BeginTime = new DateTime(2000, 1, 1,
                  sysVideoMotion.tSchTable[i + 1].nBgnHour, sysVideoMotion.tSchTable[i + 1].nBgnMinute, 1);
                daySchedule.EndTime = new DateTime(2000, 1, 1,
                  sysVideoMotion.tSchTable[i + 1].nEndHour, sysVideoMotion.tSchTable[i + 1].nEndMinute, 1);
                mdc.WeeklySchedule[i] = daySchedule;
              }

              int j = 0;
              {
                MotionDetectorDaySchedule daySchedule =
                  (MotionDetectorDaySchedule)mdc.WeeklySchedule[j];
                daySchedule.DayOfWeek = j;
                daySchedule.IsUsed = Convert.ToBoolean(sysVideoMotion.tSchTable[j].bDetectOpen);
                daySchedule.BeginTime = new DateTime(2000, 1, 1,
                  sysVideoMotion.tSchTable[j].nBgnHour, sysVideoMotion.tSchTable[j].nBgnMinute, 1);
                daySchedule.EndTime = new DateTime(2000, 1, 1,
                  sysVideoMotion.tSchTable[j].nEndHour, sysVideoMotion.tSchTable[j].nEndMinute, 1);
                mdc.WeeklySchedule[j] = daySchedule;
              }
              {
                int k = 7;
                MotionDetectorDaySchedule daySchedule =
                  (MotionDetectorDaySchedule)mdc.WeeklySchedule[k];
                daySchedule.DayOfWeek = k;
                daySchedule.IsUsed = Convert.ToBoolean(sysVideoMotion.tSchTable[1].bDetectOpen);
                daySchedule.BeginTime = new DateTime(2000, 1, 1,
                  sysVideoMotion.tSchTable[1].nBgnHour, sysVideoMotion.tSchTable[1].nBgnMinute, 1);
                daySchedule.EndTime = new DateTime(2000, 1, 1,
                  sysVideoMotion.tSchTable[1].nEndHour, sysVideoMotion.tSchTable[1].nEndMinute, 1);
                mdc.WeeklySchedule[k] = daySchedule;
              }

              // DetectArea here is one bitmask int per grid row. GetDetectedAreas merges the set
              // cells into rectangles across 22 columns, and the loop still stops at
              // MonitoredAreaMaxCount.
              foreach (var area in GetDetectedAreas(sysVideoMotion.DetectArea, mdc.MonitoredColumnCount))
              {
                MonitoredArea detectedArea = new MonitoredArea();
                detectedArea.Bounds = area;
                detectedArea.AlarmDelay = autoClearTime < 5 ? 5 : autoClearTime;
                // Sensitivity is taken from DetectLevel without scaling, unlike the rectangle
                // model, and the setter writes it back unscaled.
                detectedArea.Sensitivity = detectLevel;
                mdc.MonitoredAreas.Add(detectedArea);
                if (mdc.MonitoredAreas.Count == mdc.MonitoredAreaMaxCount)
                  break;
              }
            }
          }
        }
        // Only the success case returns here. A device error code falls through to the throw
        // below, after the finally block has disconnected.
        if (res == HHERR_CODE.ERR_NOERROR)
          return mdc;
      }
      catch (System.Threading.ThreadAbortException tbe)
      {
        // ThreadAbortException is caught before the general handler so it is rethrown as is rather
        // than wrapped as a reception error.
        throw tbe;
      }
      catch (Exception exp)
      {
        // Any other failure, including cast or index errors on the device data, becomes a
        // CameraParamsReceptionException that carries the original exception.
        throw new CameraParamsReceptionException(conString, "MotionDetectorConfig", exp, "");
      }
      finally
      {
        if (_isTempLogon)
          Disconnect();
      }
      // Reached only when an SDK call returned an error code, and that code is put into the
      // message.
      if (res != HHERR_CODE.ERR_NOERROR)
        throw new CameraParamsReceptionException(conString, "MotionDetectorConfig. ErrorCode=" + res.ToString(), "");
      return null;
    }

    /// <summary>
    /// Получение конфигурации датчика движения с помощью http API камеры
    /// </summary>
    /// <returns>Описание конфигурации датчика движения</returns>
    public MotionDetectorConfig GetMotionDetectorConfigByAPI()
    {
      // инициализация обьекта конфигурации
      HttpWebRequest httpReq = null;
      CameraResponse response = null;
      // Settings whose keys are missing from the response keep the values assigned below or the
      // defaults of MotionDetectorConfig.
      MotionDetectorConfig mdc = new MotionDetectorConfig();
      try
      {
        // The CGI query carries the host, login, password and channel from _conString, with
        // action=get.
        string command = string.Format("http://{0}/cgi-bin/{1}?action={2}&user={3}&pwd={4}&channel={5}", 
          _conString.HttpHost, "motion_cgi", "get", _conString.login, _conString.password, _conString.channel);
        httpReq = HttpSource.GetWebRequest(command, _conString, true);
        response = new CameraResponse(httpReq, null, 0);
        // проверка валидности ответа (запрос не выполнен)
        if (response.ResponseCode != System.Net.HttpStatusCode.OK || response.BodyLinesStr.IndexOf("Request failed")>=0)
          throw new CameraParamsReceptionException(_conString, "Getting fail", "");
        //разбить ответ на группы - по одному слову
        Regex rgx = new Regex(@"(\w+)=(\w+)");
        // Lowercasing the body makes key lookups case-insensitive, which is why the keys below are
        // written in lower case. Each name=value pair made of word characters becomes one
        // Hashtable entry.
        MatchCollection matches = rgx.Matches(response.BodyLinesStr.ToLower());
        Hashtable ht = new Hashtable();
        foreach(Match m in matches)
        {
          string paramName = m.Groups[1].Value.ToString();
          string val = m.Groups[2].Value.ToString();
          // Hashtable.Add throws on a repeated key, and the catch below turns that into a
          // CameraParamsReceptionException.
          ht.Add(paramName, val);
        }

        // Fixed capabilities for the HTTP model: up to 4 areas in a 704 by 576 space, shared
        // sensitivity and alarm delay, a switchable schedule and no threshold.
        mdc.MonitoredAreaMaxCount = 4;
        mdc.MonitoredRowCount = 576;
        mdc.MonitoredColumnCount = 704;
        mdc.ScheduleOnOff = true;
        mdc.IsScheduleEnabled = true;
        mdc.IsThresholdEnabled = false;
        mdc.IsSensitivityShared = true;
        mdc.IsAlarmDelayShared = true;
        mdc.IsAreaIntersectPossible = false;

        string key = string.Empty;
        // This default is used when the response has no sensitivity key.
        int sensitivity = 1;
        DateTime bt = new DateTime(2000, 1, 1);
        DateTime et = new DateTime(2000, 1, 1);
        bool ts = false;
        // детектор движения
        key = "motionswitch";
        // The detector counts as on only when the value is "open"; any other value turns it off.
        if (ht.Contains(key))
          mdc.DetectorOnOff = ht[key].ToString() == "open";
        // чувствительность
        key = "sensitivity";
        // The device value is converted as (value - 1) * 25; for example, 3 gives 50.
        // SetMotionDetectorConfigByAPI applies the inverse.
        if (ht.Contains(key))
          sensitivity = (Convert.ToInt32(ht[key].ToString()) - 1) * 25;
        // расписание
        key = "time1_bgnminute";
        // Begin and end times are built by adding minutes and hours to a midnight DateTime; for
        // example, bgnhour 8 and bgnminute 30 give 08:30. A missing key adds nothing.
        if (ht.Contains(key))
          bt = bt.AddMinutes(Convert.ToInt32(ht[key].ToString()));
        key = "time1_bgnhour";
        if (ht.Contains(key))
          bt = bt.AddHours(Convert.ToInt32(ht[key].ToString()));
        key = "time1_endminute";
        if (ht.Contains(key))
          et = et.AddMinutes(Convert.ToInt32(ht[key].ToString()));
        key = "time1_endhour";
        if (ht.Contains(key))
          et = et.AddHours(Convert.ToInt32(ht[key].ToString()));
        key = "time1switch";
        if (ht.Contains(key))
          ts = (ht[key].ToString() == "open");

        // The weekly schedule is replaced by a single entry under key 0, because the endpoint
        // exposes one time window. The setter reads only that entry.
        mdc.WeeklySchedule = new Dictionary<int, ScheduleTask>(1);
        mdc.WeeklySchedule[0] = new MotionDetectorDaySchedule(0, bt, et) { IsUsed = ts };
        // разбить строку с зонами детектирования
        for (int i = 0; i < mdc.MonitoredAreaMaxCount; i++)
        {
          // Each of the up to 4 area slots is rebuilt from its detectarea x, y, w and h keys, and
          // any missing key leaves that field at 0.
          Rectangle cfgDetArea = new Rectangle();
          key = string.Format("detectarea{0}_x", i);
          if (ht.Contains(key))
            cfgDetArea.X = Convert.ToInt32(ht[key].ToString());
          key = string.Format("detectarea{0}_y", i);
          if (ht.Contains(key))
            cfgDetArea.Y = Convert.ToInt32(ht[key].ToString());
          key = string.Format("detectarea{0}_w", i);
          if (ht.Contains(key))
            cfgDetArea.Width = Convert.ToInt32(ht[key].ToString());
          key = string.Format("detectarea{0}_h", i);
          if (ht.Contains(key))
            cfgDetArea.Height = Convert.ToInt32(ht[key].ToString());
          // если прямоугольник корректный - добавить в коллекцию
          if (cfgDetArea.Height != 0 && cfgDetArea.Width != 0)
          {
            // Slots with zero width or height never reach this point. That is how the zero-filled
            // unused slots written by the setter drop out when the config is read back.
            MonitoredArea cfgArea = new MonitoredArea();
            cfgArea.Bounds = cfgDetArea;
            cfgArea.IsEnabled = true;
            // The response carries no delay, so the alarm delay comes from
            // ProgramMotionDetectionDelay, with 5 as the lowest value.
            cfgArea.AlarmDelay = ProgramMotionDetectionDelay < 5 ? 5 : ProgramMotionDetectionDelay;
            cfgArea.Sensitivity = sensitivity;
            mdc.MonitoredAreas.Add(cfgArea);
          }
        }
       
      }
      catch (System.Threading.ThreadAbortException)
      { }
      catch (Exception exc)
      {
        // Aborts the pending request before the error is wrapped and rethrown.
        if (httpReq != null)
          httpReq.Abort(response);
        throw new CameraParamsReceptionException(conString, "GetMotionDetectorConfigByAPI", exc, "");
      }
      // сформированная конфигурация
      return mdc;
    }

    /// <summary>
    /// Перевод данных в формат области детектирования
    /// </summary>
    /// <param name="areasFromCamera">Данные из аппаратной конфигурации</param>
    /// <param name="columnCount">Количество детекторов в одной строке</param>
    /// <returns>Данные в формате области детектирования</returns>
    private List<Rectangle> GetDetectedAreas(int[] areasFromCamera, int columnCount)
    {
      // Holds the final rectangles after rows have been stacked vertically.
      List<Rectangle> ret = new List<Rectangle>();
      // Holds horizontal runs of set cells, one rectangle of height 1 per run, added in row order.
      List<Rectangle> rows = new List<Rectangle>();
      int rowNum = 0;
      // получить строки из целых чисел
      foreach (int data in areasFromCamera)
      {
        // Bit i of the row's int, counting from the lowest bit, is grid column i. Because the
        // BitArray holds 32 bits, columnCount must not exceed 32.
        System.Collections.BitArray bits = new System.Collections.BitArray(new int[] { data });
        for (int i = 0; i < columnCount; i++)
        {          
          if (bits[i])
          {
            // A set cell starts as a 1 by 1 rectangle at its column and row.
            Rectangle detected = new Rectangle(i, rowNum, 1, 1);
            int unionIndex = -1;
            // найти строку в который текущие клетки смежные
            for (int j = 0; j < rows.Count; j++)
            {
              // A run on the same row that ends exactly where this cell begins is extended;
              // otherwise the cell starts a new run. Scanning left to right, bits 2, 3 and 4 set
              // give one run (2, row, 3, 1).
              if (rows[j].Y == rowNum && rows[j].Right == detected.Left)
              {
                unionIndex = j;
                break;
              }
            }
            if (unionIndex == -1)
            {
              rows.Add(detected);
            }
            else
            {
              rows[unionIndex] = Rectangle.Union(rows[unionIndex], detected);
            }
          }
        }
        // Each int is one row, so the row index advances whether or not any bit was set.
        rowNum++;
      }
      // проверить каждый прямоугольник на соответствие условиям
      // - вышина прямогольника = 1
      // - сдвиг по 'y' от предыдущего = 1
      // - ширина прямоугольника соответствует ширине предыдущего
      // - позиция по 'х' соответствует позиции предыдущего
      foreach (Rectangle row in rows)
      {
        // A run is stacked onto an earlier rectangle only if it starts on that rectangle's bottom
        // edge and has the same left and right edges. For example, rows 0 and 1 both holding 28
        // give runs (2,0,3,1) and (2,1,3,1), which merge into (2,0,3,2). Runs of different widths
        // stay separate rectangles.
        int unionIndex = -1;
        for (int j = 0; j < ret.Count; j++)
        {
          if (row.Top == ret[j].Bottom)
          {
            if (row.Left == ret[j].Left)
            {
              if (row.Right == ret[j].Right)
              {
                unionIndex = j;
                break;
              }
            }
          }
        }
        if (unionIndex == -1)
        {
          // Because runs arrive top to bottom, a newly added rectangle can keep growing downward
          // as matching runs follow.
          ret.Add(row);
        }
        else
        {
          ret[unionIndex] = Rectangle.Union(ret[unionIndex], row);
        }
      }
      // итоговый результат
      return ret;
    }

    /// <summary>
    /// Формирование конфигурации датчика движения (реализация)
    /// </summary>
    /// <param name="config">Описание конфигурации датчика движения</param>
    /// <exception cref="PermissionRestrictionException">Не хватает прав на выполнение метода</exception>
    public override void SetMotionDetectorConfig(MotionDetectorConfig config)
    {
      // проверка прав
      if (securityLevel == UserSecurityLevelType.Undefined)
        securityLevel = GetUserSecurityLevel();
      // Uses the same cached permission check as the getter.
      if (securityLevel < UserSecurityLevelType.Operator)
        throw new PermissionRestrictionException(_conString);
      // Set before the try block so that finally disconnects only a connection this call opened.
      bool _isTempLogon = false;
      if (this.status != ConStatus.Connected)
      {
        // A failed connect throws at once, before the handle is checked and before any disconnect.
        if (this.Connect() != VideoSource.HHERR_CODE.ERR_NOERROR)
          throw new CameraParamsSetException(this.conString, "MotionDetectorConfig");
        _isTempLogon = true;
      }
      if (_hLogon == IntPtr.Zero)
        throw new CameraParamsSetException(this.conString, "MotionDetectorConfig");
      VideoSource.HHERR_CODE res = VideoSource.HHERR_CODE.ERR_NOERROR;
      try
      {
          // Uses the same device split as the getter. The HTTP path throws on its own failure, and
          // the return below still runs the finally block.
          if (chineseDeviceType >= VideoSource.DVS_MACHINE_TYPE.DVS_MACHINE_TYPE_B900_BEGIN
          || (chineseDeviceType == DVS_MACHINE_TYPE.DVS_MACHINE_TYPE_B441 && channelNum > 5))
          {
            SetMotionDetectorConfigByAPI(config);
            return;
          }
          if (IsNewModel)
          {
              // The structure is built from scratch, so any field not assigned below is sent to
              // the device as zero.
              VIDEOMOTION_CONFIG_NEW sysVideoMotion = new VIDEOMOTION_CONFIG_NEW();
            // The schedule mapping is the inverse of the getter's: slot i goes to entry i + 1,
            // slot 0 to entry 0 and slot 7 to entry 1. WeeklySchedule must contain every one of
            // these keys, or the lookup throws and the catch reports a set error.
            sysVideoMotion.tSchTable1 = new TIME_SEGMENT_NEW[MotionDetectorConfig.MONITORED_PERIODS_COUNT];
            // The device structure holds 9 rectangles, and unused ones stay zero.
            sysVideoMotion.DetectArea = new AREA_RECT[9];

            for (int i = 1; i < MotionDetectorConfig.MONITORED_PERIODS_COUNT - 1; i++)
            {
              MotionDetectorDaySchedule daySchedule = (MotionDetectorDaySchedule)config.WeeklySchedule[i];
              sysVideoMotion.tSchTable1[i + 1].bDetectOpen = Convert.ToInt32(daySchedule.IsUsed);
              sysVideoMotion.tSchTable1[i + 1].nBgnHour = Convert.ToByte(daySchedule.BeginTime.Hour);
              sysVideoMotion.tSchTable1[i + 1].nBgnMinute = Convert.ToByte(daySchedule.BeginTime.Minute);
              sysVideoMotion.tSchTable1[i + 1].nEndHour = Convert.ToByte(daySchedule.EndTime.Hour);
              sysVideoMotion.tSchTable1[i + 1].nEndMinute = Convert.ToByte(daySchedule.EndTime.Minute);
            }
            int j = 0;
            {
              MotionDetectorDaySchedule daySchedule = (MotionDetectorDaySchedule)config.WeeklySchedule[j];
              sysVideoMotion.tSchTable1[j].bDetectOpen = Convert.ToInt32(daySchedule.IsUsed);
              sysVideoMotion.tSchTable1[j].nBgnHour = Convert.ToByte(daySchedule.BeginTime.Hour);
              sysVideoMotion.tSchTable1[j].nBgnMinute = Convert.ToByte(daySchedule.BeginTime.Minute);
              sysVideoMotion.tSchTable1[j].nEndHour = Convert.ToByte(daySchedule.EndTime.Hour);
              sysVideoMotion.tSchTable1[j].nEndMinute = Convert.ToByte(daySchedule.EndTime.Minute);
            }
            {
              int k = 7;
              MotionDetectorDaySchedule daySchedule =(MotionDetectorDaySchedule)config.WeeklySchedule[k];
              sysVideoMotion.tSchTable1[1].bDetectOpen = Convert.ToInt32(daySchedule.IsUsed);
              sysVideoMotion.tSchTable1[1].nBgnHour = Convert.ToByte(daySchedule.BeginTime.Hour);
              sysVideoMotion.tSchTable1[1].nBgnMinute = Convert.ToByte(daySchedule.BeginTime.Minute);
              sysVideoMotion.tSchTable1[1].nEndHour = Convert.ToByte(daySchedule.EndTime.Hour);
              sysVideoMotion.tSchTable1[1].nEndMinute = Convert.ToByte(daySchedule.EndTime.Minute);
            }
            // With no areas, both the level and the clear time are sent as 0.
            if (config.MonitoredAreas.Count == 0)
            {
              sysVideoMotion.DetectLevel = 0;
              sysVideoMotion.stAlarmLink.AutoClearTime = 0;
            }
            else
            {
              int index = -1;
              foreach (var area in config.MonitoredAreas)
              {
                // Each area fills the next rectangle slot. Level and clear time are shared, so the
                // values of the last area in the list are the ones sent.
                index++;
                sysVideoMotion.DetectArea[index].X = (short)area.Bounds.X;
                sysVideoMotion.DetectArea[index].Y = (short)area.Bounds.Y;
                sysVideoMotion.DetectArea[index].W = (short)area.Bounds.Width;
                sysVideoMotion.DetectArea[index].H = (short)area.Bounds.Height;
                // Sensitivity is divided by the 25-point step and rounded, and negative results
                // are clamped to 0; for example, 60 gives 2 and 70 gives 3. The getter multiplies
                // back, so 60 reads back as 50.
                sysVideoMotion.DetectLevel = ((int)Math.Round(area.Sensitivity / 25f, 0) > 0 ? (int)
                  Math.Round(area.Sensitivity / 25f, 0) : 0);
                sysVideoMotion.stAlarmLink.AutoClearTime = area.AlarmDelay;
                // Stores 5 minus the alarm delay in ProgramMotionDetectionDelay; for example, a
                // delay of 3 stores 2. The HTTP getter uses that field as its alarm delay.
                ProgramMotionDetectionDelay = (ushort)(5 - area.AlarmDelay);
              }
            }
            sysVideoMotion.DetectOpen = Convert.ToInt32(config.DetectorOnOff);
            // Only this channel's motion structure is sent, using CMD_SET_DVS_CFG.
            res = ExecNetClient.HHNET_SetServerConfig(this.hLogon, HHCMD_NET.CMD_SET_DVS_CFG, sysVideoMotion, (int)conString.channel);
          }
          else
          {
              VIDEO_MOTION_CONFIG sysVideoMotion = new VIDEO_MOTION_CONFIG();
            sysVideoMotion.tSchTable = new TIME_SEGMENT[MotionDetectorConfig.MONITORED_PERIODS_COUNT];
            // The 18 row masks are cleared so that each area's bits are added onto an empty grid.
            sysVideoMotion.DetectArea = new int[18];
            for (int i = 0; i < sysVideoMotion.DetectArea.Length; i++)
              sysVideoMotion.DetectArea[i] = 0;
            for (int i = 1; i < MotionDetectorConfig.MONITORED_PERIODS_COUNT - 1; i++)
            {
              MotionDetectorDaySchedule daySchedule = (MotionDetectorDaySchedule)config.WeeklySchedule[i];
              sysVideoMotion.tSchTable[i + 1].bDetectOpen = Convert.ToByte(daySchedule.IsUsed);
              sysVideoMotion.tSchTable[i + 1].nBgnHour = Convert.ToByte(daySchedule.BeginTime.Hour);
              sysVideoMotion.tSchTable[i + 1].nBgnMinute = Convert.ToByte(daySchedule.BeginTime.Minute);
              sysVideoMotion.tSchTable[i + 1].nEndHour = Convert.ToByte(daySchedule.EndTime.Hour);
              sysVideoMotion.tSchTable[i + 1].nEndMinute = Convert.ToByte(daySchedule.EndTime.Minute);
            }
            int j = 0;
            {
              MotionDetectorDaySchedule daySchedule = (MotionDetectorDaySchedule)config.WeeklySchedule[j];
              sysVideoMotion.tSchTable[j].bDetectOpen = Convert.ToByte(daySchedule.IsUsed);
              sysVideoMotion.tSchTable[j].nBgnHour = Convert.ToByte(daySchedule.BeginTime.Hour);
              sysVideoMotion.tSchTable[j].nBgnMinute = Convert.ToByte(daySchedule.BeginTime.Minute);
              sysVideoMotion.tSchTable[j].nEndHour = Convert.ToByte(daySchedule.EndTime.Hour);
              sysVideoMotion.tSchTable[j].nEndMinute = Convert.ToByte(daySchedule.EndTime.Minute);
            }
            {
              int k = 7;
              MotionDetectorDaySchedule daySchedule = (MotionDetectorDaySchedule)config.WeeklySchedule[k];
              sysVideoMotion.tSchTable[1].bDetectOpen = Convert.ToByte(daySchedule.IsUsed);
              sysVideoMotion.tSchTable[1].nBgnHour = Convert.ToByte(daySchedule.BeginTime.Hour);
              sysVideoMotion.tSchTable[1].nBgnMinute = Convert.ToByte(daySchedule.BeginTime.Minute);
              sysVideoMotion.tSchTable[1].nEndHour = Convert.ToByte(daySchedule.EndTime.Hour);
              sysVideoMotion.tSchTable[1].nEndMinute = Convert.ToByte(daySchedule.EndTime.Minute);
            }
            if (config.MonitoredAreas.Count == 0)
            {
              sysVideoMotion.DetectLevel = 0;
              sysVideoMotion.AutoClearTime = 0;
            }
            else
            {
              foreach (var area in config.MonitoredAreas)
              {
                // Each grid row the area covers is loaded, has the area's cells set, and is stored
                // back. Bits set by earlier areas are kept, so the areas are combined with OR. For
                // example, area (2,1,3,2) sets bits 2, 3 and 4 in rows 1 and 2, giving 28 in each.
                // A row index past 17 throws and is reported as a set error.
                for (int ry = area.Bounds.Top; ry < area.Bounds.Bottom; ry++)
                {
                  var bits = new System.Collections.Specialized.BitVector32(sysVideoMotion.DetectArea[ry]);
                  // The first mask is bit 0, and each CreateMask(section) call moves to the next
                  // higher bit, so rx walks the bit positions in step with the grid columns.
                  var section = System.Collections.Specialized.BitVector32.CreateMask();
                  for (int rx = 0; rx < area.Bounds.Right; rx++)
                  {
                    if (area.Bounds.IntersectsWith(new Rectangle(rx, ry, 1, 1)))
                    {
                      bits[section] = true;
                    }
                    section = System.Collections.Specialized.BitVector32.CreateMask(section);
                  }
                  sysVideoMotion.DetectArea[ry] = bits.Data;
                }
                // Level and clear time are shared, so the last area's values win. Convert.ToByte
                // throws for values above 255, and the catch reports that as a set error.
                sysVideoMotion.DetectLevel = Convert.ToByte(area.Sensitivity);
                sysVideoMotion.AutoClearTime = Convert.ToByte(area.AlarmDelay);
              }
            }
            sysVideoMotion.DetectOpen = Convert.ToByte(config.DetectorOnOff);
            // The grid model takes the motion structure with CMD_SET_MD_CFG.
            res = ExecNetClient.HHNET_SetServerConfig(this.hLogon, HHCMD_NET.CMD_SET_MD_CFG, sysVideoMotion, (int)conString.channel);
          }
      }
      catch (Exception ex)
      {
        // Every failure inside the try block, including SDK exceptions, becomes a
        // CameraParamsSetException.
        throw new CameraParamsSetException(conString, "MotionDetectorConfig", ex);
      }
      finally
      {
        if (_isTempLogon)
          Disconnect();
      }
      // The device error is reported only after the finally block has disconnected.
      if (res != VideoSource.HHERR_CODE.ERR_NOERROR)
      {
        throw new CameraParamsSetException(conString, "MotionDetectorConfig");
      }
    }
    /// <summary>
    /// Формирование конфигурации датчика движения с помощью http API
    /// </summary>
    /// <param name="config">Описание конфигурации датчика движения</param>
    public void SetMotionDetectorConfigByAPI(MotionDetectorConfig config)
    {
      HttpWebRequest httpReq = null;
      CameraResponse response = null;
      // сохранить конфигурацию
      try
      {
        // Builds the motion_cgi query with action=set and the credentials and channel from
        // _conString. The parameters below are appended in this order.
        string command = string.Format("http://{0}/cgi-bin/{1}?action={2}&user={3}&pwd={4}&channel={5}",
          _conString.HttpHost, "motion_cgi", "set", _conString.login, _conString.password, _conString.channel);
        // детектор движения
        command += string.Format("&MotionSwitch={0}", config.DetectorOnOff ? "open" : "close");
        // расписание
        MotionDetectorDaySchedule ds = new MotionDetectorDaySchedule();
        // Only schedule entry 0 is sent, matching the single window the HTTP getter reads. An
        // empty schedule sends a default MotionDetectorDaySchedule instead.
        if (config.WeeklySchedule.Count > 0)
          ds = (MotionDetectorDaySchedule)config.WeeklySchedule[0];
        command += string.Format("&Time1Switch={0}", ds.IsUsed ? "open" : "close");
        command += string.Format("&Time1_BgnHour={0}", ds.BeginTime.Hour);
        command += string.Format("&Time1_BgnMinute={0}", ds.BeginTime.Minute);
        command += string.Format("&Time1_EndHour={0}", ds.EndTime.Hour);
        command += string.Format("&Time1_EndMinute={0}", ds.EndTime.Minute);
        // зоны детектирования
        int minSens = 1;
        // All MonitoredAreaMaxCount slots are always sent. Slots beyond the config's areas are
        // zeroed so the device clears them, and the getter skips zero-sized slots.
        for (int i = 0; i < config.MonitoredAreaMaxCount; i++)
        {
          if (i < config.MonitoredAreas.Count)
          {
            MonitoredArea area = config.MonitoredAreas[i];
            command += string.Format("&DetectArea{0}_x={1}", i, area.Bounds.X);
            command += string.Format("&DetectArea{0}_y={1}", i, area.Bounds.Y);
            command += string.Format("&DetectArea{0}_w={1}", i, area.Bounds.Width);
            command += string.Format("&DetectArea{0}_h={1}", i, area.Bounds.Height);
            // The single Sensitivity value is the largest of round(sensitivity / 25) + 1 over all
            // areas, starting from 1. For example, areas at 25 and 50 give 2 and 3, so 3 is sent,
            // which reads back as 50.
            minSens = Math.Max((int)Math.Round(area.Sensitivity / 25f, 0) + 1, minSens);
          }
          else
          {
            command += string.Format("&DetectArea{0}_x={1}", i, 0);
            command += string.Format("&DetectArea{0}_y={1}", i, 0);
            command += string.Format("&DetectArea{0}_w={1}", i, 0);
            command += string.Format("&DetectArea{0}_h={1}", i, 0);
          }
        }
        command += string.Format("&Sensitivity={0}", minSens);        

        httpReq = HttpSource.GetWebRequest(command, _conString, true);
        response = new CameraResponse(httpReq, null, 0);
        // A non-OK status, or "Request failed" in the body, counts as a failed save.
        if (response.ResponseCode != System.Net.HttpStatusCode.OK ||
          response.BodyLinesStr.IndexOf("Request failed") >= 0)
        {
          throw new CameraParamsSetException(conString, "Saving fail");
        }
      }
      catch (System.Threading.ThreadAbortException)
      { }
      catch (Exception exp)
      {
        // Aborts the request before the error is wrapped and rethrown.
        if (httpReq != null)
          httpReq.Abort(response);
        throw new CameraParamsSetException(_conString, "SetMotionDetectorConfigByAPI", exp);
      }
    }

    #endregion

    /// <summary>
    /// Clones this camera, points the clone at the given channel, and gives it a name without this
    /// camera's channel suffix.
    /// </summary>
    public override IAMCamera GetCopyForChannel(UInt32 channel)
    {
      B900Cam res = (B900Cam)this.Clone();
      res.conString.channel = channel;
      // имя
      string name = DeviceName;
      if (channelNum > 1)
      {
        // For example, "Gate-ch2" while conString.channel is 2 becomes "Gate". The length check
        // stops Substring from getting a negative start on short names, and single-channel devices
        // keep their name unchanged.
        string exch = "-ch" + this.conString.channel.ToString();
        if (name.Length >= exch.Length &&
              name.Substring(name.Length - exch.Length, exch.Length) == exch)
        {
          name = name.Substring(0, name.Length - exch.Length);
        }
      }
      res.DeviceName = name;
      return res;
    }

    #endregion
  }
}
