// Stands in for XCtrls.General.DataGridViewFileEventArgs (third-party, not served by any
// registry): which file of a DataGridViewFileControlCell an event is about.
using System;

namespace XCtrls.General
{
    public class DataGridViewFileEventArgs : EventArgs
    {
        public int Index { get; private set; }
        public bool IsTemplate { get; private set; }
        public int Count { get; private set; }

        public DataGridViewFileEventArgs(int index, bool isTemplate, int count)
        {
            Index = index;
            IsTemplate = isTemplate;
            Count = count;
        }
    }
}
