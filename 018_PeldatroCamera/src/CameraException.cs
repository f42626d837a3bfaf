/*
 * Defines the serializable exceptions the camera code throws when motion detection, frame or audio
 * processing, alarms, talk, PTZ control, presets, remote file access or local file targets fail.
 * Each public constructor builds the message from an ErrorMessages resource string, formatting in
 * whatever context it is given: usually the ip of a ConString, or else a file name, an error code,
 * a tour number or a time range. Types deriving from DifferentPublishException also set
 * publishVariant to magasam in every public constructor. The rest derive from
 * BaseApplicationException and carry only the message and an optional inner exception. Every type
 * has a protected SerializationInfo constructor, and the types share no state.
 */
using System;
using System.Runtime.Serialization;
using Microsoft.ApplicationBlocks.ExceptionManagement;
using VideoSource;

namespace Peldatro.Camera
{

    /// <summary>
    /// Motion detection start failure for one camera; as a DifferentPublishException subclass, both
    /// public constructors set publishVariant after the base has stored the message.
    /// </summary>
    [global::System.Serializable]
    public class MotionDetectorStartException : Peldatro.DifferentPublishExceptions.DifferentPublishException
    {
        /// <summary>
        /// connParams.ip is read while the base arguments are built, so connParams must be
        /// non-null. A null ip is still accepted, because string.Format renders a null argument as
        /// empty text.
        /// </summary>
        public MotionDetectorStartException(ConString connParams)
            : base(string.Format(ErrorMessages.MotionDetectorStartException, connParams.ip))
        {
            // This assignment runs after the base constructor, so magasam replaces any value the
            // base may have assigned to publishVariant.
            publishVariant = Peldatro.DifferentPublishExceptions.PublishVariants.magasam;
        }

        /// <summary>
        /// Gives the same message as the one-argument form; inner is forwarded so the original
        /// failure stays reachable through InnerException.
        /// </summary>
        public MotionDetectorStartException(ConString connParams, System.Exception inner)
            : base(string.Format(ErrorMessages.MotionDetectorStartException, connParams.ip), inner)
        {
            publishVariant = Peldatro.DifferentPublishExceptions.PublishVariants.magasam;
        }

        /// <summary>
        /// Runtime serialization uses this to rebuild the exception. It assigns no publishVariant
        /// itself and leaves all restored state to the base constructor.
        /// </summary>
        protected MotionDetectorStartException(
        SerializationInfo info,
        StreamingContext context)
            : base(info, context)
        {

        }
    }


    /// <summary>
    /// Failure to save motion detector settings; it derives from BaseApplicationException, so it
    /// has no publish variant and holds only the formatted message and optional inner exception.
    /// </summary>
    [global::System.Serializable]
    public class MotionDetectorSettingsSaveException : BaseApplicationException
    {
        /// <summary>
        /// connParams is dereferenced without a check, so callers must pass a non-null value.
        /// </summary>
        public MotionDetectorSettingsSaveException(ConString connParams)
            : base(string.Format(ErrorMessages.MotionDetectorSettingsSaveException, connParams.ip))
        {
        }

        public MotionDetectorSettingsSaveException(ConString connParams, System.Exception inner)
            : base(string.Format(ErrorMessages.MotionDetectorSettingsSaveException, connParams.ip), inner)
        {
        }

        protected MotionDetectorSettingsSaveException(
        SerializationInfo info,
        StreamingContext context)
            : base(info, context)
        {

        }
    }


    /// <summary>
    /// Failure while processing a new video frame; unlike most ConString-based types here, both
    /// public constructors accept a null connParams.
    /// </summary>
    [global::System.Serializable]
    public class NewFrameProcessingException : Peldatro.DifferentPublishExceptions.DifferentPublishException
    {
        /// <summary>
        /// The conditional substitutes "" when connParams or its ip is null, so this argument can
        /// never raise a NullReferenceException. For example, a null connParams formats the
        /// template with "" as argument 0.
        /// </summary>
        public NewFrameProcessingException(ConString connParams)
            : base(string.Format(ErrorMessages.NewFrameProcessingException,(connParams!=null && connParams.ip!=null)? connParams.ip:""))
        {
            publishVariant = Peldatro.DifferentPublishExceptions.PublishVariants.magasam;
        }

        /// <summary>
        /// Applies the same null guard as the constructor above and forwards the inner exception.
        /// </summary>
        public NewFrameProcessingException(ConString connParams, System.Exception inner)
            : base(string.Format(ErrorMessages.NewFrameProcessingException, (connParams != null && connParams.ip != null) ? connParams.ip : ""), inner)
        {
            publishVariant = Peldatro.DifferentPublishExceptions.PublishVariants.magasam;
        }

        protected NewFrameProcessingException(
        SerializationInfo info,
        StreamingContext context)
            : base(info, context)
        {

        }
    }

