/*
 * Parses and writes an audio sample entry as a binary record. The record holds the channel count,
 * sample size, compression ID, packet size and rate that follow the base description, four more
 * fields when the inherited version is 1, and any trailing extension. The object can also be built
 * from a format and a WaveFormatEx. The rate is held in 16.16 fixed point, and the WaveFormat
 * property converts between that form and a DirectShow wave format.
 */
using System;

namespace Peldatro.RecordFileStream
{
	public class AudioSampleDescription : MediaSampleDescription
	{
		/// <summary>
		/// Builds a new WaveFormatEx on each get and fills only bits per sample, channels, rate and
		/// block align; edits to the returned object change nothing until it is assigned back.
		/// </summary>
		public DirectShowLib.WaveFormatEx WaveFormat
		{
			get {
				DirectShowLib.WaveFormatEx waveFormat = new DirectShowLib.WaveFormatEx();
				waveFormat.wBitsPerSample = sample_size;
				waveFormat.nChannels = number_of_channels;
				// Drops the 16 fraction bits, so a stored rate of 8000 << 16 reads back as 8000.
				waveFormat.nSamplesPerSec = (int)(sample_rate >> 16);
				// Block align is whole bytes per sample times channels: 16 bits stereo gives 2 × 2
				// = 4, and 12 bits mono rounds up to 2.
				waveFormat.nBlockAlign = (short)(Math.Ceiling((double)waveFormat.wBitsPerSample / 8) * waveFormat.nChannels);
				return waveFormat;
			}
			set {
				if (value == null)
				{
					// A null format zeroes the three fields instead of throwing.
					sample_size = number_of_channels = 0;
					sample_rate = 0;
				}
				else
				{
					sample_size = value.wBitsPerSample;
					number_of_channels = value.nChannels;
					sample_rate = (uint)(value.nSamplesPerSec << 16);
				}
			}
		}

		short number_of_channels;
		short sample_size;
		short compression_ID;
		short packet_size;
		uint sample_rate;

		//  version 1 only.
		int samples_per_packet;
		int bytes_per_packet;
		int bytes_per_frame;
		int bytes_per_sample;

		public AudioSampleDescription(byte[] buffer, ref int offset)
			: base(buffer, ref offset)
		{
			// Fields are read in order through the shared offset, so this order must match the one
			// ToByteArray writes.
			number_of_channels = (short)VideoSource.ToolsClass.ReadBytes(buffer, ref offset, 2);
			sample_size = (short)VideoSource.ToolsClass.ReadBytes(buffer, ref offset, 2);
			compression_ID = (short)VideoSource.ToolsClass.ReadBytes(buffer, ref offset, 2);
			packet_size = (short)VideoSource.ToolsClass.ReadBytes(buffer, ref offset, 2);
			sample_rate = (uint)VideoSource.ToolsClass.ReadBytes(buffer, ref offset, 4);
			if (version == 1)
			{
				samples_per_packet = (int)VideoSource.ToolsClass.ReadBytes(buffer, ref offset, 4);
				bytes_per_packet = (int)VideoSource.ToolsClass.ReadBytes(buffer, ref offset, 4);
				bytes_per_frame = (int)VideoSource.ToolsClass.ReadBytes(buffer, ref offset, 4);
				bytes_per_sample = (int)VideoSource.ToolsClass.ReadBytes(buffer, ref offset, 4);
			}
			// Any bytes left after the fixed fields are parsed as one extension.
			if (offset < buffer.Length)
			{
				mediaSampleDescriptionExtension = MediaSampleDescriptionExtension.Parse(buffer, ref offset);
			}
		}

		public AudioSampleDescription(VideoSource.StreamFormat format, DirectShowLib.WaveFormatEx waveFormatEx)
		{

			// Each field starts at zero and adds its width to the inherited size, 12 bytes in all,
			// before WaveFormat overwrites channels, sample size and rate.
			number_of_channels = 0;
			size += 2;
			sample_size = 0;
			size += 2;
			compression_ID = 0;
			size += 2;
			packet_size = 0;
			size += 2;
			sample_rate = 0;
			size += 4;

			WaveFormat = waveFormatEx;

			// Only AAC gets an extension; other formats leave it null and add nothing to size.
			switch (format)
			{
				case VideoSource.StreamFormat.AAC:
					mediaSampleDescriptionExtension = new Peldatro.RecordFileStream.SampleDescriptionEsds();
					break;
			}

			if (mediaSampleDescriptionExtension != null)
				size += mediaSampleDescriptionExtension.Size;
		}

		public override byte[] ToByteArray()
		{
			byte[] minBuffer = base.ToByteArray();
			// The fixed-field buffer is sized as what remains after the base bytes and the
			// extension, and the 12 bytes of common fields are written into it, followed by the
			// version 1 fields when present.
			byte[] exBuffer = new byte[size - minBuffer.Length - (mediaSampleDescriptionExtension != null ? mediaSampleDescriptionExtension.Size : 0)];
			int offset = 0;
			VideoSource.ToolsClass.WriteBytes(number_of_channels, exBuffer, ref offset, 2);
			VideoSource.ToolsClass.WriteBytes(sample_size, exBuffer, ref offset, 2);
			VideoSource.ToolsClass.WriteBytes(compression_ID, exBuffer, ref offset, 2);
			VideoSource.ToolsClass.WriteBytes(packet_size, exBuffer, ref offset, 2);
			VideoSource.ToolsClass.WriteBytes(sample_rate, exBuffer, ref offset, 4);
			if (version == 1)
			{
				VideoSource.ToolsClass.WriteBytes(samples_per_packet, exBuffer, ref offset, 4);
				VideoSource.ToolsClass.WriteBytes(bytes_per_packet, exBuffer, ref offset, 4);
				VideoSource.ToolsClass.WriteBytes(bytes_per_frame, exBuffer, ref offset, 4);
				VideoSource.ToolsClass.WriteBytes(bytes_per_sample, exBuffer, ref offset, 4);
			}

			// Output order is base bytes, then fixed fields, then the extension, which is the
			// order the parsing constructor reads.
			using (System.IO.MemoryStream ms = new System.IO.MemoryStream())
			{
				ms.Write(minBuffer, 0, minBuffer.Length);
				ms.Write(exBuffer, 0, exBuffer.Length);
				if (mediaSampleDescriptionExtension != null)
				{
					exBuffer = mediaSampleDescriptionExtension.ToByteArray();
					ms.Write(exBuffer, 0, exBuffer.Length);
				}
				return ms.ToArray();
			}
		}
	}
}
