/*
 * Manages one UDP socket for RTP and, when a local RTCP endpoint is given, a second one for RTCP;
 * each is bound to a local endpoint and connected to a remote one during construction.
 * StartReceive posts an asynchronous receive per channel. Its callback hands each datagram to the
 * subscriber delegate and then posts the next receive, forming a loop that runs until receiving is
 * disabled or, for RTCP, a socket error occurs. RTCP sending and the re-arming of RTCP receives
 * coordinate through the inherited rtcpChannelBusy event. Dispose shuts down both sockets, drops
 * the callbacks and sets that event.
 */
using System;
using System.Linq;
using System.Net;
using System.Net.Sockets;
using System.Threading;

using Peldatro.DifferentPublishExceptions;

namespace Peldatro.RTSP
{
    public class RtpUdpParticipant : RtpParticipant
    {
        #region Fields
        protected IPEndPoint rtpClient;
        protected IPEndPoint rtcpClient;

        protected AsyncCallback rtpReceiveCallback;
        protected AsyncCallback rtcpReceiveCallback;
        /// <summary>
        /// Size of each per-channel receive buffer, which is reused for every datagram on that
        /// channel.
        /// </summary>
        protected int receiveBufferSize = 8192;

        protected bool isRTCPUsed;

        protected Socket rtcp_socket;
        protected Socket rtp_socket;

        protected AsyncCallback rtcpSendCallback;

        private ReceiveState rtpReceiveState;
        private ReceiveState rtcpReceiveState;
        #endregion // Fields

        #region Properties
        public bool IsRTCPActive
        {
          get
          {
            return this.isRTCPUsed;
          }
        }

        public EndPoint LocalRTCPEndpoint
        {
          get
          {
            // Returns null when no RTCP client endpoint was given, because no RTCP socket exists
            // then.
            if (this.isRTCPUsed == true)
              return this.rtcp_socket.LocalEndPoint;

            return null;
          }
        }
        
        public EndPoint LocalRTPEndpoint
        {
          get
          {
            return this.rtp_socket.LocalEndPoint;
          }
        }

        public EndPoint RemoteRTCPEndpoint
        {
          get
          {
            if (this.IsRTCPActive == true)
              return this.rtcp_socket.RemoteEndPoint;

            return null;
          }
        }

        public EndPoint RemoteRTPEndpoint
        {
          get
          {
            return this.rtp_socket.RemoteEndPoint;
          }
        }
        #endregion // Properties

        #region Constructors
        public RtpUdpParticipant(IPEndPoint rtpClientEndpoint, IPEndPoint rtpServerEndpoint,
                                 IPEndPoint rtcpClientEndpoint, IPEndPoint rtcpServerEndpoint,
                                 int rtcpSendInterval)
            : base(rtpServerEndpoint, rtcpServerEndpoint, rtcpSendInterval)
        {
          // RTCP is enabled only by a local RTCP endpoint; a remote one on its own does not create
          // the socket.
          this.isRTCPUsed = rtcpClientEndpoint != null;

          // Each missing endpoint is replaced by IPAddress.Any with port 0; for a bound client
          // endpoint this means any interface and a port chosen by the system.
          if (rtpServerEndpoint != null)
            this.rtpServer = rtpServerEndpoint;
          else
            this.rtpServer = new IPEndPoint(IPAddress.Any, 0);

          if (rtpClientEndpoint != null)
            this.rtpClient = rtpClientEndpoint;
          else
            this.rtpClient = new IPEndPoint(IPAddress.Any, 0);

          if (rtcpServerEndpoint != null)
            this.rtcpServer = rtcpServerEndpoint;
          else
            this.rtcpServer = new IPEndPoint(IPAddress.Any, 0);

          if (rtcpClientEndpoint != null)
            this.rtcpClient = rtcpClientEndpoint;
          else
            this.rtcpClient = new IPEndPoint(IPAddress.Any, 0);

          // Init runs from this constructor, so an override in a derived class executes before
          // that class's constructor body.
          this.Init();
        }
        #endregion // Constructors

        #region Methods
        /// <summary>
        /// Initializes RTP and RTCP sockets
        /// </summary>
        protected virtual void Init()
        {
          this.rtp_socket = new Socket(AddressFamily.InterNetwork, SocketType.Dgram, ProtocolType.Udp);

          // Receive and send buffers are 524288 bytes; Connect makes rtpServer the default
          // destination and limits received datagrams to that peer.
          this.rtp_socket.ReceiveBufferSize = 524288;
          this.rtp_socket.Bind(this.rtpClient);
          this.rtp_socket.Connect(this.rtpServer);
          this.rtp_socket.SendBufferSize = 524288;

          if (this.isRTCPUsed)
          {
            this.rtcp_socket = new Socket(AddressFamily.InterNetwork, SocketType.Dgram, ProtocolType.Udp);

            this.rtcp_socket.Bind(this.rtcpClient);
            this.rtcp_socket.Connect(this.rtcpServer);
          }
        }

