/*
 * Turns pan, tilt, zoom, iris, focus, brush, lamp and preset requests into command blocks, each
 * sent with ExecNetClient.HHNET_SetServerConfig as HHNET_PTZ_GO_CTRL over the device's HLogon
 * handle. Most methods fill the reused nPanCtrl field and send it at once on the caller's thread.
 * GoToPreset and LampOff return first and send later, from a new thread or a task, so that the
 * camera gets time between commands. Start commands set device.isCameraMoving to true and the
 * matching stop commands set it to false. Every method returns HHERR_NOERROR, because the SDK
 * call's result is never read.
 */
using System;
using Peldatro.Camera;
using VideoSource;
using System.Threading.Tasks;
using System.Runtime.InteropServices;
using System.Threading;
using Peldatro.BSeries.CamSettings;
using System.Collections;


namespace b900Cam.SDK
{
    /// <summary>
    /// One instance serves one device. Each command carries that device's channel and goes out over
    /// its logon handle.
    /// </summary>
    public class PTZ : IAMPTZ
    {
        /// <summary>
        /// This is the least time in milliseconds between a LampOn send and a LampOff send. It is a
        /// public const, so its value is copied into any caller's compiled code.
        /// </summary>
        public const int TimeLampOn = 500;
        /// <summary>
        /// Every synchronous command uses this block, and so does the LampOff task. Each user
        /// rewrites all six fields (ChannelNo, COMMNo, PanType, PanCmd, Data1, Data2) before
        /// sending, so none of those values carries over from the previous command.
        /// </summary>
        PAN_CTRL nPanCtrl;
        readonly CameraSDK device;
        /// <summary>
        /// This is when the last preset move was sent. It starts at DateTime.MinValue, so the first
        /// move sees an elapsed time far beyond 2.5 s.
        /// </summary>
        DateTime lastGoToPresetTime = DateTime.MinValue;
        /// <summary>
        /// This lock guards lastGoToPresetTime and lets only one preset thread wait and send at a
        /// time.
        /// </summary>
        readonly object goToPresetLock = new object();
        /// <summary>
        /// This starts at construction time, not at MinValue. A LampOff within 500 ms of creating
        /// the object is therefore still delayed.
        /// </summary>
        DateTime lastLampOnTime = DateTime.Now;

        /// <summary>
        /// The device is kept as given. Its conString.channel and HLogon are read again at every
        /// send and are not cached here.
        /// </summary>
        public PTZ(CameraSDK device)
        {
            this.device = device;
        }

        /// <summary>
        /// Sends command code 0x13, with the preset id in Data1 and 10 in Data2. It runs right away
        /// on the caller's thread and is not paced like GoToPreset's 0x14. The cast to byte keeps
        /// only the low 8 bits, so id 300 goes out as 44.
        /// </summary>
        public HHERR_CODE FixedPreset(int id)
        {
            HHERR_CODE nReturn = HHERR_CODE.HHERR_NOERROR;
            nPanCtrl.ChannelNo = (byte)device.conString.channel;
            nPanCtrl.COMMNo = 0;
            nPanCtrl.PanType = 255;
            nPanCtrl.PanCmd = 0x13;
            nPanCtrl.Data1 = (byte)id;
            nPanCtrl.Data2 = 10;

            ExecNetClient.HHNET_SetServerConfig(device.HLogon,
                                                HHCMD_NET.HHNET_PTZ_GO_CTRL,
                                                nPanCtrl,
                                                (uint)Marshal.SizeOf(typeof(PAN_CTRL)), 0);
            // The SDK call's result is ignored, so this reports no error even when the send fails.
            return nReturn;
        }

        public HHERR_CODE RemovePreset(int id)
        {
            return HHERR_CODE.HHERR_NOERROR;
        }

