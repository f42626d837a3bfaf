/*
 * Gives display text for several enum types: each GetName overload passes its value to
 * GetNameByAttribute, which reads the member's NameAttribute and looks its key up in the
 * b900Messages resources, falling back to the value's own ToString text.
 */
namespace b900Cam
{
    using System;
    using System.Linq;
    using System.Text;
    using Microsoft.ApplicationBlocks.ExceptionManagement;

    public static class NamedEnumExtensions
    {
        public static string GetName(this SensorType control)
        {
            return GetNameByAttribute(control);
        }

        public static string GetName(this ColorTextOverlay control)
        {
            return GetNameByAttribute(control);
        }

        public static string GetName(this StreamQuality control)
        {
            return GetNameByAttribute(control);
        }

        public static string GetName(this StreamDeviation control)
        {
            return GetNameByAttribute(control);
        }

        public static string GetName(this EncoderMode control)
        {
            return GetNameByAttribute(control);
        }

        public static string GetName(this PowerFrequency control)
        {
            return GetNameByAttribute(control);
        }

        private static string GetNameByAttribute(Enum control)
        {
            string resValue = control.ToString();

            try
            {
                Type type = typeof(NameAttribute);

                // GetMember finds nothing for a value that is not a single named member, such as
                // an undefined number whose ToString is 7; indexing the empty result throws, and
                // the catch publishes the exception and returns that text.
                var memberInfo = control.GetType().GetMember(resValue)[0];
                var attributes = memberInfo.GetCustomAttributes(type, false);

                // Requires the exact NameAttribute type; a subclass of it is ignored and the
                // member's plain name is used.
                var nameAttribute = attributes.FirstOrDefault(a => a.GetType() == type);

                if (nameAttribute != null)
                {
                    string name = ((NameAttribute)nameAttribute).Name;

                    // ResourceManager looks the key up for the current UI culture; a key missing
                    // from the resources also falls back to the member name.
                    string loadString = b900Messages.ResourceManager.GetString(name);
                    if (loadString != null)
                    {
                        return loadString;
                    }
                }

                return resValue;
            }
            catch (Exception ex)
            {
                ExceptionManager.Publish(ex);
                return resValue;
            }
        }
    }
}
