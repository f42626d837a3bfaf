using System;
using System.Collections.Generic;
using System.Text;
using System.Text.RegularExpressions;

using Peldatro.DirectShowFilterInterfaces;
using Peldatro.AVIWrapper;
using System.Runtime.InteropServices;
using Peldatro.CameraStream;
using Peldatro.RecordFileStream;
using System.IO;
using Microsoft.Win32;
using System.Runtime.Serialization.Formatters.Binary;
using Microsoft.ApplicationBlocks.ExceptionManagement;
using log4net.Repository.Hierarchy;
using log4net;
using VideoSource;


namespace Peldatro.Camera
{
    /// <summary>
    /// Recorder class
    /// </summary>
    public class Recorder : IAMRecorder, IDisposable
    {
        #region Properties

        /// <summary>
        /// Video enabled flag
        /// </summary>
        protected bool isVideoEnabled = true;

        /// <summary>
        /// Is Video Enabled
        /// </summary>
        public bool IsVideoEnabled
        {
            get { return isVideoEnabled; }
            set { isVideoEnabled = value; }
        }

        /// <summary>
        /// Audio enabled flag
        /// </summary>
        protected bool isAudioEnabled = true;

        /// <summary>
        /// Is Audio Enabled
        /// </summary>
        public bool IsAudioEnabled
        {
            get { return isAudioEnabled; }
            set { isAudioEnabled = value; }
        }

        /// <summary>
        /// VideoFramesTotal
        /// </summary>
        public int VideoFramesTotal
        {
            get { return videoFramesTotal; }
            set { videoFramesTotal = value; }
        }

        /// <summary>
        /// VideoFramesBad
        /// </summary>
        public int VideoFramesBad
        {
            get { return videoFramesBad; }
            set { videoFramesBad = value; }
        }

        /// <summary>
        /// AudioFramesTotal
        /// </summary>
        public int AudioFramesTotal
        {
            get { return audioFramesTotal; }
            set { audioFramesTotal = value; }
        }

        /// <summary>
        /// AudioFramesBad
        /// </summary>
        public int AudioFramesBad
        {
            get { return audioFramesBad; }
            set { audioFramesBad = value; }
        }

        /// <summary>
        /// DRAVINIA streams - abstract implementation
        /// Need to be overriden in child implementations
        /// </summary>
        protected virtual DRAVINIA_STREAM_HEAD_STORE[] Dravinia_Stream_Heads
        {
            get { return null; }
        }
        #endregion

        #region Protected fields

        /// <summary>
        /// Camera object
        /// </summary>
        protected IAMCamera camera;

        /// <summary>
        /// DRAVINIA file header
        /// </summary>
        protected byte[] fileHeader = null;

        private IntPtr ptrFrameHead = IntPtr.Zero;
        private byte[] frameHeader;

        /// <summary>
        /// DRAVINIA file end header
        /// </summary>
        protected byte[] endFileHeader = null;

        private IntPtr ptrEndFileHead = IntPtr.Zero;

        /// <summary>
        /// Temporary buffer for frame content
        /// </summary>
        protected byte[] frameBuffer;

        /// <summary>
        /// Video frames total count
        /// </summary>
        protected int videoFramesTotal = 0;

        /// <summary>
        /// Video bad frames count
        /// </summary>
        protected int videoFramesBad = 0;

        /// <summary>
        /// Audio frames total count
        /// </summary>
        protected int audioFramesTotal = 0;

        /// <summary>
        /// Audio bad frames count
        /// </summary>
        protected int audioFramesBad = 0;

        /// <summary>
        /// Buffer of frames "before the time zero" 
        /// </summary>
        /// <remarks>List contains a structure with first frame and last video frame indexes.</remarks>
        /// <example>
        /// Buffer(indexes) content: 1 2 3 4 5 [6] 
        /// means that buffer content starting with frame with index [1] and ending with video frame with index [5]
        /// and also contains one audio frame with index [6] that was arrived after last video frame
        /// </example>
        protected List<byte[]> preBuffer;

        /// <summary>
        /// Capacity of pre-buffer
        /// </summary>
        protected int preBufferCapacity;

        /// <summary>
        /// Video format of target stream (Avi,Dravinia)
        /// </summary>
        protected TargetVideoFormat targetVideoFormat;
        #endregion

        #region Private fields

        /// <summary>
        /// The "-" between ")" and "*" defines a character range, not a literal hyphen.
        /// </summary>
        private Regex validSimbolsForFileName = new Regex(@"[a-zA-Z0-9.,()-*{}\[\];'#@$%&_ ]");

        #endregion

        /// <summary>
        /// Constructor
        /// </summary>
        /// <param name="camera"></param>
        public Recorder(IAMCamera camera)
        {
            this.camera = camera;

        }
        /// <summary>
        /// Constructor
        /// </summary>
        /// <param name="camera"></param>
        /// <param name="isVideoEnabled"></param>
        /// <param name="isAudioEnabled"></param>
        public Recorder(IAMCamera camera, bool isVideoEnabled, bool isAudioEnabled)
        {
            this.camera = camera;
            this.isVideoEnabled = isVideoEnabled;
            this.isAudioEnabled = isAudioEnabled;
        }

