/*
 * Small extension helpers: combining and testing BDJointCommandsMessage flags, regex-matching
 * shortcuts on strings, a type test, and element-by-element cloning of lists. The flag methods
 * return a new value instead of changing their argument, since enums are value types.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Text.RegularExpressions;

namespace Peldatro.BDSeries
{
    public static class Extensions
    {
        /// <summary>
        /// ORs in each flag; with no flags the value comes back unchanged.
        /// </summary>
        public static BDJointCommandsMessage SetFlag(this BDJointCommandsMessage value, params BDJointCommandsMessage[] flags)
        {
            var val = value;
            foreach (var flag in flags)
                val |= flag;
            return val;
        }
        public static BDJointCommandsMessage RemoveFlag(this BDJointCommandsMessage value, params BDJointCommandsMessage[] flags)
        {
            var val = value;
            foreach (var flag in flags)
            {
                // HasFlag is checked before the XOR so that a flag which is not fully set is never
                // switched on; removing B from A leaves A.
                if (val.HasFlag(flag))
                    val ^= flag;
            }
            return val;
        }

        /// <summary>
        /// True as soon as any flag is fully present; an empty flag list gives false.
        /// </summary>
        public static bool HasFlagOR(this BDJointCommandsMessage value, params BDJointCommandsMessage[] flags)
        {
            foreach (var flag in flags)
            {
                if (value.HasFlag(flag))
                    return true;
            }
            return false;
        }

        /// <summary>
        /// True only when every flag is fully present; an empty flag list gives true.
        /// </summary>
        public static bool HasFlagAND(this BDJointCommandsMessage value, params BDJointCommandsMessage[] flags)
        {
            foreach (var flag in flags)
            {
                if (!value.HasFlag(flag))
                    return false;
            }
            return true;
        }

        public static Match Match(this string input, Regex regex)
        {
            return regex.Match(input);
        }

        public static Match Match(this string input, string pattern)
        {
            return Regex.Match(input, pattern);
        }

        public static bool Is<T>(this object value)
        {
            // Gives false for null, since the is test never matches null.
            return value is T;
        }

        /// <summary>
        /// A new list of clones of the items.
        /// </summary>
        public static List<T> Clone<T>(this List<T> items) where T : ICloneable
        {
            // How deep each copy goes depends on the element's own Clone; a null element throws.
            return items.Select(item => (T)item.Clone()).ToList();
        }
    }
}
