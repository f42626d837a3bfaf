/*
 * Pairs a firmware type title with a file template string; the constructor stores both into the
 * public fields unchanged.
 */
using VideoSource;
using Peldatro.ApplicationEnviroment;
using log4net;

namespace Peldatro.Camera
{
    public struct FirmwareType
    {
        public string typeTitle;
        public string fileTemplate;

        public FirmwareType(string typeTitle, string fileTemplate)
        {
            this.typeTitle = typeTitle;
            this.fileTemplate = fileTemplate;
        }
    }
}
