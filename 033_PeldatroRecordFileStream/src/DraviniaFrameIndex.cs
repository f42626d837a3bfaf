/*
 * Keeps a time-ordered list of frame entries (type, byte position, time, length, stream) for one
 * record file and finds the frame to seek to for a requested time. A writer appends entries with
 * AddFrameInfo and stores ToByteArray's binary serialization. A reader rebuilds the list from
 * those bytes, shifts all times so the first intra frame lands on a supplied time, and sorts them.
 * GetItemByTime then binary-searches the sorted list and moves to a nearby intra frame. The index
 * also serves as its own enumerator over the same list.
 */
using System;
using System.Collections.Generic;
using System.Collections;
using System.IO;
using System.Runtime.Serialization;
using System.Runtime.Serialization.Formatters.Binary;
using Microsoft.ApplicationBlocks.ExceptionManagement;
using Peldatro.CameraStream;
using VideoSource;

namespace Peldatro.RecordFileStream
{
    [Serializable]
    public class DraviniaFrameIndexItem
    {
        public FrameType FrameType
        {
            get;
            private set;
        }

        public long Position
        {
            get;
            private set;
        }

        /// <summary>
        /// Time alone is settable, because the parsing constructor shifts entry times in place.
        /// </summary>
        public DateTime Time
        {
            get;
            set;
        }

        public int FrameLength
        {
            get;
            private set;
        }

        public int StreamNum
        {
            get;
            private set;
        }

        public DraviniaFrameIndexItem(FrameType frameType, long position, DateTime frameTime, int frameLength, int streamNum)
        {
            FrameType = frameType;
            Position = position;
            Time = frameTime;
            FrameLength = frameLength;
            StreamNum = streamNum;                     
        }
    }

    [Serializable]
    public class DraviniaFrameIndex : ICloneable, IEnumerable, IEnumerator
    {
        /// <summary>
        /// Stays TimeSpan.MinValue when the parsing constructor applied no shift; a
        /// default-constructed index has TimeSpan.Zero.
        /// </summary>
        public TimeSpan CorrectionTime
        {
            get;
            private set;
        }
                                
        private List<DraviniaFrameIndexItem> items = new List<DraviniaFrameIndexItem>();                
        private DateTime firstIntraFrameTime = DateTime.MinValue;
        /// <summary>
        /// Shared cursor for the IEnumerator implementation; -1 means before the first item.
        /// </summary>
        private int currentItemIndex = -1;

        /// <summary>
        /// Restricts deserialization to the index's own types plus FrameType, DateTime and
        /// TimeSpan. Any other type name in the data throws SerializationException, which the
        /// constructor wraps in DraviniaFrameIndexParseException.
        /// </summary>
        private sealed class IndexBinder : SerializationBinder
        {
            private static readonly Type[] allowedTypes = new Type[]
            {
                typeof(DraviniaFrameIndex), typeof(DraviniaFrameIndexItem),
                typeof(List<DraviniaFrameIndexItem>), typeof(DraviniaFrameIndexItem[]),
                typeof(FrameType), typeof(DateTime), typeof(TimeSpan)
            };

            public override Type BindToType(string assemblyName, string typeName)
            {
                Type type = Type.GetType(typeName + ", " + assemblyName);
                if (type != null && Array.IndexOf(allowedTypes, type) >= 0) return type;
                throw new SerializationException("Unexpected type in frame index: " + typeName);
            }
        }

        public DraviniaFrameIndex() { }

