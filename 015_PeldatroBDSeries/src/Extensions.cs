using Peldatro.Models;

namespace Peldatro.BDSeries
{
    /// <summary>
    /// Flag helpers for BDJointCommandsMessage; each returns a new value and leaves the argument
    /// unchanged.
    /// </summary>
    public static class Extensions
    {
        public static BDJointCommandsMessage SetFlag(this BDJointCommandsMessage value, params BDJointCommandsMessage[] flags)
        {
            var val = value;
            foreach (var flag in flags)
                val |= flag;
            return val;
        }
        /// <summary>
        /// Clears each listed flag only if it is set, so XOR never turns on a flag that was off.
        /// </summary>
        public static BDJointCommandsMessage RemoveFlag(this BDJointCommandsMessage value, params BDJointCommandsMessage[] flags)
        {
            var val = value;
            foreach (var flag in flags)
            {
                if (val.HasFlag(flag))
                    val ^= flag;
            }
            return val;
        }

        /// <summary>
        /// True if any listed flag is set; with no flags passed it returns false.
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
        /// True only if every listed flag is set; with no flags passed it returns true.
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
    }
}
