/*
 * Protocol choices for input, motion and output detectors, each starting with Unsupported as 0.
 * The output enum has no SDK or CGIv1r1 member, so CGIv1r2 is 1 there but 3 in the other two
 * enums.
 */
using Peldatro.MotionDetection;


namespace b900Cam.Support
{
    public enum InputDetectorProtocol
    {
        Unsupported,
        SDK,
        CGIv1r1,
        CGIv1r2,
        CGIv2r1,
    }

    public enum MotionDetectorProtocol
    {
        Unsupported,
        SDK,
        CGIv1r1,
        CGIv1r2,
        CGIv2r1,
    }

    public enum OutputDetectorProtocol
    {
        Unsupported,
        CGIv1r2,
        CGIv2r1,
    }
}
