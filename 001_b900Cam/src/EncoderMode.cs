
/*
 * Two encoder modes, Quality as 0 and Speed as 1, each with a Name key.
 */
namespace b900Cam
{
    public enum EncoderMode
    {
        [Name("Refl_Quality")]
        Quality,
        [Name("Refl_Speed")]
        Speed,
    }
}