        /// <summary>
        /// Open the new written file with auto-built name
        /// </summary>
        /// <param name="dirPath">Path to base folder for record</param>
        /// <param name="filePrefix">Prefix for file name</param>
        /// <param name="containerFormat">Container format</param>
        /// <returns></returns>
        public WrittenFile OpenFile(string dirPath, string filePrefix, ContainerFormat containerFormat)
        {
            return OpenFile(dirPath + "\\" + GetFileName(dirPath, filePrefix, containerFormat), containerFormat);
        }

        /// <summary>
        /// Open the new written file with specified name
        /// </summary>
        /// <param name="fileName">Path and file name</param>
        /// <param name="containerFormat">Container format</param>
        /// <returns></returns>
        public virtual WrittenFile OpenFile(string fileName, ContainerFormat containerFormat)
        {
            try
            {
                WrittenFile writtenFile = new WrittenFile();

                writtenFile.fullFileName = fileName;
                writtenFile.containerFormat = containerFormat;

                SpecificInitWrittenFile(writtenFile);

                return writtenFile;
            }
            catch (Exception exc)
            {
                throw new VideoFileWriteException(fileName, exc);
            }
        }

        /// <summary>
        /// Specific initialization of WrittenFile
        /// </summary>
        /// <param name="writtenFile"></param>
        protected virtual void SpecificInitWrittenFile(WrittenFile writtenFile)
        {

        }

        /// <summary>
        /// Create pre-buffer with a specified capacity
        /// </summary>
        /// <param name="capacity">Pre-buffer capacity</param>
        public virtual void CreatePreBuffer(int capacity)
        {
            preBufferCapacity = capacity;
            preBuffer = new List<byte[]>(preBufferCapacity);
        }

        /// <summary>
        /// Write a new frame to specified file
        /// </summary>
        /// <param name="writtenFile"></param>
        /// <param name="frameData"></param>
        public void WriteFrame(WrittenFile writtenFile, object frameData)
        {
            WriteFrame(writtenFile, frameData, null);
        }


        /// <summary>
        /// Write a new frame with title data to specified file
        /// </summary>
        /// <param name="writtenFile"></param>
        /// <param name="frameData"></param>
        /// <param name="titleData">Objects of IAMCamera, Size etc... for showing on recorded video</param>
        public virtual void WriteFrame(WrittenFile writtenFile, object frameData, object[] titleData)
        {

        }

        /// <summary>
        /// Write pre-buffer with a specified end index of video frame (last video frame)
        /// </summary>
        /// <param name="writtenFile"></param>
        /// <param name="bufferLength"></param>
        public void FlushPreBuffer(WrittenFile writtenFile, int bufferLength)
        {
            try
            {
                // When no file is open, nothing is flushed and no error is raised.
                if (writtenFile != null && writtenFile.file != null)
                {
                    SpecificFlushPreBuffer(writtenFile, bufferLength);
                }
            }
            catch (Exception exc)
            {
                // An empty name is reported when writtenFile is null.
                throw new FlushPreBufferException(writtenFile != null ? writtenFile.fullFileName : "", exc);
            }
        }

        /// <summary>
        /// Specific writing of pre-buffer
        /// </summary>
        /// <param name="writtenFile"></param>
        /// <param name="bufferLength"></param>
        protected virtual void SpecificFlushPreBuffer(WrittenFile writtenFile, int bufferLength)
        {

        }

        /// <summary>
        /// Close the target file
        /// </summary>
        /// <param name="writtenFile"></param>
        public virtual void CloseFile(WrittenFile writtenFile)
        {
        }

        #region Virtual part
        /// <summary>
        /// Place one video frame to pre-buffer
        /// </summary>
        /// <param name="frameData"></param>
        public virtual void PlaceFrameToPreBuffer(object frameData)
        {

        }

        /// <summary>
        /// Clear pre-buffer 
        /// </summary>
        public virtual void ClearPreBuffer()
        {
            if (preBuffer != null)
            {
                preBuffer.Clear();
            }
        }

        /// <summary>
        /// Video format of target stream (Avi,Dravinia)
        /// </summary>
        public TargetVideoFormat TargetVideoFormat
        {
            get { return targetVideoFormat; }
            set { targetVideoFormat = value; }
        }