    /// <summary>
    /// Audio counterpart of NewFrameProcessingException, with the same null handling for connParams
    /// and the same magasam variant.
    /// </summary>
    [global::System.Serializable]
    public class CapituredAudioFrameProcessingException : Peldatro.DifferentPublishExceptions.DifferentPublishException
    {
        /// <summary>
        /// When connParams or its ip is null, "" becomes the single format argument, so the message
        /// is still produced.
        /// </summary>
        public CapituredAudioFrameProcessingException(ConString connParams)
            : base(string.Format(ErrorMessages.CapituredAudioFrameProcessingException, (connParams != null && connParams.ip != null) ? connParams.ip : ""))
        {
            publishVariant = Peldatro.DifferentPublishExceptions.PublishVariants.magasam;
        }

        public CapituredAudioFrameProcessingException(ConString connParams, System.Exception inner)
            : base(string.Format(ErrorMessages.CapituredAudioFrameProcessingException, (connParams != null && connParams.ip != null) ? connParams.ip : ""), inner)
        {
            publishVariant = Peldatro.DifferentPublishExceptions.PublishVariants.magasam;
        }

        /// <summary>
        /// Rebuilds from serialized data; publishVariant is not set here.
        /// </summary>
        protected CapituredAudioFrameProcessingException(
        SerializationInfo info,
        StreamingContext context)
            : base(info, context)
        {

        }
    }

    /// <summary>
    /// Failure while handling an alarm-on event; the ip of a non-null connParams is the only format
    /// argument.
    /// </summary>
    [global::System.Serializable]
    public class OnAlarmProcessingException : BaseApplicationException
    {
        public OnAlarmProcessingException(ConString connParams)
            : base(string.Format(ErrorMessages.OnAlarmProcessingException, connParams.ip))
        {
        }

        /// <summary>
        /// Same message as above, with the underlying error kept as InnerException.
        /// </summary>
        public OnAlarmProcessingException(ConString connParams, System.Exception inner)
            : base(string.Format(ErrorMessages.OnAlarmProcessingException, connParams.ip), inner)
        {
        }

        protected OnAlarmProcessingException(
        SerializationInfo info,
        StreamingContext context)
            : base(info, context)
        {

        }
    }

    /// <summary>
    /// Failure to create an optional audio stream. It takes no camera context, so the resource text
    /// becomes the message directly, without passing through string.Format.
    /// </summary>
    [global::System.Serializable]
    public class OptionalAudioStreamCreatingException : BaseApplicationException
    {
        /// <summary>
        /// Because string.Format is not involved, any braces in the resource text stay literal
        /// instead of being read as placeholders.
        /// </summary>
        public OptionalAudioStreamCreatingException()
            : base(ErrorMessages.OptionalAudioStreamCreatingException)
        {
        }

        public OptionalAudioStreamCreatingException(System.Exception inner)
            : base(ErrorMessages.OptionalAudioStreamCreatingException, inner)
        {
        }

        protected OptionalAudioStreamCreatingException(
        SerializationInfo info,
        StreamingContext context)
            : base(info, context)
        {

        }
    }

    /// <summary>
    /// Alarm-off counterpart of OnAlarmProcessingException, formatted the same way from
    /// connParams.ip.
    /// </summary>
    [global::System.Serializable]
    public class OffAlarmProcessingException : BaseApplicationException
    {
        public OffAlarmProcessingException(ConString connParams)
            : base(string.Format(ErrorMessages.OffAlarmProcessingException, connParams.ip))
        {
        }

        public OffAlarmProcessingException(ConString connParams, System.Exception inner)
            : base(string.Format(ErrorMessages.OffAlarmProcessingException, connParams.ip), inner)
        {
        }

        protected OffAlarmProcessingException(
        SerializationInfo info,
        StreamingContext context)
            : base(info, context)
        {

        }
    }

    /// <summary>
    /// Failure while handling a received audio detector packet; unlike the other ConString-based
    /// types, it formats connParams.Host rather than ip.
    /// </summary>
    [global::System.Serializable]
    public class AudioDetectorPacketReceivedException : BaseApplicationException
    {
        /// <summary>
        /// Only connParams itself is null-checked. A non-null connParams with a null Host still
        /// formats, because string.Format renders a null argument as empty.
        /// </summary>
        public AudioDetectorPacketReceivedException(ConString connParams)
            : base(string.Format(ErrorMessages.AudioDetectorPacketReceivedException, (connParams!=null)?connParams.Host:""))
        {
        }

        /// <summary>
        /// Same guard on connParams as above, with the inner exception forwarded.
        /// </summary>
        public AudioDetectorPacketReceivedException(ConString connParams, System.Exception inner)
            : base(string.Format(ErrorMessages.AudioDetectorPacketReceivedException, (connParams!=null)? connParams.Host:""), inner)
        {
        }

        protected AudioDetectorPacketReceivedException(
        SerializationInfo info,
        StreamingContext context)
            : base(info, context)
        {

        }
    }

    /// <summary>
    /// Permission failure with two message templates: one used without a security level and one
    /// used with the user's level.
    /// </summary>
    [global::System.Serializable]
    public class PermissionRestrictionException : BaseApplicationException
    {
        /// <summary>
        /// Passes "" as the second format argument, so the no-level template gets an empty value
        /// where a level would otherwise go.
        /// </summary>
        public PermissionRestrictionException(ConString connParams)
            : base(string.Format(ErrorMessages.PermissionRestrictionException, connParams.ip, ""))
        {
        }

