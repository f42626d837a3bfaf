using System;
using System.Collections.Generic;
using System.Runtime.InteropServices;

namespace Peldatro.DirectShowFilterInterfaces
{
    public delegate void OnFileStartPlay(string fileName, DateTime timeTag);
    public delegate void OnFileEndPlay(string fileName, DateTime timeTag);

    /// <summary>
    /// The files to play one after another, ordered by their time tags, and the callbacks the
    /// file source filter calls when a file starts and ends. It is passed to the filter by
    /// pointer; the files travel as a handle, so every copy made that way shares them, while
    /// Clone makes its own.
    /// </summary>
    [StructLayout(LayoutKind.Sequential)]
    public struct PlaybackFileList : ICloneable
    {
        public OnFileStartPlay fileStartPlayCallback;
        public OnFileEndPlay fileEndPlayCallback;
        /// <summary>
        /// When set, the filter moves to the next file only once the clocking mark reaches its
        /// time tag.
        /// </summary>
        [MarshalAs(UnmanagedType.Bool)]
        public bool isStartAcknowledgementRequired;
        private IntPtr filesHandle;

        /// <param name="capacity">The number of files room is made for at first.</param>
        public PlaybackFileList(int capacity)
            : this(new SortedList<DateTime, string>(capacity))
        {
        }

        private PlaybackFileList(SortedList<DateTime, string> files)
        {
            fileStartPlayCallback = null;
            fileEndPlayCallback = null;
            isStartAcknowledgementRequired = false;
            filesHandle = GCHandle.ToIntPtr(GCHandle.Alloc(files));
        }

        private SortedList<DateTime, string> Files
        {
            get { return filesHandle == IntPtr.Zero ? new SortedList<DateTime, string>() : (SortedList<DateTime, string>)GCHandle.FromIntPtr(filesHandle).Target; }
        }

        public int Count
        {
            get { return Files.Count; }
        }

        /// <summary>
        /// The file with this time tag, or an empty string.
        /// </summary>
        public string this[DateTime timeTag]
        {
            get
            {
                string fileName;
                return Files.TryGetValue(timeTag, out fileName) ? fileName : string.Empty;
            }
        }

        public void AddFile(DateTime timeTag, string fileName)
        {
            Files[timeTag] = fileName;
        }

        public void DeleteFile(string fileName)
        {
            int index = IndexOf(fileName);
            if (index != -1)
            {
                Files.RemoveAt(index);
            }
        }

        /// <summary>
        /// The earliest file, or an empty string and DateTime.MinValue when the list is empty.
        /// </summary>
        public string GetFirstFile(out DateTime timeTag)
        {
            return GetFile(0, out timeTag);
        }

        /// <summary>
        /// The file after fileName, or an empty string and DateTime.MinValue at the end of the
        /// list. A file no longer in the list (played files are deleted) is followed by the
        /// earliest file left.
        /// </summary>
        public string GetNextFile(string fileName, out DateTime timeTag)
        {
            return GetFile(IndexOf(fileName) + 1, out timeTag);
        }

        public bool isLastFile(string fileName)
        {
            int index = IndexOf(fileName);
            return index != -1 && index == Count - 1;
        }

        public object Clone()
        {
            PlaybackFileList clone = new PlaybackFileList(new SortedList<DateTime, string>(Files));
            clone.fileStartPlayCallback = fileStartPlayCallback;
            clone.fileEndPlayCallback = fileEndPlayCallback;
            clone.isStartAcknowledgementRequired = isStartAcknowledgementRequired;
            return clone;
        }

        private int IndexOf(string fileName)
        {
            IList<string> names = Files.Values;
            for (int i = 0; i < names.Count; i++)
            {
                if (string.Equals(names[i], fileName, StringComparison.OrdinalIgnoreCase))
                {
                    return i;
                }
            }
            return -1;
        }

        private string GetFile(int index, out DateTime timeTag)
        {
            SortedList<DateTime, string> files = Files;
            if (index >= files.Count)
            {
                timeTag = DateTime.MinValue;
                return string.Empty;
            }
            timeTag = files.Keys[index];
            return files.Values[index];
        }
    }
}
