/*
 * Defines the recorder module's exception types. Each one builds its message by formatting a
 * template from ErrorMessages with the details of the failure: camera connection, folder, file,
 * database name or task counts. Most also offer an overload that wraps an inner exception. Most
 * derive from BaseApplicationException of the Exception Management Application Block. A few derive
 * from DifferentPublishException, and some of those set publishVariant to PublishVariants.Informer
 * after the base constructor runs. Every type is marked Serializable and declares no fields of its
 * own, so any state lives in the base classes.
 */
using System;
using System.Windows.Forms;
using VideoSource;
using ControlInterface;
using Peldatro.DifferentPublishExceptions;

namespace SelteVan
{
    /// <summary>
    /// Raised for a camera connection whose recording session failed to shut down. Both public
    /// constructors read connParams.ip with no null check, so callers must pass a non-null
    /// ConString. A null argument throws NullReferenceException while the base-constructor argument
    /// is evaluated, and this exception is never created.
    /// </summary>
    [Serializable]
    public class RecordingSessionForCameraShutdownException : Microsoft.ApplicationBlocks.ExceptionManagement.BaseApplicationException
    {
        public RecordingSessionForCameraShutdownException(ConString connParams)
            : base(String.Format(ErrorMessages.RecordingSessionForCameraShutdownException, connParams.ip))
        { }
        public RecordingSessionForCameraShutdownException(ConString connParams, Exception inner)
            : base(String.Format(ErrorMessages.RecordingSessionForCameraShutdownException, connParams.ip), inner)
        { }
        /// <summary>
        /// Deserialization constructor, needed by a Serializable exception so the runtime formatter
        /// can rebuild it, for example across a remoting or application-domain boundary. It only
        /// forwards to the base because the type adds no fields. Every class below repeats this
        /// pattern.
        /// </summary>
        protected RecordingSessionForCameraShutdownException(System.Runtime.Serialization.SerializationInfo info, System.Runtime.Serialization.StreamingContext context) : base(info, context) { }
    }
    /// <summary>
    /// Scoped to one record folder of a camera's session. The template receives folder as {0} and
    /// the camera ip as {1}, so that order must match the placeholders in ErrorMessages. connParams
    /// must be non-null here, as in the shutdown exception above.
    /// </summary>
    [Serializable]
    public class RecordingSessionForRecordDirectoryInitException : Microsoft.ApplicationBlocks.ExceptionManagement.BaseApplicationException
    {
        public RecordingSessionForRecordDirectoryInitException(ConString connParams, string folder)
            : base(String.Format(ErrorMessages.RecordingSessionForRecordDirectoryInitException, folder, connParams.ip))
        { }
        public RecordingSessionForRecordDirectoryInitException(ConString connParams, string folder, Exception inner)
            : base(String.Format(ErrorMessages.RecordingSessionForRecordDirectoryInitException, folder, connParams.ip), inner)
        { }
        protected RecordingSessionForRecordDirectoryInitException(System.Runtime.Serialization.SerializationInfo info, System.Runtime.Serialization.StreamingContext context) : base(info, context) { }
    }
    /// <summary>
    /// Uses the same argument layout as its init counterpart, with folder first and camera ip
    /// second, for a record directory that failed to stop. A null connParams again fails inside the
    /// constructor call rather than producing this exception.
    /// </summary>
    [Serializable]
    public class RecordingSessionForRecordDirectoryShutdownException : Microsoft.ApplicationBlocks.ExceptionManagement.BaseApplicationException
    {
        public RecordingSessionForRecordDirectoryShutdownException(ConString connParams, string folder)
            : base(String.Format(ErrorMessages.RecordingSessionForRecordDirectoryShutdownException, folder, connParams.ip))
        { }
        public RecordingSessionForRecordDirectoryShutdownException(ConString connParams, string folder, Exception inner)
            : base(String.Format(ErrorMessages.RecordingSessionForRecordDirectoryShutdownException, folder, connParams.ip), inner)
        { }
        protected RecordingSessionForRecordDirectoryShutdownException(System.Runtime.Serialization.SerializationInfo info, System.Runtime.Serialization.StreamingContext context) : base(info, context) { }
    }
    /// <summary>
    /// Carries only the fixed ErrorMessages text for a failed session start. Any detail about the
    /// cause has to travel in the optional inner exception.
    /// </summary>
    [Serializable]
    public class RecordingSessionInitException : Microsoft.ApplicationBlocks.ExceptionManagement.BaseApplicationException
    {
        public RecordingSessionInitException()
            : base(ErrorMessages.RecordingSessionInitException)
        { }
        public RecordingSessionInitException(Exception inner)
            : base(ErrorMessages.RecordingSessionInitException, inner)
        { }
        protected RecordingSessionInitException(System.Runtime.Serialization.SerializationInfo info, System.Runtime.Serialization.StreamingContext context) : base(info, context) { }
    }
    /// <summary>
    /// dbName is the only format argument and fills {0}. Because String.Format renders a null
    /// argument as an empty string, a null dbName still yields a message, just without the name.
    /// </summary>
    [Serializable]
    public class RecordingStartRegistrationException : Microsoft.ApplicationBlocks.ExceptionManagement.BaseApplicationException
    {
        public RecordingStartRegistrationException(string dbName)
            : base(String.Format(ErrorMessages.RecordingStartRegistrationException, dbName))
        { }
        public RecordingStartRegistrationException(string dbName, Exception inner)
            : base(String.Format(ErrorMessages.RecordingStartRegistrationException, dbName), inner)
        { }
        protected RecordingStartRegistrationException(System.Runtime.Serialization.SerializationInfo info, System.Runtime.Serialization.StreamingContext context) : base(info, context) { }
    }
    /// <summary>
    /// Fixed-text exception with no format arguments. The parameterless and inner-exception
    /// constructors differ only in whether a cause is attached.
    /// </summary>
    [Serializable]
    public class RecordServerImpossibleExecutionWithoutVideoFileManagerException : Microsoft.ApplicationBlocks.ExceptionManagement.BaseApplicationException
    {
        public RecordServerImpossibleExecutionWithoutVideoFileManagerException()
            : base(ErrorMessages.RecordServerImpossibleExecutionWithoutVideoFileManagerException)
        { }
        public RecordServerImpossibleExecutionWithoutVideoFileManagerException(Exception inner)
            : base(ErrorMessages.RecordServerImpossibleExecutionWithoutVideoFileManagerException, inner)
        { }
        protected RecordServerImpossibleExecutionWithoutVideoFileManagerException(System.Runtime.Serialization.SerializationInfo info, System.Runtime.Serialization.StreamingContext context) : base(info, context) { }
    }
    /// <summary>
    /// Fixed-text exception like the one above. Use the inner-exception overload to keep the
    /// underlying connection or lookup failure visible.
    /// </summary>
    [Serializable]
    public class RecordServerNotAvailableException : Microsoft.ApplicationBlocks.ExceptionManagement.BaseApplicationException
    {
        public RecordServerNotAvailableException()
            : base(ErrorMessages.RecordServerNotAvailableException)
        { }
        public RecordServerNotAvailableException(Exception inner)
            : base(ErrorMessages.RecordServerNotAvailableException, inner)
        { }
        protected RecordServerNotAvailableException(System.Runtime.Serialization.SerializationInfo info, System.Runtime.Serialization.StreamingContext context) : base(info, context) { }
    }
    /// <summary>
    /// Unlike the session exceptions above, this one is null-safe: a null connParams or a null ip
    /// both give an empty string as {0}. It can therefore be built even when no connection
    /// parameters have been assigned yet.
    /// </summary>
    [Serializable]
    public class RmdSheduleTimerElapsedException : Microsoft.ApplicationBlocks.ExceptionManagement.BaseApplicationException
    {
        public RmdSheduleTimerElapsedException(ConString connParams)
            : base(string.Format(ErrorMessages.RmdSheduleTimerElapsedException, connParams != null && connParams.ip != null ? connParams.ip : ""))
        { }
        public RmdSheduleTimerElapsedException(ConString connParams, Exception inner)
            : base(string.Format(ErrorMessages.RmdSheduleTimerElapsedException, connParams != null && connParams.ip != null ? connParams.ip : ""), inner)
        { }
        protected RmdSheduleTimerElapsedException(System.Runtime.Serialization.SerializationInfo info, System.Runtime.Serialization.StreamingContext context) : base(info, context) { }
    }
    /// <summary>
    /// Fixed-text exception used as the general self-check failure. Specific self-check problems
    /// have their own types below that carry camera and folder details.
    /// </summary>
    [Serializable]
    public class SelfCheckException : Microsoft.ApplicationBlocks.ExceptionManagement.BaseApplicationException
    {
        public SelfCheckException()
            : base(ErrorMessages.SelfCheckException)
        { }
        public SelfCheckException(Exception inner)
            : base(ErrorMessages.SelfCheckException, inner)
        { }
        protected SelfCheckException(System.Runtime.Serialization.SerializationInfo info, System.Runtime.Serialization.StreamingContext context) : base(info, context) { }
    }
    [Serializable]
    public class SelfCheckCameraTaskMissingException : Microsoft.ApplicationBlocks.ExceptionManagement.BaseApplicationException
    {
        public SelfCheckCameraTaskMissingException(string ip, int port, int channel)
            : base(String.Format(ErrorMessages.SelfCheckCameraTaskMissingException, ip, port, channel))
        { }
        public SelfCheckCameraTaskMissingException(string ip, int port, int channel, Exception inner)
            : base(String.Format(ErrorMessages.SelfCheckCameraTaskMissingException, ip, port, channel), inner)
        { }
        protected SelfCheckCameraTaskMissingException(System.Runtime.Serialization.SerializationInfo info, System.Runtime.Serialization.StreamingContext context) : base(info, context) { }
    }
    /// <summary>
    /// Adds folder as a fourth argument ({3}) after ip, port and channel. This lets the message
    /// point at both the camera and the directory the record was found in.
    /// </summary>
    [Serializable]
    public class SelfCheckIllegalRecordException : Microsoft.ApplicationBlocks.ExceptionManagement.BaseApplicationException
    {
        public SelfCheckIllegalRecordException(string ip, int port, int channel, string folder)
            : base(String.Format(ErrorMessages.SelfCheckIllegalRecordException, ip, port, channel, folder))
        { }
        public SelfCheckIllegalRecordException(string ip, int port, int channel, string folder, Exception inner)
            : base(String.Format(ErrorMessages.SelfCheckIllegalRecordException, ip, port, channel, folder), inner)
        { }
        protected SelfCheckIllegalRecordException(System.Runtime.Serialization.SerializationInfo info, System.Runtime.Serialization.StreamingContext context) : base(info, context) { }
    }
    /// <summary>
    /// Fixed-text exception with no arguments. It takes no camera or folder details, only an
    /// optional inner exception.
    /// </summary>
    [Serializable]
    public class SelfCheckLoggerMissingException : Microsoft.ApplicationBlocks.ExceptionManagement.BaseApplicationException
    {
        public SelfCheckLoggerMissingException()
            : base(ErrorMessages.SelfCheckLoggerMissingException)
        { }
        public SelfCheckLoggerMissingException(Exception inner)
            : base(ErrorMessages.SelfCheckLoggerMissingException, inner)
        { }
        protected SelfCheckLoggerMissingException(System.Runtime.Serialization.SerializationInfo info, System.Runtime.Serialization.StreamingContext context) : base(info, context) { }
    }
    /// <summary>
    /// Takes the same four values as the other folder-level self-check exceptions: ip {0}, port
    /// {1}, channel {2}, folder {3}. Only the type, not the arguments, distinguishes it from its
    /// neighbours.
    /// </summary>
    [Serializable]
    public class SelfCheckPermanentRecordingNotExecutedException : Microsoft.ApplicationBlocks.ExceptionManagement.BaseApplicationException
    {
        public SelfCheckPermanentRecordingNotExecutedException(string ip, int port, int channel, string folder)
            : base(String.Format(ErrorMessages.SelfCheckRecordDirectoryTaskMissingException, ip, port, channel, folder))
        { }
        public SelfCheckPermanentRecordingNotExecutedException(string ip, int port, int channel, string folder, Exception inner)
            : base(String.Format(ErrorMessages.SelfCheckRecordDirectoryTaskMissingException, ip, port, channel, folder), inner)
        { }
        protected SelfCheckPermanentRecordingNotExecutedException(System.Runtime.Serialization.SerializationInfo info, System.Runtime.Serialization.StreamingContext context) : base(info, context) { }
    }
    /// <summary>
    /// Same four-argument layout (ip, port, channel, folder) for a schedule-driven recording the
    /// self-check found not running.
    /// </summary>
    [Serializable]
    public class SelfCheckRecordingByScheduleNotExecutedException : Microsoft.ApplicationBlocks.ExceptionManagement.BaseApplicationException
    {
        public SelfCheckRecordingByScheduleNotExecutedException(string ip, int port, int channel, string folder)
            : base(String.Format(ErrorMessages.SelfCheckRecordingByScheduleNotExecutedException, ip, port, channel, folder))
        { }
        public SelfCheckRecordingByScheduleNotExecutedException(string ip, int port, int channel, string folder, Exception inner)
            : base(String.Format(ErrorMessages.SelfCheckRecordingByScheduleNotExecutedException, ip, port, channel, folder), inner)
        { }
        protected SelfCheckRecordingByScheduleNotExecutedException(System.Runtime.Serialization.SerializationInfo info, System.Runtime.Serialization.StreamingContext context) : base(info, context) { }
    }
    /// <summary>
    /// Same four-argument layout again, here for a record-directory task absent from the camera's
    /// task list.
    /// </summary>
    [Serializable]
    public class SelfCheckRecordDirectoryTaskMissingException : Microsoft.ApplicationBlocks.ExceptionManagement.BaseApplicationException
    {
        public SelfCheckRecordDirectoryTaskMissingException(string ip, int port, int channel, string folder)
            : base(String.Format(ErrorMessages.SelfCheckRecordDirectoryTaskMissingException, ip, port, channel, folder))
        { }
        public SelfCheckRecordDirectoryTaskMissingException(string ip, int port, int channel, string folder, Exception inner)
            : base(String.Format(ErrorMessages.SelfCheckRecordDirectoryTaskMissingException, ip, port, channel, folder), inner)
        { }
        protected SelfCheckRecordDirectoryTaskMissingException(System.Runtime.Serialization.SerializationInfo info, System.Runtime.Serialization.StreamingContext context) : base(info, context) { }
    }
    /// <summary>
    /// Fixed-text exception for the self-check when no record server is available. It carries no
    /// arguments.
    /// </summary>
    [Serializable]
    public class SelfCheckRecordServerMissingException : Microsoft.ApplicationBlocks.ExceptionManagement.BaseApplicationException
    {
        public SelfCheckRecordServerMissingException()
            : base(ErrorMessages.SelfCheckRecordServerMissingException)
        { }
        public SelfCheckRecordServerMissingException(Exception inner)
            : base(ErrorMessages.SelfCheckRecordServerMissingException, inner)
        { }
        protected SelfCheckRecordServerMissingException(System.Runtime.Serialization.SerializationInfo info, System.Runtime.Serialization.StreamingContext context) : base(info, context) { }
    }
    /// <summary>
    /// setTaskCout fills {0} and usedTaskCount fills {1}. For example, (8, 6) reports eight
    /// configured tasks against six in use, so swapping the arguments would invert the comparison
    /// in the message.
    /// </summary>
    [Serializable]
    public class SelfCheckTaskListCountException : Microsoft.ApplicationBlocks.ExceptionManagement.BaseApplicationException
    {
        public SelfCheckTaskListCountException(int setTaskCout, int usedTaskCount)
            : base(String.Format(ErrorMessages.SelfCheckTaskListCountException, setTaskCout, usedTaskCount))
        { }
        public SelfCheckTaskListCountException(int setTaskCout, int usedTaskCount, Exception inner)
            : base(String.Format(ErrorMessages.SelfCheckTaskListCountException, setTaskCout, usedTaskCount), inner)
        { }
        protected SelfCheckTaskListCountException(System.Runtime.Serialization.SerializationInfo info, System.Runtime.Serialization.StreamingContext context) : base(info, context) { }
    }
    /// <summary>
    /// Fixed-text self-check variant of the timeout exception further down. It is a separate type
    /// so callers can catch the self-check case on its own.
    /// </summary>
    [Serializable]
    public class SelfCheckTimeoutPreviousOperationWaitingException : Microsoft.ApplicationBlocks.ExceptionManagement.BaseApplicationException
    {
        public SelfCheckTimeoutPreviousOperationWaitingException()
            : base(ErrorMessages.SelfCheckTimeoutPreviousOperationWaitingException)
        { }
        public SelfCheckTimeoutPreviousOperationWaitingException(Exception inner)
            : base(ErrorMessages.SelfCheckTimeoutPreviousOperationWaitingException, inner)
        { }
        protected SelfCheckTimeoutPreviousOperationWaitingException(System.Runtime.Serialization.SerializationInfo info, System.Runtime.Serialization.StreamingContext context) : base(info, context) { }
    }
    /// <summary>
    /// Fixed-text exception for a failed settings restore as a whole. The per-device failure is
    /// reported by the next type.
    /// </summary>
    [Serializable]
    public class SettingsRestoreException : Microsoft.ApplicationBlocks.ExceptionManagement.BaseApplicationException
    {
        public SettingsRestoreException()
            : base(ErrorMessages.SettingsRestoreException)
        { }
        public SettingsRestoreException(Exception inner)
            : base(ErrorMessages.SettingsRestoreException, inner)
        { }
        protected SettingsRestoreException(System.Runtime.Serialization.SerializationInfo info, System.Runtime.Serialization.StreamingContext context) : base(info, context) { }
    }
    /// <summary>
    /// Reports the device by conString.HttpHost rather than Host or ip, and a null conString gives
    /// an empty string. Each public constructor assigns publishVariant = PublishVariants.Informer
    /// in its body, which runs after the DifferentPublishException constructor and so overrides any
    /// value the base set.
    /// </summary>
    [Serializable]
    public class SettingsRestoreDeviceException : DifferentPublishException
    {
        public SettingsRestoreDeviceException(ConString conString)
            : base(string.Format(ErrorMessages.SettingsRestoreDeviceException, conString != null ? conString.HttpHost : ""))
        { publishVariant = PublishVariants.Informer; }
        public SettingsRestoreDeviceException(ConString conString, Exception inner)
            : base(string.Format(ErrorMessages.SettingsRestoreDeviceException, conString != null ? conString.HttpHost : ""), inner)
        { publishVariant = PublishVariants.Informer; }
        /// <summary>
        /// The deserialization path does not assign publishVariant itself, so the restored value
        /// depends solely on what the base constructor reads back.
        /// </summary>
        protected SettingsRestoreDeviceException(System.Runtime.Serialization.SerializationInfo info, System.Runtime.Serialization.StreamingContext context) : base(info, context) { }
    }
    /// <summary>
    /// Fixed-text exception for a failed configuration apply. The cause goes in the optional inner
    /// exception.
    /// </summary>
    [Serializable]
    public class SetConfigurationException : Microsoft.ApplicationBlocks.ExceptionManagement.BaseApplicationException
    {
        public SetConfigurationException()
            : base(ErrorMessages.SetConfigurationException)
        { }
        public SetConfigurationException(Exception inner)
            : base(ErrorMessages.SetConfigurationException, inner)
        { }
        protected SetConfigurationException(System.Runtime.Serialization.SerializationInfo info, System.Runtime.Serialization.StreamingContext context) : base(info, context) { }
    }
    /// <summary>
    /// Null-safe in the same way as RmdSheduleTimerElapsedException: a missing ConString or a
    /// missing ip both become an empty string as {0}.
    /// </summary>
    [Serializable]
    public class SheduleTimerElapsedException : Microsoft.ApplicationBlocks.ExceptionManagement.BaseApplicationException
    {
        public SheduleTimerElapsedException(ConString connParams)
            : base(string.Format(ErrorMessages.SheduleTimerElapsedException, connParams != null && connParams.ip != null ? connParams.ip : ""))
        { }
        public SheduleTimerElapsedException(ConString connParams, Exception inner)
            : base(string.Format(ErrorMessages.SheduleTimerElapsedException, connParams != null && connParams.ip != null ? connParams.ip : ""), inner)
        { }
        protected SheduleTimerElapsedException(System.Runtime.Serialization.SerializationInfo info, System.Runtime.Serialization.StreamingContext context) : base(info, context) { }
    }
    /// <summary>
    /// folder is the single format argument ({0}), naming the storage location whose cleaner failed
    /// to start.
    /// </summary>
    [Serializable]
    public class StorageCleanerStartException : Microsoft.ApplicationBlocks.ExceptionManagement.BaseApplicationException
    {
        public StorageCleanerStartException(string folder)
            : base(String.Format(ErrorMessages.StorageCleanerStartException, folder))
        { }
        public StorageCleanerStartException(string folder, Exception inner)
            : base(String.Format(ErrorMessages.StorageCleanerStartException, folder), inner)
        { }
        protected StorageCleanerStartException(System.Runtime.Serialization.SerializationInfo info, System.Runtime.Serialization.StreamingContext context) : base(info, context) { }
    }
    /// <summary>
    /// folder fills {0} in the free-space template. A null folder is rendered as empty by
    /// String.Format.
    /// </summary>
    [Serializable]
    public class FreeSpaceLimitExceededException : Microsoft.ApplicationBlocks.ExceptionManagement.BaseApplicationException
    {
        public FreeSpaceLimitExceededException(string folder)
            : base(String.Format(ErrorMessages.FreeSpaceLimitExceededException, folder))
        { }
        public FreeSpaceLimitExceededException(string folder, Exception inner)
            : base(String.Format(ErrorMessages.FreeSpaceLimitExceededException, folder), inner)
        { }
        protected FreeSpaceLimitExceededException(System.Runtime.Serialization.SerializationInfo info, System.Runtime.Serialization.StreamingContext context) : base(info, context) { }
    }
    /// <summary>
    /// Fixed-text exception with no arguments. The inner-exception overload lets the waited-on
    /// operation's failure be attached.
    /// </summary>
    [Serializable]
    public class TimeoutPreviousOperationWaitingException : Microsoft.ApplicationBlocks.ExceptionManagement.BaseApplicationException
    {
        public TimeoutPreviousOperationWaitingException()
            : base(ErrorMessages.TimeoutPreviousOperationWaitingException)
        { }
        public TimeoutPreviousOperationWaitingException(Exception inner)
            : base(ErrorMessages.TimeoutPreviousOperationWaitingException, inner)
        { }
        protected TimeoutPreviousOperationWaitingException(System.Runtime.Serialization.SerializationInfo info, System.Runtime.Serialization.StreamingContext context) : base(info, context) { }
    }
    /// <summary>
    /// The parameters arrive as (dbName, fileName), but fileName is passed as {0} and dbName as
    /// {1}. The template must place the file first.
    /// </summary>
    [Serializable]
    public class VideoFileListRegistrationException : Microsoft.ApplicationBlocks.ExceptionManagement.BaseApplicationException
    {
        public VideoFileListRegistrationException(string dbName, string fileName)
            : base(String.Format(ErrorMessages.VideoFileListRegistrationException, fileName, dbName))
        { }
        public VideoFileListRegistrationException(string dbName, string fileName, Exception inner)
            : base(String.Format(ErrorMessages.VideoFileListRegistrationException, fileName, dbName), inner)
        { }
        protected VideoFileListRegistrationException(System.Runtime.Serialization.SerializationInfo info, System.Runtime.Serialization.StreamingContext context) : base(info, context) { }
    }
    /// <summary>
    /// Here dbName is {0} and fileName is {1}, the opposite order from the list-registration
    /// exception above. The two templates therefore cannot share placeholder positions.
    /// </summary>
    [Serializable]
    public class VideoFileDeleteRegistrationException : Microsoft.ApplicationBlocks.ExceptionManagement.BaseApplicationException
    {
        public VideoFileDeleteRegistrationException(string dbName, string fileName)
            : base(String.Format(ErrorMessages.VideoFileDeleteRegistrationException, dbName, fileName))
        { }
        public VideoFileDeleteRegistrationException(string dbName, string fileName, Exception inner)
            : base(String.Format(ErrorMessages.VideoFileDeleteRegistrationException, dbName, fileName), inner)
        { }
        protected VideoFileDeleteRegistrationException(System.Runtime.Serialization.SerializationInfo info, System.Runtime.Serialization.StreamingContext context) : base(info, context) { }
    }
    /// <summary>
    /// Derives from DifferentPublishException but assigns no publishVariant, so it keeps whatever
    /// default the base sets. rd must be non-null because recDir, target, bRecord and bNoHDDSpace
    /// are all read while building the message.
    /// </summary>
    [Serializable]
    public class FilureWriteFrameException : Peldatro.DifferentPublishExceptions.DifferentPublishException
    {
        /// <summary>
        /// The message is built in four parts. First, {0} of FilureWriteFrameException gets recDir,
        /// plus a backslash and target.fullFileName when target exists. Next, FileObjectDontExist
        /// is appended when target is null. Then StateOfRecord is formatted with bRecord. Finally,
        /// a space and HDDSpace are added when bNoHDDSpace is set. For example, recDir "D:\rec"
        /// with target "cam1.avi" gives "D:\rec\cam1.avi" as {0} and no missing-file text.
        /// </summary>
        public FilureWriteFrameException(RecordDirectory rd)
            : base(String.Format(ErrorMessages.FilureWriteFrameException, rd.recDir + (rd.target == null ? "" : "\\" + rd.target.fullFileName))+
            (rd.target == null ? ErrorMessages.FileObjectDontExist : "")+string.Format(ErrorMessages.StateOfRecord, rd.bRecord)+ (rd.bNoHDDSpace?" "+ErrorMessages.HDDSpace:""))
        { }
        /// <summary>
        /// Passes WriteOptionalAudioFrameException through String.Format with no arguments. That
        /// template must therefore contain no placeholders, or formatting throws FormatException
        /// instead of creating this exception.
        /// </summary>
        public FilureWriteFrameException()
            : base(String.Format(ErrorMessages.WriteOptionalAudioFrameException))
        { }
        protected FilureWriteFrameException(System.Runtime.Serialization.SerializationInfo info, System.Runtime.Serialization.StreamingContext context) : base(info, context) { }
    }
    /// <summary>
    /// Another DifferentPublishException subclass that leaves publishVariant at the base default.
    /// It offers only the fixed ErrorMessages text and an optional inner exception.
    /// </summary>
    [Serializable]
    public class SearchFailedException : DifferentPublishException
    {
        public SearchFailedException()
            : base(ErrorMessages.SearchFailedException)
        { }
        public SearchFailedException(Exception inner)
            : base(ErrorMessages.SearchFailedException, inner)
        { }
        protected SearchFailedException(System.Runtime.Serialization.SerializationInfo info, System.Runtime.Serialization.StreamingContext context) : base(info, context) { }
    }
    /// <summary>
    /// A null configurationID is replaced with an empty string before formatting, so the message is
    /// built even when no identifier is known.
    /// </summary>
    [Serializable]
    public class ConfigurationNotFoundException : Microsoft.ApplicationBlocks.ExceptionManagement.BaseApplicationException
    {
        public ConfigurationNotFoundException(string configurationID)
            : base(string.Format(ErrorMessages.ConfigurationNotFound, configurationID ?? ""))
        { }
        public ConfigurationNotFoundException(string configurationID, Exception inner)
            : base(string.Format(ErrorMessages.ConfigurationNotFound, configurationID ?? ""), inner)
        { }
        protected ConfigurationNotFoundException(System.Runtime.Serialization.SerializationInfo info, System.Runtime.Serialization.StreamingContext context) : base(info, context) { }
    }
    /// <summary>
    /// Identifies the audio detector by connParams.Host, with an empty string for a null ConString.
    /// This null handling is shared by the four audio-detector exceptions that follow.
    /// </summary>
    [Serializable]
    public class AudioDetectorSettingsSetException : Microsoft.ApplicationBlocks.ExceptionManagement.BaseApplicationException
    {
        public AudioDetectorSettingsSetException(ConString connParams)
            : base(string.Format(ErrorMessages.AudioDetectorSettingsSetException, connParams != null ? connParams.Host : ""))
        { }
        public AudioDetectorSettingsSetException(ConString connParams, Exception inner)
            : base(string.Format(ErrorMessages.AudioDetectorSettingsSetException, connParams != null ? connParams.Host : ""), inner)
        { }
        protected AudioDetectorSettingsSetException(System.Runtime.Serialization.SerializationInfo info, System.Runtime.Serialization.StreamingContext context) : base(info, context) { }
    }
    /// <summary>
    /// Same Host-based, null-safe message as the setter variant, for reading the detector's
    /// settings.
    /// </summary>
    [Serializable]
    public class AudioDetectorSettingsGetException : Microsoft.ApplicationBlocks.ExceptionManagement.BaseApplicationException
    {
        public AudioDetectorSettingsGetException(ConString connParams)
            : base(string.Format(ErrorMessages.AudioDetectorSettingsGetException, connParams != null ? connParams.Host : ""))
        { }
        public AudioDetectorSettingsGetException(ConString connParams, Exception inner)
            : base(string.Format(ErrorMessages.AudioDetectorSettingsGetException, connParams != null ? connParams.Host : ""), inner)
        { }
        protected AudioDetectorSettingsGetException(System.Runtime.Serialization.SerializationInfo info, System.Runtime.Serialization.StreamingContext context) : base(info, context) { }
    }
    /// <summary>
    /// Same Host-based, null-safe pattern, for failing to connect to the audio detector.
    /// </summary>
    [Serializable]
    public class ConnectAudioDetectorException : Microsoft.ApplicationBlocks.ExceptionManagement.BaseApplicationException
    {
        public ConnectAudioDetectorException(ConString connParams)
            : base(string.Format(ErrorMessages.ConnectAudioDetectorException, connParams != null ? connParams.Host : ""))
        { }
        public ConnectAudioDetectorException(ConString connParams, Exception inner)
            : base(string.Format(ErrorMessages.ConnectAudioDetectorException, connParams != null ? connParams.Host : ""), inner)
        { }
        protected ConnectAudioDetectorException(System.Runtime.Serialization.SerializationInfo info, System.Runtime.Serialization.StreamingContext context) : base(info, context) { }
    }
    /// <summary>
    /// Same Host-based, null-safe pattern, for failing to disconnect from the audio detector.
    /// </summary>
    [Serializable]
    public class DisconnectAudioDetectorException : Microsoft.ApplicationBlocks.ExceptionManagement.BaseApplicationException
    {
        public DisconnectAudioDetectorException(ConString connParams)
            : base(string.Format(ErrorMessages.DisconnectAudioDetectorException, connParams != null ? connParams.Host : ""))
        { }
        public DisconnectAudioDetectorException(ConString connParams, Exception inner)
            : base(string.Format(ErrorMessages.DisconnectAudioDetectorException, connParams != null ? connParams.Host : ""), inner)
        { }
        protected DisconnectAudioDetectorException(System.Runtime.Serialization.SerializationInfo info, System.Runtime.Serialization.StreamingContext context) : base(info, context) { }
    }
    /// <summary>
    /// Same Host-based, null-safe pattern, for a failure while handling a packet received from the
    /// detector.
    /// </summary>
    [Serializable]
    public class AudioDetectorPacketReceivedException : Microsoft.ApplicationBlocks.ExceptionManagement.BaseApplicationException
    {
        public AudioDetectorPacketReceivedException(ConString connParams)
            : base(string.Format(ErrorMessages.AudioDetectorPacketReceivedException, connParams != null ? connParams.Host : ""))
        { }
        public AudioDetectorPacketReceivedException(ConString connParams, Exception inner)
            : base(string.Format(ErrorMessages.AudioDetectorPacketReceivedException, connParams != null ? connParams.Host : ""), inner)
        { }
        protected AudioDetectorPacketReceivedException(System.Runtime.Serialization.SerializationInfo info, System.Runtime.Serialization.StreamingContext context) : base(info, context) { }
    }

