/*
 * Handles each native camera frame as it arrives, and also applies settings changes and picks
 * settings forms. newFrameReceived reads the frame header, finds the resolution while it is still
 * unknown and reports it through SendCameraSettingsChanged, then drops frame types it does not
 * handle. It copies the header and payload into an unmanaged container, updates stream counters
 * and raises OnFrameRecived, and can also buffer raw key frames for picture capture.
 * ConfigureVideo applies a BSeriesOptions object one changed group at a time, and TryGetForm
 * chooses a settings form by category, camera model and channel number.
 */
using System;
using System.Collections.Generic;
using System.Linq.Expressions;
using System.Runtime.InteropServices;
using System.Threading;

using Peldatro.AVIExportAPI;
using Peldatro.Camera;
using Peldatro.CameraStream;
using Peldatro.DeviceStreamReception;
using Peldatro.ExceptionExtensions;
using Peldatro.WaveWriter;

using Peldatro.BSeries.CamSettings;
using Peldatro.BSeries.Interface.CamSettings;
using Peldatro.BSeries.Interface.CamSettings.SDK;

using Peldatro.ApplicationEnviroment;
using Microsoft.ApplicationBlocks.ExceptionManagement;
using log4net;
using VideoSource;


namespace b900Cam.SDK
{
    public partial class CameraSDK : BSeriesBaseCamera, ISDKTransmittedParameters
    {
        /// <summary>
        /// Обработчик нового фрейма.
        /// </summary>
        /// <param name="hOpenChannel">Открытый канал передачи.</param>
        /// <param name="pStreamData">Указатель на фрейм.</param>
        /// <param name="dwClientID">Идентификатор клиента.</param>
        /// <param name="pContext">Пользовательский параметр (как передали в SREAMV3_CHANNEL_INFO.dwUserData)</param>
        int newFrameReceived(IntPtr hOpenChannel, System.IntPtr pStreamData, int dwClientID, IntPtr pContext, VideoSource.ENCODE_VIDEO_TYPE encodeVideoType, IntPtr pAVInfo)
        {
            // Переносим настройки культуры в текущий поток.
			System.Threading.Thread.CurrentThread.CurrentUICulture = Peldatro.ApplicationEnviroment.ApplicationEnviroment.AppCulture;
            System.Threading.Thread.CurrentThread.CurrentCulture = Peldatro.ApplicationEnviroment.ApplicationEnviroment.AppCulture;

            try
            {
                // The frame starts with an HV_FRAME_HEAD, and its payload of head.nByteNum bytes
                // follows directly after Marshal.SizeOf(head) bytes.
                HV_FRAME_HEAD head = (HV_FRAME_HEAD)Marshal.PtrToStructure(pStreamData, typeof(HV_FRAME_HEAD));
                if (camResolution.IsEmpty)
	            {
                    // The extended video header is read from the bytes directly after the base
                    // header.
                    IntPtr pExtHead = new IntPtr(pStreamData.ToInt32() + Marshal.SizeOf(typeof(HV_FRAME_HEAD)));
                    _EXT_FRAME_VIDEO_HEAD extHead = (_EXT_FRAME_VIDEO_HEAD)Marshal.PtrToStructure(pExtHead, typeof(_EXT_FRAME_VIDEO_HEAD));
                    if (extHead.CheckExtFlag())
                    {
                        // The extended header sets the resolution only when width or height is
                        // above 100. For example, 1920x1080 is taken, but 64x48 leaves
                        // camResolution empty, so detection runs again on the next frame.
                        if (extHead.szFrameInfo.nVideoWidth > 100 || extHead.szFrameInfo.nVideoHeight > 100)
                        {
                            camResolution = new VideoResolution((int)extHead.szFrameInfo.nVideoWidth, (int)extHead.szFrameInfo.nVideoHeight);
                        }
                    }
                    else
                    {
                        // Without the extension flag, the size comes from the HHAV_INFO block at
                        // pAVInfo, with no size filter.
                        VideoSource.HHAV_INFO hhav_info = (VideoSource.HHAV_INFO)System.Runtime.InteropServices.Marshal.PtrToStructure(pAVInfo, typeof(VideoSource.HHAV_INFO));
                        camResolution = new VideoResolution((int)hhav_info.nVideoWidth, (int)hhav_info.nVideoHeight);
                    }

                    BSeriesVideoOptions settings = new BSeriesVideoOptions();
                    settings.ResolutionRepresentation = camResolution.Representation;
                    // Frame rate and format are filled only when the extension is present.
                    // Otherwise they keep their defaults, and the settings are still sent.
                    if (extHead.CheckExtFlag())
                    {
                        settings.FrameRate = extHead.szFrameInfo.nFrameRate;
                        settings.VideoFormat = ((VideoFormat)extHead.szFrameInfo.nVideoEncodeType).ToStreamFormat();
                    }
                    
                    SendCameraSettingsChanged(settings);
                }

                bool skipUnsupportedFrame =
                    ((head.streamFlag != VideoSource.FRAME_TYPE.FRAME_FLAG_PREVIEW) &&
                    (head.streamFlag != VideoSource.FRAME_TYPE.FRAME_FLAG_I) &&
                    ((head.streamFlag != VideoSource.FRAME_TYPE.FRAME_FLAG_AUDIO) || (!isAudioEnabled && !isTalkEnabled)));

                if (skipUnsupportedFrame)
                {
                    return 0;
                }

                long frameDataLength = (long)head.nByteNum;
                // The length is widened to long so that the later header-plus-payload sum is known
                // to fit in an int before it is computed.
                if (frameDataLength < 0 || frameDataLength > int.MaxValue - Marshal.SizeOf(head))
                {
                    return 0;
                }
                if (head.streamFlag == VideoSource.FRAME_TYPE.FRAME_FLAG_PREVIEW ||
                    head.streamFlag == VideoSource.FRAME_TYPE.FRAME_FLAG_I)//не сразу получаем FRAME_FLAG_PREVIEW
                {
                    lastSuccessReadTime = DateTime.Now;
                }
                
                // The ping timer is started only while it is stopped and the video stream is not
                // yet Playing.
                if (!pingTimer.Enabled && VideoStreamState != StreamState.Playing)
                {
                    pingTimer.Start();
                }

                // The whole block is copied, including the header, so subscribers see header and
                // payload together.
                int contentLength = Marshal.SizeOf(head) + (int)head.nByteNum;
                if (frameContainer == null)
                {
                    frameContainer = new b900Frame();
                }

                // When the tracked capacity is too small, the old unmanaged block is freed and its
                // pointer is zeroed, so the allocation below makes a block of exactly
                // contentLength. A failing FreeHGlobal is ignored, but the finally still clears
                // the pointer.
                if (frameContainerContentLength < contentLength)
                {
                    if (frameContainer.ContentPtr != IntPtr.Zero)
                    {
                        try
                        {
                            System.Runtime.InteropServices.Marshal.FreeHGlobal(frameContainer.ContentPtr);
                        }
                        catch { }
                        finally
                        {
                            frameContainer.ContentPtr = IntPtr.Zero;
                            frameContainer.ContentPtrLength = 0;
                        }
                    }

                    frameContainerContentLength = contentLength;
                }
                frameContainer.Length = contentLength;
                if (frameContainer.ContentPtr == IntPtr.Zero)
                {
                    frameContainer.ContentPtr = Marshal.AllocHGlobal(contentLength);
                    frameContainer.ContentPtrLength = contentLength;
                }

                try
                {
                    // A copy failure is wrapped with the connection string and length. The outer
                    // catch then publishes it and returns -1.
                    ToolsClass.memcpy(frameContainer.ContentPtr.ToInt32(), pStreamData.ToInt32(), contentLength);
                }
                catch (Exception ex)
                {
                    throw new FrameMemCpyException(_conString, contentLength, ex);
                }
                frameContainer.FrameTime = DateTime.Now;
                
                frameContainer.videoType = encodeVideoType;
                frameContainer.streamFlag = head.streamFlag;
                int pAVInfoSize = Marshal.SizeOf(typeof(HHAV_INFO));
                // The HHAV_INFO block is allocated once per container and overwritten from pAVInfo
                // on each frame.
                if (frameContainer.pHHAV_INFO == IntPtr.Zero) frameContainer.pHHAV_INFO = Marshal.AllocHGlobal(pAVInfoSize);
                ToolsClass.memcpy(frameContainer.pHHAV_INFO.ToInt32(), pAVInfo.ToInt32(), pAVInfoSize);

                if ((head.streamFlag == VideoSource.FRAME_TYPE.FRAME_FLAG_PREVIEW || head.streamFlag == VideoSource.FRAME_TYPE.FRAME_FLAG_I) )//не сразу получаем FRAME_FLAG_PREVIEW
                {
                    if (streamInfo != null)
                    {
                        streamInfo.VideoFrameCount++;
                        streamInfo.ByteCount += frameContainer.Length;
                    }
                }
                
                // The container is disposed and set to null in the finally block once this method
                // returns, so handlers can use it only during this call.
                OnFrameRecived(this, frameContainer);
                
                if (isPictureCapturingOn)
                {
                    if (head.streamFlag == VideoSource.FRAME_TYPE.FRAME_FLAG_PREVIEW ||
                        head.streamFlag == VideoSource.FRAME_TYPE.FRAME_FLAG_I)//не сразу получаем FRAME_FLAG_PREVIEW
                    {
                        bool lockTaken = false;
                        try
                        {
                            // pictureBuffer is shared with whatever reads captured pictures.
                            // lockTaken makes sure Monitor.Exit runs only if Monitor.Enter really
                            // took the lock.
                            Monitor.Enter(pictureBuffer, ref lockTaken);
                            if (head.streamFlag == VideoSource.FRAME_TYPE.FRAME_FLAG_PREVIEW && pictureBuffer.Count > 0) pictureBuffer.Clear();

                            // Only the payload is kept here, with no header, in a managed copy
                            // that outlives the native buffer.
                            byte[] rawFrame = new byte[head.nByteNum];
                            System.Runtime.InteropServices.Marshal.Copy(new IntPtr(pStreamData.ToInt32() + Marshal.SizeOf(head)), rawFrame, 0, (int)head.nByteNum);
                            pictureBuffer.Add(rawFrame);
                        }
                        finally
                        {
                            if (lockTaken)
                            {
                                Monitor.Exit(pictureBuffer);
                            }
                        }
                    }
                }
                
                return 0;
            }
            catch (ThreadAbortException)
            {
                // A thread abort returns -1 to the SDK without publishing anything.
                return -1;
            }
            catch (Exception ex)
            {
                // Every other failure is published, and -1 is reported back to the native caller.
                ExceptionManager.Publish(new FrameReceivingCallbackException(_conString, ex));
                return -1;
            }
            finally
            {
                try
                {
                    // This runs on every exit, including the early returns, so each call starts
                    // with no container and a capacity of zero, and a new container is created
                    // above.
                    if (frameContainer != null) frameContainer.Dispose();
                }
                catch { }
                finally
                {
                    frameContainer = null;
                    frameContainerContentLength = 0;
                }
            }
        }