        /// <summary>
        /// Create the file name
        /// </summary>
        /// <param name="dirPath"></param>
        /// <param name="filePrefix"></param>
        /// <returns></returns>
        public virtual string GetFileName(string dirPath, string filePrefix, ContainerFormat containerFormat)
        {
            // The folders are created level by level: date, then device, then channel.
            String dateFolderName = DateTime.Now.ToString("yyyy-MM-dd");
            CreateDirIfNotExist(dirPath + "\\" + dateFolderName);

            string deviceName = CheckSimbolsForFileName(camera.DeviceName);

            dateFolderName += "\\" + camera.conString.ip + "(" + camera.conString.port + ")" + (deviceName.Trim().Length > 0 ? "_" + deviceName : "");
            CreateDirIfNotExist(dirPath + "\\" + dateFolderName);

            string channelFolderName = CheckSimbolsForFileName(camera.ChannelName);
            // The channel number is stored zero-based and shown one-based. For example, channel 0
            // named "Door" gives the folder "1_Door-CAM1".
            channelFolderName = (camera.conString.channel + 1).ToString() + (channelFolderName.Trim().Length > 0 ? "_" + channelFolderName : "") + "-CAM" + (camera.conString.channel + 1);
            CreateDirIfNotExist(dirPath + "\\" + dateFolderName + "\\" + channelFolderName);

            dateFolderName += "\\" + channelFolderName;


            // The file name has one-second resolution, so a second file with the same prefix opened
            // within the same second gets a number, e.g. "rec_13-45-07(1)", the folder being looked
            // up for the name with any extension (a recorder may change it after). DateTime.Now is
            // read separately here and for the date folder, so the two can fall on different days
            // at midnight.
            string fileName = (filePrefix.Trim().Length > 0 ? filePrefix + "_" : "") + DateTime.Now.ToString("HH-mm-ss");
            string uniqueName = fileName;
            for (int i = 1; Directory.GetFiles(dirPath + "\\" + dateFolderName, uniqueName + ".*").Length > 0; i++)
                uniqueName = fileName + "(" + i + ")";
            return dateFolderName + "\\" + uniqueName
                + GetExtentionByContainerFormat(containerFormat);
        }

        /// <summary>
        /// File extention 
        /// </summary>
        /// <param name="containerFormat"></param>
        /// <returns></returns>
        protected virtual string GetExtentionByContainerFormat(ContainerFormat containerFormat)
        {
            return containerFormat == ContainerFormat.Dravinia ? ".dravinia" : ".avi";
        }

        /// <summary>
        /// Create folder if it is not exist
        /// </summary>
        /// <param name="dirFullName">Directory name</param>
        /// <returns></returns>
        protected void CreateDirIfNotExist(string dirFullName)
        {
            DirectoryInfo dirInfo = new DirectoryInfo(dirFullName);

            try
            {
                if (!dirInfo.Exists)
                {
                    dirInfo.Create();
                }
            }
            catch (Exception exc)
            {
                throw new TargetFolderCreatingException(camera.conString, dirInfo.FullName, exc);
            }
        }

        #endregion

        /// <summary>
        /// Replaces all forbidden characters in file name
        /// </summary>
        /// <param name="testedString"></param>
        /// <returns></returns>
        protected string CheckSimbolsForFileName(string testedString)
        {
            StringBuilder sb = new StringBuilder();

            // Only the characters matched by the pattern are kept, and everything else is dropped
            // rather than replaced. A null input makes Matches throw.
            foreach (Match match in validSimbolsForFileName.Matches(testedString))
            {
                sb.Append(match.Value);
            }

            return sb.ToString();
        }


        /// <summary>
        /// Close the AVI file
        /// </summary>
        /// <returns></returns>
        protected virtual void CloseAviFile(WrittenFile writtenFile)
        {
            if (writtenFile == null || writtenFile.file == null)
            {
                return;
            }

            try
            {
                ((AviFileManager)writtenFile.file).Close();
                writtenFile.closeTime = DateTime.Now;
            }
            catch (Exception exc)
            {
                throw new VideoFileCloseException(writtenFile.fullFileName, exc);
            }
            finally
            {
                writtenFile.file = null;

                // The AVI stream references are cleared whether or not Close succeeded, so the
                // file object cannot be reused after a failed close.
                if (writtenFile.fileParams != null)
                {
                    AviFileParams fileParams = writtenFile.fileParams as AviFileParams;

                    if (fileParams != null)
                    {
                        fileParams.videoStream = null;
                        fileParams.audioStream = null;
                    }

                    writtenFile.fileParams = null;
                }
            }
        }

        /// <summary>
        /// Set Mpeg2 encode parametres 
        /// </summary>
        protected void SetMpeg2EncodeParametersForFFDShow()
        {
            try
            {
                // OpenSubKey returns null when the key is missing. The empty catch then ignores
                // the failure, and the encoder settings are left unchanged.
                RegistryKey reg = Registry.CurrentUser.OpenSubKey(@"Software\GNU\ffdshow_enc", true);

                reg.SetValue("fourcc", VideoSource.ToolsClass.MmioStringToFOURCC("MPG2", 0));
                reg.SetValue("quant_type", 1);
            }
            catch
            {
            }
        }

        #region AVI optionnal audio stream
        /// <summary>
        /// Create an optional audio stream from stream parameters
        /// </summary>
        /// <returns>Index of the created audio stream</returns>
        public virtual int CreateOptionalAudioStream(WrittenFile fileShell, AudioVideoStreamParameters avParams)
        {
            return CreateOptionalAudioStream(fileShell, avParams.audioFormatTag, avParams.audioSamplesPerSec, avParams.audioBitsPerSample);
        }

