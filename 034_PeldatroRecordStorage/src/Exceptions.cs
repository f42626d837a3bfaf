/*
 * Defines the storage module's exception types, each a DifferentPublishException whose message is
 * a localized ErrorMessages resource filled with the values that identify the failure. Each public
 * constructor takes the folder, file, login, database or count the message needs, plus the caught
 * exception as inner when there is one, and passes the formatted text to the base. The resource
 * key is the class name, except for the all-files form of MSSQLFileDeleteException. The protected
 * constructors restore instances from SerializationInfo, which the Serializable attribute on every
 * class needs for a serialization round trip.
 */
using System;
using System.Runtime.Serialization;
using Peldatro.DifferentPublishExceptions;

namespace Peldatro.RecordStorage
{
    /// <summary>
    /// Исключения хранилища записей: текст - ресурс ErrorMessages с именем класса (или указанным), с параметрами.
    /// </summary>
    internal static class ExceptionText
    {
        /// <summary>
        /// Looks the resource up in ErrorMessages.Culture and fills its {0}, {1} placeholders with
        /// args in order. A key missing from the resources makes GetString return null, and
        /// string.Format then throws ArgumentNullException while the exception is still being
        /// built.
        /// </summary>
        internal static string Get(string name, params object[] args)
        {
            return string.Format(ErrorMessages.ResourceManager.GetString(name, ErrorMessages.Culture), args);
        }
    }

    /// <summary>
    /// The cleanup type is an enum, so string.Format prints its member name as {1}, after the
    /// folder as {0}.
    /// </summary>
    [Serializable]
    public class AutoCleanException : DifferentPublishException
    {
        public AutoCleanException(string folder, AutoCleanType cleanType, Exception inner) : base(ExceptionText.Get("AutoCleanException", folder, cleanType), inner) { }
        protected AutoCleanException(SerializationInfo info, StreamingContext context) : base(info, context) { }
    }

    /// <summary>
    /// Unlike AutoCleanException, this one receives the cleanup type already as text.
    /// </summary>
    [Serializable]
    public class CleanForSpaceException : DifferentPublishException
    {
        public CleanForSpaceException(string folder, string cleanType, Exception inner) : base(ExceptionText.Get("CleanForSpaceException", folder, cleanType), inner) { }
        protected CleanForSpaceException(SerializationInfo info, StreamingContext context) : base(info, context) { }
    }

    /// <summary>
    /// No inner exception is taken, so the formatted message alone describes the failure.
    /// </summary>
    [Serializable]
    public class UnableToCleanForSpaceException : DifferentPublishException
    {
        public UnableToCleanForSpaceException(string folder, AutoCleanType cleanType) : base(ExceptionText.Get("UnableToCleanForSpaceException", folder, cleanType)) { }
        protected UnableToCleanForSpaceException(SerializationInfo info, StreamingContext context) : base(info, context) { }
    }

    /// <summary>
    /// Only the folder fills the message; the cause travels as the inner exception.
    /// </summary>
    [Serializable]
    public class RegisterLostFilesException : DifferentPublishException
    {
        public RegisterLostFilesException(string folder, Exception inner) : base(ExceptionText.Get("RegisterLostFilesException", folder), inner) { }
        protected RegisterLostFilesException(SerializationInfo info, StreamingContext context) : base(info, context) { }
    }

    /// <summary>
    /// Login comes first and folder second, so the resource's placeholders must follow that order.
    /// GetFileName throws it when reading a folder's space fails.
    /// </summary>
    [Serializable]
    public class NoAccessRightsException : DifferentPublishException
    {
        public NoAccessRightsException(string login, string folder, Exception inner) : base(ExceptionText.Get("NoAccessRightsException", login, folder), inner) { }
        protected NoAccessRightsException(SerializationInfo info, StreamingContext context) : base(info, context) { }
    }

    /// <summary>
    /// GetFileName throws it with a null inner exception when too little room is left in a folder.
    /// </summary>
    [Serializable]
    public class LowFreeSpaceException : DifferentPublishException
    {
        public LowFreeSpaceException(string folder, Exception inner) : base(ExceptionText.Get("LowFreeSpaceException", folder), inner) { }
        protected LowFreeSpaceException(SerializationInfo info, StreamingContext context) : base(info, context) { }
    }

