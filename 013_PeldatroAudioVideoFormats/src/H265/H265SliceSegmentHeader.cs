/*
 * Parses the start of an H.265 slice segment header to learn the slice type. It depends on the
 * active parameter sets: the PPS says whether a dependent-slice flag and extra header bits are
 * present, and the SPS gives the bit width of slice_segment_address.
 */
using System;
using Peldatro.CameraStream;
using log4net;
using VideoSource;

namespace Peldatro.AudioVideoFormats.H265
{
	public class H265SliceSegmentHeader : H265NalUnit
	{
		#region [  Variables  ]

		private static readonly ILog log = LogManager.GetLogger(typeof(H265SliceSegmentHeader));

		public bool first_slice_segment_in_pic_flag;
		public bool no_output_of_prior_pics_flag;
		public double slice_pic_parameter_set_id;

		/// first_slice_segment_in_pic_flag == 0
		public bool dependent_slice_segment_flag;
		public int slice_segment_address;

		/// !dependent_slice_segment_flag
		/// num_extra_slice_header_bits
		public bool[] slice_reserved_flag;

		/// !dependent_slice_segment_flag
		/// 00 - Текущее изображение - кадр B
		/// 01 - Текущее изображение - кадр P
		/// 10 - Текущее изображение - кадр I
		public int slice_type;

		#endregion

		#region [  Properties  ]

		public H265PicParameterSet PicParameterSet { get; set; }
		public H265SeqParameterSet SeqParameterSet { get; set; }

		public FrameType SliceType
		{
			get
			{
				switch (slice_type)
				{
					case 0x00:
						return FrameType.Bframe;

					case 0x01:
						return FrameType.Pframe;

					case 0x02:
						return FrameType.Iframe;

					default:
						return FrameType.Unknown;
				}
			}
		}
		#endregion

		#region [  Constructors  ]

		/// <summary>
		/// Uses the parameterless base constructor so both parameter sets are stored before
		/// ExtractRbsp and Parse run, because Parse reads them. Bit position 0 sits at byteOffset,
		/// the NAL header.
		/// </summary>
		public H265SliceSegmentHeader(H265PicParameterSet picParameterSet, H265SeqParameterSet seqParameterSet, byte[] buffer, int byteOffset, Int32 dataLength)
		{
			PicParameterSet = picParameterSet;
			SeqParameterSet = seqParameterSet;

			int offset = 0;
			byte[] rbsp = ExtractRbsp(buffer, byteOffset, offset, dataLength);

			Parse(rbsp, byteOffset, ref offset, (dataLength - emulation_prevention_three_byte_count));
		}

		#endregion

		#region [  Methods  ]

		public override void Parse(byte[] buffer, int byteOffset, ref int bitOffset, Int32 dataLength)
		{
			base.Parse(buffer, byteOffset, ref bitOffset, dataLength);

			first_slice_segment_in_pic_flag = (byte)ToolsClass.ReadBits(buffer, byteOffset, ref bitOffset, 1) == 1;

			// no_output_of_prior_pics_flag exists only for IRAP units, so the header type read by
			// base.Parse decides whether this bit is consumed.
			if (Header.IsIRAPPicture)
			{
				no_output_of_prior_pics_flag = (byte)ToolsClass.ReadBits(buffer, byteOffset, ref bitOffset, 1) == 1;
			}

			slice_pic_parameter_set_id = ToolsClass.Exp_Golomb_Coded_Value(buffer, byteOffset, ref bitOffset);
			// The first segment of a picture carries neither the dependent flag nor the address.
			// The address width comes from SliceSegmentAddressLength, for example 9 bits for 510
			// CTBs.
			if (!first_slice_segment_in_pic_flag)
			{
				if (PicParameterSet.dependent_slice_segments_enabled_flag)
				{
					dependent_slice_segment_flag = (byte)ToolsClass.ReadBits(buffer, byteOffset, ref bitOffset, 1) == 1;
				}

				slice_segment_address = (int)ToolsClass.ReadBits(buffer, byteOffset, ref bitOffset, SeqParameterSet.SliceSegmentAddressLength);
			}

			// slice_type is read only for independent segments, after skipping
			// num_extra_slice_header_bits reserved flags.
			if (!dependent_slice_segment_flag)
			{
				slice_reserved_flag = new bool[(int)PicParameterSet.num_extra_slice_header_bits];
				for (int i = 0; i < PicParameterSet.num_extra_slice_header_bits; i++)
				{
					slice_reserved_flag[i] = (byte)ToolsClass.ReadBits(buffer, byteOffset, ref bitOffset, 1) == 1;
				}

				slice_type = (int)ToolsClass.Exp_Golomb_Coded_Value(buffer, byteOffset, ref bitOffset);
			}
		}

		#endregion
	}
}
