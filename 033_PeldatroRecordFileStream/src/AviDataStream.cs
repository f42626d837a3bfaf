/*
 * Base wrapper for one stream handle of an AVI file. The constructor reads its AVISTREAMINFO,
 * derives Duration in milliseconds and sets the start position. The CurrentPosition setter keeps
 * CurrentTime equal to InitTime plus the stream time of that position. Subclasses override Format,
 * FrameDuration and InitCurrentPosition.
 */
using System;
using System.IO;
using System.Runtime.InteropServices;
using VideoSource;
using Peldatro.AVIWrapper;
using Peldatro.DirectShowFilterInterfaces;
using DirectShowLib;
using Peldatro.AudioVideoFormats;

namespace Peldatro.RecordFileStream
{
    internal class AviDataStream : IDisposable
    {
        protected int currentPosition = -1;

        public short StreamId { get; private set; }
        public IntPtr Stream { get; private set; }
        public Avi.AVISTREAMINFO AviStreamInfo { get; private set; }
        // продолжительность фрагмента, если измерять его циклически из начала в конец
        public long Duration { get; protected set; }
        public virtual int FrameDuration { get { return 0; } }

        public virtual int CurrentPosition 
        {
            get { return currentPosition; }
            set 
            { 
                currentPosition = value;
                // Out-of-range positions give MaxValue, which is later than any real frame time.
                CurrentTime = currentPosition > -1 && currentPosition < AviStreamInfo.dwLength ? GetTimeByPosition(currentPosition) : DateTime.MaxValue;
            } 
        }

        public DateTime CurrentTime { get; set; }
        public virtual StreamFormat Format 
        { 
            get { return StreamFormat.UNKNOWN; } 
        }

        public byte[] ExtraData { get; protected set; }
        public DateTime InitTime { get; set; }

        public AviDataStream(IntPtr stream) : this(stream, 0) { }

        public AviDataStream(IntPtr stream, short streamId)
        {
            Stream = stream;
            StreamId = streamId;

            Avi.AVISTREAMINFO avisinfo = new Avi.AVISTREAMINFO();

            // If the query fails, AviStreamInfo stays all zero, so Duration is 0 and every
            // position counts as out of range.
            if (Avi.AVIStreamInfo(Stream, ref avisinfo, Marshal.SizeOf(AviStreamInfo)) == 0)
                AviStreamInfo = avisinfo;

            // Length in samples times scale over rate: 250 samples at scale 1 and rate 25 give 250
            // * 1000 * 1 / 25 = 10000 ms.
            Duration = AviStreamInfo.dwRate > 0 ?
                           (long)(AviStreamInfo.dwLength * 1000d * AviStreamInfo.dwScale / AviStreamInfo.dwRate) :
                           0;

            // This is a virtual call from the constructor, so an override runs before the derived
            // constructor's body.
            InitCurrentPosition();
        }

        public virtual void InitCurrentPosition()
        {
            CurrentPosition = Avi.AVIStreamStart(((int)Stream));
        }

        public DateTime GetTimeByPosition(int position)
        {
            int milliseconds = 0;

            // An exception from the conversion or from AddMilliseconds is rethrown wrapped with
            // the millisecond value reached, which is still 0 if the conversion itself failed.
            try
            {
                if (Stream == IntPtr.Zero)
                    return DateTime.MinValue;

                //вычисляем время для текущей позиции
                milliseconds = Avi.AVIStreamSampleToTime(Stream, position);

                return InitTime.AddMilliseconds(milliseconds);
            }
            catch (Exception ex)
            {
                throw new DateTimeMillisecondsIsOutOfRange(milliseconds, ex);
            }
        }

        public virtual void Dispose() { }
    }
}
