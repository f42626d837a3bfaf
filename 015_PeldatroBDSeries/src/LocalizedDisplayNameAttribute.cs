/*
 * Display-name attribute that turns a resource key into text from the Messages resources,
 * returning the key itself if the lookup throws.
 */
using System;
using System.ComponentModel;

namespace Peldatro.BDSeries
{
    class LocalizedDisplayNameAttribute : DisplayNameAttribute
    {
        /// <summary>
        /// Resource key, also returned as the fallback text.
        /// </summary>
        private readonly string resourceName;

        public LocalizedDisplayNameAttribute(string resourceName)
        {
            this.resourceName = resourceName;
        }

        /// <summary>
        /// Looked up on every read, so the text follows the current resource culture.
        /// </summary>
        public override string DisplayName
        {
            get
            {
                try
                {
                    return Messages.ResourceManager.GetString(resourceName);
                }
                catch (Exception)
                {
                    return resourceName;

                }
            }
        }

    }
}
