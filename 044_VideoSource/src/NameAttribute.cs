using System;
using System.Reflection;
using Microsoft.ApplicationBlocks.ExceptionManagement;

namespace VideoSource
{
    /// <summary>
    /// Holds the resource key (in Messages) under which an enum value's display name is found.
    /// </summary>
    public class NameAttribute : Attribute
    {
        public string Name { get; private set; }

        public NameAttribute(string name)
        {
            Name = name;
        }
    }

    public static class NamedEnumExtensions
    {
        public static string GetName(this VideoFormat control)
        {
            return GetNameByAttribute(control);
        }

        public static string GetName(this RateControl control)
        {
            return GetNameByAttribute(control);
        }

        public static string GetName(this StreamFormat control)
        {
            return GetNameByAttribute(control);
        }

        public static string GetName(this AudioSource control)
        {
            return GetNameByAttribute(control);
        }

        public static string GetName(this TVSystem control)
        {
            return GetNameByAttribute(control);
        }

        public static string GetName(this NET_PROTOCOL_TYPE control)
        {
            return GetNameByAttribute(control);
        }

        /// <summary>
        /// Looks for NameAttribute on every member with the value, as several names may share
        /// one value. Without the attribute or its resource the enum's own name is returned;
        /// errors are published, not rethrown.
        /// </summary>
        private static string GetNameByAttribute(Enum control)
        {
            string eleName = control.ToString();
            try
            {
                foreach (FieldInfo field in control.GetType().GetFields(BindingFlags.Public | BindingFlags.Static))
                {
                    NameAttribute attribute = (NameAttribute)Attribute.GetCustomAttribute(field, typeof(NameAttribute));
                    if (attribute != null && field.GetValue(null).Equals(control))
                        return Messages.ResourceManager.GetString(attribute.Name) ?? eleName;
                }
                return eleName;
            }
            catch (Exception ex)
            {
                ExceptionManager.Publish(ex);
                return eleName;
            }
        }
    }
}
