using System;
using System.Collections.Generic;

namespace Peldatro.BSeries.PlayerSDK
{
    /// <summary>
    /// Initialises the player library once per process and keeps which player port plays each
    /// camera's stream.
    /// </summary>
    public sealed class InitPlayerSDK
    {
        private static readonly Lazy<InitPlayerSDK> instance = new Lazy<InitPlayerSDK>(() => new InitPlayerSDK());
        private readonly Dictionary<int, int> playerIDs = new Dictionary<int, int>();

        /// <summary>
        /// True once the library has been initialised; false while it is missing or refused.
        /// </summary>
        public static bool isSDKInit { get; private set; }

        public static InitPlayerSDK Instance
        {
            get { return instance.Value; }
        }

        private InitPlayerSDK()
        {
            try
            {
                isSDKInit = wrapperPlayer.HH5PLAYER_InitSDK(ApplicationEnviroment.ApplicationEnviroment.MainFormHandle) == 0;
            }
            catch (DllNotFoundException)
            {
                isSDKInit = false;
            }
            catch (EntryPointNotFoundException)
            {
                isSDKInit = false;
            }
        }

        public void RegisterPlayerIDForCamera(int cameraID, int playerID)
        {
            lock (playerIDs)
                playerIDs[cameraID] = playerID;
        }

        /// <summary>
        /// -1 when no player is registered for the camera.
        /// </summary>
        public int GetPlayerIDForCamera(int cameraID)
        {
            int playerID;
            lock (playerIDs)
                return playerIDs.TryGetValue(cameraID, out playerID) ? playerID : -1;
        }
    }
}
