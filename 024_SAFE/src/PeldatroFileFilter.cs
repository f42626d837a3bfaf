/*
 * Serves frames from .mp6 and .264 files into DirectShow media samples and chains through a
 * playback list. ReadFile opens curStream. GetVideoMediaType and GetAudioMediaType then choose
 * native or external decoding and build the formats, and the Decide*BufferSize methods size the
 * allocators. Each FillVideoBuffer or FillAudioBuffer call reads one frame under lockStream and a
 * lock on the stream's file, so curStream is not swapped or disposed mid-read. A 250 ms
 * streamTimer sends start callbacks, disposes prevStream and pre-opens nextStream; at end of file
 * FillVideoBuffer sends the end callback and swaps nextStream in. A 1 s frameRateTimer turns
 * frame-position counts into measured rates.
 */
using Peldatro.DirectShowFilter;
using Peldatro.DirectShowFilterInterfaces;
using DirectShowLib;
using Microsoft.Win32;
using System;
using System.Collections.Concurrent;
using System.Drawing;
using System.Drawing.Imaging;
using System.IO;
using System.Runtime.InteropServices;
using System.Runtime.Remoting.Messaging;
using System.Security.Cryptography;
using System.Threading;
using System.Timers;
using System.Windows.Forms;
public class PeldatroFileFilter : IFileSourceProperty,IPeldatroFileSourceSettings, IDisposable
{
		/// <summary>
		/// Состояние фильтра - остановлен, пауза, работает
		/// </summary>
        private FilterState filterState;
        /// <summary>
        /// Достигнут конец сток
        /// </summary>
		private bool endOfStream;  
        /// <summary>
        /// Точка входа в mp6 синтаксис
        /// </summary>
        private Guid mp6Subtype = new Guid("9B689B78-2026-4090-AF73-1C49F91C4C7E");
        #region Поля
        /// <summary>
        /// Интервал между звуковыми кадрами в единицах 100 нс
        /// </summary>
        public int audioFrameInterval = 0;
        /// <summary>
        /// Интервал между видеокадрами в единицах 100 нс
        /// </summary>
        public int videoFrameInterval = 500000; 
        /// <summary>
        /// Кодировка видео
        /// </summary>
        public uint compression = 0;
        /// <summary>
        /// Список воспроизведения файлов 
        /// </summary>
        private PlaybackFileList playbackFiles = new PlaybackFileList(1);
        /// <summary>
        /// Таймер для контроля реального FPS
        /// </summary>
        private System.Timers.Timer frameRateTimer = new System.Timers.Timer(1000);
        /// <summary>
        /// Таймер для операций со временем в потоке
        /// </summary>
        private System.Timers.Timer streamTimer = new System.Timers.Timer(250);
        /// <summary>
        /// Следующий видеопоток
        /// </summary>
        private FileSourceStream nextStream;
        /// <summary>
        /// Предыдущий видеопоток
        /// </summary>
        private FileSourceStream prevStream;
        /// <summary>
        /// Установка начала воспроизведения по меткам времени
        /// </summary>
        private DateTime clockingMark = DateTime.MinValue;
        /// <summary>
        /// Количество отправленных видео кадров
        /// </summary>
        private int beforeVideoFrameCount = 0;
        /// <summary>
        /// Количество отправленных аудио кадров
        /// </summary>
        private int beforeAudioFrameCount = 0;
        /// <summary>
        /// Текущий аудиокодек
        /// </summary>
        private WaveFormatEx waveFormatEx = new WaveFormatEx();
        /// <summary>
        /// Реальная скорость отображения видеокадров
        /// </summary>
        public int realVideoFrameRate = 0;
        /// <summary>
        /// Реальная скорость воспроизведения аудиокадров
        /// </summary>
        public int realAudioFrameRate = 0;
        /// <summary>
        /// Текущий видео поток
        /// </summary>
        private FileSourceStream curStream;
        /// <summary>
        /// Обстановка последней ошибки
        /// </summary>
        public string lastErrorMessage = "";
        /// <summary>
        /// Флаг параллельного использования
        /// </summary>
        object lockStream = new object();
        /// <summary>
        /// Флаг использование нативного видеодекодера
        /// </summary>
        private bool isNativeVideoDecoderUse;
        /// <summary>
        /// Флаг использование нативного аудиодекодера
        /// </summary>
        private bool isNativeAudioDecoderUse = true;
        #endregion
        #region События интерфейса
        public string FullName
		{
			get
			{
                // Unlike the properties below, this one checks for a missing stream and returns an
                // empty string; the others read curStream directly, so they need a file opened by
                // ReadFile and throw NullReferenceException otherwise.
                if (curStream != null && curStream.fileInfo!=null)
                {
                   return curStream.fileInfo.FullName;
                }
                return "";
            }
		}
        /// <summary>
        /// Скорость видео в кадрах в секунда
        /// </summary>
        public double VideoFrameRate
        {
            get
            {
                return curStream.VideoFrameRate;
            }
        }
        /// <summary>
        /// Скорость аудио в кадрах в секунда
        /// </summary>
        public double AudioFrameRate
        { 
            get
            {
                return curStream.AudioFrameRate;
            }
        }
        /// <summary>
        /// Общее количество видеокадров потока
        /// </summary>
        public int TotalVideoFrameCount
        {
            get
			{
				// Counts the recorded video frame positions, the same list whose growth
				// frameRateTimer_Elapsed samples each second to compute realVideoFrameRate.
				return curStream.videoFramesPositions.Count;
            } 
        }
        /// <summary>
        /// Количество I кадров потока
        /// </summary>
        public int IVideoFrameCount
        {
            get
            {
                return curStream.IVideoFramesPositions.Count;
            }
        }
        /// <summary>
        /// Общее количество аудиокадров потока
        /// </summary>
        public int TotalAudioFrameCount
		{
			get
			{
                return curStream.audioFramesPositions.Count;
            }
        }
        /// <summary>
        /// Ширина видеокадра
        /// </summary>
        public int VideoFrameWidth
		{
			get
			{
                return curStream.VideoFrameWidth;
            }
        }
        /// <summary>
        /// Высота видеокадра
        /// </summary>
        public int VideoFrameHeight
        { 
            get
            {
                return curStream.VideoFrameHeight;
            }
        }
        /// <summary>
        /// Тип видеокодека
        /// </summary>
        public string NativeVideoFormat
        {
            get
            {
                return curStream.NativeVideoFormat;
            }
        }
        /// <summary>
        /// Тип аудиокодека
        /// </summary>
        public string NativeAudioFormat
        {
            get
            {
                return curStream.NativeAudioFormat;
            }
        }
        /// <summary>
        /// Инициализация объекта
        /// </summary>
        public PeldatroFileFilter()
		{
            // The source is created before anything else so that Dispose can cancel it first even
            // when no file was ever opened.
            closeFilterTokenSource = new CancellationTokenSource();
            closeFilterToken = closeFilterTokenSource.Token;

            // Both timers are wired here but left disabled: Run starts streamTimer, and
            // frameRateTimer is started lazily by the first fill call made while the filter is not
            // stopped (for audio only once a frame was read). AutoReset keeps them firing every
            // 1000 ms and 250 ms.
            if (frameRateTimer != null)
			{
                frameRateTimer.Enabled = false;
                frameRateTimer.AutoReset = true;
				frameRateTimer.Elapsed += new ElapsedEventHandler(frameRateTimer_Elapsed);
            }

            if (streamTimer != null)
            {
                streamTimer.AutoReset = true;
                streamTimer.Enabled = false;
                streamTimer.Elapsed += new ElapsedEventHandler(streamTimer_Elapsed);
            }
        }
        /// <summary>
        /// Cancelled first in Dispose; closeFilterToken is the token the constructor takes from it.
        /// </summary>
        private CancellationTokenSource closeFilterTokenSource;
        private CancellationToken closeFilterToken;
        /// <summary>
        /// Открытие списка видеофайлов
        /// </summary>
        /// <param name="fileName">Имя файла</param>
        /// <returns>Флаг успешности операции</returns>
        public bool ReadFile(string fileName)
        {

            // The swap happens under lockStream, which the fill methods and frameRateTimer_Elapsed
            // also take, so they cannot read a stream while it is being disposed; the old stream
            // is disposed before the new file is opened. If opening fails curStream stays null, so
            // fills return 1 and the media-type calls return E_FAIL.
            lock (lockStream)
            {
                if (curStream != null)
                {
                    curStream.Dispose();
                    curStream = null;
                }
                curStream = OpenFile(fileName);
            }
            return curStream != null ? true : false;

        }
        /// <summary>
        /// Открытие видеофайла
        /// </summary>
        /// <param name="fileName">Имя файла</param>
        /// <returns>Флаг успешности операции</returns>
        private FileSourceStream OpenFile(string fileName)
        {
            // Returns null with no error text when the file is missing or its extension, compared
            // lower-cased, is neither .mp6 nor .264; e.g. "cam.MP6" is accepted and "cam.avi"
            // gives null. An exception also gives null but leaves its message in lastErrorMessage.
            FileSourceStream stream = null;
            try
            {
                FileInfo fileInfo = new FileInfo(fileName);
                if (fileInfo.Exists)
                {
                    if (fileInfo.Extension.ToLower() == ".mp6" || 
                        fileInfo.Extension.ToLower() == ".264")
                    {
                        stream = new FileSourceStream(fileInfo);
                        // The caller only ever sees null on failure, so a stream whose OpenStream
                        // fails is disposed here instead of being handed back.
                        if (!stream.OpenStream())
                        {
                            stream.Dispose();
                            return null;
                        }
                        // The new stream takes the filter's current decoder flags, so a playlist
                        // file opened later by streamTimer_Elapsed uses whatever GetVideoMediaType
                        // decided for an earlier file.
                        stream.isNativeVideoDecoderUse = isNativeVideoDecoderUse;
                        stream.isNativeAudioDecoderUse = isNativeAudioDecoderUse;
                    }
                }
            }
            catch (Exception err)
            {
                lastErrorMessage = err.Message;
                return null;
            }
            return stream;
        }
        #endregion
        #region Функции
        /// <summary>
        /// Запуск фильтра
        /// </summary>
        /// <param name="tStart">Время запуска</param>
        public void Run(ref long tStart)
        {
            // Only streamTimer is started here; frameRateTimer starts on a later fill call.
            if (streamTimer != null)
			{
                streamTimer.Start();
			}
			filterState = FilterState.Running;
        }
        /// <summary>
        /// Остановка фильтра
        /// </summary>
        public void Stop()
        {
            // The state is set before the timers stop, so a fill call that checks the state after
            // this point does not start frameRateTimer again.
            filterState = FilterState.Stopped;
            if (streamTimer != null)
            {
                streamTimer.Stop();
            }
            if (frameRateTimer != null)
            {
                frameRateTimer.Stop();
            }
        }
        /// <summary>
        /// Пауза в работе фильтра
        /// </summary>
        public void Pause()
		{
            // Only the state changes: both timers keep running, so during a pause streamTimer
            // still sends start callbacks and pre-opens the next playlist file.
            filterState = FilterState.Paused;
        }
        /// <summary>
        /// Заполнение видеобуфера
        /// </summary>
        /// <param name="mediaSamplePtr">Указатель на MediaSample</param>
        /// <param name="frameDuration">Продолжительность кадра</param>
        /// <returns></returns>
        public int FillVideoBuffer(IntPtr mediaSamplePtr, out int frameDuration)
        {
            // Result codes: 0 means a sample was filled, or an empty sample goes out while waiting
            // for the next file; 16 means curStream was just replaced by nextStream; 1 means end
            // of playback or an error. Any result other than 0 or 16 latches endOfStream at the
            // end.
            int retVal = 0;
            IMediaSample imp = null;
            // The default is the average duration from GetVideoMediaType (0 until that runs, or
            // for a file with no video frames); a positive per-frame duration replaces it below.
            frameDuration = videoFrameInterval;
            try
            {
                if (curStream == null)
                {
                    retVal = 1;
                }
                else
                {
                    MP6Frame frame = null;
                    long curPosition = 0;
                    // lockStream keeps curStream from being swapped or disposed during the read,
                    // and the inner lock makes audio and video fill calls take turns on the shared
                    // file stream. The first call asks for the top video frame, later calls for
                    // the next one. Position is taken inside the lock so the end-of-file test
                    // below matches this read.
                    lock (lockStream)
                    {
                        lock (curStream.stream)
                        {
                            if (!curStream.isFirstVideoFrameSend)
                            {
                                frame = curStream.GetFrameByType(FrameRequestType.TopVideo);
                                curStream.isFirstVideoFrameSend = true;
                            }
                            else
                            {
                                frame = curStream.GetFrameByType(FrameRequestType.NextVideo);
                            }
                            curPosition = curStream.stream.Position;
                        }
                    }
                    // Runs even when no frame was read, so the first video fill after Run starts
                    // the rate sampling.
                    if (filterState != FilterState.Stopped && frameRateTimer != null && !frameRateTimer.Enabled)
                    {
                        frameRateTimer.Start();
                    }
                    // Once obtained, this wrapper is released in finally on every exit path.
                    imp = (IMediaSample)Marshal.GetObjectForIUnknown(mediaSamplePtr);
                    if (frame != null)
                    {
                        retVal = imp.GetPointer(out IntPtr ptrBuffer);
                        DsError.ThrowExceptionForHR(retVal);
                        // External decoders get the bare payload. Native decoding gets frameHead
                        // marshalled at the start of the buffer and the payload right after it, so
                        // the sample must hold both: with an H-byte header and a 3000-byte
                        // payload, CheckSampleSize needs GetSize() of at least H + 3000, otherwise
                        // it throws and the call returns 1.
                        if (!isNativeVideoDecoderUse)
                        {
                            CheckSampleSize(imp, frame.content.Length);
                            Marshal.Copy(frame.content, 0, ptrBuffer, frame.content.Length);
                            retVal = imp.SetActualDataLength(frame.content.Length);
                        }
                        else
                        {
                            //пляски с бубном, хз зачем в буфер вообще преамбулу заталкивают
                            int headerSize = Marshal.SizeOf(frame.frameHead);
                            CheckSampleSize(imp, (long)headerSize + frame.content.Length);
                            Marshal.StructureToPtr(frame.frameHead, ptrBuffer, false);
                            // The payload address is built with ToInt64, so the full pointer
                            // width is kept.
                            Marshal.Copy(frame.content, 0, new IntPtr(ptrBuffer.ToInt64() + headerSize), frame.content.Length);
                            retVal = imp.SetActualDataLength(headerSize + frame.content.Length);
                        }
                        DsError.ThrowExceptionForHR(retVal);
                        // A sample is marked as a sync point only when it carries data and the
                        // frame header's streamFlag equals 14; every other frame goes out as
                        // non-sync.
                        retVal = imp.SetSyncPoint(imp.GetActualDataLength() > 0 && frame != null && frame.frameHead.streamFlag == 14);
                        DsError.ThrowExceptionForHR(retVal);
                        if (frame.duration > 0) frameDuration = frame.duration;
                    }
                    else
                    {
                        // A missing frame is treated as being at the end of the file, which sends
                        // control into the end-of-file branch.
                        curPosition = curStream.stream.Length;
                    }
                    if (curPosition == curStream.stream.Length)
                    {
                        // The end callback fires at most once per stream, and only after
                        // streamTimer_Elapsed has sent the start callback for it; the sent flag is
                        // set even when the callback throws, so a failing callback is not retried.
                        if (playbackFiles.fileEndPlayCallback != null &&
                                                    !curStream.isEndFilePlayMessageSending && curStream.isStartFilePlayMessageSending)
                        {
                            try
                            {
                                playbackFiles.fileEndPlayCallback(curStream.fileInfo.FullName, curStream.timeTag);
                            }
                            catch (Exception exc)
                            {
                                lastErrorMessage = exc.Message;
                            }
                            curStream.isEndFilePlayMessageSending = true;
                        }
                        // A playlist exists but streamTimer_Elapsed has not opened the next file
                        // yet, so this thread blocks for one streamTimer interval (250 ms) to give
                        // it a chance before the checks below.
                        if (playbackFiles.Count > 0 && nextStream == null)
                        {
                            Thread.Sleep((int)streamTimer.Interval);
                        }
                        if (nextStream != null)
                        {
                            // Without start acknowledgement the switch happens at once; with it,
                            // nextStream waits until its timeTag is not later than clockingMark,
                            // which SetClockingMark sets. While waiting the result is 0 and an
                            // empty sample goes out, so the next fill call checks again.
                            if (!playbackFiles.isStartAcknowledgementRequired || (nextStream.timeTag <= clockingMark))
                            {
                                // The old stream is not disposed here: it is parked in prevStream
                                // and disposed by streamTimer_Elapsed on a later tick, and the
                                // result 16 reports the change of stream.
                                prevStream = curStream;
                                curStream = nextStream;
                                nextStream = null;
                                retVal = 16;
                            }
                            else
                            {
                                retVal = 0;
                            }
                        }
                        else
                        {
                            // With no pending next file, playback ends (1) when there is no
                            // playlist or the current file is its last entry; otherwise 0 lets the
                            // next fill call try again once streamTimer_Elapsed has opened the
                            // file.
                            retVal = playbackFiles.Count == 0 || playbackFiles.isLastFile(curStream.fileInfo.FullName) ? 1 : 0;
                        }
                        // Every waiting result sends an empty sample; the HRESULT of
                        // SetActualDataLength becomes the result, so a failure there also latches
                        // endOfStream.
                        if (retVal == 0) retVal = imp.SetActualDataLength(0);
                    }
                    else
                    {
                        retVal = 0;
                    }
                }
            }
            catch (Exception err)
            {
                // Any exception, including a CheckSampleSize overflow or an HRESULT raised through
                // DsError.ThrowExceptionForHR, ends with 1 and its message in lastErrorMessage.
                lastErrorMessage=err.Message;
                retVal = 1;
            }
            finally
            {
                if(imp!=null)
                {
                    try
                    {
                        if (Marshal.IsComObject(imp))
                        {
                            Marshal.ReleaseComObject(imp);
                        }
                    }
                    catch { }
                }
            }
            // endOfStream is only ever switched on here; SetPositions clears it after a successful
            // seek to 0. FillAudioBuffer reads it, so audio reports 1 once the video path has
            // ended.
            endOfStream = endOfStream ||( retVal != 0 && retVal != 16);
            return retVal;

        }
        /// <summary>
        /// Заполнение аудиобуфера
        /// </summary>
        /// <param name="mediaSamplePtr">Указатель на MediaSample</param>
        /// <param name="rate">Темп воспроизведения</param>
        /// <param name="frameDuration">Продолжительность кадра</param>
        /// <returns>Код возврата</returns>
        public int FillAudioBuffer(IntPtr mediaSamplePtr, double rate, out int frameDuration)
		{
            // The default comes from GetAudioMediaType and stays 0 until that runs.
            frameDuration = audioFrameInterval;
            // Any rate other than exactly 1.0 returns 1 at once, before the stream is touched or
            // the sample obtained.
            if (rate != 1)
			{
				return 1;
            }
            int retVal = 0;
            IMediaSample imp=null;
            try
            {
                // No open stream, or a file without audio frames, is reported as 1 immediately.
                if (curStream == null || curStream.audioFramesTotal==0 )
                {
                    retVal = 1;
                }
                else
                {
                    MP6Frame frame = null;
                    lock (lockStream)
                    {
                        // Same locking as the video path, so audio and video fill calls take turns
                        // on the shared file stream; the first call takes the top audio frame,
                        // later calls the next one.
                        lock (curStream.stream)
                        {
                            if (!curStream.isFirstAudioFrameSend)
                            {
                                frame = curStream.GetFrameByType(FrameRequestType.TopAudio);
                                curStream.isFirstAudioFrameSend = true;
                            }
                            else
                            {
                                frame = curStream.GetFrameByType(FrameRequestType.NextAudio);
                            }
                        }
                    }
                    if (frame != null)
                    {
                        // Unlike the video path, rate sampling starts only once an audio frame was
                        // actually read.
                        if (filterState != FilterState.Stopped && frameRateTimer != null && !frameRateTimer.Enabled)
                        {
                            frameRateTimer.Start();
                        }
                        imp = (IMediaSample)Marshal.GetObjectForIUnknown(mediaSamplePtr);
                        retVal = imp.GetPointer(out IntPtr ptrBuffer);
                        DsError.ThrowExceptionForHR(retVal);
                        if (rate == 1 || isNativeAudioDecoderUse)
                        {
                            // The payload must fit the sample, whose buffer DecideAudioBufferSize
                            // requests as at least 10 KB; a larger frame throws in CheckSampleSize
                            // and the call returns 1.
                            CheckSampleSize(imp, frame.content.Length);
                            Marshal.Copy(frame.content, 0, ptrBuffer, frame.content.Length);
                            retVal = imp.SetActualDataLength(frame.content.Length);
                        }
                        else if (rate > 1)
                        {
                            int newSize = frame.content.Length / (int)rate;
                            if (newSize > 0)
                            {
                                byte[] tmpBuffer = new byte[newSize];
                                for (int i = 0; i < newSize; i++)
                                {
                                    if (((i + 1) * (int)rate - 1) <= frame.content.Length)
                                    {
                                        tmpBuffer[i] = frame.content[(i + 1) * (int)rate - 1];
                                    }
                                    else
                                    {
                                        newSize = i - 1;
                                        break;
                                    }
                                }
                                CheckSampleSize(imp, newSize);
                                Marshal.Copy(tmpBuffer, 0, ptrBuffer, newSize);
                                retVal = imp.SetActualDataLength(newSize);
                            }
                            else
                            {
                                retVal = imp.SetActualDataLength(0);
                            }
                        }
                        else if (rate < 1 && rate > 0)
                        {
                            int coeff = (int)(1 / rate);
                            if (coeff < 100)
                            {
                                int newSize = frame.content.Length * coeff;
                                byte[] tmpBuffer = new byte[newSize];
                                for (int i = 0; i < frame.content.Length; i++)
                                {
                                    for (int j = 0; j < coeff; j++)
                                    {
                                        tmpBuffer[i * coeff + j] = frame.content[i];
                                    }
                                }
                                CheckSampleSize(imp, newSize);
                                Marshal.Copy(tmpBuffer, 0, ptrBuffer, newSize);
                                retVal = imp.SetActualDataLength(newSize);
                            }
                        }
                        DsError.ThrowExceptionForHR(retVal);
                        if (frame.duration > 0) frameDuration = frame.duration;
                        // After a successful copy the result follows endOfStream, so audio stops
                        // reporting data once the video path has latched the end.
                        retVal = endOfStream ? 1 : 0;

                    }
                    else
                    {
                        // No audio frame left means the end of audio, reported as 1.
                        retVal = 1;
                    }
                  
                    }
            }
            catch (Exception err)
            {
                lastErrorMessage = err.Message;
                retVal = 1;
            }
            finally
            {
                if (imp != null)
                {
                    try
                    {
                        if (Marshal.IsComObject(imp))
                        {
                            Marshal.ReleaseComObject(imp);
                        }
                    }
                    catch { }
                }
            }
            return retVal;
		}
        /// <summary>
        /// Проверка, что данные помещаются в буфер MediaSample
        /// </summary>
        /// <param name="sample">MediaSample</param>
        /// <param name="length">Размер данных</param>
        private static void CheckSampleSize(IMediaSample sample, long length)
        {
            // length is a long so the video path can add header and payload size without int
            // overflow; a negative length or one larger than the sample's allocated size throws
            // InvalidDataException, which both fill methods turn into 1.
            if (length < 0 || length > sample.GetSize())
            {
                throw new InvalidDataException("Frame size exceeds media sample buffer size");
            }
        }
        /// <summary>
        /// Получение видеокодека из фильтра
        /// </summary>
        /// <param name="ptrMediaType">Указатель на медиа</param>
        /// <returns>Код выполнения</returns>
        public int GetVideoMediaType(IntPtr ptrMediaType)
		{
			// ReadFile must have succeeded before a format can be built.
			if (curStream == null) return unchecked((int)0x80004005); //E_FAIL
            BitmapInfoHeader videoInfo = new BitmapInfoHeader();
            VideoInfoHeader videoInfoHeader = new VideoInfoHeader();
            // The incoming media type is read and its format block released, then the structure is
            // rebuilt and written back to the same pointer at the end, so the old block is not
            // left allocated.
            AMMediaType mt = (AMMediaType)Marshal.PtrToStructure(ptrMediaType, typeof(AMMediaType));
            DsUtils.FreeAMMediaType(mt);
            // An 8-bit, single-plane header; ImageSize below is derived from these values.
            videoInfo.Size = Marshal.SizeOf(videoInfo);
            videoInfo.Planes = 1;
            videoInfo.BitCount = 8;
            // Native decoding is chosen unless the format is H265, or H264 or MJPEG wider than
            // 1280 pixels: H264 at 1280 wide stays native, while H264 at 1920 or any H265 goes on
            // to look for an external decoder.
            isNativeVideoDecoderUse = (curStream.NativeVideoFormat != "H264" || curStream.VideoFrameWidth <= 1280) && 
                                      (curStream.NativeVideoFormat != "MJPEG" || curStream.VideoFrameWidth <= 1280) &&
                                      (curStream.NativeVideoFormat != "H265");
            if (!isNativeVideoDecoderUse)
            {
                // Открываем текущий ключ 
                RegistryKey rk = Registry.LocalMachine.OpenSubKey("SOFTWARE\\KLCodecPack");
                // With the codec-pack key under HKLM present, the format picks the FourCC
                // compression and the media subtype; with the key absent, decoding falls back to
                // native.
                if (rk != null)
                {
                    //читаем параметр  
                    object version = rk.GetValue("version");
                    if (version != null)
                    {
                        switch (curStream.NativeVideoFormat)
                        {
                            case "MPEG4":
                                {
                                    compression = (uint)Functions.mmioStringToFOURCC("XVID", 0);
                                    mt.subType = DirectShowConstants.DEFINE_MEDIATYPE_GUID(Functions.mmioStringToFOURCC("MP4V", 0)); //FourCC
                                }
                                break;
                            case "H264":
                                {
                                    // FourCCs are packed by Functions.mmioStringToFOURCC; H264 and
                                    // MJPEG use the library's predefined subtypes, while HEVC uses
                                    // a subtype GUID built from its FourCC.
                                    compression = (uint)Functions.mmioStringToFOURCC("H264", 0);
                                    mt.subType = MediaSubType.H264;
                                }
                                break;
                            case "H265":
                                {
                                    // An installed version below 1005 keeps H265 native and skips
                                    // the FourCC setup; e.g. version 1004 stays native and 1005
                                    // switches to HEVC.
                                    isNativeVideoDecoderUse = Convert.ToInt32(version) < 1005;
                                    if (isNativeVideoDecoderUse) break;
                                    compression = (uint)Functions.mmioStringToFOURCC("HEVC", 0);
                                    mt.subType = DirectShowConstants.DEFINE_MEDIATYPE_GUID(Functions.mmioStringToFOURCC("HEVC", 0));
                                }
                                break;
                            case "MJPEG":
                                {
                                    compression = (uint)Functions.mmioStringToFOURCC("MJPG", 0);
                                    mt.subType = MediaSubType.MJPG;
                                }
                                break;
                        }
                    }
                }
                else
                {
                    //в реестр нету кодеков, будем показывать нативно
                    isNativeVideoDecoderUse = true;
                }
            }

            // The final choice is copied to the stream; the filter's own flag also decides whether
            // FillVideoBuffer puts frameHead in front of the payload.
            curStream.isNativeVideoDecoderUse = isNativeVideoDecoderUse;

            if (isNativeVideoDecoderUse)
            {
                // In native mode the compression is the file header's major video type, or 0 when
                // the stream has no file header.
                compression = curStream.fileHead ==null ? 0 : (uint)curStream.fileHead.majorVideoType;
            }
            // Average frame duration in the 100 ns units the field holds: a duration of
            // 100,000,000 units over 250 frames gives 400,000, i.e. 25 fps; a file with no video
            // frames gives 0.
            videoFrameInterval = (int)(curStream.videoFramesTotal > 0 ? curStream.GetVideoDuration() / curStream.videoFramesTotal : 0);
            videoInfo.Width = curStream.VideoFrameWidth;
            videoInfo.Height = curStream.VideoFrameHeight;
            videoInfo.Compression = (int)compression;
            // With BitCount 8 this is one byte per pixel, e.g. 1280×720 gives 921,600.
            videoInfo.ImageSize = videoInfo.Width * videoInfo.Height * (videoInfo.BitCount/8);
            videoInfoHeader.BmiHeader = videoInfo;
            videoInfoHeader.AvgTimePerFrame = videoFrameInterval;
            mt.majorType = MediaType.Video;
            mt.formatType = FormatType.VideoInfo;
            // Native output uses the filter's own mp6Subtype and a negated compression value, so a
            // compression c becomes -c.
            if (isNativeVideoDecoderUse)
            {
                mt.subType = mp6Subtype;
                videoInfo.Compression = -videoInfo.Compression;
            }
            mt.temporalCompression = false;
            mt.fixedSizeSamples = false;
            mt.sampleSize = 1;
            // The format block is allocated with CoTaskMem and attached to the media type written
            // back to ptrMediaType; whoever frees that type owns the block, and this method frees
            // the incoming one at its top.
            mt.formatSize = Marshal.SizeOf(videoInfoHeader);
            IntPtr pMediaTypes = Marshal.AllocCoTaskMem(mt.formatSize);
            mt.formatPtr = pMediaTypes;
            Marshal.StructureToPtr(videoInfoHeader, pMediaTypes, false);
            Marshal.StructureToPtr(mt, ptrMediaType, false);
            return 0;
        }
        /// <summary>
        /// Получение аудиокодека из фильтра
        /// </summary>
        /// <param name="mediaTypePtr">Указатель на медиа</param>
        /// <returns>Код выполнения</returns>
        public int GetAudioMediaType(IntPtr mediaTypePtr)
		{
            if (curStream == null) return unchecked((int)0x80004005); //E_FAIL
            // If no audio position has been recorded yet but the file has audio, the top audio
            // frame is read first, before extAudioFrameHead is consulted below.
            if (curStream.audioFramesPositions.Count == 0 && curStream.audioFramesTotal > 0)
            {
                curStream.GetFrameByType(FrameRequestType.TopAudio);
            }
            // With an extended audio header, rate and channels come from it and the encode type
            // picks the sample width: 3 or 7 gives 8 bits, anything else 2. Without one the format
            // is fixed at 8000 Hz, mono, 2 bits.
            if (curStream.extAudioFrameHead.CheckExtFlag())
            {
                waveFormatEx.nSamplesPerSec = curStream.extAudioFrameHead.szFrameInfo.nAudioSamples;
                waveFormatEx.nChannels = (short)curStream.extAudioFrameHead.szFrameInfo.nAudioChannels;
                UInt16 formatTag = curStream.extAudioFrameHead.szFrameInfo.nAudioEncodeType;
                if (formatTag == 3 ||
                    formatTag == 7)
                {
                    waveFormatEx.wBitsPerSample = 8;
                }
                else
                {
                    waveFormatEx.wBitsPerSample = 2;
                }
            }
            else
            {
                waveFormatEx.nSamplesPerSec = 8000;
                waveFormatEx.nChannels = 1;
                waveFormatEx.wBitsPerSample = 2;
            }
            // Integer arithmetic in this order: 8000 Hz × 2 bits / 8 × 1 channel = 2000 bytes/s,
            // and 8000 × 8 / 8 × 2 channels = 16,000.
            waveFormatEx.nAvgBytesPerSec = waveFormatEx.nSamplesPerSec * waveFormatEx.wBitsPerSample / 8 * waveFormatEx.nChannels;
            AMMediaType mt = (AMMediaType)Marshal.PtrToStructure(mediaTypePtr, typeof(AMMediaType));			
            DsUtils.FreeAMMediaType(mt);
            mt.majorType = MediaType.Audio;
            mt.formatType = FormatType.WaveEx;
            // Native audio uses mp6Subtype, with the tag from the extended header or else the file
            // header's major audio type in the high byte and the minor type in the low byte, e.g.
            // major 1 and minor 2 give 0x0102.
            if (isNativeAudioDecoderUse)
            {
                mt.subType = mp6Subtype;
                if (curStream.extAudioFrameHead.CheckExtFlag())
                    waveFormatEx.wFormatTag = (short)curStream.extAudioFrameHead.szFrameInfo.nAudioEncodeType;
                else
                    waveFormatEx.wFormatTag = (short)((curStream.fileHead.majorAudioType << 8) | curStream.fileHead.minorAudioType);
            }
            else
            {
                // For external decoding only G726, PCMA and PCMU are mapped; any other name leaves
                // the subtype of the incoming media type and the wFormatTag left from an earlier
                // call.
                switch (curStream.NativeAudioFormat)
                {
                    case "G726":
                        waveFormatEx.wFormatTag = (short)DirectShowConstants.AUDIO_G726_FORMATTAG;
                        mt.subType = DirectShowConstants.AUDIO_CODEC_G726;
                        break;
                    case "PCMA":
                        waveFormatEx.wFormatTag = (short)DirectShowConstants.AUDIO_ALAW_FORMATTAG;
                        mt.subType = DirectShowConstants.KSDATAFORMAT_SUBTYPE_ALAW;
                        break;
                    case "PCMU":
                        waveFormatEx.wFormatTag = (short)DirectShowConstants.AUDIO_ULAW_FORMATTAG;
                        mt.subType = DirectShowConstants.KSDATAFORMAT_SUBTYPE_ULAW;
                        break;
                }
            }
            curStream.isNativeAudioDecoderUse = isNativeAudioDecoderUse;
            // Audio samples are declared fixed-size, while the video type above declares
            // variable-size samples.
            mt.fixedSizeSamples = true;
            mt.temporalCompression = false;
            mt.formatSize = Marshal.SizeOf(waveFormatEx);
            IntPtr pMediaTypes = Marshal.AllocCoTaskMem(mt.formatSize);

            mt.formatPtr = pMediaTypes;
            Marshal.StructureToPtr(waveFormatEx, pMediaTypes, false);
            Marshal.StructureToPtr(mt, mediaTypePtr, false);

            // Frame duration in 100 ns units: 25 audio frames per second gives 400,000, and a rate
            // of 0 or less falls back to 1.
            audioFrameInterval = (int)(this.AudioFrameRate > 0 ? 10000000.0 / this.AudioFrameRate : 1);

            return 0;
        }
        /// <summary>
        /// Установка параметров видеобуфера
        /// </summary>
        /// <param name="ptrAlloc">Указатель на аллокатор</param>
        /// <param name="ptrProperties">Указатель на параметры аллокатора</param>
        /// <returns>Код результата</returns>
        public int DecideVideoBufferSize(IntPtr ptrAlloc, IntPtr ptrProperties)
        {
            int retVal = 0;
            IMemAllocator iMA = null;
            try
            {
                // curStream is read below without a null check; with no stream open, the exception
                // is caught below and the call returns E_FAIL.
                iMA = (IMemAllocator)Marshal.GetObjectForIUnknown(ptrAlloc);
                AllocatorProperties properties = (AllocatorProperties)Marshal.PtrToStructure(ptrProperties, typeof(AllocatorProperties));
                // A single byte-aligned buffer; at 1920×1080 the request is 4,147,200 bytes, which
                // in native mode must also hold frameHead in front of the payload.
                properties.cbAlign = 1;
                properties.cBuffers = 1;
                // One buffer of width*height*2 bytes is requested. If the allocator grants a
                // smaller buffer than requested, the call returns E_FAIL.
                properties.cbBuffer = curStream.VideoFrameWidth * curStream.VideoFrameHeight * 2;
                AllocatorProperties actual = new AllocatorProperties();
                iMA.SetProperties(properties, actual);
                if (actual.cbBuffer < properties.cbBuffer) retVal = unchecked((int)0x80004005);
            }
            catch (Exception err)
            {
                lastErrorMessage = err.Message;
                retVal = unchecked((int)0x80004005);  //E_FAIL
            }
            finally
            {
                if (iMA != null)
                {
                    // The allocator wrapper is released on every path, including failures.
                    Marshal.ReleaseComObject(iMA);
                }
            }
            return retVal;
        }
        /// <summary>
        /// Установка параметров аудиобуфера
        /// </summary>
        /// <param name="ptrAlloc">Указатель на аллокатор</param>
        /// <param name="ptrProperties">Указатель на параметры аллокатора</param>
        /// <returns>Код результата</returns>
        public int DecideAudioBufferSize(IntPtr ptrAlloc, IntPtr ptrProperties)
        {
            // Unlike the video version, failures here are not caught and reach the caller as
            // exceptions.
            IMemAllocator iMA = (IMemAllocator)Marshal.GetObjectForIUnknown(ptrAlloc);
            AllocatorProperties properties = (AllocatorProperties)Marshal.PtrToStructure(ptrProperties, typeof(AllocatorProperties));
            properties.cbAlign = 1;
            properties.cBuffers = 1;
            // Audio uses one fixed 10 KB buffer. If a smaller buffer is granted, the call returns
            // E_FAIL.
            properties.cbBuffer = 10 * 1024;  //10 kbytes
            AllocatorProperties actual = new AllocatorProperties();
            iMA.SetProperties(properties, actual);
            // The wrapper is released right after SetProperties; only the returned sizes are
            // needed afterwards.
            Marshal.ReleaseComObject(iMA);
            if (actual.cbBuffer < properties.cbBuffer) return unchecked((int)0x80004005);  //E_FAIL
            return 0;
        }
        /// <summary>
        /// Нотификация о состоянии буфера
        /// </summary>
        /// <param name="ptrSender">Указатель на отправителя</param>
        /// <param name="ptrQuality">Указатель на параметры нотификации</param>
        /// <returns>Код выполнения</returns>
        public int Notify(IntPtr ptrSender, IntPtr ptrQuality)
        {
			// The quality message is unmarshalled but not acted on, and the method always reports
			// success.
			Quality quality = (Quality)Marshal.PtrToStructure(ptrQuality, typeof(Quality));
			return 0;
        }

