/*
 * Serializable controller type with explicit codes; None is 0 and is the only member without a
 * Name key.
 */
using System;


namespace b900Cam
{
    [Serializable()]
    public enum TypeController
    {
        None = 0,
        [Name("Refl_EmptyChannel")]
        EmptyChannel = 1,
        [Name("Refl_OneChannel")]
        OneChannel = 2,
        [Name("Refl_ThreeChannel")]
        ThreeChannel = 3,
        [Name("Refl_ThreeChannelNC311P")]
        ThreeChannelNC311P = 4
    }
}
