/*
 * Builds an application exception whose message is the ErrorMessages.ConfigureVideoException
 * template filled in with the connection's ip, optionally wrapping an inner exception; the
 * protected constructor restores instances during deserialization, as [Serializable] needs.
 */
using System;
using Microsoft.ApplicationBlocks.ExceptionManagement;
using System.Runtime.Serialization;

namespace b900Cam
{
    [Serializable]
    public class ConfigureVideoException : BaseApplicationException
    {
       public ConfigureVideoException(VideoSource.ConString connectionParams)
            : base(String.Format(ErrorMessages.ConfigureVideoException, connectionParams.ip))
        {
        }

        public ConfigureVideoException(VideoSource.ConString connectionParams, Exception inner)
            : base(String.Format(ErrorMessages.ConfigureVideoException, connectionParams.ip), inner)
        {
        }
       
       protected ConfigureVideoException(SerializationInfo info, StreamingContext context)
            : base(info, context)
        {
       }

    }
}