        /// <summary>
        /// Starts receiving process
        /// </summary>
        /// <param name="extRTPReceiveCallback">RTP data receive callback</param>
        /// <param name="extRTCPReceiveCallback">RTCP data receive callback</param>
        public override void StartReceive(RawDataReceiveDelegate extRTPReceiveCallback, RawDataReceiveDelegate extRTCPReceiveCallback)
        {
          // Repeated calls do nothing while receiveEnabled is already true.
          if (this.receiveEnabled == false)
          {
            try
            {
              base.StartReceive(extRTPReceiveCallback, extRTCPReceiveCallback);

              // Beginning RTP receiving (if subscriber set)
              if (extRTPReceiveCallback != null)
              {
                // RTP reception starts only when a subscriber is given; the state object carries
                // the buffer, socket and delegate through every callback.
                rtpReceiveState = new ReceiveState();
                rtpReceiveState.buffer = new byte[this.receiveBufferSize];
                rtpReceiveState.socket = this.rtp_socket;
                this.rtpReceiveCallback = new AsyncCallback(RTPReceiveCallback);
                rtpReceiveState.callback = extRTPReceiveCallback;
                this.rtp_socket.BeginReceive(rtpReceiveState.buffer, 0, rtpReceiveState.buffer.Length, SocketFlags.None, this.rtpReceiveCallback, rtpReceiveState);
              }

              // Beginning RTCP receiving
              if (this.isRTCPUsed)
              {
                try
                {
                  if (extRTCPReceiveCallback != null)
                  {
                    rtcpReceiveState = new ReceiveState();
                    rtcpReceiveState.buffer = new byte[this.receiveBufferSize];
                    rtcpReceiveState.socket = this.rtcp_socket;
                    rtcpReceiveState.callback = extRTCPReceiveCallback;
                    this.rtcpReceiveCallback = new AsyncCallback(RTCPReceiveCallback);

                    rtcpReceiveState.socket.BeginReceive(rtcpReceiveState.buffer, 0, rtcpReceiveState.buffer.Length, SocketFlags.None, this.rtcpReceiveCallback, rtcpReceiveState);
                  }
                }
                catch (Exception ex)
                {
                  // This exception is itself caught by the outer handler, so the caller receives a
                  // BeginReceiveRTPPacketException that wraps it.
                  throw new BeginReceiveRTCPPacketException(this.rtcpServer.Address, ex);
                }
              }

            }
            catch (Exception ex)
            {
              throw new BeginReceiveRTPPacketException(this.rtpServer.Address, ex);
            }
          }
        }

        #region Internal receive callback methods
        /// <summary>
        /// RTP receive callback method
        /// </summary>
        /// <param name="result"></param>
        private void RTPReceiveCallback(IAsyncResult result)
        {
          // The delegate is called synchronously on state.buffer before the next receive is
          // posted, so it has to copy any bytes it keeps.
          if (this.receiveEnabled)
          {
            ReceiveState state = null;
            try
            {
              state = (ReceiveState)result.AsyncState;

              // Packet arrived
              if (state != null)
              {
                // EndReceive failures and zero-length reads are dropped without publishing, and
                // re-arming is still attempted below.
                int bytesRead = state.socket.EndReceive(result);
                if (bytesRead > 0)
                {
                  // And pass it to received event
                  if (state.callback != null)
                    try
                    {
                      state.callback(state.buffer, 0, bytesRead);
                    }
                    catch (ThreadAbortException) { }
                    catch (Exception ex) { Microsoft.ApplicationBlocks.ExceptionManagement.ExceptionManager.Publish(new NewRTPPacketProcessException(this.rtpServer, ex)); }
                }
              }
            }
            catch (ThreadAbortException)
            {
            }
            catch (System.Exception)
            {
            }

            // Continuing RTP receiving
            try
            {
              // The loop stops once receiveEnabled is false or the socket reports it is no longer
              // connected.
              if (this.receiveEnabled && state.socket.Connected == true)
                state.socket.BeginReceive(state.buffer, 0, state.buffer.Length, SocketFlags.None, this.rtpReceiveCallback, state);
            }
            catch (ThreadAbortException)
            { }
            catch (Exception ex)
            {
              Microsoft.ApplicationBlocks.ExceptionManagement.ExceptionManager.Publish(new BeginReceiveRTPPacketException(this.rtpServer.Address, ex));
            }
          }
        }

