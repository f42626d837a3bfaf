using System;
using System.Runtime.Serialization;
using Microsoft.ApplicationBlocks.ExceptionManagement;

namespace VideoSource
{
    /// <summary>
    /// Class describes a time interval.
    /// </summary>
    [Serializable, DataContract()]
    public class TimeSpanBound: IComparable, ICloneable
    {
        /// <summary>
        /// Time interval in ms
        /// </summary>
        public double TotalMilliseconds
        {
            get 
            {
                // A bound equal to DateTime.MinValue counts as unset, and the length is reported
                // as 0. The default constructor sets lowBound to MinValue, so the "infinite"
                // interval reports 0 here and in the other Total properties.
                if (lowBound == DateTime.MinValue || highBound == DateTime.MinValue)
                    return 0;
                else
                    return (highBound - lowBound).TotalMilliseconds;
            }
        }

        /// <summary>
        /// Time interval in s
        /// </summary>
        public double TotalSeconds
        {
            get 
            {
                if (lowBound == DateTime.MinValue || highBound == DateTime.MinValue)
                    return 0;
                else
                    return (highBound - lowBound).TotalSeconds;
            }
        }

        /// <summary>
        /// Time interval in min
        /// </summary>
        public double TotalMinutes
        {
            get 
            {
                if (lowBound == DateTime.MinValue || highBound == DateTime.MinValue)
                    return 0;
                else
                    return (highBound - lowBound).TotalMinutes;
            }
        }

        /// <summary>
        /// Time interval in hrs
        /// </summary>        
        public double TotalHours
        {
            get 
            {
                if (lowBound == DateTime.MinValue || highBound == DateTime.MinValue)
                    return 0;
                else
                    return (highBound - lowBound).TotalHours;
            }
        }
        
        /// <summary>
        /// Time interval in days
        /// </summary>
        public double TotalDays
        {
            get 
            {
                if (lowBound == DateTime.MinValue || highBound == DateTime.MinValue)
                    return 0;
                else
                    return (highBound - lowBound).TotalDays;
            }
        }

        /// <summary>
        /// Low interval bound 
        /// </summary>
        [DataMember()]
        public DateTime lowBound = DateTime.MinValue;

        /// <summary>
        /// High interval bound 
        /// </summary>
        [DataMember()]
        public DateTime highBound = DateTime.MinValue;
        
        /// <summary>
        /// Default constructor.
        /// Creates infinity interval.
        /// </summary>
        public TimeSpanBound()
        {
            // The low bound is MinValue, so the duration properties return 0 and ToString returns
            // an empty string for this interval.
            lowBound = DateTime.MinValue;
            highBound = DateTime.MaxValue;
        }
        
        /// <summary>
        /// Initializes new instance of TimePanBound.
        /// </summary>
        /// <param name="lowBound">Low interval bound.</param>
        /// <param name="highBound">High interval bound.</param>
        public TimeSpanBound(DateTime lowBound, DateTime highBound)
        {
            this.lowBound = lowBound;
            this.highBound = highBound;
        }

        /// <summary>
        /// Does the interval intersect with another one, plus time interval.
        /// </summary>
        /// <param name="timeSpanBound">interval to intersect with.</param>
        /// <param name="minSecondDifference">span diff in sec</param>
        /// <returns>True, if intervals intersect; false - otherwise.</returns>
        public bool IntersectsWith(TimeSpanBound timeSpanBound, int minSecondDifference)
        {
            //see all posible variants 
            //....[.....].......
            //.[...].......i<-->
            //'i' == minSecondDifference
            if (lowBound <= timeSpanBound.lowBound && highBound >= timeSpanBound.lowBound)
                return true;
            else if (timeSpanBound.lowBound <= lowBound && timeSpanBound.highBound >= lowBound)
                return true;
            else if (timeSpanBound.lowBound > highBound && (timeSpanBound.lowBound - highBound).TotalSeconds <= minSecondDifference)
                return true;
            else if (lowBound > timeSpanBound.highBound)
                return (lowBound - timeSpanBound.highBound).TotalSeconds <= minSecondDifference;
            else
                return false;
        }

        /// <summary>
        /// Does the Time time is in our interval.
        /// </summary>
        /// <param name="Time">Time.</param>
        /// <returns>True, if Time is in the interval; false - otherwise.</returns>
        public bool Contains(DateTime Time)
        {
            // Both ends are inclusive. A time equal to either bound is inside the interval.
            return (Time >= lowBound && Time <= highBound);
        }

        /// <summary>
        /// String representation of object
        /// </summary>
        /// <returns>String representation of object</returns>
        public override string ToString()
        {
            // A TimeSpan under one day formats as hh:mm:ss with optional fractions. Cutting it to
            // eight characters keeps whole seconds only, for example 01:02:03.5 becomes
            // "01:02:03".
            if (lowBound == DateTime.MinValue || highBound == DateTime.MinValue)
                return "";
            else
                return (highBound - lowBound).ToString().Substring(0, 8);
        }

