/*
 * Declares the exception types of this namespace. Each one formats a single ErrorMessages template
 * and passes the text, with an inner exception where one is given, to DifferentPublishException.
 * Every type repeats the protected SerializationInfo constructor that a [Serializable] exception
 * needs in order to be read back after serialization.
 */
using System;
using System.Runtime.Serialization;
using Peldatro.DifferentPublishExceptions;
using VideoSource;

namespace Peldatro.RecordFileStream
{
    [Serializable]
    public class FileCloseException : DifferentPublishException
    {
        /// <summary>
        /// The file name goes into the template, and inner keeps the original close failure as
        /// InnerException.
        /// </summary>
        public FileCloseException(string fileName, Exception inner) : base(string.Format(ErrorMessages.FileCloseException, fileName), inner) { }
        /// <summary>
        /// This restores the message and inner exception from SerializationInfo through the base
        /// class; without it, a serialized instance cannot be deserialized.
        /// </summary>
        protected FileCloseException(SerializationInfo info, StreamingContext context) : base(info, context) { }
    }

    [Serializable]
    public class FileDeleteSubscribersProcessingException : DifferentPublishException
    {
        public FileDeleteSubscribersProcessingException(string fileName, Exception inner) : base(string.Format(ErrorMessages.FileDeleteSubscribersProcessingException, fileName), inner) { }
        protected FileDeleteSubscribersProcessingException(SerializationInfo info, StreamingContext context) : base(info, context) { }
    }

    [Serializable]
    public class FileHeadReadException : DifferentPublishException
    {
        public FileHeadReadException(string fileName) : base(string.Format(ErrorMessages.FileHeadReadException, fileName)) { }
        protected FileHeadReadException(SerializationInfo info, StreamingContext context) : base(info, context) { }
    }

    [Serializable]
    public class FileMissingException : DifferentPublishException
    {
        /// <summary>
        /// The name is kept only in the message text; no inner exception is attached.
        /// </summary>
        public FileMissingException(string fileName) : base(string.Format(ErrorMessages.FileMissingException, fileName)) { }
        protected FileMissingException(SerializationInfo info, StreamingContext context) : base(info, context) { }
    }

    [Serializable]
    public class FileNameByTimeException : DifferentPublishException
    {
        /// <summary>
        /// time is rendered by whatever format item the template gives it, under the current
        /// culture.
        /// </summary>
        public FileNameByTimeException(DateTime time, Exception inner) : base(string.Format(ErrorMessages.FileNameByTimeException, "", "", time), inner) { }
        protected FileNameByTimeException(SerializationInfo info, StreamingContext context) : base(info, context) { }
    }

    [Serializable]
    public class FileOpeningException : DifferentPublishException
    {
        public FileOpeningException(string fileName) : base(string.Format(ErrorMessages.FileOpeningException, fileName)) { }
        public FileOpeningException(string fileName, Exception inner) : base(string.Format(ErrorMessages.FileOpeningException, fileName), inner) { }
        /// <summary>
        /// publishVariant is a field of DifferentPublishException. This overload and the next set
        /// it after the base constructor has run; the other overloads leave it as the base
        /// constructor set it.
        /// </summary>
        public FileOpeningException(string fileName, PublishVariants publishVariants) : base(string.Format(ErrorMessages.FileOpeningException, fileName)) { publishVariant = publishVariants; }
        public FileOpeningException(string fileName, PublishVariants publishVariants, Exception inner) : base(string.Format(ErrorMessages.FileOpeningException, fileName), inner) { publishVariant = publishVariants; }
        protected FileOpeningException(SerializationInfo info, StreamingContext context) : base(info, context) { }
    }

    [Serializable]
    public class FileStartPlaySubscribersProcessingException : DifferentPublishException
    {
        public FileStartPlaySubscribersProcessingException(string fileName, Exception inner) : base(string.Format(ErrorMessages.FileStartPlaySubscribersProcessingException, fileName), inner) { }
        protected FileStartPlaySubscribersProcessingException(SerializationInfo info, StreamingContext context) : base(info, context) { }
    }

