namespace Peldatro.BSeries.CamSettings
{
    using System;
    using System.Runtime.Serialization;
    using Peldatro.DifferentPublishExceptions;

    /// <summary>
    /// исключение вызова SDK функции
    /// </summary>
    [Serializable]
    public class SDKFunctionCallException : DifferentPublishException
    {
        private const string MessageFormat = "Ошибка вызова функции SDK {0} (камера {1}): {2}";

        /// <summary>
        /// конструктор по умолчанию
        /// </summary>
        /// <param name="functionName">имя функции, котоаря вызвала исключение</param>
        /// <param name="cameraIP">ip адрес камеры</param>
        /// <param name="errorMessage">сообщение журнала ошибок</param>
        public SDKFunctionCallException(string functionName, string cameraIP, string errorMessage)
            : base(string.Format(MessageFormat, functionName, cameraIP, errorMessage))
        {
            // Publishes to the journal by default; the overloads taking pVariant let the caller
            // choose where it goes.
            this.publishVariant = PublishVariants.toJournal;
        }
        /// <summary>
        /// конструктор по умолчанию
        /// </summary>
        /// <param name="functionName">имя функции, котоаря вызвала исключение</param>
        /// <param name="cameraIP">ip адрес камеры</param>
        /// <param name="errorMessage">сообщение журнала ошибок</param>
        /// <param name="pVariant">варианты публикации исключения</param>
        public SDKFunctionCallException(string functionName, string cameraIP, string errorMessage, PublishVariants pVariant)
            : base(string.Format(MessageFormat, functionName, cameraIP, errorMessage))
        {
            // Same message as the default constructor, but the caller picks how the exception is
            // published.
            this.publishVariant = pVariant;
        }

        /// <summary>
        /// конструктор по умолчанию
        /// </summary>
        /// <param name="functionName">имя функции, котоаря вызвала исключение</param>
        /// <param name="cameraIP">ip адрес камеры</param>
        /// <param name="errorMessage">сообщение журнала ошибок</param>
        /// <param name="inner">внутреннее исключение</param>
        public SDKFunctionCallException(string functionName, string cameraIP, string errorMessage, Exception inner)
            : base(string.Format(MessageFormat, functionName, cameraIP, errorMessage), inner)
        {
            // Keeps the cause as the inner exception and publishes to the journal by default.
            this.publishVariant = PublishVariants.toJournal;
        }

        /// <summary>
        /// конструктор по умолчанию
        /// </summary>
        /// <param name="functionName">имя функции, котоаря вызвала исключение</param>
        /// <param name="cameraIP">ip адрес камеры</param>
        /// <param name="errorMessage">сообщение журнала ошибок</param>
        /// <param name="inner">внутреннее исключение</param>
        /// <param name="pVariant">варианты публикации исключения</param>
        public SDKFunctionCallException(string functionName, string cameraIP, string errorMessage, Exception inner, PublishVariants pVariant)
            : base(string.Format(MessageFormat, functionName, cameraIP, errorMessage), inner)
        {
            // Keeps the cause as the inner exception and uses the caller's publish variant.
            this.publishVariant = pVariant;
        }

        /// <summary>
        /// это нужно для сериализации исключения
        /// </summary>
        protected SDKFunctionCallException(SerializationInfo info, StreamingContext context)
            : base(info, context)
        {
        }
    }
}
