/*
 * Holds login, password and path, plus nullable enablement and size values that may stay unset.
 */
namespace Peldatro.Camera
{
    public interface IStorageConfig
    {
        string Login { get; set; }
        string Password { get; set; }
        string Path { get; set; }
        bool? Enabled { get; set; }
        long? TotalSize { get; set; }
        long? FreeSize { get; set; }
    }
}
