/*
 * Wraps its base class's device network calls: each method copies strings, structs and byte arrays
 * into unmanaged memory, calls the base overload that takes pointers, reads any output back into
 * managed values and frees the memory. Most methods that take an existing server, channel, talk,
 * search or file handle first lock an object fetched from a shared static table keyed by that
 * handle, so work on one handle runs on one thread at a time. The config getters and setters retry
 * up to three times, pausing 200 ms when the device reports busy. Failures surface in mixed ways:
 * some methods map any exception to HHNET_ERROR_OPENDEVICE, some publish it through
 * ExceptionManager, and some wrap it in SDKFunctionCallException and throw.
 */
using System;
using System.Collections.Generic;
using System.Runtime.InteropServices;
using System.Security;
using System.Security.Permissions;
using System.Threading;
using VideoSource;

using Peldatro.ApplicationEnviroment;
using Peldatro.BSeries.PlayerSDK;

namespace Peldatro.BSeries.CamSettings
{
    /// <summary>
    /// Every member is static and shares its name with a base method. Calls inside these methods
    /// that pass raw pointers resolve to the base overloads, while calls with this class's
    /// parameter lists resolve here; HHNET_ReadFile, for instance, calls this class's
    /// HHNET_TellFile and HHNET_SeekFile.
    /// </summary>
    public class ExecNetClient : wrapperNetClient
    {
        private static List<int> closeChannelHandleList = new List<int>();

        /// <summary>
        /// Maps each handle value, boxed as an IntPtr key, to the object used as its lock. Entries
        /// are only added, one per distinct handle value, and nothing here removes them, so a
        /// handle value that comes back after a close reuses its old lock object.
        /// </summary>
        private static System.Collections.Hashtable getParamLockTable = new System.Collections.Hashtable();
        /// <summary>
        /// Returns the lock object for a handle and creates it on the first request. Example: the
        /// first call with handle 0x100 stores a new object A, and every later call with 0x100 from
        /// any thread returns A, so lock(GetLockableObj(h)) in two methods makes them run one after
        /// the other. IntPtr.Zero is a key like any other, so all calls with a zero handle share
        /// one lock.
        /// </summary>
        public static object GetLockableObj(IntPtr ptr)
        {
            object lockTarget;
            // Locking the table turns the check and the add into one step. Without it, two threads
            // asking for the same new handle could each create an object, or both call Add, and
            // Hashtable.Add throws on a duplicate key.
            lock (getParamLockTable)
            {
                if (!getParamLockTable.ContainsKey(ptr))
                {
                    lockTarget = new object();
                    getParamLockTable.Add(ptr, lockTarget);
                }
                // The object is read back on both paths, so the caller always gets the instance
                // stored in the table, even on the path that has just created it.
                lockTarget = getParamLockTable[ptr];
            }
            return lockTarget;
        }

        public static HHERR_CODE HHNET_Cleanup()
        {
            // Passes straight through to the base cleanup call, with no locking and no exception
            // handling.
            return wrapperNetClient.HHNET_Cleanup();
        }

        public static HHERR_CODE HHNET_Startup(IntPtr hNotifyWnd, uint nCommandID)
        {
            // Uses the defaults passed here: 0, false, false, and IntPtr.Zero where a local IP
            // string pointer would go.
            return wrapperNetClient.HHNET_Startup(hNotifyWnd, nCommandID, 0, false, false, IntPtr.Zero);
        }

        public static HHERR_CODE HHNET_Startup(IntPtr hNotifyWnd, uint nCommandID, string localIP)
        {
            // Starts at zero so the finally block can tell whether a string was ever allocated.
            IntPtr ip = IntPtr.Zero;

            try
            {
                // The base call takes a pointer, so the address text is copied into unmanaged
                // memory as ANSI bytes with a terminating null.
                ip = Marshal.StringToHGlobalAnsi(localIP);
                HHERR_CODE hherr_code = HHERR_CODE.HHNET_NO_ERROR;

                hherr_code = HHNET_Startup(hNotifyWnd, nCommandID, 0, false, false, ip);
                if (hherr_code != HHERR_CODE.HHNET_NO_ERROR)
                {
                    // Any code other than HHNET_NO_ERROR becomes an exception carrying the code's
                    // name, so this overload only ever returns HHNET_NO_ERROR.
                    throw new SDKFunctionCallException("HHNET_Startup", "", hherr_code.ToString());
                }

                return hherr_code;
            }
            finally
            {
                // Frees the string whether the call succeeded or threw. The zero check covers the
                // case where StringToHGlobalAnsi threw before ip was assigned.
                if (ip != IntPtr.Zero)
                    Marshal.FreeHGlobal(ip);
            }
        }
        /// <summary>
        /// Logs on to a server by address, port, device name and credentials, and returns the
        /// native handle in hLogonServer. The four strings are copied to ANSI memory, passed to the
        /// pointer overload and freed after it returns, and its code is returned unchanged. The
        /// attribute lets the catch blocks below receive corrupted-state exceptions such as
        /// AccessViolationException raised inside native code, which the .NET Framework otherwise
        /// keeps from managed handlers. Any exception yields a zero handle and
        /// HHNET_ERROR_OPENDEVICE, so callers must check the returned code rather than wait for an
        /// exception.
        /// </summary>
        [System.Runtime.ExceptionServices.HandleProcessCorruptedStateExceptions]
        public static HHERR_CODE HHNET_LogonServer(string pServerIP, ushort wServerPort, string pDeviceName, string pUserName, string
            pUserPassword, int dwClientID, out IntPtr hLogonServer, IntPtr hNotifyWindow)
        {
            try
            {
                IntPtr strForIP = IntPtr.Zero;
                IntPtr strForUser = IntPtr.Zero;
                IntPtr strForUserPassword = IntPtr.Zero;
                IntPtr strForDevice = IntPtr.Zero;

                // Order of conversion does not matter to the call; each pointer is passed to its
                // own parameter below.
                strForIP = Marshal.StringToHGlobalAnsi(pServerIP);
                strForUser = Marshal.StringToHGlobalAnsi(pUserName);
                strForUserPassword = Marshal.StringToHGlobalAnsi(pUserPassword);
                strForDevice = Marshal.StringToHGlobalAnsi(pDeviceName);

                HHERR_CODE hherr_code = HHERR_CODE.HHNET_ERROR_OPENDEVICE;
                // Resolves to the pointer overload, which writes hLogonServer. That value reaches
                // the caller even when the returned code reports a failure.
                hherr_code = HHNET_LogonServer(strForIP, wServerPort, strForDevice, strForUser, strForUserPassword,
                                                       dwClientID, out hLogonServer, hNotifyWindow);
                // Freed only after the native call has returned, because the call reads the
                // strings while it runs.
                Marshal.FreeHGlobal(strForIP);
                Marshal.FreeHGlobal(strForUser);
                Marshal.FreeHGlobal(strForUserPassword);
                Marshal.FreeHGlobal(strForDevice);

                return hherr_code;
            }
            catch (SecurityException)
            {
                // An out parameter must be set on every path, and zero tells the caller that no
                // session was opened.
                hLogonServer = IntPtr.Zero;
                return HHERR_CODE.HHNET_ERROR_OPENDEVICE;
            }
            catch
            {
                // Gives the same result as the SecurityException case: every other exception,
                // corrupted-state ones included, maps to a zero handle and HHNET_ERROR_OPENDEVICE.
                hLogonServer = IntPtr.Zero;
                return HHERR_CODE.HHNET_ERROR_OPENDEVICE;
            }
        }
        /// <summary>
        /// Opens a channel on a server and returns its handle in hOpenChannel. Besides the four
        /// ANSI strings, the HHOPEN_CHANNEL_INFO struct is copied into a buffer of its marshaled
        /// size for the native side to read. After the call the buffer is read back into pOpenInfo,
        /// and then every buffer is freed. Any exception, including the corrupted-state ones this
        /// attribute admits, yields a zero handle and HHNET_ERROR_OPENDEVICE.
        /// </summary>
        [System.Runtime.ExceptionServices.HandleProcessCorruptedStateExceptions]
        public static HHERR_CODE HHNET_OpenChannel(string pServerIP, ushort wServerPort, string pDeviceName, string pUserName, string
            pUserPassword, HHOPEN_CHANNEL_INFO pOpenInfo, out IntPtr hOpenChannel, IntPtr hNotifyWindow)
        {

            try
            {
                IntPtr strForIP, strForUser, strForUserPassword, strForDevice, ptrForHHOpenChannelInfo;
                ptrForHHOpenChannelInfo = IntPtr.Zero;

                strForIP = Marshal.StringToHGlobalAnsi(pServerIP);
                strForUser = Marshal.StringToHGlobalAnsi(pUserName);
                strForUserPassword = Marshal.StringToHGlobalAnsi(pUserPassword);
                strForDevice = Marshal.StringToHGlobalAnsi(pDeviceName);
                // Sized from the struct's marshaled layout, so fixed arrays and strings declared
                // for marshaling are counted the way the native side lays them out.
                ptrForHHOpenChannelInfo = Marshal.AllocHGlobal(Marshal.SizeOf(pOpenInfo));
                Marshal.StructureToPtr(pOpenInfo, ptrForHHOpenChannelInfo, true);

                HHERR_CODE hherr_code = HHERR_CODE.HHNET_ERROR_OPENDEVICE;
                // The returned code passes through unchanged; only exceptions are turned into
                // HHNET_ERROR_OPENDEVICE.
                hherr_code = HHNET_OpenChannel(strForIP, wServerPort, strForDevice, strForUser, strForUserPassword,
                                                       ptrForHHOpenChannelInfo, out hOpenChannel, hNotifyWindow);

                // Read back before the buffer is freed, because after FreeHGlobal the memory no
                // longer belongs to this code.
                pOpenInfo = (HHOPEN_CHANNEL_INFO)Marshal.PtrToStructure(ptrForHHOpenChannelInfo, typeof(HHOPEN_CHANNEL_INFO));
                Marshal.FreeHGlobal(ptrForHHOpenChannelInfo);
                Marshal.FreeHGlobal(strForIP);
                Marshal.FreeHGlobal(strForUser);
                Marshal.FreeHGlobal(strForUserPassword);
                Marshal.FreeHGlobal(strForDevice);
                return hherr_code;
            }
            catch
            {
                hOpenChannel = IntPtr.Zero;
                return HHERR_CODE.HHNET_ERROR_OPENDEVICE;
            }
        }
        /// <summary>
        /// Logs off a server handle under that handle's lock, so it waits for any config read or
        /// write on the same handle to finish instead of cutting in. Exceptions, corrupted-state
        /// ones included, become HHNET_ERROR_OPENDEVICE.
        /// </summary>
        [System.Runtime.ExceptionServices.HandleProcessCorruptedStateExceptions]
        public static HHERR_CODE HHNET_LogoffServer(
            [In]IntPtr hServer)
        {
            lock (GetLockableObj(hServer))
            {
                try
                {
                    return wrapperNetClient.HHNET_LogoffServer(hServer);
                }
                catch
                {
                    return HHERR_CODE.HHNET_ERROR_OPENDEVICE;
                }
            }

       }
        /// <summary>
        /// Closes a channel handle under the per-handle lock. Any exception becomes
        /// HHNET_ERROR_OPENDEVICE rather than propagating.
        /// </summary>
        [System.Runtime.ExceptionServices.HandleProcessCorruptedStateExceptions]
        public static HHERR_CODE HHNET_CloseChannel(
            [In]IntPtr hOpenChannel)
        {
            lock (GetLockableObj(hOpenChannel))
            {
                try
                {
                    HHERR_CODE hherr_code = HHERR_CODE.HHNET_NO_ERROR;
                    
                    hherr_code = wrapperNetClient.HHNET_CloseChannel(hOpenChannel);
                    return hherr_code;
                }
                catch
                {
                    return HHERR_CODE.HHNET_ERROR_OPENDEVICE;
                }
            }
        }

