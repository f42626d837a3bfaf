using System;
using System.Collections.Generic;
using System.Linq;

namespace VideoSource {
	
  /// <summary>
  /// Класс для контроля переполнения (потери) внутреннего буфера видеокамеры
  /// </summary>
  [Serializable]
  public class TimeStampStatistic {
    /// <summary>
    /// Количество дополнительных кадров
    /// </summary>
    private uint additionalFrameCount;
    /// <summary>
    /// Количество дополнительных кадров
    /// </summary>
    public uint AdditionalFrameCount {
      // Changing this does not recompute the fixed rate or duration until FrameRate is assigned
      // again.
      get { return additionalFrameCount; }
      set { additionalFrameCount = value; }
    }

    /// <summary>
    /// Реальная частота кадров камеры
    /// </summary>
    private uint frameRate;
    /// <summary>
    /// Реальная частота кадров камеры
    /// </summary>
    public uint FrameRate {
      get { return frameRate; }
      set {
        // A frame rate of 0 is replaced with 1 to avoid dividing by zero. Example: 25 fps with 5
        // additional frames gives a frameDuration of 40 ms, a fixedFrameRate of 30, and a
        // fixedFrameDuration of about 33.3 ms.
        frameRate = value == 0 ? (uint) 1 : value;
        frameDuration = 1000.0f / frameRate;
        // The fixed values depend on additionalFrameCount, so it must be set before FrameRate, as
        // the constructor does.
        fixedFrameRate = frameRate + additionalFrameCount;
        fixedFrameDuration = 1000.0f / fixedFrameRate;
      }
    }
    /// <summary>
    /// Частота кадров с учетом дополнительных кадров
    /// </summary>
    private uint fixedFrameRate;
    /// <summary>
    /// Частота кадров с учетом дополнительных кадров
    /// </summary>
    public uint FixedFrameRate {
      get { return fixedFrameRate; }
    }

    /// <summary>
    /// Длительность одного кадра (мс)
    /// </summary>
    private float frameDuration;
    /// <summary>
    /// Длительность одного кадра (мс)
    /// </summary>
    public float FrameDuration {
      get { return frameDuration; }
    }
    /// <summary>
    /// Длительность одного кадра (мс) с учетом дополнительных кадров
    /// </summary>
    private float fixedFrameDuration;
    /// <summary>
    /// Длительность одного кадра (мс) с учетом дополнительных кадров
    /// </summary>
    public float FixedFrameDuration {
      get { return fixedFrameDuration; }
    }

    /// <summary>
    /// Максимальное количество секунд, в течеение которых должны быть
    /// потеряны данные от камеры
    /// </summary>
    private uint maxNumberMissedSeconds;
    /// <summary>
    /// Максимальное количество секунд, в течеение которых должны быть
    /// потеряны данные от камеры
    /// </summary>
    public uint MaxNumberMissedSeconds {
      get { return maxNumberMissedSeconds; }
      // 0 is raised to 1 so that MaxIntervalTimeStamp does not collapse to zero.
      set { maxNumberMissedSeconds = value == 0 ? (uint) 1 : value; }
    }

    /// <summary>
    /// Текущее значение временной отметки
    /// </summary>
    private uint currentTimeStamp;
    /// <summary>
    /// Текущее значение временной отметки
    /// </summary>
    public uint CurrentTimeStamp {
      get { return currentTimeStamp; }
    }

    /// <summary>
    /// Предыдущее значение временной отметки
    /// </summary>
    private uint previousTimeStamp;
    /// <summary>
    /// Предыдущее значение временной отметки
    /// </summary>
    public uint PreviousTimeStamp {
      get { return previousTimeStamp; }
    }

