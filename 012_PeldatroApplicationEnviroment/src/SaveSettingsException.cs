using System;
using System.Runtime.Serialization;

using Microsoft.ApplicationBlocks.ExceptionManagement;

namespace Peldatro.ApplicationEnviroment
{
    /// <summary>
    /// Provides a class to manage all BaseData framework exception.
    /// </summary>
    [Serializable]
    public class SaveSettingsException : BaseApplicationException
    {
        /// <summary>
        /// Creates a new SaveSettingsException
        /// </summary>
        public SaveSettingsException() : base(ErrorMessages.SaveSettingsException) {}

        /// <summary>
        /// Creates a new SaveSettingsException
        /// </summary>
        /// <param name="inner">Wrapped exception</param>
        public SaveSettingsException(Exception inner) : base(ErrorMessages.SaveSettingsException, inner) {}
        
        /// <summary>
        /// Creates a new SaveSettingsException
        /// </summary>
        /// <param name="info">The SerializationInfo that holds the serialized object data about the exception being thrown.</param>
        /// <param name="context">The StreamingContext that contains contextual information about the source or destination.</param>
        protected SaveSettingsException( SerializationInfo info, StreamingContext context ) : base ( info, context ) {}
    }
}
