using System;
using Microsoft.ApplicationBlocks.ExceptionManagement;
using System.Runtime.Serialization;

namespace Peldatro.XFire
{
    /// <summary>
    /// The key file does not exist.
    /// </summary>
    [Serializable]
    public class KeyFileNotFoundException : BaseApplicationException
    {
        /// <summary>
        /// Initializes an instance of the KeyFileNotFoundException class.
        /// </summary>
        public KeyFileNotFoundException()
            : base(ErrorMessages.KeyFileNotFoundException)
        {
        }

        /// <summary>
        /// Initializes an instance of the KeyFileNotFoundException class.
        /// </summary>
        /// <param name="inner">The originating exception</param>
        public KeyFileNotFoundException(Exception inner)
            : base(ErrorMessages.KeyFileNotFoundException, inner)
        {
        }

        /// <summary>
        /// Initializes an instance of the KeyFileNotFoundException class.
        /// </summary>
        /// <param name="info">Serialization information</param>
        /// <param name="context">Streaming context</param>
        protected KeyFileNotFoundException(SerializationInfo info,
            StreamingContext context)
            : base(info, context)
        {
        }
    }
}