        /// <summary>
        /// This returns HHERR_NOERROR at once, before anything is sent. The move runs on its own
        /// thread, which may sleep to keep preset moves at least 2.5 s apart. Each call starts a
        /// separate thread; the threads send one at a time, though not necessarily in call order.
        /// </summary>
        public HHERR_CODE GoToPreset(int id)
        {
            HHERR_CODE nReturn = HHERR_CODE.HHERR_NOERROR;
            
            // GoToPresetExecute reads the device from index 0 and the id from index 1. The two Add
            // calls must stay in this order.
            ArrayList arguments = new ArrayList();
            arguments.Add(device);
            arguments.Add(id);
            // A thread made this way is a foreground thread by default. One still sleeping or
            // sending can keep the process alive until it finishes.
            Thread t = new Thread(new ParameterizedThreadStart(GoToPresetExecute));
            t.Start(arguments);

            return nReturn;
        }
        /// <summary>
        /// Быстрый поворот камеры в указанную позицию занимает около 2.5с.
        /// Соответственно, если аргументу присваивается нове значение несколько раз подряд с частотой больше, чем раз в 2.5с, возникает задержка и установка не срабатывает
        /// Поэтому необходимо отслеживать время вызова этой функции и выполнять по мере освобождения камеры
        /// </summary>
        /// <param name="methodParam"></param>
        private void GoToPresetExecute(object methodParam)
        {
            try
            {
                // A wrong argument type throws here and is swallowed by the catch below, so
                // nothing is sent.
                ArrayList arguments = (System.Collections.ArrayList)methodParam;
                CameraSDK device = (CameraSDK)arguments[0];

                // This runs on a background thread, so it fills its own block rather than the
                // nPanCtrl field shared with every other command.
                PAN_CTRL nPanCtrl = new PAN_CTRL();
                nPanCtrl.ChannelNo = (byte)device.conString.channel;
                nPanCtrl.COMMNo = 0;
                nPanCtrl.PanType = 255;
                nPanCtrl.PanCmd = 0x14;
                // Convert.ToByte checks the range, unlike FixedPreset's cast. An id outside 0 to
                // 255, such as 300, throws OverflowException. The catch below swallows it, no move
                // is sent and lastGoToPresetTime keeps its old value.
                nPanCtrl.Data1 = Convert.ToByte(arguments[1]);
                nPanCtrl.Data2 = 10;

                lock (goToPresetLock)
                {
                    // The wait is what is left of 2.5 s since the last preset send. If the last
                    // send was 999.4 ms ago, 2500 - 999.4 = 1500.6, which rounds up to 1501 ms of
                    // sleep. If 3000 ms have passed, the result is negative and there is no wait.
                    int waitMillisecond = (int)Math.Ceiling(2500 - (DateTime.Now - lastGoToPresetTime).TotalMilliseconds);
                    if (waitMillisecond > 0)
                    {
                        // The sleep happens inside the lock. Other preset threads stay blocked on
                        // goToPresetLock until this one has slept and sent.
                        Thread.Sleep(waitMillisecond);
                    }
                    // The block is built before the lock is taken, so it holds only this call's id
                    // whichever thread gets in first.
                    ExecNetClient.HHNET_SetServerConfig(device.HLogon,
                                                        HHCMD_NET.HHNET_PTZ_GO_CTRL,
                                                        nPanCtrl,
                                                        (uint)Marshal.SizeOf(typeof(PAN_CTRL)), 0);
                    
                    // The time is taken after the SDK call returns. The 2.5 s gap therefore counts
                    // from the end of this send, not its start. If the send throws, this line is
                    // skipped and the next move is timed from the move before.
                    lastGoToPresetTime = DateTime.Now;
                }
            }
            catch (ThreadAbortException)
            {
            }
            catch (Exception)
            {
            }
        }

