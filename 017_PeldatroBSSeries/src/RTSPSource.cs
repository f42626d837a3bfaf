/*
 * Passes its connection arguments unchanged to the WebSourceView RTSP source and turns on periodic
 * RTCP sending at Constants.rtcpSendInterval.
 */
using Peldatro.CameraStream;
using VideoSource;

namespace Peldatro.BSSeries
{
    public class RTSPSource : Peldatro.WebSourceView.RTSPSource
    {
        public RTSPSource(string endAddress, ConString connectingParams, StreamInfo streamInfo)
            : base(endAddress, connectingParams, streamInfo)
        {
            this.RTCPSendEnabled = true;

            this.RTCPSendInterval = Constants.rtcpSendInterval;
        }

    }
}
