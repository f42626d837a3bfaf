/*
 * Property-grid category attribute that looks up its category key in the Messages resources and
 * falls back to the key if the lookup throws.
 */
using System;
using System.ComponentModel;

namespace Peldatro.BDSeries
{
    [AttributeUsage(AttributeTargets.Property, AllowMultiple = false, Inherited = true)]
    public class LocalizedCategoryAttribute : CategoryAttribute
    {
        public LocalizedCategoryAttribute(string category)
            : base(category)
        {
        }

        /// <summary>
        /// CategoryAttribute calls this to localize the category text; only exceptions fall back to
        /// the raw key.
        /// </summary>
        protected override string GetLocalizedString(string value)
        {
            try
            {
                return Messages.ResourceManager.GetString(value);
            }
            catch (Exception)
            {
                return value;
            }
        }
    }
}
