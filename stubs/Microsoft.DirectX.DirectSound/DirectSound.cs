// Stand-in for Managed DirectX 1.1 DirectSound (Microsoft.DirectX.DirectSound): only the members this
// product calls. A null sound device: playback buffers take what is written and stay silent, and the
// host lists no capture device. No type named Buffer, so callers' System.Buffer stays reachable.
using System;
using System.Collections;
using System.Collections.Generic;

namespace Microsoft.DirectX.DirectSound
{
    public enum CooperativeLevel
    {
        Normal
    }

    public enum WaveFormatTag : short
    {
        Pcm
    }

    public enum BufferPlayFlags
    {
        Looping
    }

    public enum LockFlag
    {
        None
    }

    public struct WaveFormat
    {
        public WaveFormatTag FormatTag { get; set; }
        public short Channels { get; set; }
        public int SamplesPerSecond { get; set; }
        public short BitsPerSample { get; set; }
        public short BlockAlign { get; set; }
        public int AverageBytesPerSecond { get; set; }
    }

    public struct BufferPositionNotify
    {
        public int Offset;
        public IntPtr EventNotifyHandle;
    }

    public struct BufferCaps
    {
        public int BufferBytes { get; internal set; }
    }

    public struct BufferStatus
    {
        public bool BufferLost { get; internal set; }
    }

    public class Device : IDisposable
    {
        public void SetCooperativeLevel(IntPtr owner, CooperativeLevel level)
        {
        }

        public void Dispose()
        {
        }
    }

    public class BufferDescription
    {
        public BufferDescription(WaveFormat format)
        {
        }

        public int BufferBytes { get; set; }
        public bool CanGetCurrentPosition { get; set; }
        public bool ControlPositionNotify { get; set; }
        public bool ControlVolume { get; set; }
        public bool GlobalFocus { get; set; }
    }

    public class SecondaryBuffer : IDisposable
    {
        private BufferCaps caps;

        public SecondaryBuffer(BufferDescription desc, Device parent)
        {
            caps.BufferBytes = desc.BufferBytes;
        }

        public BufferCaps Caps { get { return caps; } }
        public BufferStatus Status { get { return new BufferStatus(); } }
        public int Volume { get; set; }
        public int PlayPosition { get { return 0; } }
        public int WritePosition { get { return 0; } }

        public void Play(int priority, BufferPlayFlags flags)
        {
        }

        public void Stop()
        {
        }

        public void Restore()
        {
        }

        public void Write(int bufferStartingLocation, Array data, LockFlag flag)
        {
        }

        public void Dispose()
        {
        }
    }

    public class Notify : IDisposable
    {
        public Notify(SecondaryBuffer buffer)
        {
        }

        public Notify(CaptureBuffer buffer)
        {
        }

        public void SetNotificationPositions(BufferPositionNotify[] positions, int count)
        {
        }

        public void Dispose()
        {
        }
    }

    public struct DeviceInformation
    {
        public Guid DriverGuid { get; }
    }

    /// <summary>The capture devices of this host: none.</summary>
    public class CaptureDevicesCollection : IEnumerable
    {
        private readonly List<DeviceInformation> devices = new List<DeviceInformation>();

        public int Count { get { return devices.Count; } }

        public IEnumerator GetEnumerator()
        {
            return devices.GetEnumerator();
        }
    }

    public class Capture
    {
    }

    public class CaptureBufferDescription
    {
        public int BufferBytes { get; set; }
        public WaveFormat Format { get; set; }
    }

    public class CaptureBuffer
    {
        public CaptureBuffer(CaptureBufferDescription desc, Capture parent)
        {
        }

        public void Start(bool looping)
        {
        }

        public Array Read(int bufferStartingLocation, Type returnedDataType, LockFlag flag, params int[] ranks)
        {
            return Array.CreateInstance(returnedDataType, ranks);
        }
    }
}
