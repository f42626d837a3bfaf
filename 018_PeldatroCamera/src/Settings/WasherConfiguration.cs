/*
 * Moves a camera channel's washer program from a data row into an object, applying the limits the
 * camera allows. CreateWasherOptionsFromRow reads identity and channel columns as they are, and
 * takes each timing value either from the row or from the matching default in
 * WasherConfigurationOptions, depending on its Specified flag. The options object is filled once
 * by its constructor and cannot be changed afterwards, since all its setters are private.
 */
using System;
using System.Data;

namespace Peldatro.Camera
{
    /// <summary>
    /// Washer and brush program of one camera channel: the preset NumP at which it runs, and its
    /// delays and durations in milliseconds. A row of the washer table.
    /// </summary>
    [Serializable]
    public class WasherConfiguration
    {
        public int WID { get; set; }
        public int NumP { get; set; }
        public int WasherDelay { get; set; }
        public int WasherDuration { get; set; }
        public int WasherQuanto { get; set; }
        public int WasherInterval { get; set; }
        public int BrushDelay { get; set; }
        public int BrushDuration { get; set; }
        /// <summary>
        /// Kept as a string, unlike the byte-array MAC address of the network settings.
        /// </summary>
        public string MACADDRESS { get; set; }
        /// <summary>
        /// Unsigned; Convert.ToUInt32 throws OverflowException for a negative cell.
        /// </summary>
        public uint CHANNEL { get; set; }

        /// <summary>
        /// A value the camera does not let set (its option is not Specified) takes the option's
        /// default instead of the stored one.
        /// </summary>
        public static WasherConfiguration CreateWasherOptionsFromRow(DataRow row, WasherConfigurationOptions options)
        {
            // A value whose option is not Specified never reads its column, so that cell need not
            // hold a number. Example: WasherDelaySpecified false and WasherDelayDefault 500 give
            // WasherDelay 500 whatever the row holds. Read columns go through Convert, which
            // accepts numbers or numeric strings.
            return new WasherConfiguration
            {
                WID = Convert.ToInt32(row["WID"]),
                NumP = Convert.ToInt32(row["NumP"]),
                WasherDelay = options.WasherDelaySpecified ? Convert.ToInt32(row["washerDelay"]) : options.WasherDelayDefault,
                WasherDuration = options.WasherDurationSpecified ? Convert.ToInt32(row["washerDuration"]) : options.WasherDurationDefault,
                WasherQuanto = options.WasherQuantoSpecified ? Convert.ToInt32(row["washerQuanto"]) : options.WasherQuantoDefault,
                WasherInterval = options.WasherIntervalSpecified ? Convert.ToInt32(row["washerInterval"]) : options.WasherIntervalDefault,
                BrushDelay = options.BrushDelaySpecified ? Convert.ToInt32(row["brushDelay"]) : options.BrushDelayDefault,
                BrushDuration = options.BrushDurationSpecified ? Convert.ToInt32(row["brushDuration"]) : options.BrushDurationDefault,
                MACADDRESS = Convert.ToString(row["MACADDRESS"]),
                CHANNEL = Convert.ToUInt32(row["CHANNEL"])
            };
        }
    }

    /// <summary>
    /// What a camera allows for each washer value: whether it can be set at all (Specified), its
    /// range, step and default. Given in the order NumP, washer delay, washer duration, washer
    /// count, washer interval, brush delay, brush duration; five values each. The preset number is
    /// chosen from the camera's presets, so its group is not kept.
    /// </summary>
    [Serializable]
    public class WasherConfigurationOptions
    {
        /// <summary>
        /// Every setter is private, so the options stay as constructed.
        /// </summary>
        public bool WasherDelaySpecified { get; private set; }
        public int WasherDelayMin { get; private set; }
        public int WasherDelayMax { get; private set; }
        /// <summary>
        /// Step between allowed values; this class does not check that a value or default fits it.
        /// </summary>
        public int WasherDelayIncrement { get; private set; }
        public int WasherDelayDefault { get; private set; }