        /// <summary>
        /// Получение возможностей установки положения
        /// </summary>
        /// <param name="pCapabilities">Указатель на возможности</param>
        /// <returns>Код выполнения</returns>
        public int GetCapabilities(ref int pCapabilities)
        {
            // Advertises absolute, forward and backward seeking plus duration, stop and
            // current-position queries; SetPositions hands the actual seek to curStream.
            pCapabilities =
                (int)(AMSeekingSeekingCapabilities.CanSeekAbsolute
                    | AMSeekingSeekingCapabilities.CanSeekForwards
                    | AMSeekingSeekingCapabilities.CanSeekBackwards
                    | AMSeekingSeekingCapabilities.CanGetDuration
                    | AMSeekingSeekingCapabilities.CanGetStopPos
                    | AMSeekingSeekingCapabilities.CanGetCurrentPos);
            return 0;
        }
        /// <summary>
        /// Получение продолжительности видеопотока
        /// </summary>
        /// <param name="pDuration">Продолжительность видеопотока</param>
        /// <returns>Код выполнения</returns>
        public int GetDuration(ref long pDuration)
        {
            // Without a stream this reports E_POINTER; an exception while computing the duration
            // gives 1 with its message saved.
            int retVal = curStream == null ? unchecked((int)0x80004003) : 0; //E_POINTER
            if (curStream != null)
            {
                try
                {
                    pDuration = curStream.GetVideoDuration();
                }
                catch (Exception err)
                {
                    lastErrorMessage = err.Message;
                    retVal = 1;
                }
            }
            return retVal;
        }
        /// <summary>
        /// Установка позиции воспроизведения видеопотока
        /// </summary>
        /// <param name="pCurrent">Текущая позиция</param>
        /// <param name="dwCurrentFlags">Флаг абсолютности/относительности позиции</param>
        /// <param name="pStop">Конечная позиция</param>
        /// <param name="dwStopFlags">Флаг абсолютности/относительности позиции</param>
        /// <returns>Код выполнения</returns>
        public int SetPositions(ref long pCurrent, int dwCurrentFlags, ref long pStop, int dwStopFlags)
        {
            int retVal = curStream == null ? unchecked((int)0x80004003) : 0; //E_POINTER
            if (curStream != null)
            {
                try
                {
                    // The seek itself is done by curStream. Only a successful seek to position 0
                    // clears endOfStream; e.g. after the end, a seek to the middle leaves it
                    // latched, so FillAudioBuffer keeps returning 1.
                    retVal = curStream.SetPositions(ref pCurrent, dwCurrentFlags, ref pStop, dwStopFlags);
                    if (endOfStream && pCurrent == 0 && retVal == 0)
                    {
                        endOfStream = false;
                    }
                }
                catch (Exception err)
                {
                    lastErrorMessage = err.Message;
                    retVal = 1;
                }
            }
            return retVal;
        }
        /// <summary>
        /// Получение ссылки на текущий класс
        /// </summary>
        /// <returns>Указатель на объект</returns>
        public IntPtr GetSelfRef()
        {
            // Each call allocates a new normal GCHandle that keeps this filter reachable until the
            // receiver frees it with GCHandle.FromIntPtr(ptr).Free().
            GCHandle handle = GCHandle.Alloc(this);
            return GCHandle.ToIntPtr(handle);
        }

