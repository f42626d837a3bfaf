/*
 * Holds an alarm output setting, a switch and a duration, with a default duration of 10, plus
 * copying and field-by-field comparison.
 */
using System;

namespace Peldatro.BSeries.CamSettings {
    /// <summary>
    /// Сигнализация извещает об определениых событиях
    /// </summary>
    public class AlarmLinkage : ICloneable, IEquatable<AlarmLinkage> {
        #region Fields

        bool outputSwitch;
        int outputDuration;

        #endregion Fields

        #region Properties

        /// <summary>
        /// Включенно
        /// </summary>
        public bool OutputSwitch { get { return outputSwitch; } set { outputSwitch = value; } }

        /// <summary>
        /// Продолжительность
        /// </summary>
        public int OutputDuration { get { return outputDuration; } set { outputDuration = value; } }

        #endregion Properties

        #region Constructors

        /// <summary>
        /// Конструктор
        /// </summary>
        public AlarmLinkage() {
            outputDuration = 10;
        }

        #endregion Constructors

        #region Interface IEquatable<AlarmLinkage> Members

        /// <summary>
        /// Both fields are value types, so the memberwise copy shares nothing with the original.
        /// </summary>
        public object Clone() {
            return this.MemberwiseClone();
        }
        /// <summary>
        /// Compares both fields. A null other throws, since it is dereferenced without a check.
        /// </summary>
        public bool Equals(AlarmLinkage other) {
            return 
                OutputSwitch == other.OutputSwitch &&
                OutputDuration == other.OutputDuration;
        }

        #endregion
    }
}
