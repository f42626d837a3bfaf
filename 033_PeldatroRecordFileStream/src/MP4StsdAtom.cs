/*
 * Holds a track's sample descriptions and exposes format, audio format, bitrate, decoder info, NAL
 * length field size and resolution from them. Getters return the first non-default value found
 * across the descriptions, while setters change only the first description. The writing
 * constructor builds one description from a format and an optional WaveFormatEx. Parse reads
 * descriptions from the atom body, and ToByteArray writes the header, the count and each
 * description. Size covers the 4-byte count plus every description's size.
 */
using System;
using System.Collections.Generic;
using System.IO;
using DirectShowLib;
using Microsoft.ApplicationBlocks.ExceptionManagement;
using VideoSource;
using Peldatro.CameraStream;

namespace Peldatro.RecordFileStream
{
    /// <summary>
    /// Описывает структуру данных потока StreamFormat
    /// ISO/IEC 14496-1:2010(E)
    /// </summary>
    public class MP4StsdAtom : MP4Atom
    {
        private int number_of_entries;
        private List<SampleDescription> sampleDescriptions;
        private WaveFormatEx waveFormat;

        public StreamFormat Format
        {
            get
            {
                if (sampleDescriptions != null)
                {
                    foreach (SampleDescription desc in sampleDescriptions)
                    {
                        if (desc.Format != StreamFormat.Unknown)
                        {
                            return desc.Format;
                        }
                    }
                }
                return StreamFormat.Unknown;
            }
            set
            {
                if (sampleDescriptions != null && sampleDescriptions.Count > 0)
                {
                    sampleDescriptions[0].Format = value;
                }
            }
        }

        public WaveFormatEx WaveFormat
        {
            get 
            {
                // The first non-null WaveFormat found is cached in waveFormat and returned on
                // later calls without searching again.
                if (waveFormat == null && sampleDescriptions != null)
                {
                    foreach (SampleDescription desc in sampleDescriptions)
                    {
                        if (desc.WaveFormat != null)
                        {
                            waveFormat = desc.WaveFormat;
                            break;
                        }
                    }
                }
                return waveFormat;
            }
        }

        public uint Bitrate
        {
            get
            {
                if (sampleDescriptions != null)
                {
                    foreach (SampleDescription desc in sampleDescriptions)
                    {
                        if (desc.Bitrate != 0)
                        {
                            return desc.Bitrate;
                        }
                    }
                }
                return 0;
            }
            set 
            {
                if (sampleDescriptions != null && sampleDescriptions.Count > 0)
                {
                    sampleDescriptions[0].Bitrate = value;
                }
            }
        }

        public byte[] DecoderSpecificInfo
        {
            get 
            {
                if (sampleDescriptions != null)
                {
                    foreach (SampleDescription desc in sampleDescriptions)
                    {
                        if (desc.DecoderSpecificInfo != null)
                        {
                            return desc.DecoderSpecificInfo;
                        }
                    }
                }
                return null;
            }
            set 
            {
                if (sampleDescriptions != null && sampleDescriptions.Count > 0)
                {
                    // Changing decoder info changes the description's size, so its old size is
                    // removed and its new size added. MP4StblAtom repeats this one level up.
                    size -= sampleDescriptions[0].Size;
                    sampleDescriptions[0].DecoderSpecificInfo = value;
                    size += sampleDescriptions[0].Size;
                }
            }
        }

        public int NalSizeFieldLength
        {
            get
            {
                if (sampleDescriptions != null)
                {
                    foreach (SampleDescription desc in sampleDescriptions)
                    {
                        if (desc.NalSizeFieldLength != 0)
                        {
                            return desc.NalSizeFieldLength;
                        }
                    }
                }
                return 0;
            }
        }

        public VideoResolution Resolution
        {
            get
            {
                if (sampleDescriptions != null)
                {
                    foreach (SampleDescription desc in sampleDescriptions)
                    {
                        if (desc.Resolution != null)
                        {
                            return desc.Resolution;
                        }
                    }
                }
                return null;
            }
            set
            {
                if (sampleDescriptions != null && sampleDescriptions.Count > 0)
                {
                    sampleDescriptions[0].Resolution = value;
                }
            }
        }

        #region "Методы"

        public MP4StsdAtom(string id, long size, long position) : base(id, size, position) {}

        public MP4StsdAtom(StreamFormat format) : this(format, null) {}

        public MP4StsdAtom(StreamFormat format, WaveFormatEx waveFormatEx)
            : base("stsd", 0, 0)
        {
            // There is a single description, so the count is 1, and size grows by 4 for the count
            // plus the description's size.
            number_of_entries = 1;
            size += 4;

            SampleDescription sampleDescription = new SampleDescription(format, waveFormatEx);
            size += sampleDescription.Size;
            sampleDescriptions = new List<SampleDescription>();
            sampleDescriptions.Add(sampleDescription);
        }

        protected override void Parse(byte[] buffer, string streamName)
        {
            int position = 0;
            base.Parse(buffer, ref position);
            number_of_entries = (int)ToolsClass.ReadBytes(buffer, ref position, 4);
            // Each entry is taken as at least 8 bytes, so a count beyond the remaining bytes
            // divided by 8 is rejected.
            if (number_of_entries > (buffer.Length - position) / 8)
            {
                throw new InvalidDataException("Число записей превышает размер атома");
            }
            if (number_of_entries > 0)
            {
                sampleDescriptions = new List<SampleDescription>();
                for (int i = 0; i < number_of_entries; i++)
                {
                    try
                    {
                        // A description that fails to parse is reported through ExceptionManager
                        // with the atom id and stream name and is left out of the list. Parsing
                        // then goes on with the next entry.
                        sampleDescriptions.Add(new SampleDescription(buffer, ref position));
                    }
                    catch (Exception ex)
                    {
                        ExceptionManager.Publish(new MP4SubatomParsingException("SampleDescription", id, streamName, ex));
                    }
                }
            }
        }

        #region "Перегрузки"

        public override byte[] ToByteArray()
        {
            // Writes the header with version and flags, a 4-byte count, then each description's
            // own bytes; sampleDescriptions must be non-null here.
            byte[] buffer = base.ToByteArrayWithFlags();


            byte[] numByteArray = new byte[4];
            int position = 0;
            ToolsClass.WriteBytes(number_of_entries, numByteArray, ref position, 4);
            byte[] ret;
            using (MemoryStream ms = new MemoryStream())
            {
                ms.Write(buffer, 0, buffer.Length);
                ms.Write(numByteArray, 0, numByteArray.Length);

                foreach (SampleDescription entry in sampleDescriptions)
                {
                    numByteArray = entry.ToByteArray();
                    ms.Write(numByteArray, 0, numByteArray.Length);
                }
                ret = ms.ToArray();
            }
            return ret;
        }

        #endregion

        #endregion
    }
}
