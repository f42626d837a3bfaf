/*
 * ToByteArray writes the base header bytes and then the stored payload, whether the constructor
 * built it or Parse took it whole from the buffer.
 */
using System;
using System.Linq;
using System.Text;
using System.IO;
using Peldatro.RecordStorage;
using VideoSource;

namespace Peldatro.RecordFileStream
{
    /// <summary>
    /// User data ("udta") holding a fixed 88-byte metadata block built in the constructor; parsed
    /// files keep the content they were read with.
    /// </summary>
    public class MP4UdtaAtom : MP4Atom
    {
        private Byte[] data;
        
        public MP4UdtaAtom(String id, Int64 size, Int64 position)
            : base(id, size, position)
        {
        }

        public MP4UdtaAtom()
            : base("udta")
        {
            // Each length field counts from its own offset to its box's end. 88 at 0, 43 at 45, 35
            // at 53 and 27 at 61 all reach 88, while 33 at 12 ends at 45, where the next length
            // begins.
            data = new Byte[88];
            Int32 cnt = 0;
            ToolsClass.WriteBytes(88, data, ref cnt, 4);
            Buffer.BlockCopy(Encoding.Default.GetBytes("meta"), 0, data, cnt, 4);
            // Skips the four name bytes plus four bytes left zero.
            cnt += 8;
            ToolsClass.WriteBytes(33, data, ref cnt, 4);
            Buffer.BlockCopy(Encoding.Default.GetBytes("hdlr"), 0, data, cnt, 4);
            cnt += 4 + 8;
            Buffer.BlockCopy(Encoding.Default.GetBytes("mdir"), 0, data, cnt, 4);
            cnt += 4;
            Buffer.BlockCopy(Encoding.Default.GetBytes("appl"), 0, data, cnt, 4);
            cnt += 13;
            ToolsClass.WriteBytes(43, data, ref cnt, 4);
            Buffer.BlockCopy(Encoding.Default.GetBytes("ilst"), 0, data, cnt, 4);
            cnt += 4;
            ToolsClass.WriteBytes(35, data, ref cnt, 4);
            Buffer.BlockCopy(Encoding.Default.GetBytes("©too"), 0, data, cnt, 4);
            cnt += 4;
            ToolsClass.WriteBytes(27, data, ref cnt, 4);
            Buffer.BlockCopy(Encoding.Default.GetBytes("data"), 0, data, cnt, 4);
            cnt += 4;
            ToolsClass.WriteBytes(1, data, ref cnt, 4);
            cnt += 4;
            // The 11-byte string runs from offset 77 to exactly 88, given that each WriteBytes
            // call advances cnt by 4.
            Buffer.BlockCopy(Encoding.Default.GetBytes("Lavf52.93.0"), 0, data, cnt, 11);
            size += data.Length;
        }

        protected override void Parse(byte[] buffer, String streamName)
        {
            data = buffer;
        }

        public override Byte[] ToByteArray()
        {
            using (MemoryStream ms = new MemoryStream())
            {
                Byte[] data = base.ToByteArray();
                ms.Write(data, 0, data.Length);
                // data stays null for a parsed atom whose content could not be read.
                if (this.data != null && this.data.Length > 0)
                    ms.Write(this.data, 0, this.data.Length);
                return ms.ToArray();
            }
        }
    }
}
