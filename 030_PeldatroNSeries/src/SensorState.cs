/*
 * Contact states of a sensor input, with Undefined for neither.
 */
namespace Peldatro.NSeries
{
    public enum SensorState
    {
        NormalOpen,
        NormalClose,
        Undefined
    }
}
