/*
 * Declares a parameterless factory delegate that returns a new T.
 */
namespace Peldatro
{
    public delegate T CreateInstance<T>();
}