        /// <summary>
        /// Switches to PermissionRestrictionWithLevelException, with ip as argument 0 and
        /// level.ToString() as argument 1.
        /// </summary>
        public PermissionRestrictionException(ConString connParams, UserSecurityLevelType level)
            : base(string.Format(ErrorMessages.PermissionRestrictionWithLevelException, connParams.ip, level.ToString()))
        {
        }

        /// <summary>
        /// Inner-exception form of the no-level constructor; it still passes "" as the second
        /// argument.
        /// </summary>
        public PermissionRestrictionException(ConString connParams, System.Exception inner)
            : base(string.Format(ErrorMessages.PermissionRestrictionException, connParams.ip,""), inner)
        {
        }

        /// <summary>
        /// Inner-exception form of the level constructor, using the same template and argument
        /// order.
        /// </summary>
        public PermissionRestrictionException(ConString connParams, UserSecurityLevelType level, System.Exception inner)
            : base(string.Format(ErrorMessages.PermissionRestrictionWithLevelException, connParams.ip, level.ToString()), inner)
        {
        }

        protected PermissionRestrictionException(
        SerializationInfo info,
        StreamingContext context)
            : base(info, context)
        {
        }
    }

    /// <summary>
    /// Failure when calling a preset; the message is fixed and carries no camera context.
    /// </summary>
    [global::System.Serializable]
    public class PresetCallException : BaseApplicationException
    {
        public PresetCallException()
            : base(ErrorMessages.PresetCallException)
        {
        }

        public PresetCallException(System.Exception inner)
            : base(ErrorMessages.PresetCallException, inner)
        {
        }

        protected PresetCallException(
        SerializationInfo info,
        StreamingContext context)
            : base(info, context)
        {
        }
    }

    /// <summary>
    /// Failure configuring presets on the camera whose ip is given by a non-null connParams.
    /// </summary>
    [global::System.Serializable]
    public class PresetConfigException : BaseApplicationException
    {
        public PresetConfigException(ConString connParams)
            : base(string.Format(ErrorMessages.PresetConfigException, connParams.ip))
        {
        }

        public PresetConfigException(ConString connParams, System.Exception inner)
            : base(string.Format(ErrorMessages.PresetConfigException, connParams.ip), inner)
        {
        }

        protected PresetConfigException(
        SerializationInfo info,
        StreamingContext context)
            : base(info, context)
        {
        }
    }

    /// <summary>
    /// Failure reading data from the PTZ controller; the message is the resource text unchanged.
    /// </summary>
    [global::System.Serializable]
    public class PTZControllerGetDataException : BaseApplicationException
    {
        public PTZControllerGetDataException()
            : base(ErrorMessages.PTZControllerGetDataException)
        {
        }

        public PTZControllerGetDataException(System.Exception inner)
            : base(ErrorMessages.PTZControllerGetDataException, inner)
        {
        }

        protected PTZControllerGetDataException(
        SerializationInfo info,
        StreamingContext context)
            : base(info, context)
        {
        }
    }

    /// <summary>
    /// Failure initialising the PTZ controller; there are no format arguments, so every instance
    /// carries the same text.
    /// </summary>
    [global::System.Serializable]
    public class PTZControllerInitException : BaseApplicationException
    {
        public PTZControllerInitException()
            : base(ErrorMessages.PTZControllerInitException)
        {
        }

        public PTZControllerInitException(System.Exception inner)
            : base(ErrorMessages.PTZControllerInitException, inner)
        {
        }

        protected PTZControllerInitException(
        SerializationInfo info,
        StreamingContext context)
            : base(info, context)
        {
        }
    }

    /// <summary>
    /// Failure writing data to the PTZ controller, built the same way as the other two PTZ types.
    /// </summary>
    [global::System.Serializable]
    public class PTZControllerSetDataException : BaseApplicationException
    {
        public PTZControllerSetDataException()
            : base(ErrorMessages.PTZControllerSetDataException)
        {
        }

        public PTZControllerSetDataException(System.Exception inner)
            : base(ErrorMessages.PTZControllerSetDataException, inner)
        {
        }

        protected PTZControllerSetDataException(
        SerializationInfo info,
        StreamingContext context)
            : base(info, context)
        {
        }
    }

    /// <summary>
    /// Raised when a record stream cannot be locked; fileName is the only format argument, and a
    /// null fileName renders as empty.
    /// </summary>
    [global::System.Serializable]
    public class RecordStreamLockException : BaseApplicationException
    {
        public RecordStreamLockException(string fileName)
            : base(string.Format(ErrorMessages.RecordStreamLockException, fileName))
        {
        }

        public RecordStreamLockException(string fileName, System.Exception inner)
            : base(string.Format(ErrorMessages.RecordStreamLockException, fileName), inner)
        {
        }

        protected RecordStreamLockException(
        SerializationInfo info,
        StreamingContext context)
            : base(info, context)
        {
        }
    }

