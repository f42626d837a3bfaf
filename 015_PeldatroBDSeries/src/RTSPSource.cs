/*
 * Sets up the base RTSP source so that it sends RTCP reports at the interval given by
 * BDSeriesConstant from construction.
 */
using Peldatro.CameraStream;
using VideoSource;

namespace Peldatro.BDSeries
{
    public class RTSPSource : WebSourceView.RTSPSource
    {
        public RTSPSource(string endAddress, ConString connectingParams, StreamInfo streamInfo)
            : base(endAddress, connectingParams, streamInfo)
        {
            RTCPSendEnabled = true;
            RTCPSendInterval = BDSeriesConstant.rtcpSendInterval;
        }
    }
}
