using System;

namespace Peldatro.RTSP
{
    /// <summary>
    /// A GET_PARAMETER request was sent.
    /// </summary>
    public class GetParameterSendEventArgs : EventArgs
    {
        public string RequestText { get; private set; }

        public GetParameterSendEventArgs(string requestText)
        {
            RequestText = requestText;
        }
    }

    /// <summary>
    /// The reply to a GET_PARAMETER request came.
    /// </summary>
    public class GetParameterReceiveEventArgs : EventArgs
    {
        public string ResponseText { get; private set; }

        public GetParameterReceiveEventArgs(string responseText)
        {
            ResponseText = responseText;
        }
    }
}
