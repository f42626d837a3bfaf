// Stand-in for Managed DirectX 1.1 DirectSound (Microsoft.DirectX.DirectSound): only the members this
// product calls. A null sound device: playback buffers take what is written and stay silent, and the
// host lists one capture device, a quiet microphone: a started capture buffer fills with silence in real
// time and signals its notification positions as it passes them. No type named Buffer, so callers'
// System.Buffer stays reachable.
using System;
using System.Collections;
using System.Collections.Generic;
using System.Threading;
using Microsoft.Win32.SafeHandles;

namespace Microsoft.DirectX.DirectSound
{
    /// <summary>
    /// Playback calls are accepted and dropped: Play, Stop, Restore and Write do nothing, both
    /// positions are always 0, and a buffer is never reported lost, where DirectSound moves the
    /// positions as it plays and can lose buffers. A capture buffer always runs as looping,
    /// whatever Start is given, and keeps signalling positions on each lap, where a non-looping
    /// DirectSound capture stops at the buffer's end. Read ignores the offset and returns a new
    /// zero-filled array of the given shape rather than captured bytes. SetNotificationPositions
    /// ignores count and uses the whole array, and a playback buffer's notifications are never
    /// signalled.
    /// </summary>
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

        private readonly CaptureBuffer capture;

        public Notify(CaptureBuffer buffer)
        {
            capture = buffer;
        }

        public void SetNotificationPositions(BufferPositionNotify[] positions, int count)
        {
            if (capture != null)
                capture.Positions = positions;
        }

        public void Dispose()
        {
        }
    }

    public struct DeviceInformation
    {
        internal DeviceInformation(Guid driverGuid)
        {
            DriverGuid = driverGuid;
        }

        public Guid DriverGuid { get; }
    }

    /// <summary>The capture devices of this host: one microphone.</summary>
    public class CaptureDevicesCollection : IEnumerable
    {
        private readonly List<DeviceInformation> devices = new List<DeviceInformation> { new DeviceInformation(new Guid("6f1e2d3c-0000-4000-8000-000000000001")) };

        public int Count { get { return devices.Count; } }

        public IEnumerator GetEnumerator()
        {
            return devices.GetEnumerator();
        }
    }

    public class Capture : IDisposable
    {
        public void Dispose()
        {
        }
    }

    public class CaptureBufferDescription
    {
        public int BufferBytes { get; set; }
        public WaveFormat Format { get; set; }
    }

    public class CaptureBuffer : IDisposable
    {
        private readonly int size, bytesPerSecond;
        private Timer timer;
        private DateTime started;
        private long done;

        public CaptureBuffer(CaptureBufferDescription desc, Capture parent)
        {
            WaveFormat f = desc.Format;
            size = desc.BufferBytes;
            bytesPerSecond = f.AverageBytesPerSecond > 0 ? f.AverageBytesPerSecond : f.SamplesPerSecond * f.Channels * f.BitsPerSample / 8;
        }

        internal BufferPositionNotify[] Positions { get; set; }

        /// <summary>
        /// Captures from now on: every 20 ms the bytes of the time gone by are taken, and each notification position
        /// passed is signalled. The timer holds the buffer weakly and ends once the buffer is no longer used.
        /// </summary>
        public void Start(bool looping)
        {
            started = DateTime.UtcNow;
            var self = new WeakReference(this);
            timer = new Timer(state =>
            {
                var buffer = (CaptureBuffer)self.Target;
                if (buffer == null)
                    ((Timer)state).Dispose();
                else
                    buffer.Capture();
            });
            timer.Change(20, 20);
        }

        /// <summary>Stops capturing: no notification is signalled once this returns.</summary>
        public void Stop()
        {
            lock (this)
            {
                if (timer != null)
                    timer.Dispose();
                timer = null;
            }
        }

        public void Dispose()
        {
            Stop();
        }

        private void Capture()
        {
            lock (this)
                if (timer != null)
                    Signal();
        }

        private void Signal()
        {
            long now = (long)((DateTime.UtcNow - started).TotalSeconds * bytesPerSecond);
            BufferPositionNotify[] positions = Positions;
            if (positions != null && size > 0)
                foreach (BufferPositionNotify p in positions)
                {
                    long passed = done - done % size + p.Offset;
                    if (passed < done)
                        passed += size;
                    if (passed < now)
                        using (var e = new EventWaitHandle(false, EventResetMode.AutoReset) { SafeWaitHandle = new SafeWaitHandle(p.EventNotifyHandle, false) })
                            e.Set();
                }
            done = now;
        }

        public Array Read(int bufferStartingLocation, Type returnedDataType, LockFlag flag, params int[] ranks)
        {
            return Array.CreateInstance(returnedDataType, ranks);
        }
    }
}