    [Serializable]
    public class FilesByPlaylistLoadingException : DifferentPublishException
    {
        public FilesByPlaylistLoadingException(string playList, Exception inner) : base(string.Format(ErrorMessages.FilesByPlaylistLoadingException, playList), inner) { }
        protected FilesByPlaylistLoadingException(SerializationInfo info, StreamingContext context) : base(info, context) { }
    }

    [Serializable]
    public class FrameStatisticObtainingException : DifferentPublishException
    {
        public FrameStatisticObtainingException(string fileName, Exception inner) : base(string.Format(ErrorMessages.FrameStatisticObtainingException, fileName), inner) { }
        protected FrameStatisticObtainingException(SerializationInfo info, StreamingContext context) : base(info, context) { }
    }

    [Serializable]
    public class FrameStatisticUpdateException : DifferentPublishException
    {
        public FrameStatisticUpdateException(string ip, string fileName, Exception inner) : base(string.Format(ErrorMessages.FrameStatisticUpdateException, fileName), inner) { }
        protected FrameStatisticUpdateException(SerializationInfo info, StreamingContext context) : base(info, context) { }
    }

    [Serializable]
    public class FrameStreamDisposeException : DifferentPublishException
    {
        public FrameStreamDisposeException(string frameStreamType, string fileName, Exception inner) : base(string.Format(ErrorMessages.FrameStreamDisposeException, fileName), inner) { }
        protected FrameStreamDisposeException(SerializationInfo info, StreamingContext context) : base(info, context) { }
    }

    [Serializable]
    public class FrameStreamException : DifferentPublishException
    {
        public FrameStreamException(string fileName, Exception inner) : base(string.Format(ErrorMessages.FrameStreamException, fileName), inner) { }
        protected FrameStreamException(SerializationInfo info, StreamingContext context) : base(info, context) { }
    }

    [Serializable]
    public class FrameStreamMetadataCreateException : DifferentPublishException
    {
        public FrameStreamMetadataCreateException(string container, Exception inner) : base(string.Format(ErrorMessages.FrameStreamMetadataCreateException, container), inner) { }
        protected FrameStreamMetadataCreateException(SerializationInfo info, StreamingContext context) : base(info, context) { }
    }

    [Serializable]
    public class FrameStreamMetadataParsingException : DifferentPublishException
    {
        public FrameStreamMetadataParsingException(string container, Exception inner) : base(string.Format(ErrorMessages.FrameStreamMetadataParsingException, container), inner) { }
        protected FrameStreamMetadataParsingException(SerializationInfo info, StreamingContext context) : base(info, context) { }
    }

    [Serializable]
    public class FramerateDeterminationException : DifferentPublishException
    {
        public FramerateDeterminationException(string fileName, Exception inner) : base(string.Format(ErrorMessages.FramerateDeterminationException, fileName), inner) { }
        protected FramerateDeterminationException(SerializationInfo info, StreamingContext context) : base(info, context) { }
    }

    [Serializable]
    public class GetFreeFolderSpaceException : DifferentPublishException
    {
        public GetFreeFolderSpaceException(string path, Exception inner) : base(string.Format(ErrorMessages.GetFreeFolderSpaceException, path), inner) { }
        protected GetFreeFolderSpaceException(SerializationInfo info, StreamingContext context) : base(info, context) { }
    }

    [Serializable]
    public class GetVideoStreamDurationException : DifferentPublishException
    {
        public GetVideoStreamDurationException(string fileName) : base(string.Format(ErrorMessages.GetVideoStreamDurationException, fileName)) { }
        protected GetVideoStreamDurationException(SerializationInfo info, StreamingContext context) : base(info, context) { }
    }

    [Serializable]
    public class GopGroupCalculationException : DifferentPublishException
    {
        public GopGroupCalculationException(string fileName, Exception inner) : base(string.Format(ErrorMessages.GopGroupCalculationException, fileName), inner) { }
        protected GopGroupCalculationException(SerializationInfo info, StreamingContext context) : base(info, context) { }
    }

    [Serializable]
    public class LocalCopyFileException : DifferentPublishException
    {
        public LocalCopyFileException(string fileName, string frameStreamType, Exception inner) : base(string.Format(ErrorMessages.LocalCopyFileException, fileName), inner) { }
        protected LocalCopyFileException(SerializationInfo info, StreamingContext context) : base(info, context) { }
    }

