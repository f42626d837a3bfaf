/*
 * Gives the localized video-settings text from the Messages resources.
 */
namespace Peldatro.BDSeries
{
    public static class ProfileMessages
    {
        public static string VideoFormat()
        {
            return Messages.VideoSettings;
        }
    }
}
