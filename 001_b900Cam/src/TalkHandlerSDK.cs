/*
 * Sends one-way audio to a device through the native network and player SDKs. Start requests a
 * talk session, initialises the talk player and reads the session's audio info. It then registers
 * a capture callback held by a GCHandle and starts capture with wave formats built from that info.
 * Each captured buffer goes through the callback to the device and, when RawFrameReceived has
 * subscribers, is also decoded and handed to them. Callback failures go to AsyncError, which
 * clears Started; Stop releases handles, the callback and the decoder, and Dispose calls Stop
 * before setting the disposed flag under a lock.
 */
using System;
using System.Linq;
using Peldatro;
using VideoSource;
using Peldatro.Camera.TalkHandler;
using Peldatro.BSeries.PlayerSDK;
using System.Runtime.InteropServices;
using System.Runtime.ExceptionServices;
using Peldatro.CameraStream;
using b900Decoder;
using WaveLib;
using Peldatro.BSeries.CamSettings;
using Peldatro.ApplicationEnviroment;
using Microsoft.ApplicationBlocks.ExceptionManagement;
using Peldatro.Camera;
using Peldatro.FFmpegWrapper;

namespace b900Cam
{
    public class TalkHandlerSDK : ITalkHandler, Peldatro.ICheckDisposable, IDisposable
    {
        /// <summary>
        /// Supplies address, port and credentials for the talk request and identifies the device in
        /// every exception this class builds.
        /// </summary>
        private VideoSource.ConString _conString;
        private string _deviceName;
        /// <summary>
        /// Set true by Start before the native calls and cleared by Stop and OnAsyncError; the
        /// capture callback returns -1 while it is false.
        /// </summary>
        public bool Started { get; private set; }

        /// <summary>
        /// Асинхронное событие, которое следует воспринимать как что-то ужасное и нерешаемое
        /// </summary>
        public event EventHandler<TalkHandlerErrorEventArgs> AsyncError;

        /// <summary>
        /// Clears Started first, so the next capture callback returns -1 without sending. Each
        /// handler is invoked separately and its exceptions are swallowed, so one failing
        /// subscriber neither skips the others nor throws back into the native callback.
        /// </summary>
        protected void OnAsyncError(Exception error)
        {
            Started = false;
            if (AsyncError != null)
            {
                foreach (var @delegate in AsyncError.GetInvocationList())
                {
                    var asyncError = (EventHandler<TalkHandlerErrorEventArgs>)@delegate;
                    try
                    {
                        asyncError(this, new TalkHandlerErrorEventArgs(error));
                    }
                    catch
                    {
                    }
                }
            }
        }

        public event EventHandler<TalkHandlerFrameEventArgs> RawFrameReceived;

        /// <summary>
        /// Same per-handler isolation as OnAsyncError; each handler gets its own args object
        /// wrapping the same frame array.
        /// </summary>
        protected void OnRawFrameReceived(byte[] frame)
        {
            if (RawFrameReceived != null)
            {
                foreach (var @delegate in RawFrameReceived.GetInvocationList())
                {
                    var rfr = (EventHandler<TalkHandlerFrameEventArgs>)@delegate;
                    try
                    {
                        rfr(this, new TalkHandlerFrameEventArgs(frame, true));
                    }
                    catch
                    {
                    }
                }
            }
        }


        /// <summary>
        /// Talk session handle from HHNET_TalkRequest; zero means no session, which both Start and
        /// the callback check.
        /// </summary>
        private IntPtr hTalk;
        /// <summary>
        /// Capture handle from HH5PLAYER_TKInit; zero means not initialised.
        /// </summary>
        private IntPtr hTalkPlayer;
        /// <summary>
        /// Filled by HHNET_TalkReadInfo; its channels, sample rate and encode type feed TkStart and
        /// the decoder.
        /// </summary>
        private HH_TALK_INFO talkInfo;
        /// <summary>
        /// The delegate is kept in a field and held by the GCHandle below so the garbage collector
        /// cannot collect it while the native player still calls it.
        /// </summary>
        private _HHTalkCBDelegate _hHTalkCBDelegate;
        private GCHandle gch_HHTalkCBDelegate;
        /// <summary>
        /// Created lazily in the callback on first need, and disposed and cleared in Stop.
        /// </summary>
        private BSeriesAudioDecoder audioDecoder;

        /// <summary>
        /// Set when decoder construction fails; the callback then skips both sending and decoding
        /// until Stop resets it.
        /// </summary>
        protected bool audioDecoderCreationCrash;

