namespace b900Cam
{
    using System;
    using System.Runtime.Serialization;
    using Microsoft.ApplicationBlocks.ExceptionManagement;
    using VideoSource;

    /// <summary>
    /// исключение TalkHandlerInit
    /// </summary>
    [Serializable]
    public class TalkHandlerInitException : BaseApplicationException
    {
        /// <summary>
        /// конструктор по умолчанию
        /// </summary>
        /// <param name="connParams">параметры подключения</param>
        public TalkHandlerInitException(ConString connParams)
            : base(String.Format(ErrorMessages.TalkHandlerInitException, (connParams == null) ? "" : connParams.ip))
        {
        }
        /// <summary>
        /// конструктор по умолчанию
        /// </summary>
        /// <param name="connParams">параметры подключения</param>
        /// <param name="inner">исключение, вызвавшее это исключение</param>
        public TalkHandlerInitException(ConString connParams, Exception inner)
            : base(String.Format(ErrorMessages.TalkHandlerInitException, (connParams == null) ? "" : connParams.ip), inner)
        {
        }

        /// <summary>
        /// конструктор для сериализации
        /// </summary>
        protected TalkHandlerInitException(SerializationInfo info, StreamingContext context)
            : base(info, context)
        { }
    }
}