    [Serializable]
    public class MP4AtomCreateException : DifferentPublishException
    {
        public MP4AtomCreateException(string atom, Exception inner) : base(string.Format(ErrorMessages.MP4AtomCreateException, atom), inner) { }
        protected MP4AtomCreateException(SerializationInfo info, StreamingContext context) : base(info, context) { }
    }

    [Serializable]
    public class MP4AtomHeadReadException : DifferentPublishException
    {
        /// <summary>
        /// string.Format with no arguments still parses the template: doubled braces become single
        /// ones, and any numbered placeholder throws FormatException.
        /// </summary>
        public MP4AtomHeadReadException() : base(string.Format(ErrorMessages.MP4AtomHeadReadException)) { }
        protected MP4AtomHeadReadException(SerializationInfo info, StreamingContext context) : base(info, context) { }
    }

    [Serializable]
    public class MP4SubatomParsingException : DifferentPublishException
    {
        public MP4SubatomParsingException(string atom, string id, string streamName, Exception inner) : base(string.Format(ErrorMessages.MP4SubatomParsingException, atom), inner) { }
        protected MP4SubatomParsingException(SerializationInfo info, StreamingContext context) : base(info, context) { }
    }

    [Serializable]
    public class NearIntraFrameFindException : DifferentPublishException
    {
        public NearIntraFrameFindException(DateTime time, Exception inner) : base(string.Format(ErrorMessages.NearIntraFrameFindException, "", time), inner) { }
        protected NearIntraFrameFindException(SerializationInfo info, StreamingContext context) : base(info, context) { }
    }

    [Serializable]
    public class NotEnoughBufferLengthException : DifferentPublishException
    {
        /// <summary>
        /// bufferLength fills slot 0 of the template and requiredLength slot 1.
        /// </summary>
        public NotEnoughBufferLengthException(int bufferLength, int requiredLength) : base(string.Format(ErrorMessages.NotEnoughBufferLengthException, bufferLength, requiredLength)) { }
        protected NotEnoughBufferLengthException(SerializationInfo info, StreamingContext context) : base(info, context) { }
    }

    [Serializable]
    public class NotEnoughFreeFolderSpaceException : DifferentPublishException
    {
        /// <summary>
        /// Slots 0 to 2 receive the path, the free byte count and the required byte count, with the
        /// counts formatted under the current culture.
        /// </summary>
        public NotEnoughFreeFolderSpaceException(string path, long freeSpace, long requiredSpace) : base(string.Format(ErrorMessages.NotEnoughFreeFolderSpaceException, path, freeSpace, requiredSpace)) { }
        protected NotEnoughFreeFolderSpaceException(SerializationInfo info, StreamingContext context) : base(info, context) { }
    }

    [Serializable]
    public class OnFrameRepairSubscriberException : DifferentPublishException
    {
        public OnFrameRepairSubscriberException(string fileName, Exception inner) : base(string.Format(ErrorMessages.OnFrameRepairSubscriberException, fileName), inner) { }
        protected OnFrameRepairSubscriberException(SerializationInfo info, StreamingContext context) : base(info, context) { }
    }

    [Serializable]
    public class OnLoadCompleteSubscriberException : DifferentPublishException
    {
        public OnLoadCompleteSubscriberException(string fileName, Exception inner) : base(string.Format(ErrorMessages.OnLoadCompleteSubscriberException, fileName), inner) { }
        protected OnLoadCompleteSubscriberException(SerializationInfo info, StreamingContext context) : base(info, context) { }
    }

    [Serializable]
    public class OpenFileTimeoutException : DifferentPublishException
    {
        public OpenFileTimeoutException(string fileName) : base(string.Format(ErrorMessages.OpenFileTimeoutException, fileName)) { }
        public OpenFileTimeoutException(string fileName, Exception inner) : base(string.Format(ErrorMessages.OpenFileTimeoutException, fileName), inner) { }
        protected OpenFileTimeoutException(SerializationInfo info, StreamingContext context) : base(info, context) { }
    }

    [Serializable]
    public class PlaylistAutoRefreshException : DifferentPublishException
    {
        public PlaylistAutoRefreshException(string playList, Exception inner) : base(string.Format(ErrorMessages.PlaylistAutoRefreshException, playList), inner) { }
        protected PlaylistAutoRefreshException(SerializationInfo info, StreamingContext context) : base(info, context) { }
    }

