/*
 * Describes single recorded or received frames and derives totals from lists of them.
 * FrameStatisticItem holds one frame's type, time, position, size, stream and file, and
 * FrameStatisticItemComparer orders items by time with audio after video at equal times.
 * StreamStatistic recomputes frame totals and the longest group-of-pictures run whenever a list is
 * assigned. FrameStatistic wraps a list in an object that serves as its own enumerator.
 */
using System;
using System.Collections.Generic;
using System.Runtime.Serialization;
using System.Collections;

namespace Peldatro.CameraStream
{
    public class StreamStatistic
    {
        public static int MinimumVideoFrameSizeLimit { get { return 8; } } //Размер видеофрейма, начиная с которого считаем его достойным, иначе это дырка или мусор какой-то.
        
        private int videoFramesTotalCount;
        public int VideoFramesTotalCount {  get { return videoFramesTotalCount; }  }

        private int intraFramesTotalCount;
        public int IntraFramesTotalCount { get { return intraFramesTotalCount; } }

        private int audioFramesTotalCount;
        public int AudioFramesTotalCount { get { return audioFramesTotalCount; } }

        private int gopGroupSize;      //максимальная длина группы кадров (ключевой + все относящиеся к нему)...видимо, метод подсчета крайне костыльный, но GOP не анализируется в потоке
        public int GopGroupSize { get { return gopGroupSize; } }
        private int curGopGroup;

        private List<FrameStatisticItem> framesPerStream;
        /// <summary>
        /// Counts are computed only in this setter. Adding to or changing the returned list leaves
        /// them stale until a list is assigned again, and assigning null zeroes them.
        /// </summary>
        public List<FrameStatisticItem> FramesStatistic 
        {
            get
            {
                return framesPerStream;
            }
            set
            {
                framesPerStream = value;
                videoFramesTotalCount = intraFramesTotalCount = audioFramesTotalCount = 0;
                gopGroupSize = curGopGroup = 0;
                if (framesPerStream != null)
                {
                    DateTime prevFrameTime = DateTime.MinValue;

                    foreach (FrameStatisticItem item in framesPerStream)
                    {
                        // Audio is the only type counted as audio; every other type, including
                        // Unknown and Video_Head, counts as video.
                        if (item.type == Peldatro.CameraStream.FrameType.Audio)
                            audioFramesTotalCount += 1;
                        else
                        {
                            videoFramesTotalCount += 1;

                            if (item.type == Peldatro.CameraStream.FrameType.Video_I)
                                intraFramesTotalCount += 1;
                            // Frames of 8 bytes or less count toward the totals but not toward a
                            // group. They only move prevFrameTime, so they also break up a time
                            // gap.
                            if (item.size <= StreamStatistic.MinimumVideoFrameSizeLimit)
                                prevFrameTime = item.frameTime;
                            else
                            {
                                // A group closes at each I-frame, or after more than one second
                                // without a real video frame. After such a gap counting stays off
                                // until the next I-frame, since curGopGroup is 0 and only an
                                // I-frame restarts it. For example, I, P, P, I, P records 3 at the
                                // second I-frame.
                                if (item.type == Peldatro.CameraStream.FrameType.Video_I || (prevFrameTime != DateTime.MinValue && ((item.frameTime - prevFrameTime).TotalSeconds > 1)))
                                {
                                    gopGroupSize = Math.Max(gopGroupSize, curGopGroup);
                                    curGopGroup = 0;
                                }

                                if (curGopGroup > 0 || item.type == Peldatro.CameraStream.FrameType.Video_I)
                                    curGopGroup += 1;
                                prevFrameTime = item.frameTime;
                            }
                        }
                    }

                    // The open trailing group becomes the result only when no group was closed, so
                    // I, P, P alone gives 3. Otherwise the trailing group is not compared.
                    if (gopGroupSize == 0)
                        gopGroupSize = curGopGroup;
                }
            }
        }              
    }

    [DataContract]
    [Serializable]
    public class FrameStatisticItem : IEquatable<Peldatro.CameraStream.FrameStatisticItem>, ICloneable
    {
        [DataMember]
        public FrameType type;
        [DataMember]
        public DateTime frameTime = DateTime.MinValue; //Время кадра
        [DataMember]
        public Int16 streamId;
        [DataMember]
        public Int32 streamPosition;            //смещение, с которого начинается фрейм (для видеокадра - +8 байт (4)размер видеофрейма + (4)смещение кадра от начала видеофрагмента) от начала данных кадра
        [DataMember]
        public Int32 size;                      //размер кадра (без H-264 заголлвков)
        [DataMember]
        public string fileName = "";            //имя файла, в котором содержится кадр - для записанных на диск