        /// <summary>
        /// RTCP receive callback method
        /// </summary>
        /// <param name="result"></param>
        private void RTCPReceiveCallback(IAsyncResult result)
        {
          // Sets rtcpChannelBusy on entry and waits on it before re-arming, so re-arming contends
          // with SendRtcpPacket, which waits on the same event before each send.
          this.rtcpChannelBusy.Set();

          if (this.receiveEnabled)
          {
            // A SocketException from EndReceive sets this flag and ends the RTCP loop; other
            // failures are published and the loop continues.
            bool isDisconnected = false;
            ReceiveState state = (ReceiveState)result.AsyncState;
            if (state != null && state.socket != null)
            {
              try
              {
                int bytesRead = state.socket.EndReceive(result);
                if (bytesRead > 0)
                {
                  //And pass it to received event
                  if (state.callback != null)
                    try
                    {
                      state.callback(state.buffer, 0, bytesRead);
                    }
                    catch (ThreadAbortException) { }
                    catch (Exception ex) { Microsoft.ApplicationBlocks.ExceptionManagement.ExceptionManager.Publish(new NewRTCPPacketProcessException(this.rtcpServer, ex)); }
                }
              }
              catch (ThreadAbortException) { }
              catch (SocketException) { isDisconnected = true; }
              catch (Exception ex)
              {
                Microsoft.ApplicationBlocks.ExceptionManagement.ExceptionManager.Publish(new EndReceiveRTCPPacketException(this.rtcpServer, ex));
              }
            }

            // Beginning RTCP receiving again
            if (!isDisconnected)
            {
              // Blocks while the event is unsignalled; it is set on entry above, by
              // RTCPSendCallback and by Dispose.
              this.rtcpChannelBusy.WaitOne();              
              if (this.receiveEnabled && state.socket != null)
              {
                try
                {
                  state.socket.BeginReceive(state.buffer, 0, state.buffer.Length, SocketFlags.None, this.rtcpReceiveCallback, state);
                }
                catch (ThreadAbortException) { }
                catch (Exception ex)
                {
                  Microsoft.ApplicationBlocks.ExceptionManagement.ExceptionManager.Publish(new BeginReceiveRTCPPacketException(this.rtcpServer.Address, ex));
                }
              }
            }
          }
        }
        #endregion // Internal receive callback methods

        #region RTCP send methods
        /// <summary>
        /// Internal RTCP packet sender
        /// </summary>
        /// <param name="buffer"></param>
        protected override void SendRtcpPacket(byte[] buffer, uint senderSSRC)
        {
          // Starts the send asynchronously without waiting for it; rtcpChannelBusy is taken before
          // the send and set again in RTCPSendCallback when it completes.
          if ((bool)this.isDisposed == false && rtcp_socket != null)
          {
            this.rtcpChannelBusy.WaitOne();
            // Locks on the isDisposed object and re-checks the flag and socket, since Dispose may
            // have run while this thread waited on the event.
            lock (this.isDisposed)
            {
              //To provent call even after disposing
              if ((bool)this.isDisposed == false && rtcp_socket != null)
              {
                // The completion callback is created once and reused for later sends.
                if (this.rtcpSendCallback == null)
                  this.rtcpSendCallback = new AsyncCallback(RTCPSendCallback);
                rtcp_socket.BeginSend(buffer, 0, buffer.Length, SocketFlags.None, this.rtcpSendCallback, null);
              }
            }

          }
        }

        /// <summary>
        /// RTCP packet sending callback method
        /// </summary>
        /// <param name="result"></param>
        private void RTCPSendCallback(IAsyncResult result)
        {
          // Releases rtcpChannelBusy for the next send or receive re-arm.
          this.rtcpChannelBusy.Set();
        }
        #endregion // RTCP send methods
        #endregion // Methods

        #region IDisposable implementation
        public override void Dispose()
        {
          // Runs only while isDisposed is false, and base.Dispose comes first.
          if ((bool)this.isDisposed == false)
          {
            base.Dispose();

            if (this.rtp_socket != null)
            {
              try
              {
                try
                {
                  // Shutdown and Close errors are swallowed, and the field is nulled in finally
                  // either way.
                  rtp_socket.Shutdown(SocketShutdown.Both);
                  rtp_socket.Close();
                }
                catch { }
              }
              finally { rtp_socket = null; }
            }
            if (this.rtcp_socket != null)
            {
              try
              {
                try
                {
                  rtcp_socket.Shutdown(SocketShutdown.Both);
                  rtcp_socket.Close();
                }
                catch { }
              }
              finally { rtcp_socket = null; }
            }

            // Releases any thread blocked on rtcpChannelBusy in SendRtcpPacket or in the RTCP
            // receive callback.
            this.rtcpChannelBusy.Set();

            this.rtpReceiveState = null;
            this.rtcpReceiveState = null;
            this.rtpReceiveCallback = null;
            this.rtcpReceiveCallback = null;
            this.rtcpSendCallback = null;
          }
        }
        #endregion // IDisposable implementation
    }
}