        public DraviniaFrameIndex(byte[] buffer, int offset, int length, DateTime firstIntraFrameTime)
        {
            try
            {
                using (MemoryStream memory = new MemoryStream(buffer, offset, length))
                {
                    BinaryFormatter formatter = new BinaryFormatter();
                    formatter.Binder = new IndexBinder();
                    // Only the items list is taken from the deserialized object; its
                    // CorrectionTime, firstIntraFrameTime and cursor are discarded.
                    this.items = ((DraviniaFrameIndex)formatter.Deserialize(memory)).items;
                }

                this.firstIntraFrameTime = firstIntraFrameTime;
                this.CorrectionTime = TimeSpan.MinValue;
                if (this.firstIntraFrameTime != DateTime.MinValue)
                {                    
                    // смещение на величину фактора времени первого дискретного кадра
                    foreach (DraviniaFrameIndexItem item in items)
                    {                        
                        // Uses the first Intra entry in stored order, before sorting. Example: a
                        // stored time of 12:00:05 and a firstIntraFrameTime of 12:00:07 give a
                        // correction of +2 s, applied to every entry. Equal times, or no Intra
                        // entry, leave CorrectionTime at MinValue and apply no shift.
                        if (item.FrameType == FrameType.Intra)
                        {
                            if (firstIntraFrameTime == item.Time) break;
                            this.CorrectionTime = firstIntraFrameTime - item.Time;                            
                            break;
                        }                                                        
                    }

                    if (this.CorrectionTime != TimeSpan.MinValue)
                    {
                        foreach (DraviniaFrameIndexItem item in items)
                        {                                                                           
                            item.Time = item.Time.Add(this.CorrectionTime);                        
                        }
                    }
                }

                // The binary search in GetItemByTime relies on this order: by time, with Key-type
                // entries placed after others at equal times.
                if (items.Count > 1) items.Sort(new DraviniaFrameIndexItemComparer());
            }
            catch (System.Threading.ThreadAbortException) { }
            catch (Exception e)
            {
                // Every other failure, including a type rejected by IndexBinder or an offset or
                // length outside the buffer, surfaces as DraviniaFrameIndexParseException with the
                // cause inside.
                throw new DraviniaFrameIndexParseException(e);
            }            
        }

        public DraviniaFrameIndexItem this[int num]
        {
            get
            {
                // Out-of-range indexes return null rather than throwing.
                if (items == null || num <= -1 || num >= items.Count)
                return null;
                else return items[num];
            }

        }

        public int Count
        {
            get
            {
                return items.Count;
            }
        }

        public void AddFrameInfo(FrameType frameType, long position, 
            DateTime frameTime, int frameLength, int streamNum)
        {
            // Appends without sorting, so entries must be added in ascending time for
            // GetItemByTime to work on an index that was not reparsed.
            items.Add(new DraviniaFrameIndexItem(frameType, position,  frameTime, frameLength, streamNum));
        }

        public void Clear()
        {
            items.Clear();
        }

        public byte[] ToByteArray()
        {
            try
            {
                using (MemoryStream memory = new MemoryStream())
                {
                    BinaryFormatter formatter = new BinaryFormatter();
                    // Serializes the whole object, not only items; the parsing constructor later
                    // keeps just the items.
                    formatter.Serialize(memory, this);
                    return memory.ToArray();
                }
            }
            catch (System.Threading.ThreadAbortException) { throw; }
            catch (Exception e)
            {
                throw new DraviniaFrameIndexToByteArrayException(e);
            }            
        }

