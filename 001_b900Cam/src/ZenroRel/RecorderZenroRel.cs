using Peldatro.WebSourceView;
using Peldatro.Camera;
using VideoSource;

namespace b900Cam.ZenroRel 
{
    /// <summary>
    /// Класс, предназначенный для записи данных
    /// </summary>
    public class RecorderZenroRel : Recorder
    {
        /// <summary>
        /// Создание экземпляра класса, предназначенного для записи мультимедиа-данных с камер серии "B"
        /// </summary>
        /// <param name="camera">Камера, которая будет проводить запись мультимедиа-данных</param>
        public RecorderZenroRel(CameraZenroRel camera)
            : base(camera, false)
        {
            // StreamInfo is taken once, at construction.
            streamInfo = camera.StreamInfo;
        }

        /// <summary>
        /// Создание экземпляра класса, предназначенного для записи мультимедиа-данных с камер серии "B"
        /// </summary>
        /// <param name="camera">Камера, которая будет проводить запись мультимедиа-данных</param>
        /// <param name="isVideoEnabled">Разрешена ли запись видео?</param>
        /// <param name="isAudioEnabled">Разрешена ли запись аудио?</param>
        public RecorderZenroRel(CameraZenroRel camera, bool isVideoEnabled, bool isAudioEnabled)
            : base(camera, isVideoEnabled, isAudioEnabled, false)
        {
            streamInfo = camera.StreamInfo;
        }

        /// <summary>
        /// Stream parameters are refreshed only while the camera status is STATUS_OK; otherwise the
        /// earlier values remain. The casts hold because both constructors accept only a
        /// CameraZenroRel.
        /// </summary>
        protected override void SpecificInitWrittenFile(WrittenFile writtenFile)
        {
            if (camera.status == ConStatus.STATUS_OK)
                audioVideoParameters = ((CameraZenroRel)camera).StreamInfo.GetStreamParameters();

            isAudioEnabled = ((CameraZenroRel)camera).isAudioEnabled;
            SpecificInitWrittenFile(writtenFile, writtenFile.containerFormat);
        }

        /// <summary>
        /// A CapturedAudioFrame is unwrapped to its AudioData; any other frame object is passed on
        /// unchanged.
        /// </summary>
        public override void WriteOptionalAudioFrame(WrittenFile writtenFile, int streamItem, object frameData)
        {
            if (frameData is CapturedAudioFrame)
                base.WriteOptionalAudioFrame(writtenFile, streamItem, ((CapturedAudioFrame)frameData).AudioData);
            else
                base.WriteOptionalAudioFrame(writtenFile, streamItem, frameData);
        }
    }
}
