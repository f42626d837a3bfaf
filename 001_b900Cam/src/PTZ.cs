/*
 * Turns pan, tilt, zoom, iris, focus, preset, wiper and lamp requests into PAN_CTRL control blocks
 * and sends each one to the camera through ExecNetClient.HHNET_SetServerConfig, using the
 * B900Cam's logon handle. A command acts only when the wrapped IAMCamera's runtime type is exactly
 * B900Cam. It fills a block with the camera's channel, a command code in PanCmd and arguments in
 * Data1/Data2, sends it, and for motion-type commands updates the camera's isCameraMoving flag.
 * Most commands run on the caller's thread and reuse one shared nPanCtrl field. Preset moves run
 * on a new thread, are serialized by a lock and spaced at least 2500 ms apart, while LampOff runs
 * on a task that holds the off command until TimeLampOn ms have passed since the last LampOn.
 * Every method returns NO_ERROR.
 */
using System;
using System.Threading.Tasks;
using VideoSource;
using System.Collections;
using System.Threading;
using Peldatro.BSeries.CamSettings;
using System.Runtime.InteropServices;
using Peldatro.Camera;

namespace b900Cam
{
    public class PTZ : IAMPTZ
    {
        /// <summary>
        /// Включение подсветки максимум на 500 миллисекунд. Т.к. 500 миллисекунд встроенная вспышка. Если включить ещё и внешнюю подсветку
        /// то может сгореть камера.
        /// </summary>
        public const int TimeLampOn = 500; //на сколько миллисекунд. Если включить на 500 миллисекунд Вспышка и внешняя подсветка то камера может сгореть.
        /// <summary>
        /// Shared control block reused by every synchronous command and by LampOff. Each sender
        /// overwrites all six fields it uses (ChannelNo, COMMNo, Data1, Data2, PanCmd, PanType)
        /// before sending, so no value from an earlier command carries into the next one.
        /// </summary>
        PAN_CTRL nPanCtrl = new PAN_CTRL();

        /// <summary>
        /// Not checked for null here. If it is null, the first cam.GetType() in any command throws
        /// NullReferenceException.
        /// </summary>
        IAMCamera cam;

        public PTZ(IAMCamera cam)
        {
            this.cam = cam;
        }

        /// <summary>
        /// Releases nothing and does not touch cam, so disposing this object leaves the camera and
        /// its logon handle as they were.
        /// </summary>
        public void Dispose() { }


        /// <summary>
        /// Фиксация предустановки, если уже есть то будет перезаписана
        /// </summary>
        /// <param name="cam"></param>
        /// <param name="id">1-254</param>
        /// <returns></returns>
        public HHERR_CODE FixedPreset(int id)
        {
            VideoSource.HHERR_CODE result = VideoSource.HHERR_CODE.NO_ERROR;
            // GetType() == typeof(B900Cam) matches the exact runtime type only, so a class derived
            // from B900Cam skips the command. For any non-matching camera nothing is sent, yet
            // NO_ERROR is still returned.
            if (cam.GetType() == typeof(B900Cam))
            {
                B900Cam portCam = (B900Cam)cam;
                nPanCtrl.ChannelNo = (byte)portCam.conString.channel;
                nPanCtrl.COMMNo = 0;
                // Every command in this class sends COMMNo 0 and PanType 0xFF. Only PanCmd and the
                // Data1/Data2 arguments vary from one command to the next.
                nPanCtrl.PanType = 0xFF;
                nPanCtrl.PanCmd = 19;
                // The cast keeps only the low 8 bits of id, so the documented range 1–254 passes
                // through unchanged. Outside 0–255 the value wraps in an unchecked context; for
                // example, 260 becomes 4.
                nPanCtrl.Data1 = (byte)id;
                nPanCtrl.Data2 = 10;

                // The block size passed in is the unmanaged size of PAN_CTRL from Marshal.SizeOf.
                // The call's return value is not read, so result stays NO_ERROR whatever the
                // camera answers.
                ExecNetClient.HHNET_SetServerConfig(portCam.hLogon, HHCMD_NET.HHNET_GET_SET_PAN_CTRL, nPanCtrl, (uint)Marshal.SizeOf(typeof(PAN_CTRL)), 0);

            }
            return result;
        }

