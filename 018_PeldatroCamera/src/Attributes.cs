/*
 * Maps enum values to display text. An attribute on each enum member holds a resource key, and
 * that key is looked up in Messages.ResourceManager. If the member has no such attribute, the
 * resource is missing, or reflection throws, the enum's ToString() name is returned instead. Title
 * lookups can target a given culture, and GetDictCultureTitle collects Russian and English titles
 * for one TypeContact value. Failures are published through ExceptionManager rather than rethrown,
 * so callers get the member name instead of an exception.
 */
using Peldatro.Camera;
using Microsoft.ApplicationBlocks.ExceptionManagement;
using System;
using System.Collections.Generic;
using System.Globalization;
using System.Linq;
using System.Reflection;

namespace Peldatro.Camera
{
    /// <summary>
    /// Name is a resource key rather than display text; GetTitleByAttribute resolves it through
    /// Messages.
    /// </summary>
    public class TitleAttribute : Attribute
    {
        public string Name { get; private set; }

        public TitleAttribute(string name)
        {
            Name = name;
        }
    }

    public static class TitledEnumExtensions
    {
        /// <summary>
        /// Получает строковое представление значения перечисления
        /// </summary>
        public static string GetTitle(this TypeContact control)
        {
            return GetTitleByAttribute(control);
        }

        public static Dictionary<CultureInfo, string> GetDictCultureTitle(this TypeContact control)
        {
            // Only these two cultures appear in the result; Dictionary.Add would throw if the
            // array repeated one.
            CultureInfo[] cultures = { CultureInfo.GetCultureInfo("ru-RU"), CultureInfo.GetCultureInfo("en-US") };
            var cultureTitles = new Dictionary<CultureInfo, string>();
            foreach (CultureInfo culture in cultures)
            {
                // Each culture is looked up separately, so a key missing for one culture yields
                // the resource manager's fallback or the member name.
                cultureTitles.Add(culture, GetTitleByAttribute(control, culture));
            }
            return cultureTitles;
        }

        /// <summary>
        /// выполняет поиск TitleAttribute в List'е Attributes
        /// </summary>
        /// <param name="culture">Культура, для которой нужно получить строковое предствление</param>
        private static string GetTitleByAttribute(Enum control, CultureInfo culture = null)
        {
            string eleName = control.ToString();
            try
            {
                Type type = typeof(TitleAttribute);
                // For a value with no single defined member, GetMember returns an empty array and
                // [0] throws; the catch then returns ToString(), for example "99" for
                // (TypeContact)99.
                MemberInfo memberInfo = control.GetType().GetMember(eleName)[0];
                object[] attributes = memberInfo.GetCustomAttributes(type, false);
                // Requiring the exact type skips subclasses of TitleAttribute that
                // GetCustomAttributes would also return.
                object attribute = attributes.FirstOrDefault(a => a.GetType() == type);
                if (attribute != null)
                {
                    string resourceKey = ((TitleAttribute)attribute).Name;
                    string value = Messages.ResourceManager.GetString(resourceKey, culture);
                    if (value != null)
                    {
                        return value;
                    }
                }
                // Reached when the member has no TitleAttribute or the resource key has no entry.
                return eleName;
            }
            catch (Exception _ex)
            {
                ExceptionManager.Publish(_ex);
                return eleName;
            }
        }
    }

    /// <summary>
    /// Same pattern as TitleAttribute, but resolved by GetNameByAttribute with no culture choice.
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
        /// <summary>
        /// Получает строковое представление значения перечисления
        /// </summary>
        public static string GetName(this TypeContact control)
        {
            return GetNameByAttribute(control);
        }

        /// <summary>
        /// Получает строковое представление качества изображения/видео
        /// </summary>
        public static string GetName(this ImageQuality control)
        {
            return GetNameByAttribute(control);
        }

        /// <summary>
        /// Получает строковое представление состояния режима портретной ориентации
        /// </summary>
        public static string GetName(this PortraitModeState control)
        {
            return GetNameByAttribute(control);
        }

        /// <summary>
        /// выполняет поиск NameAttribute в List'е Attributes
        /// </summary>
        private static string GetNameByAttribute(Enum control)
        {
            // Mirrors GetTitleByAttribute step for step, including the empty-GetMember case that
            // ends in the catch.
            string eleName = control.ToString();
            try
            {
                Type type = typeof(NameAttribute);
                MemberInfo memberInfo = control.GetType().GetMember(eleName)[0];
                object[] attributes = memberInfo.GetCustomAttributes(type, false);
                object attribute = attributes.FirstOrDefault(a => a.GetType() == type);
                if (attribute != null)
                {
                    string resourceKey = ((NameAttribute)attribute).Name;
                    // No culture is passed, so the current UI culture decides the text.
                    string value = Messages.ResourceManager.GetString(resourceKey);
                    if (value != null)
                    {
                        return value;
                    }
                }
                return eleName;
            }
            catch (Exception _ex)
            {
                ExceptionManager.Publish(_ex);
                return eleName;
            }
        }
    }
}