        /// <summary>
        /// Starts a server search with a wait time and a callback and returns the base code.
        /// Nothing here locks or catches, so exceptions from the base call reach the caller.
        /// </summary>
        public static HHERR_CODE HHNET_SearchAllServer(uint nTimeWait, CBServerFind CallBackServerFind)
        {
            HHERR_CODE hherr_code = HHERR_CODE.HHNET_NO_ERROR;
            hherr_code = wrapperNetClient.HHNET_SearchAllServer(nTimeWait, CallBackServerFind);

            return hherr_code;
        }
        /// <summary>
        /// Reads server information into the caller's struct under the server handle's lock. The
        /// current value is copied into an unmanaged buffer, the pointer overload fills it, and the
        /// buffer is copied back through the ref parameter. An exception is published through
        /// ExceptionManager wrapped in SDKFunctionCallException, and the method then returns
        /// HHNET_ERROR_OPENDEVICE instead of throwing.
        /// </summary>
        [System.Runtime.ExceptionServices.HandleProcessCorruptedStateExceptions]
        public static HHERR_CODE HHNET_ReadServerInfo(IntPtr hServer, ref HH_SERVER_INFO serverInfo)
        {
            {
                try
                {
                    lock (GetLockableObj(hServer))
                    {
                        IntPtr structPtr = new IntPtr();
                        HHERR_CODE hherr_code = new HHERR_CODE();
                        structPtr = Marshal.AllocHGlobal(Marshal.SizeOf(serverInfo));
                        // The incoming struct is written first, so any field the native call
                        // leaves untouched keeps the caller's value.
                        Marshal.StructureToPtr(serverInfo, structPtr, true);

                        hherr_code = HHNET_ReadServerInfo(hServer, structPtr);

                        // Copied back whatever the code, so after a failure serverInfo holds
                        // whatever the buffer held; check the returned code before using it.
                        serverInfo = (HH_SERVER_INFO)Marshal.PtrToStructure(structPtr, typeof(HH_SERVER_INFO));
                        Marshal.FreeHGlobal(structPtr);
                        return hherr_code;
                    }
                }
                catch (Exception e)
                {
                    // Publishing logs the failure without throwing, and the return below gives the
                    // caller a failure code instead.
                    Microsoft.ApplicationBlocks.ExceptionManagement.ExceptionManager.Publish(new SDKFunctionCallException("HHNET_ReadServerInfo", "", "", e));
                    return HHERR_CODE.HHNET_ERROR_OPENDEVICE;
                }
            }
        }

        /// <summary>
        /// Reads talk information straight into the ref struct through the base call, under the
        /// handle's lock. Unlike HHNET_ReadServerInfo, an exception here is wrapped in
        /// SDKFunctionCallException and thrown.
        /// </summary>
        public static HHERR_CODE HHNET_TalkReadInfo(IntPtr hServer, ref HH_TALK_INFO talkInfo)
        {
            try
            {
                lock (GetLockableObj(hServer))
                    return wrapperNetClient.HHNET_TalkReadInfo(hServer, ref talkInfo);
            }
            catch (Exception e)
            {
                throw new SDKFunctionCallException("HHNET_TalkReadInfo", "", "", e);
            }
        }
        /// <summary>
        /// Sends a pan control command as a packed 6-byte buffer. It takes no handle lock and makes
        /// one attempt, and any exception is wrapped in SDKFunctionCallException. The base code is
        /// returned as it is, so a failure code does not throw.
        /// </summary>
        [System.Runtime.ExceptionServices.HandleProcessCorruptedStateExceptions]
        public static HHERR_CODE HHNET_SetServerConfig(IntPtr hServer,
            HHCMD_NET nConfigCommand, PAN_CTRL pConfigBuf, uint nConfigBufSize, int dwAppend)
        {

            try
            {
                // Convert.ToUInt32 on the enum gives its underlying numeric value, which the
                // pointer overload takes as a uint.
                uint code = Convert.ToUInt32(nConfigCommand);
                // Field order sets the byte layout: ChannelNo at offset 0, COMMNo at 1, PanType at
                // 2, PanCmd at 3, Data1 at 4 and Data2 at 5. Reordering this list changes what the
                // device receives.
                byte[] massForConfigBuf = new byte[] { pConfigBuf.ChannelNo, pConfigBuf.COMMNo, pConfigBuf.PanType, pConfigBuf.PanCmd, pConfigBuf.Data1, pConfigBuf.Data2 };
                IntPtr structPtr = Marshal.AllocHGlobal(massForConfigBuf.Length);
                Marshal.Copy(massForConfigBuf, 0, structPtr, massForConfigBuf.Length);

                // nConfigBufSize is passed as given rather than taken from the array length.
                // dwAppend is reinterpreted as unsigned, so -1 arrives as 4294967295.
                HHERR_CODE hherr_code = HHNET_SetServerConfig(hServer, code, structPtr,
                    nConfigBufSize, (uint)dwAppend);

                return hherr_code;
            }
            catch (Exception e)
            {
                throw new SDKFunctionCallException("HHNET_SetServerConfig", "", "", e);
            }
        }

