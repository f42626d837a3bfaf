using System;
using System.Threading;
using System.Runtime.ExceptionServices;
using System.Runtime.InteropServices;
using System.Security;

namespace VideoSource {
  /// <summary>
  /// Класс обертка для работы с неуправляемой очередью
  /// </summary>
  public class UnmanagedByteQueue : IDisposable {
    /// <summary>
    /// Максимальный размер буфера
    /// </summary>
    private int queueMaxLength = 0;
    /// <summary>
    /// Текущий размер буфера
    /// </summary>
    private int queueLength = 0;

    /// <summary>
    /// Указатель на область неуправляемой памяти (неуправляемая очередь)
    /// </summary>
    private IntPtr queuePtr = IntPtr.Zero;
    /// <summary>
    /// Флаг занятости очереди для предотвращения одновременного доступа
    /// </summary>
    private AutoResetEvent queueBusy = new AutoResetEvent(true);
    /// <summary>
    /// Время ожидания освобождения очереди после которого метод запись (чтения) 
    /// в (из) очереди прерывает свою работу
    /// </summary>
    private int timeout = 0;

    /// <summary>
    /// Количество неудачных попыток записи в очередь
    /// </summary>
    private volatile int unsuccessfulWriteAttempt = 0;
    /// <summary>
    /// Количество неудачных попыток записи в очередь
    /// </summary>
    public int UnsuccessfulWriteAttempt {
      // The counters use ++ on a volatile field, which is not atomic, so concurrent failures can
      // be undercounted.
      get { return unsuccessfulWriteAttempt; }
    }
    /// <summary>
    /// Количество неудачных попыток чтения из очереди
    /// </summary>
    private volatile int unsuccessfulReadAttempt = 0;
    /// <summary>
    /// Количество неудачных попыток чтения из очереди
    /// </summary>
    public int UnsuccessfulReadAttempt {
      get { return unsuccessfulReadAttempt; }
    }
    /// <summary>
    /// Текущая длина данных в очереди
    /// </summary>
    public int Length {
      get { return queueLength; }
    }
    /// <summary>
    /// Флаг сбоса у объекта
    /// </summary>
    private volatile bool isDisposed = false;
    /// <summary>
    /// Конструктор
    /// </summary>
    /// <param name="timeout">Время ожидания освобождения очереди после которого 
    /// метод запись (чтения) в (из) очереди прерывает свою работу</param>
    public UnmanagedByteQueue(int timeout = 0) {
      // Timeouts below 5 ms, including the default 0, are raised to 5 ms.
      this.timeout = Math.Max(timeout, 5);
    }
    /// <summary>
    /// Запись данных в очередь
    /// </summary>
    /// <param name="bufferPtr">указетль на буфер с данными для записи</param>
    /// <param name="bufferLength">длина данных</param>
    /// <returns>количество записанных байт в очередь </returns>
    [HandleProcessCorruptedStateExceptions]
    public int Write(IntPtr bufferPtr, int bufferLength) {
      // 0 is returned when the lock times out or the object is disposed; the data is not queued in
      // that case.
      int ret = 0;
      // The queue reads both sides as 32-bit addresses through ToInt32 and int casts, so it relies
      // on a 32-bit process.
      try {
        // Если захвачена другим потоком, то прерываем работы
        if (queueBusy.WaitOne(timeout, true)) {
          try {
            if (!isDisposed) {
              // Если очередь и поступившие данные никак не помещаются в выделенную область на данный момент,
              // то увеличиваем выделенную область
              if (queueLength + bufferLength > queueMaxLength) {
                // Рассчитываем новый размер очереди
                queueMaxLength = queueLength + bufferLength;
                // Выделям новую область памяти
                IntPtr newMemPtr = Marshal.AllocHGlobal(queueMaxLength);
                // Копируем в новую область предыдущие данные
                if (queuePtr != IntPtr.Zero) {
                  // Копируем предыдущие данные (при наличии таковых) в новую область
                  if (queueLength > 0) ToolsClass.memcpy(newMemPtr, queuePtr, queueLength);
                  // Освобождаем предыдущую область выделенной памяти
                  Marshal.FreeHGlobal(queuePtr);
                }
                // Важно обратить указатель queuePtr на новую область, чтобы не делать дополнительных
                // проверок на смещенеи 
                queuePtr = newMemPtr;
              }
              // Копируем новые данные в конец очереди
              ToolsClass.memcpy(queuePtr + queueLength, bufferPtr, bufferLength);
              // Рассчитываем новую длину данных
              queueLength += bufferLength;
              // Возвращаем кол-во записанных в буфер байт
              ret = bufferLength;
            }
          }
          finally {
            // Освобождаем очередь для работы с другими потоками
            queueBusy.Set();
          }
        }
        else {
          // Добавляем к счетчику кол-во неудачных попыток получения доступа к обекту
          unsuccessfulWriteAttempt++;
        }
      }
      catch (ThreadAbortException) {
      }
      catch (Exception e) {
        // HandleProcessCorruptedStateExceptions lets an AccessViolationException from the copy
        // reach this handler. It is wrapped instead of ending the process.
        Exception exp = e is System.AccessViolationException ? new InternalException("AccessViolationException", e.Message) : e;
        throw new UnmanagedByteQueueWriteException(exp);
      }
      // A ThreadAbortException is swallowed here, but the runtime raises it again at the end of
      // the catch block.
      return ret;
    }

