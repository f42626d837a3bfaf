/*
 * Parses an H.265 sequence parameter set from a buffer that starts at its NAL header. The base
 * constructor unescapes the buffer and calls this Parse, which reads the header and then each
 * field in bitstream order. Every read depends on the bit position the previous one left. Along
 * the way it derives the cropped picture size, CbsCtbsSize and the slice segment address width
 * that H265SliceSegmentHeader needs. Parsing stops after num_short_term_ref_pic_sets.
 */
using System;
using VideoSource;

namespace Peldatro.AudioVideoFormats.H265
{
	public class H265SeqParameterSet : H265NalUnit
	{
		#region [  Properties  ]

		public byte sps_video_parameter_set_id;
		public byte sps_max_sub_layers_minus1;
		public bool sps_temporal_id_nesting_flag;
		public byte sps_seq_parameter_set_id;

		public byte chroma_format_idc;
		public bool separate_colour_plane_flag;
		public Int32 pic_width_in_luma_samples;
		public Int32 pic_height_in_luma_samples;
		public int PicWidth { get; private set; }
		public int PicHeight { get; private set; }
		public CbsCtbsSize CbsCtbsSize { get; private set; }
		public int SliceSegmentAddressLength { get; private set; }
		public bool conformance_window_flag;
		public double conf_win_left_offset;
		public double conf_win_right_offset;
		public double conf_win_top_offset;
		public double conf_win_bottom_offset;

		public double bit_depth_luma_minus8;
		public double bit_depth_chroma_minus8;
		public double log2_max_pic_order_cnt_lsb_minus4;
		public bool sps_sub_layer_ordering_info_present_flag;

		public double[] sps_max_dec_pic_buffering_minus1 = null;
		public double[] sps_max_num_reorder_pics = null;
		public double[] sps_max_latency_increase_plus1 = null;

		public int log2_min_luma_coding_block_size_minus3;
		public int log2_diff_max_min_luma_coding_block_size;
		public Int32 log2_min_transform_block_size_minus2;
		public double log2_diff_max_min_transform_block_size;
		public double max_transform_hierarchy_depth_inter;
		public double max_transform_hierarchy_depth_intra;
		public bool scaling_list_enabled_flag;
		public bool sps_scaling_list_data_present_flag;
		public ScalingListData ScalingListData { get; private set; }

		public bool amp_enabled_flag;
		public bool sample_adaptive_offset_enabled_flag;
		public bool pcm_enabled_flag;
		public double pcm_sample_bit_depth_luma_minus1;
		public double pcm_sample_bit_depth_chroma_minus1;
		public double log2_min_pcm_luma_coding_block_size_minus3;
		public double log2_diff_max_min_pcm_luma_coding_block_size;
		public bool pcm_loop_filter_disabled_flag;

		public double num_short_term_ref_pic_sets;

		private ProfileTierLevel profileTierLevel;

		#endregion

		#region [  Constructors  ]

		/// <summary>
		/// Parse runs inside the base constructor, before this empty body. Field initializers such
		/// as the null arrays have already run by then, so the values Parse assigns are kept.
		/// </summary>
		public H265SeqParameterSet(byte[] buffer) : base(buffer)
		{
		}

		#endregion

		#region [  Methods  ]