        /// <summary>
        /// Up and Down put the speed in Data2 and leave Data1 at 0, while Left and Right do the
        /// reverse. The cast keeps the low 8 bits, so speed 300 becomes 44 and -1 becomes 255.
        /// </summary>
        public HHERR_CODE Up(int speed)
        {
            HHERR_CODE nReturn = HHERR_CODE.HHERR_NOERROR;
            nPanCtrl.ChannelNo = (byte)device.conString.channel;
            nPanCtrl.COMMNo = 0;
            nPanCtrl.Data1 = 0;
            nPanCtrl.Data2 = (byte)speed;
            nPanCtrl.PanCmd = 0x01;
            nPanCtrl.PanType = 255;

            ExecNetClient.HHNET_SetServerConfig(device.HLogon,
                                                HHCMD_NET.HHNET_PTZ_GO_CTRL,
                                                nPanCtrl,
                                                (uint)Marshal.SizeOf(typeof(PAN_CTRL)), 0);

            // The flag is set after the send whatever its outcome. It stays true until one of the
            // stop methods clears it.
            device.isCameraMoving = true; 

            return nReturn;
        }

        /// <summary>
        /// Same layout as Up, with command code 0x02 and the speed again in Data2.
        /// </summary>
        public HHERR_CODE Down(int speed)
        {
            HHERR_CODE nReturn = HHERR_CODE.HHERR_NOERROR;
            nPanCtrl.ChannelNo = (byte)device.conString.channel;
            nPanCtrl.COMMNo = 0;
            nPanCtrl.Data1 = 0;
            nPanCtrl.Data2 = (byte)speed;
            nPanCtrl.PanCmd = 0x02;
            nPanCtrl.PanType = 255;

            ExecNetClient.HHNET_SetServerConfig(device.HLogon,
                                                HHCMD_NET.HHNET_PTZ_GO_CTRL,
                                                nPanCtrl,
                                                (uint)Marshal.SizeOf(typeof(PAN_CTRL)), 0);
            device.isCameraMoving = true;

            return nReturn;
        }

        /// <summary>
        /// The horizontal moves carry the speed in Data1 with Data2 at 0. This is the opposite slot
        /// to Up and Down.
        /// </summary>
        public HHERR_CODE Left(int speed)
        {
            HHERR_CODE nReturn = HHERR_CODE.HHERR_NOERROR;
            nPanCtrl.ChannelNo = (byte)device.conString.channel;
            nPanCtrl.COMMNo = 0;
            nPanCtrl.Data1 = (byte)speed;
            nPanCtrl.Data2 = 0;
            nPanCtrl.PanCmd = 0x03;
            nPanCtrl.PanType = 255;

            ExecNetClient.HHNET_SetServerConfig(device.HLogon,
                                                HHCMD_NET.HHNET_PTZ_GO_CTRL,
                                                nPanCtrl,
                                                (uint)Marshal.SizeOf(typeof(PAN_CTRL)), 0);
            device.isCameraMoving = true;

            return nReturn;
        }

        /// <summary>
        /// Same layout as Left, with command code 0x4.
        /// </summary>
        public HHERR_CODE Right(int speed)
        {
            HHERR_CODE nReturn = HHERR_CODE.HHERR_NOERROR;

            nPanCtrl.ChannelNo = (byte)device.conString.channel;
            nPanCtrl.COMMNo = 0;
            nPanCtrl.Data1 = (byte)speed;
            nPanCtrl.Data2 = 0;
            nPanCtrl.PanCmd = 0x4;
            nPanCtrl.PanType = 255;

            ExecNetClient.HHNET_SetServerConfig(device.HLogon,
                                                HHCMD_NET.HHNET_PTZ_GO_CTRL,
                                                nPanCtrl,
                                                (uint)Marshal.SizeOf(typeof(PAN_CTRL)), 0);
            device.isCameraMoving = true;

            return nReturn;
        }