    /// <summary>
    /// Failure closing a remote file. The camera address is passed as a plain string rather than a
    /// ConString, together with the file name and an HHERR_CODE.
    /// </summary>
    [global::System.Serializable]
    public class RemoteFileCloseException : Peldatro.DifferentPublishExceptions.DifferentPublishException
    {
        /// <summary>
        /// Format arguments are cameraIP, fileName and err.ToString(), in positions 0, 1 and 2.
        /// </summary>
        public RemoteFileCloseException(string cameraIP, string fileName, VideoSource.HHERR_CODE err)
            : base(string.Format(ErrorMessages.RemoteFileCloseException, cameraIP, fileName, err.ToString()))
        {
            publishVariant = Peldatro.DifferentPublishExceptions.PublishVariants.magasam;
        }

        /// <summary>
        /// Same argument order as above, with the underlying exception kept as InnerException.
        /// </summary>
        public RemoteFileCloseException(string cameraIP, string fileName, VideoSource.HHERR_CODE err, System.Exception inner)
            : base(string.Format(ErrorMessages.RemoteFileCloseException, cameraIP, fileName, err.ToString()), inner)
        {
            publishVariant = Peldatro.DifferentPublishExceptions.PublishVariants.magasam;
        }

        protected RemoteFileCloseException(
        SerializationInfo info,
        StreamingContext context)
            : base(info, context)
        {

        }
    }


    /// <summary>
    /// Failure enumerating remote files; its only public constructor requires an inner exception,
    /// so it always wraps an underlying error.
    /// </summary>
    [global::System.Serializable]
    public class RemoteFileEnumerationException : Peldatro.DifferentPublishExceptions.DifferentPublishException
    {
        /// <summary>
        /// fileName is argument 0 and the ip is argument 1, reversed from the other remote file
        /// types. A null conParams becomes "---" here rather than an empty string.
        /// </summary>
        public RemoteFileEnumerationException(string fileName, ConString conParams, System.Exception inner)
            : base(string.Format(ErrorMessages.RemoteFileEnumerationException, fileName, conParams!=null?conParams.ip:"---"), inner)
        {
            publishVariant = Peldatro.DifferentPublishExceptions.PublishVariants.magasam;
        }

        protected RemoteFileEnumerationException(
        SerializationInfo info,
        StreamingContext context)
            : base(info, context)
        {

        }
    }


    /// <summary>
    /// Failure opening a remote file, with four public constructors: with or without an HHERR_CODE,
    /// each with or without an inner exception.
    /// </summary>
    [global::System.Serializable]
    public class RemoteFileOpeningException : Peldatro.DifferentPublishExceptions.DifferentPublishException
    {
        /// <summary>
        /// With a code, the RemoteFileOpeningException template receives cameraIP, fileName and
        /// err.ToString() as arguments 0 to 2.
        /// </summary>
        public RemoteFileOpeningException(string cameraIP, string fileName, VideoSource.HHERR_CODE err)
            : base(string.Format(ErrorMessages.RemoteFileOpeningException, cameraIP, fileName, err.ToString()))
        {
            publishVariant = Peldatro.DifferentPublishExceptions.PublishVariants.magasam;
        }

        /// <summary>
        /// Without a code, the RemoteFileOpeningExceptionNoCode template is used with just cameraIP
        /// and fileName as arguments 0 and 1.
        /// </summary>
        public RemoteFileOpeningException(string cameraIP, string fileName)
            : base(string.Format(ErrorMessages.RemoteFileOpeningExceptionNoCode, cameraIP, fileName))
        {
            publishVariant = Peldatro.DifferentPublishExceptions.PublishVariants.magasam;
        }

   

        /// <summary>
        /// Coded form with an inner exception; it uses the same template and argument order as the
        /// coded form above.
        /// </summary>
        public RemoteFileOpeningException(string cameraIP, string fileName, VideoSource.HHERR_CODE err, System.Exception inner)
            : base(string.Format(ErrorMessages.RemoteFileOpeningException, cameraIP, fileName, err.ToString()), inner)
        {
            publishVariant = Peldatro.DifferentPublishExceptions.PublishVariants.magasam;
        }

        /// <summary>
        /// Uncoded form with an inner exception; it uses the NoCode template like the two-argument
        /// constructor.
        /// </summary>
        public RemoteFileOpeningException(string cameraIP, string fileName, System.Exception inner)
            : base(string.Format(ErrorMessages.RemoteFileOpeningExceptionNoCode, cameraIP, fileName), inner)
        {
            publishVariant = Peldatro.DifferentPublishExceptions.PublishVariants.magasam;
        }


      


        protected RemoteFileOpeningException(
        SerializationInfo info,
        StreamingContext context)
            : base(info, context)
        {

        }
    }


