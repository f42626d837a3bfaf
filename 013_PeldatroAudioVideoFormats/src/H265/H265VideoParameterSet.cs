/*
 * Parses the leading fields of an H.265 video parameter set straight from the buffer at
 * byteOffset. It neither removes emulation prevention bytes nor reads a NAL header, so byteOffset
 * must point at the first field. Fields are read strictly in bitstream order through a local
 * bitOffset, and parsing stops after vps_num_layer_sets_minus1.
 */
using System;
using VideoSource;

namespace Peldatro.AudioVideoFormats.H265
{
	public class H265VideoParameterSet
	{
		#region [  Variables  ]

		public byte vps_video_parameter_set_id;
		public byte vps_reserved_three_2bits;
		public byte vps_max_layers_minus1;
		public byte vps_max_sub_layers_minus1;
		public bool vps_temporal_id_nesting_flag;

		public bool vps_sub_layer_ordering_info_present_flag;

		public double[] vps_max_dec_pic_buffering_minus1 = null;
		public double[] vps_max_num_reorder_pics = null;
		public double[] vps_max_latency_increase_plus1 = null;

		public byte vps_max_layer_id;
		public int vps_num_layer_sets_minus1;

		private ProfileTierLevel profileTierLevel;

		#endregion

		#region [  Properties  ]

		public CbsCtbsSize CbsCtbsSize { get; private set; }
		public int SliceSegmentAddressLength { get; private set; }

		#endregion

		#region [  Constructors  ]

		public H265VideoParameterSet(byte[] buffer)
		{
			int byteOffset = 0;
			Parse(buffer, ref byteOffset, buffer.Length);
		}

		public H265VideoParameterSet(byte[] buffer, ref int byteOffset, Int32 dataLength)
		{
			Parse(buffer, ref byteOffset, dataLength);
		}

		#endregion

		#region [  Methods  ]

		public void Parse(byte[] buffer, ref int byteOffset, Int32 dataLength)
		{
			int bitOffset = 0;

			vps_video_parameter_set_id = (byte)ToolsClass.ReadBits(buffer, byteOffset, ref bitOffset, 4);

			/// Equal to 3
			vps_reserved_three_2bits = (byte)ToolsClass.ReadBits(buffer, byteOffset, ref bitOffset, 2);

			vps_max_layers_minus1 = (byte)ToolsClass.ReadBits(buffer, byteOffset, ref bitOffset, 6);

			vps_max_sub_layers_minus1 = (byte)ToolsClass.ReadBits(buffer, byteOffset, ref bitOffset, 3);
			vps_temporal_id_nesting_flag = (byte)ToolsClass.ReadBits(buffer, byteOffset, ref bitOffset, 1) == 1;

			/// Equal to 0xffff
			ToolsClass.ReadBits(buffer, byteOffset, ref bitOffset, 16);

			// The 16 reserved bits before this are read and discarded only to move bitOffset to
			// the profile-tier-level data.
			profileTierLevel = new ProfileTierLevel(true, vps_max_sub_layers_minus1, buffer, byteOffset, ref bitOffset, dataLength);

			vps_sub_layer_ordering_info_present_flag = (byte)ToolsClass.ReadBits(buffer, byteOffset, ref bitOffset, 1) == 1;

			// Each array holds one entry per sub-layer, between 1 and 8 since the count field is
			// three bits wide.
			vps_max_dec_pic_buffering_minus1 = new double[vps_max_sub_layers_minus1 + 1];
			vps_max_num_reorder_pics = new double[vps_max_sub_layers_minus1 + 1];
			vps_max_latency_increase_plus1 = new double[vps_max_sub_layers_minus1 + 1];

			/// i = (vps_sub_layer_ordering_info_present_flag ? 0 : vps_max_sub_layers_minus1); i <= vps_max_sub_layers_minus1; ++i)
			int index = vps_sub_layer_ordering_info_present_flag ? 0 : vps_max_sub_layers_minus1;
			// With the ordering flag clear, only the highest sub-layer is read. For example,
			// vps_max_sub_layers_minus1 1 fills index 1 and leaves index 0 at 0.0.
			for (; index <= vps_max_sub_layers_minus1; index++)
			{
				vps_max_dec_pic_buffering_minus1[index] = ToolsClass.Exp_Golomb_Coded_Value(buffer, byteOffset, ref bitOffset);
				vps_max_num_reorder_pics[index] = ToolsClass.Exp_Golomb_Coded_Value(buffer, byteOffset, ref bitOffset);
				vps_max_latency_increase_plus1[index] = ToolsClass.Exp_Golomb_Coded_Value(buffer, byteOffset, ref bitOffset);
			}

			/// Equal to 0
			vps_max_layer_id = (byte)ToolsClass.ReadBits(buffer, byteOffset, ref bitOffset, 6);
			// This is the last field read; the layer set data after it is not parsed.
			vps_num_layer_sets_minus1 = (int)ToolsClass.Exp_Golomb_Coded_Value(buffer, byteOffset, ref bitOffset);
		}

		#endregion
	}
}