        /// <summary>
        /// Registers a message callback by handing the delegate to the base call unchanged.
        /// </summary>
        public static HHERR_CODE HHNET_MessageCallback(MessageNotifyCallback pCallback)
        {
            return wrapperNetClient.HHNET_MessageCallback(pCallback);
        }
        /// <summary>
        /// Reads one config block chosen by nConfigCommand and returns it boxed in config. Each
        /// listed command picks a struct type. The method allocates an unmanaged buffer of that
        /// type's marshaled size and calls the pointer overload with the buffer, the address of a
        /// pinned boxed int holding the size, and either IntPtr.Zero or the address of a pinned
        /// boxed channel. It then copies the buffer into a new struct and frees everything. It runs
        /// under the server handle's lock, and exceptions are published and reported as
        /// HHNET_ERROR_OPENDEVICE.
        /// </summary>
        [System.Runtime.ExceptionServices.HandleProcessCorruptedStateExceptions]
        public static HHERR_CODE HHNET_GetServerConfig(IntPtr hServer,
            HHCMD_NET nConfigCommand, uint channel, out object config)
        {
            {
                HHERR_CODE hherr_code = HHERR_CODE.HHNET_NO_ERROR;
                // Stays null for any command not listed below. No branch runs, hherr_code keeps
                // HHNET_NO_ERROR, the loop breaks on its first pass, and the caller gets success
                // with a null config.
                config = null;

                try
                {
                    lock (GetLockableObj(hServer))
                    {
                        // Makes up to three attempts. Success stops at once, HHNET_ERROR_DEV_BUSY
                        // sleeps 200 ms first, and any other error retries at once. Example: busy,
                        // busy, then success returns success after about 400 ms asleep. Three busy
                        // replies return HHNET_ERROR_DEV_BUSY after 600 ms, because the sleep
                        // follows the third attempt too.
                        for (int tryCount = 0; tryCount < 3; ++tryCount)
                        {
                            // Reads the whole-device parameter block, so the channel argument is
                            // ignored and IntPtr.Zero goes in its place.
                            if (nConfigCommand == HHCMD_NET.HHCMD_GET_ALL_PARAMETER)
                            {
                                int sizeOfDVS_Parameter = Marshal.SizeOf(typeof(DVS_Parameter));
                                // Pins a boxed copy of the buffer size so that its address can be
                                // passed as a pointer argument. The handle is freed after the call
                                // so the box stops being pinned.
                                GCHandle dvsBufferHandle = GCHandle.Alloc(sizeOfDVS_Parameter, GCHandleType.Pinned);
                                IntPtr btrDVS_Buffer = Marshal.AllocHGlobal(sizeOfDVS_Parameter);

                                // The command is passed as its int value, and the pointer overload
                                // fills btrDVS_Buffer.
                                hherr_code = HHNET_GetServerConfig(hServer, (int)nConfigCommand, btrDVS_Buffer, dvsBufferHandle.AddrOfPinnedObject(), IntPtr.Zero);

                                // The struct is read from the buffer whatever code came back, so
                                // config only means something when the returned code is
                                // HHNET_NO_ERROR.
                                config = (DVS_Parameter)Marshal.PtrToStructure(btrDVS_Buffer, typeof(DVS_Parameter));
                                Marshal.FreeHGlobal(btrDVS_Buffer);
                                dvsBufferHandle.Free();
                            }
                            else if (nConfigCommand == HHCMD_NET.HHCMD_GET_ALARM_INFO)
                            {
                                // Alarm status is also read device-wide, with IntPtr.Zero in place
                                // of a channel.
                                int sizeOfALARM_STATUS_OUTPUT = Marshal.SizeOf(typeof(ALARM_STATUS_OUTPUT));
                                GCHandle alarmBufferHandle = GCHandle.Alloc(sizeOfALARM_STATUS_OUTPUT, GCHandleType.Pinned);
                                IntPtr btrAlarmBuffer = Marshal.AllocHGlobal(sizeOfALARM_STATUS_OUTPUT);

                                hherr_code = HHNET_GetServerConfig(hServer, (int)nConfigCommand, btrAlarmBuffer, alarmBufferHandle.AddrOfPinnedObject(), IntPtr.Zero);

                                config = (ALARM_STATUS_OUTPUT)Marshal.PtrToStructure(btrAlarmBuffer, typeof(ALARM_STATUS_OUTPUT));
                                Marshal.FreeHGlobal(btrAlarmBuffer);
                                alarmBufferHandle.Free();
                            }
                            else if (nConfigCommand == HHCMD_NET.HHCMD_GET_VIDEO_SIGNAL_CONFIG)
                            {
                                int sizeOfVIDEO_SIGNAL_CONFIG = Marshal.SizeOf(typeof(VIDEO_SIGNAL_CONFIG));
                                GCHandle videoSignalBufferHandle = GCHandle.Alloc(sizeOfVIDEO_SIGNAL_CONFIG, GCHandleType.Pinned);
                                // Boxing copies channel at this point, and the call receives the
                                // address of that copy, not of the caller's variable.
                                GCHandle chNoHandle = GCHandle.Alloc(channel, GCHandleType.Pinned);
                                IntPtr btrVideoSignalBuffer = Marshal.AllocHGlobal(sizeOfVIDEO_SIGNAL_CONFIG);

                                hherr_code = HHNET_GetServerConfig(hServer, (int)nConfigCommand, btrVideoSignalBuffer, videoSignalBufferHandle.AddrOfPinnedObject(), chNoHandle.AddrOfPinnedObject());

                                config = (VIDEO_SIGNAL_CONFIG)Marshal.PtrToStructure(btrVideoSignalBuffer, typeof(VIDEO_SIGNAL_CONFIG));
                                Marshal.FreeHGlobal(btrVideoSignalBuffer);
                                videoSignalBufferHandle.Free();
                                chNoHandle.Free();
                            }
                            else if (nConfigCommand == HHCMD_NET.HHCMD_GET_USER_CONFIG)
                            {
                                // User config follows the same channel-pointer pattern as the
                                // video signal branch.
                                int sizeOfUSER_CONFIG = Marshal.SizeOf(typeof(USER_CONFIG));
                                GCHandle userBufferHandle = GCHandle.Alloc(sizeOfUSER_CONFIG, GCHandleType.Pinned);
                                GCHandle chNoHandle = GCHandle.Alloc(channel, GCHandleType.Pinned);
                                IntPtr btrUserBuffer = Marshal.AllocHGlobal(sizeOfUSER_CONFIG);

                                hherr_code = HHNET_GetServerConfig(hServer, (int)nConfigCommand, btrUserBuffer, userBufferHandle.AddrOfPinnedObject(), chNoHandle.AddrOfPinnedObject());
                                config = (USER_CONFIG)Marshal.PtrToStructure(btrUserBuffer, typeof(USER_CONFIG));
                                Marshal.FreeHGlobal(btrUserBuffer);
                                userBufferHandle.Free();
                                chNoHandle.Free();
                            }
                            else if (nConfigCommand == HHCMD_NET.HHCMD_GET_TIME)
                            {
                                // Device time is read with the same pattern into a DVS_DATE.
                                int sizeOfDVS_DATE = Marshal.SizeOf(typeof(DVS_DATE));
                                GCHandle dataBufferHandle = GCHandle.Alloc(sizeOfDVS_DATE, GCHandleType.Pinned);
                                GCHandle chNoHandle = GCHandle.Alloc(channel, GCHandleType.Pinned);
                                IntPtr btrDataBuffer = Marshal.AllocHGlobal(sizeOfDVS_DATE);

                                hherr_code = HHNET_GetServerConfig(hServer, (int)nConfigCommand, btrDataBuffer, dataBufferHandle.AddrOfPinnedObject(), chNoHandle.AddrOfPinnedObject());
                                config = (DVS_DATE)Marshal.PtrToStructure(btrDataBuffer, typeof(DVS_DATE));
                                Marshal.FreeHGlobal(btrDataBuffer);
                                dataBufferHandle.Free();
                                chNoHandle.Free();
                            }
                            else if (nConfigCommand == HHCMD_NET.HHCMD_GET_NTP)
                            {
                                // NTP settings are read the same way into an NTP_CONFIG.
                                int sizeOfNTP_CONFIG = Marshal.SizeOf(typeof(NTP_CONFIG));
                                GCHandle ntpBufferHandle = GCHandle.Alloc(sizeOfNTP_CONFIG, GCHandleType.Pinned);
                                GCHandle chNoHandle = GCHandle.Alloc(channel, GCHandleType.Pinned);
                                IntPtr btrNTPBuffer = Marshal.AllocHGlobal(sizeOfNTP_CONFIG);

                                hherr_code = HHNET_GetServerConfig(hServer, (int)nConfigCommand, btrNTPBuffer, ntpBufferHandle.AddrOfPinnedObject(), chNoHandle.AddrOfPinnedObject());
                                config = (NTP_CONFIG)Marshal.PtrToStructure(btrNTPBuffer, typeof(NTP_CONFIG));
                                Marshal.FreeHGlobal(btrNTPBuffer);
                                ntpBufferHandle.Free();
                                chNoHandle.Free();
                            }
                            else if (nConfigCommand == HHCMD_NET.HHCMD_GET_AUDIO_CONFIG)
                            {
                                // Audio settings use the same pattern with AUDIO_CONFIG.
                                int sizeOfAUDIO_CONFIG = Marshal.SizeOf(typeof(AUDIO_CONFIG));
                                GCHandle AudioBufferHandle = GCHandle.Alloc(sizeOfAUDIO_CONFIG, GCHandleType.Pinned);
                                GCHandle chNoHandle = GCHandle.Alloc(channel, GCHandleType.Pinned);
                                IntPtr btrAudioBuffer = Marshal.AllocHGlobal(sizeOfAUDIO_CONFIG);

                                hherr_code = HHNET_GetServerConfig(hServer, (int)nConfigCommand, btrAudioBuffer, AudioBufferHandle.AddrOfPinnedObject(), chNoHandle.AddrOfPinnedObject());
                                config = (AUDIO_CONFIG)Marshal.PtrToStructure(btrAudioBuffer, typeof(AUDIO_CONFIG));
                                Marshal.FreeHGlobal(btrAudioBuffer);
                                AudioBufferHandle.Free();
                                chNoHandle.Free();
                            }
                            else if (nConfigCommand == HHCMD_NET.HHCMD_GET_MAIL)
                            {
                                // Mail settings use MAIL_CONFIG, with the channel passed by
                                // address.
                                int sizeOfMAIL_CONFIG = Marshal.SizeOf(typeof(MAIL_CONFIG));
                                GCHandle mailBufferHandle = GCHandle.Alloc(sizeOfMAIL_CONFIG, GCHandleType.Pinned);
                                GCHandle chNoHandle = GCHandle.Alloc(channel, GCHandleType.Pinned);
                                IntPtr btrMailBuffer = Marshal.AllocHGlobal(sizeOfMAIL_CONFIG);

                                hherr_code = HHNET_GetServerConfig(hServer, (int)nConfigCommand, btrMailBuffer, mailBufferHandle.AddrOfPinnedObject(), chNoHandle.AddrOfPinnedObject());
                                config = (MAIL_CONFIG)Marshal.PtrToStructure(btrMailBuffer, typeof(MAIL_CONFIG));
                                Marshal.FreeHGlobal(btrMailBuffer);
                                mailBufferHandle.Free();
                                chNoHandle.Free();
                            }
                            else if (nConfigCommand == HHCMD_NET.HHCMD_GET_FTP_CONFIG)
                            {
                                // FTP settings use FTP_CONFIG, with the channel passed by address.
                                int sizeOfFTP_CONFIG = Marshal.SizeOf(typeof(FTP_CONFIG));
                                GCHandle ftpBufferHandle = GCHandle.Alloc(sizeOfFTP_CONFIG, GCHandleType.Pinned);
                                GCHandle chNoHandle = GCHandle.Alloc(channel, GCHandleType.Pinned);
                                IntPtr btrFtpBuffer = Marshal.AllocHGlobal(sizeOfFTP_CONFIG);

                                hherr_code = HHNET_GetServerConfig(hServer, (int)nConfigCommand, btrFtpBuffer, ftpBufferHandle.AddrOfPinnedObject(), chNoHandle.AddrOfPinnedObject());
                                config = (FTP_CONFIG)Marshal.PtrToStructure(btrFtpBuffer, typeof(FTP_CONFIG));
                                Marshal.FreeHGlobal(btrFtpBuffer);
                                ftpBufferHandle.Free();
                                chNoHandle.Free();
                            }
                            else if (nConfigCommand == HHCMD_NET.HHCMD_GET_UPNP)
                            {
                                // UPnP settings use UPNP_CONFIG, with the channel passed by
                                // address.
                                int sizeOfUPNP_CONFIG = Marshal.SizeOf(typeof(UPNP_CONFIG));
                                GCHandle upnpBufferHandle = GCHandle.Alloc(sizeOfUPNP_CONFIG, GCHandleType.Pinned);
                                GCHandle chNoHandle = GCHandle.Alloc(channel, GCHandleType.Pinned);
                                IntPtr btrUpnpBuffer = Marshal.AllocHGlobal(sizeOfUPNP_CONFIG);

                                hherr_code = HHNET_GetServerConfig(hServer, (int)nConfigCommand, btrUpnpBuffer, upnpBufferHandle.AddrOfPinnedObject(), chNoHandle.AddrOfPinnedObject());
                                config = (UPNP_CONFIG)Marshal.PtrToStructure(btrUpnpBuffer, typeof(UPNP_CONFIG));
                                Marshal.FreeHGlobal(btrUpnpBuffer);
                                upnpBufferHandle.Free();
                                chNoHandle.Free();
                            }
                            else if (nConfigCommand == HHCMD_NET.HHCMD_GET_VPN_CONFIG)
                            {
                                // VPN settings use VPN_CONFIG; only the local names differ from
                                // the branches above.
                                int sizeofvpnconfig = Marshal.SizeOf(typeof(VPN_CONFIG));
                                GCHandle vpnbufferhandle = GCHandle.Alloc(sizeofvpnconfig, GCHandleType.Pinned);
                                GCHandle chnohandle = GCHandle.Alloc(channel, GCHandleType.Pinned);
                                IntPtr btrvpnbuffer = Marshal.AllocHGlobal(sizeofvpnconfig);

                                hherr_code = HHNET_GetServerConfig(hServer, (int)nConfigCommand, btrvpnbuffer, vpnbufferhandle.AddrOfPinnedObject(), chnohandle.AddrOfPinnedObject());
                                config = (VPN_CONFIG)Marshal.PtrToStructure(btrvpnbuffer, typeof(VPN_CONFIG));
                                Marshal.FreeHGlobal(btrvpnbuffer);
                                vpnbufferhandle.Free();
                                chnohandle.Free();
                            }
                            else if (nConfigCommand == HHCMD_NET.HHCMD_GET_WFNET)
                            {
                                // Wireless network settings use WF_NET_CONFIG.
                                int sizeofwfnetconfig = Marshal.SizeOf(typeof(WF_NET_CONFIG));
                                GCHandle wfbufferhandle = GCHandle.Alloc(sizeofwfnetconfig, GCHandleType.Pinned);
                                GCHandle chnohandle = GCHandle.Alloc(channel, GCHandleType.Pinned);
                                IntPtr btrwfbuffer = Marshal.AllocHGlobal(sizeofwfnetconfig);

                                hherr_code = HHNET_GetServerConfig(hServer, (int)nConfigCommand, btrwfbuffer, wfbufferhandle.AddrOfPinnedObject(), chnohandle.AddrOfPinnedObject());
                                config = (WF_NET_CONFIG)Marshal.PtrToStructure(btrwfbuffer, typeof(WF_NET_CONFIG));
                                Marshal.FreeHGlobal(btrwfbuffer);
                                wfbufferhandle.Free();
                                chnohandle.Free();
                            }
                            else if (nConfigCommand == HHCMD_NET.HHCMD_GET_EXT_DATA_CONFIG)
                            {
                                // This command reads into EXTINFO_CONFIG_NEW, while
                                // HHCMD_GET_EXTINFO below uses EXTINFO_CONFIG. The two branches
                                // differ only in the struct type, and so in buffer size and
                                // layout.
                                int sizeofextinfo = Marshal.SizeOf(typeof(EXTINFO_CONFIG_NEW));
                                GCHandle extbufferhandle = GCHandle.Alloc(sizeofextinfo, GCHandleType.Pinned);
                                GCHandle chnohandle = GCHandle.Alloc(channel, GCHandleType.Pinned);
                                IntPtr extbuffer = Marshal.AllocHGlobal(sizeofextinfo);

                                hherr_code = HHNET_GetServerConfig(hServer, (int)nConfigCommand, extbuffer, extbufferhandle.AddrOfPinnedObject(), chnohandle.AddrOfPinnedObject());
                                config = (EXTINFO_CONFIG_NEW)Marshal.PtrToStructure(extbuffer, typeof(EXTINFO_CONFIG_NEW));
                                Marshal.FreeHGlobal(extbuffer);
                                extbufferhandle.Free();
                                chnohandle.Free();
                            }
                            else if (nConfigCommand == HHCMD_NET.HHCMD_GET_EXTINFO)
                            {
                                int sizeofextinfo = Marshal.SizeOf(typeof(EXTINFO_CONFIG));
                                GCHandle extbufferhandle = GCHandle.Alloc(sizeofextinfo, GCHandleType.Pinned);
                                GCHandle chnohandle = GCHandle.Alloc(channel, GCHandleType.Pinned);
                                IntPtr extbuffer = Marshal.AllocHGlobal(sizeofextinfo);

                                hherr_code = HHNET_GetServerConfig(hServer, (int)nConfigCommand, extbuffer, extbufferhandle.AddrOfPinnedObject(), chnohandle.AddrOfPinnedObject());
                                config = (EXTINFO_CONFIG)Marshal.PtrToStructure(extbuffer, typeof(EXTINFO_CONFIG));
                                Marshal.FreeHGlobal(extbuffer);
                                extbufferhandle.Free();
                                chnohandle.Free();
                            }
                            else if (nConfigCommand == HHCMD_NET.HHCMD_GET_RECORD_CONFIG)
                            {
                                // Record and shoot timers, here and in the next branch, use
                                // TIMER_RECORD_CONFIG and TIMER_SHOOT_CONFIG with the same channel
                                // pattern.
                                int sizeoftimerrecord = Marshal.SizeOf(typeof(TIMER_RECORD_CONFIG));
                                GCHandle timerecordbufferhandle = GCHandle.Alloc(sizeoftimerrecord, GCHandleType.Pinned);
                                GCHandle chnohandle = GCHandle.Alloc(channel, GCHandleType.Pinned);
                                IntPtr timerecordptr = Marshal.AllocHGlobal(sizeoftimerrecord);

                                hherr_code = HHNET_GetServerConfig(hServer, (int)nConfigCommand, timerecordptr, timerecordbufferhandle.AddrOfPinnedObject(), chnohandle.AddrOfPinnedObject());
                                config = (TIMER_RECORD_CONFIG)Marshal.PtrToStructure(timerecordptr, typeof(TIMER_RECORD_CONFIG));
                                Marshal.FreeHGlobal(timerecordptr);
                                timerecordbufferhandle.Free();
                                chnohandle.Free();
                            }
                            else if (nConfigCommand == HHCMD_NET.HHCMD_GET_SHOOT_CONFIG)
                            {
                                int sizeoftimershoot = Marshal.SizeOf(typeof(TIMER_SHOOT_CONFIG));
                                GCHandle timershootbufferhandle = GCHandle.Alloc(sizeoftimershoot, GCHandleType.Pinned);
                                GCHandle chnohandle = GCHandle.Alloc(channel, GCHandleType.Pinned);
                                IntPtr timershootptr = Marshal.AllocHGlobal(sizeoftimershoot);

                                hherr_code = HHNET_GetServerConfig(hServer, (int)nConfigCommand, timershootptr, timershootbufferhandle.AddrOfPinnedObject(), chnohandle.AddrOfPinnedObject());
                                config = (TIMER_SHOOT_CONFIG)Marshal.PtrToStructure(timershootptr, typeof(TIMER_SHOOT_CONFIG));
                                Marshal.FreeHGlobal(timershootptr);
                                timershootbufferhandle.Free();
                                chnohandle.Free();
                            }
                            else if (nConfigCommand == HHCMD_NET.HHCMD_GET_USERDATA)
                            {
                                // The last listed command. Any other value falls through without a
                                // call being made.
                                int sizeofuserdata = Marshal.SizeOf(typeof(USERDATA_CONFIG));
                                GCHandle userdatabufferhandle = GCHandle.Alloc(sizeofuserdata, GCHandleType.Pinned);
                                GCHandle chnohandle = GCHandle.Alloc(channel, GCHandleType.Pinned);
                                IntPtr toptr = Marshal.AllocHGlobal(sizeofuserdata);

                                hherr_code = HHNET_GetServerConfig(hServer, (int)nConfigCommand, toptr, userdatabufferhandle.AddrOfPinnedObject(), chnohandle.AddrOfPinnedObject());
                                config = (USERDATA_CONFIG)Marshal.PtrToStructure(toptr, typeof(USERDATA_CONFIG));
                                Marshal.FreeHGlobal(toptr);
                                userdatabufferhandle.Free();
                                chnohandle.Free();
                            }

                            if (hherr_code == HHERR_CODE.HHNET_NO_ERROR)
                                break;

                            else if (hherr_code == HHERR_CODE.HHNET_ERROR_DEV_BUSY)
                            {
                                Thread.Sleep(200);
                            }

                        }

                    }
                }
                catch (ThreadAbortException)
                {
                }
                catch (Exception e)
                {
                    // The exception is published wrapped with this method's name and then reported
                    // as HHNET_ERROR_OPENDEVICE rather than thrown. config keeps whatever value it
                    // had when the exception occurred, null if that was before the first read.
                    Microsoft.ApplicationBlocks.ExceptionManagement.ExceptionManager.Publish(new SDKFunctionCallException("HHNET_GetServerConfig", "", "", e));
                    hherr_code = HHERR_CODE.HHNET_ERROR_OPENDEVICE;
                }
                // An aborted thread never reaches this line, because the runtime raises
                // ThreadAbortException again at the end of its empty handler. That handler only
                // keeps the abort out of the publishing handler.
                return hherr_code;
            }
        }
        /// <summary>
        /// Typed variant for commands that take no channel. T must be the struct the command
        /// expects; otherwise StructMisuseException is thrown, then caught below and rethrown
        /// wrapped. It runs under the handle lock with the same three-attempt busy retry as the
        /// object version. A failure code from the device is returned, but exceptions are thrown,
        /// not returned: AccessViolationException is published and rethrown wrapped, and anything
        /// else is wrapped in SDKFunctionCallException.
        /// </summary>
        [System.Runtime.ExceptionServices.HandleProcessCorruptedStateExceptions]
        public static HHERR_CODE HHNET_GetServerConfig_New<T>(IntPtr hServer, HHCMD_NET nConfigCommand, out T config)
            where T: struct
        {
            HHERR_CODE hherr_code = HHERR_CODE.HHNET_NO_ERROR;
            // Starts as default(T), so the out value is set on every path. That includes an
            // unlisted command, which makes no call and returns HHNET_NO_ERROR with this default.
            config = new T();
            {
                try
                {
                    lock (GetLockableObj(hServer))
                    {
                        for (int tryCount = 0; tryCount < 3; ++tryCount)
                        {
                            switch (nConfigCommand)
                            {
                                case HHCMD_NET.HHCMD_GET_ALL_PARAMETER_NEW:
                                    // The type is checked on each attempt before any memory is
                                    // allocated. Example: HHCMD_GET_ALARM_INFO with T set to
                                    // DVS_Parameter_New throws
                                    // StructMisuseException<ALARM_STATUS_OUTPUT>, which reaches
                                    // the caller wrapped.
                                    if (typeof(T) != typeof(DVS_Parameter_New))
                                    {
                                        throw new StructMisuseException<DVS_Parameter_New>();
                                    }
                                    // The size is taken from DVS_Parameter_New, which the check
                                    // above has just confirmed equals T.
                                    int sizeOfDVS_Parameter = Marshal.SizeOf(typeof(DVS_Parameter_New));
                                    GCHandle dvsBufferHandle = GCHandle.Alloc(sizeOfDVS_Parameter, GCHandleType.Pinned);
                                    IntPtr btrDVS_Buffer = Marshal.AllocHGlobal(sizeOfDVS_Parameter);

                                    hherr_code = HHNET_GetServerConfig(hServer, (int)nConfigCommand, btrDVS_Buffer, dvsBufferHandle.AddrOfPinnedObject(), IntPtr.Zero);

                                    // Reads with the concrete type and casts to T. The cast
                                    // succeeds because T is DVS_Parameter_New on this path.
                                    config = (T)Marshal.PtrToStructure(btrDVS_Buffer, typeof(DVS_Parameter_New));
                                    Marshal.FreeHGlobal(btrDVS_Buffer);
                                    dvsBufferHandle.Free();
                                    break;

                                case HHCMD_NET.HHCMD_GET_ALARM_INFO:
                                    if (typeof(T) != typeof(ALARM_STATUS_OUTPUT))
                                    {
                                        throw new StructMisuseException<ALARM_STATUS_OUTPUT>();
                                    }
                                    // The alarm buffer is at least 500 bytes even when the struct
                                    // is smaller, and both the allocation and the size passed to
                                    // the native call use the larger figure. Example: a 120-byte
                                    // struct gets a 500-byte buffer, and an 800-byte struct gets
                                    // 800.
                                    int alarmBufferSize = Math.Max(500, Marshal.SizeOf(typeof(T)));
                                    GCHandle alarmBufferHandle = GCHandle.Alloc(alarmBufferSize, GCHandleType.Pinned);
                                    IntPtr btrAlarmBuffer = Marshal.AllocHGlobal(alarmBufferSize);
                                    // A zeroed array is copied in first because AllocHGlobal
                                    // memory is not initialized. Bytes the native call leaves
                                    // unwritten therefore read back as zero.
                                    byte[] alarmBytes = new byte[alarmBufferSize];
                                    Marshal.Copy(alarmBytes, 0, btrAlarmBuffer, alarmBufferSize);
                                    hherr_code = HHNET_GetServerConfig(hServer, (int)nConfigCommand, btrAlarmBuffer, alarmBufferHandle.AddrOfPinnedObject(), IntPtr.Zero);
                                    Marshal.Copy(btrAlarmBuffer, alarmBytes, 0, alarmBufferSize);
                                    // Only the first Marshal.SizeOf(T) bytes of the larger buffer
                                    // are read into the struct.
                                    config = (T)Marshal.PtrToStructure(btrAlarmBuffer, typeof(T));
                                    Marshal.FreeHGlobal(btrAlarmBuffer);
                                    alarmBufferHandle.Free();
                                    break;

                                // The video input config and sensor commands both pass IntPtr.Zero
                                // for the channel and size their buffers from T once the type
                                // check has passed.
                                case HHCMD_NET.NETCMD_GET_VI_CFG:
                                    if (typeof(T) != typeof(VIDEO_IN_CFG_S))
                                    {
                                        throw new StructMisuseException<VIDEO_IN_CFG_S>();
                                    }
                                    // After the check T is VIDEO_IN_CFG_S, so SizeOf(T) is that
                                    // struct's marshaled size.
                                    int structSize = Marshal.SizeOf(typeof(T));
                                    GCHandle structBufferHandle = GCHandle.Alloc(structSize, GCHandleType.Pinned);
                                    IntPtr structBuffer = Marshal.AllocHGlobal(structSize);

                                    hherr_code = HHNET_GetServerConfig(hServer, (int)nConfigCommand, structBuffer, structBufferHandle.AddrOfPinnedObject(), IntPtr.Zero);

                                    config = (T)Marshal.PtrToStructure(structBuffer, typeof(T));
                                    Marshal.FreeHGlobal(structBuffer);
                                    structBufferHandle.Free();
                                    break;

                                case HHCMD_NET.NETCMD_GET_VI_SENSOR:
                                    if (typeof(T) != typeof(VIDEO_IN_SENSOR_S))
                                    {
                                        throw new StructMisuseException<VIDEO_IN_SENSOR_S>();
                                    }
                                    // Same pattern as the branch above, for the sensor struct.
                                    int sizeOfVIDEO_IN_SENSOR_S = Marshal.SizeOf(typeof(T));
                                    GCHandle videoInSensor1SignalBufferHandle = GCHandle.Alloc(sizeOfVIDEO_IN_SENSOR_S, GCHandleType.Pinned);
                                    IntPtr btrVideoInSensor1SignalBuffer = Marshal.AllocHGlobal(sizeOfVIDEO_IN_SENSOR_S);

                                    hherr_code = HHNET_GetServerConfig(hServer, (int)nConfigCommand, btrVideoInSensor1SignalBuffer, videoInSensor1SignalBufferHandle.AddrOfPinnedObject(), IntPtr.Zero);

                                    config = (T)Marshal.PtrToStructure(btrVideoInSensor1SignalBuffer, typeof(T));
                                    Marshal.FreeHGlobal(btrVideoInSensor1SignalBuffer);
                                    videoInSensor1SignalBufferHandle.Free();
                                    break;

                                // Unlisted commands make no call. The code stays HHNET_NO_ERROR
                                // and the loop ends on its first pass.
                                default:
                                    break;
                            }

                            // Same stopping and waiting rule as the object version: success ends
                            // the loop, and busy waits 200 ms before the next attempt.
                            if (hherr_code == HHERR_CODE.HHNET_NO_ERROR)
                                break;

                            else if (hherr_code == HHERR_CODE.HHNET_ERROR_DEV_BUSY)
                            {
                                Thread.Sleep(200);
                            }

                        }

                    }
                }
                catch (ThreadAbortException)
                {
                }
                catch (AccessViolationException e)
                {
                    // Published before being rethrown, so the corrupted-state failure is logged
                    // even if the caller swallows the exception. The general handler below does
                    // not catch it again, because one catch clause does not catch what a sibling
                    // clause throws.
                    SDKFunctionCallException ex = new SDKFunctionCallException("HHNET_GetServerConfig_New", "", "", e);
                    Microsoft.ApplicationBlocks.ExceptionManagement.ExceptionManager.Publish(ex);
                    throw ex;
                }
                catch (Exception e)
                {
                    // Covers StructMisuseException from the type checks as well as marshaling
                    // errors.
                    throw new SDKFunctionCallException("HHNET_GetServerConfig_New", "", "", e);
                }
                // Returns the last attempt's code. An aborted thread does not get here, because
                // the runtime raises ThreadAbortException again at the end of its empty handler.
                return hherr_code;
            }
        }
        /// <summary>
        /// Typed variant that takes a channel and accepts any command. It does no type check and
        /// makes a single attempt with no retry. T's marshaled size sets both the buffer and the
        /// pinned size argument, and the channel is pinned and passed by address as in the object
        /// version, so T has to match the layout the command returns. Exception handling matches
        /// the channel-less typed variant.
        /// </summary>
        [System.Runtime.ExceptionServices.HandleProcessCorruptedStateExceptions]
        public static HHERR_CODE HHNET_GetServerConfig_New<T>(IntPtr hServer,
            HHCMD_NET nConfigCommand, uint channel, out T config)
            where T: struct
        {
            HHERR_CODE hherr_code = HHERR_CODE.HHNET_NO_ERROR;
            config = new T();
            {
                try
                {
                    lock (GetLockableObj(hServer))
                    {
                        // One buffer of T's marshaled size serves every command on this path.
                        int sizeOfT = Marshal.SizeOf(typeof(T));
                        GCHandle structBufferHandle = GCHandle.Alloc(sizeOfT, GCHandleType.Pinned);
                        // The channel is always passed by address here, even for commands that the
                        // other getters send with IntPtr.Zero.
                        GCHandle chNoHandle = GCHandle.Alloc(channel, GCHandleType.Pinned);
                        IntPtr structBuffer = Marshal.AllocHGlobal(sizeOfT);

                        hherr_code = HHNET_GetServerConfig(hServer, (int)nConfigCommand, structBuffer, structBufferHandle.AddrOfPinnedObject(), chNoHandle.AddrOfPinnedObject());

                        // Read back whatever the code, so after a failure code config holds
                        // whatever the buffer held.
                        config = (T)Marshal.PtrToStructure(structBuffer, typeof(T));
                        Marshal.FreeHGlobal(structBuffer);
                        structBufferHandle.Free();
                        chNoHandle.Free();
                    }
                }
                catch (ThreadAbortException)
                {
                }
                catch (AccessViolationException e)
                {
                    SDKFunctionCallException ex = new SDKFunctionCallException("HHNET_GetServerConfig_New", "", "", e);
                    Microsoft.ApplicationBlocks.ExceptionManagement.ExceptionManager.Publish(ex);
                    throw ex;
                }
                catch (Exception e)
                {
                    throw new SDKFunctionCallException("HHNET_GetServerConfig_New", "", "", e);
                }
                return hherr_code;
            }
        }
        /// <summary>
        /// Writes one config block chosen by nConfigCommand. For most commands the boxed struct in
        /// config is serialized into an unmanaged buffer sized for the command's struct type, sent
        /// with that size and chNum, and freed; a few commands send no payload or pass 0 instead of
        /// chNum. It holds the server handle's lock and retries up to three times, sleeping 200 ms
        /// on a busy reply. It returns HHNET_NO_ERROR or throws SDKFunctionCallException, whether
        /// the cause is a final failure code, an access violation or any other exception.
        /// </summary>
        [System.Runtime.ExceptionServices.HandleProcessCorruptedStateExceptions]
        public static HHERR_CODE HHNET_SetServerConfig(IntPtr hServer,
            HHCMD_NET nConfigCommand, object config, int chNum)
        {
            {
                HHERR_CODE hherr_code = HHERR_CODE.HHNET_NO_ERROR;

                try
                {
                    lock (GetLockableObj(hServer))
                    {
                        // The retry count and the busy wait are the same as in the getters; the
                        // handling after the loop is what differs.
                        for (int tryCount = 0; tryCount < 3; ++tryCount)
                        {
                            switch (nConfigCommand)
                            {
                                case HHCMD_NET.HHCMD_SET_VIDEO_SIGNAL_CONFIG:
                                    {
                                        int sizeOfReadedConfig = Marshal.SizeOf(typeof(VIDEO_SIGNAL_CONFIG));
                                        IntPtr structPtr = Marshal.AllocHGlobal(sizeOfReadedConfig);

                                        // StructureToPtr writes config using the layout of its own
                                        // runtime type, while the buffer is sized for the struct
                                        // named in this case, so config must be a boxed instance
                                        // of that struct.
                                        Marshal.StructureToPtr(config, structPtr, true);
                                        hherr_code = HHNET_SetServerConfig(hServer, (uint)nConfigCommand, structPtr,
                                            (uint)sizeOfReadedConfig, (uint)chNum);

                                        Marshal.FreeHGlobal(structPtr);
                                        break;
                                    }

                                // Network config is sent with 0 as the last argument instead of
                                // chNum, so chNum is ignored for this command.
                                case HHCMD_NET.HHCMD_SET_NET_CONFIG:
                                    {
                                        int sizeOfReadedConfig = Marshal.SizeOf(typeof(NET_CONFIG));
                                        IntPtr structPtr = Marshal.AllocHGlobal(sizeOfReadedConfig);

                                        Marshal.StructureToPtr(config, structPtr, false);
                                        hherr_code = HHNET_SetServerConfig(hServer, (uint)nConfigCommand, structPtr,
                                            (uint)sizeOfReadedConfig, 0);

                                        Marshal.FreeHGlobal(structPtr);
                                        break;
                                    }

                                // User config uses the usual pattern: USER_CONFIG size and chNum
                                // as the last argument.
                                case HHCMD_NET.HHCMD_SET_USER_CONFIG:
                                    {
                                        int sizeOfReadedConfig = Marshal.SizeOf(typeof(USER_CONFIG));
                                        IntPtr structPtr = Marshal.AllocHGlobal(sizeOfReadedConfig);

                                        Marshal.StructureToPtr(config, structPtr, false);
                                        hherr_code = HHNET_SetServerConfig(hServer, (uint)nConfigCommand, structPtr,
                                            (uint)sizeOfReadedConfig, (uint)chNum);

                                        Marshal.FreeHGlobal(structPtr);
                                        break;
                                    }

                                // Mail, FTP and UPnP settings, here and in the next two cases,
                                // follow the same serialize, send and free pattern with their own
                                // struct sizes.
                                case HHCMD_NET.HHCMD_SET_MAIL:
                                    {
                                        int sizeOfReadedConfig = Marshal.SizeOf(typeof(MAIL_CONFIG));
                                        IntPtr structPtr = Marshal.AllocHGlobal(sizeOfReadedConfig);

                                        Marshal.StructureToPtr(config, structPtr, false);
                                        hherr_code = HHNET_SetServerConfig(hServer, (uint)nConfigCommand, structPtr,
                                            (uint)sizeOfReadedConfig, (uint)chNum);

                                        Marshal.FreeHGlobal(structPtr);
                                        break;
                                    }

                                case HHCMD_NET.HHCMD_SET_FTP_CONFIG:
                                    {
                                        int sizeOfReadedConfig = Marshal.SizeOf(typeof(FTP_CONFIG));
                                        IntPtr structPtr = Marshal.AllocHGlobal(sizeOfReadedConfig);

                                        Marshal.StructureToPtr(config, structPtr, false);
                                        hherr_code = HHNET_SetServerConfig(hServer, (uint)nConfigCommand, structPtr,
                                            (uint)sizeOfReadedConfig, (uint)chNum);

                                        Marshal.FreeHGlobal(structPtr);
                                        break;
                                    }

                                case HHCMD_NET.HHCMD_SET_UPNP:
                                    {
                                        int sizeOfReadedConfig = Marshal.SizeOf(typeof(UPNP_CONFIG));
                                        IntPtr structPtr = Marshal.AllocHGlobal(sizeOfReadedConfig);

                                        Marshal.StructureToPtr(config, structPtr, false);
                                        hherr_code = HHNET_SetServerConfig(hServer, (uint)nConfigCommand, structPtr,
                                            (uint)sizeOfReadedConfig, (uint)chNum);

                                        Marshal.FreeHGlobal(structPtr);
                                        break;
                                    }

                                // System config, like network config, goes with 0 instead of
                                // chNum.
                                case HHCMD_NET.HHCMD_SET_SYS_CONFIG:
                                    {
                                        int sizeOfReadedConfig = Marshal.SizeOf(typeof(DVS_CONFIG));
                                        IntPtr structPtr = Marshal.AllocHGlobal(sizeOfReadedConfig);

                                        Marshal.StructureToPtr(config, structPtr, false);
                                        hherr_code = HHNET_SetServerConfig(hServer, (uint)nConfigCommand, structPtr,
                                            (uint)sizeOfReadedConfig, 0);

                                        Marshal.FreeHGlobal(structPtr);
                                        break;
                                    }

                                // The old and new video config layouts differ only in the struct
                                // used for the size, and both pass chNum.
                                case HHCMD_NET.HHCMD_SET_VIDEO_CONFIG:
                                    {
                                        int sizeOfReadedConfig = Marshal.SizeOf(typeof(VIDEO_CONFIG));
                                        IntPtr structPtr = Marshal.AllocHGlobal(sizeOfReadedConfig);

                                        Marshal.StructureToPtr(config, structPtr, false);
                                        hherr_code = HHNET_SetServerConfig(hServer, (uint)nConfigCommand, structPtr,
                                            (uint)sizeOfReadedConfig, (uint)chNum);

                                        Marshal.FreeHGlobal(structPtr);
                                        break;
                                    }

                                case HHCMD_NET.HHCMD_SET_VIDEO_CONFIG_NEW:
                                    {
                                        int sizeOfReadedConfig = Marshal.SizeOf(typeof(VIDEO_CONFIG_NEW));
                                        IntPtr structPtr = Marshal.AllocHGlobal(sizeOfReadedConfig);

                                        Marshal.StructureToPtr(config, structPtr, false);
                                        hherr_code = HHNET_SetServerConfig(hServer, (uint)nConfigCommand, structPtr,
                                            (uint)sizeOfReadedConfig, (uint)chNum);

                                        Marshal.FreeHGlobal(structPtr);
                                        break;
                                    }

                                // Serial port settings use COM_CONFIG with chNum.
                                case HHCMD_NET.HHCMD_SET_COM_CONFIG:
                                    {
                                        int sizeOfReadedConfig = Marshal.SizeOf(typeof(COM_CONFIG));
                                        IntPtr structPtr = Marshal.AllocHGlobal(sizeOfReadedConfig);

                                        Marshal.StructureToPtr(config, structPtr, false);
                                        hherr_code = HHNET_SetServerConfig(hServer, (uint)nConfigCommand, structPtr,
                                            (uint)sizeOfReadedConfig, (uint)chNum);

                                        Marshal.FreeHGlobal(structPtr);
                                        break;
                                    }

                                // Setting the device time serializes a DVS_DATE and passes chNum
                                // like the channel-specific commands.
                                case HHCMD_NET.HHCMD_SET_TIME:
                                    {
                                        int sizeOfReadedDATE = Marshal.SizeOf(typeof(DVS_DATE));
                                        IntPtr structPtr = Marshal.AllocHGlobal(sizeOfReadedDATE);

                                        Marshal.StructureToPtr(config, structPtr, false);
                                        hherr_code = HHNET_SetServerConfig(hServer, (uint)nConfigCommand, structPtr,
                                            (uint)sizeOfReadedDATE, (uint)chNum);

                                        Marshal.FreeHGlobal(structPtr);
                                        break;
                                    }

                                // Here chNum is the number of bytes allocated rather than a
                                // channel. config must be a boxed COMM_CTRL; the cast throws
                                // InvalidCastException otherwise, and that ends up wrapped. The
                                // size passed is Marshal.SizeOf of config, and the last argument
                                // is 0.
                                case HHCMD_NET.HHCMD_SET_COMM_SENDDATA:
                                    {
                                        IntPtr structPtr = Marshal.AllocHGlobal(chNum);
                                        Marshal.StructureToPtr((COMM_CTRL)config, structPtr, false);
                                        hherr_code = HHNET_SetServerConfig(hServer, (uint)nConfigCommand, structPtr,
                                            (uint)Marshal.SizeOf(config), 0);

                                        Marshal.FreeHGlobal(structPtr);
                                        break;
                                    }

                                // Motion detection: this case and the next differ only in the
                                // struct used for the size, VIDEO_MOTION_CONFIG or
                                // VIDEOMOTION_CONFIG_NEW.
                                case HHCMD_NET.HHCMD_SET_VMOTION_CONFIG:
                                    {
                                        int sizeOfReadedConfig = Marshal.SizeOf(typeof(VIDEO_MOTION_CONFIG));
                                        IntPtr structPtr = Marshal.AllocHGlobal(sizeOfReadedConfig);
                                        Marshal.StructureToPtr(config, structPtr, false);

                                        hherr_code = HHNET_SetServerConfig(hServer, (uint)nConfigCommand, structPtr,
                                            (uint)sizeOfReadedConfig, (uint)chNum);

                                        Marshal.FreeHGlobal(structPtr);
                                        break;
                                    }

                                case HHCMD_NET.HHCMD_SET_VMOTION_CONFIG_NEW:
                                    {
                                        int sizeOfReadedConfig = Marshal.SizeOf(typeof(VIDEOMOTION_CONFIG_NEW));
                                        IntPtr structPtr = Marshal.AllocHGlobal(sizeOfReadedConfig);
                                        Marshal.StructureToPtr(config, structPtr, false);

                                        hherr_code = HHNET_SetServerConfig(hServer, (uint)nConfigCommand, structPtr,
                                            (uint)sizeOfReadedConfig, (uint)chNum);

                                        Marshal.FreeHGlobal(structPtr);
                                        break;
                                    }

                                // Audio settings use AUDIO_CONFIG with chNum.
                                case HHCMD_NET.HHCMD_SET_AUDIO_CONFIG:
                                    {
                                        int sizeOfReadedConfig = Marshal.SizeOf(typeof(AUDIO_CONFIG));
                                        IntPtr structPtr = Marshal.AllocHGlobal(sizeOfReadedConfig);

                                        Marshal.StructureToPtr(config, structPtr, false);
                                        hherr_code = HHNET_SetServerConfig(hServer, (uint)nConfigCommand, structPtr,
                                            (uint)sizeOfReadedConfig, (uint)chNum);

                                        Marshal.FreeHGlobal(structPtr);
                                        break;
                                    }

                                // Sensor alarm settings: this case and the next differ only in
                                // SENSOR_CONFIG versus SENSOR_CONFIG_NEW.
                                case HHCMD_NET.HHCMD_SET_SENSOR_ALARM:
                                    {
                                        int sizeOfReadedConfig = Marshal.SizeOf(typeof(SENSOR_CONFIG));
                                        IntPtr structPtr = Marshal.AllocHGlobal(sizeOfReadedConfig);
                                        Marshal.StructureToPtr(config, structPtr, false);

                                        hherr_code = HHNET_SetServerConfig(hServer, (uint)nConfigCommand, structPtr,
                                            (uint)sizeOfReadedConfig, (uint)chNum);

                                        Marshal.FreeHGlobal(structPtr);
                                        break;
                                    }

                                case HHCMD_NET.HHCMD_SET_SENSOR_ALARM_NEW:
                                    {
                                        int sizeOfReadedConfig = Marshal.SizeOf(typeof(SENSOR_CONFIG_NEW));
                                        IntPtr structPtr = Marshal.AllocHGlobal(sizeOfReadedConfig);
                                        Marshal.StructureToPtr(config, structPtr, false);

                                        hherr_code = HHNET_SetServerConfig(hServer, (uint)nConfigCommand, structPtr,
                                            (uint)sizeOfReadedConfig, (uint)chNum);

                                        Marshal.FreeHGlobal(structPtr);
                                        break;
                                    }

                                // Clearing an alarm sends no buffer: a null pointer, size 0, and
                                // chNum as the last argument.
                                case HHCMD_NET.HHCMD_SET_ALARM_CLEAR:
                                    hherr_code = HHNET_SetServerConfig(hServer, (uint)nConfigCommand, IntPtr.Zero, 0, (uint)chNum);
                                    break;

                                // After the TW2824_CTRL is serialized, the byte at offset 3 of the
                                // buffer is overwritten with 0xCC, whatever config held there, and
                                // then the buffer is sent.
                                case HHCMD_NET.HHCMD_SET_TW2824:
                                    {
                                        IntPtr pConfigBufStruct;
                                        int sizeOfReadedTW2824 = Marshal.SizeOf(typeof(TW2824_CTRL));
                                        IntPtr structPtr = Marshal.AllocHGlobal(sizeOfReadedTW2824);

                                        Marshal.StructureToPtr(config, structPtr, false);
                                        pConfigBufStruct = (IntPtr)(structPtr.ToInt32() + 3);
                                        Marshal.WriteByte(pConfigBufStruct, 0xCC);
                                        hherr_code = HHNET_SetServerConfig(hServer, (uint)nConfigCommand, structPtr,
                                            (uint)sizeOfReadedTW2824, (uint)chNum);

                                        Marshal.FreeHGlobal(structPtr);

                                        break;
                                    }

                                // Output control uses OUTPUT_CTRL with chNum.
                                case HHCMD_NET.HHCMD_SET_OUTPUT_CTRL:
                                    {
                                        int sizeOfReadedConfig = Marshal.SizeOf(typeof(OUTPUT_CTRL));
                                        IntPtr structPtr = Marshal.AllocHGlobal(sizeOfReadedConfig);

                                        Marshal.StructureToPtr(config, structPtr, false);
                                        hherr_code = HHNET_SetServerConfig(hServer, (uint)nConfigCommand, structPtr,
                                            (uint)sizeOfReadedConfig, (uint)chNum);

                                        Marshal.FreeHGlobal(structPtr);
                                        break;
                                    }

                                // Restart, like the reset to defaults below, sends no payload and
                                // no channel: a null pointer, size 0 and 0 as the last argument.
                                case HHCMD_NET.HHCMD_SET_RESTART_DVS:
                                    {
                                        hherr_code = HHNET_SetServerConfig(hServer, (uint)nConfigCommand, IntPtr.Zero, 0, 0);
                                        break;
                                    }

                                case HHCMD_NET.HHCMD_SET_DEFAULT_PARAMETER:
                                    {
                                        hherr_code = HHNET_SetServerConfig(hServer, (uint)nConfigCommand, IntPtr.Zero, 0, 0);
                                        break;
                                    }

                                // No call is made for pan control here, so the code stays
                                // HHNET_NO_ERROR and this overload reports success. The PAN_CTRL
                                // overload of this method is the one that builds and sends a pan
                                // buffer.
                                case HHCMD_NET.HHCMD_SET_PAN_CTRL:
                                    {
                                        break;
                                    }

                                // User data uses USERDATA_CONFIG with chNum.
                                case HHCMD_NET.HHCMD_SET_USERDATA:
                                    {
                                        int sizeOfReadedConfig = Marshal.SizeOf(typeof(USERDATA_CONFIG));
                                        IntPtr structPtr = Marshal.AllocHGlobal(sizeOfReadedConfig);

                                        Marshal.StructureToPtr(config, structPtr, false);
                                        hherr_code = HHNET_SetServerConfig(hServer, (uint)nConfigCommand, structPtr,
                                            (uint)sizeOfReadedConfig, (uint)chNum);

                                        Marshal.FreeHGlobal(structPtr);
                                        break;
                                    }

                                // Wireless network settings use WF_NET_CONFIG with chNum.
                                case HHCMD_NET.HHCMD_SET_WFNET:
                                    {
                                        int sizeofwfnetconfig = Marshal.SizeOf(typeof(WF_NET_CONFIG));
                                        IntPtr structPtr = Marshal.AllocHGlobal(sizeofwfnetconfig);

                                        Marshal.StructureToPtr(config, structPtr, false);
                                        hherr_code = HHNET_SetServerConfig(hServer, (uint)nConfigCommand, structPtr,
                                            (uint)sizeofwfnetconfig, (uint)chNum);

                                        Marshal.FreeHGlobal(structPtr);
                                        break;
                                    }

                                // NTP settings use NTP_CONFIG with chNum.
                                case HHCMD_NET.HHCMD_SET_NTP:
                                    {
                                        int sizeofNtpConfig = Marshal.SizeOf(typeof(NTP_CONFIG));
                                        IntPtr structPtr = Marshal.AllocHGlobal(sizeofNtpConfig);

                                        Marshal.StructureToPtr(config, structPtr, false);
                                        hherr_code = HHNET_SetServerConfig(hServer, (uint)nConfigCommand, structPtr,
                                            (uint)sizeofNtpConfig, (uint)chNum);

                                        Marshal.FreeHGlobal(structPtr);

                                        break;
                                    }

                                // Extended info is written with EXTINFO_CONFIG. Unlike the getter,
                                // no case here handles the EXTINFO_CONFIG_NEW layout.
                                case HHCMD_NET.HHCMD_SET_EXTINFO:
                                    {
                                        int sizeofExtinfo = Marshal.SizeOf(typeof(EXTINFO_CONFIG));
                                        IntPtr structPtr = Marshal.AllocHGlobal(sizeofExtinfo);

                                        Marshal.StructureToPtr(config, structPtr, false);
                                        hherr_code = HHNET_SetServerConfig(hServer, (uint)nConfigCommand, structPtr,
                                            (uint)sizeofExtinfo, (uint)chNum);

                                        Marshal.FreeHGlobal(structPtr);

                                        break;
                                    }

                                // Record and shoot timers, here and in the next case, use
                                // TIMER_RECORD_CONFIG and TIMER_SHOOT_CONFIG with chNum.
                                case HHCMD_NET.HHCMD_SET_RECORD_CONFIG:
                                    {
                                        int sizeofTimerRecordConfig = Marshal.SizeOf(typeof(TIMER_RECORD_CONFIG));
                                        IntPtr structPtr = Marshal.AllocHGlobal(sizeofTimerRecordConfig);

                                        Marshal.StructureToPtr(config, structPtr, false);
                                        hherr_code = HHNET_SetServerConfig(hServer, (uint)nConfigCommand, structPtr,
                                            (uint)sizeofTimerRecordConfig, (uint)chNum);

                                        Marshal.FreeHGlobal(structPtr);

                                        break;
                                    }

                                case HHCMD_NET.HHCMD_SET_SHOOT_CONFIG:
                                    {
                                        int sizeofTimerShootConfig = Marshal.SizeOf(typeof(TIMER_SHOOT_CONFIG));
                                        IntPtr structPtr = Marshal.AllocHGlobal(sizeofTimerShootConfig);

                                        Marshal.StructureToPtr(config, structPtr, false);
                                        hherr_code = HHNET_SetServerConfig(hServer, (uint)nConfigCommand, structPtr,
                                            (uint)sizeofTimerShootConfig, (uint)chNum);

                                        Marshal.FreeHGlobal(structPtr);

                                        break;
                                    }


                                // VPN settings use VPN_CONFIG with chNum.
                                case HHCMD_NET.HHCMD_SET_VPN_CONFIG:
                                    {
                                        int sizeOfReadedConfig = Marshal.SizeOf(typeof(VPN_CONFIG));
                                        IntPtr structPtr = Marshal.AllocHGlobal(sizeOfReadedConfig);

                                        Marshal.StructureToPtr(config, structPtr, false);
                                        hherr_code = HHNET_SetServerConfig(hServer, (uint)nConfigCommand, structPtr,
                                            (uint)sizeOfReadedConfig, (uint)chNum);

                                        Marshal.FreeHGlobal(structPtr);
                                        break;
                                    }


                                // This case passes the fixed command value 1005 instead of casting
                                // nConfigCommand. The size comes from VIDEO_IN_CFG_S, and the last
                                // argument is 0.
                                case HHCMD_NET.NETCMD_SET_VI_CFG:
                                    {
                                        int structSize = Marshal.SizeOf(typeof(VIDEO_IN_CFG_S));
                                        IntPtr structPtr = Marshal.AllocHGlobal(structSize);
                                        Marshal.StructureToPtr(config, structPtr, true);
                                        hherr_code = HHNET_SetServerConfig(hServer, 1005u, structPtr, (uint)structSize, 0);
                                        Marshal.FreeHGlobal(structPtr);
                                    }
                                    break;

                                // Sensor settings send VIDEO_IN_SENSOR_S with the enum's own value
                                // and 0 as the last argument.
                                case HHCMD_NET.NETCMD_SET_VI_SENSOR:
                                    {
                                        int structSize = Marshal.SizeOf(typeof(VIDEO_IN_SENSOR_S));
                                        IntPtr structPtr = Marshal.AllocHGlobal(structSize);
                                        Marshal.StructureToPtr(config, structPtr, true);
                                        hherr_code = HHNET_SetServerConfig(hServer, (uint)nConfigCommand, structPtr, (uint)structSize, 0);
                                        Marshal.FreeHGlobal(structPtr);
                                    }
                                    break;


                                // Unlisted commands send nothing and count as success.
                                default:
                                    break;

                            }

                            if (hherr_code == HHERR_CODE.HHNET_NO_ERROR)
                                break;

                            else if (hherr_code == HHERR_CODE.HHNET_ERROR_DEV_BUSY)
                            {
                                Thread.Sleep(200);
                            }
                        }
                        // After the last attempt any failure becomes an exception carrying the
                        // code's name. Example: three HHNET_ERROR_DEV_BUSY replies throw after 600
                        // ms of sleeping, with that code in the message.
                        if (hherr_code != HHERR_CODE.HHNET_NO_ERROR)
                        {
                            throw new SDKFunctionCallException("HHNET_SetServerConfig", "", hherr_code.ToString());
                        }
                    }
                }
                catch (ThreadAbortException)
                {
                }
                catch (AccessViolationException e)
                {
                    // Published before the throw so that the corrupted-state failure is logged;
                    // sibling catch clauses do not see it.
                    SDKFunctionCallException ex = new SDKFunctionCallException("HHNET_SetServerConfig", "", "", e);
                    Microsoft.ApplicationBlocks.ExceptionManagement.ExceptionManager.Publish(ex);
                    throw ex;
                }
                catch (Exception e)
                {
                    // Lets the exception thrown above pass without a second wrapper, while
                    // everything else is wrapped with the method name.
                    if (e is SDKFunctionCallException)
                        throw e;
                    throw new SDKFunctionCallException("HHNET_SetServerConfig", "", "", e);
                }
                // Only HHNET_NO_ERROR reaches this return: every failure leaves by an exception,
                // and a thread abort is raised again at the end of its handler.
                return hherr_code;
            }
        }