        /// <summary>
        /// Удаление предустановки. Не работает, т.к Не получалось заполнить поле недостающее для PAN_CTRL структуры
        /// </summary>
        /// <param name="cam"></param>
        /// <param name="id">1-254</param>
        /// <returns></returns>
        public HHERR_CODE RemovePreset(int id)
        {
            return VideoSource.HHERR_CODE.NO_ERROR;
        }
        /// <summary>
        /// Starts at DateTime.MinValue, so for the first preset move the elapsed time is huge, the
        /// computed wait is negative, and the command goes out without delay.
        /// </summary>
        DateTime lastGoToPresetTime = DateTime.MinValue;
        /// <summary>
        /// Guards lastGoToPresetTime and serializes preset sends across the worker threads that
        /// GoToPreset starts.
        /// </summary>
        readonly object goToPresetLock = new object();
        /// <summary>
        /// Перейти на предустановку
        /// </summary>
        /// <param name="cam"></param>
        /// <param name="id">1-254</param>
        /// <returns></returns>
        public VideoSource.HHERR_CODE GoToPreset(int id)
        {
            VideoSource.HHERR_CODE result = VideoSource.HHERR_CODE.NO_ERROR;
            if (cam.GetType() == typeof(B900Cam))
            {
                // Packs the arguments for the single-object thread start. GoToPresetExecute reads
                // index 0 as the camera and index 1 as the preset id, so this order must be kept.
                ArrayList objList = new ArrayList();
                objList.Add(cam);
                objList.Add(id);
                Thread thread1 = new Thread(GoToPresetExecute);
                // Each call starts its own foreground thread and returns at once, before the
                // preset command is sent. Because the thread is foreground, a pending move can
                // keep the process alive until it finishes sleeping and sending.
                thread1.Start(objList);
            }
            return result;
        }

        void GoToPresetExecute(object methodParam)
        {
            ArrayList paramList = (ArrayList)methodParam;

            B900Cam portCam = (B900Cam)paramList[0];
            // This runs on its own thread, so it fills its own block rather than the nPanCtrl field
            // shared with every other command.
            PAN_CTRL nPanCtrl = new PAN_CTRL();
            nPanCtrl.ChannelNo = (byte)(portCam.conString.channel);
            nPanCtrl.COMMNo = 0;
            nPanCtrl.PanType = 0xFF;
            nPanCtrl.PanCmd = 20;
            // Convert.ToByte checks the range, so an id outside 0–255 throws OverflowException on
            // this worker thread instead of wrapping the way the plain cast in FixedPreset does.
            nPanCtrl.Data1 = Convert.ToByte(paramList[1]);
            nPanCtrl.Data2 = 10;            
            lock (goToPresetLock)
            {
                // The wait is 2500 ms minus the time since the last preset send, rounded up.
                // Example: if the last send was 1000.4 ms ago, 2500 − 1000.4 = 1499.6, which
                // rounds up to 1500 ms of sleep. After 3000 ms the result is −500, so no sleep
                // happens.
                double ms = Math.Ceiling(2500 - (DateTime.Now - lastGoToPresetTime).TotalMilliseconds);
                if (ms > 0)
                {
                    //Если идет движение сейчас по поресетам то ожидать 2500 миллисекунд
                    Thread.Sleep((int)ms);
                }
                ExecNetClient.HHNET_SetServerConfig(portCam.hLogon, HHCMD_NET.HHNET_GET_SET_PAN_CTRL, nPanCtrl, (uint)Marshal.SizeOf(typeof(PAN_CTRL)), 0);
                // The timestamp is taken after the send returns and while the lock is still held.
                // The next waiter therefore measures its 2500 ms from the end of this send.
                lastGoToPresetTime = DateTime.Now;
            }
        }

