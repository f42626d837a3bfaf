/*
 * Builds the default, allowed and supported sensor settings for a device, chosen by its exact
 * model string. Distribute creates an instance, gives it an empty schedule table and a fresh alarm
 * linkage object, then fills the fields for one of three model groups. The private setters write
 * straight into backing fields, which the read-only properties expose. A model string outside
 * every group, null included, matches no case, so the result reports no supported option, zero
 * defaults and limits, and an empty schedule. Callers get plain values, except the schedule, which
 * is handed out as a copy.
 */
using System;
using System.Collections;

using VideoSource;

namespace b900Cam.Support
{
    /// <summary>
    /// Стандартные параметры устройства по работе с датчиками.
    /// </summary>
    public sealed class SensorOptionsStandart
    {
        #region Private fields

        /// <summary>
        /// Default values for each setting; outside the constructor they are filled only from
        /// Distribute, through SetDefaultValue.
        /// </summary>
        private bool sensorOnDefault;
        private int sensorTypeDefault;
        /// <summary>
        /// Keys are the integer positions 0 and 1 (or only 0) and values are ScheduleElement
        /// entries; the field is null until Distribute assigns a table.
        /// </summary>
        private Hashtable weeklyScheduleDefault;
        private int programDelayDefault;

        /// <summary>
        /// Allowed sensor type names joined with ';', that is the NO name, ';', then the NC name;
        /// it stays null for models that match no group.
        /// </summary>
        private string sensorTypeAvailable;
        /// <summary>
        /// Bounds on the program delay; both stay 0 for unmatched models.
        /// </summary>
        private int programDelayMin;
        private int programDelayMax;

        /// <summary>
        /// Support flags; all stay false for unmatched models, and each matched group sets all four
        /// to true.
        /// </summary>
        private bool sensorOnSupported;
        private bool sensorTypeSupported;
        private bool weeklyScheduleSupported;
        private bool programDelaySupported;

        /// <summary>
        /// Distribute replaces this initial object with a new one, so every result of Distribute
        /// has its own alarm linkage object.
        /// </summary>
        private AlarmLinkageParameters alarmLinkage = new AlarmLinkageParameters();

        #endregion

        #region Public properties

        public bool SensorOnDefault
        {
            get { return sensorOnDefault; }
        }

        public int SensorTypeDefault
        {
            get { return sensorTypeDefault; }
        }

        public Hashtable WeeklyScheduleDefault
        {
            // Hashtable.Clone makes a shallow copy: callers can add or remove entries without
            // touching the stored default, but the entries themselves are the same objects. An
            // instance made with the public constructor alone has no table, and this getter then
            // throws NullReferenceException.
            get { return (Hashtable)weeklyScheduleDefault.Clone(); }
        }

        public int ProgramDelayDefault
        {
            get { return programDelayDefault; }
        }

        public string SensorTypeAvailable
        {
            get { return sensorTypeAvailable; }
        }

        public int ProgramDelayMin
        {
            get { return programDelayMin; }
        }

        public int ProgramDelayMax
        {
            get { return programDelayMax; }
        }

        public bool SensorOnSupported
        {
            get { return sensorOnSupported; }
        }

        public bool SensorTypeSupported
        {
            get { return sensorTypeSupported; }
        }

        public bool WeeklyScheduleSupported
        {
            get { return weeklyScheduleSupported; }
        }

        public bool ProgramDelaySupported
        {
            get { return programDelaySupported; }
        }

        public AlarmLinkageParameters AlarmLinkage
        {
            // Returns the stored object itself, not a copy, so changes made through it alter these
            // options.
            get { return this.alarmLinkage; }
        }

        #endregion

        #region Constructors

        /// <summary>
        /// Leaves every field at its type default; the filled values come from Distribute.
        /// </summary>
        public SensorOptionsStandart()
        {
        }

        #endregion

        #region Setting values