    [Serializable]
    public class PlaylistLoadException : DifferentPublishException
    {
        public PlaylistLoadException(string playList) : base(string.Format(ErrorMessages.PlaylistLoadException, playList)) { }
        protected PlaylistLoadException(SerializationInfo info, StreamingContext context) : base(info, context) { }
    }

    [Serializable]
    public class ReadMetaDataException : DifferentPublishException
    {
        public ReadMetaDataException(string fileName, Exception inner) : base(string.Format(ErrorMessages.ReadMetaDataException, fileName), inner) { }
        protected ReadMetaDataException(SerializationInfo info, StreamingContext context) : base(info, context) { }
    }

    [Serializable]
    public class ReadingNextFrameException : DifferentPublishException
    {
        public ReadingNextFrameException(string ip, string fileName, Exception inner) : base(string.Format(ErrorMessages.ReadingNextFrameException, fileName, "", ""), inner) { }
        protected ReadingNextFrameException(SerializationInfo info, StreamingContext context) : base(info, context) { }
    }

    [Serializable]
    public class RepairFileException : DifferentPublishException
    {
        public RepairFileException(string fileName, Exception inner) : base(string.Format(ErrorMessages.RepairFileException, fileName), inner) { }
        protected RepairFileException(SerializationInfo info, StreamingContext context) : base(info, context) { }
    }

    [Serializable]
    public class SeekTimeInFrameStreamException : DifferentPublishException
    {
        public SeekTimeInFrameStreamException(string ip, string fileName, Exception inner) : base(string.Format(ErrorMessages.SeekTimeInFrameStreamException, "", fileName), inner) { }
        protected SeekTimeInFrameStreamException(SerializationInfo info, StreamingContext context) : base(info, context) { }
    }

    [Serializable]
    public class SnapshotLoadException : DifferentPublishException
    {
        public SnapshotLoadException(string fileName, Exception inner) : base(string.Format(ErrorMessages.SnapshotLoadException, fileName, ""), inner) { }
        protected SnapshotLoadException(SerializationInfo info, StreamingContext context) : base(info, context) { }
    }

    [Serializable]
    public class SourceNameParseException : DifferentPublishException
    {
        /// <summary>
        /// The two public overloads differ only in whether the parse failure is attached as the
        /// inner exception.
        /// </summary>
        public SourceNameParseException(string sourceName) : base(string.Format(ErrorMessages.SourceNameParseException, sourceName)) { }
        public SourceNameParseException(string sourceName, Exception inner) : base(string.Format(ErrorMessages.SourceNameParseException, sourceName), inner) { }
        protected SourceNameParseException(SerializationInfo info, StreamingContext context) : base(info, context) { }
    }

    [Serializable]
    public class StreamForwardOpenException : DifferentPublishException
    {
        /// <summary>
        /// As with the template above, no arguments are given, so inner is the only detail
        /// attached.
        /// </summary>
        public StreamForwardOpenException(Exception inner) : base(string.Format(ErrorMessages.StreamForwardOpenException), inner) { }
        protected StreamForwardOpenException(SerializationInfo info, StreamingContext context) : base(info, context) { }
    }

    [Serializable]
    public class StreamInfoNotFoundException : DifferentPublishException
    {
        public StreamInfoNotFoundException(string fileName) : base(string.Format(ErrorMessages.StreamInfoNotFoundException, fileName)) { }
        protected StreamInfoNotFoundException(SerializationInfo info, StreamingContext context) : base(info, context) { }
    }

    [Serializable]
    public class TmpFileCopyDeleteException : DifferentPublishException
    {
        public TmpFileCopyDeleteException(string fileName, string frameStreamType, Exception inner) : base(string.Format(ErrorMessages.TmpFileCopyDeleteException, fileName), inner) { }
        protected TmpFileCopyDeleteException(SerializationInfo info, StreamingContext context) : base(info, context) { }
    }