        /// <summary>
        /// Requests a talk session and returns its handle in hTalk. The four strings are copied to
        /// ANSI memory once and reused for up to three attempts of the base HHNET_TalkRequsest. If
        /// the last attempt still fails, the strings are freed and SDKFunctionCallException is
        /// thrown with the server address and the code. No handle lock is taken, because no handle
        /// exists yet.
        /// </summary>
        public static HHERR_CODE HHNET_TalkRequest(string pServerIP, ushort wServerPort, string pDeviceName,
                                                  string pUserName, string pUserPassword, TalkStreamCallback callback, IntPtr pContext, out IntPtr hTalk, IntPtr hNotifyWindow)
        {
            try
            {
                IntPtr strForIP = Marshal.StringToHGlobalAnsi(pServerIP);
                IntPtr strForUser = Marshal.StringToHGlobalAnsi(pUserName);
                IntPtr strForUserPassword = Marshal.StringToHGlobalAnsi(pUserPassword);
                IntPtr strForDevice = Marshal.StringToHGlobalAnsi(pDeviceName);

                HHERR_CODE hherr_code = HHERR_CODE.HHNET_ERROR_OPENDEVICE;
                hTalk = IntPtr.Zero;

                // After HHNET_ERROR_ALREADY_PREVIEW the loop waits 500 ms, after any other failure
                // 100 ms. Example: ALREADY_PREVIEW then success returns after one 500 ms wait,
                // while three other failures wait 100 ms after each, 300 ms in all, and then
                // throw.
                for (int tryCount = 0; tryCount < 3; ++tryCount)
                {
                    hherr_code = HHNET_TalkRequsest(strForIP, wServerPort, strForDevice, strForUser, strForUserPassword,
                                                          callback, pContext, out hTalk, hNotifyWindow);

                    // Success leaves at once, without the wait that follows a failure.
                    if (hherr_code == HHERR_CODE.HHNET_NO_ERROR)
                        break;

                    if (hherr_code == HHERR_CODE.HHNET_ERROR_ALREADY_PREVIEW)
                    {
                        Thread.Sleep(500);
                    }
                    else
                    {

                        Thread.Sleep(100);
                    }

                }

                // The strings are freed before the success check, so both the return and the throw
                // below happen after the memory is released.
                Marshal.FreeHGlobal(strForIP);
                Marshal.FreeHGlobal(strForUser);
                Marshal.FreeHGlobal(strForUserPassword);
                Marshal.FreeHGlobal(strForDevice);

                if (hherr_code != HHERR_CODE.HHNET_NO_ERROR)
                {
                    // The message carries the server address and the code name, so log entries can
                    // tell devices apart.
                    throw new SDKFunctionCallException("HHNET_TalkRequsest", pServerIP, "code: " + hherr_code.ToString());
                }
                return hherr_code;
            }
            catch (Exception e)
            {
                // Set before rethrowing, so the caller's variable reads zero after any failure,
                // including the exception thrown above.
                hTalk = IntPtr.Zero;
                throw e;
            }
        }
        /// <summary>
        /// Stops a talk session under its handle lock, so it waits for a running HHNET_TalkSent on
        /// the same handle. Exceptions pass through.
        /// </summary>
        public static HHERR_CODE HHNET_TalkStop(IntPtr hTalk)
        {
            HHERR_CODE hherr;
            lock (GetLockableObj(hTalk))
                hherr = wrapperNetClient.HHNET_TalkStop(hTalk);
            return hherr;
        }