        /// <summary>
        /// Only stores settings; no native session exists until Start.
        /// </summary>
        public TalkHandlerSDK(VideoSource.ConString conString, string deviceName, bool silent = false)
        {
            _conString = conString;
            _deviceName = deviceName;

            hTalk = IntPtr.Zero;
            hTalkPlayer = IntPtr.Zero;
            talkInfo = new HH_TALK_INFO();

            var sdk = InitPlayerSDK.Instance;
            this.silent = silent;
        }

        /// <summary>
        /// Запускает однонаправленный аудиопоток на устройство
        /// </summary>  
        [HandleProcessCorruptedStateExceptions]
        public void Start(StreamInfo streamInfo)
        {
            this.CheckDisposed(true);

            // A repeated Start first tears down the existing session and player, so live handles
            // are never overwritten.
            if (hTalk != IntPtr.Zero || hTalkPlayer != IntPtr.Zero)
                Stop();

            this.CheckDisposed(true);

            // Set before capture starts so the callback does not reject the first buffers; on any
            // failure below, Stop clears it again.
            Started = true;

            try
            {
                // Any nonzero return code is thrown with its text, then caught below and wrapped
                // in TalkInitException.
                int ret = (int)ExecNetClient.HHNET_TalkRequest(_conString.ip, _conString.port, _deviceName,
                                                          _conString.login, _conString.password, null, IntPtr.Zero,
                                                          out hTalk, IntPtr.Zero);
                if (ret != 0)
                    throw new SDKFunctionCallException("HHNET_TalkRequest", _conString.ip, ret.ToString());


                ret = wrapperPlayer.HH5PLAYER_TKInit(ApplicationEnviroment.MainFormHandle, out hTalkPlayer);
                if (ret != 0)
                    throw new SDKFunctionCallException("HH5PLAYER_TKInit", _conString.ip, ret.ToString());

                // Must run after the talk request, since it reads from hTalk; the result drives
                // the formats and decoder parameters.
                ret = (int)ExecNetClient.HHNET_TalkReadInfo(hTalk, ref talkInfo);
                if (ret != 0)
                    throw new SDKFunctionCallException("HHNET_TalkReadInfo", _conString.ip, ret.ToString());


                _hHTalkCBDelegate = (p, len, context, pcontext) => HHTalkCallback(p, len, context, pcontext);
                // Allocated before registration so the delegate stays reachable for as long as the
                // native player holds it; Stop frees it.
                gch_HHTalkCBDelegate = GCHandle.Alloc(_hHTalkCBDelegate);


                wrapperPlayer.HH5PLAYER_TKRegCaptureDataCB(hTalkPlayer, _hHTalkCBDelegate);

                // Maps the stream's audio format to a wave format tag: PCMA gives 1, G726 gives 3
                // and AudioG729 gives 7; any other format leaves 0. The same tag is used for both
                // input and output.
                short inFormatTag = 0;

                switch (streamInfo.AudioFormat)
                {
                    case StreamFormat.PCMA:
                        inFormatTag = 1;
                        break;
                    case StreamFormat.G726:
                        inFormatTag = 3;
                        break;
                    case StreamFormat.AudioG729:
                        inFormatTag = 7;
                        break;
                }

                TkStart(inFormatTag, inFormatTag, talkInfo);
            }
            catch (AccessViolationException avex)
            {
                // Access violations are logged and Stop is attempted with its errors ignored. The
                // cause is then rethrown wrapped, with the third argument false.
                ExceptionManager.Publish(new SDKFunctionCallException("TalkHandlerSDK.Start", _conString.ip, "", avex,
                                                                      Peldatro.DifferentPublishExceptions.PublishVariants.
                                                                          WriteToLog));
                try { Stop(); } catch { }
                throw new TalkInitException(_conString, avex, false);
            }
            catch (Exception ex)
            {
                try { Stop(); } catch { }
                // The third argument is true only when the failure message contains
                // HHERR_IS_TALKING.
                throw new TalkInitException(_conString, ex, ex.Message.Contains("HHERR_IS_TALKING"));
            }
        }



