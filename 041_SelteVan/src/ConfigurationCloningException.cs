/*
 * Exception for a failure while cloning a camera's recording parameters. Its message is the fixed
 * ConfigurationCloningException resource string, and the cause can be attached as the inner
 * exception.
 */
using System;
using Microsoft.ApplicationBlocks.ExceptionManagement;

namespace SelteVan
{
    /// <summary>
    /// Расширенное исключение о сбое в процессе клонирования параметров записи камеры.
    /// </summary>
    [global::System.Serializable]
    public class ConfigurationCloningException : BaseApplicationException
    {
        public ConfigurationCloningException() : base(ErrorMessages.ConfigurationCloningException) { }
        /// <summary>
        /// Keeps the original failure as InnerException.
        /// </summary>
        public ConfigurationCloningException(Exception inner)
            : base(ErrorMessages.ConfigurationCloningException, inner) { }
        protected ConfigurationCloningException(System.Runtime.Serialization.SerializationInfo info, System.Runtime.Serialization.StreamingContext context) : base(info, context) { }
    }
}
