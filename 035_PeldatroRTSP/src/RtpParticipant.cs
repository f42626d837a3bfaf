using System;
using System.Net;
using System.Net.Sockets;
using System.Threading;
using Microsoft.ApplicationBlocks.ExceptionManagement;

namespace Peldatro.RTSP
{
    /// <summary>
    /// A member of an RTP session on the far side: receives its RTP and RTCP data and, every
    /// RTCPSendInterval milliseconds while receiving, sends it the RTCP packets that the
    /// RTCPTimer handlers form.
    /// </summary>
    public abstract class RtpParticipant : IDisposable
    {
        protected IPEndPoint rtpServer;
        protected IPEndPoint rtcpServer;
        protected bool receiveEnabled;
        /// <summary>
        /// Boxed flag, also the lock for disposing.
        /// </summary>
        protected object isDisposed = false;
        /// <summary>
        /// Signalled while the RTCP channel is free.
        /// </summary>
        protected AutoResetEvent rtcpChannelBusy = new AutoResetEvent(true);
        protected RawDataReceiveDelegate rawDataRTPReceiveCallback;
        protected RawDataReceiveDelegate rawDataRTCPReceiveCallback;

        private int rtcpSendInterval;
        private Timer rtcpTimer;

        /// <summary>
        /// Asked for the RTCP packets to send on each tick.
        /// </summary>
        public event RTCPTimerHandler RTCPTimer;

        /// <summary>
        /// Milliseconds between RTCP reports; 0 sends none.
        /// </summary>
        public int RTCPSendInterval
        {
            get { return rtcpSendInterval; }
            set
            {
                rtcpSendInterval = value;
                if (rtcpTimer != null)
                    rtcpTimer.Change(receiveEnabled && value > 0 ? value : Timeout.Infinite, value > 0 ? value : Timeout.Infinite);
            }
        }

        protected RtpParticipant(IPEndPoint rtpServer, IPEndPoint rtcpServer, int rtcpSendInterval)
        {
            this.rtpServer = rtpServer;
            this.rtcpServer = rtcpServer;
            this.rtcpSendInterval = rtcpSendInterval;
        }

        public virtual void StartReceive(RawDataReceiveDelegate extRTPReceiveCallback, RawDataReceiveDelegate extRTCPReceiveCallback)
        {
            rawDataRTPReceiveCallback = extRTPReceiveCallback;
            rawDataRTCPReceiveCallback = extRTCPReceiveCallback;
            receiveEnabled = true;
            if (rtcpTimer == null)
                rtcpTimer = new Timer(RtcpTimerTick);
            RTCPSendInterval = rtcpSendInterval;
        }

        public virtual void StopReceive()
        {
            receiveEnabled = false;
            if (rtcpTimer != null)
                rtcpTimer.Change(Timeout.Infinite, Timeout.Infinite);
        }

        /// <summary>
        /// Sends one RTCP packet about the source senderSSRC.
        /// </summary>
        protected abstract void SendRtcpPacket(byte[] buffer, uint senderSSRC);

        private void RtcpTimerTick(object state)
        {
            RTCPTimerHandler handler = RTCPTimer;
            if (handler == null || !receiveEnabled)
                return;
            try
            {
                foreach (RTCPCompoundPacket packet in handler(this))
                    SendRtcpPacket(packet.ToByteArray(), packet.SourceSSRC);
            }
            catch (ThreadAbortException) { }
            catch (Exception ex)
            {
                ExceptionManager.Publish(new RTCPPacketSendException(rtcpServer, ex));
            }
        }

        public virtual void Dispose()
        {
            lock (isDisposed)
            {
                if ((bool)isDisposed)
                    return;
                isDisposed = true;
            }
            StopReceive();
            if (rtcpTimer != null)
            {
                rtcpTimer.Dispose();
                rtcpTimer = null;
            }
        }
    }

    /// <summary>
    /// What one asynchronous receive of a UDP participant carries.
    /// </summary>
    internal class ReceiveState
    {
        public byte[] buffer;
        public Socket socket;
        public RawDataReceiveDelegate callback;
    }
}
