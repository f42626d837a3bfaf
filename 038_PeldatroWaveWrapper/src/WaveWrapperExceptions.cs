/*
 * Exception types for the wave wrapper, each derived from BaseApplicationException with the same
 * three constructors. The parameterless one takes its message from the matching ErrorMessages
 * member, and the second one also keeps the causing exception as its inner exception. The
 * protected one rebuilds an instance from SerializationInfo. DirectSoundCapturer throws
 * AudioInputDevicesNotFoundException when it finds no usable capture device, and the other classes
 * repeat the pattern with their own names and messages.
 */
using System;
using Microsoft.ApplicationBlocks.ExceptionManagement;
using System.Runtime.Serialization;

namespace Peldatro.WaveWrapper
{
    /// <summary>
    /// The attribute and the protected (SerializationInfo, StreamingContext) constructor are both
    /// needed for the runtime formatter to deserialize this type.
    /// </summary>
    [Serializable()]
    public class AudioInputDevicesNotFoundException : BaseApplicationException
    {
        /// <summary>
        /// Thrown by DirectSoundCapturer.Init and ControlCaptureDevicesIsExist; from Init it
        /// reaches callers only inside SoundCapturerInitException.
        /// </summary>
        public AudioInputDevicesNotFoundException()
            : base(ErrorMessages.AudioInputDevicesNotFoundException)
        {

        }
        /// <summary>
        /// Wrapping form that uses the same message text and keeps the original error as
        /// InnerException.
        /// </summary>
        public AudioInputDevicesNotFoundException(Exception inner)
            : base(ErrorMessages.AudioInputDevicesNotFoundException, inner)
        {

        }
        /// <summary>
        /// Invoked by the runtime during deserialization, which is why it is protected rather than
        /// public.
        /// </summary>
        protected AudioInputDevicesNotFoundException(SerializationInfo info, StreamingContext context)
            : base(info, context)
        {

        }
    }

    /// <summary>
    /// The message comes from ErrorMessages.MMSYSERR_ALLOCATED_EXCEPTION, so editing that member
    /// changes what this exception reports.
    /// </summary>
    [Serializable()]
    public class MMSYSERR_ALLOCATED_EXCEPTION : BaseApplicationException
    {
        public MMSYSERR_ALLOCATED_EXCEPTION()
            : base(ErrorMessages.MMSYSERR_ALLOCATED_EXCEPTION)
        {

        }
        /// <summary>
        /// Pass the lower-level exception here so that its details stay reachable through
        /// InnerException.
        /// </summary>
        public MMSYSERR_ALLOCATED_EXCEPTION(Exception inner)
            : base(ErrorMessages.MMSYSERR_ALLOCATED_EXCEPTION, inner)
        {

        }
        protected MMSYSERR_ALLOCATED_EXCEPTION(SerializationInfo info, StreamingContext context)
            : base(info, context)
        {

        }
    }

    /// <summary>
    /// The message comes from ErrorMessages.MMSYSERR_BADDB_EXCEPTION, and the class adds no state
    /// beyond its base class.
    /// </summary>
    [Serializable()]
    public class MMSYSERR_BADDB_EXCEPTION : BaseApplicationException
    {
        public MMSYSERR_BADDB_EXCEPTION()
            : base(ErrorMessages.MMSYSERR_BADDB_EXCEPTION)
        {

        }
        public MMSYSERR_BADDB_EXCEPTION(Exception inner)
            : base(ErrorMessages.MMSYSERR_BADDB_EXCEPTION, inner)
        {

        }
        /// <summary>
        /// Any field added to this class would also have to be read here, and written in an
        /// override of GetObjectData, to survive serialization.
        /// </summary>
        protected MMSYSERR_BADDB_EXCEPTION(SerializationInfo info, StreamingContext context)
            : base(info, context)
        {

        }
    }

    /// <summary>
    /// The message comes from ErrorMessages.MMSYSERR_BADDEVICEID_EXCEPTION; the constructors match
    /// the other types.
    /// </summary>
    [Serializable()]
    public class MMSYSERR_BADDEVICEID_EXCEPTION : BaseApplicationException
    {
        public MMSYSERR_BADDEVICEID_EXCEPTION()
            : base(ErrorMessages.MMSYSERR_BADDEVICEID_EXCEPTION)
        {

        }
        public MMSYSERR_BADDEVICEID_EXCEPTION(Exception inner)
            : base(ErrorMessages.MMSYSERR_BADDEVICEID_EXCEPTION, inner)
        {

        }
        protected MMSYSERR_BADDEVICEID_EXCEPTION(SerializationInfo info, StreamingContext context)
            : base(info, context)
        {

        }
    }