        /// <summary>
        /// Compares with another instance of TimeSpanBound
        /// </summary>
        /// <param name="obj">The instance to compare with.</param>
        /// <returns>Zero if objects are equal; -1 if another instance is less; 1 - if another instance is greater.</returns>
        public int CompareTo(object obj)
        {
            // Only TimeSpanBound arguments are compared. Anything else goes to the exception
            // branch.
            if (obj is TimeSpanBound)
            {
                TimeSpanBound compareTo = (TimeSpanBound)obj;
                // Intervals with identical bounds compare as 0. Otherwise the low bounds decide,
                // then the high bounds, and a later bound on this instance gives -1.
                if (compareTo.lowBound == lowBound && compareTo.highBound == highBound)
                    return 0;
                else if (compareTo.lowBound < lowBound || (compareTo.lowBound == lowBound && compareTo.highBound < highBound))
                    return -1;
                else
                    return 1;
            }
            else
                throw new DataConvertException(obj.ToString(), "obj", "TimeSpanBound");
        }

        /// <summary>
        /// Equality operator.
        /// </summary>
        /// <param name="left">An instance of TimeSpanBound to compare.</param>
        /// <param name="right">An instance of TimeSpanBound to compare with.</param>
        /// <returns>True if objects are equal; false - if objects are not equal.</returns>
        public static bool operator ==(TimeSpanBound left, TimeSpanBound right)
        {
            // object.Equals is used for the null checks because == here would call this operator
            // again. Two nulls compare equal, and a single null compares unequal.
            if (object.Equals(left, null) ||
                object.Equals(right, null))
                return object.Equals(left, right);

            return (left.lowBound == right.lowBound && left.highBound == right.highBound);
        }

        /// <summary>
        /// Nonequality operator.
        /// </summary>
        /// <param name="left">An instance of TimeSpanBound to compare.</param>
        /// <param name="right">An instance of TimeSpanBound to compare with.</param>
        /// <returns>True if objects are not equal; false - if objects are equal.</returns>
        public static bool operator !=(TimeSpanBound left, TimeSpanBound right)
        {
            if (object.Equals(left, null) ||
                object.Equals(right, null))
                return !object.Equals(left, right);

            // This must stay the exact negation of the == operator, or collections and callers
            // that use both will disagree.
            if (left.lowBound == right.lowBound && left.highBound == right.highBound)
                return false;
            else
                return true;
        }

        /// <summary>
        /// Equality of hashes.
        /// </summary>
        /// <returns>True if hashes are equal; false - if hashes are not equal.</returns>
        public override int GetHashCode()
        {            
            // The hash combines the same two bounds that equality uses, so equal intervals always
            // hash alike. Swapping the bounds gives the same hash.
            return lowBound.GetHashCode() ^ highBound.GetHashCode();
        }

        /// <summary>
        /// Equality of hashes.
        /// </summary>
        /// <param name="obj">An object to compare with.</param>
        /// <returns>True if hashes are equal; false - if hashes are not equal.</returns>
        public override bool Equals(object obj)
        {
            // For any argument that is not a TimeSpanBound, the base reference comparison is used,
            // and it returns false.
            if (obj is TimeSpanBound)
                return this == (TimeSpanBound)obj;
            else
                return base.Equals(obj);
        }
        #region ICloneable Members
    
        /// <summary>
        /// Make a copy of the interval.
        /// </summary>
        /// <returns>New instance.</returns>
        public object Clone()
        {
            // DateTime is a value type, so the copy shares no state with the original.
            return new TimeSpanBound(lowBound, highBound);
        }

        #endregion
    }

    /// <summary>
    ///  Provide TimeSpanBounds comparer.
    /// </summary>
    public class TimeSpanBoundComparer : System.Collections.Generic.IComparer<TimeSpanBound>
    {
        #region IComparer Members

        /// <summary>
        /// Compare two intervals.
        /// </summary>
        /// <param name="x">Interval</param>
        /// <param name="y">Interval</param>
        /// <returns>Zero if intervals are equal; -1 if x is greater; 1 if y is greater</returns>
        public int Compare(TimeSpanBound x, TimeSpanBound y)
        {
            // A null interval sorts before any non-null one, and two nulls are equal.
            if (x == null)
            {
                if (y == null)
                    return 0;

                return -1;
            }

            if (y == null)
                return 1;

            // Non-null intervals sort by ascending low bound only, so intervals with the same
            // start compare as 0 whatever their ends are. This order runs opposite to CompareTo.
            return DateTime.Compare(x.lowBound, y.lowBound);
        }

        #endregion
    }
}