        /// <summary>
        /// Sends one block of talk audio under the talk handle's lock. The bytes are copied to
        /// unmanaged memory, sent with their length, and the memory is freed. Any exception,
        /// including one from a null array, yields HHNET_ERROR_OPENDEVICE. An empty array is sent
        /// with length 0.
        /// </summary>
        public static HHERR_CODE HHNET_TalkSent(IntPtr hTalk, byte[] pTalkData)
        {
            lock (GetLockableObj(hTalk))
            {
                try
                {
                    HHERR_CODE hherr_code = HHERR_CODE.HHNET_ERROR_OPENDEVICE;
                    IntPtr structPtr = Marshal.AllocHGlobal(pTalkData.Length);
                    {
                        Marshal.Copy(pTalkData, 0, structPtr, pTalkData.Length);

                        // The length is the array length, so the native side receives exactly the
                        // caller's bytes.
                        hherr_code = HHNET_TalkSend(hTalk, structPtr, (uint)pTalkData.Length);

                    }
                    Marshal.FreeHGlobal(structPtr);

                    return hherr_code;
                }
                catch
                {
                    hTalk = IntPtr.Zero;
                    return HHERR_CODE.HHNET_ERROR_OPENDEVICE;
                }
            }
        }

        /// <summary>
        /// Starts an update of the given type from a path, under the server handle's lock. The path
        /// goes as ANSI and the enum as its numeric value. Nothing is caught, so exceptions reach
        /// the caller.
        /// </summary>
        public static HHERR_CODE HHNET_Update(IntPtr hServer, UPDATE_TYPE UpdateCommand, string path)
        {
            lock (GetLockableObj(hServer))
            {
                HHERR_CODE hherr_code = HHERR_CODE.HHNET_ERROR_OPENDEVICE;

                IntPtr strForPath = IntPtr.Zero;
                strForPath = Marshal.StringToHGlobalAnsi(path);

                // Resolves to the base overload that takes the uint command and the path pointer.
                hherr_code = HHNET_Update(hServer, (uint)UpdateCommand, strForPath);
                Marshal.FreeHGlobal(strForPath);

                return hherr_code;
            }
        }