    /// <summary>
    /// The message comes from ErrorMessages.MMSYSERR_BADERRNUM_EXCEPTION.
    /// </summary>
    [Serializable()]
    public class MMSYSERR_BADERRNUM_EXCEPTION : BaseApplicationException
    {
        public MMSYSERR_BADERRNUM_EXCEPTION()
            : base(ErrorMessages.MMSYSERR_BADERRNUM_EXCEPTION)
        {

        }
        /// <summary>
        /// The inner exception is kept as given, and the message does not include its text.
        /// </summary>
        public MMSYSERR_BADERRNUM_EXCEPTION(Exception inner)
            : base(ErrorMessages.MMSYSERR_BADERRNUM_EXCEPTION, inner)
        {

        }
        protected MMSYSERR_BADERRNUM_EXCEPTION(SerializationInfo info, StreamingContext context)
            : base(info, context)
        {

        }
    }

    /// <summary>
    /// The message comes from ErrorMessages.MMSYSERR_DELETEERROR_EXCEPTION.
    /// </summary>
    [Serializable()]
    public class MMSYSERR_DELETEERROR_EXCEPTION : BaseApplicationException
    {
        public MMSYSERR_DELETEERROR_EXCEPTION()
            : base(ErrorMessages.MMSYSERR_DELETEERROR_EXCEPTION)
        {

        }
        public MMSYSERR_DELETEERROR_EXCEPTION(Exception inner)
            : base(ErrorMessages.MMSYSERR_DELETEERROR_EXCEPTION, inner)
        {

        }
        protected MMSYSERR_DELETEERROR_EXCEPTION(SerializationInfo info, StreamingContext context)
            : base(info, context)
        {

        }
    }

    /// <summary>
    /// The message comes from ErrorMessages.MMSYSERR_ERROR_EXCEPTION; note that the class name
    /// differs from the others only by its middle part.
    /// </summary>
    [Serializable()]
    public class MMSYSERR_ERROR_EXCEPTION : BaseApplicationException
    {
        public MMSYSERR_ERROR_EXCEPTION()
            : base(ErrorMessages.MMSYSERR_ERROR_EXCEPTION)
        {

        }
        public MMSYSERR_ERROR_EXCEPTION(Exception inner)
            : base(ErrorMessages.MMSYSERR_ERROR_EXCEPTION, inner)
        {

        }
        protected MMSYSERR_ERROR_EXCEPTION(SerializationInfo info, StreamingContext context)
            : base(info, context)
        {

        }
    }

    /// <summary>
    /// The message comes from ErrorMessages.MMSYSERR_HANDLEBUSY_EXCEPTION.
    /// </summary>
    [Serializable()]
    public class MMSYSERR_HANDLEBUSY_EXCEPTION : BaseApplicationException
    {
        public MMSYSERR_HANDLEBUSY_EXCEPTION()
            : base(ErrorMessages.MMSYSERR_HANDLEBUSY_EXCEPTION)
        {

        }
        public MMSYSERR_HANDLEBUSY_EXCEPTION(Exception inner)
            : base(ErrorMessages.MMSYSERR_HANDLEBUSY_EXCEPTION, inner)
        {

        }
        protected MMSYSERR_HANDLEBUSY_EXCEPTION(SerializationInfo info, StreamingContext context)
            : base(info, context)
        {

        }
    }

    /// <summary>
    /// The message comes from ErrorMessages.MMSYSERR_INVALFLAG_EXCEPTION.
    /// </summary>
    [Serializable()]
    public class MMSYSERR_INVALFLAG_EXCEPTION : BaseApplicationException
    {
        public MMSYSERR_INVALFLAG_EXCEPTION()
            : base(ErrorMessages.MMSYSERR_INVALFLAG_EXCEPTION)
        {

        }
        public MMSYSERR_INVALFLAG_EXCEPTION(Exception inner)
            : base(ErrorMessages.MMSYSERR_INVALFLAG_EXCEPTION, inner)
        {

        }
        protected MMSYSERR_INVALFLAG_EXCEPTION(SerializationInfo info, StreamingContext context)
            : base(info, context)
        {

        }
    }

