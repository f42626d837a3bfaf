using System;
using System.Collections;
using System.Collections.Generic;
using System.Text.RegularExpressions;
using System.Windows.Forms;

namespace Peldatro
{
    public static partial class ExtensionMethods
    {
        public static bool Not(this bool value)
        {
            return !value;
        }

        public static bool IsNull(this object value)
        {
            return value == null;
        }

        public static bool IsNotNull(this object value)
        {
            return value != null;
        }

        public static bool IsNullOrEmpty(this string value)
        {
            return string.IsNullOrEmpty(value);
        }

        public static bool IsNotNullOrEmpty(this string value)
        {
            return !string.IsNullOrEmpty(value);
        }

        /// <summary>string.Format with the string as the format.</summary>
        public static string Set(this string format, params object[] args)
        {
            return string.Format(format, args);
        }

        /// <summary>True when the value equals one of the given strings.</summary>
        public static bool ContainsIn(this string value, params string[] values)
        {
            return Array.IndexOf(values, value) >= 0;
        }

        public static bool ContainsIn<T>(this T value, params T[] values)
        {
            return Array.IndexOf(values, value) >= 0;
        }

        /// <summary>Whether the object is disposed; with throwIfDisposed a disposed object throws ObjectDisposedException.</summary>
        public static bool CheckDisposed(this ICheckDisposable value, bool throwIfDisposed)
        {
            if (value.IsDisposed && throwIfDisposed)
                throw new ObjectDisposedException(value.GetType().Name);
            return value.IsDisposed;
        }

        public static Match Match(this string input, string pattern, RegexOptions options)
        {
            return Regex.Match(input, pattern, options);
        }

        /// <summary>True when the value lies within the control's Minimum..Maximum.</summary>
        public static bool IsValidateValue(this NumericUpDown control, decimal value)
        {
            return value >= control.Minimum && value <= control.Maximum;
        }

        /// <summary>Sets the value, brought within the control's Minimum..Maximum.</summary>
        public static void SetValidateValue(this NumericUpDown control, decimal value)
        {
            control.Value = Math.Min(Math.Max(value, control.Minimum), control.Maximum);
        }

        public static bool IsEmpty(this IEnumerable items)
        {
            return !items.GetEnumerator().MoveNext();
        }

        public static bool IsNotEmpty(this IEnumerable items)
        {
            return items.GetEnumerator().MoveNext();
        }

        /// <summary>ToString, or null for null and DBNull.</summary>
        public static string AsString(this object value)
        {
            return value == null || value is DBNull ? null : value.ToString();
        }

        /// <summary>The value as T: a cast, or a conversion where the value is of another convertible type.</summary>
        public static T To<T>(this object value)
        {
            return value is T || !(value is IConvertible) ? (T)value : (T)Convert.ChangeType(value, typeof(T));
        }

        public static void ForAll<T>(this IEnumerable<T> items, Action<T> action)
        {
            foreach (T item in items)
                action(item);
        }
    }

    /// <summary>An object that tells whether it has been disposed.</summary>
    public interface ICheckDisposable
    {
        bool IsDisposed { get; }
    }
}
