/*
 * Wraps a firmware version string together with numeric levels parsed from it, and compares
 * versions by value using those Levels arrays. Assigning String runs ParseString, which hands the
 * work to the overridable OnParseString. The base OnParseString parses nothing, so Levels, Prefix
 * and Suffix are filled only by a derived class that overrides it. Ordering and equality first
 * check IsComparable and throw FirmwareIsNotComparableException when either side has no Levels.
 */
using System;
using Peldatro.DifferentPublishExceptions;
using System.Text.RegularExpressions;

namespace Peldatro.Camera
{
    [Serializable]
    public class FirmwareVersion : ICloneable, IComparable, IComparable<FirmwareVersion>, IEquatable<FirmwareVersion>
    {
        private string _String;
        public uint[] Levels { get; protected set; }
        public bool IsParseSuccess { get; private set; }
        public string Prefix { get; protected set; }
        public string Suffix { get; protected set; }

        public FirmwareVersion() : base() { }
        public FirmwareVersion(string firmwareVersionString) : this() 
        {
            this.String = firmwareVersionString;
        }

        public string String
        {
            get { return this._String; }
            // Parsing runs before the raw string is stored, so if OnParseString throws, the
            // previous String stays in place.
            protected set 
            {
                this.ParseString(value);
                this._String = value;
            }
        }
        /// <summary>
        /// Strings that fail IsNotNullOrEmpty never reach OnParseString: IsParseSuccess is set to
        /// false and Levels is left unchanged.
        /// </summary>
        private void ParseString(string firmwareVersionString)
        {
            if (firmwareVersionString.IsNotNullOrEmpty())
            {
                this.IsParseSuccess = this.OnParseString(firmwareVersionString);
            }
            else
            {
                this.IsParseSuccess = false;
            }
        }
        protected virtual bool OnParseString(string firmwareVersionString) 
        {
            return false;
        }

        /// <summary>
        /// The out value is always assigned, even when parsing fails. Callers get an instance whose
        /// IsParseSuccess is false rather than null.
        /// </summary>
        public static bool TryParse(string firmwareVersionString, out FirmwareVersion firmware)
        {
            firmware = new FirmwareVersion(firmwareVersionString);
            return firmware.IsParseSuccess;
        }

        public virtual bool IsComparable(FirmwareVersion other)
        {
            if (other == null) 
            {
                return false;
            }
            if (this.Levels == null || other.Levels == null) 
            {
                return false;
            }
            return true;
        }

        /// <summary>
        /// Identical references return 0 without reading Levels; otherwise LevelsCompareTo decides
        /// the order.
        /// </summary>
        public virtual int CompareTo(FirmwareVersion other)
        {
            if (!IsComparable(other))
            {
                throw new FirmwareIsNotComparableException(this, other, PublishVariants.Local);
            }
            else 
            {
                if (Object.ReferenceEquals(this, other)) 
                {
                    return 0;
                }
                else 
                {
                    return this.LevelsCompareTo(other);
                }
            }
        }
        /// <summary>
        /// Walks the levels from the first one, and the first unequal level decides. If one array
        /// is a prefix of the other, the longer one is greater. Examples: {1,2,3} against {1,2}
        /// returns 1 at index 2; {1,2} against {1,2,3} returns -1 after the loop; {1,3} against
        /// {1,2,9} returns 1 at index 1. Both arrays must be non-null, which CompareTo checks
        /// through IsComparable.
        /// </summary>
        public int LevelsCompareTo(FirmwareVersion other)
        {
            //Для единного прохода по всем элементам, начиная с верховного:
            for (int i = 0; i < this.Levels.Length; i++)
            {
                //Если в другой версии был меньше элементов:
                if (i == other.Levels.Length) 
                {
                    return 1;
                }
                if (this.Levels[i] < other.Levels[i])
                {
                    return -1;
                }
                else if (this.Levels[i] > other.Levels[i])
                {
                    return 1;
                }
                //Если у количества элементов равное оличество значений продолжаем со следующим
            }
            //Если в другой версии было больше элементов:
            return (this.Levels.Length < other.Levels.Length) ? -1 : 0;
        }
        /// <summary>
        /// A null or non-FirmwareVersion argument returns -1, reporting this instance as the
        /// lesser, instead of throwing.
        /// </summary>
        public int CompareTo(Object obj)
        {
            if (obj == null || !(obj is FirmwareVersion))
            {
                return -1;
            }
            return CompareTo(obj as FirmwareVersion);
        }