        /// <summary>
        /// Removes the delegate held by gcChStreamCallBack from storPtr, stopping at the first
        /// equal entry, and then frees the handle. It does nothing if the handle is not allocated.
        /// </summary>
        void gcChStreamCallBackFree()
        {
            if (gcChStreamCallBack.IsAllocated)
            {
                for (int i = 0; i < storPtr.Count; i++)
                {
                    if (storPtr[i] is VideoSource.ChannelStreamCallback)
                    {
                        if ((VideoSource.ChannelStreamCallback)storPtr[i] == (VideoSource.ChannelStreamCallback)gcChStreamCallBack.Target)
                        {
                            storPtr.Remove(storPtr[i]);
                            break;
                        }
                    }
                }
                gcChStreamCallBack.Free();
            }
        }

        public override void ConfigureVideo(object settings)
        {
            // Only administrators pass this check, and it runs before any option is read.
            CheckSecurityLevel(
                (sl) =>
                {
                    return sl == UserSecurityLevelType.Administrator;
                }
            );

            // The cast sits outside the try, so a wrong settings type fails without being wrapped
            // in ConfigureVideoException.
            BSeriesOptions bSeriesOptions = (BSeriesOptions)settings;

            try
            {
                // Each group is applied only when its Changed flag is set, in this fixed order:
                // washer, system, profiles, audio, protocol, display state, crop.
                if (bSeriesOptions.WasherOptionsChanged)
                {
                    WasherConfiguration = bSeriesOptions.WasherConfiguration;

                    // Active and new means create the washer options from the configuration
                    // values. Active but existing means save them. Inactive means delete them.
                    if (bSeriesOptions.WasherIsActive)
                    {
                        if (bSeriesOptions.WasherIsCreate)
                            CreateNewWasherOptions(
                                WasherConfiguration.NumP,
                                WasherConfiguration.WasherDelay,
                                WasherConfiguration.WasherDuration,
                                WasherConfiguration.WasherQuanto,
                                WasherConfiguration.WasherInterval,
                                WasherConfiguration.BrushDelay,
                                WasherConfiguration.BrushDuration
                            );
                        else
                            SaveWasherOptions();
                    }
                    else
                    {
                        DellWasherOptions();
                    }
                }

                if (bSeriesOptions.SystemOptionsChanged)
                {
                    SetSysConfig((IAMSysOptions)bSeriesOptions.SystemOptions);
                }

                if (bSeriesOptions.ProfilesChanged)
                {
                    // The profile list is replaced as a whole, and the current profile is looked
                    // up again by the connection's ProfileKey before SetVideoConfigAll gets the
                    // full list.
                    availableProfiles = bSeriesOptions.Profiles; // Всегда новые профили

                    currentProfile = (BSeriesProfile)GetProfilesByKey(_conString.ProfileKey);

                    SetVideoConfigAll(bSeriesOptions.Profiles);
                }

                if (bSeriesOptions.AudioOptionsChanged)
                {
                    SetAudioOptions(bSeriesOptions.AudioOptions);
                }

                if (bSeriesOptions.TransportProtocolChanged)
                {
                    this.Protocol = bSeriesOptions.TransportProtocol;
                }

                if (bSeriesOptions.VideoStreamDisplayStateChanged)
                {
                    SpecialParams.StreamDisplayState = bSeriesOptions.VideoStreamDisplayState;
                }

                if (bSeriesOptions.ImageCropChanged)
                {
                    SpecialParams.IsImageCropEnabled = bSeriesOptions.ImageCrop;
                }
            }
            catch (ThreadAbortException) { }
            catch (Exception ex)
            {
                // Failures are wrapped with the connection string, while a thread abort is
                // swallowed silently.
                throw new ConfigureVideoException(_conString, ex);
            }
        }

