namespace Peldatro.DirectShowFilterInterfaces
{
    /// <summary>
    /// A queued frame: its bytes, its kind ("I", "P", "B", "S" or "A") and how many bytes are
    /// still unread.
    /// </summary>
    public class Frame
    {
        public byte[] content;
        public string type;
        public int length;

        public Frame(byte[] content, string type)
        {
            this.content = content;
            this.type = type;
            this.length = content.Length;
        }
    }
}