    /// <summary>
    /// Formats the camera Host, or an empty string for a null ConString. Each public constructor
    /// sets publishVariant to PublishVariants.Informer, so this failure is published as an
    /// informer-level report.
    /// </summary>
    [Serializable]
    public class SetOSDConfigException : DifferentPublishException
    {
        public SetOSDConfigException(ConString connParams)
            : base(string.Format(ErrorMessages.SetOSDConfigException, connParams != null ? connParams.Host : ""))
        { publishVariant = PublishVariants.Informer; }
        public SetOSDConfigException(ConString connParams, Exception inner)
            : base(string.Format(ErrorMessages.SetOSDConfigException, connParams != null ? connParams.Host : ""), inner)
        { publishVariant = PublishVariants.Informer; }
        protected SetOSDConfigException(System.Runtime.Serialization.SerializationInfo info, System.Runtime.Serialization.StreamingContext context) : base(info, context) { }
    }
    /// <summary>
    /// Has only a parameterless public constructor with fixed text and the Informer publish
    /// variant. No inner exception can be attached to it.
    /// </summary>
    [Serializable]
    public class GetRuntimeCamStatusException : DifferentPublishException
    {
        public GetRuntimeCamStatusException()
            : base(ErrorMessages.GetRuntimeCamStatusException)
        { publishVariant = PublishVariants.Informer; }

        protected GetRuntimeCamStatusException(System.Runtime.Serialization.SerializationInfo info, System.Runtime.Serialization.StreamingContext context) : base(info, context) { }
    }
    /// <summary>
    /// Like the runtime-status exception, it has no inner-exception overload. It formats the camera
    /// Host, or an empty string when conString is null, and publishes as Informer.
    /// </summary>
    [Serializable]
    public class GetCameraModelException : DifferentPublishException
    {
        public GetCameraModelException(ConString conString)
            : base(String.Format(ErrorMessages.GetCameraModelException, conString==null?"":conString.Host))
        { publishVariant = PublishVariants.Informer; }

        protected GetCameraModelException(System.Runtime.Serialization.SerializationInfo info, System.Runtime.Serialization.StreamingContext context) : base(info, context) { }
    }

}