        /// <summary>
        /// Each start command has its own stop code here (0x1e for Up). All of them clear
        /// isCameraMoving, even if another movement is still going.
        /// </summary>
        public HHERR_CODE StopUp()
        {
            HHERR_CODE nReturn = HHERR_CODE.HHERR_NOERROR;
            nPanCtrl.ChannelNo = (byte)device.conString.channel;
            nPanCtrl.COMMNo = 0;
            nPanCtrl.Data1 = 0;
            nPanCtrl.Data2 = 0;
            nPanCtrl.PanCmd = 0x1e;
            nPanCtrl.PanType = 255;

            ExecNetClient.HHNET_SetServerConfig(device.HLogon,
                                                HHCMD_NET.HHNET_PTZ_GO_CTRL,
                                                nPanCtrl,
                                                (uint)Marshal.SizeOf(typeof(PAN_CTRL)), 0);
            device.isCameraMoving = false;

            return nReturn;
        }

        /// <summary>
        /// Stop code 0x1f. Stop also sends this one.
        /// </summary>
        public HHERR_CODE StopDown()
        {
            HHERR_CODE nReturn = HHERR_CODE.HHERR_NOERROR;

            nPanCtrl.ChannelNo = (byte)device.conString.channel;
            nPanCtrl.COMMNo = 0;
            nPanCtrl.Data1 = 0;
            nPanCtrl.Data2 = 0;
            nPanCtrl.PanCmd = 0x1f;
            nPanCtrl.PanType = 255;

            ExecNetClient.HHNET_SetServerConfig(device.HLogon,
                                                HHCMD_NET.HHNET_PTZ_GO_CTRL,
                                                nPanCtrl,
                                                (uint)Marshal.SizeOf(typeof(PAN_CTRL)), 0);
            device.isCameraMoving = false;

            return nReturn;
        }

        /// <summary>
        /// Stop code 0x20, which follows Left. AutoFocus sends it too, right after Left(0).
        /// </summary>
        public HHERR_CODE StopLeft()
        {
            HHERR_CODE nReturn = HHERR_CODE.HHERR_NOERROR;

            nPanCtrl.ChannelNo = (byte)device.conString.channel;
            nPanCtrl.COMMNo = 0;
            nPanCtrl.Data1 = 0;
            nPanCtrl.Data2 = 0;
            nPanCtrl.PanCmd = 0x20;
            nPanCtrl.PanType = 255;

            ExecNetClient.HHNET_SetServerConfig(device.HLogon,
                                                HHCMD_NET.HHNET_PTZ_GO_CTRL,
                                                nPanCtrl,
                                                (uint)Marshal.SizeOf(typeof(PAN_CTRL)), 0);
            device.isCameraMoving = false;

            return nReturn;
        }

        /// <summary>
        /// Stop code 0x21, which follows Right.
        /// </summary>
        public HHERR_CODE StopRight()
        {
            HHERR_CODE nReturn = HHERR_CODE.HHERR_NOERROR;

            nPanCtrl.ChannelNo = (byte)device.conString.channel;
            nPanCtrl.COMMNo = 0;
            nPanCtrl.Data1 = 0;
            nPanCtrl.Data2 = 0;
            nPanCtrl.PanCmd = 0x21;
            nPanCtrl.PanType = 255;

            ExecNetClient.HHNET_SetServerConfig(device.HLogon,
                                                HHCMD_NET.HHNET_PTZ_GO_CTRL,
                                                nPanCtrl,
                                                (uint)Marshal.SizeOf(typeof(PAN_CTRL)), 0);
            device.isCameraMoving = false;

            return nReturn;
        }

        /// <summary>
        /// Sends only StopDown's code (0x1f) and clears isCameraMoving. None of the other stop
        /// codes is sent.
        /// </summary>
        public HHERR_CODE Stop()
        {
            return StopDown();
        }

