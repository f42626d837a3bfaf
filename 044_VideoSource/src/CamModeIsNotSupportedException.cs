/*
 * Exception whose message is the ErrorMessages.CamModeIsNotSupportedException template filled with
 * the given model string, optionally wrapping the cause. Unlike the BaseApplicationException types
 * beside it, it derives from DifferentPublishException, and it supports deserialization through
 * its protected constructor.
 */
using System;
using System.Runtime.Serialization;
using Peldatro.DifferentPublishExceptions;

namespace VideoSource
{
    [Serializable]
    public class CamModeIsNotSupportedException : DifferentPublishException
    {
        public CamModeIsNotSupportedException(string model)
            : base(string.Format(VideoSource.ErrorMessages.CamModeIsNotSupportedException, model))
        {  }

        public CamModeIsNotSupportedException(string model, Exception inner)
            : base(string.Format(VideoSource.ErrorMessages.CamModeIsNotSupportedException, model), inner)
        {  }

        protected CamModeIsNotSupportedException(SerializationInfo info, StreamingContext context)
            : base(info, context)
        { }
    }
}
