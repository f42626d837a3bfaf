/*
 * A LIST chunk whose list type counts as its 4-byte body, so a new one has Size 12.
 */
namespace Peldatro.RecordFileStream
{
    /// <summary>LIST chunk</summary>
    public class ListCHUNK : CompoundCHUNK
    {
        public ListCHUNK(string listType, string fileName = "")
            : base("LIST", fileName)
        {
            extType = listType;
            contentSize = extType.Length;
            Size += contentSize;
        }
    }
}