        /// <summary>
        /// Выполняет принудительную остановку однонаправленного аудиопотока
        /// </summary>  
        [HandleProcessCorruptedStateExceptions]
        public void Stop()
        {
            //Вызов закрывающего метода неактивного объекта расценивается как уже выполненная работа 
            if (this.CheckDisposed(false))
                return;

            // Cleared first so callbacks arriving during teardown return -1.
            Started = false;

            try
            {
                // Each handle is zeroed right after release, so a second Stop skips the native
                // calls.
                if (hTalk != IntPtr.Zero)
                {
                    ExecNetClient.HHNET_TalkStop(hTalk);
                    hTalk = IntPtr.Zero;
                }

                if (hTalkPlayer != IntPtr.Zero)
                {
                    // The player is stopped before it is released.
                    wrapperPlayer.HH5PLAYER_TKStop(hTalkPlayer);

                    wrapperPlayer.HH5PLAYER_TKRelease(hTalkPlayer);
                    hTalkPlayer = IntPtr.Zero;
                }

                // The delegate is dropped only after the player is released; IsAllocated guards
                // Free, which throws for an unallocated handle, for example after a Start that
                // failed before allocation.
                _hHTalkCBDelegate = null;
                if (gch_HHTalkCBDelegate.IsAllocated)
                    gch_HHTalkCBDelegate.Free();
                audioDecoderCreationCrash = false;

                // Disposal errors are ignored; the reference is cleared in finally so the next
                // decoding callback builds a fresh decoder.
                if (audioDecoder != null)
                {
                    try
                    {
                        audioDecoder.Dispose();
                    }
                    catch { }
                    finally
                    {
                        audioDecoder = null;
                        audioDecoderCreationCrash = false;
                    }
                }
            }
            catch (AccessViolationException avex)
            {
                // Only access violations are wrapped here; other exceptions leave Stop unchanged.
                throw new SDKFunctionCallException("TalkHandlerSDK.Stop", _conString.ip, "", avex,
                                                   Peldatro.DifferentPublishExceptions.PublishVariants.WriteToLog);
            }
        }

        /// <summary>
        /// When true, the callback accepts every buffer with 0 and sends nothing.
        /// </summary>
        private bool silent = false;

        /// <summary>
        /// Native capture callback, called once per captured buffer. Returns -1 when disposed, not
        /// started, or when a send, decoder creation or decode step fails. Returns 0 when silent,
        /// when there is no session or the decoder previously failed (nothing sent), or after a
        /// successful send and optional decode.
        /// </summary>
        [HandleProcessCorruptedStateExceptions]
        private int HHTalkCallback(IntPtr pBuffer, int nBufLen, int dwContext, IntPtr pContext)
        {
            if (this.CheckDisposed(false) || !Started)
                return -1;

            if (silent)
                return 0;

            if (hTalk != IntPtr.Zero && !audioDecoderCreationCrash)
            {
                Exception exc = null;

                try
                {
                    // The buffer is sent as-is with its length; any code other than HHERR_NOERROR
                    // is thrown and caught into exc.
                    var ret = wrapperNetClient.HHNET_TalkSend(hTalk, pBuffer, (uint)nBufLen);
                    if (ret != HHERR_CODE.HHERR_NOERROR)
                        throw new SDKFunctionCallException("HHNET_TalkSend", _conString.ip, ret.ToString());
                }
                catch (AccessViolationException avex)
                {
                    exc = new TalkHandlerException(_conString, avex);
                }
                catch (Exception ex)
                {
                    exc = new TalkHandlerException(_conString, ex);
                }

                if (exc != null)
                {
                    // A send failure skips decoding for this buffer and stops further sends
                    // through Started.
                    OnAsyncError(exc);
                    return -1;
                }


                try
                {
                    // Decoding happens only when RawFrameReceived has subscribers; without them,
                    // buffers are only sent.
                    if (RawFrameReceived != null)
                    {
                        if (audioDecoder == null)
                            try
                            {
                                // Built from talkInfo's encode type, sample rate and channel
                                // count, plus a constant 2.
                                audioDecoder = new BSeriesAudioDecoder((int)talkInfo.nAudioEncodeType, (int)talkInfo.nAudioSamples, 2, (int)talkInfo.nAudioChannels);
                            }
                            catch(Exception ex)
                            {
                                // A creation failure is published rather than raised as
                                // AsyncError, and the flag makes every later callback skip sending
                                // and decoding.
                                audioDecoderCreationCrash = true;
                                ExceptionManager.Publish(new OutAudioDecoderCreateException(_conString, ex));
                                return -1;
                            }

                        // Passed by ref, so the decoder can supply a different array; a frame is
                        // raised only when the returned code is positive.
                        byte[] frame = new byte[1];
                        int code = audioDecoder.DecodeFrame(pBuffer, nBufLen, ref frame);

                        if (code > 0)
                            OnRawFrameReceived(frame);
                    }
                }
                catch (AccessViolationException e)
                {
                    exc = new OutAudioDecodeException(_conString, e); 
                }
                catch(Exception ex)
                {
                    exc = new OutAudioDecodeException(_conString, ex);
                }

                if (exc != null)
                {
                    // Decode failures reach subscribers as a TalkHandlerException wrapping an
                    // OutAudioDecodeException.
                    OnAsyncError(new TalkHandlerException(_conString, exc));
                    return -1;
                }
            }

            return 0;
        }

