using System;

namespace VideoSource {
	
  /// <summary>
  /// Класс для контроля переполнения (потери) внутреннего буфера видеокамеры
  /// </summary>
  [Serializable]
  public class RatioTimeStampStatistic {
    /// <summary>
    /// Размер списка отношений разницы временных отметок и
    /// временного интервала между кадрами
    /// </summary>
    private readonly int ratioTimeStampListSize;

    /// <summary>
    /// Признак изменения отношения разницы временных отметок и временного интервала между кадрами
    /// </summary>
    private bool isChangeRatioTimeStamp;
    /// <summary>
    /// Индекс текущего отношения разницы временных отметок и временного интервала между кадрами
    /// </summary>
    private int ratioTimeStampIndex;
    /// <summary>
    /// Текущее список наиболее часто встречающихся отношений разницы временных 
    /// отметок и временного интервала между кадрами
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
    /// Текущее корректное отношение разницы временных отметок и временного
    /// интервала между кадрами
    /// </summary>
    public float CorrectRatioTimeStamp {
      // Before the first update the index is -1, so this returns float.MinValue as a "no ratio
      // yet" marker; callers must not treat it as a real ratio.
      get { return ratioTimeStampIndex != -1 ? ratioTimeStampList[ratioTimeStampIndex] : float.MinValue; }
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
    /// <param name="value"></param>
    /// <returns></returns>
    private bool isDeviationRatioTimeStamp(float value) {
      // Первоначальная загрузка
      if (previousRatioTimeStamp == float.MinValue) return false;
      // A value counts as normal if it lies within maxDeviationRatioTimeStamp of any stored entry,
      // not only the current one. With the default 0.0001 and entries {1.0, 2.0}, 1.00005 matches
      // and 1.5 deviates.
      for (int i = 0; i < ratioTimeStampList.Length; i++) {
        float delta = Math.Abs(ratioTimeStampList[i] - value);
        if (delta <= maxDeviationRatioTimeStamp) return false;
      }
      return true;
    }

    /// <summary>
    /// Обновить отношение разницы временных отметок к временному интервалу между кадрами
    /// </summary>
    /// <param name="value"></param>
    /// <returns></returns>
    public float UpdateRatioTimeStamp(float value) {

      // Exact float comparison: only a value that differs from the last one is recorded, so a run
      // of equal values adds a single entry to the ring.
      if (previousRatioTimeStamp != value) {
        isChangeRatioTimeStamp = true;
        previousRatioTimeStamp = value;
      }

      // Первоначальная загрузка
      if (ratioTimeStampIndex == -1) {
        // The first value fills every slot, so later deviation checks compare against it rather
        // than against float.MinValue.
        for (int i = 0; i < ratioTimeStampList.Length; i++) ratioTimeStampList[i] = value;
        ratioTimeStampIndex = 0;
        return ratioTimeStampList[ratioTimeStampIndex];
      }
      else if (isChangeRatioTimeStamp) {
        // Убираем признак, чтобы дважды или более одно и то же отношение не записывать
        isChangeRatioTimeStamp = false;
        // The deviation is tested before the new value is stored, so the value is never compared
        // with itself.
        bool isDeviation = isDeviationRatioTimeStamp(value);
        // Добавляем в конец списка новое текущее отношение
        ratioTimeStampIndex = ratioTimeStampIndex == ratioTimeStampList.Length - 1 ? 0 : ratioTimeStampIndex + 1;
        // The new value is always written into the ring, even when it deviates. This way an
        // outlier that repeats can become accepted once it fills a slot.
        ratioTimeStampList[ratioTimeStampIndex] = value;
        // For a deviating value the index steps back to the previous entry, so the result stays on
        // the last accepted ratio while the outlier remains stored.
        if (isDeviation) ratioTimeStampIndex = ratioTimeStampIndex == 0 ? ratioTimeStampList.Length - 1 : ratioTimeStampIndex - 1;
      }
      // If the value did not change, this returns the current entry without modifying the ring.
      return ratioTimeStampList[ratioTimeStampIndex];
    }

    /// <summary>
    /// Конструктор
    /// </summary>
    /// <param name="maxDeviationRatioTimeStamp">максимально допустимое отклонение отношения</param>
    /// <param name="ratioTimeStampListSize">размер списка отношений</param>
    public RatioTimeStampStatistic(
        float maxDeviationRatioTimeStamp = 0.0001f,
        int ratioTimeStampListSize = 3) {

      // -1 marks "not loaded yet"; CorrectRatioTimeStamp and UpdateRatioTimeStamp both test for
      // it.
      ratioTimeStampIndex = -1;

      this.ratioTimeStampListSize = ratioTimeStampListSize;
      // The list size must be at least 1, because the ring indexing and the first-load fill assume
      // at least one slot.
      ratioTimeStampList = new float[this.ratioTimeStampListSize];
      for (int i = 0; i < ratioTimeStampList.Length; i++) ratioTimeStampList[i] = float.MinValue;
      previousRatioTimeStamp = float.MinValue;
      isChangeRatioTimeStamp = true;

      this.maxDeviationRatioTimeStamp = maxDeviationRatioTimeStamp;
    }
  }
}
