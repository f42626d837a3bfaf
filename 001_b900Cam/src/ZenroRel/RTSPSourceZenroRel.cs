/*
 * Sets up the base RTSP source for B-series cameras with the given endpoint, connection and stream
 * parameters. It also turns on RTCP sending at the interval defined in b900Constant.
 */
using Peldatro.WebSourceView;
using Peldatro.CameraStream;
using VideoSource;
using Peldatro.BSeries.CamSettings;

namespace b900Cam.ZenroRel 
{
    /// <summary>
    /// Источник мультимедиа-данных для камер серии "B"
    /// </summary>
    public class RTSPSourceZenroRel : RTSPSource
    {
        public RTSPSourceZenroRel(string endAddress, ConString connectingParams, StreamInfo streamInfo)
            : base(endAddress, connectingParams, streamInfo)
        {
            this.RTCPSendEnabled = true;
            this.RTCPSendInterval = b900Constant.rtcpSendInterval;
        }
    }
}
