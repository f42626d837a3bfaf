/*
 * Interop records and callback signatures for searching recordings on the device, opening them and
 * replaying them, plus HH_TIME for the packed date format the search uses. Search requests carry a
 * callback delegate through which results come back. Open requests carry the server, login and
 * file names as fixed byte buffers, and the extended variants carry channel, record type and start
 * and end times as 32-bit values.
 */
using System;
using System.Runtime.InteropServices;

namespace Peldatro.BSeries.CamSettings
{
    /// <summary>
    /// Signature of the replay callback the native library calls, handed over through
    /// HHOPEN_FILE_INFO_EX.funcNetRePlayCallback.
    /// </summary>
    public delegate int NetPlayCallback(IntPtr hOpenChannel, IntPtr pStreamData, bool bStream, int nDataLen, uint dwClientID, IntPtr pContext);

    /// <summary>
    /// A recording on the device's disk as the old search reports it.
    /// </summary>
    public struct HH_FILE_INFO
    {
        [MarshalAs(UnmanagedType.ByValArray, SizeConst = 260)]
        public byte[] szFileName;
    }

    /// <summary>
    /// A recording as the extended search reports it. The device sends the record without
    /// szFileName, which is therefore the last field.
    /// </summary>
    public struct HH_FILE_INFO_EX
    {
        public byte nOpenChannel;
        public byte nSubChannel;
        public UInt32 nRecType;
        public Int32 nRecSize;
        public UInt32 tmStart;
        public UInt32 tmEnd;
        [MarshalAs(UnmanagedType.ByValArray, SizeConst = 260)]
        public byte[] szFileName;
    }

    /// <summary>
    /// The file and the login HHNET_OpenFile uses.
    /// </summary>
    public struct HH_OPEN_FILE
    {
        [MarshalAs(UnmanagedType.ByValArray, SizeConst = 129)]
        public byte[] szServerIP;
        [MarshalAs(UnmanagedType.ByValArray, SizeConst = 17)]
        public byte[] szUserName;
        [MarshalAs(UnmanagedType.ByValArray, SizeConst = 17)]
        public byte[] szUserPassword;
        [MarshalAs(UnmanagedType.ByValArray, SizeConst = 260)]
        public byte[] szFileName;
    }

    public struct HHOPEN_FILE_INFO
    {
        public UInt32 dwClientID;
        public UInt32 dwSocketTimeOut;
        [MarshalAs(UnmanagedType.ByValArray, SizeConst = 5)]
        public byte[] szOpenMode;
        [MarshalAs(UnmanagedType.ByValArray, SizeConst = 33)]
        public byte[] szDeviceName;
        public HH_OPEN_FILE hhFile;
        public UInt32 dwFileSize;
    }

    public struct INNER_OPEN_FILE_INFO_EX
    {
        public byte nOpenChannel;
        public byte nSubChannel;
        public byte nPlayMode;
        public byte nPlaySpeed;
        public Int32 nRecType;
        public UInt32 tmStart;
        public UInt32 tmEnd;
    }

    public struct HHOPEN_FILE_INFO_EX
    {
        [MarshalAs(UnmanagedType.FunctionPtr)]
        public NetPlayCallback funcNetRePlayCallback;
        [MarshalAs(UnmanagedType.ByValArray, SizeConst = 4)]
        public byte[] pCallbackContext;
        public INNER_OPEN_FILE_INFO_EX inner_ofi;
    }

    public struct HH_SEARCH_REC_FILE
    {
        public UInt32 dwClientID;
        public byte recType;
        [MarshalAs(UnmanagedType.ByValArray, SizeConst = 6)]
        public byte[] szTime1;
        [MarshalAs(UnmanagedType.ByValArray, SizeConst = 6)]
        public byte[] szTime2;
        [MarshalAs(UnmanagedType.ByValArray, SizeConst = 261)]
        public byte[] szDir;
        /// <summary>
        /// Marshalled as a native function pointer. The delegate must stay referenced for as long
        /// as the library may call it, or the garbage collector can reclaim it.
        /// </summary>
        [MarshalAs(UnmanagedType.FunctionPtr)]
        public SearchRecFileCallbackEx funcSearchRecFileCallback;
    }

    /// <summary>
    /// The byte and the two reserved bytes fill offsets 0 to 2; default alignment then puts
    /// nRecType at offset 4.
    /// </summary>
    public struct INNER_SEARCH_REC_FILE_EX
    {
        public byte nOpenChannel;
        [MarshalAs(UnmanagedType.ByValArray, SizeConst = 2)]
        public byte[] rsvd;
        public UInt32 nRecType;
        public UInt32 tmStart;
        public UInt32 tmEnd;
    }

    public struct HH_SEARCH_REC_FILE_EX
    {
        public UInt32 dwClientID;
        public UInt32 dwSocketTimeOut;
        [MarshalAs(UnmanagedType.FunctionPtr)]
        public SearchRecFileCallbackEx funcSearchRecFileCallback;
        public INNER_SEARCH_REC_FILE_EX inner_srf;
    }

    /// <summary>
    /// Date and time packed into 32 bits as the SD card search sends them: seconds in bits 0-5,
    /// minutes 6-11, hours 12-16, day 17-21, month 22-25 and the year after 2000 in 26-31.
    /// </summary>
    public struct HH_TIME
    {
        public UInt32 dwLongTime;

        public HH_TIME(DateTime time)
        {
            // For example, month 3 becomes 3 << 22 = 12582912 and day 5 becomes 5 << 17 = 655360;
            // the six year bits cover 2000 to 2063.
            dwLongTime = (uint)time.Second | (uint)time.Minute << 6 | (uint)time.Hour << 12
                | (uint)time.Day << 17 | (uint)time.Month << 22 | (uint)(time.Year - 2000) << 26;
        }

        public static DateTime ToDateTime(UInt32 longTime)
        {
            // Each field is shifted down and masked to its width (month & 0xF, hours & 0x1F,
            // seconds & 0x3F). A value with month or day 0, such as 0 itself, makes the DateTime
            // constructor throw ArgumentOutOfRangeException.
            return new DateTime((int)(longTime >> 26) + 2000, (int)(longTime >> 22 & 0xF), (int)(longTime >> 17 & 0x1F),
                (int)(longTime >> 12 & 0x1F), (int)(longTime >> 6 & 0x3F), (int)(longTime & 0x3F));
        }
    }
}