        /// <summary>
        /// Create an optional audio stream of the given format
        /// </summary>
        /// <returns>Index of the created audio stream</returns>
        public virtual int CreateOptionalAudioStream(WrittenFile fileShell, StreamFormat format, int samplesPerSec, int bitsPerSample)
        {
            try
            {
                int wFormatTag = 0;

                // Only A-law, µ-law and G.726 are mapped. Any other format raises
                // UnsuppotedAudioFormatException, which the outer catch wraps.
                switch (format)
                {
                    case StreamFormat.PCMA:
                        wFormatTag = DirectShowConstants.AUDIO_ALAW_FORMATTAG;
                        break;
                    case StreamFormat.PCMU:
                        wFormatTag = DirectShowConstants.AUDIO_ULAW_FORMATTAG;
                        break;
                    case StreamFormat.G726:
                        wFormatTag = DirectShowConstants.AUDIO_G726_FORMATTAG;
                        break;

                    default:
                        throw new UnsuppotedAudioFormatException(format.ToString());
                }

                return CreateOptionalAudioStream(fileShell, wFormatTag, samplesPerSec, bitsPerSample);
            }
            catch (OptionalAudioStreamCreatingException exc)
            {
                throw exc;
            }
            catch (Exception exc)
            {
                throw new OptionalAudioStreamCreatingException(exc);
            }
        }

        /// <summary>
        /// Create an optional audio stream with the given format tag
        /// </summary>
        /// <param name="writtenFile"></param>
        /// <param name="formatTag"></param>
        /// <param name="samplesPerSec"></param>
        /// <param name="bitsPerSample"></param>
        private int CreateOptionalAudioStream(WrittenFile writtenFile, int formatTag, int samplesPerSec, int bitsPerSample)
        {
            try
            {
                ContainerFormat cf = writtenFile.containerFormat;

                // Optional audio streams exist only in AVI containers, so DRAVINIA files are rejected.
                if (cf != ContainerFormat.Avi)
                {
                    throw new UnsuppotedOptionalAudioStreamException(cf.ToString());
                }

                AviFileManager aviFileManager = (AviFileManager)writtenFile.file;

                AudioStream aviAudioStream = aviFileManager.AddAudioStream(samplesPerSec, bitsPerSample, formatTag);

                if (aviAudioStream == null)
                {
                    throw new OptionalAudioStreamCreatingException();
                }

                // The returned index is the streamItem that WriteOptionalAudioFrame expects later.
                return writtenFile.AddOptionalAudioStream(aviAudioStream);
            }
            catch (OptionalAudioStreamCreatingException exc)
            {
                throw exc;
            }
            catch (Exception exc)
            {
                throw new OptionalAudioStreamCreatingException(exc);
            }
        }

        /// <summary>
        /// Write a frame to an optional audio stream
        /// </summary>
        /// <param name="writtenFile"></param>
        /// <param name="streamItem"></param>
        /// <param name="frameData"></param>
        public virtual void WriteOptionalAudioFrame(WrittenFile writtenFile, int streamItem, object frameData)
        {
            try
            {
                ContainerFormat cf = writtenFile.containerFormat;

                if (cf != ContainerFormat.Avi)
                {
                    throw new UnsuppotedOptionalAudioStreamException(cf.ToString());
                }


                if (!(frameData is byte[]))
                {
                    throw new UnexpectedFrameFormatException();
                }

                byte[] frameAsBytes = (byte[])frameData;

                AudioStream audioStream = writtenFile[streamItem];

                if (audioStream != null)
                {
                    // Each frame is passed in as one block whose length is the whole array.
                    audioStream.AddFrame(frameAsBytes, frameAsBytes.Length, 0);
                }
                else
                {
                    throw new IncorrectOptionalAudioStreamException(streamItem);
                }
            }
            catch (Exception exc)
            {
                throw new VideoFileWriteException(writtenFile.fullFileName, exc);
            }
        }
        #endregion

        /// <summary>
        /// Reset Recorder object
        /// </summary>
        public virtual void Reset()
        {
            // fileHeader is cleared so the next DRAVINIA file rebuilds it from the current camera and
            // stream settings.
            ClearPreBuffer();

            fileHeader = null;
        }

        #region DRAVINIA file write implementation
        /// <summary>
        /// Create DRAVINIA file header
        /// </summary>
        /// <returns></returns>
        protected virtual void CreateDraviniaFileHeader()
        {
            // The header is built once and cached. Later files reuse the same bytes until Reset
            // clears them, so a change to camera or stream settings takes effect only after Reset.
            if (fileHeader == null)
            {
                DRAVINIA_FILE_HEAD_STORE store = new DRAVINIA_FILE_HEAD_STORE(true, 1, 0);

                if (camera != null)
                {
                    // IPAddress.Parse throws on a malformed IP, so the header is never created for
                    // such a camera.
                    store.beg_head.ip = System.Net.IPAddress.Parse(camera.conString.ip).GetAddressBytes();
                    store.beg_head.channel = Convert.ToByte(camera.conString.channel);
                    // The Unicode encoding uses 2 bytes per character. After resizing to 50 bytes,
                    // at most 25 characters are kept; longer names are cut and shorter ones are
                    // padded with zeros.
                    store.beg_head.device_name = ASCIIEncoding.Unicode.GetBytes(camera.DeviceName);

                    //Resize device_name field length up to 50 with zero addition 
                    Array.Resize(ref store.beg_head.device_name, 50);
                }

                store.beg_head.streams = Dravinia_Stream_Heads;

                if (store.beg_head.streams == null)
                {
                    throw new IncorrectRecordFileDefinitionException("STREAMS", camera.conString);
                }

                // The stream table is padded with default entries or cut to exactly 6, so the
                // marshalled size stays fixed whatever the subclass returns.
                Array.Resize(ref store.beg_head.streams, 6);

                IntPtr ptr = IntPtr.Zero;
                try
                {
                    int len = Marshal.SizeOf(store);
                    ptr = Marshal.AllocHGlobal(len);
                    Marshal.StructureToPtr(store, ptr, true);
                    fileHeader = new byte[len];
                    Marshal.Copy(ptr, fileHeader, 0, len);
                }
                finally
                {
                    if (ptr != IntPtr.Zero)
                    {
                        Marshal.FreeHGlobal(ptr);
                    }
                }

            }
        }

