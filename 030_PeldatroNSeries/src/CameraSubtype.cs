/*
 * Two camera subtypes; the other names alias these two values.
 */
namespace Peldatro.NSeries
{
    public enum CameraSubtype
    {
        Normal,
        Megapixel,
        Standard = Normal, N61_63_Normal = Normal, CameraDB = Normal, Modern = Megapixel
    }
}
