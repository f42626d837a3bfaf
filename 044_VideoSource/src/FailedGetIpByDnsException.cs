/*
 * Exception whose message is ErrorMessages.FailedGetIpByDnsException formatted with the given url
 * string, optionally wrapping the underlying error. It derives from DifferentPublishException and
 * can be rebuilt through the protected serialization constructor.
 */
using System;
using System.Runtime.Serialization;

namespace VideoSource
{
    [Serializable]
    public class FailedGetIpByDnsException : Peldatro.DifferentPublishExceptions.DifferentPublishException
    {
        public FailedGetIpByDnsException(string url)
            : base(string.Format(VideoSource.ErrorMessages.FailedGetIpByDnsException, url))
        {  }

        public FailedGetIpByDnsException(string url,Exception inner)
            : base(string.Format(VideoSource.ErrorMessages.FailedGetIpByDnsException, url),inner)
        {  }

        protected FailedGetIpByDnsException(SerializationInfo info, StreamingContext context)
            : base(info, context)
        { }
    }
}