        /// <summary>
        /// Opens a recording search session with address, port and credentials; no device name is
        /// sent. Exceptions yield a zero hSearch and HHNET_ERROR_OPENDEVICE.
        /// </summary>
        public static HHERR_CODE HHNET_OpenSearchRecInfo(string serverIP, ushort port, string username, string password, out IntPtr hSearch)
        {
            IntPtr strForIP, strForUser, strForUserPassword;
            strForIP = strForUser = strForUserPassword = IntPtr.Zero;
            try
            {
                strForIP = Marshal.StringToHGlobalAnsi(serverIP);
                strForUser = Marshal.StringToHGlobalAnsi(username);
                strForUserPassword = Marshal.StringToHGlobalAnsi(password);

                HHERR_CODE hherr_code = HHERR_CODE.HHNET_ERROR_OPENDEVICE;
                // The code and hSearch from the native call are passed through unchanged.
                hherr_code = HHNET_OpenSearchRecInfo(strForIP, port, strForUser, strForUserPassword, out hSearch);

                Marshal.FreeHGlobal(strForIP);
                Marshal.FreeHGlobal(strForUser);
                Marshal.FreeHGlobal(strForUserPassword);

                return hherr_code;
            }
            catch
            {
                hSearch = IntPtr.Zero;
                return HHERR_CODE.HHNET_ERROR_OPENDEVICE;
            }

        }
        /// <summary>
        /// Closes a search handle under its lock. Exceptions become HHNET_ERROR_OPENDEVICE.
        /// </summary>
        public static HHERR_CODE HHNET_CloseSearchRecInfo(IntPtr hSearch)
        {
            lock (GetLockableObj(hSearch))
            {
                try
                {
                    HHERR_CODE hherr_code = HHERR_CODE.HHNET_NO_ERROR;

                    hherr_code = wrapperNetClient.HHNET_CloseSearchRecInfo(hSearch);
                    return hherr_code;
                }
                catch
                {
                    return HHERR_CODE.HHNET_ERROR_OPENDEVICE;
                }
            }
        }

