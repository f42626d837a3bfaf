/*
 * Defines the SDP library's exception types, each taking its message from the ErrorMessages
 * resources. NullBaseReferenceException derives from BaseApplicationException. The two parameter
 * exceptions derive from DifferentPublishException, format the media type and parameter into their
 * message, and set publishVariant to DoNotPublish in their ordinary constructors. Protected
 * constructors restore serialized instances.
 */
using System;
using Microsoft.ApplicationBlocks.ExceptionManagement;
using Peldatro.DifferentPublishExceptions;

namespace Peldatro.SDP
{
    /// <summary>
    /// NullBaseReferenceException
    /// </summary>
    [Serializable]
    public class NullBaseReferenceException : BaseApplicationException
    {
        /// <summary>
        /// Thrown by the Media constructor when given no SDPMedia; the resource text is used as is,
        /// with no arguments formatted in.
        /// </summary>
        public NullBaseReferenceException() : base(ErrorMessages.NullBaseReferenceException) { }
        public NullBaseReferenceException(Exception inner) : base(ErrorMessages.NullBaseReferenceException, inner) { }
        protected NullBaseReferenceException(
          System.Runtime.Serialization.SerializationInfo info,
          System.Runtime.Serialization.StreamingContext context)
            : base(info, context) { }
    }

    /// <summary>
    /// SdpParamMissinsException
    /// </summary>
    [Serializable]
    public class SdpParamMissinsException : DifferentPublishException
    {
        /// <summary>
        /// The string array binds to string.Format's params object[] argument, so mediaType fills
        /// {0} and parameter fills {1}.
        /// </summary>
        public SdpParamMissinsException(string mediaType, string parameter)
            : base( string.Format(ErrorMessages.SdpParamMissinsException, new string[] { mediaType, parameter}))
        {
            publishVariant = PublishVariants.DoNotPublish;
        }

        public SdpParamMissinsException(string mediaType, string parameter, Exception inner)
            : base(string.Format(ErrorMessages.SdpParamMissinsException, new string[] { mediaType, parameter }),inner)
        {
            publishVariant = PublishVariants.DoNotPublish;
        }
        protected SdpParamMissinsException(
          System.Runtime.Serialization.SerializationInfo info,
          System.Runtime.Serialization.StreamingContext context)
            : base(info, context) { }
    }

    /// <summary>
    /// SdpParamParsingException
    /// </summary>
    [Serializable]
    public class SdpParamParsingException : DifferentPublishException
    {
        /// <summary>
        /// Media and AudioMedia raise this to wrap conversion failures, naming the failing step,
        /// e.g. "bandwidth" with media type "media".
        /// </summary>
        public SdpParamParsingException(string parameter, string mediaType)
            : base(string.Format(ErrorMessages.SdpParamParsingException, new string[] { mediaType, parameter }))
        {
            publishVariant = PublishVariants.DoNotPublish;
        }

        public SdpParamParsingException(string parameter, string mediaType, Exception inner)
            : base(string.Format(ErrorMessages.SdpParamParsingException, new string[] { mediaType, parameter }), inner)
        {
            publishVariant = PublishVariants.DoNotPublish;
        }
        /// <summary>
        /// Used when a serialized instance is restored; it does not assign publishVariant.
        /// </summary>
        protected SdpParamParsingException(
          System.Runtime.Serialization.SerializationInfo info,
          System.Runtime.Serialization.StreamingContext context)
            : base(info, context) { }
    }
}
