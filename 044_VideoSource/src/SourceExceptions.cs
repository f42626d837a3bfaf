/*
 * Exception types for value conversion, internal failures, saving files and a missing capture
 * folder, each formatting its message from the arguments. Those that take an inner exception keep
 * the cause. The protected constructors let the serialization runtime rebuild an instance.
 */
using System;
using System.Runtime.Serialization;
using Microsoft.ApplicationBlocks.ExceptionManagement;

namespace VideoSource
{
    /// <summary>
    /// A value could not be converted from one type to another.
    /// </summary>
    [Serializable]
    public class DataConvertException : BaseApplicationException
    {
        /// <summary>
        /// Example: value "abc" from string to int gives: Cannot convert "abc" from string to int.
        /// </summary>
        public DataConvertException(string value, string fromType, string toType)
            : base(string.Format("Cannot convert \"{0}\" from {1} to {2}.", value, fromType, toType))
        { }

        public DataConvertException(string value, string fromType, string toType, Exception inner)
            : base(string.Format("Cannot convert \"{0}\" from {1} to {2}.", value, fromType, toType), inner)
        { }

        protected DataConvertException(SerializationInfo info, StreamingContext context)
            : base(info, context)
        { }
    }

    /// <summary>
    /// An internal failure, named by its kind, with the original message.
    /// </summary>
    [Serializable]
    public class InternalException : BaseApplicationException
    {
        /// <summary>
        /// Only text is kept: kind "Decode" and message "bad header" give "Decode: bad header",
        /// with no inner exception attached.
        /// </summary>
        public InternalException(string kind, string message)
            : base(string.Format("{0}: {1}", kind, message))
        { }

        protected InternalException(SerializationInfo info, StreamingContext context)
            : base(info, context)
        { }
    }

    [Serializable]
    public class FileSavingException : BaseApplicationException
    {
        /// <summary>
        /// The cause of the failed save stays available as InnerException.
        /// </summary>
        public FileSavingException(string fileName, Exception inner)
            : base(string.Format("The file {0} could not be saved.", fileName), inner)
        { }

        protected FileSavingException(SerializationInfo info, StreamingContext context)
            : base(info, context)
        { }
    }

    [Serializable]
    public class CapturedDirectoryNotFoundException : BaseApplicationException
    {
        /// <summary>
        /// Carries no inner exception, and the message names the folder that was looked for.
        /// </summary>
        public CapturedDirectoryNotFoundException(string directory)
            : base(string.Format("The folder for captured pictures {0} does not exist.", directory))
        { }

        protected CapturedDirectoryNotFoundException(SerializationInfo info, StreamingContext context)
            : base(info, context)
        { }
    }
}
