/*
 * Converts ContainerFormat values to and from display text, mapping Native to the localized
 * Messages.Native string and every other value to its enum name.
 */
using System;
using System.Resources;
using Peldatro.Camera;

namespace EvbeVex
{
    static class ExtensionMethods
    {
        public static string ContainerFormatToString(this ContainerFormat v)
        {
            if (v == ContainerFormat.Native)
                return Messages.Native;
            
            return v.ToString();
        }

        public static ContainerFormat StringToContainerFormat(this string v)
        {
            if (v == Messages.Native)
                return ContainerFormat.Native;
            
            // Enum.Parse here is case-sensitive and throws on text matching no ContainerFormat
            // name.
            return (ContainerFormat)(Enum.Parse(typeof(ContainerFormat), v));
        }
    }
}
