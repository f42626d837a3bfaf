using System;
using Microsoft.ApplicationBlocks.ExceptionManagement;
using System.Runtime.Serialization;

namespace Peldatro.WaveWrapper
{
    /// <summary>
    /// Thrown when DirectSoundPlayer cannot open the device or its buffers; the cause is the inner exception.
    /// </summary>
    [Serializable()]
    public class SoundPlayerInitException : BaseApplicationException
    {
        public SoundPlayerInitException(Exception inner)
            : base(ErrorMessages.SoundPlayerInitException, inner)
        {

        }
        protected SoundPlayerInitException(SerializationInfo info, StreamingContext context)
            : base(info, context)
        {

        }
    }

    /// <summary>
    /// Thrown when DirectSoundCapturer cannot start capture; the cause is the inner exception.
    /// </summary>
    [Serializable()]
    public class SoundCapturerInitException : BaseApplicationException
    {
        public SoundCapturerInitException(Exception inner)
            : base(ErrorMessages.SoundCapturerInitException, inner)
        {

        }
        protected SoundCapturerInitException(SerializationInfo info, StreamingContext context)
            : base(info, context)
        {

        }
    }

    /// <summary>
    /// Published when a ProcessCapturedBuffer handler fails; the handler's exception is the inner exception.
    /// </summary>
    [Serializable()]
    public class ProcessCapturedSoundBufferException : BaseApplicationException
    {
        public ProcessCapturedSoundBufferException(Exception inner)
            : base(ErrorMessages.ProcessCapturedSoundBufferException, inner)
        {

        }
        protected ProcessCapturedSoundBufferException(SerializationInfo info, StreamingContext context)
            : base(info, context)
        {

        }
    }

    /// <summary>
    /// Thrown when the window the static player is bound to no longer exists.
    /// </summary>
    [Serializable()]
    public class SoundDeviceParentMissingException : BaseApplicationException
    {
        public SoundDeviceParentMissingException()
            : base(ErrorMessages.SoundDeviceParentMissingException)
        {

        }
        protected SoundDeviceParentMissingException(SerializationInfo info, StreamingContext context)
            : base(info, context)
        {

        }
    }

    /// <summary>
    /// Thrown when AudioDirectRenderer is given a zero window handle.
    /// </summary>
    [Serializable()]
    public class CannotBindAudioDirectRenderToZerroHandlerException : BaseApplicationException
    {
        public CannotBindAudioDirectRenderToZerroHandlerException()
            : base(ErrorMessages.CannotBindAudioDirectRenderToZerroHandlerException)
        {

        }
        protected CannotBindAudioDirectRenderToZerroHandlerException(SerializationInfo info, StreamingContext context)
            : base(info, context)
        {

        }
    }
}
