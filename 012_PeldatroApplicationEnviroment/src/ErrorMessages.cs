/*
 * Holds fixed English error texts for failures to read or save the application settings, to read
 * or change the language, and to process a hotkey.
 */
namespace Peldatro.ApplicationEnviroment
{
    internal static class ErrorMessages
    {
        internal const string LoadSettingsException = "The application settings could not be read.";
        internal const string SaveSettingsException = "The application settings could not be saved.";
        internal const string FiledGetCultureException = "The application language could not be read from the settings.";
        /// <summary>
        /// Contains a {0} placeholder, so formatting this text needs at least one argument; this
        /// also holds for the hotkey text below.
        /// </summary>
        internal const string CultureChangeException = "The application language could not be changed to {0}.";
        internal const string ShorticutEventProcessingException = "The hotkey {0} could not be processed.";
    }
}
