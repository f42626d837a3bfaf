/*
 * Turns the RTP packets queued for one H.264 frame into a single byte stream where each NAL unit
 * is preceded by the start code 00 00 00 01. GetFrameContent walks the queue under its lock and
 * picks a path from the NAL type in each packet's first byte. Aggregation packets go to
 * DePacketizationSTAP_A and fragments to DePacketizationFU_A, and both append through a shared ref
 * index. Errors are collected in frameError rather than thrown, and any recorded error makes the
 * frame lost with a result length of 0.
 */
using System;
using System.Threading;
using VideoSource;

using Peldatro.DifferentPublishExceptions;

namespace Peldatro.RTSP
{
  public class RTPFrame_H264 : RTPFrame
  {
    #region Fields
    private byte[] pic_parameter_set_nal_unit;
    private byte[] seq_parameter_set_nal_unit;
    #endregion // Fields

    #region Constructors
    public RTPFrame_H264(ConString connParams, byte[] seq_parameter_set_nal_unit, byte[] pic_parameter_set_nal_unit)
      : base(connParams)
    {
      this.seq_parameter_set_nal_unit = seq_parameter_set_nal_unit;
      this.pic_parameter_set_nal_unit = pic_parameter_set_nal_unit;
    }
    #endregion // Constructors

    #region Methods
    /// <summary>
    /// Writes the frame into content, reallocating it only when too small, and returns the number
    /// of bytes written; 0 means Check failed or an error was recorded.
    /// </summary>
    public override int GetFrameContent(ref byte[] content)
    {
      int index = 0;

      try
      {
        lock (this.packetQueue)
        {
          if (this.Check())
          {
            int nal_unit_type = 0;
            int stopBitsCount = 0,
                startBitsCount = 0; // Used just as counters, it seems that can not be negative

            // Calculating necessary array byte length and allocating required amount of memory
            // A STAP-A packet of small units grows most: 3 bytes give 5.
            if (content == null || content.Length < this.pushedBytes * 2 + (this.packetQueue.Count * 4))
              content = new byte[this.pushedBytes * 2 + (this.packetQueue.Count * 4)];

            foreach (var packet in this.packetQueue.Values)
            {
              try
              {
                // The low five bits of the first payload byte give the NAL unit type: 1 is a
                // single unit, 24 an aggregation (STAP-A) and 28 a fragment (FU-A); e.g. 0x7C
                // gives 28.
                nal_unit_type = packet.Data[0] & 0x1f;
                switch (nal_unit_type)
                {
                  #region SingleNALPacket
                  case 1:
                    {
                      //Setting the start bits and copying packet data
                      content[index++] = 0;
                      content[index++] = 0;
                      content[index++] = 0;
                      content[index++] = 1;
                      System.Buffer.BlockCopy(packet.Data, 0, content, index, (int)packet.DataSize); index += (int)packet.DataSize;
                      break;
                    }
                  #endregion // SingleNALPacket

                  #region STAPPacket
                  case 24:
                    {
                      this.DePacketizationSTAP_A(packet.Data, (int)packet.DataSize, ref content, ref index);
                      break;
                    }
                  #endregion // STAPPacket

                  #region FUPacket
                  case 28:
                    {
                      this.DePacketizationFU_A(packet.Data, (int)packet.DataSize, ref content, ref index, ref startBitsCount, ref stopBitsCount);
                      break;
                    }
                  #endregion // FUPacket

                  default:
                    {
                      //Setting the start bits and copying packet data
                      content[index++] = 0;
                      content[index++] = 0;
                      content[index++] = 0;
                      content[index++] = 1;
                      System.Buffer.BlockCopy(packet.Data, 0, content, index, (int)packet.DataSize); index += (int)packet.DataSize;
                      break;
                    }
                }
              }
              catch (Exception ex) { this.frameError.Add(new H264RTPPacketParsingException(this.connParams, packet.SequenceNumber, packet.Timestamp, nal_unit_type, ex)); }
              finally
              {
                // Runs for every packet, whether parsing failed or not, so pushedBytes drops by
                // each packet's size and its data is released even when parsing throws.
                this.pushedBytes -= packet.DataSize;
                packet.Data = null;
              }
            }

            // FU-A start and end flags are counted across the whole frame; unequal counts, e.g. 2
            // starts and 1 end, mean a fragmented unit lost its first or last piece.
            if (startBitsCount != stopBitsCount)
              this.frameError.Add(new StartStopBitsNotCorrespondingException(this.connParams, startBitsCount, stopBitsCount, this.timestamp));
          }
        }
      }
      catch (ThreadAbortException) { }
      catch (Exception ex) { this.frameError.Add(new FrameDepacketizationException(this.connParams, StreamFormat.H264, this.timestamp, ex)); }
      finally
      {
        lock (this.packetQueue)
        {
          // Runs even when Check fails or an exception escapes, leaving the queue empty for the
          // next frame.
          packetQueue.Clear();
        }
      }

      // Any recorded error discards the whole frame: it is marked lost and the returned length is
      // 0, although bytes may already sit in content.
      if (this.frameError.Count > 0)
      {
        this.isLost = true;
        index = 0;
      }

      return index;
    }

