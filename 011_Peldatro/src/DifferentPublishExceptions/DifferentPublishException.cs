using System;
using System.Runtime.Serialization;
using Microsoft.ApplicationBlocks.ExceptionManagement;

namespace Peldatro.DifferentPublishExceptions
{
    /// <summary>
    /// Base of the product's exceptions: an application exception that carries how it is to be
    /// published. ExceptionManager writes PublishVariant into the XML its publishers read.
    /// </summary>
    [Serializable]
    public class DifferentPublishException : BaseApplicationException
    {
        protected PublishVariants publishVariant = PublishVariants.Default;

        public DifferentPublishException(string message) : base(message)
        {
        }

        public DifferentPublishException(string message, Exception innerException) : base(message, innerException)
        {
        }

        protected DifferentPublishException(SerializationInfo info, StreamingContext context) : base(info, context)
        {
            publishVariant = (PublishVariants)info.GetInt32("publishVariant");
        }

        public PublishVariants PublishVariant
        {
            get { return publishVariant; }
        }

        public override void GetObjectData(SerializationInfo info, StreamingContext context)
        {
            base.GetObjectData(info, context);
            info.AddValue("publishVariant", (int)publishVariant);
        }
    }
}
