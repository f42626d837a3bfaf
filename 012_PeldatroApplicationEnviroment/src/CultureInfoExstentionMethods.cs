using System.Collections.Generic;
using System.Globalization;

namespace Peldatro.ApplicationEnviroment
{
    public static class CultureInfoExstentionMethods
    { 
        /// <summary>
        /// Format polish language name for BCH menu in main menu.
        /// </summary>
        /// <param name="c">CultureInfo for retriving native name</param>
        /// <returns>string native name of language formated by polish grammar</returns>
        public static string FormatNativeName(this CultureInfo c)
        {
            string name = c.NativeName;
            // Only a lowercase leading 'p' is capitalised, for example "polski (Polska)" becomes
            // "Polski (Polska)". An empty NativeName throws IndexOutOfRangeException.
            if (name[0] != 'p') return name;
            return "P" + name.Remove(0, 1);
        }
    }
}