        public override bool TryGetForm(SettingsCategory type, out BaseDeviceSettingsForm form)
        {
            form = null;
            // No form is given out while settings are being changed, and false is returned with
            // form left null.
            if (isChangingSettings) return false;

            try
            {
                switch (type)
                {
                    case SettingsCategory.ImageSettings:
                        // The model checks come before the channel check: B900Megapixel and
                        // B2980Megapixel use the base form, and B130 gets its own form.
                        if (_camModel.ContainsIn(BCamModels.B900Megapixel) ||
                            _camModel.ContainsIn(BCamModels.B2980Megapixel))
                            return base.TryGetForm(type, out form);

                        if (_camModel.ContainsIn(BCamModels.B130))
                        {
                            form = new B130ImageSettingsForm(this);
                            ((B130ImageSettingsForm)form).SaveSettingsNeeded += SaveSettingsNeeded;
                            return true;
                        }

                        // Other models get ImageSettingsForm only for channel numbers below 2.
                        // Higher channels fall back to the base form.
                        if (channelNum < 2)
                        {
                            form = new ImageSettingsForm(this);
                            ((ImageSettingsForm)form).SaveSettingsNeeded += SaveSettingsNeeded;
                            return true;
                        }

                        return base.TryGetForm(type, out form);
                    case SettingsCategory.VideoSettings:
                        // The base result is ignored: the form is cast to
                        // BSeriesVideoSettingsForm, marked as megapixel from IsNewModel, and true
                        // is returned.
                        base.TryGetForm(type, out form);
                        ((BSeriesVideoSettingsForm)form).IsMegaPixelCamera = IsNewModel;
                        return true;
                    default:
                        return base.TryGetForm(type, out form);
                }
            }
            catch (Exception ex)
            {
                // Any failure is wrapped with the connection string and the requested category.
                throw new GetFormException(conString, type, ex);
            }
        }
    }
}
