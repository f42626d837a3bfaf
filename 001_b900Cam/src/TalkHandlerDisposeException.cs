namespace b900Cam
{
    using System;
    using Peldatro.DifferentPublishExceptions;
    using VideoSource;

    /// <summary>
    /// исключение TalkHandlerDispose
    /// </summary>
    [Serializable]
    public class TalkHandlerDisposeException : DifferentPublishException
    {
        /// <summary>
        /// конструктор по умолчанию
        /// </summary>
        /// <param name="connParams">параметры подключения</param>
        public TalkHandlerDisposeException(ConString connParams)
            : base(String.Format(ErrorMessages.TalkHandlerDisposeException, (connParams == null) ? "" : connParams.ip))
        {
            // Shown to the user in a message box. A null connection gives an empty IP in the
            // message.
            this.publishVariant = PublishVariants.toMessageBox;
        }
        /// <summary>
        /// конструктор по умолчанию
        /// </summary>
        /// <param name="connParams">параметры подключения</param>
        /// <param name="inner">исключение, вызвавшее это исключение</param>
        public TalkHandlerDisposeException(ConString connParams, Exception inner)
            : base(String.Format(ErrorMessages.TalkHandlerDisposeException, (connParams == null) ? "" : connParams.ip), inner)
        {
            // Same as above, with the cause kept as the inner exception.
            this.publishVariant = PublishVariants.toMessageBox;
        }

        /// <summary>
        /// конструктор для сериализации
        /// </summary>
        protected TalkHandlerDisposeException(System.Runtime.Serialization.SerializationInfo info, System.Runtime.Serialization.StreamingContext context)
            : base(info, context)
        { }
    }
}
