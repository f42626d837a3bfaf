/*
 * Sends byte messages over one TcpClient without blocking. Each message is copied into a
 * SendBuffer, an asynchronous write starts straight from that buffer region, and the write's
 * callback frees the region. The buffer's fill and free notifications are forwarded to
 * FillFreeSendBuffer, and pendingRequests counts writes not yet completed. isDisposed is a boxed
 * bool that serves as both flag and lock; Dispose sets it, waits briefly for writes, then closes
 * the stream, client and buffer.
 */
using System;
using System.Net;
using System.Net.Sockets;
using System.Reflection;
using System.Threading;
using System.Linq;
using log4net;
using Microsoft.ApplicationBlocks.ExceptionManagement;

namespace Peldatro.Net
{
  /// <summary>
  /// Отправка сетевых сообщений с использованием асинхронных операций отправки сокета
  /// </summary>
  public class SenderTcp: IDisposable
  {
    private static readonly ILog log = LogManager.GetLogger(System.Reflection.MethodBase.GetCurrentMethod().DeclaringType);
    /// <summary>
    /// Number of senders constructed and not yet disposed, across the whole process.
    /// </summary>
    public static int ActiveSenderCount = 0;

    protected TcpClient client = null;

    protected NetworkStream stream = null;

    protected AsyncCallback sendCallback = null;

    protected SendBuffer sendBuffer = null;
    
    protected object isDisposed = false;

    public event SendBuffer.FillFreeSendBufferDelegate FillFreeSendBuffer;

    private EndPoint clientEndPoint = null;

    /// <summary>
    /// Captured in the constructor, so it still answers after Dispose drops the client. It is null
    /// for non-IP endpoints or when the sender was built without a client.
    /// </summary>
    public IPEndPoint ClientEndPoint
    {
      get
      {
        if(clientEndPoint == null || !(clientEndPoint is IPEndPoint))
        {
          return null;
        }
        
        return clientEndPoint as IPEndPoint;
      }
    }
    
    public bool IsReceiverConnected
    {
      // Reflects only whether a client reference is held, not the socket's state; it is false
      // after Dispose or when the sender was built with null.
      get { return !(client == null);}
    }

    /// <summary>
    /// Reset when a write starts and set when a write callback finishes. It starts set, so Dispose
    /// doesn't wait when nothing was sent.
    /// </summary>
    private ManualResetEventSlim sendCompleteEvent = new ManualResetEventSlim(true);

    protected int pendingRequests;

    public int PendingRequests
    {
      get { return pendingRequests; }
    }

    public SenderTcp(TcpClient client) : this(client, 512 * 1024)
    {
    }

    /// <param name="bufferSize">Размер области памяти "сеть ~ приложение"</param>
    public SenderTcp(TcpClient client, uint bufferSize)
    {
      this.client = client;
      if(client != null)
      { 
        clientEndPoint = client.Client.RemoteEndPoint;
      }

      // Buffers smaller than 10 KiB are raised to 10 KiB; the default is 512 KiB.
      bufferSize = Math.Max(bufferSize, 10 * 1024);
      sendBuffer = new SendBuffer(bufferSize);
      sendBuffer.OnFillFreeSendBuffer += new SendBuffer.FillFreeSendBufferDelegate(sendBuffer_OnFillFreeSendBuffer);
      
      sendCallback = new AsyncCallback(SendCallback);
      
      Interlocked.Increment(ref ActiveSenderCount);
    }

    public virtual void SendMessage(byte[] buffer)
    {
      SendMessage(buffer, 0, buffer.Length);
    }

    public virtual void SendMessage(byte[] buffer, int offset, int length, int id=-1)
    {
      // Unlocked quick check, repeated under the lock because Dispose may run in between.
      if((bool)isDisposed || length < 1)
      {
        return;
      }

      lock(isDisposed)
      {
        if((bool)isDisposed)
        {
          return;
        }

        int sendBufferOffset = 0;
        try
        {
          // The buffer is built with no retry timeout, so a message that doesn't fit fails at
          // once. That failure reaches the caller as MessageBufferingException, carrying the
          // buffer size.
          sendBufferOffset = sendBuffer.Fill(buffer, offset, length, id);
        }
        catch(Exception ex)
        {
          // An empty handler for ThreadAbortException lets the runtime re-raise it, unwrapped, at
          // the end of the catch block.
          if(ex is ThreadAbortException)
          {}
          else
          {
            throw new MessageBufferingException(sendBuffer.Content.Length, ex);
          }
        }
        
        SendMessage(sendBufferOffset, length);
      }
    }
    
    /// <summary>
    /// Отправка сообщения, хранящегося в неуправляемой области памяти
    /// </summary>
    /// <param name="bufferPtr"></param>
    /// <param name="length"></param>
    public virtual void SendMessage(IntPtr bufferPtr, int length)
    {
      if((bool)isDisposed || length < 1)
      {
        return;
      }
      
      lock(isDisposed)
      {
        if((bool)isDisposed)
        {
          return;
        }

        int sendBufferOffset = 0;
        try
        {
          // Uses the default chunk id, so fills from this overload raise no Fill event.
          sendBufferOffset = sendBuffer.Fill(bufferPtr, length);
        }
        catch(Exception ex)
        {
          if(ex is ThreadAbortException)
          {}
          else
          {
            throw new MessageBufferingException(sendBuffer.Content.Length, ex);
          }
        }
        
        SendMessage(sendBufferOffset, length);
      }
    }

