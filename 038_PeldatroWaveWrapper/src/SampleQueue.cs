using System;

namespace Peldatro.WaveWrapper
{
    /// <summary>
    /// Byte ring queue between an audio producer and its consumer (captured samples to the sender,
    /// played samples to the echo canceller). A write larger than Space drops the oldest bytes.
    /// </summary>
    public class SampleQueue
    {
        private readonly byte[] buffer;

        private int head;

        private int size;

        public SampleQueue(int capacity)
        {
            buffer = new byte[capacity];
        }

        /// <summary>
        /// Bytes waiting to be read.
        /// </summary>
        public int Size
        {
            get { lock (buffer) { return size; } }
        }

        /// <summary>
        /// Bytes that can be written without dropping any.
        /// </summary>
        public int Space
        {
            get { lock (buffer) { return buffer.Length - size; } }
        }

        public void Write(byte[] data, int offset, int count)
        {
            lock (buffer)
            {
                if (count > buffer.Length)
                {
                    offset += count - buffer.Length;
                    count = buffer.Length;
                }
                if (count <= 0)
                {
                    return;
                }
                Delete(count - (buffer.Length - size));
                int tail = (head + size) % buffer.Length;
                int first = Math.Min(count, buffer.Length - tail);
                Buffer.BlockCopy(data, offset, buffer, tail, first);
                Buffer.BlockCopy(data, offset + first, buffer, 0, count - first);
                size += count;
            }
        }

        /// <summary>
        /// Takes up to count bytes off the queue.
        /// </summary>
        /// <returns>The number of bytes read.</returns>
        public int Read(byte[] data, int offset, int count)
        {
            lock (buffer)
            {
                count = Math.Min(count, size);
                if (count <= 0)
                {
                    return 0;
                }
                int first = Math.Min(count, buffer.Length - head);
                Buffer.BlockCopy(buffer, head, data, offset, first);
                Buffer.BlockCopy(buffer, 0, data, offset + first, count - first);
                Delete(count);
                return count;
            }
        }

        /// <summary>
        /// Drops up to count of the oldest bytes; zero or less drops nothing.
        /// </summary>
        public void Delete(int count)
        {
            lock (buffer)
            {
                count = Math.Min(count, size);
                if (count > 0)
                {
                    head = (head + count) % buffer.Length;
                    size -= count;
                }
            }
        }
    }
}
