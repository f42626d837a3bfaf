/*
 * Exceptions raised while connecting to and playing camera streams, each deriving from
 * BaseApplicationException, with its message taken from ErrorMessages and formatted with the
 * camera address where one is given. InvalidAuthorizationParametersException also works out which
 * credentials are missing from a ConString and names them in its message; HttpSource.GetWebRequest
 * throws it when the ConString is null or its login or password is empty. Each class keeps a
 * protected serialization constructor for deserialization.
 */
using System;
using System.Runtime.Serialization;
using VideoSource;
using Microsoft.ApplicationBlocks.ExceptionManagement;

namespace Peldatro.WebSourceView
{
    #region Start и прием данных

    #region Создание экземпляров объектов

    [Serializable()]
    public class ConnectionLimitException : BaseApplicationException
    {
        /// <summary>
        /// The ip string fills the {0} placeholder of the connection-limit message; the overload
        /// below also keeps a cause as inner exception.
        /// </summary>
        public ConnectionLimitException(string ip)
            : base(String.Format(ErrorMessages.ConnectionLimitException, ip))
        { }

        public ConnectionLimitException(string ip, Exception inner)
            : base(String.Format(ErrorMessages.ConnectionLimitException, ip), inner)
        { }

        protected ConnectionLimitException(SerializationInfo info, StreamingContext context)
            : base(info, context)
        { }
    }

    [Serializable()]
    public class FramePlayException : BaseApplicationException
    {
        public FramePlayException()
            : base(ErrorMessages.FramePlayException)
        { }

        public FramePlayException(Exception inner)
            : base(ErrorMessages.FramePlayException, inner)
        { }

        protected FramePlayException(SerializationInfo info, StreamingContext context)
            : base(info, context)
        { }
    }

    /// <summary>
    /// HttpSource.Start wraps any failure of connecting or starting in this type, keeping the
    /// original as the inner exception.
    /// </summary>
    [Serializable()]
    public class HttpSourceCreateException : BaseApplicationException
    {
        public HttpSourceCreateException(ConString connectionParams)
            : base(String.Format(ErrorMessages.HttpSourceCreateException, connectionParams.ip))
        { }

        public HttpSourceCreateException(ConString connectionParams, Exception inner)
            : base(String.Format(ErrorMessages.HttpSourceCreateException, connectionParams.ip), inner)
        { }

        protected HttpSourceCreateException(SerializationInfo info, StreamingContext context)
            : base(info, context)
        { }
    }

    [Serializable()]
    public class InvalidAuthorizationParametersException : BaseApplicationException
    {
        /// <summary>
        /// With a null conString, the IP becomes an empty string and the port becomes null, which
        /// String.Format renders as empty, and both credentials are reported missing. The port is
        /// boxed to object so that both branches of the conditional have one type.
        /// </summary>
        public InvalidAuthorizationParametersException(ConString conString)
            : base(String.Format(ErrorMessages.InvalidAuthorizationParametersException, (conString == null) ? "" : conString.ip, (conString == null) ? null : (object)conString.port, InvalidAuthorizationParameters(conString)))
        { }

        protected InvalidAuthorizationParametersException(SerializationInfo info, StreamingContext context)
            : base(info, context)
        { }

        /// <summary>
        /// Lists the missing credentials, comma separated, with login first and password second.
        /// Example: an empty login and password "x" give "login"; both empty give "login,
        /// password"; both set give an empty string.
        /// </summary>
        private static string InvalidAuthorizationParameters(ConString conString)
        {
            string paramNames = "";

            if (conString == null)
            {
                paramNames = "login, password";
            }
            else
            {
                if (string.IsNullOrEmpty(conString.login))
                {
                    // A separator is added only when a name is already present, so the list never
                    // starts with a comma.
                    paramNames += (paramNames.Length == 0) ? "" : ", ";
                    paramNames += "login";
                }

                if (string.IsNullOrEmpty(conString.password))
                {
                    paramNames += (paramNames.Length == 0) ? "" : ", ";
                    paramNames += "password";
                }
            }

            return paramNames;
        }
    }

    [Serializable()]
    public class NotConnectedCameraUsedException : BaseApplicationException
    {
        public NotConnectedCameraUsedException()
            : base(ErrorMessages.NotConnectedCameraUsedException)
        { }

        public NotConnectedCameraUsedException(Exception inner)
            : base(ErrorMessages.NotConnectedCameraUsedException, inner)
        { }

        protected NotConnectedCameraUsedException(SerializationInfo info, StreamingContext context)
            : base(info, context)
        { }
    }

    /// <summary>
    /// The message is the resource text alone; no player or stream details are attached.
    /// </summary>
    [Serializable()]
    public class NotStartedPlayerUsedException : BaseApplicationException
    {
        public NotStartedPlayerUsedException()
            : base(ErrorMessages.NotStartedPlayerUsedException)
        { }

        public NotStartedPlayerUsedException(Exception inner)
            : base(ErrorMessages.NotStartedPlayerUsedException, inner)
        { }

        protected NotStartedPlayerUsedException(SerializationInfo info, StreamingContext context)
            : base(info, context)
        { }
    }
    #endregion

    #endregion
}
