/*
 * Defines a serializable exception whose message is the FormatRecLogIsBrokenException resource
 * string with the given file name filled in. All three constructors set the inherited
 * publishVariant field to the same value, so created and deserialized instances carry the same
 * variant.
 */
using System;
using System.Runtime.Serialization;
using Peldatro.DifferentPublishExceptions;

namespace Peldatro.RecordStorage
{
    [Serializable]
    public class FormatRecLogIsBrokenException : DifferentPublishException
    {
        public FormatRecLogIsBrokenException(string FileName)
            : base(string.Format(Peldatro.RecordStorage.ErrorMessages.FormatRecLogIsBrokenException, FileName))
        {
            this.publishVariant = PublishVariants.BeherWithWindows7EN;
        }

        /// <summary>
        /// Same message as the one-argument form, with inner kept as the cause.
        /// </summary>
        public FormatRecLogIsBrokenException(string FileName, Exception inner)
            : base(string.Format(Peldatro.RecordStorage.ErrorMessages.FormatRecLogIsBrokenException, FileName), inner)
        {
            this.publishVariant = PublishVariants.BeherWithWindows7EN;
        }

        protected FormatRecLogIsBrokenException(SerializationInfo info, StreamingContext context)
            : base(info, context)
        {
            this.publishVariant = PublishVariants.BeherWithWindows7EN;
        }
    }
}
