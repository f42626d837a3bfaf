/*
 * Models the 'wave' box, a container that parses its child boxes in sequence and keeps the frma,
 * mp4a, esds and terminator children it recognises. Decoder data and bitrate pass through to the
 * esds child, and size tracks that child's changes. ToByteArray writes the header, then the
 * children in a fixed order, then zero bytes up to size.
 */
using System;
using System.IO;

namespace Peldatro.RecordFileStream
{
    public class SampleDescriptionWave : MediaSampleDescriptionExtension
    {
        #region Fields.

        private SampleDescriptionFrma frmaAtom;
        private SampleDescriptionMp4a mp4aAtom;
        private SampleDescriptionEsds esdsAtom;
        private SampleDescription0000 terminatorAtom;

        #endregion

        #region Properties.

        /// <summary>
        /// Get and set raw decoder specific info. Return null if <see cref="esdsAtom"/> is null.
        /// </summary>
        public override byte[] DecoderSpecificInfo
        {
            get
            {
                if (esdsAtom != null)
                {
                    return esdsAtom.DecoderSpecificInfo;
                }

                return null;
            }
            set
            {
                if (esdsAtom != null)
                {
                    size -= (uint)esdsAtom.Size;
                    esdsAtom.DecoderSpecificInfo = value;
                    size += (uint)esdsAtom.Size;
                }
            }
        }

        /// <summary>
        /// Get/set bitrate.
        /// </summary>
        public override uint Bitrate
        {
            get
            {
                return esdsAtom != null ? esdsAtom.Bitrate : 0;
            }
            set
            {
                if (esdsAtom != null)
                {
                    esdsAtom.Bitrate = value;
                }
            }
        }

        #endregion

        /// <summary>
        /// Constructor.
        /// </summary>
        /// <param name="size">Size of <see cref="SampleDescriptionWave"/>.</param>
        /// <param name="type">Type of <see cref="SampleDescriptionWave"/>.</param>
        /// <param name="buffer">Buffer to parse.</param>
        /// <param name="offset">Offset of data. Current index in buffer.</param>
        public SampleDescriptionWave(uint size, byte[] type, byte[] buffer, ref int offset)
            : base(size, type)
        {
            int start = offset;
            // The loop stops at the end of the box: start plus size minus the 8 header bytes. For
            // example, a 40-byte box whose body starts at 100 is parsed until offset reaches 132.
            while (offset < start + (long)size - type.Length - 4)
            {
                MediaSampleDescriptionExtension atom = MediaSampleDescriptionExtension.Parse(buffer, ref offset);

                if (atom == null)
                {
                    // An unrecognised child stops the loop. Its header has already been consumed,
                    // and the rest of the box is not read here.
                    break;
                }

                // A recognised child is cast to the class Parse built for it. A later child of the
                // same type replaces an earlier one, and children of other types are dropped.
                switch (atom.ExtensionType)
                {
                    case "frma":
                        frmaAtom = (SampleDescriptionFrma)atom;
                        break;

                    case "mp4a":
                        mp4aAtom = (SampleDescriptionMp4a)atom;
                        break;

                    case "esds":
                        esdsAtom = (SampleDescriptionEsds)atom;
                        break;

                    case "0000":
                        terminatorAtom = (SampleDescription0000)atom;
                        break;
                }
            }            
        }

        /// <summary>
        /// Constructor.
        /// </summary>
        public SampleDescriptionWave()
            : base("wave")
        {
            // The built box holds only an esds child, so size is 8 plus that child's size.
            esdsAtom = new SampleDescriptionEsds();
            size += (uint)(esdsAtom.Size);            
        }

        public override byte[] ToByteArray()
        {
            byte[] buffer = base.ToByteArray();
            byte[] temp;

            using (MemoryStream stream = new MemoryStream())
            {
                stream.Write(buffer, 0, buffer.Length);
                // Children are written in the order frma, mp4a, esds, terminator, whatever order
                // they were read in, and absent children are skipped.
                WriteAtom(stream, frmaAtom);
                WriteAtom(stream, mp4aAtom);

                if (esdsAtom != null)
                {
                    temp = esdsAtom.ToByteArray();
                    stream.Write(temp, 0, temp.Length);
                }

                WriteAtom(stream, terminatorAtom);

                // Pads with zeros when the written children fall short of size, for example when a
                // parsed child was dropped. Output longer than size is not trimmed.
                if (stream.Length < (long)size)
                {
                    temp = new byte[(long)size - stream.Length];
                    stream.Write(temp, 0, temp.Length);
                }

                return stream.ToArray();
            }
        }

        /// <summary>
        /// Writes nothing for a null child.
        /// </summary>
        private static void WriteAtom(Stream stream, MediaSampleDescriptionExtension atom)
        {
            if (atom != null)
            {
                byte[] data = atom.ToByteArray();
                stream.Write(data, 0, data.Length);
            }
        }
    }
}
