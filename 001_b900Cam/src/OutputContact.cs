/*
 * Describes one controller output: its index, whether it is enabled and how long it stays active.
 * The public constructors always produce an enabled contact, the parameterless one with index 0
 * and duration 1000; only subclasses can set Enabled.
 */
namespace b900Cam
{
    using System;

    [Serializable]
    public class OutputContact : ICloneable
    {
        public int NumberContact { get; set; }
        public bool Enabled { get; protected set; }
        public uint Duration { get; set; }

        public OutputContact()
            : this(0, 1000) { }

        public OutputContact(int numberContact, uint duration)
            : this(numberContact, true, duration) { }

        protected OutputContact(int numberContact, bool enabled, uint duration)
        {
            this.NumberContact = numberContact;
            this.Enabled = enabled;
            this.Duration = duration;
        }

        #region ICloneable Members
        /// <summary>
        /// All three properties are value types, so the memberwise copy is fully independent.
        /// </summary>
        public Object Clone() { return this.MemberwiseClone(); }
        #endregion
    }
}