        // Метод определяет ближайшую запись внутреннего индекса
        public DraviniaFrameIndexItem GetItemByTime(DateTime wantedTime, PositionSeekType seekType)
        {
            // алгоритм бинарного поиска
            int iLeft = -1;
              // Until an exact match breaks out, items[iLeft].Time < wantedTime <
              // items[iRight].Time holds, with -1 and Count as virtual bounds. An empty list skips
              // the loop and ends with null.
              int iRight = items.Count;
              int iMid = 0; DateTime tMid = DateTime.MinValue;
              while (iRight - iLeft > 1)
              {
                iMid = (iLeft + iRight) >> 1;
                tMid = items[iMid].Time;

                // если время в текущей записи точно равно запрошенному, то ответ готов
                if (tMid == wantedTime) break;

                // если время больше запрошенного, значит запрошенное
                // будет в левой половине
                if (tMid > wantedTime) iRight = iMid;

                // если время меньше запрошенного, значит запрошенное
                // будет в правой половине
                if (tMid < wantedTime) iLeft = iMid;
            }

            // если время не является точным, что часто и бывает на практике,
            // то выбирается ближайшая запись с учетом того, что требуется
            if (tMid != wantedTime)
            {
                // Example with times 10, 20, 30 and wantedTime 25: the loop ends at iLeft 1 and
                // iRight 2. Left picks 20, while Right and Both pick 30. When nothing lies left of
                // the time, Left falls back to iRight.
                iMid = ((seekType == PositionSeekType.Left) && (iLeft != -1)) ? iLeft : iRight;
            }

            // если найденная запись не является ключевым кадром,
            // выбирается ближайший ключевой кадр
            if (iMid > -1 && iMid < items.Count && items[iMid].FrameType != FrameType.Intra)
            {
                // -1 and Count mean no intra frame was found on that side. Left searches only
                // backwards, Right only forwards, and Both searches in both directions.
                int iLeftIntra = -1;
                int iRightIntra = items.Count;

                if (iMid > 0) // у первой точки нет левого соседа
                {
                    if ((seekType == PositionSeekType.Left) ||
                        (seekType == PositionSeekType.Both))
                    {
                        iLeftIntra = iMid - 1;
                        for (; iLeftIntra > -1; iLeftIntra--)
                        {
                            if (items[iLeftIntra].FrameType == FrameType.Intra) break;
                        }
                    }
                }

                if (iMid < items.Count - 1) // у последней точки нет правого соседа
                {
                if ((seekType == PositionSeekType.Right) ||
                        (seekType == PositionSeekType.Both))
                    {
                        iRightIntra = iMid + 1;
                        for (; iRightIntra < items.Count; iRightIntra++)
                        {
                            if (items[iRightIntra].FrameType == FrameType.Intra) break;
                        }
                    }
                }

                // если левый ключевой рядом и правый ключевой рядом,
                // то выбирается ближайший ключевой
                if (iLeftIntra > -1 && iRightIntra < items.Count)
                {
                    TimeSpan timeLeft = items[iMid].Time - items[iLeftIntra].Time;
                    // When both sides are found, the nearer in time wins and a tie goes to the
                    // right. Example: a non-intra entry at 20 with intra entries at 15 and 25
                    // returns 25.
                    if (timeLeft.Ticks < (items[iRightIntra].Time - items[iMid].Time).Ticks)
                    { iMid = iLeftIntra; }
                    else { iMid = iRightIntra; }
                }
                // если левый ключевой рядом,
                // то выбирается левый ключевой
                else if (iLeftIntra > -1)
                { iMid = iLeftIntra; }
                // если правый ключевой рядом,
                // то выбирается правый ключевой
                else if (iRightIntra < items.Count)
                { iMid = iRightIntra; }
                // в ином случае никакой ключевой кадр поиска не учтен
            }

            // If no intra frame was found in the allowed direction, the non-intra entry itself is
            // returned; a position past the end returns null.
            if (iMid > -1 && iMid < items.Count)
            {
                return items[iMid];
            } 
            return null;
        }

        public System.Collections.IEnumerator GetEnumerator()
        {
            // Returns this instance after resetting the shared cursor, so starting a new foreach
            // restarts any enumeration already in progress on the same index.
            Reset();
            return this;
        }

        public object Current
        {
            // Null before the first MoveNext and after the end.
            get { if (this.currentItemIndex <= -1 || this.currentItemIndex >= items.Count) return null; else return items[this.currentItemIndex]; }
        }

        public bool MoveNext()
        {
            if (this.currentItemIndex < (items.Count - 1)) { this.currentItemIndex++; return true; } else return false;
        }

        public void Reset()
        {
            this.currentItemIndex = -1;
        }

        public object Clone()
        {
            // The clone gets a new list holding the same item objects, so Time changes made
            // through one index show in the other. CorrectionTime and firstIntraFrameTime are not
            // copied.
            DraviniaFrameIndex clonedindex = new DraviniaFrameIndex();
            if (this.items != null)
                clonedindex.items = new List<DraviniaFrameIndexItem>(this.items);
            return clonedindex;
        }

    }

    /// <summary>
    /// Реализация сравнения с более приоритетным ставить i кадр
    /// чтобы в поиске выбирать i кадр а не any
    /// </summary> 
    public class DraviniaFrameIndexItemComparer: IComparer<DraviniaFrameIndexItem>
    {
        /// <summary>
        /// Nulls sort first. At equal times, a Key-type entry sorts after a non-Key one; otherwise
        /// entries are ordered by Time.
        /// </summary>
        public int Compare(DraviniaFrameIndexItem x, DraviniaFrameIndexItem y)
        {
            if (x == null) 
            {
                if (y == null) return 0;
                else return -1;
            }
            else 
            {
                if (y == null) return 1;
                else
                {
                    if (x.Time == y.Time)
                    {
                        if (x.FrameType == FrameType.Key && y.FrameType != FrameType.Key) return 1;
                        if (x.FrameType != FrameType.Key && y.FrameType == FrameType.Key) return -1;
                        return 0;
                    }
                    else return DateTime.Compare(x.Time, y.Time);
                }            
            } 
        }
    }
}
