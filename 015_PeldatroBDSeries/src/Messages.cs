/*
 * Lazily loads the part's string resources and hands out each text through a typed property, so
 * callers never spell a resource key themselves. Every property goes through the ResourceManager
 * getter, which builds the manager on first use and reuses it afterwards. Code that looks names up
 * by key uses the same manager.
 */
using System.Resources;

namespace Peldatro.BDSeries
{
    /// <summary>
    /// The part's texts (Messages.resx); the settings template and the property grid also look
    /// names up in it through ResourceManager.
    /// </summary>
    internal static class Messages
    {
        private static ResourceManager resourceManager;

        internal static ResourceManager ResourceManager
        {
            // The base name must match the embedded resource's full manifest name, or GetString
            // fails to find the resources; the manager is created on first access, not when the
            // type loads.
            get { return resourceManager ?? (resourceManager = new ResourceManager("Peldatro.BDSeries.Messages", typeof(Messages).Assembly)); }
        }

        /// <summary>
        /// GetString picks the text for the current UI culture and returns null for a key the
        /// resources lack.
        /// </summary>
        internal static string Auto { get { return ResourceManager.GetString("Auto"); } }
        internal static string Camera_GroupName { get { return ResourceManager.GetString("Camera_GroupName"); } }
        internal static string Intelligent { get { return ResourceManager.GetString("Intelligent"); } }
        internal static string IrOff { get { return ResourceManager.GetString("IrOff"); } }
        internal static string IrOn { get { return ResourceManager.GetString("IrOn"); } }
        internal static string Lightsensor { get { return ResourceManager.GetString("Lightsensor"); } }
        internal static string MSG_RotateNotSupported { get { return ResourceManager.GetString("MSG_RotateNotSupported"); } }
        internal static string NotSupported { get { return ResourceManager.GetString("NotSupported"); } }
        internal static string Off { get { return ResourceManager.GetString("Off"); } }
        internal static string On { get { return ResourceManager.GetString("On"); } }
        internal static string ShortMillisecond { get { return ResourceManager.GetString("ShortMillisecond"); } }
        internal static string UpdateAvailableResolutions { get { return ResourceManager.GetString("UpdateAvailableResolutions"); } }
        internal static string VideoSettings { get { return ResourceManager.GetString("VideoSettings"); } }
        internal static string Warning { get { return ResourceManager.GetString("Warning"); } }
    }
}