        /// <summary>
        /// Zoom, iris and focus send no speed, so both data bytes are 0. They still set
        /// isCameraMoving to true, so the device counts as moving until the matching stop is sent.
        /// </summary>
        public HHERR_CODE ZoomPlus()
        {
            HHERR_CODE nReturn = HHERR_CODE.HHERR_NOERROR;
            nPanCtrl.ChannelNo = (byte)device.conString.channel;
            nPanCtrl.COMMNo = 0;
            nPanCtrl.Data1 = 0;
            nPanCtrl.Data2 = 0;
            nPanCtrl.PanCmd = 0x09;
            nPanCtrl.PanType = 255;
            ExecNetClient.HHNET_SetServerConfig(device.HLogon,
                                                HHCMD_NET.HHNET_PTZ_GO_CTRL,
                                                nPanCtrl,
                                                (uint)Marshal.SizeOf(typeof(PAN_CTRL)), 0);
            device.isCameraMoving = true;

            return nReturn;
        }

        /// <summary>
        /// Code 0x0A. Its stop is StopZoomMinus (0x27).
        /// </summary>
        public HHERR_CODE ZoomMinus()
        {
            HHERR_CODE nReturn = HHERR_CODE.HHERR_NOERROR;

            nPanCtrl.ChannelNo = (byte)device.conString.channel;
            nPanCtrl.COMMNo = 0;
            nPanCtrl.Data1 = 0;
            nPanCtrl.Data2 = 0;
            nPanCtrl.PanCmd = 0x0A;
            nPanCtrl.PanType = 255;

            ExecNetClient.HHNET_SetServerConfig(device.HLogon,
                                                HHCMD_NET.HHNET_PTZ_GO_CTRL,
                                                nPanCtrl,
                                                (uint)Marshal.SizeOf(typeof(PAN_CTRL)), 0);
            device.isCameraMoving = true;

            return nReturn;
        }

        /// <summary>
        /// The iris pair sends 0x07 and 0x08, ended by StopIrisPlus (0x24) and StopIrisMinus
        /// (0x25).
        /// </summary>
        public HHERR_CODE IrisPlus()
        {
            HHERR_CODE nReturn = HHERR_CODE.HHERR_NOERROR;

            nPanCtrl.ChannelNo = (byte)device.conString.channel;
            nPanCtrl.COMMNo = 0;
            nPanCtrl.Data1 = 0;
            nPanCtrl.Data2 = 0;
            nPanCtrl.PanCmd = 0x07;
            nPanCtrl.PanType = 255;

            ExecNetClient.HHNET_SetServerConfig(device.HLogon,
                                                HHCMD_NET.HHNET_PTZ_GO_CTRL,
                                                nPanCtrl,
                                                (uint)Marshal.SizeOf(typeof(PAN_CTRL)), 0);
            device.isCameraMoving = true;

            return nReturn;
        }

        public HHERR_CODE IrisMinus()
        {
            HHERR_CODE nReturn = HHERR_CODE.HHERR_NOERROR;

            nPanCtrl.ChannelNo = (byte)device.conString.channel;
            nPanCtrl.COMMNo = 0;
            nPanCtrl.Data1 = 0;
            nPanCtrl.Data2 = 0;
            nPanCtrl.PanCmd = 0x08;
            nPanCtrl.PanType = 255;

            ExecNetClient.HHNET_SetServerConfig(device.HLogon,
                                                HHCMD_NET.HHNET_PTZ_GO_CTRL,
                                                nPanCtrl,
                                                (uint)Marshal.SizeOf(typeof(PAN_CTRL)), 0);
            device.isCameraMoving = true;

            return nReturn;
        }

        /// <summary>
        /// The focus pair sends 0x05 and 0x06, ended by StopFocusPlus (0x22) and StopFocusMinus
        /// (0x23).
        /// </summary>
        public HHERR_CODE FocusPlus()
        {
            HHERR_CODE nReturn = HHERR_CODE.HHERR_NOERROR;

            nPanCtrl.ChannelNo = (byte)device.conString.channel;
            nPanCtrl.COMMNo = 0;
            nPanCtrl.Data1 = 0;
            nPanCtrl.Data2 = 0;
            nPanCtrl.PanCmd = 0x05;
            nPanCtrl.PanType = 255;

            ExecNetClient.HHNET_SetServerConfig(device.HLogon,
                                                HHCMD_NET.HHNET_PTZ_GO_CTRL,
                                                nPanCtrl,
                                                (uint)Marshal.SizeOf(typeof(PAN_CTRL)), 0);
            device.isCameraMoving = true;

            return nReturn;
        }