        public VideoSource.HHERR_CODE Up(int speed)
        {
            VideoSource.HHERR_CODE result = VideoSource.HHERR_CODE.NO_ERROR;
            if (cam.GetType() == typeof(B900Cam))
            {
                B900Cam portCam = (B900Cam)cam;
                nPanCtrl.ChannelNo = (byte)(portCam.conString.channel);
                nPanCtrl.COMMNo = 0;
                nPanCtrl.Data1 = 0;
                // Vertical moves carry the speed in Data2 and leave Data1 at 0; Left and Right do
                // the reverse. The byte cast keeps the low 8 bits of speed.
                nPanCtrl.Data2 = (byte)speed;
                nPanCtrl.PanCmd = 01;
                nPanCtrl.PanType = 0xFF;
                ExecNetClient.HHNET_SetServerConfig(portCam.hLogon, HHCMD_NET.HHNET_GET_SET_PAN_CTRL, nPanCtrl, (uint)Marshal.SizeOf(typeof(PAN_CTRL)), 0);
                // The flag is set after the send whatever the call returned, and each of the four
                // stop commands clears it again.
                portCam.isCameraMoving = true;
            }
            return result;
        }

        public HHERR_CODE Down(int speed)
        {
            VideoSource.HHERR_CODE result = VideoSource.HHERR_CODE.NO_ERROR;
            if (cam.GetType() == typeof(B900Cam))
            {
                B900Cam portCam = (B900Cam)cam;
                nPanCtrl.ChannelNo = (byte)(portCam.conString.channel);
                nPanCtrl.COMMNo = 0;
                nPanCtrl.Data1 = 0;
                nPanCtrl.Data2 = (byte)speed;
                nPanCtrl.PanCmd = 02;
                nPanCtrl.PanType = 0xFF;
                ExecNetClient.HHNET_SetServerConfig(portCam.hLogon, HHCMD_NET.HHNET_GET_SET_PAN_CTRL, nPanCtrl, (uint)Marshal.SizeOf(typeof(PAN_CTRL)), 0);
                portCam.isCameraMoving = true;
            }
            return result;
        }

        public HHERR_CODE Left(int speed)
        {
            VideoSource.HHERR_CODE result = VideoSource.HHERR_CODE.NO_ERROR;
            if (cam.GetType() == typeof(B900Cam))
            {
                B900Cam portCam = (B900Cam)cam;
                nPanCtrl.ChannelNo = (byte)(portCam.conString.channel);
                nPanCtrl.COMMNo = 0;
                // Horizontal moves carry the speed in Data1 and leave Data2 at 0, the mirror image
                // of Up and Down.
                nPanCtrl.Data1 = (byte)speed;
                nPanCtrl.Data2 = 0;
                nPanCtrl.PanCmd = 3;
                nPanCtrl.PanType = 0xFF;
                ExecNetClient.HHNET_SetServerConfig(portCam.hLogon, HHCMD_NET.HHNET_GET_SET_PAN_CTRL, nPanCtrl, (uint)Marshal.SizeOf(typeof(PAN_CTRL)), 0);
                portCam.isCameraMoving = true;
            }
            return result;
        }

        public HHERR_CODE Right(int speed)
        {
            VideoSource.HHERR_CODE result = VideoSource.HHERR_CODE.NO_ERROR;
            if (cam.GetType() == typeof(B900Cam))
            {
                B900Cam portCam = (B900Cam)cam;
                nPanCtrl.ChannelNo = (byte)(portCam.conString.channel);
                nPanCtrl.COMMNo = 0;
                nPanCtrl.Data1 = (byte)speed;
                nPanCtrl.Data2 = 0;
                nPanCtrl.PanCmd = 4;
                nPanCtrl.PanType = 0xFF;
                ExecNetClient.HHNET_SetServerConfig(portCam.hLogon, HHCMD_NET.HHNET_GET_SET_PAN_CTRL, nPanCtrl, (uint)Marshal.SizeOf(typeof(PAN_CTRL)), 0);
                portCam.isCameraMoving = true;
            }
            return result;
        }

