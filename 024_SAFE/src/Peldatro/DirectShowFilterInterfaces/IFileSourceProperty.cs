namespace Peldatro.DirectShowFilterInterfaces
{
    /// <summary>
    /// Marks the file source filter (PeldatroFileFilter); the DirectShow host reads its properties.
    /// </summary>
    public interface IFileSourceProperty
    {
    }
}
