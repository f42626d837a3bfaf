/*
 * Manages one fixed-size byte array as a pool of chunks for outgoing data. Fill reserves a free
 * region, copies the caller's bytes into it and returns its offset; Free releases that region once
 * it has been sent. Reserved regions are kept in usedChunks keyed by start offset, and space is
 * found first-fit by walking them in order. When no space fits, GetUnusedChunk polls every
 * millisecond until getUnusedChunkTimeout expires. After Dispose, later calls return -1 or do
 * nothing.
 */
using System;
using System.Collections.Generic;
using System.Threading;
using log4net;

namespace Peldatro.Net
{
  public class SendBuffer: IDisposable
  {
    public delegate void FillFreeSendBufferDelegate(FillFreeSendBufferEventArgs eventArgs);
    
    private static readonly ILog log = LogManager.GetLogger(typeof(SendBuffer));
    
    /// <summary>
    /// Length and chunk id of one reserved region; its offset is the key in usedChunks.
    /// </summary>
    private class UsedChunk
    {
      public int length;
      public int chunkId = -1;
      public UsedChunk(int length)
      {
        this.length=length;
      }
      public UsedChunk(int length, int chunkId)
      {
        this.length=length;
        this.chunkId = chunkId;
      }
    }
    
    /// <summary>
    /// Id meaning "no caller id"; fills that use it raise no Fill event.
    /// </summary>
    public static int defaultChunkId=-1;
    
    private byte[] content;
    /// <summary>
    /// Keyed and ordered by chunk start offset. Regions don't overlap, because new ones are placed
    /// only in gaps that fit.
    /// </summary>
    private SortedList<int, UsedChunk> usedChunks = new SortedList<int, UsedChunk>();
    /// <summary>
    /// Milliseconds to keep retrying when no gap fits; 0 means a single attempt.
    /// </summary>
    private uint getUnusedChunkTimeout;
    /// <summary>
    /// A boxed bool used both as the disposed flag and as the outer lock; methods that take both
    /// locks take this one before usedChunks.
    /// </summary>
    private volatile object isDisposed = false;

    public byte[] Content
    {
      get { return content; }
    }

    /// <summary>
    /// Sums the lengths of reserved regions, not the span they cover, so gaps between chunks aren't
    /// counted.
    /// </summary>
    public int UsedSize
    {
      get 
      {
        int size = 0;
        lock(usedChunks)
        {
          foreach(int offset in usedChunks.Keys)
          {
            size += usedChunks[offset].length;
          }
        }
        
        return size; 
      }
    }

    public uint GetUnusedChunkTimeout
    {
      get { return getUnusedChunkTimeout; }
      set { getUnusedChunkTimeout = value; }
    }

    public event FillFreeSendBufferDelegate OnFillFreeSendBuffer;
    
    public bool IsDisposed
    {
      get { return (bool)isDisposed; }
    }

    public SendBuffer(uint size): this(size, 0u)
    {
    }

    public SendBuffer(uint size, uint getUnusedChunkTimeout)
    {
      content = new byte[size];
      this.getUnusedChunkTimeout = getUnusedChunkTimeout;
    }

    public int Fill(IntPtr bufferPtr, int contentLength)
    {
      return Fill(bufferPtr, contentLength, defaultChunkId);
    }

    /// <summary>
    /// Returns the offset where the bytes were stored, or -1 once disposed. A full buffer throws
    /// SendBufferOverflow after the timeout passes.
    /// </summary>
    public int Fill(IntPtr bufferPtr, int contentLength, int id)
    {
      // The wait for a free chunk runs outside the lock, so Free can release space meanwhile.
      int buferOffset = GetUnusedChunk(contentLength, id);
      lock(isDisposed)
      {
        if((bool)isDisposed)
        { 
          return -1; 
        }
        
        // Copies into the region just reserved, so no other Fill writes these bytes until Free
        // releases the offset.
        System.Runtime.InteropServices.Marshal.Copy(bufferPtr, content, buferOffset, contentLength);
        // Only fills with an explicit id are announced, and the handlers run while the isDisposed
        // lock is held.
        if(id != defaultChunkId && OnFillFreeSendBuffer != null)
        {
          OnFillFreeSendBuffer(new FillFreeSendBufferEventArgs(SendBufferOperation.Fill, buferOffset, contentLength, id));
        }
      }
      if(buferOffset != -1 && log.IsDebugEnabled)
      {
        log.Debug(string.Format(Messages.Log_FillBuffer, id, contentLength, buferOffset));
      }
      return buferOffset;
    }

    public int Fill(byte[] buffer, int contentOffset, int contentLength)
    {
      return Fill(buffer, contentOffset, contentLength, defaultChunkId);
    }

