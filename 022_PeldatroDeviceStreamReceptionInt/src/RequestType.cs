/*
 * Request kinds; GET is the only value, so its underlying value is 0.
 */
namespace Peldatro.DeviceStreamReceptionInterface
{
    public enum RequestType
    {
        GET,
    }
}