        /// <summary>
        /// Create Dravinia stream header
        /// </summary>
        /// <param name="format">Video data format</param>
        /// <param name="fps">Frame rate</param>
        /// <returns></returns>
        protected virtual DRAVINIA_STREAM_HEAD_STORE CreateDraviniaStreamHeader(StreamFormat format, double fps, bool isVideo)
        {
            return CreateDraviniaStreamHeader(format.ToString(), fps, isVideo);
        }

        /// <summary>
        /// Create Dravinia stream header
        /// </summary>
        /// <param name="format">Video data format</param>
        /// <param name="fps">Frame rate</param>
        /// <returns></returns>
        protected virtual DRAVINIA_STREAM_HEAD_STORE CreateDraviniaStreamHeader(string format, double fps, bool isVideo)
        {

            DRAVINIA_STREAM_HEAD_STORE header = new DRAVINIA_STREAM_HEAD_STORE();

            header.is_video = isVideo;
            header.fps = fps;
            
            // The Unicode encoding uses 2 bytes per character, so the 10-byte field holds 5
            // characters. For example, "UNCOMPRESSED" is stored as "UNCOM".
            header.format = System.Text.Encoding.Unicode.GetBytes(format);

            //Resize format field length up to 10 with zero addition
            Array.Resize(ref header.format, 10);

            return header;
        }

        #region Common DRAVINIA methods
        /// <summary>
        /// Open DRAVINIA file and write its header
        /// </summary>
        /// <param name="writtenFile"></param>
        protected void OpenDraviniaFile(WrittenFile writtenFile)
        {
            if (writtenFile == null)
            {
                return;
            }

            try
            {
                writtenFile.file = new FileStream(writtenFile.fullFileName, FileMode.Create, FileAccess.Write, FileShare.Read);

                writtenFile.openTime = DateTime.Now;

                // fileHeader includes the placeholder space that CloseDraviniaFile later overwrites
                // with the real end header.
                if (fileHeader == null)
                {
                    CreateDraviniaFileHeader();
                }

                ((FileStream)writtenFile.file).Write(fileHeader, 0, fileHeader.Length);

                // Generate head store object
                writtenFile.fileParams = new DraviniaFileParams();
            }
            catch (Exception exc)
            {
                if (writtenFile.file != null)
                {
                    ((FileStream)writtenFile.file).Close();
                    ((FileStream)writtenFile.file).Dispose();
                    writtenFile.file = null;
                }
                // The exception passes fileName and dirPath, not fullFileName, which is the value
                // set by OpenFile.
                throw new VideoFileOpenException(writtenFile.fileName, writtenFile.dirPath, exc);
            }
        }