        public HHERR_CODE FocusMinus()
        {
            HHERR_CODE nReturn = HHERR_CODE.HHERR_NOERROR;

            nPanCtrl.ChannelNo = (byte)device.conString.channel;
            nPanCtrl.COMMNo = 0;
            nPanCtrl.Data1 = 0;
            nPanCtrl.Data2 = 0;
            nPanCtrl.PanCmd = 0x06;
            nPanCtrl.PanType = 255;

            ExecNetClient.HHNET_SetServerConfig(device.HLogon,
                                                HHCMD_NET.HHNET_PTZ_GO_CTRL,
                                                nPanCtrl,
                                                (uint)Marshal.SizeOf(typeof(PAN_CTRL)), 0);
            device.isCameraMoving = true;

            return nReturn;
        }
        /// <summary>
        /// Ends ZoomPlus (0x09) with 0x26 and clears isCameraMoving.
        /// </summary>
        public HHERR_CODE StopZoomPlus()
        {
            HHERR_CODE nReturn = HHERR_CODE.HHERR_NOERROR;

            nPanCtrl.ChannelNo = (byte)device.conString.channel;
            nPanCtrl.COMMNo = 0;
            nPanCtrl.Data1 = 0;
            nPanCtrl.Data2 = 0;
            nPanCtrl.PanCmd = 0x26;
            nPanCtrl.PanType = 255;

            ExecNetClient.HHNET_SetServerConfig(device.HLogon,
                                                HHCMD_NET.HHNET_PTZ_GO_CTRL,
                                                nPanCtrl,
                                                (uint)Marshal.SizeOf(typeof(PAN_CTRL)), 0);
            device.isCameraMoving = false;
            return nReturn;
        }
        /// <summary>
        /// Ends ZoomMinus with 0x27 and clears isCameraMoving.
        /// </summary>
        public HHERR_CODE StopZoomMinus()
        {
            HHERR_CODE nReturn = HHERR_CODE.HHERR_NOERROR;

            nPanCtrl.ChannelNo = (byte)device.conString.channel;
            nPanCtrl.COMMNo = 0;
            nPanCtrl.Data1 = 0;
            nPanCtrl.Data2 = 0;
            nPanCtrl.PanCmd = 0x27;
            nPanCtrl.PanType = 255;

            ExecNetClient.HHNET_SetServerConfig(device.HLogon,
                                                HHCMD_NET.HHNET_PTZ_GO_CTRL,
                                                nPanCtrl,
                                                (uint)Marshal.SizeOf(typeof(PAN_CTRL)), 0);
            device.isCameraMoving = false;
            return nReturn;
        }

        /// <summary>
        /// Ends IrisPlus with 0x24 and clears isCameraMoving.
        /// </summary>
        public HHERR_CODE StopIrisPlus()
        {
            HHERR_CODE nReturn = HHERR_CODE.HHERR_NOERROR;

            nPanCtrl.ChannelNo = (byte)device.conString.channel;
            nPanCtrl.COMMNo = 0;
            nPanCtrl.Data1 = 0;
            nPanCtrl.Data2 = 0;
            nPanCtrl.PanCmd = 0x24;
            nPanCtrl.PanType = 255;

            ExecNetClient.HHNET_SetServerConfig(device.HLogon,
                                                HHCMD_NET.HHNET_PTZ_GO_CTRL,
                                                nPanCtrl,
                                                (uint)Marshal.SizeOf(typeof(PAN_CTRL)), 0);
            device.isCameraMoving = false;

            return nReturn;
        }