        #endregion
        #region Кастомные функции
        /// <summary>
        /// Установка списка воспроизведения
        /// </summary>
        /// <param name="ptrPlayFiles">Входной указатель на playbackFiles</param>
        /// <returns>Код выполнения</returns>
        public int SetPlayFiles(IntPtr ptrPlayFiles)
        {
			int retVal = 0;
            try
            {
                // The whole playlist, including its callbacks and acknowledgement flag, is
                // replaced by the unmarshalled structure; if unmarshalling fails the previous list
                // stays in place.
                playbackFiles = (PlaybackFileList)Marshal.PtrToStructure(ptrPlayFiles, typeof(PlaybackFileList));
            }
            catch (Exception err)
            {
                lastErrorMessage = err.Message;
                retVal = 1;
            }
            return retVal;
        }
        /// <summary>
        /// Установка времени начала воспроизведения
        /// </summary>
        /// <param name="ptrClockingMark">Указатель на метку времени</param>
        /// <returns>Код выполнения</returns>
        public int SetClockingMark(IntPtr ptrClockingMark)
         {
            int retVal = 0;
            try
			{
                // clockingMark gates the switch to the next file in FillVideoBuffer when the
                // playlist requires start acknowledgement.
                ClockingMark mark = (ClockingMark)Marshal.PtrToStructure(ptrClockingMark, typeof(ClockingMark));
                clockingMark = mark.value;
            }
            catch (Exception err)
            {
                lastErrorMessage = err.Message;
                retVal = 1;
            }
            return retVal;
        }
        /// <summary>
        /// Удаление объекта
        /// </summary>
		public void Dispose()
        {
            // The token is cancelled first. curStream is disposed under lockStream, so it is not
            // disposed while a fill call or frameRateTimer_Elapsed holds that lock. The timers are
            // stopped and set to null, which the fill methods' null checks on frameRateTimer
            // account for.
            closeFilterTokenSource.Cancel();

            if (curStream != null)
            {
                lock (lockStream)
                {
                    curStream.Dispose();
                    curStream = null;
                }
            }
            if (prevStream != null)
            {
                prevStream.Dispose();
                prevStream = null;
            }
            if (nextStream != null)
            {
                nextStream.Dispose();
                nextStream = null;
            }
            if (streamTimer != null)
            {
                streamTimer.Stop();
                streamTimer = null;
            }
            if (frameRateTimer != null)
            {
                frameRateTimer.Stop();
                frameRateTimer = null;
            }
        }