    /// <summary>
    /// Временной интервал между кадрами, который встречается чаще всего
    /// </summary>
    private uint intervalTimeStamp;
    /// <summary>
    /// Количество появлений каждого временного интервала между кадрами
    /// </summary>
    private Dictionary<uint, uint> intervalTimeStampDict;
    /// <summary>
    /// Накопленное расхождение между временем на кадры и фактическим временем
    /// </summary>
    private float accumulatedDiscrepancy;
    /// <summary>
    /// Признак изменения отношения разницы временных отметок и временного интервала между кадрами
    /// </summary>
    private bool isChangeRatioTimeStamp;
    /// <summary>
    /// Индекс текущего отношения разницы временных отметок и временного интервала между кадрами
    /// </summary>
    private int ratioTimeStampIndex;
    /// <summary>
    /// Список отношений разницы временных отметок и временного интервала между кадрами
    /// </summary>
    private float[] ratioTimeStampList;
    /// <summary>
    /// Предыдушее значение отношение разницы временных отметок и временного интервала между кадрами
    /// </summary>
    private float previousRatioTimeStamp;
    /// <summary>
    /// Максимально допустимое отклонение отношения разницы временных отметок и временного
    /// интервала между кадрами
    /// </summary>
    private float maxDeviationRatioTimeStamp;
    /// <summary>
    /// Время получения предыдущего кадра
    /// </summary>
    private DateTime previousFrameTime;

    /// <summary>
    /// Текущее отношение разницы временных отметок 
    /// и временного интервала между кадрами
    /// </summary>
    public float CurrentRatioTimeStamp {
      // Returns float.MinValue until the first ratio has been stored.
      get { return ratioTimeStampIndex != -1 ? ratioTimeStampList[ratioTimeStampIndex] : float.MinValue; }
    }
    /// <summary>
    /// Рассчитанное среднее отношение разницы временных отметок 
    /// и временного интервала между кадрами
    /// </summary>
    private float calculatedRatioTimeStamp = 0;
    /// <summary>
    /// Рассчитанное среднее отношение разницы временных отметок 
    /// и временного интервала между кадрами
    /// </summary>
    public float CalculatedRatioTimeStamp {
      get { return calculatedRatioTimeStamp; }
    }

    /// <summary>
    /// Временной интервала между кадрами, который сейчас, полагается чаще всего присутствует.
    /// </summary>
    public uint IntervalTimeStamp {
      get { return intervalTimeStamp; }
    }
    /// <summary>
    /// Максимальное значение временного интервала для текущего количество потерянных секунд
    /// </summary>
    public uint MaxIntervalTimeStamp {
      // This is the largest timestamp gap still treated as real motion, not a glitch. Example: an
      // interval of 3600, 25 fps and 1 second give 90000. The uint product can wrap, and before
      // the first interval intervalTimeStamp is uint.MaxValue.
      get { return intervalTimeStamp * frameRate * maxNumberMissedSeconds; }
    }
    /// <summary>
    /// Максимально допустимое отклонение отношения разницы временных отметок и временного
    /// интервала между кадрами
    /// </summary>
    public float MaxDeviationRatioTimeStamp {
      get { return maxDeviationRatioTimeStamp; }
      set { maxDeviationRatioTimeStamp = value; }
    }
    /// <summary>
    /// Признак отклонения
    /// </summary>
    /// <returns></returns>
    private bool isDeviationTimeStamp() {
      return isDeviationTimeStamp(currentTimeStamp);
    }
    /// <summary>
    /// Признак отклонения
    /// </summary>
    /// <param name="value"></param>
    /// <returns></returns>
    private bool isDeviationTimeStamp(uint value) {
      // Первоначальная загрузка
      if (previousTimeStamp == 0) return false;
      // The subtraction is in uint, so a timestamp that goes backwards wraps to a large value
      // instead of a small negative one.
      uint diff = (uint) Math.Abs(value - previousTimeStamp);
      return diff > MaxIntervalTimeStamp;
    }

