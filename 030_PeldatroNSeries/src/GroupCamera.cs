/*
 * Bit flags marking camera groups, combinable with bitwise OR.
 */
namespace Peldatro.NSeries
{
    using System;

    [Flags]
    internal enum GroupCamera
    {
        /// <summary>
        /// Zero means no group.
        /// </summary>
        None = 0x00,
        IsN13102Group = 0x01,
        IsN35110Group = 0x02,
        IsN37210Group = 0x04,
        IsN6603Group = 0x08
    }
}
