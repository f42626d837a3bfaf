/*
 * Tests the DirectSound wrappers and the SampleQueue byte ring. DirectSoundCapturer delivers
 * chunks with no start call, to its ProcessCapturedBuffer event and, when one is given, to a
 * queue. DirectSoundPlayer and AudioDirectRenderer are checked through their private fields by
 * reflection. SampleQueue is traced by hand across the end of its ring and on overflow.
 */
using System;
using System.Collections;
using System.Diagnostics;
using System.Linq;
using System.Reflection;
using System.Threading;
using System.Windows.Forms;
using Microsoft.DirectX.DirectSound;
using Peldatro.WaveWrapper;
using Xunit;

namespace Peldatro.Tests
{
    public class WaveWrapperTests
    {
        [Fact]
        public void CaptureHandsEachChunkToTheQueueAndTheHandler()
        {
            // One 16-bit channel at 8000 samples a second gives 16000 bytes a second, so a
            // 1024-byte chunk arrives about every 64 ms.
            var format = new WaveFormat { FormatTag = WaveFormatTag.Pcm, Channels = 1, SamplesPerSecond = 8000, BitsPerSample = 16 };
            var queue = new SampleQueue(65536);
            var chunk = new ManualResetEvent(false);
            int size = 0;
            var capturer = new DirectSoundCapturer(format, queue, 1024, 4);
            capturer.ProcessCapturedBuffer += (sender, buffer) => { size = buffer.Length; chunk.Set(); };
            try
            {
                Assert.True(chunk.WaitOne(5000));
                Assert.Equal(1024, size);
                Assert.True(queue.Size >= 1024);
            }
            finally { capturer.Dispose(); }
        }

        [Fact]
        public void CaptureHandsOnEveryChunkOfTheBuffer()
        {
            // 16000 bytes a second in 1024-byte chunks, 4 notification points
            var format = new WaveFormat { FormatTag = WaveFormatTag.Pcm, Channels = 1, SamplesPerSecond = 8000, BitsPerSample = 16 };
            int chunks = 0;
            Stopwatch watch = Stopwatch.StartNew();
            var capturer = new DirectSoundCapturer(format, null, 1024, 4);
            capturer.ProcessCapturedBuffer += (sender, buffer) => Interlocked.Increment(ref chunks);
            try
            {
                Thread.Sleep(2500);
                // At 2.5 s this gives 40000 bytes, and 0.9 × 40000 − 1024 = 34976, so at least 35
                // chunks must have arrived; Elapsed runs from before the capturer was built.
                double captured = 16000 * watch.Elapsed.TotalSeconds;
                // all that was captured, bar the chunk under way and some lag
                Assert.True(chunks * 1024 >= 0.9 * captured - 1024, chunks + " chunks of " + captured + " bytes");
            }
            finally { capturer.Dispose(); }
        }

        [Fact]
        public void AStreamStartedAfterTheVolumeIsSetPlaysAtThatVolume()
        {
            var player = new DirectSoundPlayer(new IntPtr(1), 8000);
            try
            {
                player.Volume = -1000;
                player.PlayFrame(new byte[320], 320, 5);
                // soundBuffers maps a short stream number to its buffer; the buffer for stream 5
                // came from PlayFrame after Volume was set, so it must carry −1000.
                object buffer = ((IDictionary)typeof(DirectSoundPlayer).GetField("soundBuffers", BindingFlags.NonPublic | BindingFlags.Instance).GetValue(player))[(short)5];
                Assert.Equal(-1000, buffer.GetType().GetProperty("Volume").GetValue(buffer));
            }
            finally { player.Dispose(); }
        }

        [Fact]
        public void ResetPlayWndGoesBackToThePreviousWindow()
        {
            using (var first = new Form())
            using (var second = new Form())
            {
                AudioDirectRenderer renderer = AudioDirectRenderer.GetInstance(first.Handle);
                // The second call binds the renderer to the second window, and ResetPlayWnd must
                // move it back to the first, as the private hWnd shows.
                AudioDirectRenderer.GetInstance(second.Handle);

                Assert.True(renderer.ResetPlayWnd());
                Assert.Equal(first.Handle, typeof(AudioDirectRenderer).GetField("hWnd", BindingFlags.NonPublic | BindingFlags.Instance).GetValue(renderer));
            }
        }

        [Fact]
        public void RendererRefusesZeroWindow()
        {
            Assert.Throws<CannotBindAudioDirectRenderToZerroHandlerException>(() => AudioDirectRenderer.GetInstance(IntPtr.Zero));
        }

        [Fact]
        public void QueueKeepsOrderAcrossTheRingEnd()
        {
            var queue = new SampleQueue(8);
            // Capacity is 8; after six bytes are written and four read, only bytes 5 and 6 remain.
            queue.Write(new byte[] { 1, 2, 3, 4, 5, 6 }, 0, 6);
            var read = new byte[8];
            Assert.Equal(4, queue.Read(read, 0, 4));
            // The five bytes from offset 1 (7 to 11) leave 2 + 5 = 7 bytes used and 1 free, and
            // this write crosses the end of the ring.
            queue.Write(new byte[] { 9, 7, 8, 9, 10, 11 }, 1, 5);
            Assert.Equal(7, queue.Size);
            Assert.Equal(1, queue.Space);
            // A request for 8 returns only the 7 bytes held, in the order they were written.
            Assert.Equal(7, queue.Read(read, 0, 8));
            Assert.Equal(new byte[] { 5, 6, 7, 8, 9, 10, 11 }, read.Take(7).ToArray());
            Assert.Equal(0, queue.Size);
        }

        [Fact]
        public void FullQueueDropsTheOldestBytes()
        {
            var queue = new SampleQueue(4);
            queue.Write(new byte[] { 1, 2, 3 }, 0, 3);
            queue.Delete(queue.Space - 3);
            queue.Write(new byte[] { 4, 5, 6 }, 0, 3);
            var read = new byte[4];
            // Six bytes went into a 4-byte queue, so the oldest two, 1 and 2, are gone and the
            // last four written remain.
            Assert.Equal(4, queue.Read(read, 0, 4));
            Assert.Equal(new byte[] { 3, 4, 5, 6 }, read);
        }
    }
}