        public HHERR_CODE StopUp()
        {
            VideoSource.HHERR_CODE result = VideoSource.HHERR_CODE.NO_ERROR;
            if (cam.GetType() == typeof(B900Cam))
            {
                B900Cam portCam = (B900Cam)cam;
                nPanCtrl.ChannelNo = (byte)(portCam.conString.channel);
                nPanCtrl.COMMNo = 0;
                nPanCtrl.Data1 = 0;
                nPanCtrl.Data2 = 0;
                // Stop codes pair with the move codes: Up 1→30, Down 2→31, Left 3→32, Right 4→33.
                // Sending a different stop than the matching one still clears isCameraMoving here.
                nPanCtrl.PanCmd = 30; //Stop Up movement
                nPanCtrl.PanType = 0xFF;
                ExecNetClient.HHNET_SetServerConfig(portCam.hLogon, HHCMD_NET.HHNET_GET_SET_PAN_CTRL, nPanCtrl, (uint)Marshal.SizeOf(typeof(PAN_CTRL)), 0);
                portCam.isCameraMoving = false;
            }
            return result;
        }

        public HHERR_CODE StopDown()
        {
            VideoSource.HHERR_CODE result = VideoSource.HHERR_CODE.NO_ERROR;
            if (cam.GetType() == typeof(B900Cam))
            {
                B900Cam portCam = (B900Cam)cam;
                nPanCtrl.ChannelNo = (byte)(portCam.conString.channel);
                nPanCtrl.COMMNo = 0;
                nPanCtrl.Data1 = 0;
                nPanCtrl.Data2 = 0;
                nPanCtrl.PanCmd = 31; //Stop Down movement
                nPanCtrl.PanType = 0xFF;
                ExecNetClient.HHNET_SetServerConfig(portCam.hLogon, HHCMD_NET.HHNET_GET_SET_PAN_CTRL, nPanCtrl, (uint)Marshal.SizeOf(typeof(PAN_CTRL)), 0);
                portCam.isCameraMoving = false;
            }
            return result;
        }

        public HHERR_CODE StopLeft()
        {
            VideoSource.HHERR_CODE result = VideoSource.HHERR_CODE.NO_ERROR;
            if (cam.GetType() == typeof(B900Cam))
            {
                B900Cam portCam = (B900Cam)cam;
                nPanCtrl.ChannelNo = (byte)(portCam.conString.channel);
                nPanCtrl.COMMNo = 0;
                nPanCtrl.Data1 = 0;
                nPanCtrl.Data2 = 0;
                nPanCtrl.PanCmd = 32; //Stop Left movement
                nPanCtrl.PanType = 0xFF;
                ExecNetClient.HHNET_SetServerConfig(portCam.hLogon, HHCMD_NET.HHNET_GET_SET_PAN_CTRL, nPanCtrl, (uint)Marshal.SizeOf(typeof(PAN_CTRL)), 0);
                portCam.isCameraMoving = false;
            }
            return result;
        }

        public HHERR_CODE StopRight()
        {
            VideoSource.HHERR_CODE result = VideoSource.HHERR_CODE.NO_ERROR;
            if (cam.GetType() == typeof(B900Cam))
            {
                B900Cam portCam = (B900Cam)cam;
                nPanCtrl.ChannelNo = (byte)(portCam.conString.channel);
                nPanCtrl.COMMNo = 0;
                nPanCtrl.Data1 = 0;
                nPanCtrl.Data2 = 0;
                nPanCtrl.PanCmd = 33; //Stop Right movement
                nPanCtrl.PanType = 0xFF;
                ExecNetClient.HHNET_SetServerConfig(portCam.hLogon, HHCMD_NET.HHNET_GET_SET_PAN_CTRL, nPanCtrl, (uint)Marshal.SizeOf(typeof(PAN_CTRL)), 0);
                portCam.isCameraMoving = false;
            }
            return result;
        }
        /// <summary>
        /// Остановить движение:  Вверх, Вниз, Вправо, Вверх-вправо, Вниз-вправо, Вверх-влево, Вниз-влево, вылевк
        /// </summary>
        /// <param name="cam"></param>
        /// <returns></returns>
        public HHERR_CODE Stop()
        {
            // Sends only StopDown's command (31) and clears isCameraMoving, returning whatever
            // StopDown returns.
            return StopDown();
        }

