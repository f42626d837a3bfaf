using System;
using System.Threading;
using Peldatro.Camera;
using Peldatro.Player;
using VideoSource;

namespace Peldatro.BDSeries
{
    public partial class Camera
    {
        /// <summary>
        /// A player of the camera's stream (the motion detector settings show it), as the N-series camera has it.
        /// </summary>
        public override IAMPlayer GetVideoPlayer()
        {
            try
            {
                return new GroundPlayer(_conString, curVideoOptions.StreamInfo, curTextOverlay, curVideoOptions,
                    IsAudioOn || IsTalkOn, SpecialParams.IsImageCropEnabled, false, true, true);
            }
            catch (ThreadAbortException) { return null; }
            catch (Exception exc) { throw new VideoPlayerInitException(_conString, exc); }
        }
    }
}