        /// <summary>
        /// Write frame index and end header, then close DRAVINIA file
        /// </summary>
        /// <param name="writtenFile"></param>
        public void CloseDraviniaFile(WrittenFile writtenFile)
        {
            if (writtenFile == null || writtenFile.file == null)
            {
                return;
            }

            // Locking on the stream makes closing exclusive with WriteDraviniaFrame, which locks the
            // same object. This means a frame is never cut off halfway by the close.
            lock (writtenFile.file)
            {
                FileStream fileStream = null;
                string fileName = writtenFile.fullFileName;

                try
                {
                    fileStream = (FileStream)writtenFile.file;

                    if (fileStream != null)
                    {
                        DraviniaFileParams draviniaFileParams = (DraviniaFileParams)writtenFile.fileParams;

                        // Fill head store object
                        DRAVINIA_FILE_HEAD_STORE_END store = new DRAVINIA_FILE_HEAD_STORE_END();

                        store.last_video_frame_timestamp = draviniaFileParams.lastVideoFrameTime.ToBinary();
                        store.last_audio_frame_timestamp = draviniaFileParams.lastAudioFrameTime.ToBinary();
                        store.videoFramesTotalCount = draviniaFileParams.VideoFramesTotalCount;
                        store.audioFramesTotalCount = draviniaFileParams.AudioFramesTotalCount;
                        store.intraFramesTotalCount = draviniaFileParams.IntraFramesTotalCount;
                        store.gopGroupSize = draviniaFileParams.GopGroupSize;

                        // An empty index is never written. In that case frame_index_position and
                        // frame_index_length keep their default values in the end header.
                        if (writtenFile.fileParams != null && writtenFile.fileParams is DraviniaFileParams && draviniaFileParams.FrameIndexCount > 0)
                        {
                            byte[] frameIndexBuffer = draviniaFileParams.GetFrameIndexBuffer();

                            if (frameIndexBuffer != null && frameIndexBuffer.Length > 0)
                            {
                                // Записываем в файл 
                                // смещение хедера FrameIndex
                                // => Это смещение записываем в последний хедер
                                // длину хедера FrameIndex
                                // Записываем в конец файла draviniaFileParams.FrameIndes
                                store.frame_index_position = fileStream.Position;
                                store.frame_index_length = frameIndexBuffer.Length;

                                fileStream.Write(frameIndexBuffer, 0, frameIndexBuffer.Length);
                            }
                        }

                        int byteLength = Marshal.SizeOf(store); // Determine the structure size

                        // Create the structure first time
                        // ... and only in first time 
                        if (ptrEndFileHead == IntPtr.Zero)
                        {
                            ptrEndFileHead = Marshal.AllocHGlobal(byteLength);
                        }

                        // Like the frame header, the unmanaged block for the end header is
                        // allocated once and reused. Passing true frees the nested data left from
                        // the previous use.
                        Marshal.StructureToPtr(store, ptrEndFileHead, true);

                        if (endFileHeader == null)
                        {
                            endFileHeader = new Byte[byteLength];
                        }

                        Marshal.Copy(ptrEndFileHead, endFileHeader, 0, byteLength);

                        // The end header is written just after the DRAVINIA_FILE_HEAD_STORE_BEG part at
                        // the start of the file. It overwrites the placeholder that OpenDraviniaFile
                        // wrote as part of fileHeader. The frame index has already been appended
                        // at the current end, so this seek must come after that write.
                        fileStream.Seek(Marshal.SizeOf(typeof(DRAVINIA_FILE_HEAD_STORE_BEG)), SeekOrigin.Begin);
                        fileStream.Write(endFileHeader, 0, endFileHeader.Length);

                        fileStream.Close();

                        writtenFile.closeTime = DateTime.Now;
                    }
                }
                catch (Exception exc)
                {
                    throw new VideoFileCloseException(fileName, exc);
                }
                finally
                {
                    if (fileStream != null)
                    {
                        fileStream.Dispose();
                    }

                    // The file reference is always cleared, even when closing fails, so later
                    // writes return early and a second close does nothing.
                    writtenFile.file = null;
                }
            }
        }

        /// <summary>
        /// Write DRAVINIA video frame
        /// Optimized version with external buffer using
        /// </summary>
        /// <param name="writtenFile">Target written file</param>
        /// <param name="type">Type of video frame</param>
        /// <param name="timeStamp">Frame timestamp</param>
        /// <param name="content_ptr">Frame data: pointer to buffer content</param>
        /// <param name="content_length">Frame data: buffer length</param>
        protected void WriteDraviniaFrame(WrittenFile writtenFile,
            FrameType type,
            DateTime timeStamp,
            IntPtr content_ptr,
            int content_length)
        {
            //check up a buffer size
            if (frameBuffer == null || frameBuffer.Length < content_length)
            {
                // The shared buffer only grows and is reused for later frames. Its length can
                // exceed content_length, so that length is passed on explicitly.
                frameBuffer = new byte[content_length];
            }


            //copy given data to field buffer
            Marshal.Copy(content_ptr, frameBuffer, 0, content_length);

            WriteDraviniaFrame(writtenFile, type, timeStamp, frameBuffer, content_length, 0, 0);
        }

        /// <summary>
        /// Write DRAVINIA video frame
        /// </summary>
        /// <param name="writtenFile">Target written file</param>
        /// <param name="type">Type of video frame</param>
        /// <param name="timeStamp">Frame timestamp</param>
        /// <param name="content">Frame data: buffer</param>
        protected void WriteDraviniaFrame(WrittenFile writtenFile,
            FrameType type,
            DateTime timeStamp,
            byte[] content)
        {
            WriteDraviniaFrame(writtenFile, type, timeStamp, content, content.Length, 0, 0);
        }

        /// <summary>
        /// Write DRAVINIA video frame
        /// </summary>
        /// <param name="writtenFile">Target written file</param>
        /// <param name="type">Type of video frame</param>
        /// <param name="timeStamp">Frame timestamp</param>
        /// <param name="content">Frame data: buffer</param>
        /// <param name="content_length">Frame data: buffer length</param>
        protected void WriteDraviniaFrame(WrittenFile writtenFile,
            FrameType type,
            DateTime timeStamp,
            byte[] content,
            int content_length)
        {
            WriteDraviniaFrame(writtenFile, type, timeStamp, content, content_length, 0, 0);
        }


