/*
 * Wraps a failure while loading application settings under a message taken from ErrorMessages. The
 * protected constructor lets it be deserialized.
 */
using System;
using System.Runtime.Serialization;

using Microsoft.ApplicationBlocks.ExceptionManagement;

namespace Peldatro.ApplicationEnviroment
{
    /// <summary>
    /// Reading the application settings failed.
    /// </summary>
    [Serializable]
    public class LoadSettingsException : BaseApplicationException
    {
        public LoadSettingsException(Exception inner) : base(ErrorMessages.LoadSettingsException, inner) {}

        protected LoadSettingsException( SerializationInfo info, StreamingContext context ) : base ( info, context ) {}
    }
}
