/*
 * Defines four serializable exceptions for device search and model lookup, each building its
 * message from an ErrorMessages resource string. Two derive from BaseApplicationException, and two
 * derive from DifferentPublishException and set publishVariant to Internal in their constructors.
 * Each class has a protected (SerializationInfo, StreamingContext) constructor so it can be
 * deserialized.
 */
using System;
using System.Runtime.Serialization;
using Microsoft.ApplicationBlocks.ExceptionManagement;

namespace Peldatro.NVR
{
    [Serializable()]
    public class MissingSearchEventSubcriberException : BaseApplicationException
    {
        /// <summary>
        /// The eventName fills the {0} placeholder; NVRBaseFinder.AsyncFind and
        /// NVRProvider.AsyncFind pass "SearchCompleted" or "DeviceFound" when that event has no
        /// subscriber.
        /// </summary>
        public MissingSearchEventSubcriberException(string eventName) : base(string.Format(ErrorMessages.MissingSearchEventSubcriberException, eventName))
        {
        }
        protected MissingSearchEventSubcriberException(SerializationInfo info, StreamingContext context) : base(info, context)
        {
        }
    }
}
namespace Peldatro.NVR
{
    using Peldatro.DifferentPublishExceptions;
    using System;

    [Serializable()]
    public class ModelAssemblyNotFoundException : DifferentPublishException
    {
        /// <summary>
        /// NVRProvider.CreateNvr throws this when GetDeviceType returns null, passing the model
        /// string, which may be null or empty.
        /// </summary>
        public ModelAssemblyNotFoundException(String model) : base(string.Format(ErrorMessages.ModelAssemblyNotFoundException, model))
        {
            this.publishVariant = PublishVariants.Internal;
        }
        protected ModelAssemblyNotFoundException(System.Runtime.Serialization.SerializationInfo info, System.Runtime.Serialization.StreamingContext context) : base(info, context) { }
    }
}
namespace Peldatro.NVR
{
    using System;
    using System.Runtime.Serialization;
    using Peldatro.DifferentPublishExceptions;

    [Serializable()]
    public class NVRSyncFindException : DifferentPublishException
    {
        /// <summary>
        /// NVRProvider.SyncFind wraps any failure other than ThreadAbortException in this, keeping
        /// the original as the inner exception.
        /// </summary>
        public NVRSyncFindException(Exception inner) : base(string.Format(ErrorMessages.NVRSyncFindException), inner)
        {
            publishVariant = PublishVariants.Internal;
        }
        protected NVRSyncFindException(SerializationInfo info, StreamingContext context) : base(info, context)
        {
        }
    }
}
namespace Peldatro.NVR
{
    using System;
    using System.Runtime.Serialization;
    using Microsoft.ApplicationBlocks.ExceptionManagement;

    [Serializable()]
    public class SearchAlreadyInProgress : BaseApplicationException
    {
        public SearchAlreadyInProgress() : base(string.Format(ErrorMessages.SearchAlreadyInProgress))
        {
        }
        protected SearchAlreadyInProgress(SerializationInfo info, StreamingContext context) : base(info, context)
        {
        }
    }
}