    /// <summary>
    /// Timeout while opening a remote file. It derives from DifferentPublishException directly, not
    /// from RemoteFileOpeningException, so a catch for that type does not catch this one.
    /// </summary>
    [global::System.Serializable]
    public class RemoteFileOpeningTimeoutException : Peldatro.DifferentPublishExceptions.DifferentPublishException
    {
        /// <summary>
        /// Argument order matches RemoteFileOpeningException: cameraIP, fileName, then
        /// err.ToString().
        /// </summary>
        public RemoteFileOpeningTimeoutException(string cameraIP, string fileName, VideoSource.HHERR_CODE err)
            : base(string.Format(ErrorMessages.RemoteFileOpeningTimeoutException, cameraIP, fileName, err.ToString()))
        {
            publishVariant = Peldatro.DifferentPublishExceptions.PublishVariants.magasam;
        }

        public RemoteFileOpeningTimeoutException(string cameraIP, string fileName, VideoSource.HHERR_CODE err, System.Exception inner)
            : base(string.Format(ErrorMessages.RemoteFileOpeningTimeoutException, cameraIP, fileName, err.ToString()), inner)
        {
            publishVariant = Peldatro.DifferentPublishExceptions.PublishVariants.magasam;
        }

        protected RemoteFileOpeningTimeoutException(
        SerializationInfo info,
        StreamingContext context)
            : base(info, context)
        {

        }
    }


    /// <summary>
    /// Failure reading a remote file, taking the same cameraIP, fileName and HHERR_CODE arguments
    /// as the close and open types.
    /// </summary>
    [global::System.Serializable]
    public class RemoteFileReadException : Peldatro.DifferentPublishExceptions.DifferentPublishException
    {
        public RemoteFileReadException(string cameraIP, string fileName, VideoSource.HHERR_CODE err)
            : base(string.Format(ErrorMessages.RemoteFileReadException, cameraIP, fileName, err.ToString()))
        {
            publishVariant = Peldatro.DifferentPublishExceptions.PublishVariants.magasam;
        }

        public RemoteFileReadException(string cameraIP, string fileName, VideoSource.HHERR_CODE err, System.Exception inner)
            : base(string.Format(ErrorMessages.RemoteFileReadException, cameraIP, fileName, err.ToString()), inner)
        {
            publishVariant = Peldatro.DifferentPublishExceptions.PublishVariants.magasam;
        }

        protected RemoteFileReadException(
        SerializationInfo info,
        StreamingContext context)
            : base(info, context)
        {

        }
    }

    /// <summary>
    /// Failure seeking within a remote file; its message is formatted like the read and close
    /// types, with cameraIP, fileName and err.ToString().
    /// </summary>
    [global::System.Serializable]
    public class RemoteFileSeekException : Peldatro.DifferentPublishExceptions.DifferentPublishException
    {
        public RemoteFileSeekException(string cameraIP, string fileName, VideoSource.HHERR_CODE err)
            : base(string.Format(ErrorMessages.RemoteFileSeekException, cameraIP, fileName, err.ToString()))
        {
            // Every public constructor in this family sets the same variant, so instances differ
            // only in message and inner exception.
            publishVariant = Peldatro.DifferentPublishExceptions.PublishVariants.magasam;
        }

        public RemoteFileSeekException(string cameraIP, string fileName, VideoSource.HHERR_CODE err, System.Exception inner)
            : base(string.Format(ErrorMessages.RemoteFileSeekException, cameraIP, fileName, err.ToString()), inner)
        {
            publishVariant = Peldatro.DifferentPublishExceptions.PublishVariants.magasam;
        }

        protected RemoteFileSeekException(
        SerializationInfo info,
        StreamingContext context)
            : base(info, context)
        {

        }
    }

    /// <summary>
    /// Failure searching remote files over a time range, with one template that includes a span and
    /// one that does not.
    /// </summary>
    [global::System.Serializable]
    public class RemoteFileSearchException : Peldatro.DifferentPublishExceptions.DifferentPublishException
    {
        /// <summary>
        /// Six arguments are passed in order: ip, span low and high bounds, interval low and high
        /// bounds, then err.ToString(). Each bound is formatted as two-digit day and month,
        /// four-digit year, then 24-hour hours and minutes. The dots stay literal, while ':'
        /// becomes the current culture's time separator.
        /// </summary>
        public RemoteFileSearchException(ConString conParams, TimeSpanBound span, TimeSpanBound interval, HHERR_CODE err)
            : base(string.Format(ErrorMessages.RemoteFileSearchException, conParams.ip, span.lowBound.ToString("dd.MM.yyyy HH:mm"), span.highBound.ToString("dd.MM.yyyy HH:mm"), interval.lowBound.ToString("dd.MM.yyyy HH:mm"), interval.highBound.ToString("dd.MM.yyyy HH:mm"), err.ToString()))
        {
            publishVariant = Peldatro.DifferentPublishExceptions.PublishVariants.magasam;
        }

        /// <summary>
        /// Same six arguments and formatting as the constructor above, with the inner exception
        /// forwarded.
        /// </summary>
        public RemoteFileSearchException(ConString conParams, TimeSpanBound span, TimeSpanBound interval, HHERR_CODE err, System.Exception inner)
            : base(string.Format(ErrorMessages.RemoteFileSearchException, conParams.ip, span.lowBound.ToString("dd.MM.yyyy HH:mm"), span.highBound.ToString("dd.MM.yyyy HH:mm"), interval.lowBound.ToString("dd.MM.yyyy HH:mm"), interval.highBound.ToString("dd.MM.yyyy HH:mm"), err.ToString()), inner)
        {
            publishVariant = Peldatro.DifferentPublishExceptions.PublishVariants.magasam;
        }

