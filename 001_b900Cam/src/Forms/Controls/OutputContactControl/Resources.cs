/*
 * Loads the output contact pictures by name from this assembly's embedded resources, with one
 * property for each contact kind. Each read asks the shared ResourceManager again and casts what
 * it returns to Bitmap.
 */
using System.Drawing;
using System.Resources;

namespace b900Cam.Forms.Controls.OutputContactControl
{
    /// <summary>
    /// Pictures of the output contact kinds.
    /// </summary>
    internal static class Resources
    {
        /// <summary>
        /// The base name must match the embedded resource name exactly, or the first property read
        /// throws MissingManifestResourceException.
        /// </summary>
        private static readonly ResourceManager resourceManager =
            new ResourceManager("b900Cam.Forms.Controls.OutputContactControl.Resources", typeof(Resources).Assembly);

        internal static Bitmap TypeContactPictuteBox_Alarm { get { return (Bitmap)resourceManager.GetObject("TypeContactPictuteBox_Alarm"); } }
        internal static Bitmap TypeContactPictuteBox_Barrier { get { return (Bitmap)resourceManager.GetObject("TypeContactPictuteBox_Barrier"); } }
        internal static Bitmap TypeContactPictuteBox_Gate { get { return (Bitmap)resourceManager.GetObject("TypeContactPictuteBox_Gate"); } }
        internal static Bitmap TypeContactPictuteBox_Key { get { return (Bitmap)resourceManager.GetObject("TypeContactPictuteBox_Key"); } }
        internal static Bitmap TypeContactPictuteBox_Lamp { get { return (Bitmap)resourceManager.GetObject("TypeContactPictuteBox_Lamp"); } }
    }
}
