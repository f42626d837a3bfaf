/*
 * Collects the fixed limits and codes the video source shares with its devices: buffer and name
 * lengths, channel and user counts, pan-tilt command codes, stream frame type flags and decoder
 * output formats. The class is abstract and holds only const ints, so it is never instantiated and
 * each value is compiled into the code that reads it. After changing one, every dependent assembly
 * must be rebuilt to see the new value.
 */
using System.Xml.Serialization;

namespace VideoSource
{
    public abstract class constant
    {
        /// <summary>
        /// 设备名缓冲的最大长度
        /// </summary>
        public const int MAX_PATH = 260;		//设备名缓冲的最大长度
        public const int MAX_VIDEO_NUM = 4; //视频通道最大数
        public const int MAX_AUDIO_NUM = 4; //音频通道最大数
        public const int MAX_SENSOR_NUM = 4; //传感器通道最大数
        public const int MAX_RF_SENSOR_NUM = 8; //无线传感器通道最大数
        public const int MAX_OUTPUT_NUM = 4; //输出通道最大数

        public const int MAX_COM_NUM = 2;	//串口通讯的最大通道数
        public const int MAX_USER_NUM = 5;	//用户管理时的最大用户个数
        public const int MAX_LOGON_NUM = 10;	//允许同时登录最大用户数
        public const int MAX_LINKVIEW_NUM = 16;	//画面切换时的最大同时切换数
        public const int MAX_MULTIVIEW_NUM = 60;	//多窗口时的最大窗口数
        public const int DVS_NAME_LEN = 32;			//采集卡名称的最大长度	



        #region 常用字长定义

        /// <summary>
        /// Two title limits exist, 16 and 64; a title that fits CAM_TITLE_LEN_NEW can overflow a
        /// buffer sized by CAM_TITLE_LEN.
        /// </summary>
        public const int CAM_TITLE_LEN = 16;	//摄象头标题最大长度
        public const int CAM_TITLE_LEN_NEW = 64;	//摄象头标题最大长度
        public const int USER_NAME_LEN = 16;	//用户名最大长度
        public const int USER_PASSWD_LEN = 16; //用户密码最大长度
        public const int DDNS_NAME_LEN = 32;	//域名服务用户名最大长度
        public const int DDNS_PASS_LEN = 16;	//域名服务密码中最大长度
        public const int DDNS_SERVER_NAME_LEN = 32;	//域名服务提供商最大长度
        public const int PPPPOE_NAME_LEN = 32;	//拨号上网用户名最大长度
        public const int PPPPOE_PASSWD_LEN = 16;	//拨号上网密码最大长度
        public const int VPN_SERVER_NAME_LEN = 32; //VPN服务提供商最大长度
        public const int VPN_NAME_LEN = 32;		//VPN用户名最大长度
        public const int VPN_PASSWD_LEN = 32;	//VPN密码最大长度
        public const int YUNTAI_NAME_LEN = 32;	//云台名称最大长度
        public const int MAX_YUNTAI_PROTOCOL_NUM = 36; //云台协议最大个数
        public const int MAX_PTZ_PROTOCOL_NUM = 4; // PTZ Protocol
        public const int MAX_IP_NAME_LEN = 128;      //目标IP的长度
        
        /// <summary>
        /// 16 leaves room for the longest dotted IPv4 text of 15 characters; the wider 128 limit in
        /// MAX_IP_NAME_LEN carries the same description.
        /// </summary>
        public const int IP_STR_LEN = 16;      //目标IP的长度
        public const int DOMAIN_NAME_LEN = 32;
        public const int EMAIL_TITLE_LEN = 32;
        public const int DD_URL_ADDR_LEN = 32;
        public const int DD_MAX_ADDR_NUM = 32;
        public const int DD_MAX_ALARMINFO_NUM = 64;

        #endregion

        #region 云台控制命令常量定义

        /// <summary>
        /// Pan-tilt commands: directions 1 to 4, lens adjustments 5 to 10, paired open and close
        /// auxiliaries 11 to 18, then preset, call and stop at 19 to 21.
        /// </summary>
        public const int YT_UP = 1;
        public const int YT_DOWN = 2;
        public const int YT_LEFT = 3;
        public const int YT_RIGHT = 4;

        public const int YT_FOCUSADD = 5;
        public const int YT_FOCUSSUB = 6;
        public const int YT_IRISADD = 7;
        public const int YT_IRISSUB = 8;
        public const int YT_ZOOMADD = 9;
        public const int YT_ZOOMSUB = 10;

        public const int YT_AUTOOPEN = 11;
        public const int YT_AUTOCLOSE = 12;
        public const int YT_LAMPOPEN = 13;
        public const int YT_LAMPCLOSE = 14;
        public const int YT_BRUSHOPEN = 15;
        public const int YT_BRUSHCLOSE = 16;
        public const int YT_WATEROPEN = 17;
        public const int YT_WATERCLOSE = 18;

        public const int YT_PRESET = 19;
        public const int YT_CALL = 20;
        public const int YT_STOP = 21;

        /// <summary>
        /// Each stop code is its start code plus 29, for example YT_UP 1 becomes YT_UP_STOP 30 and
        /// YT_ZOOMSUB 10 becomes YT_ZOOMSUB_STOP 39; the auxiliary, preset and call commands have
        /// no stop code.
        /// </summary>
        public const int YT_UP_STOP = 30;
        public const int YT_DOWN_STOP = 31;
        public const int YT_LEFT_STOP = 32;
        public const int YT_RIGHT_STOP = 33;

        public const int YT_FOCUSADD_STOP = 34;
        public const int YT_FOCUSSUB_STOP = 35;
        public const int YT_IRISADD_STOP = 36;
        public const int YT_IRISSUB_STOP = 37;
        public const int YT_ZOOMADD_STOP = 38;
        public const int YT_ZOOMSUB_STOP = 39;
        #endregion

        #region 码流类型常量定义

        /// <summary>
        /// Frame flag values do not follow declaration order: VP is 11, VIA 12, A 13 and VI 14, so
        /// compare against the named constants rather than ranges.
        /// </summary>
        public const int FRAME_FLAG_VP = 11;	//VP类型帧
        public const int FRAME_FLAG_VI = 14;	//VI类型帧
        public const int FRAME_FLAG_A = 13;		//	A类型帧	
        public const int FRAME_FLAG_VIA = 12;	//VIA类型帧
        #endregion

        #region 解码器常量定义
        public const int HH5KDECODER_YUV_422= 1;	//支持YUV_422解码
        public const int HH5KDECODER_YUV_420 = 2;	//支持YUV_420解码
        public const int HH5KDECODER_RGB_024 = 3;	//支持RGB_024解码

        public const int HH_EXT_HEAD_FLAG = 101124105;	//扩展流头标识
        public const int HH_EXT_TAIL_FLAG = 168496141;	//扩展流尾标识
        #endregion
    }
}
