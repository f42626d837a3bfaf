using System;
using Microsoft.ApplicationBlocks.ExceptionManagement;
using System.Runtime.Serialization;

namespace Peldatro.XFire
{
    /// <summary>
    /// The list of available cameras could not be read from the key file.
    /// </summary>
    [Serializable]
    public class GetAvailableCameraListException : BaseApplicationException
    {
        /// <summary>
        /// Initializes an instance of the GetAvailableCameraListException class.
        /// </summary>
        public GetAvailableCameraListException() : base(ErrorMessages.GetAvailableCameraListException)
        {
        }

        /// <summary>
        /// Initializes an instance of the GetAvailableCameraListException class.
        /// </summary>
        /// <param name="inner">The originating exception</param>
        public GetAvailableCameraListException(Exception inner) : base(ErrorMessages.GetAvailableCameraListException, inner)
        {
        }

        /// <summary>
        /// Initializes an instance of the GetAvailableCameraListException class.
        /// </summary>
        /// <param name="info">Serialization information</param>
        /// <param name="context">Streaming context</param>
        protected GetAvailableCameraListException(SerializationInfo info,
            StreamingContext context) : base(info, context)
        {
        }
    }
}
