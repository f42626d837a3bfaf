

/*
 * Selects the Main stream (0) or the Alternative stream (1).
 */
namespace b900Cam
{
    public enum StreamType
    {
        Main = 0,
        Alternative = 1
    }
}