        public bool WasherDurationSpecified { get; private set; }
        public int WasherDurationMin { get; private set; }
        public int WasherDurationMax { get; private set; }
        public int WasherDurationIncrement { get; private set; }
        public int WasherDurationDefault { get; private set; }

        public bool WasherQuantoSpecified { get; private set; }
        public int WasherQuantoMin { get; private set; }
        public int WasherQuantoMax { get; private set; }
        public int WasherQuantoIncrement { get; private set; }
        public int WasherQuantoDefault { get; private set; }

        public bool WasherIntervalSpecified { get; private set; }
        public int WasherIntervalMin { get; private set; }
        public int WasherIntervalMax { get; private set; }
        public int WasherIntervalIncrement { get; private set; }
        public int WasherIntervalDefault { get; private set; }

        public bool BrushDelaySpecified { get; private set; }
        public int BrushDelayMin { get; private set; }
        public int BrushDelayMax { get; private set; }
        public int BrushDelayIncrement { get; private set; }
        public int BrushDelayDefault { get; private set; }

        public bool BrushDurationSpecified { get; private set; }
        public int BrushDurationMin { get; private set; }
        public int BrushDurationMax { get; private set; }
        public int BrushDurationIncrement { get; private set; }
        public int BrushDurationDefault { get; private set; }

        /// <summary>
        /// Thirty-five positional parameters in groups of five (specified, min, max, increment,
        /// default). Many share a type, so a swapped argument still compiles and must be caught by
        /// reading the call.
        /// </summary>
        public WasherConfigurationOptions(
            bool numPSpecified, int numPMin, int numPMax, int numPIncrement, int numPDefault,
            bool washerDelaySpecified, int washerDelayMin, int washerDelayMax, int washerDelayIncrement, int washerDelayDefault,
            bool washerDurationSpecified, int washerDurationMin, int washerDurationMax, int washerDurationIncrement, int washerDurationDefault,
            bool washerQuantoSpecified, int washerQuantoMin, int washerQuantoMax, int washerQuantoIncrement, int washerQuantoDefault,
            bool washerIntervalSpecified, int washerIntervalMin, int washerIntervalMax, int washerIntervalIncrement, int washerIntervalDefault,
            bool brushDelaySpecified, int brushDelayMin, int brushDelayMax, int brushDelayIncrement, int brushDelayDefault,
            bool brushDurationSpecified, int brushDurationMin, int brushDurationMax, int brushDurationIncrement, int brushDurationDefault)
        {
            // Values are stored exactly as given: a default outside min..max is kept, and nothing
            // is checked here.
            WasherDelaySpecified = washerDelaySpecified; WasherDelayMin = washerDelayMin; WasherDelayMax = washerDelayMax;
            WasherDelayIncrement = washerDelayIncrement; WasherDelayDefault = washerDelayDefault;
            WasherDurationSpecified = washerDurationSpecified; WasherDurationMin = washerDurationMin; WasherDurationMax = washerDurationMax;
            WasherDurationIncrement = washerDurationIncrement; WasherDurationDefault = washerDurationDefault;
            WasherQuantoSpecified = washerQuantoSpecified; WasherQuantoMin = washerQuantoMin; WasherQuantoMax = washerQuantoMax;
            WasherQuantoIncrement = washerQuantoIncrement; WasherQuantoDefault = washerQuantoDefault;
            WasherIntervalSpecified = washerIntervalSpecified; WasherIntervalMin = washerIntervalMin; WasherIntervalMax = washerIntervalMax;
            WasherIntervalIncrement = washerIntervalIncrement; WasherIntervalDefault = washerIntervalDefault;
            BrushDelaySpecified = brushDelaySpecified; BrushDelayMin = brushDelayMin; BrushDelayMax = brushDelayMax;
            BrushDelayIncrement = brushDelayIncrement; BrushDelayDefault = brushDelayDefault;
            BrushDurationSpecified = brushDurationSpecified; BrushDurationMin = brushDurationMin; BrushDurationMax = brushDurationMax;
            BrushDurationIncrement = brushDurationIncrement; BrushDurationDefault = brushDurationDefault;
        }
    }
}
