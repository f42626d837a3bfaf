/*
 * Pairs a file full name with a position, defaulting to empty and -1.
 */
using VideoSource;

namespace Peldatro.RecordFileStream
{
    public class SourceStreamContext
    {
        public string fileFullName = "";
        public long streamPosition = -1;
    }
}
