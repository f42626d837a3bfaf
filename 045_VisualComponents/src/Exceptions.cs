/*
 * Defines the serializable exceptions thrown by the visual components. Each takes its message from
 * a resource string in ErrorMessages, and some run it through string.Format with a caller value.
 * Drag-and-drop and IP-format errors derive from BaseApplicationException and carry only a message
 * and an optional inner exception. Scale and service-launch errors derive from
 * DifferentPublishException and also set the inherited publishVariant field once the base
 * constructor has run. Every type keeps a protected (SerializationInfo, StreamingContext)
 * constructor so the serialization runtime can rebuild it.
 */
using System;
using Microsoft.ApplicationBlocks.ExceptionManagement;
using System.Runtime.Serialization;
using Peldatro.DifferentPublishExceptions;


namespace VisualComponents
{
   
    [global::System.Serializable]
    public class DragAndDropProcessingException : BaseApplicationException
    {
        /// <summary>
        /// The element name is substituted into the resource string, and string.Format writes a
        /// null argument as an empty string.
        /// </summary>
        public DragAndDropProcessingException(string elementName)
            : base(string.Format(ErrorMessages.DragAndDropProcessingException, elementName))
        { }
        /// <summary>
        /// Same message as above, with the caught exception kept as InnerException so its original
        /// stack trace survives.
        /// </summary>
        public DragAndDropProcessingException(string elementName, Exception inner)
            : base(string.Format(ErrorMessages.DragAndDropProcessingException, elementName), inner)
        { }
        /// <summary>
        /// Called by the serialization runtime when a serialized instance is read back; without it
        /// a [Serializable] exception cannot be deserialized.
        /// </summary>
        protected DragAndDropProcessingException(
        SerializationInfo info,
        StreamingContext context)
            : base(info, context) { }
    }

    [global::System.Serializable]
    public class ScaleSettingsUpdateException : DifferentPublishException
    {
        /// <summary>
        /// Takes no arguments: the message is the fixed resource text, and both public constructors
        /// of this type set the AuthentificationError variant.
        /// </summary>
        public ScaleSettingsUpdateException() :
       base(ErrorMessages.ScaleSettingsUpdateException)
        {
            // Assigned in the body, after the base constructor has run, so it replaces whatever
            // value the base left in the field.
            publishVariant = PublishVariants.AuthentificationError;
        }

        public ScaleSettingsUpdateException(Exception inner) :
            base(ErrorMessages.ScaleSettingsUpdateException, inner)
        {
            publishVariant = PublishVariants.AuthentificationError;
        }

        protected ScaleSettingsUpdateException(
        SerializationInfo info,
        StreamingContext context)
            : base(info, context) { }
    }

    [global::System.Serializable]
    public class ScaleValueCalculateException : DifferentPublishException
    {
        public ScaleValueCalculateException() :
       base(ErrorMessages.ScaleValueCalculateException)
        {
           // Same pattern as the scale-settings error: a fixed message and the
           // AuthentificationError variant from both public constructors.
           publishVariant =PublishVariants.AuthentificationError;
        }

        public ScaleValueCalculateException(Exception inner) :
            base(ErrorMessages.ScaleValueCalculateException, inner)
        {
            publishVariant = PublishVariants.AuthentificationError;
        }

        protected ScaleValueCalculateException(
        SerializationInfo info,
        StreamingContext context)
            : base(info, context) { }
    }

    [global::System.Serializable]
    public class ScaleValueSetException : DifferentPublishException
    {
        public ScaleValueSetException() :
       base(ErrorMessages.ScaleValueSetException)
        {
            publishVariant = PublishVariants.AuthentificationError;
        }

        public ScaleValueSetException(Exception inner) :
            base(ErrorMessages.ScaleValueSetException, inner)
        {
            publishVariant = PublishVariants.AuthentificationError;
        }

        protected ScaleValueSetException(
        SerializationInfo info,
        StreamingContext context)
            : base(info, context) { }
    }

    [global::System.Serializable]
    public class IPFormatException : BaseApplicationException
    {
        /// <summary>
        /// The given text is inserted into the IPFormatException resource string, so the message
        /// shows it.
        /// </summary>
        public IPFormatException(string text) :
        base(string.Format(ErrorMessages.IPFormatException, text))
        {
        }

        public IPFormatException(string text, Exception inner) :
            base(string.Format(ErrorMessages.IPFormatException, text), inner)
        {
        }

        protected IPFormatException(
        SerializationInfo info,
        StreamingContext context)
            : base(info, context) { }
    }

    [global::System.Serializable]
    public class LaunchServiceException : DifferentPublishException
    {
        /// <summary>
        /// Unlike the scale errors, the publish variant comes from the caller and defaults to None.
        /// </summary>
        public LaunchServiceException(string serviceName, PublishVariants publish = PublishVariants.None) :
        base(string.Format(ErrorMessages.LaunchServiceException))
        {
            publishVariant = publish;
        }

        /// <summary>
        /// serviceName fills the format placeholder, and innerException is kept as the cause;
        /// publish again defaults to None.
        /// </summary>
        public LaunchServiceException(string serviceName, Exception innerException, PublishVariants publish = PublishVariants.None) :
            base(string.Format(ErrorMessages.LaunchServiceException,serviceName), innerException)
        {
            publishVariant = publish; ;
        }

        protected LaunchServiceException(
        SerializationInfo info,
        StreamingContext context)
            : base(info, context) { }

    }

}
