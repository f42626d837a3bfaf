/*
 * Sets up an RTSP stream for this camera family. It stores the connection and stream settings, may
 * switch RTSP on in the camera only when there are no open connections, and enables periodic RTCP
 * sending for TCP transport or when the device requires feedback. Then it opens the stream. Any
 * failure disposes the partly built source and rethrows the original exception.
 */
using System;
using log4net;
using VideoSource;
using Peldatro.Camera;
using Peldatro.WebSourceView;
using System.Runtime.Remoting.Messaging;
using Peldatro.CameraStream;

namespace Peldatro.NSeries
{
    public class RTSPSource : global::Peldatro.WebSourceView.RTSPSource
    {
        private Camera device;

        public RTSPSource(string endAddress, ConString connectingParams, StreamInfo streamInfo, Camera device)
        {
            try
            {
                this.connectingParams = connectingParams;
                this.streamInfo = streamInfo;

                source = endAddress;
                this.device = device;

                bool isEnable = false;
                // The connection count is read before the RTSP check and decides whether RTSP may
                // be switched on.
                int connectingCount = HttpSource.GetConnectingCount(device);

                // RTSP is switched on only when IsRTSPEnabled returns false and sets isEnable to
                // true. With any other combination nothing is changed and the stream is still
                // opened.
                if (HttpSource.IsRTSPEnabled(device, out isEnable) == false)
                {
                    if (isEnable)
                    {
                        if (connectingCount == 0)
                        {
                            HttpSource.SetRTSPEnabled(connectingParams, true);
                        }
                        else
                        {
                            // With one or more open connections the setting is left alone and this
                            // exception stops construction.
                            throw new RTSPCannotChangedException(this.connectingParams);
                        }
                    }
                }

                if (streamInfo.TransportProtocolType == NET_PROTOCOL_TYPE.TCP || device.IsRtspOnTcpNeedFeedback)
                {
                    RTCPSendEnabled = true;
                    RTCPSendInterval = NSeriesConstant.rtcpSendInterval;
                }

                OpenStream();
            }
            catch (Exception)
            {
                // Frees whatever was set up before the failure; the bare throw keeps the original
                // stack trace.
                Dispose();
                throw;
            }
        }
    }
}
