/*
 * Holds RTP destination addresses, a port for each stream type, and a TTL, with a member-by-member
 * Clone.
 */
using System;
using Peldatro.Camera;

namespace Peldatro.BDSeries
{
    public class RTPOptions : ICloneable
    {
        private string videoIP;
        private string audioIP;

        private ushort h264Port;
        private ushort h264Port2;
        private ushort mjpegPort;
        private ushort mpegPort;
        private ushort audioPort;

        private ushort ttl;


        public string VideoIP
        {
            get { return videoIP; }
            set { videoIP = value; }
        }

        public string AudioIP
        {
            get { return audioIP; }
            set { audioIP = value; }
        }

        public ushort H264Port
        {
            get { return h264Port; }
            set { h264Port = value; }
        }

        public ushort H264Port2
        {
            get { return h264Port2; }
            set { h264Port2 = value; }
        }

        public ushort MjpegPort
        {
            get { return mjpegPort; }
            set { mjpegPort = value; }
        }

        public ushort MpegPort
        {
            get { return mpegPort; }
            set { mpegPort = value; }
        }

        public ushort AudioPort
        {
            get { return audioPort; }
            set { audioPort = value; }
        }

        public ushort TTL
        {
            get { return ttl; }
            set { ttl = value; }
        }

        /// <summary>
        /// Explicit interface implementation, so Clone is reached only through ICloneable, as in
        /// the list Clone extension; it copies all eight fields.
        /// </summary>
        object ICloneable.Clone()
        {
            return new RTPOptions
            {
                audioIP = this.audioIP,
                audioPort = this.audioPort,
                h264Port = this.h264Port,
                h264Port2 = this.h264Port2,
                mjpegPort = this.mjpegPort,
                mpegPort = this.mpegPort,
                ttl = this.ttl,
                videoIP = this.videoIP
            };
        }
    }
}