    /// <summary>
    /// The device name is the second placeholder. GetFileName passes the deepest path it was
    /// building when folder creation failed.
    /// </summary>
    [Serializable]
    public class FolderCreatingException : DifferentPublishException
    {
        public FolderCreatingException(string folder, string deviceName, Exception inner) : base(ExceptionText.Get("FolderCreatingException", folder, deviceName), inner) { }
        protected FolderCreatingException(SerializationInfo info, StreamingContext context) : base(info, context) { }
    }

    [Serializable]
    public class FolderUnauthorizedAccessException : DifferentPublishException
    {
        public FolderUnauthorizedAccessException(string folder, Exception inner) : base(ExceptionText.Get("FolderUnauthorizedAccessException", folder), inner) { }
        protected FolderUnauthorizedAccessException(SerializationInfo info, StreamingContext context) : base(info, context) { }
    }

    /// <summary>
    /// ConnectToShares publishes it, folder first and login second, when listing a folder with its
    /// stored credentials fails.
    /// </summary>
    [Serializable]
    public class ConnectionToSharedFolderException : DifferentPublishException
    {
        public ConnectionToSharedFolderException(string folder, string login, Exception inner) : base(ExceptionText.Get("ConnectionToSharedFolderException", folder, login), inner) { }
        protected ConnectionToSharedFolderException(SerializationInfo info, StreamingContext context) : base(info, context) { }
    }

    /// <summary>
    /// GetVideoArchive publishes it for a single row, with the file path it was checking, and then
    /// goes on with the other rows.
    /// </summary>
    [Serializable]
    public class FileCloseTimeDeterminationException : DifferentPublishException
    {
        public FileCloseTimeDeterminationException(string fileName, Exception inner) : base(ExceptionText.Get("FileCloseTimeDeterminationException", fileName), inner) { }
        protected FileCloseTimeDeterminationException(SerializationInfo info, StreamingContext context) : base(info, context) { }
    }

    /// <summary>
    /// AssignCleaners publishes it with the unreadable type text and then treats that folder as
    /// having no cleanup.
    /// </summary>
    [Serializable]
    public class StringToAutoCleanTypeConvertException : DifferentPublishException
    {
        public StringToAutoCleanTypeConvertException(string value, Exception inner) : base(ExceptionText.Get("StringToAutoCleanTypeConvertException", value), inner) { }
        protected StringToAutoCleanTypeConvertException(SerializationInfo info, StreamingContext context) : base(info, context) { }
    }

    /// <summary>
    /// Both counts are printed as numbers: three IPs with two channels give {0} = 3 and {1} = 2.
    /// GetVideoArchive passes 0 for a null channel array.
    /// </summary>
    [Serializable]
    public class IPChannelParityException : DifferentPublishException
    {
        public IPChannelParityException(int ipCount, int channelCount) : base(ExceptionText.Get("IPChannelParityException", ipCount, channelCount)) { }
        protected IPChannelParityException(SerializationInfo info, StreamingContext context) : base(info, context) { }
    }

    /// <summary>
    /// This exception and the next two carry only a fixed message and the inner exception. They
    /// wrap failures while building, disposing or starting the cleaners.
    /// </summary>
    [Serializable]
    public class AutoCleanersAssignException : DifferentPublishException
    {
        public AutoCleanersAssignException(Exception inner) : base(ExceptionText.Get("AutoCleanersAssignException"), inner) { }
        protected AutoCleanersAssignException(SerializationInfo info, StreamingContext context) : base(info, context) { }
    }

    /// <summary>
    /// DisposeCleaners wraps the first error with it, and the cleaners after that one are not
    /// disposed.
    /// </summary>
    [Serializable]
    public class AutoCleanersDisposeException : DifferentPublishException
    {
        public AutoCleanersDisposeException(Exception inner) : base(ExceptionText.Get("AutoCleanersDisposeException"), inner) { }
        protected AutoCleanersDisposeException(SerializationInfo info, StreamingContext context) : base(info, context) { }
    }

    [Serializable]
    public class AutoCleanersRunException : DifferentPublishException
    {
        public AutoCleanersRunException(Exception inner) : base(ExceptionText.Get("AutoCleanersRunException"), inner) { }
        protected AutoCleanersRunException(SerializationInfo info, StreamingContext context) : base(info, context) { }
    }

