/*
 * Wraps an edit-list child. The building constructor creates one elst atom and counts its size
 * into this atom. AddChild remembers an elst that arrives while parsing. ToByteArray writes this
 * atom's own header bytes followed by that single child.
 */
using System;
using System.Linq;
using System.IO;

namespace Peldatro.RecordFileStream
{
    public class MP4EdtsAtom : MP4Atom
    {
        private MP4ElstAtom elstAtom;

        public MP4EdtsAtom(String id, Int64 size, Int64 position)
            : base(id, size, position)
        {
        }

        public MP4EdtsAtom()
            : base("edts")
        {
            elstAtom = new MP4ElstAtom();
            AddChild(elstAtom);
            size += elstAtom.Size;
        }
        #region Methods
        public override void AddChild(MP4Atom child)
        {
            base.AddChild(child);
            if (child is MP4ElstAtom)
                elstAtom = (MP4ElstAtom)child;
        }
        #endregion
        #region Override methods
        public override Byte[] ToByteArray()
        {
            Byte[] elstArray = null;
            if (this.elstAtom != null)
                elstArray = this.elstAtom.ToByteArray();
            using (MemoryStream ms = new MemoryStream())
            {
                Byte[] data = base.ToByteArray();
                ms.Write(data, 0, data.Length);
                // When no elst child was ever attached, only the header bytes are written.
                if (elstArray != null)
                    ms.Write(elstArray, 0, elstArray.Length);
                return ms.ToArray();
            }
        }
        #endregion
    }
}
