/*
 * Exception for a failure to create the DbManager object. It carries the DbManagerCreateException
 * resource text as its message and can also carry the underlying cause.
 */
using System;
using Microsoft.ApplicationBlocks.ExceptionManagement;
using VideoSource;

namespace SelteVan
{
    /// <summary>
    /// Расширенное исключение об ошибке при создании объекта DbManager.
    /// </summary>
    [global::System.Serializable]
    public class DbManagerCreateException : BaseApplicationException
    {
        public DbManagerCreateException() : base(ErrorMessages.DbManagerCreateException) { }
        /// <summary>
        /// Wraps the failure raised during DbManager creation as InnerException.
        /// </summary>
        public DbManagerCreateException(Exception inner)
            : base(ErrorMessages.DbManagerCreateException, inner) { }
        protected DbManagerCreateException(System.Runtime.Serialization.SerializationInfo info, System.Runtime.Serialization.StreamingContext context) : base(info, context) { }
    }
}