        public FrameStatisticItem(FrameType type, DateTime frameTime, int streamPosition, int size, Int16 streamId = 0, string fileName = "")
        {
            this.type = type;
            this.frameTime = frameTime;
            this.streamPosition = streamPosition;
            this.size = size;
            this.streamId = streamId;
            this.fileName = fileName;
        }

        #region IEquatable<FrameStatisticItem> Members

        /// <summary>
        /// Compares all six fields by value. other must not be null, since its fields are read
        /// directly.
        /// </summary>
        public bool Equals(FrameStatisticItem other)
        {
            return this.type == other.type && this.frameTime == other.frameTime && this.streamPosition == other.streamPosition
                && this.size == other.size && this.streamId == other.streamId && this.fileName == other.fileName;
        }

        #endregion

        #region ICloneable Members

        /// <summary>
        /// Builds a new item field by field; the file name string is shared, as strings are
        /// immutable.
        /// </summary>
        public object Clone()
        {
            return new FrameStatisticItem(type, frameTime, streamPosition, size, streamId, fileName);
        }

        #endregion
    }

    public class FrameStatisticItemComparer : IComparer<FrameStatisticItem>
    {
        #region IComparer<FrameStatisticItem> Members

        /// <summary>
        /// Nulls sort before any item, and items with different times sort by time. At the same
        /// timestamp non-audio sorts before audio, so a video frame comes before an audio frame.
        /// Two audio or two video frames at one timestamp compare equal, and List.Sort does not
        /// keep their original order.
        /// </summary>
        public int Compare(FrameStatisticItem x, FrameStatisticItem y)
        {
            if (x == null)
            {
                if (y == null) return 0;
                else return -1;
            }
            else
            {
                if (y == null)
                    return 1;
            }

            if (x.frameTime == y.frameTime) //Вне зависимости от типа направления считаем равными время записи в файле
            {
                if (x.type == FrameType.Audio && y.type != FrameType.Audio)
                    return 1;
                if (x.type != FrameType.Audio && y.type == FrameType.Audio)
                    return -1;
                return 0;
            }
            else
                return DateTime.Compare(x.frameTime, y.frameTime);
        }

        #endregion
    }

    /// <summary>
    /// Статистика всех кадров всех треков совместно
    /// Не IEnumerable<FrameStatisticItem>, т.к. у List свой энумератор, который ни о чем не догадается
    /// .. только IEnumerable, чтобы было можно foreach использовать....
    /// </summary>
    public class FrameStatistic : IEnumerable, IEnumerator
    {
        /// <summary>
        /// Shared with whoever passed the list in. The parameterless constructor leaves it null, so
        /// the indexer and Current return null and MoveNext returns false.
        /// </summary>
        protected List<FrameStatisticItem> items;
        public List<FrameStatisticItem> Items { get { return items; } }

        /// <summary>
        /// -1 means before the first item, as the IEnumerator contract expects.
        /// </summary>
        protected int currentItemIndex = -1;

        public FrameStatistic() { }
        public FrameStatistic(int capacity) 
        {
            items = new List<FrameStatisticItem>(capacity);
        }
        public FrameStatistic(List<FrameStatisticItem> items)
        {
            this.items = items;
        }
        /// <summary>
        /// Returns null for an out-of-range index instead of throwing.
        /// </summary>
        public virtual FrameStatisticItem this[int num]
        {
            get
            {
                if (items == null || (num < 0) || (num >= items.Count)) return null;                                        
                return items[num];
            }
        }

        #region IEnumerable Members

        /// <summary>
        /// Rewinds and returns this object itself, so every foreach over one instance shares a
        /// single cursor. A nested loop or a second thread enumerating the same instance also moves
        /// the outer loop's position.
        /// </summary>
        public IEnumerator GetEnumerator()
        {
            Reset();
            return this;
        }

        #endregion

        #region IEnumerator Members

        public virtual object Current
        {
            get 
            {
                if (items == null || (currentItemIndex < 0) || (currentItemIndex >= items.Count)) return null;
                return (items[currentItemIndex]); 
            }
        }

        /// <summary>
        /// Advances only while another item exists, so an empty list yields nothing and the index
        /// stops at the last item.
        /// </summary>
        public virtual bool MoveNext()
        {
            if (items != null && currentItemIndex < items.Count - 1)
            {
                currentItemIndex += 1;
                return true;
            }
            return false;
        }

        public virtual void Reset()
        {
            currentItemIndex = -1;      
        }

        #endregion
    }
}
