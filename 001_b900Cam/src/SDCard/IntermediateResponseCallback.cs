/*
 * Callback that receives one portion of response bytes per call.
 */
namespace b900Cam.SDCard
{
    internal delegate void IntermediateResponseCallback(byte[] portionBytes);
}