    /// <summary>
    /// Reads from the front of the queue and shifts the rest down, so each read costs a copy of the
    /// remaining bytes.
    /// </summary>
    [HandleProcessCorruptedStateExceptions]
    public int Read(IntPtr bufferPtr, int bufferLength) {
      int ret = 0;
      try {
        // Если захвачена другим потоком, то прерываем работу
        if (queueBusy.WaitOne(timeout, true)) {
          try {
            if (!isDisposed) {
              // Рассчитываем длину данных, которые можем прочитать
              ret = Math.Min(bufferLength, queueLength);
              // An empty queue or a buffer length of 0 copies nothing and returns 0.
              if (ret > 0) {
                // Записываем в указанную область данные из начала очереди
                ToolsClass.memcpy(bufferPtr, queuePtr, ret);
                // Убираем из очереди данные, которые прочитаны
                queueLength -= ret;
                // Оставшиеся данные записываем в начало очереди
                if (queueLength > 0) {
                  // Source and destination overlap here. The copy works only if ToolsClass.memcpy
                  // copies toward lower addresses.
                  ToolsClass.memcpy(queuePtr, queuePtr + ret, queueLength);
                }
              }
            }
          }
          finally {
            // Освобождаем очередь для работы с другими потоками
            queueBusy.Set();
          }
        }
        else {
          // Добавляем к счетчику кол-во неудачных попыток получения доступа к обекту
          unsuccessfulReadAttempt++;
        }
      }
      catch (ThreadAbortException) {
      }
      catch (Exception e) {
        Exception exp = e is System.AccessViolationException ? new InternalException("AccessViolationException", e.Message) : e;
        throw new UnmanagedByteQueueReadException(exp);
      }
      return ret;
    }
    /// <summary>
    /// Освобождение памяти
    /// </summary>
    public void Dispose() {
      // Waits until another thread holding the lock has finished copying before freeing the memory.
      if (!isDisposed) {
        // Захватываем очередь, ожидая её освобождения
        queueBusy.WaitOne(Timeout.Infinite, true);
        // Устанавливаем флаг
        isDisposed = true;
        // Освобождаем память, выделенную под неуправляемую память
        if (queuePtr != IntPtr.Zero) {
          try {
            Marshal.FreeHGlobal(queuePtr);
          }
          catch {
            // Do nothing
          }
          finally {
            // Clearing the pointer and length in finally makes a later Write start with a new
            // allocation. The isDisposed flag still blocks all writes and reads.
            queuePtr = IntPtr.Zero;
            queueLength = 0;
          }
        }
        // Освобождаем очередь
        queueBusy.Set();
      }
    }
  }
}