    /// <summary>
    /// FileRegistrationStart throws it after three failed attempts, naming the manager's database
    /// and the file.
    /// </summary>
    [Serializable]
    public class MSSQLFileRegistrationException : DifferentPublishException
    {
        public MSSQLFileRegistrationException(string database, string fileName, Exception inner) : base(ExceptionText.Get("MSSQLFileRegistrationException", database, fileName), inner) { }
        protected MSSQLFileRegistrationException(SerializationInfo info, StreamingContext context) : base(info, context) { }
    }

    /// <summary>
    /// The two public constructors use different resource keys. With a file name the single-file
    /// message is used; without one the MSSQLFilesDeleteException key is used, so both messages
    /// must exist in the resources.
    /// </summary>
    [Serializable]
    public class MSSQLFileDeleteException : DifferentPublishException
    {
        public MSSQLFileDeleteException(string database, string fileName, Exception inner) : base(ExceptionText.Get("MSSQLFileDeleteException", database, fileName), inner) { }
        public MSSQLFileDeleteException(string database, Exception inner) : base(ExceptionText.Get("MSSQLFilesDeleteException", database), inner) { }
        protected MSSQLFileDeleteException(SerializationInfo info, StreamingContext context) : base(info, context) { }
    }

    /// <summary>
    /// Database fills the first placeholder and folder the second, as in MSSQLUpdateFolderException
    /// below.
    /// </summary>
    [Serializable]
    public class MSSQLFolderDeleteException : DifferentPublishException
    {
        public MSSQLFolderDeleteException(string database, string folder, Exception inner) : base(ExceptionText.Get("MSSQLFolderDeleteException", database, folder), inner) { }
        protected MSSQLFolderDeleteException(SerializationInfo info, StreamingContext context) : base(info, context) { }
    }

    [Serializable]
    public class MSSQLUpdateFolderException : DifferentPublishException
    {
        public MSSQLUpdateFolderException(string database, string folder, Exception inner) : base(ExceptionText.Get("MSSQLUpdateFolderException", database, folder), inner) { }
        protected MSSQLUpdateFolderException(SerializationInfo info, StreamingContext context) : base(info, context) { }
    }

    /// <summary>
    /// For this one and the list-from-SQL variant only the inner exception varies; the message is
    /// fixed.
    /// </summary>
    [Serializable]
    public class GetFilesListFromFSException : DifferentPublishException
    {
        public GetFilesListFromFSException(Exception inner) : base(ExceptionText.Get("GetFilesListFromFSException"), inner) { }
        protected GetFilesListFromFSException(SerializationInfo info, StreamingContext context) : base(info, context) { }
    }

    [Serializable]
    public class GetFilesListFromSQLException : DifferentPublishException
    {
        public GetFilesListFromSQLException(Exception inner) : base(ExceptionText.Get("GetFilesListFromSQLException"), inner) { }
        protected GetFilesListFromSQLException(SerializationInfo info, StreamingContext context) : base(info, context) { }
    }

    /// <summary>
    /// The four settings read and write exceptions take no values for the message, only the cause.
    /// </summary>
    [Serializable]
    public class ReadRegistrationFilesSettingsException : DifferentPublishException
    {
        public ReadRegistrationFilesSettingsException(Exception inner) : base(ExceptionText.Get("ReadRegistrationFilesSettingsException"), inner) { }
        protected ReadRegistrationFilesSettingsException(SerializationInfo info, StreamingContext context) : base(info, context) { }
    }

    [Serializable]
    public class ReadDirectoriesSettingsException : DifferentPublishException
    {
        public ReadDirectoriesSettingsException(Exception inner) : base(ExceptionText.Get("ReadDirectoriesSettingsException"), inner) { }
        protected ReadDirectoriesSettingsException(SerializationInfo info, StreamingContext context) : base(info, context) { }
    }

    [Serializable]
    public class WriteRegistrationFilesSettingsException : DifferentPublishException
    {
        public WriteRegistrationFilesSettingsException(Exception inner) : base(ExceptionText.Get("WriteRegistrationFilesSettingsException"), inner) { }
        protected WriteRegistrationFilesSettingsException(SerializationInfo info, StreamingContext context) : base(info, context) { }
    }

    [Serializable]
    public class WriteDirectoriesSettingsException : DifferentPublishException
    {
        public WriteDirectoriesSettingsException(Exception inner) : base(ExceptionText.Get("WriteDirectoriesSettingsException"), inner) { }
        protected WriteDirectoriesSettingsException(SerializationInfo info, StreamingContext context) : base(info, context) { }
    }
}