    public int Fill(byte[] buffer, int contentOffset, int contentLength, int id)
    {
      // Follows the same steps as the pointer overload, but copies from a managed array starting
      // at contentOffset.
      int buferOffset = GetUnusedChunk(contentLength, id);
      lock(isDisposed)
      {
        if((bool)isDisposed)
        { 
          return -1; 
        }
        
        System.Buffer.BlockCopy(buffer, contentOffset, content, buferOffset, contentLength);
        if(id != defaultChunkId && OnFillFreeSendBuffer != null)
        {
          OnFillFreeSendBuffer(new FillFreeSendBufferEventArgs(SendBufferOperation.Fill, buferOffset, contentLength, id));
        }
      }
      if(buferOffset != -1 && log.IsDebugEnabled)
      {
        log.Debug(string.Format(Messages.Log_FillBuffer, id, contentLength, buferOffset));
      }
      return buferOffset;
    }

    /// <summary>
    /// Releases the region starting at exactly this offset; an offset that isn't a chunk start is
    /// ignored, with no event or log.
    /// </summary>
    public void Free(int offset)
    {
      int unusedChunkLength = -1;
      int chunkId = defaultChunkId;
      lock(isDisposed)
      {
        if((bool)isDisposed)
        { 
          return; 
        }  

        lock(usedChunks)
        {
          if(usedChunks.ContainsKey(offset))
          {
            unusedChunkLength = usedChunks[offset].length;
            chunkId = usedChunks[offset].chunkId;
            usedChunks.Remove(offset);
          }
        }

        // Unlike Fill, a free is announced for every chunk, including ones with the default id.
        if(unusedChunkLength != -1 && OnFillFreeSendBuffer != null)
        {
          OnFillFreeSendBuffer(new FillFreeSendBufferEventArgs(SendBufferOperation.Free, offset, unusedChunkLength, chunkId));
        }
      }

      if(unusedChunkLength != -1 && log.IsDebugEnabled)
      {
        log.Debug(string.Format(Messages.Log_FreeBuffer, chunkId, unusedChunkLength, offset));
      }
    }

    public int GetUnusedChunk(int length, bool withException)
    {
      return GetUnusedChunk(length, withException, defaultChunkId);
    }

    public int GetUnusedChunk(int length)
    {
      return GetUnusedChunk(length, true, defaultChunkId);
    }

    public int GetUnusedChunk(int length, int id)
    {
      return GetUnusedChunk(length, true, id);
    }
    
    /// <summary>
    /// Returns the first offset with length free bytes and reserves it under id. For example, with
    /// chunks at 0 (length 100) and 300 (length 50) in a 1000-byte buffer, a request for 150 moves
    /// offset to 100, fits before 300 and gets 100. A request for 250 moves past both chunks and
    /// gets 350.
    /// </summary>
    public int GetUnusedChunk(int length, bool withException, int id)
    {
      DateTime startTime = DateTime.Now;
      while(true)
      {
        int offset = 0;
        lock (isDisposed)
        {
          if ((bool)isDisposed)
          {
            return -1;
          }

          lock (usedChunks)
          {
            foreach (int usedChunkBegin in usedChunks.Keys)
            {
              if (offset + length <= usedChunkBegin)
              {
                // The gap before this chunk is big enough, so the chunks after it need not be
                // checked.
                break;
              }

              offset = usedChunkBegin + usedChunks[usedChunkBegin].length;
            }

            // Also covers the space after the last chunk, and an empty list, where offset stays 0.
            if (offset + length <= content.Length)
            {
              usedChunks.Add(offset, new UsedChunk(length, id));
              
              return offset;
            }
          }
          // The wait is measured from the first attempt; with a timeout of 0, a failed search
          // gives up at once.
          if (getUnusedChunkTimeout == 0 || (DateTime.Now - startTime).TotalMilliseconds > getUnusedChunkTimeout)
          {
            if (log.IsDebugEnabled)
            {
              string usedChunksText = "";
              int usedLength = 0;
              lock (usedChunks)
              {
                foreach (int usedChunkBegin in usedChunks.Keys)
                {
                  usedLength += usedChunks[usedChunkBegin].length;
                  usedChunksText += string.Format("  {0} ({1}){2}", usedChunkBegin, usedChunks[usedChunkBegin], Environment.NewLine);
                }
              }
              log.Debug(string.Format(Messages.Log_UsedChunksList, usedLength, Environment.NewLine, Environment.NewLine, usedChunksText)); 
            }
            if (!withException)
            {
              return -1;
            }
            throw new SendBufferOverflow(length);
          }
        }
        // Sleeps outside both locks so Free can run between attempts.
        Thread.Sleep(1);
      }
    }

    /// <summary>
    /// Only the first call has any effect. The array and chunk table are dropped after the flag is
    /// set, so Fill, Free and GetUnusedChunk see the flag and return without touching them.
    /// </summary>
    public void Dispose()
    {
      lock(isDisposed)
      {
        if((bool)isDisposed)
        {
          return;
        }
        isDisposed = true;
      }
      
      usedChunks = null;
      content = null;
    }
  }
}
