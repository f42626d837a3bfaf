using System;
using System.Collections.Generic;
using System.Threading;
using System.Linq;
using System.Net.Sockets;

namespace Peldatro.Net
{
  /// <summary>
  /// Caps how many SocketAsyncEventArgs exist at all; released ones are reused in FIFO order.
  /// </summary>
  public static class SocketHelper
  {
    private static Queue<SocketAsyncEventArgs> argsPool;
    
    // Общее фактическое количество SocketAsyncEventArgs
    private static int argsTotal;
    
    /// <summary>
    /// Максимальное число SocketAsyncEventArgs в пуле
    /// </summary>
    public static int ArgsPoolCapacity
    {
      get;
      set;
    }
    
    // Для отладки
    public static int acquiredSocketArgCounter;
    public static int releasedSocketArgCounter;
    
    static SocketHelper()
    {
      argsPool = new Queue<SocketAsyncEventArgs>();
      argsTotal = 0;
      
      acquiredSocketArgCounter = 0;
      releasedSocketArgCounter = 0;

      ArgsPoolCapacity = 100;
    }
    
    /// <summary>
    /// Извлечение инициализированной переменной SocketAsyncEventArgs для асинхронных операций сокета, но не связанной с передаваемыми данными. 
    /// Прикрепление SocketAsyncEventArgs к конкретному сетевому подключению осуществляется извне.
    /// </summary>
    /// <returns>Инициализированное SocketAsyncEventArgs</returns>
    public static SocketAsyncEventArgs AcquireSocketArg()
    {
      SocketAsyncEventArgs arg = null;

      lock (argsPool)
      {
        if (argsPool.Count > 0)
        {
          arg = argsPool.Dequeue();
        }
        else if (argsTotal < Math.Max(ArgsPoolCapacity, 2))
        {
          arg = new SocketAsyncEventArgs();
          Interlocked.Increment(ref argsTotal);
        }
      }

      // Throws rather than waits when every allowed instance is in use.
      if (arg == null) 
      {
        throw new ObjectNumberLimitException("SocketAsyncEventArgs", Math.Max(ArgsPoolCapacity, 2));
      }

      return arg;
    }

    /// <summary>
    /// Освобождение SocketAsyncEventArgs, отсоединение от определенного сетевого подключения и возвращение в пул
    /// </summary>
    public static void ReleaseSocketArg(SocketAsyncEventArgs arg)
    {
      // The buffer is detached so a pooled instance holds no reference to old data.
      arg.SetBuffer(null, 0, 0);

      lock(argsPool)
      {
        // No limit check: releasing an instance not taken from here grows the pool past the cap.
        argsPool.Enqueue(arg);
      }
    }
	}
}
