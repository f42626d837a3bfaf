/*
 * Video options for this camera series that keep the transport settings in one StreamInfo object
 * and expose them as properties shaped like other cameras' settings; a new instance starts with
 * TCP transport and RTSP port 554.
 */
using System;

using Peldatro.CameraStream;
using VideoSource;
using Peldatro.WebSourceView;
using OEMResources;

namespace Peldatro.BDRSeries
{
    public class BDRSeriesVideoOptions : VideoOptions, ICloneable
    {
        #region адаптация к интерфейсу других камер

        /// <summary>
        /// Backing store for TransportProtocolType and RtspPort; both properties read and write
        /// straight through it, so setting it to null makes them throw.
        /// </summary>
        public StreamInfo StreamInfo { get; set; }
        public NET_PROTOCOL_TYPE TransportProtocolType 
                        // write (не важно к какому типу относить чтение) для сохранения на совместимость с интерфейсом настроек
        { get { return this.StreamInfo.TransportProtocolType; }
            set { this.StreamInfo.TransportProtocolType = value; }
        }

        public NET_PROTOCOL_TYPE DefaultTransportProtocolType
        {
            get { return NET_PROTOCOL_TYPE.TCP;  }
        }
        
        public int RtspPort
        {
            get { return this.StreamInfo.RtspPort; }
            set { this.StreamInfo.RtspPort = value; }
        }

        public BDRSeriesVideoOptions()
        {
            this.StreamInfo = new StreamInfo();
            this.TransportProtocolType = this.DefaultTransportProtocolType;
            this.RtspPort = 554;
        }

        #endregion

        public override object Clone()
        {
            // MemberwiseClone copies the StreamInfo reference, so a clone and its source share one
            // StreamInfo and a port or transport change on either shows in both.
            return this.MemberwiseClone();
        }
    }
    
}