    private void DePacketizationSTAP_A(byte[] data, int dataLength, ref byte[] destinationArray, ref int destinationIndex)
    {
      // d starts at 1 to skip the STAP-A header byte, and each unit is a 16-bit big-endian size
      // followed by that many bytes; e.g. 18 00 02 AA BB 00 01 CC (length 8) yields AA BB, then
      // CC, ending with d = 8.
      int d = 1;
      int nalSize;
      while (d + 2 < dataLength)
      {
        nalSize = (data[d++] << 8 | data[d++]) & 0xFFFF;
        // A size that runs past the packet end stops parsing without an error and keeps the units
        // already written.
        if (d + nalSize > dataLength)
          return;

        //Setting the start bits and copying packet data
        destinationArray[destinationIndex++] = 0;
        destinationArray[destinationIndex++] = 0;
        destinationArray[destinationIndex++] = 0;
        destinationArray[destinationIndex++] = 1;
        System.Buffer.BlockCopy(data, d, destinationArray, destinationIndex, nalSize); destinationIndex += nalSize;

        d += nalSize;
      }
    }

    private void DePacketizationFU_A(byte[] data, int dataLength, ref byte[] destinationArray, ref int destinationIndex, ref int startBitsCount, ref int stopBitsCount)
    {
      byte fu_header = data[1];
      bool s = (byte)(fu_header & 0x80) == 0x80,
           e = (byte)(fu_header & 0x40) == 0x40;

      if (s == true) startBitsCount++;
      if (e == true) stopBitsCount++;

      // A fragment seen before any start fragment in this frame is reported once: a
      // StartBitNotFoundException is added only when the last recorded error is not already one.
      if (startBitsCount == 0)
        if (this.frameError.Count == 0 || this.frameError[this.frameError.Count - 1] is StartBitNotFoundException == false)
        {
          string byteString = "";
          ByteToString(data, ref byteString, 0, 2);
          this.frameError.Add(new StartBitNotFoundException(this.connParams, this.timestamp, byteString));
        }

      if (s == true)
      {
        //Setting the start bits and coopying FU indicator and FU header
        destinationArray[destinationIndex++] = 0;
        destinationArray[destinationIndex++] = 0;
        destinationArray[destinationIndex++] = 0;
        destinationArray[destinationIndex++] = 1;
        byte indicator = data[0];
        // Rebuilds the NAL header from the indicator's F and NRI bits and the FU header's type
        // bits; e.g. indicator 0x7C with header 0x85 gives 0x60 | 0x05 = 0x65.
        destinationArray[destinationIndex++] = (byte)((byte)(indicator & 0xE0) | (byte)(fu_header & 0x1F));
      }
      // Every fragment's payload after the two-byte indicator and header is appended, so middle
      // and end fragments continue the unit opened by the start fragment.
      System.Buffer.BlockCopy(data, 2, destinationArray, destinationIndex, dataLength - 2); destinationIndex += (dataLength - 2);
    }

    private void ByteToString(byte[] byteArray, ref string byteString, int start, int len)
    {
      // Renders each byte in range as eight binary digits, most significant first, followed by a
      // comma; e.g. 0x85 gives "10000101,".
      for (int i = start; i < byteArray.Length && i < start + len; i++)
      {
        byteString += ((byte)(byteArray[i] & 0x80) == 0x80) ? "1" : "0";
        byteString += ((byte)(byteArray[i] & 0x40) == 0x40) ? "1" : "0";
        byteString += ((byte)(byteArray[i] & 0x20) == 0x20) ? "1" : "0";
        byteString += ((byte)(byteArray[i] & 0x10) == 0x10) ? "1" : "0";
        byteString += ((byte)(byteArray[i] & 0x08) == 0x08) ? "1" : "0";
        byteString += ((byte)(byteArray[i] & 0x04) == 0x04) ? "1" : "0";
        byteString += ((byte)(byteArray[i] & 0x02) == 0x02) ? "1" : "0";
        byteString += ((byte)(byteArray[i] & 0x01) == 0x01) ? "1" : "0";
        byteString += ",";
      }
    }
    #endregion // Methods
  }
}