        public HHERR_CODE ZoomPlus()
        {
            VideoSource.HHERR_CODE result = VideoSource.HHERR_CODE.NO_ERROR;
            if (cam.GetType() == typeof(B900Cam))
            {
                B900Cam portCam = (B900Cam)cam;
                nPanCtrl.ChannelNo = (byte)(portCam.conString.channel);
                nPanCtrl.COMMNo = 0;
                nPanCtrl.Data1 = 0;
                nPanCtrl.Data2 = 0;
                nPanCtrl.PanCmd = 9;
                nPanCtrl.PanType = 0xFF;
                ExecNetClient.HHNET_SetServerConfig(portCam.hLogon, HHCMD_NET.HHNET_GET_SET_PAN_CTRL, nPanCtrl, (uint)Marshal.SizeOf(typeof(PAN_CTRL)), 0);
                // Zoom, iris and focus changes also set isCameraMoving, so the flag covers lens
                // motion as well as pan and tilt.
                portCam.isCameraMoving = true;
            }
            return result;
        }

        public HHERR_CODE ZoomMinus()
        {
            VideoSource.HHERR_CODE result = VideoSource.HHERR_CODE.NO_ERROR;
            if (cam.GetType() == typeof(B900Cam))
            {
                B900Cam portCam = (B900Cam)cam;
                nPanCtrl.ChannelNo = (byte)(portCam.conString.channel);
                nPanCtrl.COMMNo = 0;
                nPanCtrl.Data1 = 0;
                nPanCtrl.Data2 = 0;
                nPanCtrl.PanCmd = 10;
                nPanCtrl.PanType = 0xFF;
                ExecNetClient.HHNET_SetServerConfig(portCam.hLogon, HHCMD_NET.HHNET_GET_SET_PAN_CTRL, nPanCtrl, (uint)Marshal.SizeOf(typeof(PAN_CTRL)), 0);
                portCam.isCameraMoving = true;
            }
            return result;
        }

        public HHERR_CODE IrisPlus()
        {
            VideoSource.HHERR_CODE result = VideoSource.HHERR_CODE.NO_ERROR;
            if (cam.GetType() == typeof(B900Cam))
            {
                B900Cam portCam = (B900Cam)cam;
                nPanCtrl.ChannelNo = (byte)(portCam.conString.channel);
                nPanCtrl.COMMNo = 0;
                nPanCtrl.Data1 = 0;
                nPanCtrl.Data2 = 0;
                nPanCtrl.PanCmd = 7;
                nPanCtrl.PanType = 0xFF;
                ExecNetClient.HHNET_SetServerConfig(portCam.hLogon, HHCMD_NET.HHNET_GET_SET_PAN_CTRL, nPanCtrl, (uint)Marshal.SizeOf(typeof(PAN_CTRL)), 0);
                // Iris uses codes 7 (plus) and 8 (minus); StopIrisPlus and StopIrisMinus send 36
                // and 37.
                portCam.isCameraMoving = true;
            }
            return result;
        }

        public HHERR_CODE IrisMinus()
        {
            VideoSource.HHERR_CODE result = VideoSource.HHERR_CODE.NO_ERROR;
            if (cam.GetType() == typeof(B900Cam))
            {
                B900Cam portCam = (B900Cam)cam;
                nPanCtrl.ChannelNo = (byte)(portCam.conString.channel);
                nPanCtrl.COMMNo = 0;
                nPanCtrl.Data1 = 0;
                nPanCtrl.Data2 = 0;
                nPanCtrl.PanCmd = 8;
                nPanCtrl.PanType = 0xFF;
                ExecNetClient.HHNET_SetServerConfig(portCam.hLogon, HHCMD_NET.HHNET_GET_SET_PAN_CTRL, nPanCtrl, (uint)Marshal.SizeOf(typeof(PAN_CTRL)), 0);
                portCam.isCameraMoving = true;
            }
            return result;
        }

        public HHERR_CODE FocusPlus()
        {
            VideoSource.HHERR_CODE result = VideoSource.HHERR_CODE.NO_ERROR;
            if (cam.GetType() == typeof(B900Cam))
            {
                B900Cam portCam = (B900Cam)cam;
                nPanCtrl.ChannelNo = (byte)(portCam.conString.channel);
                nPanCtrl.COMMNo = 0;
                nPanCtrl.Data1 = 0;
                nPanCtrl.Data2 = 0;
                nPanCtrl.PanCmd = 5;
                nPanCtrl.PanType = 0xFF;
                ExecNetClient.HHNET_SetServerConfig(portCam.hLogon, HHCMD_NET.HHNET_GET_SET_PAN_CTRL, nPanCtrl, (uint)Marshal.SizeOf(typeof(PAN_CTRL)), 0);
                // Focus uses codes 5 (plus) and 6 (minus); StopFocusPlus and StopFocusMinus send
                // 34 and 35.
                portCam.isCameraMoving = true;
            }
            return result;
        }