    /// <summary>
    /// Признак отклонения
    /// </summary>
    /// <param name="value"></param>
    /// <returns></returns>
    private bool isDeviationRatioTimeStamp(float value) {
      // Первоначальная загрузка
      if (previousRatioTimeStamp == float.MinValue) return false;
      for (int i = 0; i < ratioTimeStampList.Length; i++) {
        float delta = Math.Abs(ratioTimeStampList[i] - value);
        if (delta <= maxDeviationRatioTimeStamp) return false;
      }
      return true;
    }

    /// <summary>
    /// Обновить значение временной отметки кадра
    /// </summary>
    /// <param name="value"></param>
    private void updateTimeStamp(uint value) {
      // Сохраняем предыдущее значение, чтобы потом высчитать разницу
      previousTimeStamp = currentTimeStamp;
      // Запоминаем текущую временную отметку
      currentTimeStamp = value;

      // Первоначальная загрузка
      if (previousTimeStamp == 0) return;

      // Удаляем устаревшие значения
      if (intervalTimeStampDict.Count > intervalTimeStampSize) {
        // Once more than intervalTimeStampSize distinct intervals exist, all intervals seen only
        // once are dropped. This runs before the new interval is counted, so the dictionary can
        // briefly exceed the limit.
        KeyValuePair<uint, uint>[] lstOld = intervalTimeStampDict.Where(calc => calc.Value == 1).ToArray();
        foreach (KeyValuePair<uint, uint> calc in lstOld) intervalTimeStampDict.Remove(calc.Key);
      }

      // Рассчитываем текущий интервал между кадрами.
      uint timeInterval = (uint) Math.Abs(currentTimeStamp - previousTimeStamp);
      // A repeated timestamp gives no interval: it is not counted, so nothing divides by zero.
      if (timeInterval == 0) return;
      // Добавляем к нему в словарь
      if (!intervalTimeStampDict.ContainsKey(timeInterval)) intervalTimeStampDict.Add(timeInterval, 1);
      else intervalTimeStampDict[timeInterval] = intervalTimeStampDict[timeInterval] + 1;

      // Далее мы находим временной интервал, который чаще всего встречается
      uint maxNumber = intervalTimeStampDict.Max(calc => calc.Value);
      // On a tie, the first matching entry in dictionary enumeration order wins.
      KeyValuePair<uint, uint> maxCount = intervalTimeStampDict.Where(calc => calc.Value == maxNumber).First();
      if (intervalTimeStamp != maxCount.Key) intervalTimeStamp = maxCount.Key;

      // Далее мы высчитываем среднее значение коэффициента для временных отметок.
      // Для этого мы расчитываем сумму кол-ва интервалов, 
      // Затем сначала высчитывем сумму произведения коэффициента на размер временного интервала
      // Затем делим сумму произведения на кол-во временных интервалов для того, чтобы
      // узнать средний каэфициент разницы временных отметок и временного интервала
      calculatedRatioTimeStamp = 0;
      // Intervals longer than MaxIntervalTimeStamp are excluded from the weighted average because
      // they are treated as gaps, not normal frame spacing.
      uint lastFrameNumber = 0;
      uint lastInterval = this.MaxIntervalTimeStamp;
      // MaxIntervalTimeStamp is read before the loop, so it uses the interval chosen just above.
      foreach (KeyValuePair<uint, uint> calc in intervalTimeStampDict) {
        if (calc.Key > lastInterval) continue;

        lastFrameNumber = lastFrameNumber + calc.Value;
        // Each interval contributes frameDuration/interval weighted by its count, giving
        // milliseconds per timestamp unit.
        calculatedRatioTimeStamp += frameDuration / calc.Key * calc.Value;
      }
      // The result averages the weighted mean ratio with the ratio of the most common interval.
      // Example: with a 40 ms frame and only interval 3600 present, both terms are 40/3600, and
      // the result is about 0.0111. If every interval was excluded, lastFrameNumber is 0 and the
      // first term is not a finite number.
      calculatedRatioTimeStamp = (calculatedRatioTimeStamp / lastFrameNumber) + frameDuration / (float) intervalTimeStamp;
      calculatedRatioTimeStamp = calculatedRatioTimeStamp * 0.5f;
    }

