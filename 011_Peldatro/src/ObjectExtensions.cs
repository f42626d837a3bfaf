namespace Peldatro
{
    public static class ObjectExtensions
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

        /// <summary>string.Format with the string as the format.</summary>
        public static string Set(this string format, params object[] args)
        {
            return string.Format(format, args);
        }
    }
}