        public HHERR_CODE FocusMinus()
        {
            VideoSource.HHERR_CODE result = VideoSource.HHERR_CODE.NO_ERROR;
            if (cam.GetType() == typeof(B900Cam))
            {
                B900Cam portCam = (B900Cam)cam;
                nPanCtrl.ChannelNo = (byte)(portCam.conString.channel);
                nPanCtrl.COMMNo = 0;
                nPanCtrl.Data1 = 0;
                nPanCtrl.Data2 = 0;
                nPanCtrl.PanCmd = 6;
                nPanCtrl.PanType = 0xFF;
                ExecNetClient.HHNET_SetServerConfig(portCam.hLogon, HHCMD_NET.HHNET_GET_SET_PAN_CTRL, nPanCtrl, (uint)Marshal.SizeOf(typeof(PAN_CTRL)), 0);
                portCam.isCameraMoving = true;
            }
            return result;
        }

        public HHERR_CODE StopZoomPlus()
        {
            VideoSource.HHERR_CODE result = VideoSource.HHERR_CODE.NO_ERROR;
            if (cam.GetType() == typeof(B900Cam))
            {
                B900Cam portCam = (B900Cam)cam;
                nPanCtrl.ChannelNo = (byte)(portCam.conString.channel);
                nPanCtrl.COMMNo = 0;
                nPanCtrl.Data1 = 0;
                nPanCtrl.Data2 = 0;
                // Zoom stops pair with the zoom codes: ZoomPlus 9→38, ZoomMinus 10→39. Like the
                // other stop commands, this clears isCameraMoving.
                nPanCtrl.PanCmd = 38;
                nPanCtrl.PanType = 0xFF;
                ExecNetClient.HHNET_SetServerConfig(portCam.hLogon, HHCMD_NET.HHNET_GET_SET_PAN_CTRL, nPanCtrl, (uint)Marshal.SizeOf(typeof(PAN_CTRL)), 0);
                portCam.isCameraMoving = false;
            }
            return result;
        }

        public VideoSource.HHERR_CODE StopZoomMinus()
        {
            VideoSource.HHERR_CODE result = VideoSource.HHERR_CODE.NO_ERROR;
            if (cam.GetType() == typeof(B900Cam))
            {
                B900Cam portCam = (B900Cam)cam;
                nPanCtrl.ChannelNo = (byte)(portCam.conString.channel);
                nPanCtrl.COMMNo = 0;
                nPanCtrl.Data1 = 0;
                nPanCtrl.Data2 = 0;
                nPanCtrl.PanCmd = 39;
                nPanCtrl.PanType = 0xFF;
                ExecNetClient.HHNET_SetServerConfig(portCam.hLogon, HHCMD_NET.HHNET_GET_SET_PAN_CTRL, nPanCtrl, (uint)Marshal.SizeOf(typeof(PAN_CTRL)), 0);
                portCam.isCameraMoving = false;
            }
            return result;
        }

        public HHERR_CODE StopIrisPlus()
        {
            VideoSource.HHERR_CODE result = VideoSource.HHERR_CODE.NO_ERROR;
            if (cam.GetType() == typeof(B900Cam))
            {
                B900Cam portCam = (B900Cam)cam;
                nPanCtrl.ChannelNo = (byte)(portCam.conString.channel);
                nPanCtrl.COMMNo = 0;
                nPanCtrl.Data1 = 0;
                nPanCtrl.Data2 = 0;
                nPanCtrl.PanCmd = 36;
                nPanCtrl.PanType = 0xFF;
                ExecNetClient.HHNET_SetServerConfig(portCam.hLogon, HHCMD_NET.HHNET_GET_SET_PAN_CTRL, nPanCtrl, (uint)Marshal.SizeOf(typeof(PAN_CTRL)), 0);
                portCam.isCameraMoving = false;
            }
            return result;
        }