    /// <summary>
    /// The message comes from ErrorMessages.MMSYSERR_INVALHANDLE_EXCEPTION.
    /// </summary>
    [Serializable()]
    public class MMSYSERR_INVALHANDLE_EXCEPTION : BaseApplicationException
    {
        public MMSYSERR_INVALHANDLE_EXCEPTION()
            : base(ErrorMessages.MMSYSERR_INVALHANDLE_EXCEPTION)
        {

        }
        public MMSYSERR_INVALHANDLE_EXCEPTION(Exception inner)
            : base(ErrorMessages.MMSYSERR_INVALHANDLE_EXCEPTION, inner)
        {

        }
        protected MMSYSERR_INVALHANDLE_EXCEPTION(SerializationInfo info, StreamingContext context)
            : base(info, context)
        {

        }
    }

    /// <summary>
    /// The message comes from ErrorMessages.MMSYSERR_INVALIDALIAS_EXCEPTION.
    /// </summary>
    [Serializable()]
    public class MMSYSERR_INVALIDALIAS_EXCEPTION : BaseApplicationException
    {
        public MMSYSERR_INVALIDALIAS_EXCEPTION()
            : base(ErrorMessages.MMSYSERR_INVALIDALIAS_EXCEPTION)
        {

        }
        public MMSYSERR_INVALIDALIAS_EXCEPTION(Exception inner)
            : base(ErrorMessages.MMSYSERR_INVALIDALIAS_EXCEPTION, inner)
        {

        }
        protected MMSYSERR_INVALIDALIAS_EXCEPTION(SerializationInfo info, StreamingContext context)
            : base(info, context)
        {

        }
    }

    /// <summary>
    /// The message comes from ErrorMessages.MMSYSERR_INVALPARAM_EXCEPTION.
    /// </summary>
    [Serializable()]
    public class MMSYSERR_INVALPARAM_EXCEPTION : BaseApplicationException
    {
        public MMSYSERR_INVALPARAM_EXCEPTION()
            : base(ErrorMessages.MMSYSERR_INVALPARAM_EXCEPTION)
        {

        }
        public MMSYSERR_INVALPARAM_EXCEPTION(Exception inner)
            : base(ErrorMessages.MMSYSERR_INVALPARAM_EXCEPTION, inner)
        {

        }
        protected MMSYSERR_INVALPARAM_EXCEPTION(SerializationInfo info, StreamingContext context)
            : base(info, context)
        {

        }
    }

    /// <summary>
    /// The message comes from ErrorMessages.MMSYSERR_KEYNOTFOUND_EXCEPTION.
    /// </summary>
    [Serializable()]
    public class MMSYSERR_KEYNOTFOUND_EXCEPTION : BaseApplicationException
    {
        public MMSYSERR_KEYNOTFOUND_EXCEPTION()
            : base(ErrorMessages.MMSYSERR_KEYNOTFOUND_EXCEPTION)
        {

        }
        public MMSYSERR_KEYNOTFOUND_EXCEPTION(Exception inner)
            : base(ErrorMessages.MMSYSERR_KEYNOTFOUND_EXCEPTION, inner)
        {

        }
        protected MMSYSERR_KEYNOTFOUND_EXCEPTION(SerializationInfo info, StreamingContext context)
            : base(info, context)
        {

        }
    }

    /// <summary>
    /// The message comes from ErrorMessages.MMSYSERR_NODRIVER_EXCEPTION; this is separate from
    /// MMSYSERR_NODRIVERCB_EXCEPTION below, and each has its own message.
    /// </summary>
    [Serializable()]
    public class MMSYSERR_NODRIVER_EXCEPTION : BaseApplicationException
    {
        public MMSYSERR_NODRIVER_EXCEPTION()
            : base(ErrorMessages.MMSYSERR_NODRIVER_EXCEPTION)
        {

        }
        public MMSYSERR_NODRIVER_EXCEPTION(Exception inner)
            : base(ErrorMessages.MMSYSERR_NODRIVER_EXCEPTION, inner)
        {

        }
        protected MMSYSERR_NODRIVER_EXCEPTION(SerializationInfo info, StreamingContext context)
            : base(info, context)
        {

        }
    }

