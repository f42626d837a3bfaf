using System;
using System.Runtime.Serialization;
using Peldatro.DifferentPublishExceptions;

namespace Peldatro
{
    /// <summary>
    /// A switch over an enum met a value it has no case for.
    /// </summary>
    [Serializable]
    public class EnumValueIsUnexpectedException<T> : DifferentPublishException
    {
        public EnumValueIsUnexpectedException(T value)
            : base(string.Format("The value {0} of {1} is unexpected here", value, typeof(T).Name))
        {
        }

        protected EnumValueIsUnexpectedException(SerializationInfo info, StreamingContext context) : base(info, context)
        {
        }
    }
}
