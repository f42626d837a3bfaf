/*
 * Describes one change to a send buffer region: whether it was filled or freed, where it starts,
 * how many bytes it spans and which chunk id it belongs to. Every value is set at construction and
 * can only be read afterwards.
 */
using System;
namespace Peldatro.Net
{
  public enum SendBufferOperation
  {
    Fill,Free
  }
  
  public class FillFreeSendBufferEventArgs : EventArgs
  {
    private SendBufferOperation operation;
    
    private int offset;
    
    private int length;

    public int Id
    {
      get { return chunkId; }
    }

    public SendBufferOperation Operation
    {
      get { return operation; }
    }

    public int Offset
    {
      get { return offset; }
    }

    public int Length
    {
      get { return length; }
    }

    private int chunkId = -1;

    public FillFreeSendBufferEventArgs(SendBufferOperation operation, int offset, int length, int chunkId)
    {
      this.chunkId = chunkId;
      this.operation = operation;
      this.offset = offset;
      this.length = length;
    }
  }
}