    protected void SendMessage(int offset, int length)
    {
      if((bool)isDisposed || length < 1)
      {
        return;
      }
      

      lock(isDisposed)
      {
        try
        {
          if((bool)isDisposed)
          {
            return;
          }
          
          // The stream is fetched on the first send and reused for later writes.
          if(stream == null && client != null)
          {
            stream = client.GetStream();
          }

          if(stream != null)
          {
            try
            {
              sendCompleteEvent.Reset();
            }catch{}
            // Writes directly from the shared buffer array; the region stays reserved until
            // SendCallback frees it.
            stream.BeginWrite(sendBuffer.Content, offset, length, sendCallback, new SendState(offset, length));
            Interlocked.Increment(ref pendingRequests);
          }
          else
          {
            // Without a connection nothing is sent, and the region is freed at once so it doesn't
            // hold buffer space.
            sendBuffer.Free(offset);
          }
        }
        catch(Exception ex)
        {
          if(ex is ThreadAbortException)
          {}
          else
          {
            // Wrapped with the endpoint text, or "---" when the endpoint is unknown.
            throw new ClientMessageSendException(ClientEndPoint != null ? ClientEndPoint.ToString() : "---", ex);
          }
        }
      }
    }

    /// <summary>
    /// Completes one write and then always undoes what SendMessage took: the pending count, the
    /// buffer region named by SendState, and the completion event.
    /// </summary>
    private void SendCallback(IAsyncResult result)
    {
      SendState sendState = result != null && result.AsyncState != null ? result.AsyncState as SendState : null;
      try
      {
        try
        {
          if(stream != null)
          {
            stream.EndWrite(result);
          }
        }
        catch(Exception ex)
        {
          if(ex is ThreadAbortException)
          {}
          else
          {
            try
            {
              // IOException and ObjectDisposedException, raised when the connection drops or the
              // stream is closed, are dropped silently. Other errors are published through
              // ExceptionManager, because a throw from an I/O callback has no caller to reach.
              if(!(ex is System.IO.IOException) && !(ex is ObjectDisposedException))
              {
                throw new ClientMessageSendException(ClientEndPoint != null ? ClientEndPoint.ToString() : "---", ex);
              }
            }
            catch(Exception e) 
            {
              ExceptionManager.Publish(e);
            }
          }
        }
      }
      finally
      {
        Interlocked.Decrement(ref pendingRequests);
        // sendBuffer is null after Dispose, so a region isn't freed once the sender has been torn
        // down.
        if(sendState != null && sendBuffer != null)
        {
          try
          {
            sendBuffer.Free(sendState.usedBeg);
          }
          catch{}
        }
        try
        {
          sendCompleteEvent.Set();
        }
        catch{}
      }
    }

    private void sendBuffer_OnFillFreeSendBuffer(FillFreeSendBufferEventArgs eventArgs)
    {
      OnFillFreeSendBuffer(eventArgs);
    }

    private void OnFillFreeSendBuffer(FillFreeSendBufferEventArgs eventArgs)
    {
      // Copies the handler first, so a subscriber leaving between the null check and the call
      // can't cause a NullReferenceException.
      SendBuffer.FillFreeSendBufferDelegate handler = FillFreeSendBuffer;
      if(handler != null)
      {
        handler(eventArgs);
      }
    }

    /// <summary>
    /// Only the first call has any effect. Teardown runs outside the lock, and each step swallows
    /// its own failure so the later steps still run.
    /// </summary>
    public virtual void Dispose()
    {
      if((bool)isDisposed)
      {
        return;
      }
      lock(isDisposed)
      {
        if((bool)isDisposed)
        {
          return;
        }
        isDisposed = true;
      }

      // Gives outstanding writes up to 5 seconds before the stream is closed.
      sendCompleteEvent.Wait(5000);

      if(stream != null)
      {
        try
        {
          try
          {
            stream.Dispose();
          }
          catch {}
        }
        finally
        {
          stream = null;
        }
      }

      if(client != null)
      {
        try
        {
          try
          {
            client.Close();
          }
          catch{}
        }
        finally
        {
          client = null;
        }
      }

      if(sendBuffer != null)
      {
        try
        {
          try
          {
            // Detaches the forwarding handler before disposing the buffer.
            sendBuffer.OnFillFreeSendBuffer -= new SendBuffer.FillFreeSendBufferDelegate(sendBuffer_OnFillFreeSendBuffer);
            sendBuffer.Dispose();
          }
          catch{}
        }
        finally
        {
          sendBuffer = null;
        }
      }

      Interlocked.Decrement(ref ActiveSenderCount);
      sendCompleteEvent.Dispose();
    }
  }
}
