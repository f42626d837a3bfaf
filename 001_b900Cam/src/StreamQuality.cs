

/*
 * Stream quality levels with explicit codes, from Best at 0 down to Low at 5, each with a Name
 * key.
 */
namespace b900Cam
{
    public enum StreamQuality
    {
        [Name("Refl_Best")]
        Best = 0,
        [Name("Refl_Great")]
        Great = 1,
        [Name("Refl_Good")]
        Good = 2,
        [Name("Refl_Standart")]
        Standart = 3,
        [Name("Refl_Average")]
        Average = 4,
        [Name("Refl_Low")]
        Low = 5
    }
}
