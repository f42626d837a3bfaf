using System;
using VideoSource;

namespace Peldatro.Camera
{
    /// <summary>
    /// Per-camera options kept with the camera in the repository (BinaryFormatter, see
    /// BaseCamera.WriteCameraTypeParameters): image crop, stream display and the hotkey that
    /// closes the output pins.
    /// </summary>
    [Serializable]
    public class CameraSpecialParams
    {
        public const ImageCrop CropImage = ImageCrop.Crop;

        public ImageCrop IsImageCropEnabled { get; set; }
        public VideoStreamDisplayState StreamDisplayState { get; set; }
        public string OutPinsCloseHotKey { get; set; }
        /// <summary>
        /// Seconds after which pins closed by the hotkey open again; 0 leaves them closed.
        /// </summary>
        public int OutPinsCloseTimeout { get; set; }
    }

    /// <summary>
    /// Sender and arguments of an alarm end that waits for the program delay before it is raised.
    /// </summary>
    public class ProgramDelayParam
    {
        public object Sender { get; set; }
        public AlarmStatusChangedArgs Args { get; set; }
    }
}