        /// <summary>
        /// Write DRAVINIA video frame
        /// </summary>
        /// <param name="writtenFile">Target written file</param>
        /// <param name="type">Type of video frame</param>
        /// <param name="timeStamp">Frame timestamp</param>
        /// <param name="content">Frame data: buffer</param>
        /// <param name="content_length">Frame data: buffer length</param>
        /// <param name="titleObjects">Title dataObjects of IAMCamera, Size etc... for showing on recorded video</param>
        protected void WriteDraviniaFrame(WrittenFile writtenFile,
            FrameType type,
            DateTime timeStamp,
            byte[] content,
            int content_length,
            object[] titleObjects)
        {
            WriteDraviniaFrame(writtenFile, type, timeStamp, content, content_length, 0, 0, titleObjects);
        }

        /// <summary>
        /// Write DRAVINIA video frame
        /// </summary>
        /// <param name="writtenFile">Target written file</param>
        /// <param name="type">Type of video frame</param>
        /// <param name="timeStamp">Frame timestamp</param>
        /// <param name="content">Frame data: buffer</param>
        /// <param name="content_length">Frame data: buffer length</param>
        /// <param name="content_offset">Frame data: buffer offset</param>
        protected void WriteDraviniaFrame(WrittenFile writtenFile,
            FrameType type,
            DateTime timeStamp,
            byte[] content,
            int content_length,
            int content_offset)
        {
            WriteDraviniaFrame(writtenFile, type, timeStamp, content, content_length, content_offset, 0);
        }

        /// <summary>
        /// Write DRAVINIA video frame
        /// </summary>
        /// <param name="writtenFile">Target written file</param>
        /// <param name="type">Type of video frame</param>
        /// <param name="timeStamp">Frame timestamp</param>
        /// <param name="content">Frame data: buffer</param>
        /// <param name="content_length">Frame data: buffer length</param>
        /// <param name="content_offset">Frame data: buffer offset</param>
        protected void WriteDraviniaFrame(WrittenFile writtenFile,
            FrameType type,
            DateTime timeStamp,
            byte[] content,
            int content_length,
            int content_offset,
            short stream_num)
        {
            WriteDraviniaFrame(writtenFile, type, timeStamp, content, content_length, content_offset, stream_num, null);
        }

        /// <summary>
        /// Write DRAVINIA video frame
        /// </summary>
        /// <param name="writtenFile">Target written file</param>
        /// <param name="type">Type of video frame</param>
        /// <param name="timeStamp">Frame timestamp</param>
        /// <param name="content">Frame data: buffer</param>
        /// <param name="content_length">Frame data: buffer length</param>
        /// <param name="content_offset">Frame data: buffer offset</param>
        /// <param name="titleObjects">Title dataObjects of IAMCamera, Size etc... for showing on recorded video</param>
        protected void WriteDraviniaFrame(WrittenFile writtenFile,
            FrameType type,
            DateTime timeStamp,
            byte[] content,
            int content_length,
            int content_offset,
            short stream_num,
            object[] titleObjects)
        {
            try
            {
                // Serialisation failures are published and swallowed inside CreateTitleData. In
                // that case the frame is written with no title data and a title length of 0.
                byte[] titleBuffer = CreateTitleData(titleObjects);
                int titleLength = titleBuffer != null ? titleBuffer.Length : 0;

                // The header is built before the null-file check, so a frame with no open file
                // still fills the shared header buffer, even though it then returns without
                // writing anything.
                byte[] frameHeader = CreateDraviniaFrameHeader(type, content_length, stream_num, timeStamp, titleLength);

                if (writtenFile == null || writtenFile.file == null)
                {
                    return;
                }

                int writtenLength = 0;
                
                long posStart = 0;

                lock (writtenFile.file)
                {
                    FileStream fileStream = ((FileStream)writtenFile.file);
                   
                    // posStart is the offset where the frame header begins. It is passed to
                    // FrameAdded, which presumably uses it for the frame index.
                    posStart = fileStream.Position;
                    //WRITE FRAME HEADER
                    fileStream.Write(frameHeader, 0, frameHeader.Length);
                    writtenLength += frameHeader.Length;


                    //WRITE TITLE DATA
                    if (titleBuffer != null)
                    {
                        fileStream.Write(titleBuffer, 0, titleBuffer.Length);
                        writtenLength += titleBuffer.Length;
                    }


                    //WRITE FRAME DATA
                    fileStream.Write(content, content_offset, content_length);
                    writtenLength += content_length;

                    // Flushing after every frame keeps data on disk current for readers who open
                    // the file with FileShare.Read.
                    fileStream.Flush();
                }

                //File parameters changing inner accounting
                DraviniaFileParams draviniaFileParams = (DraviniaFileParams)writtenFile.fileParams;

                if (draviniaFileParams != null)
                {
                    // Only these four types count as video. DVR_AUDIO_SIGNED counts as audio, and
                    // any other type is left out of the totals.
                    if (type == FrameType.DVR_VIDEO_KEYFRAME ||
                        type == FrameType.DVR_AVC_I_FRAME ||
                        type == FrameType.DVR_VIDEO_FRAME ||
                        type == FrameType.DVR_AVC_B_FRAME 
                        )
                    {
                        videoFramesTotal++;
                    }
                    else if (type == FrameType.DVR_AUDIO_SIGNED)
                    {
                        audioFramesTotal++;
                    }

                    draviniaFileParams.FrameAdded(type, writtenLength, timeStamp, posStart, stream_num);
                }
            }
            catch (Exception exc)
            {
                // On failure, any type that is not video is counted as a bad audio frame,
                // including types the success path does not count at all.
                if (type == FrameType.DVR_VIDEO_KEYFRAME ||
                    type == FrameType.DVR_AVC_I_FRAME ||
                    type == FrameType.DVR_VIDEO_FRAME ||
                    type == FrameType.DVR_AVC_B_FRAME
                    )
                {
                    videoFramesBad++;
                }
                else
                {
                    audioFramesBad++;
                }
                // Rethrowing with "throw exc" resets the stack trace to this method.
                throw exc;
            }
        }

