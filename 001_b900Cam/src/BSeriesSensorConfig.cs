/*
 * Keeps an ordered list of per-sensor settings, where one item describes a single-sensor device
 * and more than one marks a multi-sensor device. The single-value properties such as IsSensorOn,
 * SensorType, WeeklySchedule, ProgramSensorDelay and AlarmLinkage read and write item 0 only, so
 * the list must not be empty. Clone deep-copies every item, and Equals compares items pairwise in
 * list order, delegating to BSeriesSensorConfigItem, which compares the flags, the alarm linkage
 * and the weekly schedule by key.
 */
namespace b900Cam
{    
    using System;
    using System.Collections;
    using System.Collections.Generic;
    using VideoSource;
    using Peldatro.BSeries.CamSettings;

    public class BSeriesSensorConfig : ICloneable, IEquatable<BSeriesSensorConfig>
    {
        private List<BSeriesSensorConfigItem> _sensorConfigItems;

        public BSeriesSensorConfigItem this[int index]
        {
            get
            {
                return _sensorConfigItems[index];
            }
        }

        public int ItemCount
        {
            get
            {
                return _sensorConfigItems.Count;
            }
        }

        public bool IsMultiSensor
        {
            get
            {
                return _sensorConfigItems.Count > 1;
            }
        }

        /// <summary>
        /// Reflects only the first sensor; IsAnySensorOn tells whether any sensor in a multi-sensor
        /// list is enabled.
        /// </summary>
        public bool IsSensorOn
        {
            get
            {
                return _sensorConfigItems[0].IsSensorOn;
            }

            set
            {
                _sensorConfigItems[0].IsSensorOn = value;
            }
        }

        public bool IsAnySensorOn
        {
            get
            {
                foreach (var sensor in _sensorConfigItems)
                {
                    if (sensor.IsSensorOn)
                    {
                        return true;
                    }
                }

                return false;
            }
        }

        public SensorType SensorType
        {
            get
            {
                return _sensorConfigItems[0].SensorType;
            }

            set
            {
                _sensorConfigItems[0].SensorType = value;
            }
        }

        public Hashtable WeeklySchedule
        {
            get
            {
                return _sensorConfigItems[0].WeeklySchedule;
            }

            set
            {
                _sensorConfigItems[0].WeeklySchedule = value;
            }
        }

        public int ProgramSensorDelay
        {
            get
            {
                return _sensorConfigItems[0].ProgramSensorDelay;
            }

            set
            {
                _sensorConfigItems[0].ProgramSensorDelay = value;
            }
        }

        public AlarmLinkage AlarmLinkage
        {
            get
            {
                return _sensorConfigItems[0].AlarmLinkage;
            }

            set
            {
                _sensorConfigItems[0].AlarmLinkage = value;
            }
        }

        /// <summary>
        /// Starts with exactly one item so the item-0 properties work at once.
        /// </summary>
        public BSeriesSensorConfig()
        {
            _sensorConfigItems = new List<BSeriesSensorConfigItem>();
            _sensorConfigItems.Add(new BSeriesSensorConfigItem()
            {
                AlarmLinkage = new AlarmLinkage(),
                WeeklySchedule = new Hashtable()
            });
        }

        public BSeriesSensorConfig(bool isSensorOn, SensorType sensorType) : this()
        {
            this.IsSensorOn = isSensorOn;
            this.SensorType = sensorType;
        }

        /// <summary>
        /// Stores the caller's list itself, not a copy, so later changes to that list show here; an
        /// empty list makes every item-0 property throw ArgumentOutOfRangeException.
        /// </summary>
        public BSeriesSensorConfig(List<BSeriesSensorConfigItem> configItems)
        {
            _sensorConfigItems = configItems;
        }

        public object Clone()
        {
            // Each item is cloned so the new config shares no schedule or alarm linkage objects
            // with this one.
            List<BSeriesSensorConfigItem> clonedConfigItems = new List<BSeriesSensorConfigItem>(_sensorConfigItems.Count);

