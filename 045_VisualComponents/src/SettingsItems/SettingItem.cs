/*
 * Describes one editable setting: a name, a SettingType, a boxed value, and optional limits,
 * enumeration labels and decimal places. The typed constructor fills in a default value for the
 * type when none is given. The equality operators compare items by type, name and the text of
 * their values. Clone and CloneSettingsList make copies whose lists and arrays can be changed
 * without touching the source.
 */
using System;
using System.Collections.Generic;

namespace VisualComponents.SettingsItems
{
    public class SettingItem
    {
        #region свойства
        public string Name 
        {
            get;
            set;
        }

        public SettingType Type 
        {
            get;
            set;
        }

        public object Value 
        {
            get;
            set;
        }

        public string[] EnumValues
        {
            get;
            set;
        }

        public object Maximum
        {
            get;
            set;
        }

        public object Minimum
        {
            get;
            set;
        }

        public bool IsCheckValidValue
        {
            get;
            set;
        }

        public List<string> DependableItems
        {
            get;
            set;
        }

        public int DecimalPlaces
        {
            get;
            set;
        }
        #endregion

        #region конструкторы
        /// <summary>
        /// Gives a Numeric item with value 0; Maximum, Minimum and DependableItems stay null.
        /// </summary>
        public SettingItem()
        {
            this.Name = "";
            this.Type = SettingType.Numeric;
            this.Value = 0;
            this.EnumValues = null;
            this.DecimalPlaces = 0;
        }

        /// <summary>
        /// EnumValues is filled only for Enumeration, where a missing array becomes a single empty
        /// label; for every other type it stays null.
        /// </summary>
        public SettingItem(string name, SettingType type, object value = null, string[] enumValues = null, bool isCheckValidValue = false)
        {
            this.Name = name;
            this.Type = type;
            this.Value = (value == null) ? GetDefaultValue(type) : value;
            if(type == SettingType.Enumeration)
                this.EnumValues = (enumValues == null) ? new string[]{""} : enumValues;
            this.IsCheckValidValue = isCheckValidValue;
            this.DecimalPlaces = 0;
        }
        #endregion

        #region internal functions
        /// <summary>
        /// For Enumeration, -1 means no selected index, and the IP address "..." is four empty
        /// parts. Types not listed give null.
        /// </summary>
        private object GetDefaultValue(SettingType type)
        {
            switch (type)
            {
                case SettingType.Boolean:
                case SettingType.CheckBox:
                    return false;
                case SettingType.Enumeration:
                    return -1;
                case SettingType.Numeric :
                    return 0;
                case SettingType.String :
                    return "";
                case SettingType.IPAddress :
                    return "...";
                case SettingType.DateTime :
                    return DateTime.Now;
                default :
                    return null;
            }
        }
        #endregion

        #region overridables
        public static bool operator == (SettingItem setting1, SettingItem setting2)
        {
            // object.Equals does the null checks so they do not call this operator again. Two
            // nulls are equal; one null is not.
            if(object.Equals(setting1, null) || object.Equals(setting2,null))
                return object.Equals(setting1, setting2);
            if(setting1.Type != setting2.Type || setting1.Name != setting2.Name)
                return false;
            bool result = false;
            if(setting1.Type == SettingType.Enumeration)
            {
                bool eq = (setting1.EnumValues.Length == setting2.EnumValues.Length);
                if(eq)
                    for(int i = 0; i<setting1.EnumValues.Length;i++)
                        if(setting1.EnumValues[i] != setting2.EnumValues[i])
                            {
                                eq = false; 
                                break;
                            }
                // Values are compared by their ToString text, so the int 1 and the string "1"
                // count as equal. Enumerations also need the same labels in the same order.
                // Limits, DecimalPlaces, IsCheckValidValue and DependableItems are not compared.
                result = (!setting1.Value.ToString().Equals(setting2.Value.ToString()))? false : eq;
            }
            else
                result = (setting1.Value.ToString().Equals(setting2.Value.ToString()));
            return result;            
        }

        public static bool operator != (SettingItem setting1, SettingItem setting2)
        {
           if(setting1 == setting2)
               return false;
           else
               return true;
        }
        
        /// <summary>
        /// Keeps the base object hash, which depends on the instance, not on the fields the
        /// operators compare.
        /// </summary>
        public override int GetHashCode()
        {
            return base.GetHashCode();
        }
		
        public override bool Equals(object obj)
        {
            // The comparison with null uses the operator above, so a null or non-SettingItem
            // argument returns false.
            if ((obj as SettingItem) == null) 
                return false;
            else {
                return (obj as SettingItem) == this;
            }
        }
		#endregion
		
		public SettingItem Clone() 
        {
            SettingItem item = new SettingItem();
            try
            {
                item.Name = this.Name;
                item.Type = this.Type;
                // Value is copied by reference, while the dependency list and enumeration array
                // below are copied into new instances.
                item.Value = this.Value;
                item.Maximum = this.Maximum;
                item.Minimum = this.Minimum;
                item.DecimalPlaces = this.DecimalPlaces;
                item.IsCheckValidValue = this.IsCheckValidValue;
                if(this.DependableItems != null)
                    item.DependableItems = new List<string>(this.DependableItems);
                if(this.EnumValues != null)
                    item.EnumValues = ((string[])this.EnumValues.Clone());
            }
            catch (Exception)
            {
                // Any exception while copying makes Clone return null instead of a partial copy.
                return null;
            }
            return item;
        }
		
		/// <summary>
		/// Clones each item in order; an item whose Clone fails adds null to the result.
		/// </summary>
		static public List<SettingItem> CloneSettingsList(List<SettingItem> cloningList)
        {
            List<SettingItem> newList = new List<SettingItem>();
            foreach (SettingItem item in cloningList)
            {
                newList.Add(item.Clone());
            }
            return newList;
        }
	}
}
