using System;
using Peldatro.DifferentPublishExceptions;

namespace Peldatro.DirectShowFilter
{
    /// <summary>
    /// Thrown by PeldatroFrameFilter.SendFrame when frames keep being dropped while the next
    /// filter takes none.
    /// </summary>
    [Serializable]
    public class NextFilterParaliticIleusException : DifferentPublishException
    {
        public NextFilterParaliticIleusException()
            : base("The next filter in the graph has stopped taking frames.")
        {
            publishVariant = PublishVariants.WithoutPublish;
        }
    }
}
