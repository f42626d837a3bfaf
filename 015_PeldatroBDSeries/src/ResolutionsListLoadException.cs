using System;
using System.Runtime.Serialization;
using Peldatro.DifferentPublishExceptions;

namespace Peldatro.BDSeries
{
    /// <summary>
    /// Ошибка, возникающая во время считывания списка разрешений
    /// </summary>
    [Serializable()]
    public class ResolutionsListLoadException : DifferentPublishException
    {
        #region constructors
        /// <summary>
        /// Стандартный конструктор, принимает в качестве аргументов ресурс, с которого происходит считывание и типа ошибки.
        /// </summary>
        /// <param name="conString">Ресурс, с которого пытаемся считать список разрешений.</param>
        /// <param name="type">Описание считываемого типа</param>
        public ResolutionsListLoadException(VideoSource.ConString conString, string type)
            : base(String.Format(Exceptions.ErrorMessages.ResolutionsListLoadException, type, (conString != null)?conString.Host:"")) 
        { 
            // type fills slot {0} and the host fills {1}. A null conString leaves the host empty.
            // The message uses Host, not ip as most errors here do. No inner exception can be
            // attached. The error is logged and shown.
            base.publishVariant = PublishVariants.writeToLogAndShowMessageBox; 
        }
        /// <summary>
        /// Конструктор, используемый для сериализации исключения
        /// </summary>
        /// <param name="info">Объект, содержащий сериализованную информацию об исключении</param>
        /// <param name="context">Объект, содержащий контекстную информацию об источнике или целевом объекте</param>
        protected ResolutionsListLoadException(System.Runtime.Serialization.SerializationInfo info,
            System.Runtime.Serialization.StreamingContext context)
            : base(info, context)
        {
        }
        #endregion
    }
}