    /// <summary>
    /// Обновить отношение разницы временных отметок к временному интервалу между кадрами
    /// </summary>
    /// <param name="value"></param>
    /// <returns></returns>
    private void updateRatioTimeStamp(float value) {

      if (previousRatioTimeStamp != value) {
        isChangeRatioTimeStamp = true;
        previousRatioTimeStamp = value;
      }

      // Первоначальная загрузка
      if (ratioTimeStampIndex == -1) {
        for (int i = 0; i < ratioTimeStampList.Length; i++) ratioTimeStampList[i] = value;
        ratioTimeStampIndex = 0;
        return;
      }
      else if (isChangeRatioTimeStamp) {
        // Убираем признак, чтобы дважды или более одно и то же отношение не записывать
        isChangeRatioTimeStamp = false;
        // Добавляем в конец списка новое текущее отношение
        ratioTimeStampIndex = ratioTimeStampIndex == ratioTimeStampList.Length - 1 ? 0 : ratioTimeStampIndex + 1;
        // Unlike the RatioTimeStampStatistic version, this method does not step back on deviation;
        // GetCountFrames does that itself.
        ratioTimeStampList[ratioTimeStampIndex] = value;
      }
    }

    /// <summary>
    /// Расчитать и вернуть кол-во кадров (на основе изменения временней отметки)
    /// </summary>
    /// <param name="timeStamp"></param>
    /// <param name="ratio"></param>
    /// <returns></returns>
    public uint GetCountFrames(uint timeStamp, float? ratio) {
      // The first call, and any call while the previous stamp is 0, returns 1 frame.
      uint ret = 1;
      // This must run first: it moves currentTimeStamp into previousTimeStamp, which the later
      // checks rely on.
      updateTimeStamp(timeStamp);
      // Только если не первоначальная загрузка
      if (previousTimeStamp != 0) {
        // Высчитываем интервал времени между двумя кадрами
        float timeInterval = !isDeviationTimeStamp() ? currentTimeStamp - previousTimeStamp : intervalTimeStamp;
        // A gap above MaxIntervalTimeStamp is replaced with the usual interval, so a jump counts
        // as a single frame step.
        float calc = 0;
        if (ratio.HasValue) {
          // The deviation test must come before updateRatioTimeStamp, because the update changes
          // the list being compared against.
          bool isDeviation = isDeviationRatioTimeStamp(ratio.Value);
          updateRatioTimeStamp(ratio.Value);
          // After a deviating ratio the index falls back to the previous entry, so the current
          // calculation uses the last accepted ratio.
          if (isDeviation) ratioTimeStampIndex = ratioTimeStampIndex == 0 ? ratioTimeStampList.Length - 1 : ratioTimeStampIndex - 1;
          // Высчитываем кол-во времени за полученный промежуток
          calc = timeInterval * CurrentRatioTimeStamp + accumulatedDiscrepancy;
        }
        else calc = timeInterval * calculatedRatioTimeStamp + accumulatedDiscrepancy;
        // Высчитываем кол-во кадров на основе временного интервала для одного кадра и
        // учитываем накопленное расхождение между временем на кадр и фактическим временем
        // за последний интервал.
        // Если получилось так, что мы ничего не получили (это значит, что между кадрами times and timeStamp
        // прошло ОЧЕНЬ маленькое времся, то ret равно чиселке 0, устанавливаем ret = min)
        ret = (uint) Math.Min(Math.Max(1, Math.Round(calc / fixedFrameDuration)), fixedFrameRate);
        // Обновляем накопленное расхождение
        accumulatedDiscrepancy = calc - fixedFrameDuration * ret;
      }
      // The result is clamped to between 1 and fixedFrameRate. The leftover milliseconds carry
      // over in accumulatedDiscrepancy; they can be negative when the count was raised to the
      // minimum of 1.
      return ret;
    }
    /// <summary>
    /// Расчитать и вернуть кол-во кадров (на основе времени получения кадра)
    /// </summary>
    /// <param name="frameTime"></param>
    /// <returns></returns>
    public uint GetCountFrames(DateTime frameTime) {
      // accumulatedDiscrepancy is shared with the timestamp overload, so mixing the two overloads
      // on one instance combines their remainders.
      uint ret = 1;
      // Только если не первоначальная загрузка
      if (previousFrameTime != DateTime.MinValue) {
        // Высчитываем кол-во времени за полученный промежуток
        float calc = (float) (frameTime - previousFrameTime).TotalMilliseconds + accumulatedDiscrepancy;
        // Высчитываем кол-во кадров на основе временного интервала для одного кадра и
        // учитываем накопленное расхождение между временем на кадр и фактическим временем
        // за последний интервал.
        // Если получилось так, что мы ничего не получили (это значит, что между кадрами times and timeStamp
        // прошло ОЧЕНЬ маленькое времся, то ret равно чиселке 0, устанавливаем ret = min)
        ret = (uint) Math.Min(Math.Max(1, Math.Round(calc / fixedFrameDuration, 0)), fixedFrameRate);
        // Обновляем накопленное расхождение
        accumulatedDiscrepancy = calc - fixedFrameDuration * ret;
      }
      // This is updated on every call, including the first, which only sets the starting point and
      // returns 1.
      previousFrameTime = frameTime;
      return ret;
    }