        /// <summary>
        /// Submits search criteria under the search handle's lock. The struct is serialized into a
        /// buffer of its marshaled size, and that buffer's pointer is passed with the handle. The
        /// struct is taken by value and nothing is read back. Exceptions become
        /// HHNET_ERROR_OPENDEVICE.
        /// </summary>
        public static HHERR_CODE HHNET_SearchRecFile(IntPtr hSearch, HH_SEARCH_REC_FILE hRecFile)
        {
            lock (GetLockableObj(hSearch))
            {
                try
                {
                    int sizeOfSearchRecFile = Marshal.SizeOf(typeof(HH_SEARCH_REC_FILE));
                    IntPtr structPtr = new IntPtr();
                    structPtr = Marshal.AllocHGlobal(sizeOfSearchRecFile);
                    Marshal.StructureToPtr(hRecFile, structPtr, true);
                    return HHNET_SearchRecFile(hSearch, structPtr);
                }
                catch
                {
                    return HHERR_CODE.HHNET_ERROR_OPENDEVICE;
                }
            }
        }
        /// <summary>
        /// Opens a recorded file on the server. The strings go as ANSI and the HHOPEN_FILE_INFO is
        /// serialized to a buffer. After the call the buffer is read back into the caller's struct
        /// through the ref parameter, so fields the native side fills reach the caller. hFile
        /// starts at zero and the code starts as HHNET_ERROR_OPENDEVICE, which is also what any
        /// exception leaves.
        /// </summary>
        public static HHERR_CODE HHNET_OpenFile(string serverIP, ushort port, string deviceName, string userName,
                string password, ref HHOPEN_FILE_INFO pOpenInfo, out IntPtr hFile)
        {
            hFile = IntPtr.Zero;
            HHERR_CODE hherr_code = HHERR_CODE.HHNET_ERROR_OPENDEVICE;
            IntPtr strForIP, strForuserName =IntPtr.Zero, strForPassword = IntPtr.Zero, ptForDevice = IntPtr.Zero;
            IntPtr ptrForHHOpenFileInfo =IntPtr.Zero;
            try
            {
                strForIP = Marshal.StringToHGlobalAnsi(serverIP);
                strForuserName = Marshal.StringToHGlobalAnsi(userName);
                strForPassword = Marshal.StringToHGlobalAnsi(password);
                ptForDevice = Marshal.StringToHGlobalAnsi(deviceName);
                int atForHHOpenFileInfoSize = Marshal.SizeOf(typeof(HHOPEN_FILE_INFO));
                ptrForHHOpenFileInfo = Marshal.AllocHGlobal(atForHHOpenFileInfoSize);
                Marshal.StructureToPtr(pOpenInfo, ptrForHHOpenFileInfo, true);

                // The native code is what gets returned; an exception replaces it with
                // HHNET_ERROR_OPENDEVICE in the catch below.
                hherr_code = HHNET_OpenFile(strForIP, port, ptForDevice, strForuserName, strForPassword,
                                                       ptrForHHOpenFileInfo, out hFile);

                // Read back before the buffers are freed, because the native output lives in that
                // unmanaged buffer.
                pOpenInfo = (HHOPEN_FILE_INFO)Marshal.PtrToStructure(ptrForHHOpenFileInfo, typeof(HHOPEN_FILE_INFO));
                Marshal.FreeHGlobal(strForIP);
                Marshal.FreeHGlobal(strForuserName);
                Marshal.FreeHGlobal(strForPassword);
                Marshal.FreeHGlobal(ptForDevice);
                Marshal.FreeHGlobal(ptrForHHOpenFileInfo);

            }
            catch
            {
                hherr_code = HHERR_CODE.HHNET_ERROR_OPENDEVICE;            
            }
            return hherr_code;
        }
        /// <summary>
        /// Same as HHNET_OpenFile, but with HHOPEN_FILE_INFO_EX and the base HHNET_OpenFileEx.
        /// </summary>
        public static HHERR_CODE HHNET_OpenFileEx(string serverIP, ushort port, string deviceName, string userName,
            string password, ref HHOPEN_FILE_INFO_EX pOpenInfo, out IntPtr hFile)
        {
            hFile = IntPtr.Zero;
            HHERR_CODE hherr_code = HHERR_CODE.HHNET_ERROR_OPENDEVICE;
            IntPtr strForIP, strForuserName = IntPtr.Zero, strForPassword = IntPtr.Zero, ptForDevice = IntPtr.Zero;
            IntPtr ptrForHHOpenFileInfo = IntPtr.Zero;
            try
            {
                strForIP = Marshal.StringToHGlobalAnsi(serverIP);
                strForuserName = Marshal.StringToHGlobalAnsi(userName);
                strForPassword = Marshal.StringToHGlobalAnsi(password);
                ptForDevice = Marshal.StringToHGlobalAnsi(deviceName);
                int atForHHOpenFileInfoSize = Marshal.SizeOf(typeof(HHOPEN_FILE_INFO_EX));
                ptrForHHOpenFileInfo = Marshal.AllocHGlobal(atForHHOpenFileInfoSize);
                Marshal.StructureToPtr(pOpenInfo, ptrForHHOpenFileInfo, true);

                hherr_code = HHNET_OpenFileEx(strForIP, port, ptForDevice, strForuserName, strForPassword,
                                                       ptrForHHOpenFileInfo, out hFile);

                // The extended struct is copied back so that fields filled by the native side
                // reach the caller's ref parameter.
                pOpenInfo = (HHOPEN_FILE_INFO_EX)Marshal.PtrToStructure(ptrForHHOpenFileInfo, typeof(HHOPEN_FILE_INFO_EX));
                Marshal.FreeHGlobal(strForIP);
                Marshal.FreeHGlobal(strForuserName);
                Marshal.FreeHGlobal(strForPassword);
                Marshal.FreeHGlobal(ptForDevice);
                Marshal.FreeHGlobal(ptrForHHOpenFileInfo);

            }
            catch
            {
                hherr_code = HHERR_CODE.HHNET_ERROR_OPENDEVICE;
            }
            return hherr_code;
        }
        /// <summary>
        /// Closes a file handle under its lock. Exceptions become HHNET_ERROR_OPENDEVICE.
        /// </summary>
        public static HHERR_CODE HHNET_CloseFile(IntPtr hFile)
        {
            lock (GetLockableObj(hFile))
            {
                try
                {
                    HHERR_CODE hherr_code = HHERR_CODE.HHNET_NO_ERROR;

                    hherr_code = wrapperNetClient.HHNET_CloseFile(hFile);
                    return hherr_code;
                }
                catch
                {
                    return HHERR_CODE.HHNET_ERROR_OPENDEVICE;
                }
            }
        }

