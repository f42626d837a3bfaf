/*
 * Declares the handler signature for stream state changes and the event arguments it carries: the
 * new DeviceStreamState, a note and an optional exception, set once by the constructor and
 * read-only afterwards.
 */
using System;

namespace Peldatro.CameraStream
{
    /// <summary>
    /// Streams received from the device stream reception service.
    /// </summary>
    public class DeviceStream
    {
        public delegate void DeviceStreamStateChangedHandler(object sender, OnStreamStateChangedEventArgs args);
    }

    public class OnStreamStateChangedEventArgs : EventArgs
    {
        public DeviceStreamState State { get; private set; }
        public string Note { get; private set; }
        public Exception Error { get; private set; }

        public OnStreamStateChangedEventArgs(DeviceStreamState state, string note, Exception error)
        {
            State = state;
            Note = note;
            Error = error;
        }
    }
}