    /// <summary>
    /// Размер списка для записи отношений разницы временных отметок и временного интервала
    /// </summary>
    private readonly int ratioTimeStampListSize = 3;
    /// <summary>
    /// Размер списка для записи временных интервалов.
    /// При большем колличестве из списка удаляются интервалы, встретившиеся только один раз.
    /// </summary>
    private readonly int intervalTimeStampSize = 10;
    /// <summary>
    /// Конструктор
    /// </summary>
    /// <param name="frameRate">реальная частота кадров камеры</param>
    /// <param name="maxNumberMissedSeconds">максимальное количество секунд, в течеение которых
    /// должны быть потеряны данные</param>
    public TimeStampStatistic(
        uint frameRate,
        uint maxNumberMissedSeconds = 1,
        bool useStatisticsRatioTimeStamp = false,
        uint additionalFrameCount = 5) {
      // Количество дополнительных кадров
      AdditionalFrameCount = additionalFrameCount;
      // Реальная частота кадра
      FrameRate = frameRate;
      // Количество секунд, в течении которых мы убережены от пропажи любых кадров
      MaxNumberMissedSeconds = maxNumberMissedSeconds;
      // Надо ли использовать статистику по отношениям разников временных отметок и среднего временного интервала между кадрами
      if (!useStatisticsRatioTimeStamp) ratioTimeStampListSize = 1;
      // Создаем список
      ratioTimeStampIndex = -1;
      // Without the statistics option the ring has a single slot, so every new ratio replaces the
      // previous one.
      ratioTimeStampList = new float[ratioTimeStampListSize];
      for (int i = 0; i < ratioTimeStampList.Length; i++) ratioTimeStampList[i] = float.MinValue;
      previousRatioTimeStamp = float.MinValue;
      isChangeRatioTimeStamp = true;
      // Устанавливаем максимально допустимое отклонение
      maxDeviationRatioTimeStamp = 0.0001f;
      // Инициализация временного интервала между кадрами
      intervalTimeStamp = uint.MaxValue;
      // intervalTimeStamp starts at uint.MaxValue, so the first real interval always replaces it.
      intervalTimeStampDict = new Dictionary<uint, uint>();
      // DateTime.MinValue marks "no previous frame" for GetCountFrames(DateTime).
      previousFrameTime = DateTime.MinValue;
    }
  }

}