        /// <summary>
        /// Reports end of file as a bool. The native int counts as true for any nonzero value, so 1
        /// and -1 both mean the end and 0 means not. On an exception isEnd is false and the code is
        /// HHNET_ERROR_OPENDEVICE.
        /// </summary>
        public static HHERR_CODE HHNET_EofFile(IntPtr hFile, out bool isEnd)
        {
            lock (GetLockableObj(hFile))
            {
                try
                {
                    int rv;
                    isEnd = false;
                    HHERR_CODE result = HHERR_CODE.HHNET_ERROR_OPENDEVICE;
                    result = HHNET_EofFile(hFile, out rv);
                    if (rv != 0)
                        isEnd = true;
                    else
                        isEnd = false;

                    return result;
                }
                catch
                {
                    isEnd = false;
                    return HHERR_CODE.HHNET_ERROR_OPENDEVICE;
                }
            }
        }

        /// <summary>
        /// Seeks to offset + origin, passed as one position with 0 as the native origin, so origin
        /// acts as a base position added to offset. Example: offset 100 with origin 400 seeks to
        /// 500. HHNET_ReadFile calls this with origin 0 to seek to an absolute position.
        /// </summary>
        public static HHERR_CODE HHNET_SeekFile(IntPtr hFile, int offset, int origin)
        {
            lock (GetLockableObj(hFile))
            {
                try
                {
                    HHERR_CODE result = HHERR_CODE.HHNET_ERROR_OPENDEVICE;

                    result = wrapperNetClient.HHNET_SeekFile(hFile, offset + origin, 0);


                    return result;
                }
                catch
                {
                    return HHERR_CODE.HHNET_ERROR_OPENDEVICE;
                }
            }
        }

        /// <summary>
        /// Reads count items of size bytes into a new array and leaves the file position exactly
        /// origSize * count past where it started. It records the position with HHNET_TellFile,
        /// reads into a buffer of items at least 16 bytes each, trims the result, and seeks to the
        /// start plus the requested amount. TellFile and SeekFile resolve to this class's methods,
        /// which take the same handle lock again; Monitor locks are reentrant, so the nested locks
        /// do not block. A failing step returns its code with a null buffer.
        /// </summary>
        public static HHERR_CODE HHNET_ReadFile(IntPtr hFile, uint size, uint count, out byte[] buffer)
        {
            lock (GetLockableObj(hFile))
            {
                HHERR_CODE result = HHERR_CODE.HHNET_ERROR_OPENDEVICE;
                try
                {
                    int pos = 16;
                    uint origSize = size;
                    buffer = null;
                    // Items shorter than 16 bytes are read as 16, while origSize keeps the
                    // requested size for the trim and the final seek. Example: size 4 with count 2
                    // reads into a 32-byte buffer.
                    if (size < 16)
                        size = 16;

                    // Resolves to this class's HHNET_TellFile, whose result is the starting
                    // position for the seek below.
                    result = HHNET_TellFile(hFile, out pos);

                    IntPtr tmpBuf = Marshal.AllocHGlobal((int)(size * count));
                    uint readedCount = 0;

                    if (result == HHERR_CODE.HHNET_NO_ERROR)
                    {
                        // The base call takes count before size here.
                        result = HHNET_ReadFile(hFile, count, size, tmpBuf, out readedCount);
                    }
                    else
                    {
                        buffer = null;
                        return result;
                    }


                    // readedCount is treated as a byte count and capped at the requested total.
                    // Example: with size 4 and count 2, reading 32 bytes gives an 8-byte array and
                    // reading 5 bytes gives a 5-byte array.
                    if (readedCount > origSize * count)
                        buffer = new byte[origSize * count];
                    else
                        buffer = new byte[readedCount];
                    if (result == HHERR_CODE.HHNET_NO_ERROR)
                    {
                        // Seeks to the start plus the requested bytes, not plus the bytes read. In
                        // the example above, the next read starts 8 bytes on whether 32 bytes were
                        // consumed or only 5 returned.
                        result = HHNET_SeekFile(hFile, (int)(pos + (origSize * count)), 0);
                    }
                    else
                    {
                        buffer = null;
                        return result;
                    }
                    if (result != HHERR_CODE.HHNET_NO_ERROR)
                    {
                        buffer = null;
                        return result;
                    }
                    else
                    {
                        // Copies the trimmed length only, so the bytes over the cap stay in the
                        // unmanaged buffer.
                        if (tmpBuf != IntPtr.Zero)
                            Marshal.Copy(tmpBuf, buffer, 0, buffer.Length);
                    }
                    Marshal.FreeHGlobal(tmpBuf);

                    return result;
                }
                catch
                {
                    buffer = null;
                    // Returns the last native failure code if there was one, and otherwise
                    // HHNET_ERROR_OPENDEVICE. Example: TellFile succeeded and the copy then threw,
                    // so the result is HHNET_ERROR_OPENDEVICE.
                    return (result == HHERR_CODE.HHNET_NO_ERROR) ? HHERR_CODE.HHNET_ERROR_OPENDEVICE : result;
                }
            }
        }

        /// <summary>
        /// Reads the current file position under the handle lock. On an exception pos is 0 and the
        /// code is HHNET_ERROR_OPENDEVICE.
        /// </summary>
        public static HHERR_CODE HHNET_TellFile(IntPtr hFile, out int pos)
        {
            lock (GetLockableObj(hFile))
            {
                try
                {
                    HHERR_CODE result = HHERR_CODE.HHNET_ERROR_OPENDEVICE;

                    result = wrapperNetClient.HHNET_TellFile(hFile, out pos);

                    return result;
                }
                catch
                {
                    pos = 0;

                    return HHERR_CODE.HHNET_ERROR_OPENDEVICE;
                }
            }
        }

        /// <summary>
        /// Reads the first frame into readBuffer, an unmanaged buffer the caller supplies and owns.
        /// The valid bytes are copied into a new array, and position is derived from how much of
        /// the file is still unread. Example: filesize 10000 with 7500 bytes unread gives position
        /// 2500. On any exception position goes back to its old value and readData is null.
        /// </summary>
        public static HHERR_CODE HHNET_ReadFirstFrame(IntPtr hFile, IntPtr readBuffer, out byte[] readData, ref long position, int filesize)
        {
            lock (GetLockableObj(hFile))
            {
                HHERR_CODE result = HHERR_CODE.HHERR_NETOPEN_FILE_END;

                long oldPosition = position;
                readData = null;
                try
                {
                    uint bufferValidSize;
                    int bufferUnReadSize;
                    result = HHNET_ReadFirstFrame(hFile, readBuffer, out bufferValidSize, out bufferUnReadSize);

                    // bufferValidSize bytes are copied whatever the returned code, so a failure
                    // code with a nonzero size still produces data.
                    readData = new byte[bufferValidSize];
                    Marshal.Copy(readBuffer, readData, 0, (int)bufferValidSize);

                    // filesize is an int and the unread count an int, so the result fits a long
                    // without overflow.
                    position = filesize - bufferUnReadSize;

                    return result;
                }
                catch
                {
                    // Restoring the old value keeps the caller's position in step with the file
                    // after a failed read.
                    position = oldPosition;
                    readData = null;

                    return HHERR_CODE.HHNET_ERROR_OPENDEVICE;
                }
            }
        }

        /// <summary>
        /// Like HHNET_ReadFirstFrame, but for the next frame, with two differences. A zero
        /// readBuffer skips the copy and leaves a zero-filled array of bufferValidSize bytes.
        /// Position changes only when some bytes were valid, so an empty read leaves it where it
        /// was.
        /// </summary>
        public static HHERR_CODE HHNET_ReadNextFrame(IntPtr hFile, IntPtr readBuffer, out byte[] readData, ref long position, int filesize)
        {
            lock (GetLockableObj(hFile))
            {
                HHERR_CODE result = HHERR_CODE.HHERR_NETOPEN_FILE_END;

                long oldPosition = position;
                readData = null;
                try
                {
                    uint bufferValidSize;
                    int bufferUnReadSize;
                    result = HHNET_ReadNextFrame(hFile, readBuffer, out bufferValidSize, out bufferUnReadSize);

                    readData = new byte[bufferValidSize];
                    if (readBuffer != IntPtr.Zero)
                        Marshal.Copy(readBuffer, readData, 0, (int)bufferValidSize);

                    if (bufferValidSize != 0)
                        position = filesize - bufferUnReadSize;

                    return result;
                }
                catch
                {
                    position = oldPosition;
                    readData = null;

                    return HHERR_CODE.HHNET_ERROR_OPENDEVICE;
                }
            }
        }

        /// <summary>
        /// Opens a search session like HHNET_OpenSearchRecInfo and also reports whether the server
        /// supports the newer search. The strings are freed in the finally block on every path, and
        /// their zero starting values let it skip any that were never allocated. Exceptions yield a
        /// zero handle, false and HHNET_ERROR_OPENDEVICE.
        /// </summary>
        public static HHERR_CODE HHNET_OpenSearchRecInfoEx(string serverIP, ushort port, string username, string password, out IntPtr hSearch, out bool bSupportNew)
        {
            IntPtr strForIP = IntPtr.Zero, strForUser = IntPtr.Zero, strForUserPassword = IntPtr.Zero;

            try
            {
                strForIP = Marshal.StringToHGlobalAnsi(serverIP);
                strForUser = Marshal.StringToHGlobalAnsi(username);
                strForUserPassword = Marshal.StringToHGlobalAnsi(password);
                uint isNewV2 = 0;
                HHERR_CODE hherr_code = HHERR_CODE.HHNET_ERROR_OPENDEVICE;
                hherr_code = HHNET_OpenSearchRecInfoEx(strForIP, port, strForUser, strForUserPassword, out hSearch, out isNewV2);
                // Any nonzero flag from the native call counts as support. Example: 1 gives true
                // and 0 gives false.
                bSupportNew = isNewV2 != 0;

                return hherr_code;
            }
            catch
            {
                bSupportNew = false;
                hSearch = IntPtr.Zero;
                return HHERR_CODE.HHNET_ERROR_OPENDEVICE;
            }
            finally
            {
                if (strForIP != IntPtr.Zero)
                    Marshal.FreeHGlobal(strForIP); ;
                if (strForUser != IntPtr.Zero)
                    Marshal.FreeHGlobal(strForUser);
                if (strForUserPassword != IntPtr.Zero)
                    Marshal.FreeHGlobal(strForUserPassword);
            }

        }

        /// <summary>
        /// Submits extended search criteria. Unlike HHNET_SearchRecFile it takes no handle lock.
        /// The buffer is freed in the finally block once the call has returned or failed, and
        /// exceptions become HHNET_ERROR_OPENDEVICE.
        /// </summary>
        public static HHERR_CODE HHNET_SearchRecFileEX(IntPtr hSearch, HH_SEARCH_REC_FILE_EX hRecFile)
        {
            IntPtr structPtr = IntPtr.Zero;
            try
            {
                int sizeOfSearchRecFile = Marshal.SizeOf(typeof(HH_SEARCH_REC_FILE_EX));
                structPtr = Marshal.AllocHGlobal(sizeOfSearchRecFile);
                Marshal.StructureToPtr(hRecFile, structPtr, true);
                // The native call's code is returned after the finally block has freed the buffer,
                // so the call must finish reading the criteria before it returns.
                return HHNET_SearchRecFileEX(hSearch, structPtr);
            }
            catch
            {
                return HHERR_CODE.HHNET_ERROR_OPENDEVICE;
            }
            finally
            {
                if (structPtr != IntPtr.Zero)
                    Marshal.FreeHGlobal(structPtr);
            }
        }


    }
}