        /// <summary>
        /// Stores the schedule table reference as given, without copying it.
        /// </summary>
        private void SetDefaultValue(bool sensorOn, int sensorType, Hashtable weeklySchedule, int programDelay)
        {
            this.sensorOnDefault = sensorOn;
            this.sensorTypeDefault = sensorType;
            this.weeklyScheduleDefault = weeklySchedule;
            this.programDelayDefault = programDelay;
        }

        /// <summary>
        /// Writes the same three fields that Distribute assigns one by one in each model group.
        /// </summary>
        private void SetAvailableValue(string sensorType, int programDelayMin, int programDelayMax)
        {
            this.sensorTypeAvailable = sensorType;
            this.programDelayMin = programDelayMin;
            this.programDelayMax = programDelayMax;
        }

        /// <summary>
        /// Argument order is sensor on, sensor type, weekly schedule, program delay.
        /// </summary>
        private void SetSupportedValue(bool sensorOn, bool sensorType, bool weeklySchedule, bool programDelay)
        {
            this.sensorOnSupported = sensorOn;
            this.sensorTypeSupported = sensorType;
            this.weeklyScheduleSupported = weeklySchedule;
            this.programDelaySupported = programDelay;
        }

        #endregion

        #region Distribution values

        /// <summary>
        /// Стандартные параметры датчиков для устройства.
        /// </summary>
        /// <param name="camModel">Тип камеры.</param>
        public static SensorOptionsStandart Distribute(string camModel)
        {
            SensorOptionsStandart options = new SensorOptionsStandart();
            // Assigned before the switch so that even an unmatched model gets an empty table and
            // WeeklyScheduleDefault returns a copy instead of throwing.
            options.weeklyScheduleDefault = new Hashtable();
            options.alarmLinkage = new AlarmLinkageParameters();

            // Matching is exact and case-sensitive; a null string matches no case and goes
            // straight to the return.
            switch (camModel)
            {
                case "B102S":
                case "B101S(P)":
                case "B-10xx":
                case "B-1011":
                case "B-1012":
                case "B-1014":
                case "B-1018":
                case "B2.920":
                case "B2.970":
                case "B2.970F":
                case "B2.980F":
                case "B-1114":
                case "B-1210R":
                case "B-1210DM":
                case "B-12C":
                case "B-12CW":
                case "B-1510":
                case "B-1510-4G":
                case "B-1510DR":
                case "B-1510DMR":
                case "B-1510DV":
                case "B-1510RCVZ":
                case "B-1510RV":
                case "B-1710":
                case "B-1710DR":
                case "B-1710DV":
                case "B-1710DM":
                case "B-1710DMR":
                case "B-1710RV":
                case "B-1720":
                case "B-2250":
                case "B-2710":
                case "B-2710DM":
                case "B-2710DMR":
                case "B-2710DR":
                case "B-2710DV":
                case "B-2710DVZ":
                case "B-2710R":
                case "B-2710RCVZ":
                case "B-2710RV":
                case "B-2710RVZ":
                case "B-2710RZx":
                case "B-2710-4G":
                case "B-2720":
                case "B-2720DV":
                case "B-2720DVZ":
                case "B-2720RV":
                case "B-2720RVZ":
                case "B-2720RZx":
                case "B-4230":
                case "B-5650":
                case "CD300":
                case "CD320":
                case "CD400":
                case "CD630":
                case "CD630-4G":
                case "B55-3":
                case "B55-3H":
                case "B55-5H":
                case "B85-20":
                case "B85-20H":
                case "B96-30":
                case "B96-30H":
                case "B5n":
                case "B5v":
                case "B5m":
                case "B5n 3Mp":
                case "B5v 3Mp":
                case "B5m 3Mp":
                case "AD103IPP":
                case "AD209IP":
                case "ADDI06P-3L":
                case "B85(54)-x-IP2":
                    {
                        // First group: sensor off by default, two whole-day schedule entries with
                        // Active left at its default, program delay 2 within 2..32767, alarm
                        // linkage range 0..32767 with default 10.
                        options.SetSupportedValue(true, true, true, true);
                        options.sensorTypeAvailable = SensorType.NO.GetName() + ";" + SensorType.NC.GetName();

                        Hashtable defWeeklyScheduleB2700 = new Hashtable(2);
                        // Both entries cover the time of day 00:00:00 to 23:59:59 and differ only
                        // in DayOfWeek.
                        defWeeklyScheduleB2700[0] = new ScheduleElement() { TimeStart = new DateTime(2000, 1, 1, 0, 0, 0), TimeEnd = new DateTime(2000, 1, 1, 23, 59, 59), DayOfWeek = b900Messages.EverydayOne };
                        defWeeklyScheduleB2700[1] = new ScheduleElement() { TimeStart = new DateTime(2000, 1, 1, 0, 0, 0), TimeEnd = new DateTime(2000, 1, 1, 23, 59, 59), DayOfWeek = b900Messages.EverydayTwo };

                        options.programDelayMin = 2;
                        options.programDelayMax = 32767;

                        // Sensor type default is 0, and the sensor is off by default here, unlike
                        // the other two groups.
                        options.SetDefaultValue(false, 0, defWeeklyScheduleB2700, 2);
                        options.AlarmLinkage.SetSupportedValue(true, true);
                        options.AlarmLinkage.SetAvailableValue(0, 32767);
                        options.AlarmLinkage.SetDefaultValue(false, 10);
                    }
                    break;

                case "DS03M(P)":
                case "DS05M(P)":
                case "DS06":
                case "DS06M":
                case "DK103(P)":
                case "DK103M":
                case "S03M":
                case "S06P":
                case "S06M":                
                    {                       
                        // Second group: the same values as the first, except that the sensor is on
                        // by default and the first schedule entry is marked Active.
                        options.SetSupportedValue(true, true, true, true);
                        options.sensorTypeAvailable = SensorType.NO.GetName() + ";" + SensorType.NC.GetName();

                        Hashtable defWeeklyScheduleDS_VP = new Hashtable(2);
                        defWeeklyScheduleDS_VP[0] = new ScheduleElement() { TimeStart = new DateTime(2000, 1, 1, 0, 0, 0), TimeEnd = new DateTime(2000, 1, 1, 23, 59, 59), DayOfWeek = b900Messages.EverydayOne, Active = true };
                        defWeeklyScheduleDS_VP[1] = new ScheduleElement() { TimeStart = new DateTime(2000, 1, 1, 0, 0, 0), TimeEnd = new DateTime(2000, 1, 1, 23, 59, 59), DayOfWeek = b900Messages.EverydayTwo };
                        
                        options.programDelayMin = 2;
                        options.programDelayMax = 32767;

                        options.SetDefaultValue(true, 0, defWeeklyScheduleDS_VP, 2);
                        options.AlarmLinkage.SetSupportedValue(true, true);
                        options.AlarmLinkage.SetAvailableValue(0, 32767);
                        options.AlarmLinkage.SetDefaultValue(false, 10);                        
                    }
                    break;

                case "B-9xx":
                    {
                        options.SetSupportedValue(true, true, true, true);
                        options.sensorTypeAvailable = SensorType.NO.GetName() + ";" + SensorType.NC.GetName();

                        // Third group: a single schedule entry, sensor on by default, and alarm
                        // linkage default 15 instead of 10.
                        Hashtable defWeeklyScheduleDS06M = new Hashtable(1);
                        defWeeklyScheduleDS06M[0] = new ScheduleElement() { TimeStart = new DateTime(2000, 1, 1, 0, 0, 0), TimeEnd = new DateTime(2000, 1, 1, 23, 59, 59), DayOfWeek = b900Messages.EverydayOne }; 

                        options.programDelayMin = 2;
                        options.programDelayMax = 32767;

                        options.SetDefaultValue(true, 0, defWeeklyScheduleDS06M, 2);
                        options.AlarmLinkage.SetSupportedValue(true, true);
                        options.AlarmLinkage.SetAvailableValue(0, 32767);
                        options.AlarmLinkage.SetDefaultValue(false, 15);
                    }
                    break;
            }

            // Unmatched models reach here with only the empty table and the new alarm linkage set.
            return options;
        }

        #endregion
    }
}
