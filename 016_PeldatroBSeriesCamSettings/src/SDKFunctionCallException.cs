using System;
using System.Runtime.Serialization;
using Peldatro.DifferentPublishExceptions;

namespace Peldatro.BSeries.CamSettings
{
    /// <summary>
    /// исключение вызова SDK функции
    /// </summary>
    [Serializable]
    public class SDKFunctionCallException : DifferentPublishException
    {
        private const string MessageFormat = "Ошибка вызова функции SDK {0} (камера {1}): {2}";

        public SDKFunctionCallException(string functionName, string cameraIP, string errorMessage)
            : base(string.Format(MessageFormat, functionName, cameraIP, errorMessage))
        {
            this.publishVariant = PublishVariants.toJournal;
        }

        public SDKFunctionCallException(string functionName, string cameraIP, string errorMessage, PublishVariants pVariant)
            : base(string.Format(MessageFormat, functionName, cameraIP, errorMessage))
        {
            this.publishVariant = pVariant;
        }

        public SDKFunctionCallException(string functionName, string cameraIP, string errorMessage, Exception inner)
            : base(string.Format(MessageFormat, functionName, cameraIP, errorMessage), inner)
        {
            this.publishVariant = PublishVariants.toJournal;
        }

        public SDKFunctionCallException(string functionName, string cameraIP, string errorMessage, Exception inner, PublishVariants pVariant)
            : base(string.Format(MessageFormat, functionName, cameraIP, errorMessage), inner)
        {
            this.publishVariant = pVariant;
        }

        protected SDKFunctionCallException(SerializationInfo info, StreamingContext context)
            : base(info, context)
        {
        }
    }
}
