namespace Peldatro.NSeries
{
    /// <summary>
    /// Distinguishes ordinary cameras from megapixel ones; Normal is zero, so the default value is
    /// Normal.
    /// </summary>
    public enum CameraSubtype
    {
        Normal,
        Megapixel
    }
}
