using System;
using System.Collections.Generic;

namespace Peldatro.RecordFileStream
{
    /// <summary>
    /// Определяет GOP-группу кадров
    /// </summary>
    public class GopGroup
    {
        private List<RawFrame> frames = new List<RawFrame>();
        /// <summary>
        /// Фреймы, входящие в группу
        /// </summary>
        public List<RawFrame> Frames
        {
            get { return frames; }
        }

        /// <summary>
        /// Заполнить группу
        /// </summary>
        /// <param name="stream">источник кадров</param>
        /// <param name="frameTime">время кадра, от которого будут взяты все следующие кадры</param>
        public void Fill(SourceStream stream, DateTime frameTime)
        {
            //Если требуется переполнить группу
            if (!Contains(frameTime))
                //Очистим её
                Clear();

            if(stream != null)
                stream.GetGopGroup(frameTime, frames);
        }

        /// <summary>
        /// Удалить кадры до определённого времени
        /// </summary>
        /// <param name="highFrameTime">время до которого требуется удалить кадры</param>
        public void Remove(DateTime highFrameTime)
        {
            List<RawFrame> removeFrames = new List<RawFrame>();

            foreach (RawFrame frame in frames)
            {
                // Despite the parameter name, frames at or after highFrameTime are the ones
                // removed and disposed.
                if (DateTime.Compare(highFrameTime, frame.FrameTime) <= 0)
                    removeFrames.Add(frame);
            }

            foreach (RawFrame frame in removeFrames)
            {
                frames.Remove(frame);
                frame.Dispose();
            }

            removeFrames.Clear();
        }

        /// <summary>
        /// Содержится ли кадр, соответствующий времени
        /// </summary>
        /// <param name="frameTime">время кадра</param>
        /// <returns>Содержится</returns>
        public bool Contains(DateTime frameTime)
        {
            // Only an exact time match counts.
            foreach (RawFrame frame in frames)
                if (frame.FrameTime == frameTime)
                    return true;

            return false;
        }

        /// <summary>
        /// Освободить кадры
        /// </summary>
        public void Clear()
        {
            foreach (RawFrame frame in frames)
                frame.Dispose();

            frames.Clear();
        }
    }
}
