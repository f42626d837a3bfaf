namespace Peldatro.RTSP
{
    /// <summary>
    /// Тип элемента описательной информации
    /// </summary>
    enum ChunkType
    {
        /// <summary>
        /// CNAME
        /// </summary>
        SDES_CNAME = 1,


        /// <summary>
        /// NAME
        /// </summary>
        SDES_NAME = 2,


        /// <summary>
        /// EMAIL
        /// </summary>
        SDES_EMAIL = 3,


        /// <summary>
        /// PHONE
        /// </summary>
        SDES_PHONE = 4,


        /// <summary>
        /// LOC
        /// </summary>
        SDES_LOC = 5,


        /// <summary>
        /// TOOL
        /// </summary>
        SDES_TOOL = 6,


        /// <summary>
        /// NOTE
        /// </summary>
        SDES_NOTE = 7,


        /// <summary>
        /// PRIV
        /// </summary>
        SDES_PRIV = 8
    }
}
