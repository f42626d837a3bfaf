/*
 * Declares a settable, untyped collection of available values.
 */
using System.Collections;

namespace Peldatro.TypeConverters
{
    public interface ICollectionAvailableConverter
    {
	    ICollection AvailableValues { get; set; }
    }
}
