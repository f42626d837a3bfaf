/*
 * Reads the camera's LAN configuration by requesting the whole parameter block from the server and
 * returning only its network part. The session is opened through LogOn when needed and closed in
 * finally, but only when LogOn reported that a log-off is required.
 */
using System.Windows.Forms;


using VideoSource;

using Peldatro.Camera.NetworkSettings;
using Peldatro.Camera;

using Peldatro.BSeries.CamSettings;
using Peldatro.BSeries.Interface;

using b900Cam.SDK;

namespace b900Cam.NetworkSettings
{
    /// <summary> Объект для работы с настройками сетевой части камеры, поддерживающей старую версию SDK</summary>
    public class BSeriesSDKOldNetworkSettings : BSeriesSDKNetworkSettings
    {
        #region Implementation of DeviceSDKNetworkSettings
        protected override NET_CONFIG GetLanConfigByStruct()
        {
            // The flag records whether this call must end the session itself, so a session that
            // was already open stays open.
            bool isNeedLogOff = LogOn();

            try
            {
                VideoSource.HHERR_CODE returnCodeGetAll;
                object allParam;
                // The whole parameter block is requested with HHCMD_GET_ALL_PARAMETER for the
                // configured channel, and it arrives as an untyped object.
                returnCodeGetAll = ExecNetClient.HHNET_GetServerConfig(HLogon, HHCMD_NET.HHCMD_GET_ALL_PARAMETER, ConnectionString.channel, out allParam);
                if (returnCodeGetAll != HHERR_CODE.HHERR_NONE)
                {
                    // Any code other than HHERR_NONE becomes an exception that names the SDK
                    // function, the camera address and the code; the finally block still logs off.
                    throw new SDKFunctionCallException("HHNET_GetServerConfig(HHCMD_GET_ALL_PARAMETER)", ConnectionString.ip, returnCodeGetAll.ToString());
                }
                // The block is cast to DVS_Parameter and only its sysNet section is returned.
                return ((DVS_Parameter)allParam).sysNet;
            }
            finally
            {
                if (isNeedLogOff)
                {
                    LogOff();
                }
            }
        }
        #endregion

        #region Конструкторы класса
        public BSeriesSDKOldNetworkSettings(ISDKTransmittedParameters transmittedParameters)
            : base(transmittedParameters)
        {
        }
        #endregion
    }
}