        /// <summary>
        /// Builds input and output wave formats that differ only in tag: 16 bits per sample, with
        /// channels and sample rate from talkInfo. For example, 1 channel at 8000 Hz gives
        /// nBlockAlign 2 and nAvgBytesPerSec 16000. A sample rate above 32767 makes Convert.ToInt16
        /// throw, and that ends up wrapped like any other failure here.
        /// </summary>
        [HandleProcessCorruptedStateExceptions]
        private void TkStart(short xInFormatTag, short xOutFormatTag, HH_TALK_INFO talkInfo)
        {
            try
            {
                WaveFormat inFormat = new WaveFormat();
                inFormat.wFormatTag = Convert.ToInt16(xInFormatTag);
                inFormat.nChannels = Convert.ToInt16(talkInfo.nAudioChannels);
                inFormat.wBitsPerSample = 16;
                inFormat.nSamplesPerSec = Convert.ToInt16(talkInfo.nAudioSamples);
                inFormat.nBlockAlign = Convert.ToInt16((inFormat.wBitsPerSample / 8) * inFormat.nChannels);
                inFormat.nAvgBytesPerSec = inFormat.nBlockAlign * inFormat.nSamplesPerSec;
                inFormat.cbSize = 0;

                WaveFormat outFormat = new WaveFormat();
                outFormat.wFormatTag = Convert.ToInt16(xOutFormatTag);
                outFormat.nChannels = Convert.ToInt16(talkInfo.nAudioChannels);
                outFormat.wBitsPerSample = 16;
                outFormat.nSamplesPerSec = Convert.ToInt16(talkInfo.nAudioSamples);
                outFormat.nBlockAlign = Convert.ToInt16((outFormat.wBitsPerSample / 8) * outFormat.nChannels);
                outFormat.nAvgBytesPerSec = outFormat.nBlockAlign * outFormat.nSamplesPerSec;
                outFormat.cbSize = 0;

                var ret = wrapperPlayer.HH5PLAYER_TKStart(hTalkPlayer, inFormat, outFormat);
                if (ret != 0)
                    throw new SDKFunctionCallException("HH5PLAYER_TKStart", _conString.ip, ret.ToString());
            }
            catch (AccessViolationException avex)
            {
                // Access violations are logged before wrapping; all failures leave as
                // AudioFormatsDenotationException, which Start's general catch then wraps in
                // TalkInitException.
                ExceptionManager.Publish(new SDKFunctionCallException("HH5PLAYER_TKStart", _conString.ip, "", avex,
                                                                      Peldatro.DifferentPublishExceptions.PublishVariants.
                                                                          WriteToLog));
                throw new AudioFormatsDenotationException(_conString, avex);
            }
            catch (Exception ex)
            {
                throw new AudioFormatsDenotationException(_conString, ex);
            }
        }


        /// <summary>
        /// Устанавливает источник кадров
        /// </summary>
        /// <param name="provider">Объект с интерфейсом IFrameProvider </param>
        public void SetFrameProvider(IFrameProvider provider)
        {
            // Audio comes only from the player's own capture, so an external frame provider is
            // rejected with NotSupportedException.
            throw new NotSupportedException();
        }


        /// <summary>
        /// Stop runs before the flag is set, and its errors are published rather than thrown. The
        /// flag is then set once under DisposeLockObject, and later calls leave the lock block
        /// early.
        /// </summary>
        public void Dispose()
        {
            try
            {
                Stop();
            }
            catch (Exception ex)
            {
                ExceptionManager.Publish(new TalkHandlerDisposeException(_conString, ex));
            }

            lock (DisposeLockObject)
            {
                if (IsDisposed) return;

                IsDisposed = true;
            }
        }

        public bool IsDisposed { get; private set; }
        private object disposeLockObject = new object();

        /// <summary>
        /// Exposed publicly, so outside code can lock on the same object that guards the disposed
        /// flag.
        /// </summary>
        public object DisposeLockObject
        {
            get { return disposeLockObject; }
        }
    }
}