        /// <summary>
        /// Ends IrisMinus with 0x25 and clears isCameraMoving.
        /// </summary>
        public HHERR_CODE StopIrisMinus()
        {
            HHERR_CODE nReturn = HHERR_CODE.HHERR_NOERROR;

            nPanCtrl.ChannelNo = (byte)device.conString.channel;
            nPanCtrl.COMMNo = 0;
            nPanCtrl.Data1 = 0;
            nPanCtrl.Data2 = 0;
            nPanCtrl.PanCmd = 0x25;
            nPanCtrl.PanType = 255;

            ExecNetClient.HHNET_SetServerConfig(device.HLogon,
                                                HHCMD_NET.HHNET_PTZ_GO_CTRL,
                                                nPanCtrl,
                                                (uint)Marshal.SizeOf(typeof(PAN_CTRL)), 0);
            device.isCameraMoving = false;

            return nReturn;
        }

        /// <summary>
        /// Ends FocusPlus with 0x22 and clears isCameraMoving.
        /// </summary>
        public HHERR_CODE StopFocusPlus()
        {
            HHERR_CODE nReturn = HHERR_CODE.HHERR_NOERROR;

            nPanCtrl.ChannelNo = (byte)device.conString.channel;
            nPanCtrl.COMMNo = 0;
            nPanCtrl.Data1 = 0;
            nPanCtrl.Data2 = 0;
            nPanCtrl.PanCmd = 0x22;
            nPanCtrl.PanType = 255;

            ExecNetClient.HHNET_SetServerConfig(device.HLogon,
                                                HHCMD_NET.HHNET_PTZ_GO_CTRL,
                                                nPanCtrl,
                                                (uint)Marshal.SizeOf(typeof(PAN_CTRL)), 0);
            device.isCameraMoving = false;

            return nReturn;
        }

        /// <summary>
        /// Ends FocusMinus with 0x23 and clears isCameraMoving.
        /// </summary>
        public HHERR_CODE StopFocusMinus()
        {
            HHERR_CODE nReturn = HHERR_CODE.HHERR_NOERROR;

            nPanCtrl.ChannelNo = (byte)device.conString.channel;
            nPanCtrl.COMMNo = 0;
            nPanCtrl.Data1 = 0;
            nPanCtrl.Data2 = 0;
            nPanCtrl.PanCmd = 0x23;
            nPanCtrl.PanType = 255;

            ExecNetClient.HHNET_SetServerConfig(device.HLogon,
                                                HHCMD_NET.HHNET_PTZ_GO_CTRL,
                                                nPanCtrl,
                                                (uint)Marshal.SizeOf(typeof(PAN_CTRL)), 0);
            device.isCameraMoving = false;

            return nReturn;
        }

        /// <summary>
        /// Brush and lamp commands leave isCameraMoving as it is. A running pan or zoom still
        /// counts as moving after them.
        /// </summary>
        public HHERR_CODE BrushOn()
        {
            HHERR_CODE nReturn = HHERR_CODE.HHERR_NOERROR;

            nPanCtrl.ChannelNo = (byte)device.conString.channel;
            nPanCtrl.COMMNo = 0;
            nPanCtrl.Data1 = 0;
            nPanCtrl.Data2 = 0;
            nPanCtrl.PanCmd = 0x0f;
            nPanCtrl.PanType = 255;

            ExecNetClient.HHNET_SetServerConfig(device.HLogon,
                                                HHCMD_NET.HHNET_PTZ_GO_CTRL,
                                                nPanCtrl,
                                                (uint)Marshal.SizeOf(typeof(PAN_CTRL)), 0);

            return nReturn;
        }

        /// <summary>
        /// Code 0x10, the partner of BrushOn's 0x0f. It is sent at once with no wait.
        /// </summary>
        public HHERR_CODE BrushOff()
        {
            HHERR_CODE nReturn = HHERR_CODE.HHERR_NOERROR;

            nPanCtrl.ChannelNo = (byte)device.conString.channel;
            nPanCtrl.COMMNo = 0;
            nPanCtrl.Data1 = 0;
            nPanCtrl.Data2 = 0;
            nPanCtrl.PanCmd = 0x10;
            nPanCtrl.PanType = 255;

            ExecNetClient.HHNET_SetServerConfig(device.HLogon,
                                                HHCMD_NET.HHNET_PTZ_GO_CTRL,
                                                nPanCtrl,
                                                (uint)Marshal.SizeOf(typeof(PAN_CTRL)), 0);

            return nReturn;
        }

