/*
 * Reports whether a controller type allows simultaneous closure; only ThreeChannelNC311P does,
 * checked through ContainsIn on a one-element array.
 */
namespace b900Cam
{
    using Peldatro;
    using VideoSource;

    public static class TypeControllerExtensions
    {
        public static bool SupportsSimultaneousClosure(this TypeController type)
        {
            return type.ContainsIn(new TypeController[] { TypeController.ThreeChannelNC311P });
        }
    }
}