        #endregion
        #region Timers
        /// <summary>
        /// Контроль скорости получения кадров от источника
        /// </summary>
        /// <param name="sender">Отправитель</param>
        /// <param name="e">Аргументы</param>
        private void frameRateTimer_Elapsed(object sender, ElapsedEventArgs e)
		{
			if (curStream != null)
			{
                int delta;
				lock (lockStream)
				{
					// Frames counted this second are the growth of the position list since the
					// last tick; the rate is the plain delta the first time and afterwards the
					// integer mean with the previous value, e.g. a previous 24 and a delta of 27
					// give 25.
					delta = curStream.videoFramesPositions.Count - beforeVideoFrameCount;
                    realVideoFrameRate = realVideoFrameRate == 0 ? delta : (realVideoFrameRate + delta) / 2;
                    beforeVideoFrameCount = curStream.videoFramesPositions.Count;
                    delta = curStream.audioFramesPositions.Count - beforeAudioFrameCount;
                    realAudioFrameRate = realAudioFrameRate == 0 ? delta : (realAudioFrameRate + delta) / 2;
                    beforeAudioFrameCount = curStream.audioFramesPositions.Count;
                }
                
            }
        }
        /// <summary>
        /// Обработка событий потока
        /// </summary>
        /// <param name="sender">Отправитель</param>
        /// <param name="e">Аргументы</param>
        private void streamTimer_Elapsed(object sender, ElapsedEventArgs e)
        {
            // Each tick does at most one job, in this order: send the start callback for
            // curStream, dispose prevStream, or pre-open the next playlist file. E.g. right after
            // FillVideoBuffer swaps streams, one tick sends the start callback, the next disposes
            // the old stream, and the one after opens the following file.
            if (curStream != null && !curStream.isStartFilePlayMessageSending && playbackFiles.fileStartPlayCallback != null)
            {
                // The timer is stopped around the callback so a slow callback does not overlap
                // further ticks; the sent flag is set even when the callback throws.
                System.Timers.Timer stream = (System.Timers.Timer)sender;
                stream.Stop();
                try
                {
                    playbackFiles.fileStartPlayCallback(curStream.fileInfo.FullName, curStream.timeTag);
                }
                catch (Exception exc)
                {
                    lastErrorMessage = exc.Message;
                }
                if (curStream != null)
                {
                    curStream.isStartFilePlayMessageSending = true;
                }
                stream.Start();
                return;
            }

            if (prevStream != null)
            {
                prevStream.Dispose();
                prevStream = null;
                return;
            }

            // Pre-opening runs only with a playlist and no pending next stream; the next name is
            // looked up under lockStream.
            if (curStream != null && curStream.fileInfo != null && playbackFiles.Count > 0 && nextStream == null)
            {
                System.Timers.Timer stream = (System.Timers.Timer)sender;
                stream.Stop();
                DateTime timeTag=DateTime.MinValue;
                string nextFile = string.Empty;
                lock (lockStream)
                {
                    nextFile = playbackFiles.GetNextFile(curStream.fileInfo.FullName, out timeTag);
                }
                // When GetNextFile returns an empty string the timer is not restarted, so no
                // further ticks run until Run starts it again.
                if (nextFile != string.Empty)
                {
                    nextStream = OpenFile(nextFile);
                    // A file that fails to open is removed from the playlist and the timer
                    // restarted so a later tick can try again; a successful open gets the timeTag
                    // that FillVideoBuffer compares with clockingMark.
                    if (nextStream == null)
                    {
                        playbackFiles.DeleteFile(nextFile);
                    }
                    else nextStream.timeTag = timeTag;
                    stream.Start();
                }
            }
        }
        #endregion
    }
