using System;
using System.Runtime.Serialization;
using Peldatro.CamSearch;
using Peldatro.DifferentPublishExceptions;

namespace Peldatro.ExceptionHelpers
{
    /// <summary>
    /// The model of a found device could not be worked out by asking the device.
    /// </summary>
    [Serializable]
    public class DeviceModelFindingException : DifferentPublishException
    {
        public DeviceModelFindingException(string macAddress, Exception inner) :
            base(String.Format(ErrorMessages.DeviceModelFindingException, macAddress), inner)
        {
            this.publishVariant = PublishVariants.WriteLogAndDescription;
        }

        protected DeviceModelFindingException(SerializationInfo info, StreamingContext context) :
            base(info, context) { }
    }
}
