/*
 * Serializable power frequency choice with explicit codes 0 to 2, Auto first, each with a Name
 * key.
 */
using System;


namespace b900Cam
{
	[Serializable()]
	public enum PowerFrequency
	{
        [Name("Refl_Auto")]
        Auto = 0,
        [Name("Refl_v50HZ")]
		v50HZ = 1,
        [Name("Refl_v60HZ")]
		v60HZ = 2
	}
}
