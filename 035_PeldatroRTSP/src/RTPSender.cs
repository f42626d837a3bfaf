/*
 * Sends byte payloads as RTP packets over the RTP socket created by RtpUdpParticipant, with RTCP
 * off because no RTCP endpoints are passed. Each send fills one reused RTPPacket with the next
 * sequence number, the fixed payload type and a timestamp equal to the total payload bytes sent so
 * far. It then serializes the packet into a shared buffer and sends buffLength bytes of it to
 * rtpServer.
 */
using System;
using System.Net;
using System.Net.Sockets;
using System.Threading;

using Peldatro.DifferentPublishExceptions;

#region RTP sender
namespace Peldatro.RTSP
{
  public class RTPSender : RtpUdpParticipant
  {
    #region Fields
    private int payloadType;
    private uint lastSequenceNumber;
    private uint totalByteCount;
    private AutoResetEvent channelBussy = new AutoResetEvent(true);
    private RTPPacket packet = new RTPPacket();

    byte[] buffer = new byte[1024];
    uint buffLength;
    #endregion // Fields

    #region Constructors
    public RTPSender(IPEndPoint rtpClientEndpoint, IPEndPoint rtpServerEndpoint, int payloadType) 
      : base(rtpClientEndpoint, rtpServerEndpoint, null, null, 0)
    {
      this.payloadType = payloadType;
    }
    #endregion // Constructors

    #region Methods
    /// <summary>
    /// Sends data as RTP packet
    /// </summary>
    /// <param name="content"></param>
    public void SendData(byte[] content)
    {
      if (this.rtp_socket != null && this.rtpServer != null)
      {
        // The lock covers the packet fields, the shared buffer and SendTo.
        channelBussy.WaitOne();
        try
        {
          this.packet.Data = content;
          this.packet.SequenceNumber = lastSequenceNumber++;
          this.packet.PayloadType = this.payloadType;
          totalByteCount += (uint)content.Length;
          // E.g. payloads of 100 then 50 bytes get timestamps 100 and 150.
          this.packet.Timestamp = totalByteCount;

          this.buffLength = 0;
          this.packet.ToByteArray(ref this.buffer, ref this.buffLength);

          try
          {
            this.rtp_socket.SendTo(buffer, (int)this.buffLength, SocketFlags.None, this.rtpServer);
          }
          catch (Exception ex)
          {
            // Socket errors reach the caller wrapped, after finally has released channelBussy.
            throw new RTPPacketSendException(this.rtpServer, ex);
          }
        }
        finally { channelBussy.Set(); }
      }
    }
    #endregion // Methods
  }
}
#endregion // RTP sender
