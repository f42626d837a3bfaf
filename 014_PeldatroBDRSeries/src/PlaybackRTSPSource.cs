/*
 * Plays a device's recorded archive over RTSP. Start gets or reuses a playback key from the
 * device, asks the device to play from the given time, then opens the RTSP stream; Stop ends the
 * device playback before stopping the stream. Each received frame refreshes the activity time that
 * decides whether the key can be reused.
 */
using System;

using Peldatro.CameraStream;
using VideoSource;
using Peldatro.RecordFileStream;
using Peldatro.WebSourceView;


namespace Peldatro.BDRSeries
{
    public class PlaybackRTSPSource : RTSPSource
    {
        private Device device;

		// время активности воспроизведения архива - если срок которого истек - приходится обновить ключ
        private string playbackKey = "";
        private DateTime lastRtspStreamingActivity = DateTime.MinValue;
        private TimeSpan rtspStreamingInactivityLimit = new TimeSpan(0, 2, 0);


        public PlaybackRTSPSource(Device device)
        {
            this.device = device;

            connectingParams = device.conString;

            // The channel is padded to two digits, e.g. channel 3 gives CH03MPB.
            this.source = string.Format("CH{0}MPB", device.conString.channel.ToString("D2"));
            this.streamInfo = new StreamInfo();
            streamInfo.RtspPort = 554;

            // без разницы что устанавливать, т.к. поддерживается только RTPOverTCP
            streamInfo.TransportProtocolType = NET_PROTOCOL_TYPE.TCP;
        }

        public void Start(DateTime playClock)
        {
            // A new key is requested when none is held, none has been requested yet, or no frame
            // has arrived for over two minutes; otherwise the earlier key is reused.
            if (string.IsNullOrEmpty(playbackKey) || 
                this.lastRtspStreamingActivity == DateTime.MinValue || 
                (DateTime.Now - this.lastRtspStreamingActivity).TotalSeconds > this.rtspStreamingInactivityLimit.TotalSeconds)
            {
                playbackKey = device.GetPlaybackKey();

                this.lastRtspStreamingActivity = DateTime.Now;
            }

            device.StartPlayback(playbackKey, playClock);
	
			OpenStream();
			
			base.Start("", "", 0);
		}

		public override void Stop()
        {
            if (!string.IsNullOrEmpty(playbackKey))
            {
                device.StopPlayback(playbackKey);
            }

            base.Stop();
        }

        protected override void OnNewFrame(StreamFrame frame)
        {
            this.lastRtspStreamingActivity = DateTime.Now;
            base.OnNewFrame(frame);
        }
    }
}
