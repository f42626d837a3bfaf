/*
 * Signals that graph objects could not be released, inserting the graphObjects string into the
 * ErrorMessages format. The overload taking an inner exception keeps the underlying cause and also
 * selects WithoutPublish.
 */
using System;
using System.Runtime.Serialization;
using Peldatro.DifferentPublishExceptions;

namespace Peldatro.DirectShow
{
    [Serializable]
    public class GraphObjectReleaseException : DifferentPublishException
    {
        public GraphObjectReleaseException(string graphObjects)
            : base(String.Format(ErrorMessages.GraphObjectReleaseException, graphObjects))
        {
            publishVariant = PublishVariants.WithoutPublish;
        }

        public GraphObjectReleaseException(string graphObjects, Exception inner)
            : base(String.Format(ErrorMessages.GraphObjectReleaseException, graphObjects), inner)
        {
            publishVariant = PublishVariants.WithoutPublish;
        }

        /// <summary>
        /// Used only for deserialization; unlike the public constructors it does not assign
        /// publishVariant.
        /// </summary>
        protected GraphObjectReleaseException(SerializationInfo info, StreamingContext context) : base(info, context)
        {
            
        }
    }
}