        /// <summary>
        /// Create DRAVINIA frame header
        /// </summary>
        /// <param name="frameType"></param>
        /// <param name="content_length"></param>
        /// <param name="stream_num"></param>
        /// <param name="timestamp"></param>
        /// <returns></returns>
        protected byte[] CreateDraviniaFrameHeader(FrameType frameType, int content_length, short stream_num, DateTime timestamp)
        {
            return CreateDraviniaFrameHeader(frameType, content_length, stream_num, timestamp, 0);
        }


        protected byte[] CreateDraviniaFrameHeader(FrameType frameType, int content_length, short stream_num, DateTime timestamp, int title_data_length)
        {
            DRAVINIA_FRAME_HEAD_STORE store = new DRAVINIA_FRAME_HEAD_STORE();

            // The reserve field is filled with a 25-byte array here. Marshal.SizeOf and
            // StructureToPtr need the array present, and for a fixed-size marshalled array its
            // length must match the declared size.
            store.reserve = new byte[25];

            store.timestamp = timestamp.ToBinary();
            store.frame_type = (short)frameType;
            store.content_legth = content_length;
            store.stream_num = stream_num;
            store.title_data_length = title_data_length;

            int len = Marshal.SizeOf(store);

            //Create title structure for the first time
            //... and only in first time 
            if (ptrFrameHead == IntPtr.Zero)
            {
                ptrFrameHead = Marshal.AllocHGlobal(len);
            }

            // The one unmanaged block is allocated on the first call and reused for every later
            // header. Its size is taken from the first header, which holds because every header is
            // the same struct type. The last argument true frees any nested data left in the block
            // by the previous header before the new one is written.
            Marshal.StructureToPtr(store, ptrFrameHead, true);

            // The array is created once and then reused. Its length always equals the struct size,
            // so the copy below fills it exactly.
            if (frameHeader == null)
            {
                frameHeader = new Byte[len];
            }
            Marshal.Copy(ptrFrameHead, frameHeader, 0, len);

            // The same array is returned on every call, so each call overwrites the bytes of the
            // previous header. A caller must write the result out before asking for the next
            // header. Two threads sharing one Recorder would corrupt each other's headers.
            return frameHeader;
        }

       
        /// <summary>
        /// Serrialize Title data objects to byte[]
        /// </summary>
        /// <param name="titleObjects"></param>
        /// <returns></returns>
        protected byte[] CreateTitleData(object[] titleObjects)
        {
            byte[] buffer = null;
            try
            {
                if (titleObjects != null)
                {
                    using (MemoryStream stream = new MemoryStream())
                    {
                        BinaryFormatter formatter = new BinaryFormatter();
                        for (int i = 0; i < titleObjects.Length; i++)
                        {
                            if (titleObjects[i] != null)
                            {
                                // The non-null objects are serialised one after another into a
                                // single stream, with nothing written in place of a null. A reader
                                // must deserialise them in the same order until the title length
                                // is used up.
                                formatter.Serialize(stream, titleObjects[i]);
                            }
                        }
                        // If titleObjects is empty or holds only nulls, the result is an empty
                        // array rather than null. It then gives a title length of 0 and writes
                        // zero bytes.
                        buffer = stream.ToArray();
                    }
                }
            }
            catch (Exception exc)
            {
                // If titleObjects is present and camera is null, this handler itself throws.
                ExceptionManager.Publish(new WriteTitleDataException(camera.conString, exc));
            }

            return buffer;
        }

        #endregion

        #endregion

        #region IDisposable Members


        /// <summary>
        /// Release unmanaged header buffers
        /// </summary>
        public virtual void Dispose()
        {
            // Both unmanaged blocks are freed here. They are allocated again lazily if headers are
            // built after Dispose.
            if (ptrFrameHead != IntPtr.Zero)
            {
                try
                {
                    Marshal.FreeHGlobal(ptrFrameHead);
                }
                catch { }
                finally
                {
                    ptrFrameHead = IntPtr.Zero;
                }
            }
            if (ptrEndFileHead != IntPtr.Zero)
            {
                try
                {
                    Marshal.FreeHGlobal(ptrEndFileHead);
                }
                catch { }
                finally
                {
                    ptrEndFileHead = IntPtr.Zero;
                }
            }
        }

        #endregion
    }
}
