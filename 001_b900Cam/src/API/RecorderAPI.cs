/*
 * Adapts the generic recorder to a CameraAPI. The constructor takes the camera's stream info, file
 * setup refreshes the stream parameters and audio flag from the camera, and audio frames are
 * unwrapped to their raw data before writing.
 */
using Peldatro.WebSourceView;
using Peldatro.Camera;
using VideoSource;
using Peldatro.BSeries.Interface;
using VisualComponents;

namespace b900Cam.API
{
    public class RecorderAPI: Recorder
    {
        #region Constructors

        public RecorderAPI(CameraAPI camera, bool isVideoEnabled, bool isAudioEnabled, bool isNewAlignmentMethodFrameRate = false)
            : base(camera, isVideoEnabled, isAudioEnabled, isNewAlignmentMethodFrameRate)
        {
            streamInfo = camera.StreamInfo;
        }
        #endregion

        #region Methods

        protected override void SpecificInitWrittenFile(WrittenFile writtenFile)
        {
            // For an offline camera, the audio and video parameters are taken from its stream
            // info; an online camera keeps those already held.
            if (camera.status == VideoSource.ConStatus.Offline)
            {
                audioVideoParameters = (camera as CameraAPI).StreamInfo.GetStreamParameters();
            }
            isAudioEnabled = (camera as CameraAPI).isAudioEnabled;
            base.SpecificInitWrittenFile(writtenFile, writtenFile.containerFormat);
        }

        public override void WriteOptionalAudioFrame(WrittenFile writtenFile, int streamItem, object frameData)
        {
            // A CapturedAudioFrame is passed on as its AudioData only; any other frame object goes
            // through unchanged.
            if (frameData is CapturedAudioFrame)
            {
                base.WriteOptionalAudioFrame(writtenFile, streamItem, (frameData as CapturedAudioFrame).AudioData);                
            }
            else
            {
                base.WriteOptionalAudioFrame(writtenFile, streamItem, frameData);
            }
        }
        #endregion
    }
 
}
