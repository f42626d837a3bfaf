/*
 * Declares settable lower and upper bounds of type T.
 */
namespace Peldatro.TypeConverters
{
    public interface IRangeAvailableConverter<T>
    {
        T MinValue { get; set; }
        T MaxValue { get; set; }
    }
}
