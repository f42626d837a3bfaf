

/*
 * Stream deviation settings numbered from 1 rather than 0. Adaptively is 1, and each following
 * member adds one, up to Percent50 at 6.
 */
namespace b900Cam
{
    public enum StreamDeviation
    {
        [Name("Refl_Adaptively")]
        Adaptively = 1,
        [Name("Refl_Percent10")]
        Percent10 = 2,
        [Name("Refl_Percent20")]
        Percent20 = 3,
        [Name("Refl_Percent30")]
        Percent30 = 4,
        [Name("Refl_Percent40")]
        Percent40 = 5,
        [Name("Refl_Percent50")]
        Percent50 = 6
    }
}
