/*
 * Distinguishes managed from unmanaged SDK use; Managed is 0 and Unmanaged 1.
 */
namespace b900Cam.SDCard
{
    public enum SDKType
    {
        Managed,
        Unmanaged
    }
}
