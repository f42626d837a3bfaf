/*
 * TemporaryFileReader is a StreamReader over a file that it deletes when disposed. It keeps a
 * running position count so that ErrorLogForm can compare Position with Length for progress. Each
 * read override adds to the count what the base read returned: ReadLine and ReadToEnd add the
 * encoded byte size of the text, Read adds one per char, and the buffer reads add the char count.
 * ExtensionMethods gives a separate position estimate for any StreamReader, read by reflection
 * from its internal buffer fields.
 */
using System;
using System.Text;
using System.IO;

namespace Peldatro.ErrorHandling
{
    [Serializable]
    public class TemporaryFileReader : StreamReader
    {
        public TemporaryFileReader() : base("") { }
        int position = 0;
        string fileName;
        /// <summary>
        /// The file name is kept so that Dispose can delete the file after the base reader has
        /// closed it.
        /// </summary>
        public TemporaryFileReader(string fileName, Encoding encoding) : base(fileName, encoding) { this.fileName = fileName; }
        protected override void Dispose(bool disposing)
        {
            // The base reader is disposed first so the file handle is released before the
            // deletion.
            base.Dispose(disposing);
            File.Delete(fileName);
        }
        public override string ReadLine()
        {
            string line = base.ReadLine();
            // Only the line's text is counted; with single-byte text, a 10-char line adds 10.
            if (!string.IsNullOrEmpty(line))
                position += this.CurrentEncoding.GetByteCount(line);
            return line;
        }
        public override int Read()
        {
            int symb = base.Read();
            if (symb != -1)
                position++;
            return symb;
        }
        public override int Read(char[] buffer, int index, int count)
        {
            int sizeBuf = base.Read(buffer, index, count);
            position += sizeBuf;
            return sizeBuf;
        }
        public override int ReadBlock(char[] buffer, int index, int count)
        {
            int sizeBlock = base.ReadBlock(buffer, index, count);
            position += sizeBlock;
            return sizeBlock;
        }
        public override string ReadToEnd()
        {
            string text = base.ReadToEnd();
            if (!string.IsNullOrEmpty(text))
                position += this.CurrentEncoding.GetByteCount(text);
            return text;
        }
        public int Position
        {
            get { return position; }
        }
        /// <summary>
        /// This is the byte length of the underlying file, used as the denominator for the progress
        /// percentage.
        /// </summary>
        public long Length
        {
            get { return BaseStream.Length; }
        }
    }

    /// <summary>
    /// GetPosition works on any StreamReader but relies on the private fields charPos, charLen and
    /// charBuffer existing on the runtime's StreamReader; InvokeMember throws if they do not.
    /// </summary>
    public static class ExtensionMethods
    {
        public static int GetPosition(this StreamReader streamReader)
        {
            // Reads StreamReader's private buffer fields to find the offset of the next unread
            // char. The result is the stream position minus the encoded byte size of the buffered
            // chars not yet consumed. Example: single-byte text, stream at 4096, charLen 4096 and
            // charPos 100 give 100.
            int iCharPos = (int)typeof(StreamReader).InvokeMember(// Reflection call to get private field
            "charPos",
            System.Reflection.BindingFlags.DeclaredOnly |
            System.Reflection.BindingFlags.Public |
            System.Reflection.BindingFlags.NonPublic |
            System.Reflection.BindingFlags.Instance |
            System.Reflection.BindingFlags.GetField,
            null, streamReader, null);

            int charLen = (int)typeof(StreamReader).InvokeMember(// Reflection call to get private field
            "charLen",
            System.Reflection.BindingFlags.DeclaredOnly |
            System.Reflection.BindingFlags.Public |
            System.Reflection.BindingFlags.NonPublic |
            System.Reflection.BindingFlags.Instance |
            System.Reflection.BindingFlags.GetField,
            null, streamReader, null);
            char[] charBuffer = (char[])typeof(StreamReader).InvokeMember(// Reflection call to get private field
            "charBuffer",
            System.Reflection.BindingFlags.DeclaredOnly |
            System.Reflection.BindingFlags.Public |
            System.Reflection.BindingFlags.NonPublic |
            System.Reflection.BindingFlags.Instance |
            System.Reflection.BindingFlags.GetField,
            null, streamReader, null);
            return (int)streamReader.BaseStream.Position - streamReader.CurrentEncoding.GetByteCount(charBuffer, iCharPos, charLen - iCharPos);
        }
    }
}