        public HHERR_CODE StopIrisMinus()
        {
            VideoSource.HHERR_CODE result = VideoSource.HHERR_CODE.NO_ERROR;
            if (cam.GetType() == typeof(B900Cam))
            {
                B900Cam portCam = (B900Cam)cam;
                nPanCtrl.ChannelNo = (byte)(portCam.conString.channel);
                nPanCtrl.COMMNo = 0;
                nPanCtrl.Data1 = 0;
                nPanCtrl.Data2 = 0;
                nPanCtrl.PanCmd = 37;
                nPanCtrl.PanType = 0xFF;
                ExecNetClient.HHNET_SetServerConfig(portCam.hLogon, HHCMD_NET.HHNET_GET_SET_PAN_CTRL, nPanCtrl, (uint)Marshal.SizeOf(typeof(PAN_CTRL)), 0);
                portCam.isCameraMoving = false;
            }
            return result;
        }

        public HHERR_CODE StopFocusPlus()
        {
            VideoSource.HHERR_CODE result = VideoSource.HHERR_CODE.NO_ERROR;
            if (cam.GetType() == typeof(B900Cam))
            {
                B900Cam portCam = (B900Cam)cam;
                nPanCtrl.ChannelNo = (byte)(portCam.conString.channel);
                nPanCtrl.COMMNo = 0;
                nPanCtrl.Data1 = 0;
                nPanCtrl.Data2 = 0;
                nPanCtrl.PanCmd = 34;
                nPanCtrl.PanType = 0xFF;
                ExecNetClient.HHNET_SetServerConfig(portCam.hLogon, HHCMD_NET.HHNET_GET_SET_PAN_CTRL, nPanCtrl, (uint)Marshal.SizeOf(typeof(PAN_CTRL)), 0);
                portCam.isCameraMoving = false;
            }
            return result;
        }

        public HHERR_CODE StopFocusMinus()
        {
            VideoSource.HHERR_CODE result = VideoSource.HHERR_CODE.NO_ERROR;
            if (cam.GetType() == typeof(B900Cam))
            {
                B900Cam portCam = (B900Cam)cam;
                nPanCtrl.ChannelNo = (byte)(portCam.conString.channel);
                nPanCtrl.COMMNo = 0;
                nPanCtrl.Data1 = 0;
                nPanCtrl.Data2 = 0;
                nPanCtrl.PanCmd = 35;
                nPanCtrl.PanType = 0xFF;
                ExecNetClient.HHNET_SetServerConfig(portCam.hLogon, HHCMD_NET.HHNET_GET_SET_PAN_CTRL, nPanCtrl, (uint)Marshal.SizeOf(typeof(PAN_CTRL)), 0);
                portCam.isCameraMoving = false;
            }
            return result;
        }
        /// <summary>
        /// Включить дворник
        /// </summary>
        /// <param name="cam"></param>
        /// <returns></returns>
        public HHERR_CODE BrushOn()
        {
            VideoSource.HHERR_CODE result = VideoSource.HHERR_CODE.NO_ERROR;
            if (cam.GetType() == typeof(B900Cam))
            {
                B900Cam portCam = (B900Cam)cam;
                nPanCtrl.ChannelNo = (byte)(portCam.conString.channel);
                nPanCtrl.COMMNo = 0;
                nPanCtrl.Data1 = 0;
                nPanCtrl.Data2 = 0;
                // The wiper commands (15 on, 16 off) leave isCameraMoving unchanged.
                nPanCtrl.PanCmd = 15;
                nPanCtrl.PanType = 0xFF;
                ExecNetClient.HHNET_SetServerConfig(portCam.hLogon, HHCMD_NET.HHNET_GET_SET_PAN_CTRL, nPanCtrl, (uint)Marshal.SizeOf(typeof(PAN_CTRL)), 0);
            }
            return result;
        }