        /// <summary>
        /// Sent at once on the caller's thread, unlike LampOff.
        /// </summary>
        public HHERR_CODE LampOn()
        {
            HHERR_CODE nReturn = HHERR_CODE.HHERR_NOERROR;

            nPanCtrl.ChannelNo = (byte)device.conString.channel;
            nPanCtrl.COMMNo = 0;
            nPanCtrl.Data1 = 0;
            nPanCtrl.Data2 = 0;
            nPanCtrl.PanCmd = 0x0D;
            nPanCtrl.PanType = 255;

            ExecNetClient.HHNET_SetServerConfig(device.HLogon,
                                                HHCMD_NET.HHNET_PTZ_GO_CTRL,
                                                nPanCtrl,
                                                (uint)Marshal.SizeOf(typeof(PAN_CTRL)), 0);
            // The time is stored after the send, so LampOff's 500 ms are counted from when this
            // SDK call returned.
            lastLampOnTime = DateTime.Now;
            return nReturn;
        }

        /// <summary>
        /// Returns HHERR_NOERROR before the lamp command is sent. The wait and the send run as a
        /// task on the thread pool.
        /// </summary>
        public HHERR_CODE LampOff()
        {
            HHERR_CODE nReturn = HHERR_CODE.HHERR_NOERROR;

            Task.Factory.StartNew(() =>
            {

                //Если уже произошел вызов метода LampOff в течении короткого времени (TimeLampOn) после включения, поведение камеры
                //становится непредсказуемым. Иногда лампа включается обратно всего через пару секунд и выключается только через 30 сек.
                //Иногда она вообще остается включенной, если сразу выключить ее дважды.
                //Поэтому команда выключения выполняется в фоне не раньше, чем через TimeLampOn после включения лампы
                int waitForExecute = TimeLampOn - (int)Math.Ceiling((DateTime.Now - lastLampOnTime).TotalMilliseconds);
                // If LampOn returned 200.3 ms ago, the elapsed time rounds up to 201 and the wait
                // is 500 - 201 = 299 ms. After 500 ms or more the value is zero or negative, and
                // the command goes out at once.
                if (waitForExecute > 0)
                    System.Threading.Thread.Sleep(waitForExecute);

                // The shared block is filled only after the wait, just before the send.
                nPanCtrl.ChannelNo = (byte)device.conString.channel;
                nPanCtrl.COMMNo = 0;
                nPanCtrl.Data1 = 0;
                nPanCtrl.Data2 = 0;
                nPanCtrl.PanCmd = 0x0E;
                nPanCtrl.PanType = 255;

                // The task is not stored or awaited. An exception from this call is never seen by
                // the caller of LampOff.
                ExecNetClient.HHNET_SetServerConfig(device.HLogon,
                                                    HHCMD_NET.HHNET_PTZ_GO_CTRL,
                                                    nPanCtrl,
                                                    (uint)Marshal.SizeOf(typeof(PAN_CTRL)), 0);
            });

            // LampOff does not change lastLampOnTime. Two quick LampOff calls both wait against
            // the same LampOn time and then each send a command.
            return nReturn;
        }

        /// <summary>
        /// Sends Left with speed 0 and then the StopLeft code, so isCameraMoving ends up false. No
        /// focus command code is sent.
        /// </summary>
        public HHERR_CODE AutoFocus()
        {
            Left(0);
            StopLeft();

            return HHERR_CODE.HHERR_NOERROR;
        }

        /// <summary>
        /// Nothing is released. Preset threads and LampOff tasks already started go on running
        /// after Dispose.
        /// </summary>
        public void Dispose() { }
    }
}