    [Serializable]
    public class TmpFileCopyDeleteTimeoutException : DifferentPublishException
    {
        /// <summary>
        /// fileName fills slot 0 of the template and frameStreamType slot 1.
        /// </summary>
        public TmpFileCopyDeleteTimeoutException(string fileName, string frameStreamType) : base(string.Format(ErrorMessages.TmpFileCopyDeleteTimeoutException, fileName, frameStreamType)) { }
        protected TmpFileCopyDeleteTimeoutException(SerializationInfo info, StreamingContext context) : base(info, context) { }
    }

    [Serializable]
    public class TmpFileStreamOpenException : DifferentPublishException
    {
        public TmpFileStreamOpenException(string fileName, string frameStreamType) : base(string.Format(ErrorMessages.TmpFileStreamOpenException, fileName)) { }
        public TmpFileStreamOpenException(string fileName, string frameStreamType, Exception inner) : base(string.Format(ErrorMessages.TmpFileStreamOpenException, fileName), inner) { }
        protected TmpFileStreamOpenException(SerializationInfo info, StreamingContext context) : base(info, context) { }
    }

    [Serializable]
    public class TmpFileStreamReadException : DifferentPublishException
    {
        /// <summary>
        /// totalBytes fills slot 0 of the template and fileName slot 1.
        /// </summary>
        public TmpFileStreamReadException(string fileName, string frameStreamType, long readBytes, long totalBytes, Exception inner) : base(string.Format(ErrorMessages.TmpFileStreamReadException, totalBytes, fileName), inner) { }
        protected TmpFileStreamReadException(SerializationInfo info, StreamingContext context) : base(info, context) { }
    }

    [Serializable]
    public class UnexpectedChunkSizeException : DifferentPublishException
    {
        /// <summary>
        /// fourCC, size and expectedSize fill slots 0, 1 and 2 of the template.
        /// </summary>
        public UnexpectedChunkSizeException(string fourCC, int size, int expectedSize) : base(string.Format(ErrorMessages.UnexpectedChunkSizeException, fourCC, size, expectedSize)) { }
        protected UnexpectedChunkSizeException(SerializationInfo info, StreamingContext context) : base(info, context) { }
    }

    [Serializable]
    public class UnexpectedESDescriptorException : DifferentPublishException
    {
        /// <summary>
        /// tag is formatted as a decimal integer under the current culture.
        /// </summary>
        public UnexpectedESDescriptorException(int tag) : base(string.Format(ErrorMessages.UnexpectedESDescriptorException, tag)) { }
        protected UnexpectedESDescriptorException(SerializationInfo info, StreamingContext context) : base(info, context) { }
    }

    [Serializable]
    public class UnknownContainerTypeException : DifferentPublishException
    {
        /// <summary>
        /// The extension fills slot 0, and slot 1 always receives the text "SourceStream".
        /// </summary>
        public UnknownContainerTypeException(string extension) : base(string.Format(ErrorMessages.UnknownContainerTypeException, extension, "SourceStream")) { }
        protected UnknownContainerTypeException(SerializationInfo info, StreamingContext context) : base(info, context) { }
    }

    [Serializable]
    public class UnknownPlaylistNameException : DifferentPublishException
    {
        public UnknownPlaylistNameException() : base(string.Format(ErrorMessages.UnknownPlaylistNameException, "")) { }
        protected UnknownPlaylistNameException(SerializationInfo info, StreamingContext context) : base(info, context) { }
    }

    [Serializable]
    public class UnknownRequestTypeException : DifferentPublishException
    {
        /// <summary>
        /// requestType is rendered through Type.ToString, which gives the type's full name.
        /// </summary>
        public UnknownRequestTypeException(Type requestType, string fileName) : base(string.Format(ErrorMessages.UnknownRequestTypeException, requestType)) { }
        protected UnknownRequestTypeException(SerializationInfo info, StreamingContext context) : base(info, context) { }
    }

    [Serializable]
    public class UnsupportedStreamFormatException : DifferentPublishException
    {
        /// <summary>
        /// format is rendered through its ToString.
        /// </summary>
        public UnsupportedStreamFormatException(StreamFormat format) : base(string.Format(ErrorMessages.UnsupportedStreamFormatException, format)) { }
        protected UnsupportedStreamFormatException(SerializationInfo info, StreamingContext context) : base(info, context) { }
    }
}
