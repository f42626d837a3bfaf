/*
 * Exception for a file whose stream format could not be set. The file name fills {0} of the
 * CheckStreamParametersException resource. Both public constructors set the inherited
 * publishVariant to DoNotPost, and the second also keeps the cause as InnerException.
 */
using System;
using System.Runtime.Serialization;
using Peldatro.DifferentPublishExceptions;

namespace Peldatro.RecordFileStream
{
    [Serializable]
    public class CheckStreamParametersException : DifferentPublishException
    {
        public CheckStreamParametersException(string fileName) :
            base(string.Format(ErrorMessages.CheckStreamParametersException, fileName)) 
        {
            publishVariant = PublishVariants.DoNotPost;
        }

        public CheckStreamParametersException(string fileName, Exception inner) :
            base(string.Format(ErrorMessages.CheckStreamParametersException, fileName), inner) 
        {
            publishVariant = PublishVariants.DoNotPost;
        }

        protected CheckStreamParametersException(SerializationInfo info, StreamingContext context) :
            base(info, context) { }        
    }
}