        /// <summary>
        /// Goes through CompareTo, so comparing with null or with a version that has no Levels
        /// throws FirmwareIsNotComparableException rather than returning false.
        /// </summary>
        public virtual bool Equals(FirmwareVersion other)
        {
            if (Object.ReferenceEquals(this, other))
            {
                return true;
            }
            return (this.CompareTo(other) == 0);
        }
        public virtual bool Equals(Object other) 
        {
            if (Object.ReferenceEquals(other, null))
            {
                return false;
            }
            if ((other is FirmwareVersion) == false)
            {
                return false;
            }
            return this.Equals(other as FirmwareVersion);
        }
        public int GetHashCode(FirmwareVersion obj)
        {
            return this.String.GetHashCode();
        }
        /// <summary>
        /// Hashes only Levels, so versions that compare equal get equal hashes. For Levels {1,2}
        /// the result is (17*31+1)*31+2 = 16370. The unchecked block lets long arrays wrap around
        /// without an overflow exception.
        /// </summary>
        public override int GetHashCode()
        {
            if (this.Levels == null)
            {
                return 0;
            }
            unchecked
            {
                int hash = 17;
                foreach (uint level in this.Levels)
                {
                    hash = hash * 31 + level.GetHashCode();
                }
                return hash;
            }
        }

        /// <summary>
        /// Handles nulls itself before calling Equals: two nulls are equal, and a single null is
        /// unequal, without any exception.
        /// </summary>
        public static bool operator ==(FirmwareVersion fwv1, FirmwareVersion fwv2)
        {
            if (Object.ReferenceEquals(fwv1, null) && Object.ReferenceEquals(fwv2, null))
            {
                return true;
            }
            else if (Object.ReferenceEquals(fwv1, null) || Object.ReferenceEquals(fwv2, null))
            {
                return false;
            }
            else
            {
                return fwv1.Equals(fwv2);
            }
        }
        public static bool operator !=(FirmwareVersion fwv1, FirmwareVersion fwv2)
        {
            return !(fwv1 == fwv2);
        }
        /// <summary>
        /// The ordering operators call CompareTo on the left operand directly, so they throw when
        /// either side has no Levels.
        /// </summary>
        public static bool operator <(FirmwareVersion fwv1, FirmwareVersion fwv2)
        {
            return fwv1.CompareTo(fwv2) < 0;
        }
        public static bool operator <=(FirmwareVersion fwv1, FirmwareVersion fwv2)
        {
            return fwv1.CompareTo(fwv2) <= 0;
        }
        public static bool operator >(FirmwareVersion fwv1, FirmwareVersion fwv2)
        {
            return fwv1.CompareTo(fwv2) > 0;
        }
        public static bool operator >=(FirmwareVersion fwv1, FirmwareVersion fwv2)
        {
            return fwv1.CompareTo(fwv2) >= 0;
        }

        public bool IsMatch(String pattern, RegexOptions matchOptions = RegexOptions.IgnoreCase)
        {
            return this.IsMatch(new Regex(pattern, matchOptions));
        }
        /// <summary>
        /// Matches the regex against the raw String, not against the parsed levels.
        /// </summary>
        public bool IsMatch(Regex regex) 
        {
            return regex.IsMatch(this.String);
        }

        override public string ToString()
        {
            return this.String;
        }
        #region Implementation of ICloneable
        /// <summary>
        /// MemberwiseClone copies references, so the clone shares the same Levels array as the
        /// original.
        /// </summary>
        public virtual object Clone()
        {
            return this.MemberwiseClone();
        }
        #endregion
    }
}