		public override void Parse(byte[] buffer, int byteOffset, ref int bitOffset, Int32 dataLength)
		{
			base.Parse(buffer, byteOffset, ref bitOffset, dataLength);

			/// Equal to 0.
			sps_video_parameter_set_id = (byte)ToolsClass.ReadBits(buffer, byteOffset, ref bitOffset, 4);

			/// Equal to 0
			sps_max_sub_layers_minus1 = (byte)ToolsClass.ReadBits(buffer, byteOffset, ref bitOffset, 3);
			sps_temporal_id_nesting_flag = (byte)ToolsClass.ReadBits(buffer, byteOffset, ref bitOffset, 1) == 1;

			// ProfileTierLevel consumes its bits through the shared bitOffset, and its result is
			// kept only in the private field.
			profileTierLevel = new ProfileTierLevel(true, sps_max_sub_layers_minus1, buffer, byteOffset, ref bitOffset, dataLength);

			// Exp-Golomb fields go through ToolsClass.Exp_Golomb_Coded_Value and fixed-width ones
			// through ReadBits, and both advance bitOffset.
			sps_seq_parameter_set_id = (byte)ToolsClass.Exp_Golomb_Coded_Value(buffer, byteOffset, ref bitOffset);

			/// u(v) :2:4:0 sampling structure  Monochrome
			chroma_format_idc = (byte)ToolsClass.Exp_Golomb_Coded_Value(buffer, byteOffset, ref bitOffset);
			// separate_colour_plane_flag is present only for chroma_format_idc 3; otherwise it
			// stays false.
			if (chroma_format_idc == 3)
			{
				separate_colour_plane_flag = (byte)ToolsClass.ReadBits(buffer, byteOffset, ref bitOffset, 1) == 1;
			}

			pic_width_in_luma_samples = (int)ToolsClass.Exp_Golomb_Coded_Value(buffer, byteOffset, ref bitOffset);
			pic_height_in_luma_samples = (int)ToolsClass.Exp_Golomb_Coded_Value(buffer, byteOffset, ref bitOffset);

			conformance_window_flag = (byte)ToolsClass.ReadBits(buffer, byteOffset, ref bitOffset, 1) == 1;
			// Without the conformance window all four offsets stay 0, and the cropped size equals
			// the coded size.
			if (conformance_window_flag)
			{
				conf_win_left_offset = ToolsClass.Exp_Golomb_Coded_Value(buffer, byteOffset, ref bitOffset);
				conf_win_right_offset = ToolsClass.Exp_Golomb_Coded_Value(buffer, byteOffset, ref bitOffset);
				conf_win_top_offset = ToolsClass.Exp_Golomb_Coded_Value(buffer, byteOffset, ref bitOffset);
				conf_win_bottom_offset = ToolsClass.Exp_Golomb_Coded_Value(buffer, byteOffset, ref bitOffset);
			}
			int SubWidthC = 2;
			int SubHeightC = 2;
			// SubWidthC and SubHeightC are fixed at 2, so each offset unit removes two luma
			// samples. For example, a 1920x1088 coded picture with conf_win_bottom_offset 4 gives
			// width 1920 - 1 - 0 + 1 = 1920 and height 1088 - 9 - 0 + 1 = 1080.
			this.PicWidth = pic_width_in_luma_samples - (int)(SubWidthC * conf_win_right_offset + 1) - (int)(SubWidthC * conf_win_left_offset) + 1;
			this.PicHeight = pic_height_in_luma_samples - (int)(SubHeightC * conf_win_bottom_offset + 1) - (int)(SubHeightC * conf_win_top_offset) + 1;

			bit_depth_luma_minus8 = ToolsClass.Exp_Golomb_Coded_Value(buffer, byteOffset, ref bitOffset);
			bit_depth_chroma_minus8 = ToolsClass.Exp_Golomb_Coded_Value(buffer, byteOffset, ref bitOffset);
			log2_max_pic_order_cnt_lsb_minus4 = ToolsClass.Exp_Golomb_Coded_Value(buffer, byteOffset, ref bitOffset);

			sps_sub_layer_ordering_info_present_flag = (byte)ToolsClass.ReadBits(buffer, byteOffset, ref bitOffset, 1) == 1;

			sps_max_dec_pic_buffering_minus1 = new double[sps_max_sub_layers_minus1 + 1];
			sps_max_num_reorder_pics = new double[sps_max_sub_layers_minus1 + 1];
			sps_max_latency_increase_plus1 = new double[sps_max_sub_layers_minus1 + 1];

			// With the ordering flag clear, only the last sub-layer's entry is read. For example,
			// sps_max_sub_layers_minus1 2 fills index 2 and leaves indices 0 and 1 at 0.0.
			int index = sps_sub_layer_ordering_info_present_flag ? 0 : sps_max_sub_layers_minus1;
			for (; index <= sps_max_sub_layers_minus1; index++)
			{
				sps_max_dec_pic_buffering_minus1[index] = ToolsClass.Exp_Golomb_Coded_Value(buffer, byteOffset, ref bitOffset);
				sps_max_num_reorder_pics[index] = ToolsClass.Exp_Golomb_Coded_Value(buffer, byteOffset, ref bitOffset);
				sps_max_latency_increase_plus1[index] = ToolsClass.Exp_Golomb_Coded_Value(buffer, byteOffset, ref bitOffset);
			}

			log2_min_luma_coding_block_size_minus3 = (int)ToolsClass.Exp_Golomb_Coded_Value(buffer, byteOffset, ref bitOffset);
			log2_diff_max_min_luma_coding_block_size = (int)ToolsClass.Exp_Golomb_Coded_Value(buffer, byteOffset, ref bitOffset);

			log2_min_transform_block_size_minus2 = (int)ToolsClass.Exp_Golomb_Coded_Value(buffer, byteOffset, ref bitOffset);
			log2_diff_max_min_transform_block_size = ToolsClass.Exp_Golomb_Coded_Value(buffer, byteOffset, ref bitOffset);

			// Built as soon as both luma block size fields are read, because the address width
			// depends on the CTB count. For example, 510 CTBs give ceil(log2 510) = 9 bits, and a
			// single CTB gives 0 bits.
			this.CbsCtbsSize = new CbsCtbsSize(log2_min_luma_coding_block_size_minus3, log2_diff_max_min_luma_coding_block_size, pic_width_in_luma_samples, pic_height_in_luma_samples);
			this.SliceSegmentAddressLength = (int)Math.Ceiling(Math.Log(this.CbsCtbsSize.PicSizeInCtbsY, 2));

			max_transform_hierarchy_depth_inter = ToolsClass.Exp_Golomb_Coded_Value(buffer, byteOffset, ref bitOffset);
			max_transform_hierarchy_depth_intra = ToolsClass.Exp_Golomb_Coded_Value(buffer, byteOffset, ref bitOffset);

			scaling_list_enabled_flag = (byte)ToolsClass.ReadBits(buffer, byteOffset, ref bitOffset, 1) == 1;
			// Scaling list data is read only when both flags are set; otherwise ScalingListData
			// stays null.
			if (scaling_list_enabled_flag)
			{
				sps_scaling_list_data_present_flag = (byte)ToolsClass.ReadBits(buffer, byteOffset, ref bitOffset, 1) == 1;
				if (sps_scaling_list_data_present_flag)
				{
					ScalingListData = new ScalingListData(buffer, byteOffset, ref bitOffset, dataLength);
				}
			}

			amp_enabled_flag = (byte)ToolsClass.ReadBits(buffer, byteOffset, ref bitOffset, 1) == 1;
			sample_adaptive_offset_enabled_flag = (byte)ToolsClass.ReadBits(buffer, byteOffset, ref bitOffset, 1) == 1;
			pcm_enabled_flag = (byte)ToolsClass.ReadBits(buffer, byteOffset, ref bitOffset, 1) == 1;
			// PCM fields are read only when PCM is enabled. The two bit depths are four-bit fixed
			// fields and the block sizes are Exp-Golomb.
			if (pcm_enabled_flag)
			{
				pcm_sample_bit_depth_luma_minus1 = (byte)ToolsClass.ReadBits(buffer, byteOffset, ref bitOffset, 4);
				pcm_sample_bit_depth_chroma_minus1 = (byte)ToolsClass.ReadBits(buffer, byteOffset, ref bitOffset, 4);

				log2_min_pcm_luma_coding_block_size_minus3 = ToolsClass.Exp_Golomb_Coded_Value(buffer, byteOffset, ref bitOffset);
				log2_diff_max_min_pcm_luma_coding_block_size = ToolsClass.Exp_Golomb_Coded_Value(buffer, byteOffset, ref bitOffset);
				pcm_loop_filter_disabled_flag = (byte)ToolsClass.ReadBits(buffer, byteOffset, ref bitOffset, 1) == 1;
			}

			num_short_term_ref_pic_sets = ToolsClass.Exp_Golomb_Coded_Value(buffer, byteOffset, ref bitOffset);
		}

		#endregion
	}
}
