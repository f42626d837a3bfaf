using System;
using System.Threading;
using Peldatro.CameraStream;
using VideoSource;

namespace Peldatro.Camera.TalkHandler
{
    /// <summary>
    /// Talk channel to a camera: sends the operator's sound to the device while Started, raises
    /// the sound it receives back and reports failures through AsyncError.
    /// </summary>
    public interface ITalkHandler : IDisposable
    {
        bool Started { get; }
        event EventHandler<TalkHandlerErrorEventArgs> AsyncError;
        event EventHandler<TalkHandlerFrameEventArgs> RawFrameReceived;
        void Start(StreamInfo streamInfo);
        void Stop();
        void SetFrameProvider(IFrameProvider provider);
    }

    /// <summary>
    /// Source of the sound to send: GetFrame gives the next encoded frame, or null when none is
    /// ready.
    /// </summary>
    public interface IFrameProvider
    {
        byte[] GetFrame();
    }

    public class TalkHandlerErrorEventArgs : EventArgs
    {
        public Exception Error { get; private set; }

        public TalkHandlerErrorEventArgs(Exception error)
        {
            Error = error;
        }
    }

    public class TalkHandlerFrameEventArgs : EventArgs
    {
        public byte[] Frame { get; private set; }
        public bool IsRaw { get; private set; }

        public TalkHandlerFrameEventArgs(byte[] frame, bool isRaw)
        {
            Frame = frame;
            IsRaw = isRaw;
        }
    }

    /// <summary>
    /// Talk handler that pulls the sound from its frame provider and sends it to the device in
    /// packets of packetSize bytes, packetsPerSecond of them a second, through SendSoundToDevice.
    /// </summary>
    public abstract class BaseTalkHandler : ITalkHandler
    {
        protected struct OutputParameters
        {
            public StreamFormat audioFormat;
        }

        protected readonly string objectName;
        protected OutputParameters outputParameters;
        private readonly int packetSize;
        private readonly int packetsPerSecond;
        private IFrameProvider frameProvider;
        private Thread sendThread;
        private volatile bool started;

        public bool Started
        {
            get { return started; }
        }

        public event EventHandler<TalkHandlerErrorEventArgs> AsyncError;
        public event EventHandler<TalkHandlerFrameEventArgs> RawFrameReceived;

        protected BaseTalkHandler(string objectName, int packetSize, int packetsPerSecond)
        {
            this.objectName = objectName;
            this.packetSize = packetSize;
            this.packetsPerSecond = packetsPerSecond;
            outputParameters.audioFormat = StreamFormat.PCMU;
        }

        protected abstract void SendSoundToDevice(byte[] content, int length, int offset = 0);

        /// <summary>
        /// The device takes the sound in the stream's own audio format (G.711 µ-law when the
        /// stream has none).
        /// </summary>
        public virtual void Start(StreamInfo streamInfo)
        {
            Stop();
            if (streamInfo != null && (streamInfo.AudioFormat == StreamFormat.PCMA || streamInfo.AudioFormat == StreamFormat.PCMU))
                outputParameters.audioFormat = streamInfo.AudioFormat;
            started = true;
            sendThread = new Thread(SendLoop) { IsBackground = true, Name = "Talk " + objectName };
            sendThread.Start();
        }

        public virtual void Stop()
        {
            started = false;
            var thread = sendThread;
            sendThread = null;
            if (thread != null && thread != Thread.CurrentThread)
                thread.Join(1000);
        }

        public void SetFrameProvider(IFrameProvider provider)
        {
            frameProvider = provider;
        }

        protected void OnAsyncError(Exception error)
        {
            started = false;
            var handler = AsyncError;
            if (handler != null)
                handler(this, new TalkHandlerErrorEventArgs(error));
        }

        private void SendLoop()
        {
            int interval = 1000 / Math.Max(1, packetsPerSecond);
            var packet = new byte[packetSize];
            int filled = 0;
            while (started)
            {
                var provider = frameProvider;
                byte[] frame = provider != null ? provider.GetFrame() : null;
                if (frame == null)
                {
                    Thread.Sleep(interval);
                    continue;
                }
                for (int offset = 0; offset < frame.Length && started;)
                {
                    int count = Math.Min(packetSize - filled, frame.Length - offset);
                    Buffer.BlockCopy(frame, offset, packet, filled, count);
                    filled += count;
                    offset += count;
                    if (filled == packetSize)
                    {
                        SendSoundToDevice(packet, packetSize);
                        filled = 0;
                        Thread.Sleep(interval);
                    }
                }
            }
        }

        public void Dispose()
        {
            Dispose(true);
            GC.SuppressFinalize(this);
        }

        protected virtual void Dispose(bool disposing)
        {
            Stop();
        }
    }
}
