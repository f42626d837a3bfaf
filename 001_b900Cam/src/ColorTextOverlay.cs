
/*
 * Overlay text colours with implicit values 0 to 4, each tagged with a Name attribute key.
 */
namespace b900Cam
{
    public enum ColorTextOverlay
    { 
        [Name("Refl_White")]
        White,
        [Name("Refl_Black")]
        Black,
        [Name("Refl_Yellow")]
        Yellow,
        [Name("Refl_Red")]
        Red,
        [Name("Refl_Blue")]
        Blue,
    }
}