            foreach (var sensor in _sensorConfigItems)
            {
                clonedConfigItems.Add((BSeriesSensorConfigItem)sensor.Clone());
            }

            return new BSeriesSensorConfig(clonedConfigItems);
        }

        /// <summary>
        /// Equal only with the same count and equal items at each index, so the same sensors in
        /// another order compare unequal; other must not be null.
        /// </summary>
        public bool Equals(BSeriesSensorConfig other)
        {
            if (this.ItemCount != other.ItemCount)
            {
                return false;
            }

            for (int i = 0; i < this.ItemCount; i++)
            {
                if (!this[i].Equals(other[i])) { return false; }
            }

            return true;
        }
    }

    /// <summary>
    /// Settings of one sensor; the constructor gives it an empty schedule and a default alarm
    /// linkage, so a new item has neither set to null.
    /// </summary>
    public class BSeriesSensorConfigItem : ICloneable, IEquatable<BSeriesSensorConfigItem>
    {
        public bool IsSensorOn { get; set; }
        public SensorType SensorType { get; set; }
        public Hashtable WeeklySchedule { get; set; }
        public int ProgramSensorDelay { get; set; }

        public AlarmLinkage AlarmLinkage { get; set; }

        public BSeriesSensorConfigItem()
        {
            AlarmLinkage = new AlarmLinkage();
            this.WeeklySchedule = new Hashtable();
        }

        public object Clone()
        {
            BSeriesSensorConfigItem clone = new BSeriesSensorConfigItem()
            {
                IsSensorOn = IsSensorOn,
                SensorType = SensorType,
                ProgramSensorDelay = ProgramSensorDelay
            };

            // Only OutputDuration and OutputSwitch are carried into a new AlarmLinkage; if this
            // item's linkage is null, the clone keeps the default one its constructor made instead
            // of null.
            if (this.AlarmLinkage != null)
            {
                clone.AlarmLinkage = new AlarmLinkage()
                {
                    OutputDuration = this.AlarmLinkage.OutputDuration,
                    OutputSwitch = this.AlarmLinkage.OutputSwitch
                };
            }

            if (WeeklySchedule != null)
            {
                clone.WeeklySchedule = new Hashtable();

                foreach (DictionaryEntry item in WeeklySchedule)
                {
                    // Keys are shared while each value is cast to ScheduleElement and cloned, so a
                    // value of another type throws InvalidCastException; a null schedule likewise
                    // leaves the clone with its empty table.
                    clone.WeeklySchedule.Add(item.Key, ((ScheduleElement)(item.Value)).Clone());
                }
            }

            return clone;
        }

        public bool Equals(BSeriesSensorConfigItem other)
        {
            if (this.IsSensorOn != other.IsSensorOn || this.SensorType != other.SensorType
                || this.ProgramSensorDelay != other.ProgramSensorDelay)
            {
                return false;
            }

            // Fails when exactly one linkage is null, or when both are set and AlarmLinkage.Equals
            // reports a difference; two null linkages pass.
            if ((this.AlarmLinkage != null || other.AlarmLinkage != null)
                    && (this.AlarmLinkage == null || !this.AlarmLinkage.Equals(other.AlarmLinkage)))
            {
                return false;
            }

            // Both schedules null counts as equal, but one null and one empty does not.
            if (this.WeeklySchedule == null && other.WeeklySchedule == null)
            {
                return true;
            }

            if (this.WeeklySchedule != null && other.WeeklySchedule != null
                && this.WeeklySchedule.Count == other.WeeklySchedule.Count)
            {
                // With equal counts, each entry here is looked up by key in the other table, so
                // the order of entries does not matter.
                foreach (DictionaryEntry item in this.WeeklySchedule)
                {
                    if (!item.Value.Equals(other.WeeklySchedule[item.Key]))
                    {
                        return false;
                    }
                }

                return true;
            }

            return false;
        }
    }
}
