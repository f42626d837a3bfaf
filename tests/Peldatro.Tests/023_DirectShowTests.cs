using Peldatro.DifferentPublishExceptions;
using Peldatro.DirectShow;
using Xunit;

namespace Peldatro.Tests
{
    public class DirectShowTests
    {
        [Fact]
        public void GraphFaultsAreKeptOutOfPublishingAndNameTheirCause()
        {
            var ex = new FrameQueueLimitException("video", null, 250);
            Assert.Equal(PublishVariants.WithoutPublish, ex.PublishVariant);
            Assert.Contains("250", ex.Message);
            Assert.Equal(PublishVariants.WithoutPublish, new GraphParaliticIleusException().PublishVariant);
        }
    }
}