         /// <summary>
         /// Uses the RemoteFileSearchExceptionNoSpan template with four arguments: ip, interval low
         /// bound, interval high bound and err.ToString(). This form exists only with an inner
         /// exception.
         /// </summary>
         public RemoteFileSearchException(ConString conParams, TimeSpanBound interval, HHERR_CODE err, System.Exception inner)
            : base(string.Format(ErrorMessages.RemoteFileSearchExceptionNoSpan, conParams.ip, interval.lowBound.ToString("dd.MM.yyyy HH:mm"), interval.highBound.ToString("dd.MM.yyyy HH:mm"),  err.ToString()), inner)
        {
            publishVariant = Peldatro.DifferentPublishExceptions.PublishVariants.magasam;
        }

       

         protected RemoteFileSearchException(
        SerializationInfo info,
        StreamingContext context)
            : base(info, context)
        {

        }
    }

    /// <summary>
    /// Failure reading a frame from a remote file; it takes the same cameraIP, fileName and
    /// HHERR_CODE arguments as the other remote file types.
    /// </summary>
    [global::System.Serializable]
    public class RemoteFileFrameReadException : Peldatro.DifferentPublishExceptions.DifferentPublishException
    {
        public RemoteFileFrameReadException(string cameraIP, string fileName, VideoSource.HHERR_CODE err)
            : base(string.Format(ErrorMessages.RemoteFileFrameReadException, cameraIP, fileName, err.ToString()))
        {
            publishVariant = Peldatro.DifferentPublishExceptions.PublishVariants.magasam;
        }

        public RemoteFileFrameReadException(string cameraIP, string fileName, VideoSource.HHERR_CODE err, System.Exception inner)
            : base(string.Format(ErrorMessages.RemoteFileFrameReadException, cameraIP, fileName, err.ToString()), inner)
        {
            publishVariant = Peldatro.DifferentPublishExceptions.PublishVariants.magasam;
        }

               
        protected RemoteFileFrameReadException(
        SerializationInfo info,
        StreamingContext context)
            : base(info, context)
        {

        }
    }

    /// <summary>
    /// Failure requesting a frame at a given time, built with the same null guard on connParams as
    /// the frame processing types.
    /// </summary>
    [global::System.Serializable]
    public class RequestFrameException : Peldatro.DifferentPublishExceptions.DifferentPublishException
    {
        /// <summary>
        /// The ip falls back to "" when connParams or ip is null. frameTime goes through
        /// ToLongTimeString, which gives only the time of day in the current culture's long time
        /// pattern, so the date is not in the message.
        /// </summary>
        public RequestFrameException(ConString connParams, DateTime frameTime)
            : base(string.Format(ErrorMessages.RequestFrameException, (connParams != null && connParams.ip != null) ? connParams.ip : "", frameTime.ToLongTimeString()))
        {
            publishVariant = Peldatro.DifferentPublishExceptions.PublishVariants.magasam;
        }

        public RequestFrameException(ConString connParams, DateTime frameTime, System.Exception inner)
            : base(string.Format(ErrorMessages.RequestFrameException, (connParams != null && connParams.ip != null) ? connParams.ip : "", frameTime.ToLongTimeString()), inner)
        {
            publishVariant = Peldatro.DifferentPublishExceptions.PublishVariants.magasam;
        }

        protected RequestFrameException(
        SerializationInfo info,
        StreamingContext context)
            : base(info, context)
        {

        }
    }

    
    /// <summary>
    /// Failure restoring from a repository for the camera given by a non-null connParams.
    /// </summary>
    [global::System.Serializable]
    public class RestoringFromRepositoryException : BaseApplicationException
    {
        public RestoringFromRepositoryException(ConString connParams)
            : base(string.Format(ErrorMessages.RestoringFromRepositoryException, connParams.ip))
        {
        }

        public RestoringFromRepositoryException(ConString connParams, System.Exception inner)
            : base(string.Format(ErrorMessages.RestoringFromRepositoryException, connParams.ip), inner)
        {
        }

        protected RestoringFromRepositoryException(
        SerializationInfo info,
        StreamingContext context)
            : base(info, context)
        {
        }
    }

    /// <summary>
    /// Failure setting a default camera parameter, with an optional name of the parameter involved.
    /// </summary>
    [global::System.Serializable]
    public class SetDefaultCameraParameterException : BaseApplicationException
    {
        public SetDefaultCameraParameterException(ConString connParams)
            : base(string.Format(ErrorMessages.SetDefaultCameraParameterException, connParams.ip))
        {
        }

        /// <summary>
        /// Appends Messages.OnParameter, formatted with instring, directly after the main formatted
        /// text; no separator is added here. No constructor combines instring with an inner
        /// exception.
        /// </summary>
        public SetDefaultCameraParameterException(ConString connParams, string instring)
            : base(string.Format(ErrorMessages.SetDefaultCameraParameterException, connParams.ip) + string.Format(Messages.OnParameter, instring))
        {
        }

