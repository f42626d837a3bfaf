/*
 * Extends the camera contract with a channel list, a model lookup and a connection-string reset.
 */
using Peldatro.Camera;
using System.Collections.Generic;
using VideoSource;

namespace Peldatro.NVR
{
    public interface IAMNVR : IAMCamera
    {
        List<ChannelInfo> ConnectedChannels { get; }
        string GetDeviceModel(ConString conString);
        void ResetDeviceConString(ConString conString);
    }
}
