/*
 * Presents a set of still-image files as a frame stream whose positions are frame times. Open
 * reads a timestamp from each file name, or falls back to the file's creation time, and keys the
 * names by time in a sorted dictionary. It also records the first time, the last time and the
 * duration. A position is a key's DateTime.ToBinary value: GetNearIntraPosition maps a wanted time
 * to one, GetFrame or GetFirstFrame set one, and GetNextFrame loads that file into a BmpFrame and
 * then moves the position on to the next key. Until Open runs, the dictionary is empty and every
 * reader finds no frames.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Drawing;
using System.Linq;
using Sys = System;

using VideoSource;
using System.Threading;
using Peldatro.CameraStream;


namespace Peldatro.RecordFileStream
{
    public class FrameStreamSnapshot : FrameStream
    {
        public FrameStreamSnapshot() : base()
        {
        }

        public FrameStreamSnapshot(List<string> snapshotFileNames) : base()
        {
            this.snapshotFileNames = snapshotFileNames;
        }

        protected List<string> snapshotFileNames = null;
        /// <summary>
        /// Time-sorted map from frame time to file name; its keys are the only positions that yield
        /// a frame, and its order gives the first, last and next frames.
        /// </summary>
        protected SortedDictionary<DateTime, string> snapshotFiles = new SortedDictionary<DateTime, string>();

        /// <summary>
        /// -1 means no current frame; otherwise it holds the ToBinary form of a key in
        /// snapshotFiles, for example firstFrameTime.ToBinary() right after Open.
        /// </summary>
        protected long streamPosition = -1;

        public override StreamFormat VideoFormat
        {
            get
            {
                return StreamFormat.Snapshot;
            }
        }

        public override string FileName
        {
            get
            {
                return this.FileFullName;
            }
        }

        /// <summary>
        /// Built from the IP, the channel and the first and last frame times rather than taken from
        /// a real file; FileName returns the same text.
        /// </summary>
        public override string FileFullName
        {
            get
            {
                return "Snapshots_" + IP + "_" + Channel.ToString() + "_" + FirstFrameTime.ToString("dd.MM.yyyy-HH:mm:ss.fff") + "_" + LastFrameTime.ToString("dd.MM.yyyy-HH:mm:ss.fff");
            }
        }

        /// <summary>
        /// Each snapshot counts as both a video frame and an intra frame, so both counts equal the
        /// number of keyed files, and a GOP group is one frame.
        /// </summary>
        public override int VideoFramesTotalCount
        {
            get
            {
                return IntraFramesTotalCount;
            }
        }

        public override int IntraFramesTotalCount
        {
            get
            {
                if (snapshotFiles == null)
                {
                    return 0;
                }

                return snapshotFiles.Count;
            }
        }

        public override int GopGroupSize
        {
            get
            {
                return 1;
            }
        }

        /// <summary>
        /// The setter accepts any value; one that is not a key makes the next GetNextFrame return
        /// false.
        /// </summary>
        public override long StreamPosition
        {
            get
            {
                return streamPosition;
            }
            set
            {
                streamPosition = value;
            }
        }

        public override DateTime StreamTime
        {
            get
            {
                // -1 maps to DateTime.MinValue; any other position is decoded back into the key
                // time it was made from.
                if (streamPosition == -1)
                {
                    return DateTime.MinValue;
                }

                return DateTime.FromBinary(streamPosition);
            }
        }

        /// <summary>
        /// Only stores the list; files are read in Open, and a list replaced after a successful
        /// Open has no effect because Open then returns at once.
        /// </summary>
        public List<string> SnapshotFileNames
        {
            get { return snapshotFileNames; }
            set { snapshotFileNames = value; }
        }

        public override void Open()
        {
            // Checked before the lock, so a repeated Open returns without adding keys a second
            // time.
            if (isOpen)
            { 
                return; 
            }

            lock (isDisposed)
            {
                if (isDisposed)
                {
                    return;
                }

                // With no list, the stream is still marked open but holds no frames, and the frame
                // times and positions keep their previous values.
                if (snapshotFileNames != null)
                {
                    ConString cs;
                    string devName;
                    
                    DateTime fileTime;
                    
                    // Fetch IP + timestamp from file names
                    //
                    cs = new ConString();
                    devName = "";
                    // cs and devName are reused for every name; deviceName, ip and channel are
                    // taken from the first parsed name found while they are still empty.
                    foreach (string fileName in snapshotFileNames)
                    {
                        fileTime = DateTime.MinValue;
                        
                        try
                        {
                            // A name counts as parsed only when ParseFileName returns true with a
                            // time. If Add throws because that time is already a key, the catch
                            // drops the name, and since fileTime is already set the creation-time
                            // fallback is skipped too.
                            if (ParseFileName(fileName, ref cs, ref devName, ref fileTime) && fileTime != DateTime.MinValue)
                            {
                                snapshotFiles.Add(fileTime, fileName);

                                if (this.deviceName == "")
                                {
                                    this.deviceName = devName;
                                }

                                if (this.ip == "")
                                {
                                    this.ip = cs.ip;
                                    this.channel = (int)cs.channel;
                                }
                            }
                        }
                        catch
                        { 
                        }
                        
                        // Names that yielded no time are keyed by the file's creation time; a name
                        // whose file does not exist is left out.
                        if (fileTime == DateTime.MinValue)
                        {
                            // попытаемся прочесть дату файла
                            FileInfo fi = new FileInfo(fileName);
                            if (fi.Exists)
                            { 
                                snapshotFiles.Add(fi.CreationTime, fileName); 
                            }
                        }
                    }
                    
                    if (snapshotFiles.Count > 0)
                    {
                        firstFrameTime = snapshotFiles.Keys.First();
                        // The earliest key also becomes the current position, so GetNextFrame
                        // straight after Open reads the earliest file.
                        firstFramePosition = streamPosition = firstFrameTime.ToBinary();
                        lastFrameTime = snapshotFiles.Keys.Last();

                        // Example: keys 10:00:00.000 and 10:00:02.500 give a duration of 2500 ms;
                        // a single file gives 0.
                        duration = (long)((lastFrameTime - firstFrameTime).TotalMilliseconds);
                    }
                }

                isOpen = true;
            }
        }

        /// <summary>
        /// Snapshots are decoded to bitmaps, so a blank frame for this stream is a BmpFrame, the
        /// only frame type GetNextFrame will fill.
        /// </summary>
        public static RawFrame GetEmptyFrame()
        {
            return new BmpFrame();
        }

        public override RawFrame GetFrameBlank()
        {
            return GetEmptyFrame();
        }

        public override long GetNearIntraPosition(DateTime wantedTime, PositionSeekType type)
        {
            lock (isDisposed)
            {
                if (isDisposed)
                {
                    return -1;
                }

                if (snapshotFiles.Count == 0)
                {
                    return -1;
                }

                DateTime nearTime = DateTime.MinValue;

                // Keys are walked in ascending order. Nearest takes a key equal to wantedTime, else
                // keeps the last key before it when there is one; with none, it takes the first key
                // after wantedTime only if that is at most 1 s ahead. Other types take the first key
                // at or after wantedTime, else the last key, and Forward then rejects a key earlier
                // than wantedTime.
                foreach (DateTime fileTime in snapshotFiles.Keys)
                {
                    if (fileTime >= wantedTime)
                    {
                        if (type == PositionSeekType.Nearest)
                        {
                            if (fileTime != wantedTime && (nearTime != DateTime.MinValue || (fileTime - wantedTime).TotalSeconds > 1))
                            {
                                break;
                            }
                        }

                        nearTime = fileTime;
                        break;
                    }

                    nearTime = fileTime;
                }

                // Example with keys 10:00:00 and 10:00:05: a wanted 10:00:03 gives 10:00:00 for
                // Nearest and 10:00:05 for Forward. A wanted 10:00:07 gives 10:00:05 for Nearest
                // but -1 for Forward. Under Nearest, 09:59:59.5 gives 10:00:00, which is only 0.5
                // s ahead, while 09:59:58 gives -1.
                return nearTime != DateTime.MinValue && ((type != PositionSeekType.Forward) || (nearTime >= wantedTime)) ? nearTime.ToBinary() : -1;
            }
        }

        public override List<FrameStatisticItem> GetFrameStatistic()
        {
            lock (isDisposed)
            {
                if (isDisposed)
                {
                    return null;
                }

                // Returns the inherited frameStatistic as it stands, since this class never fills
                // it; after disposal the result is null.
                return frameStatistic;
            }
        }

        public override bool GetFirstFrame(RawFrame frame, FrameType type)
        {
            lock (isDisposed)
            {
                if (isDisposed)
                { 
                    return false; 
                }

                // -1 means Open found no files; otherwise the position is reset to the earliest
                // key and that frame is read.
                if (firstFramePosition != -1)
                {
                    streamPosition = firstFramePosition;
                    return GetNextFrame(frame, type);
                }
            }

            return false;
        }

        public override bool GetNextFrame(RawFrame frame, FrameType type)
        {
            if ((type != FrameType.Jpeg) && (type != FrameType.Intra) && (type != FrameType.I))
                return false;

            var frame2 = frame as BmpFrame;
            if (frame2 == null)
            {
                return false;
            }

            lock (isDisposed)
            {
                if (isDisposed)
                {
                    return false;
                }

                // frameTime stays MinValue when there is no position, and the finally block then
                // leaves the position at -1.
                DateTime frameTime = DateTime.MinValue;
                Bitmap bmp = null;

                try
                {
                    if (streamPosition == -1)
                    {
                        return false;
                    }

                    frameTime = DateTime.FromBinary(streamPosition);
                    if (!snapshotFiles.ContainsKey(frameTime))
                    {
                        return false;
                    }

                    bmp = LoadFile(snapshotFiles[frameTime]);
                    // LoadFile returns null for a missing file. False is then returned, but the
                    // finally block still advances, so the next call moves on to the following
                    // snapshot.
                    if (bmp != null)
                    {
                        frame2.Fill(bmp, frameTime, this);
                        return true;
                    }
                }
                catch (ThreadAbortException x)
                {
                    // The bitmap is disposed here only when a later step such as Fill throws; on
                    // success it is passed to Fill and not disposed here.
                    if (bmp != null)
                    {
                        bmp.Dispose();
                    }

                    throw x;
                }
                catch (Sys.Exception x)
                {
                    if (bmp != null)
                    {
                        bmp.Dispose();
                    }

                    // Other failures, including SnapshotLoadException from LoadFile, are wrapped
                    // with the stream's IP, and the finally block still advances the position.
                    throw new ReadingNextFrameException(this.IP, "", x);
                }
                finally
                {
                    // Runs on every exit and moves the position to the first key after frameTime,
                    // or to -1 after the last key or when there was no position. Example: with
                    // keys A < B < C, reading A leaves B, and reading C leaves -1. A position that
                    // lies between keys also advances to the next key.
                    streamPosition = -1;

                    if (frameTime != DateTime.MinValue && frameTime != snapshotFiles.Keys.Last())
                    {
                        var nextFileRecord = snapshotFiles.Keys.SkipWhile((keyValue, index) => (keyValue <= frameTime));
                        if (nextFileRecord != null)
                        {
                            streamPosition = nextFileRecord.First().ToBinary();
                        }
                    }
                }
            }

            return false;
        }

        public override bool GetFrame(long position, RawFrame frame)
        {
            lock (isDisposed)
            {
                if (isDisposed)
                {
                    return false;
                }

                // Expects a ToBinary key such as GetNearIntraPosition returns; the read that
                // follows leaves the position on the next key.
                streamPosition = position;
                return GetNextFrame(frame);
            }
        }

        /// <summary>
        /// Returns null when the file does not exist and wraps any decoding failure in
        /// SnapshotLoadException, while thread aborts are rethrown unchanged.
        /// </summary>
        protected virtual Bitmap LoadFile(string fileName)
        {
            Bitmap bmp;
            FileInfo fi = new FileInfo(fileName);

            if (fi.Exists)
            {
                try
                {
                    // Без использования конструктора Bitmap(Image) происходит блокировка файла типа File.Open с аттрибутами:
                    // FileMode.Open, FileAccess.Read, FileShare.ReadWrite. Поэтому используем этот конструктор
                    //
                    using (Image img = Image.FromFile(fileName, true))
                    {
                        // The copy outlives the using block, which disposes the Image decoded from
                        // the file.
                        bmp = new Bitmap(img);
                    }
                }
                catch (ThreadAbortException x)
                {
                    throw x;
                }
                catch (Sys.Exception x)
                {
                    throw new SnapshotLoadException(fileName, x);
                }
            }
            else
            {
                return null;
            }

            return bmp;
        }
    }
}
