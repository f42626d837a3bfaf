/*
 * Declares the callback signature for handlers that receive a motion detector packet.
 */
using System;

namespace Peldatro.CameraStream
{
    public delegate void MotionDetectorPacketReceivedHandler(Object sender, MotionDetectorPacket packet);    
}
