using log4net;

namespace Peldatro.RTSP
{
    /// <summary>
    /// Тип RTCP-пакета
    /// </summary>
    public enum RTCPType : int
    {
        /// <summary>
        /// SR
        /// </summary>
        SR = 200,

        
        /// <summary>
        /// RR
        /// </summary>
        RR = 201,

        
        /// <summary>
        /// SDES
        /// </summary>
        SDES = 202,

        
        /// <summary>
        /// BYE
        /// </summary>
        BYE = 203,

        
        /// <summary>
        /// APP
        /// </summary>
        APP = 204,


        // RFC 4585, сообщения обратной связи

        /// <summary>
        /// RTCP-Transport Layer Feedback Messages, RTPFB
        /// </summary>
        RTPFB = 205,


        /// <summary>
        /// PSFB
        /// </summary>
        PSFB = 206
    }
}
