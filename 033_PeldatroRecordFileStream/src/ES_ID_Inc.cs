/*
 * Parses a descriptor whose body, after the base header, is one four-byte track identifier;
 * serializing it yields null.
 */
using VideoSource;

namespace Peldatro.RecordFileStream
{
    public class ES_ID_Inc : MPEG4Descriptor
    {
        private int Track_ID;

        public ES_ID_Inc(byte[] buffer, ref int offset)
            :base(buffer, ref offset)
        {
            Track_ID = (int)ToolsClass.ReadBytes(buffer, ref offset, 4);
        }

        public override byte[] ToByteArray()
        {
            return null;
        }
    }
}