    /// <summary>
    /// The message comes from ErrorMessages.MMSYSERR_NODRIVERCB_EXCEPTION.
    /// </summary>
    [Serializable()]
    public class MMSYSERR_NODRIVERCB_EXCEPTION : BaseApplicationException
    {
        public MMSYSERR_NODRIVERCB_EXCEPTION()
            : base(ErrorMessages.MMSYSERR_NODRIVERCB_EXCEPTION)
        {

        }
        public MMSYSERR_NODRIVERCB_EXCEPTION(Exception inner)
            : base(ErrorMessages.MMSYSERR_NODRIVERCB_EXCEPTION, inner)
        {

        }
        protected MMSYSERR_NODRIVERCB_EXCEPTION(SerializationInfo info, StreamingContext context)
            : base(info, context)
        {

        }
    }

    /// <summary>
    /// The message comes from ErrorMessages.MMSYSERR_NOMEM_EXCEPTION.
    /// </summary>
    [Serializable()]
    public class MMSYSERR_NOMEM_EXCEPTION : BaseApplicationException
    {
        public MMSYSERR_NOMEM_EXCEPTION()
            : base(ErrorMessages.MMSYSERR_NOMEM_EXCEPTION)
        {

        }
        public MMSYSERR_NOMEM_EXCEPTION(Exception inner)
            : base(ErrorMessages.MMSYSERR_NOMEM_EXCEPTION, inner)
        {

        }
        protected MMSYSERR_NOMEM_EXCEPTION(SerializationInfo info, StreamingContext context)
            : base(info, context)
        {

        }
    }

    /// <summary>
    /// The message comes from ErrorMessages.MMSYSERR_NOTENABLED_EXCEPTION.
    /// </summary>
    [Serializable()]
    public class MMSYSERR_NOTENABLED_EXCEPTION : BaseApplicationException
    {
        public MMSYSERR_NOTENABLED_EXCEPTION()
            : base(ErrorMessages.MMSYSERR_NOTENABLED_EXCEPTION)
        {

        }
        public MMSYSERR_NOTENABLED_EXCEPTION(Exception inner)
            : base(ErrorMessages.MMSYSERR_NOTENABLED_EXCEPTION, inner)
        {

        }
        protected MMSYSERR_NOTENABLED_EXCEPTION(SerializationInfo info, StreamingContext context)
            : base(info, context)
        {

        }
    }

    /// <summary>
    /// The message comes from ErrorMessages.MMSYSERR_NOTSUPPORTED_EXCEPTION.
    /// </summary>
    [Serializable()]
    public class MMSYSERR_NOTSUPPORTED_EXCEPTION : BaseApplicationException
    {
        public MMSYSERR_NOTSUPPORTED_EXCEPTION()
            : base(ErrorMessages.MMSYSERR_NOTSUPPORTED_EXCEPTION)
        {

        }
        public MMSYSERR_NOTSUPPORTED_EXCEPTION(Exception inner)
            : base(ErrorMessages.MMSYSERR_NOTSUPPORTED_EXCEPTION, inner)
        {

        }
        protected MMSYSERR_NOTSUPPORTED_EXCEPTION(SerializationInfo info, StreamingContext context)
            : base(info, context)
        {

        }
    }

    /// <summary>
    /// The message comes from ErrorMessages.MMSYSERR_READERROR_EXCEPTION; like every class here, it
    /// adds no members beyond its three constructors.
    /// </summary>
    [Serializable()]
    public class MMSYSERR_READERROR_EXCEPTION : BaseApplicationException
    {
        public MMSYSERR_READERROR_EXCEPTION()
            : base(ErrorMessages.MMSYSERR_READERROR_EXCEPTION)
        {

        }
        public MMSYSERR_READERROR_EXCEPTION(Exception inner)
            : base(ErrorMessages.MMSYSERR_READERROR_EXCEPTION, inner)
        {

        }
        /// <summary>
        /// Keep this constructor whenever the class is renamed or copied, or deserializing a stored
        /// instance will fail because no matching constructor is found.
        /// </summary>
        protected MMSYSERR_READERROR_EXCEPTION(SerializationInfo info, StreamingContext context)
            : base(info, context)
        {

        }
    }
}