        /// <summary>
        /// Выключить дворник
        /// </summary>
        /// <param name="cam"></param>
        /// <returns></returns>
        public HHERR_CODE BrushOff()
        {
            VideoSource.HHERR_CODE result = VideoSource.HHERR_CODE.NO_ERROR;
            if (cam.GetType() == typeof(B900Cam))
            {
                B900Cam portCam = (B900Cam)cam;
                nPanCtrl.ChannelNo = (byte)(portCam.conString.channel);
                nPanCtrl.COMMNo = 0;
                nPanCtrl.Data1 = 0;
                nPanCtrl.Data2 = 0;
                nPanCtrl.PanCmd = 16;
                nPanCtrl.PanType = 0xFF;
                ExecNetClient.HHNET_SetServerConfig(portCam.hLogon, HHCMD_NET.HHNET_GET_SET_PAN_CTRL, nPanCtrl, (uint)Marshal.SizeOf(typeof(PAN_CTRL)), 0);
            }
            return result;
        }
        /// <summary>/// Включить подсветку/// </summary>
        /// <param name="cam"></param>
        /// <returns></returns>
        public HHERR_CODE LampOn()
        {
            VideoSource.HHERR_CODE result = VideoSource.HHERR_CODE.NO_ERROR;
            if (cam.GetType() == typeof(B900Cam))
            {
                B900Cam portCam = (B900Cam)cam;
                nPanCtrl.ChannelNo = (byte)(portCam.conString.channel);
                nPanCtrl.COMMNo = 0;
                nPanCtrl.Data1 = 0;
                nPanCtrl.Data2 = 0;
                nPanCtrl.PanCmd = 13;
                nPanCtrl.PanType = 0xFF;
                ExecNetClient.HHNET_SetServerConfig(portCam.hLogon, HHCMD_NET.HHNET_GET_SET_PAN_CTRL, nPanCtrl, (uint)Marshal.SizeOf(typeof(PAN_CTRL)), 0);
                // Recorded after the send. LampOff measures its TimeLampOn hold from this moment.
                lastLampOnTime = DateTime.Now;
            }
            return result;
        }

        /// <summary>
        /// Выключить подсветку
        /// </summary>
        /// <param name="cam"></param>
        /// <returns></returns>
        public HHERR_CODE LampOff()
        {
            VideoSource.HHERR_CODE result = VideoSource.HHERR_CODE.NO_ERROR;
            if (cam.GetType() == typeof(B900Cam))
            {
                // The type check runs on the caller's thread, but the cast, wait and send run in a
                // task, so LampOff returns NO_ERROR before the off command is sent.
                Task.Factory.StartNew(() =>
                {
                    // Example: with LampOn 199.3 ms ago, the elapsed time rounds up to 200 ms and
                    // 500 − 200 = 300 ms of sleep. If LampOn was 600 ms ago, ms = −100 and the off
                    // command goes out at once.
                    int ms = TimeLampOn - (int)Math.Ceiling((DateTime.Now - lastLampOnTime).TotalMilliseconds);
                    if (ms > 0)
                    {
                        Thread.Sleep(ms);
                    }
                    B900Cam portCam = (B900Cam)cam;
                    nPanCtrl.ChannelNo = (byte)portCam.conString.channel;
                    nPanCtrl.COMMNo = 0;
                    nPanCtrl.Data1 = 0;
                    nPanCtrl.Data2 = 0;
                    nPanCtrl.PanCmd = 14;
                    nPanCtrl.PanType = 0xFF;
                    ExecNetClient.HHNET_SetServerConfig(portCam.hLogon, HHCMD_NET.HHNET_GET_SET_PAN_CTRL, nPanCtrl, (uint)Marshal.SizeOf(typeof(PAN_CTRL)), 0);
                });
            }
            return result;
        }

        /// <summary>
        /// Set when the object is created, so a LampOff within 500 ms of construction also waits
        /// out the remainder even if LampOn was never called.
        /// </summary>
        DateTime lastLampOnTime = DateTime.Now;
        public HHERR_CODE AutoFocus()
        {
            // Sends a pan-left at speed 0 followed at once by stop-left. Both calls send nothing
            // unless the camera is a B900Cam, and isCameraMoving ends up false.
            Left(0);
            StopLeft();
            return HHERR_CODE.NO_ERROR;
        }
    }
}
