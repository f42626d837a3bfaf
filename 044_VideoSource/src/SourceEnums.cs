/*
 * Enumerations for device series, connection state, audio input and serial parity, each giving
 * several spellings one numeric value so that names used by different drivers or versions map onto
 * one member. Each alias is assigned the member it stands for. A following member without an
 * initializer continues from that value plus one, so aliases never shift the numbering.
 */
namespace VideoSource
{
    /// <summary>
    /// Device series. Names of one series from different versions share its value; the
    /// connection table stores the name (ToolsClass.String2CamType reads it back).
    /// </summary>
    public enum CamType
    {
        unknown,
        Auto,
        NORMAL,
        /// <summary>
        /// Aliases after NORMAL (2) keep N_SERIES at 3, because it follows BSeries, which also
        /// equals 2.
        /// </summary>
        B900 = NORMAL, BSeries = NORMAL,
        N_SERIES,
        BD_SERIES,
        BDSeries = BD_SERIES, PELDATRO = BD_SERIES,
        BS_SERIES,
        BSSeries = BS_SERIES, BS = BS_SERIES, Peldatro_BS = BS_SERIES,
        NVR_Main,
        NVR = NVR_Main,
        BDRSeries = NVR_Main, Peldatro = NVR_Main,
        Standart,
        MJPEG,
        MJpeg = MJPEG,
        HttpMJpegReader,
        VOD,
        Himax,
        cs600,
        cs800,
        b3000h,
        b2100p,
    }

    /// <summary>
    /// Connection state of a device. The drivers of different versions name the same state
    /// differently; those names share its value.
    /// </summary>
    public enum ConStatus
    {
        /// <summary>
        /// Disconnected is value 0, so a ConStatus field that was never assigned reads as
        /// Disconnected, not as none.
        /// </summary>
        Disconnected,
        /// <summary>
        /// When several names share a value, Enum.ToString may return any one of them, so compare
        /// values rather than text.
        /// </summary>
        Disconnect = Disconnected, csDisconnected = Disconnected, Discon = Disconnected,
        DISCONECTED = Disconnected, NotConnected = Disconnected, NOT_CONNECTED = Disconnected,
        IS_DISCONNECTED = Disconnected, CON_ST_CLOSED = Disconnected,
        DVR_OFFLINE = Disconnected, CAMERA_DISCONNECTED = Disconnected, Logout = Disconnected,
        Stoped = Disconnected, CON_USERSEL_DISCON = Disconnected,
        Connecting,
        CONNECTING = Connecting, conecting = Connecting, CON_ST_OPENING = Connecting,
        CONNECTION_IN_PROGRESS = Connecting, AskingUser = Connecting,
        Connected,
        CONNECTED = Connected, CONECTED = Connected, CON_CONNECTED = Connected,
        csConnected = Connected, Conn = Connected, CON_OPEN = Connected,
        CON_CONNECT = Connected, CON_READY = Connected, Open2Connect = Connected, OK = Connected,
        ok = Connected, IS_CONNECTED = Connected, DVR_ONLINE = Connected, Logon = Connected, NotConnection = Connected,
        Reconnecting,
        Reconnect = Reconnecting, RECONNECTING = Reconnecting, reconnecting = Reconnecting,
        InProgress = Reconnecting,
        ConnectionError,
        ConnectError = ConnectionError, ConnectionErr = ConnectionError, ConnError = ConnectionError,
        CONNECTION_ERROR = ConnectionError, ConnectingError = ConnectionError,
        errConecting = ConnectionError, CON_CONN_ABNORMAL = ConnectionError, ConnectionLost = ConnectionError,
        ERROR = ConnectionError,
        VideoLost,
        errVidLoad = VideoLost,
        StreamError,
        StreamingError = StreamError, CAMERA_STREAM_ERROR = StreamError, NoStream = StreamError,
        StreamFatal = StreamError,
        DISCONNECTING,
        Reboot,
        Dispose,
        /// <summary>
        /// none is 10, after the ten states above it; NoInit shares that value.
        /// </summary>
        none,
        NoInit = none,
        WaitReconnect,
        DoReconnect,
        paused,
        invalodConStr,
        INVALID,
        WaitConfirm,
        ReadyToConnect,
        RecordRequest,
        VideoSrcAquire,
        Archive,
        Updating,
    }

    public enum AudioSource
    {
        /// <summary>
        /// Only the three base members carry a Name attribute; the aliases, MIC1N, MIC1F and
        /// Default have none.
        /// </summary>
        [Name("None")]
        none,
        NULL = none,
        [Name("Mic")]
        Mic,
        MIC = Mic, Microphone = Mic, AUDIO_SRC_MIC = Mic,
        [Name("LineIn")]
        LineIn,
        LINEIN = LineIn, LineInput = LineIn, Line = LineIn, AUDIO_SRC_LINEIN = LineIn,
        MIC1N,
        MIC1F,
        Default,
    }

    /// <summary>
    /// Serial port parity, numbered as the device's port settings code it.
    /// </summary>
    public enum CheckType
    {
        /// <summary>
        /// The explicit values 0 to 4 stay fixed if members are reordered, and each name after a
        /// base member is an alias of it.
        /// </summary>
        None = 0,
        Void = None,
        Space = 1,
        SPACE = Space,
        Odd = 2,
        ODD = Odd,
        Even = 3,
        EVEN = Even,
        Flag = 4,
        MARK = Flag,
    }
}