        public SetDefaultCameraParameterException(ConString connParams, System.Exception inner)
            : base(string.Format(ErrorMessages.SetDefaultCameraParameterException, connParams.ip), inner)
        {
        }

        protected SetDefaultCameraParameterException(
        SerializationInfo info,
        StreamingContext context)
            : base(info, context)
        {
        }
    }

    /// <summary>
    /// All three public constructors format the SetValueNamesException template with connParams.ip.
    /// </summary>
    [global::System.Serializable]
    public class SetTestParametersException : BaseApplicationException
    {
        public SetTestParametersException(ConString connParams)
            : base(string.Format(ErrorMessages.SetValueNamesException, connParams.ip))
        {
        }

        /// <summary>
        /// Like SetDefaultCameraParameterException, it appends Messages.OnParameter formatted with
        /// instring after the main message.
        /// </summary>
        public SetTestParametersException(ConString connParams, string instring)
            : base(string.Format(ErrorMessages.SetValueNamesException, connParams.ip) + string.Format(Messages.OnParameter, instring))
        {
        }

        public SetTestParametersException(ConString connParams, System.Exception inner)
            : base(string.Format(ErrorMessages.SetValueNamesException, connParams.ip), inner)
        {
        }

        protected SetTestParametersException(
        SerializationInfo info,
        StreamingContext context)
            : base(info, context)
        {
        }
    }


    /// <summary>
    /// Raised when the RTSP setting cannot be changed on the camera given by a non-null connParams.
    /// </summary>
    [global::System.Serializable]
    public class RTSPCannotChangedException : BaseApplicationException
    {
        public RTSPCannotChangedException(ConString connParams)
            : base(string.Format(ErrorMessages.RTSPCannotChangedException, connParams.ip))
        {
        }

        public RTSPCannotChangedException(ConString connParams, System.Exception inner)
            : base(string.Format(ErrorMessages.RTSPCannotChangedException, connParams.ip), inner)
        {
        }

        protected RTSPCannotChangedException(
        SerializationInfo info,
        StreamingContext context)
            : base(info, context)
        {
        }
    }

    /// <summary>
    /// Failure starting talk mode; besides the message it carries a flag telling whether talk mode
    /// was busy.
    /// </summary>
    [global::System.Serializable]
    public class TalkInitException : Peldatro.DifferentPublishExceptions.DifferentPublishException
    {
        /// <summary>
        /// Public code can read this flag, but only this type and its subclasses can set it,
        /// because the setter is protected.
        /// </summary>
        public bool IsTalkModeBusy
        {
            get;
            protected set;
        }

        /// <summary>
        /// isTalkModeBusy defaults to false, so a call with only connParams reports the talk mode
        /// as not busy.
        /// </summary>
        public TalkInitException(ConString connParams, bool isTalkModeBusy = false)
            : base(string.Format(ErrorMessages.TalkInitException, connParams.ip))
        {
            publishVariant = Peldatro.DifferentPublishExceptions.PublishVariants.magasam;
            // The busy state is not part of the message text, so callers must read this property
            // to tell a busy talk mode apart from other init failures.
            IsTalkModeBusy = isTalkModeBusy;
        }

        /// <summary>
        /// inner comes before the flag because C# requires optional parameters to come last.
        /// </summary>
        public TalkInitException(ConString connParams, System.Exception inner, bool isTalkModeBusy = false)
            : base(string.Format(ErrorMessages.TalkInitException, connParams.ip), inner)
        {
            publishVariant = Peldatro.DifferentPublishExceptions.PublishVariants.magasam;
            IsTalkModeBusy = isTalkModeBusy;
        }

        protected TalkInitException(
        SerializationInfo info,
        StreamingContext context)
            : base(info, context)
        {
        }
    }

    /// <summary>
    /// Failure stopping talk mode on the camera given by a non-null connParams.
    /// </summary>
    [global::System.Serializable]
    public class TalkStopException : BaseApplicationException
    {
        public TalkStopException(ConString connParams)
            : base(string.Format(ErrorMessages.TalkStopException, connParams.ip))
        {
        }

        public TalkStopException(ConString connParams, System.Exception inner)
            : base(string.Format(ErrorMessages.TalkStopException, connParams.ip), inner)
        {
        }

        protected TalkStopException(
        SerializationInfo info,
        StreamingContext context)
            : base(info, context)
        {
        }
    }

    /// <summary>
    /// Target file duplication, reported with fileName as the only format argument.
    /// </summary>
    [global::System.Serializable]
    public class TargetFileDuplicationException : BaseApplicationException
    {
        public TargetFileDuplicationException(string fileName)
            : base(string.Format(ErrorMessages.TargetFileDuplicationException, fileName))
        {
        }

        public TargetFileDuplicationException(string fileName, System.Exception inner)
            : base(string.Format(ErrorMessages.TargetFileDuplicationException, fileName), inner)
        {
        }

