using System;
using System.Globalization;

namespace Peldatro.Camera
{
    /// <summary>
    /// One camera setting of a settings template: where it sits (group, name, ru/en paths), its
    /// kind and its value. The multi-value arrays hold one entry per channel.
    /// </summary>
    [Serializable]
    public class SettingsItemDescription
    {
        public delegate string GetLocalizedTextDelegate(string name);
        /// <summary>Looks up the localized text of a settings item by its name (set by the camera family).</summary>
        public static GetLocalizedTextDelegate GetLocalizedText;

        public string group;
        public string groupReal;
        public string name;
        public string ruPath;
        public string enPath;
        public SettingsItemTypes type;

        public string[] values;
        public string[] valuenames;
        public string[] ruValueNames;
        public string[] enValueNames;
        public int selvalIndex = -1;

        public int minval;
        public int maxval;
        public int defval;
        public int maxlen;
        public string defstrval = "";
        public bool Check;
        public object varObj;

        public int[] multiSel;
        public int[] multiVal;
        public string[] multiStr;
        public bool[] multiCheck;
        public object[] multiVarObj;

        public SettingsItemDescription()
        {
        }

        public SettingsItemDescription(string group, string name, SettingsItemTypes type)
        {
            this.group = group;
            this.name = name;
            this.type = type;
        }

        public SettingsItemDescription(string group, string name, SettingsItemTypes type, uint count)
            : this(group, name, type)
        {
            multiSel = new int[count];
            multiVal = new int[count];
            multiStr = new string[count];
            multiCheck = new bool[count];
            multiVarObj = new object[count];
        }

        public void SetValues(params string[] values)
        {
            this.values = values;
            if (valuenames == null)
            {
                valuenames = values;
            }
        }

        public void SetValueNames(params string[] names)
        {
            valuenames = names;
        }

        /// <summary>
        /// The names are resource keys of Messages; a key without a text is shown as it is.
        /// </summary>
        public void SetLocalizedValueNames(params string[] keys)
        {
            valuenames = Localize(keys, null);
            ruValueNames = Localize(keys, CultureInfo.GetCultureInfo("ru-RU"));
            enValueNames = Localize(keys, CultureInfo.GetCultureInfo("en-US"));
        }

        public void SetPaths(string ruPath, string enPath)
        {
            this.ruPath = ruPath;
            this.enPath = enPath;
        }

        private static string[] Localize(string[] keys, CultureInfo culture)
        {
            string[] result = new string[keys.Length];
            for (int i = 0; i < keys.Length; i++)
            {
                result[i] = Messages.ResourceManager.GetString(keys[i], culture) ?? keys[i];
            }
            return result;
        }
    }
}
