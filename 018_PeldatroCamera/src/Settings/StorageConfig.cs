using System;

namespace Peldatro.Camera
{
    /// <summary>
    /// Storage a camera records to (network share or local card); the kinds add their own values.
    /// </summary>
    [Serializable]
    public abstract class StorageConfig : IStorageConfig
    {
        public string Login { get; set; }
        public string Password { get; set; }
        public string Path { get; set; }
        public bool? Enabled { get; set; }
        public long? TotalSize { get; set; }
        public long? FreeSize { get; set; }
    }
}