        protected TargetFileDuplicationException(
        SerializationInfo info,
        StreamingContext context)
            : base(info, context)
        {

        }
    }

    /// <summary>
    /// Failure creating a target folder; folderName is argument 0 and connParams.ip is argument 1.
    /// </summary>
    [global::System.Serializable]
    public class TargetFolderCreatingException : BaseApplicationException
    {
        public TargetFolderCreatingException(ConString connParams, string folderName)
            : base(string.Format(ErrorMessages.TargetFolderCreatingException, folderName, connParams.ip))
        {

        }

        public TargetFolderCreatingException(ConString connParams, string folderName, System.Exception inner)
            : base(string.Format(ErrorMessages.TargetFolderCreatingException, folderName, connParams.ip), inner)
        {

        }

        protected TargetFolderCreatingException(
        SerializationInfo info,
        StreamingContext context)
            : base(info, context)
        {

        }
    }

    /// <summary>
    /// tourNum is argument 0 and is formatted with current culture number rules, so tour 3 appears
    /// as "3"; connParams.ip is argument 1.
    /// </summary>
    [global::System.Serializable]
    public class TourNotFoundException : BaseApplicationException
    {
        public TourNotFoundException(int tourNum, ConString connParams)
            : base(string.Format(ErrorMessages.TourNotFoundException, tourNum, connParams.ip))
        {
        }

        public TourNotFoundException(int tourNum, ConString connParams, System.Exception inner)
            : base(string.Format(ErrorMessages.TourNotFoundException, tourNum, connParams.ip), inner)
        {
        }

        protected TourNotFoundException(
        SerializationInfo info,
        StreamingContext context)
            : base(info, context)
        {
        }
    }

    /// <summary>
    /// Unexpected frame format, reported with a fixed message and no arguments.
    /// </summary>
    [global::System.Serializable]
    public class UnexpectedFrameFormatException : BaseApplicationException
    {
        public UnexpectedFrameFormatException()
            : base(ErrorMessages.UnexpectedFrameFormatException)
        {

        }
        public UnexpectedFrameFormatException(System.Exception inner)
            : base(ErrorMessages.UnexpectedFrameFormatException, inner)
        {

        }

        protected UnexpectedFrameFormatException(
        SerializationInfo info,
        StreamingContext context)
            : base(info, context)
        {

        }
    }

    /// <summary>
    /// Unknown container, with the format name as the only format argument.
    /// </summary>
    [global::System.Serializable]
    public class UnknownContainerException : BaseApplicationException
    {
        public UnknownContainerException(string format)
            : base(string.Format(ErrorMessages.UnknownContainerException, format))
        {
        }

        public UnknownContainerException(string format, System.Exception inner)
            : base(string.Format(ErrorMessages.UnknownContainerException, format), inner)
        {
        }

        protected UnknownContainerException(
        SerializationInfo info,
        StreamingContext context)
            : base(info, context)
        {

        }
    }
    /// <summary>
    /// Unknown firmware type; type is the single format argument, and a null value renders as
    /// empty.
    /// </summary>
    [global::System.Serializable]
    public class UnknownFirmwareTypeException : BaseApplicationException
    {
        public UnknownFirmwareTypeException(string type)
            : base(string.Format(ErrorMessages.UnknownFirmwareTypeException, type))
        {
        }

        public UnknownFirmwareTypeException(string type, System.Exception inner)
            : base(string.Format(ErrorMessages.UnknownFirmwareTypeException, type), inner)
        {
        }

        protected UnknownFirmwareTypeException(
        SerializationInfo info,
        StreamingContext context)
            : base(info, context)
        {

        }
    }

    /// <summary>
    /// Unsupported audio format, with the format name as the only format argument.
    /// </summary>
    [global::System.Serializable]
    public class UnsuppotedAudioFormatException : BaseApplicationException
    {
        public UnsuppotedAudioFormatException(string format)
            : base(string.Format(ErrorMessages.UnsuppotedAudioFormatException, format))
        {
        }

        public UnsuppotedAudioFormatException(string format, System.Exception inner)
            : base(string.Format(ErrorMessages.UnsuppotedAudioFormatException, format), inner)
        {
        }

        protected UnsuppotedAudioFormatException(
        SerializationInfo info,
        StreamingContext context)
            : base(info, context)
        {

        }
    }

    /// <summary>
    /// Unsupported optional audio stream for the container passed in; container is the single
    /// format argument.
    /// </summary>
    [global::System.Serializable]
    public class UnsuppotedOptionalAudioStreamException : BaseApplicationException
    {
        public UnsuppotedOptionalAudioStreamException(string container)
            : base(string.Format(ErrorMessages.UnsuppotedOptionalAudioStreamException, container))
        {
        }

        public UnsuppotedOptionalAudioStreamException(string container, System.Exception inner)
            : base(string.Format(ErrorMessages.UnsuppotedOptionalAudioStreamException, container), inner)
        {
        }

        protected UnsuppotedOptionalAudioStreamException(
        SerializationInfo info,
        StreamingContext context)
            : base(info, context)
        {

        }
    }
}
