/*
 * Records from a camera through the WebSourceView recorder, taking its stream info from the camera
 * cast to this namespace's Camera. If the camera is of another type, that cast throws
 * InvalidCastException in the constructors and in SpecificInitWrittenFile. Before each file is
 * written, it updates the audio/video parameters (only while the camera is connected) and the
 * audio flag, then picks the container.
 */
using Peldatro.Camera;
using VideoSource;

namespace Peldatro.BSSeries
{
    /// <summary>
    /// Реализация класса для устройств Peldatro BS-серии (BD4620S, BD3015S, BD2325S).
    /// Позволяет вести запись с выбранного видеоустройства.
    /// </summary>
    public class Recorder : Peldatro.WebSourceView.Recorder
    {
        public Recorder(IAMCamera camera) : base(camera) { this.streamInfo = ((Camera)camera).StreamInfo; }
        public Recorder(IAMCamera camera, bool isVideoEnabled, bool isAudioEnabled) : base(camera, isVideoEnabled, isAudioEnabled) { this.streamInfo = ((Camera)camera).StreamInfo; }

        protected override void SpecificInitWrittenFile(WrittenFile writtenFile)
        {
            if (camera.status == ConStatus.Connected)
            {
                // When the camera is not connected, the parameters from an earlier call stay in
                // use.
                audioVideoParameters = ((Camera)camera).StreamInfo.GetStreamParameters();
            }

            isAudioEnabled = ((Camera)camera).isAudioEnabled;

            // A file with no container format chosen is written as AVI; any explicit format is
            // kept.
            base.SpecificInitWrittenFile(writtenFile, (writtenFile.containerFormat == ContainerFormat.unknown) ? ContainerFormat.AVI : writtenFile.containerFormat);
        }
    }
}
