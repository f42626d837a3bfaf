/*
 * PortConfiguration pairs each chosen serial-port setting (protocol name, baud rate, data bits,
 * stop bits, check, flow control, port type) with a list of the values allowed for it.
 * PTZProtocolConfig gathers several such port configurations, together with the allowed protocol
 * names, a file-protocol flag and the device address or addresses. Both classes only hold values.
 * Every setter stores its value as given, and nothing here compares a chosen value with its
 * allowed list or checks an address range. Lists start empty, so a new object has no allowed
 * values until a caller fills them.
 */
using System;
using System.Collections.Generic;

namespace VideoSource
{
    /// <summary>
    /// 串口配置
    /// </summary>
    public class PortConfiguration
    {
        /// <summary>
        /// Starts as null until ProtocolName is set.
        /// </summary>
        private string _ProtocolName;
        /// <summary>
        /// Starts at 0 until set; no rate is taken from AllowBaudRate by default.
        /// </summary>
        private int _BaudRate;
        private List<int> allowBaudRate = new List<int>();
        /// <summary>
        /// Data bits and stop bits start at the byte default of 0.
        /// </summary>
        private Byte _DataBit;
        private List<Byte> allowDataBit = new List<byte>();
        private Byte _StopBit;
        private List<byte> allowStopBit = new List<byte>();
        /// <summary>
        /// Check and flow control start at their enum's zero value unless set.
        /// </summary>
        private CheckType _Check;
        private List<CheckType> allowCheck = new List<CheckType>();
        private FlowControl _FlowCtrl;
        private List<FlowControl> allowFlowControl = new List<FlowControl>();
        /// <summary>
        /// 端口类型
        /// </summary>
		private PortType type = PortType.RS485;

		/// <summary>
        /// 协议名称
        /// </summary>
        public string ProtocolName
        {
            get
            {
                return _ProtocolName;
            }
            set
            {
                _ProtocolName = value;
            }
        }
        /// <summary>
        /// 波特率  速率
        /// </summary>
        public int BaudRate
        {
            get
            {
                return _BaudRate;
            }
            set
            {
                _BaudRate = value;
            }
        }
        /// <summary>
        /// 允许波特率
        /// </summary>
        public List<int> AllowBaudRate
        {
            get
            {
                // Returns the stored list itself, as do the other Allow getters, so adding to the
                // result changes this configuration's allowed values.
                return allowBaudRate;
            }
            set
            {
                // Replaces the list reference outright; a null value is stored and later returned
                // as null.
                allowBaudRate = value;
            }
        }
        /// <summary>
        /// 数据位
        /// </summary>
        public Byte DataBit
        {
            get
            {
                return _DataBit;
            }
            set
            {
                _DataBit = value;
            }
        }
        /// <summary>
        /// 允许数据位
        /// </summary>
        public List<Byte> AllowDataBit
        {
            get
            {
                return allowDataBit;
            }
            set
            {
                allowDataBit = value;
            }
        }
        /// <summary>
        /// 停止位
        /// </summary>
        public Byte StopBit
        {
            get
            {
                return _StopBit;
            }
            set
            {
                _StopBit = value;
            }
        }
        /// <summary>
        /// 允许停止位
        /// </summary>
        public List<Byte> AllowStopBit
        {
            get
            {
                return allowStopBit;
            }
            set
            {
                allowStopBit = value;
            }
        }
        /// <summary>
        /// 校验
        /// </summary>
        public CheckType Check
        {
            get
            {
                return _Check;
            }
            set
            {
                _Check = value;
            }
        }
        /// <summary>
        /// 允许校验
        /// </summary>
        public List<CheckType> AllowCheck
        {
            get
            {
                return allowCheck;
            }
            set
            {
                allowCheck = value;
            }
        }
        /// <summary>
        /// 流控
        /// </summary>
        public FlowControl FlowCtrl
        {
            get
            {
                return _FlowCtrl;
            }
            set
            {
                _FlowCtrl = value;
            }
        }
        /// <summary>
        /// 允许流控
        /// </summary>
        public List<FlowControl> AllowFlowControl
        {
            get
            {
                return allowFlowControl;
            }
            set
            {
                allowFlowControl = value;
            }
        }
        /// <summary>
        /// 端口类型
        /// </summary>
		public PortType Type
		{
            get
            {
                // Returns RS485 until another type is set.
                return type;
            }
            set
            {
                type = value;
            }
		}
    }

    /// <summary>
    /// PTZ协议配置类
    /// </summary>
    public class PTZProtocolConfig
    {
        #region Field

        /// <summary>
        /// 串口配置集合
        /// </summary>
        private List<PortConfiguration> portConfigurationList = new List<PortConfiguration>();
        /// <summary>
        /// 允许文件协议
        /// </summary>
        private bool isAllowFileProtocol = false;
        /// <summary>
        /// 允许的协议集合
        /// </summary>
        private List<string> allowProtocolName = new List<string>();
        /// <summary>
        /// 设备地址,部分协议需要设备地址
        /// </summary>
        private int _DeviceAddress = 1;
        /// <summary>
        /// 有多个地址的设备要使用到这个变量
        /// </summary>
        private int[] devicesAdresses = new int[] { 1 };

        #endregion

        #region Property

        /// <summary>
        /// 串口 配置集合
        /// </summary>
        public List<PortConfiguration> PortConfigurationList
        {
            // The returned list is the live one, so callers adding or removing entries change this
            // object's port configurations directly.
            get { return portConfigurationList; }
            set { portConfigurationList = value; }
        }
        /// <summary>
        /// 是否允许文件协议
        /// </summary>
        public bool IsAllowFileProtocol
        {
            get { return isAllowFileProtocol; }
            // Starts false, so file protocols are off until a caller enables them.
            set { isAllowFileProtocol = value; }
        }
        /// <summary>
        /// 允许支持的协议名称 集合
        /// </summary>
        public List<string> AllowProtocolName
        {
            // Live list, like the port configurations; it starts empty, so no protocol name is
            // allowed until one is added.
            get { return allowProtocolName; }
            set { allowProtocolName = value; }
        } 

        /// <summary>
        /// 串口设备地址 如：0--255
        /// </summary>
        public int DeviceAddress
        {
            // Independent of DevicesAddresses: setting one leaves the other unchanged, and both
            // start at 1 (the array as { 1 }).
            get { return _DeviceAddress; }
            set { _DeviceAddress = value; }
        }
        /// <summary>
        /// 有多个地址的设备
        /// </summary>
        public int[] DevicesAddresses
        {
            // The array itself is returned, so writing an element through it changes this object's
            // addresses without calling the setter.
            get { return devicesAdresses; }
            set { devicesAdresses = value; }
        }

        #endregion
    }
}
