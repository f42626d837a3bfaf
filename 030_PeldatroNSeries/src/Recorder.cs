/*
 * Records a camera stream by taking stream information from the camera at construction and again
 * for each written file. When the camera is ready it reads the current audio and video parameters
 * and copies the camera's audio flag. It then passes an HH_M4V container to the base initialiser
 * as HH_MP4, while other formats pass through unchanged.
 */
using System.Drawing.Imaging;
using VideoSource;
using OEMResources;
using Peldatro.WebSourceView;
using Peldatro.Camera;

namespace Peldatro.NSeries
{
    /// <summary>
    /// Recorder for this camera family. Both constructors cast the camera to
    /// Peldatro.NSeries.Camera, so any other camera type throws InvalidCastException.
    /// </summary>
    public class Recorder : global::Peldatro.WebSourceView.Recorder
    {
        public Recorder(IAMCamera camera) :
            base(camera)
        {
            this.streamInfo = ((Peldatro.NSeries.Camera)camera).StreamInfo;
        }

        public Recorder(IAMCamera camera, bool isVideoEnabled, bool isAudioEnabled) :
            base(camera, isVideoEnabled, isAudioEnabled)
        {
            this.streamInfo = ((Peldatro.NSeries.Camera)camera).StreamInfo;
        }

        protected override void SpecificInitWrittenFile(WrittenFile writtenFile)
        {
            // Re-reads stream info for each file rather than relying on the value set in the
            // constructor.
            this.streamInfo = ((Camera)this.camera).StreamInfo;
            // Parameters are refreshed only in CON_READY; in any other state audioVideoParameters
            // keeps its earlier value.
            if (this.camera.status == VideoSource.ConStatus.CON_READY)
            {
                this.audioVideoParameters = this.streamInfo.GetStreamParameters();
            }
            isAudioEnabled = ((Camera)this.camera).isAudioEnabled;
            // The container mapping works like this: HH_M4V becomes HH_MP4, and any other format
            // passes unchanged to the base overload.
            SpecificInitWrittenFile(writtenFile, (writtenFile.containerFormat == global::Peldatro.Camera.ContainerFormat.HH_M4V) ? global::Peldatro.Camera.ContainerFormat.HH_MP4 : writtenFile.containerFormat);
        }
    }
}
