/*
 * Reads an H.265 picture parameter set and its scaling list data from a byte buffer, taking fields
 * in bitstream order. Every reader shares the ref bitOffset, so each read starts where the
 * previous one stopped. The order of reads must therefore match the syntax exactly, because one
 * misplaced read shifts every later field. Optional fields are read only when a flag read earlier
 * says they are present, and otherwise keep their previous values. Tile counts are checked against
 * the bits left in the buffer before any array is sized from them.
 */
namespace Peldatro.AudioVideoFormats.H265
{
	using VideoSource;
	using System;

	/// 7.3.2.3 Picture parameter set RBSP syntax
	public class H265PicParameterSet : H265NalUnit
	{

		#region Public 7.3.2.3
		public double pps_pic_parameter_set_id;
		public double pps_seq_parameter_set_id;
		public bool dependent_slice_segments_enabled_flag;
		public bool output_flag_present_flag;
		public byte num_extra_slice_header_bits;
		public bool sign_data_hiding_enabled_flag;
		public bool cabac_init_present_flag;
		public double num_ref_idx_l0_default_active_minus1;
		public double num_ref_idx_l1_default_active_minus1;
		public double init_qp_minus26;
		public bool constrained_intra_pred_flag;
		public bool transform_skip_enabled_flag;
		public bool cu_qp_delta_enabled_flag;
		public double diff_cu_qp_delta_depth;
		public double pps_cb_qp_offset;
		public double pps_cr_qp_offset;
		public bool pps_slice_chroma_qp_offsets_present_flag;
		public bool weighted_pred_flag;
		public bool weighted_bipred_flag;
		public bool transquant_bypass_enabled_flag;
		public bool tiles_enabled_flag;
		public bool entropy_coding_sync_enabled_flag;
		public int num_tile_columns_minus1;
		public int num_tile_rows_minus1;
		public bool uniform_spacing_flag;
		public double[] column_width_minus1;
		public double[] row_height_minus1;
		public bool loop_filter_across_tiles_enabled_flag;
		public bool pps_loop_filter_across_slices_enabled_flag;
		public bool deblocking_filter_control_present_flag;
		public bool deblocking_filter_override_enabled_flag;
		public bool pps_deblocking_filter_disabled_flag;
		public double pps_beta_offset_div2;
		public double pps_tc_offset_div2;
		public bool pps_scaling_list_data_present_flag;
		public bool lists_modification_present_flag;
		public double log2_parallel_merge_level_minus2;
		public bool slice_segment_header_extension_present_flag;
		public bool pps_extension_flag;
		public bool pps_extension_data_flag;
		#endregion

		/// 7.3.2.3 Picture parameter set RBSP syntax
		public H265PicParameterSet(byte[] buffer) : base(buffer) { }

		public override void Parse(byte[] buffer, int byteOffset, ref int bitOffset, int dataLength)
		{
			// The base parse runs first, so the fields below start at the bit position it leaves
			// behind.
			base.Parse(buffer, byteOffset, ref bitOffset, dataLength);
			pps_pic_parameter_set_id = ToolsClass.Exp_Golomb_Coded_Value(buffer, byteOffset, ref bitOffset);
			pps_seq_parameter_set_id = ToolsClass.Exp_Golomb_Coded_Value(buffer, byteOffset, ref bitOffset);
			dependent_slice_segments_enabled_flag = (byte)ToolsClass.ReadBits(buffer, byteOffset, ref bitOffset, 1) == 1;
			output_flag_present_flag = (byte)ToolsClass.ReadBits(buffer, byteOffset, ref bitOffset, 1) == 1;
			num_extra_slice_header_bits = (byte)ToolsClass.ReadBits(buffer, byteOffset, ref bitOffset, 3);
			sign_data_hiding_enabled_flag = (byte)ToolsClass.ReadBits(buffer, byteOffset, ref bitOffset, 1) == 1;
			cabac_init_present_flag = (byte)ToolsClass.ReadBits(buffer, byteOffset, ref bitOffset, 1) == 1;
			num_ref_idx_l0_default_active_minus1 = ToolsClass.Exp_Golomb_Coded_Value(buffer, byteOffset, ref bitOffset);
			num_ref_idx_l1_default_active_minus1 = ToolsClass.Exp_Golomb_Coded_Value(buffer, byteOffset, ref bitOffset);
			// This is a signed read. init_qp_minus26, the chroma offsets and the deblocking
			// offsets can be negative, unlike the unsigned reads around them.
			init_qp_minus26 = ToolsClass.Exp_Golomb_Coded_Sign_Value(buffer, byteOffset, ref bitOffset);
			constrained_intra_pred_flag = (byte)ToolsClass.ReadBits(buffer, byteOffset, ref bitOffset, 1) == 1;
			transform_skip_enabled_flag = (byte)ToolsClass.ReadBits(buffer, byteOffset, ref bitOffset, 1) == 1;
			cu_qp_delta_enabled_flag = (byte)ToolsClass.ReadBits(buffer, byteOffset, ref bitOffset, 1) == 1;
			// diff_cu_qp_delta_depth is read only when the delta flag is set; otherwise it keeps
			// its previous value, which is zero on a new instance.
			if (this.cu_qp_delta_enabled_flag)
			{
				this.diff_cu_qp_delta_depth = ToolsClass.Exp_Golomb_Coded_Value(buffer, byteOffset, ref bitOffset);
			}
			this.pps_cb_qp_offset = ToolsClass.Exp_Golomb_Coded_Sign_Value(buffer, byteOffset, ref bitOffset);
			this.pps_cr_qp_offset = ToolsClass.Exp_Golomb_Coded_Sign_Value(buffer, byteOffset, ref bitOffset);
			this.pps_slice_chroma_qp_offsets_present_flag = (byte)ToolsClass.ReadBits(buffer, byteOffset, ref bitOffset, 1) == 1;
			this.weighted_pred_flag = (byte)ToolsClass.ReadBits(buffer, byteOffset, ref bitOffset, 1) == 1;
			this.weighted_bipred_flag = (byte)ToolsClass.ReadBits(buffer, byteOffset, ref bitOffset, 1) == 1;
			this.transquant_bypass_enabled_flag = (byte)ToolsClass.ReadBits(buffer, byteOffset, ref bitOffset, 1) == 1;
			this.tiles_enabled_flag = (byte)ToolsClass.ReadBits(buffer, byteOffset, ref bitOffset, 1) == 1;
			this.entropy_coding_sync_enabled_flag = (byte)ToolsClass.ReadBits(buffer, byteOffset, ref bitOffset, 1) == 1;
			// With tiles disabled, the tile counts stay zero and the width and height arrays stay
			// null.
			if (this.tiles_enabled_flag)
			{
				this.num_tile_columns_minus1 = ReadTileCount(buffer, byteOffset, ref bitOffset);
				this.num_tile_rows_minus1 = ReadTileCount(buffer, byteOffset, ref bitOffset);
				this.uniform_spacing_flag = (byte)ToolsClass.ReadBits(buffer, byteOffset, ref bitOffset, 1) == 1;
				// Explicit sizes are read only for non-uniform spacing; with uniform spacing both
				// arrays are left null.
				if (!this.uniform_spacing_flag)
				{
					// One width is read per count value. For example, num_tile_columns_minus1 = 3
					// reads three widths into indices 0 to 2.
					this.column_width_minus1 = new double[this.num_tile_columns_minus1];
					for (int i = 0; i < this.num_tile_columns_minus1; i++)
					{
						this.column_width_minus1[i] = ToolsClass.Exp_Golomb_Coded_Value(buffer, byteOffset, ref bitOffset);
					}
					this.row_height_minus1 = new double[num_tile_rows_minus1];
					for (int i = 0; i < this.num_tile_rows_minus1; i++)
					{
						this.row_height_minus1[i] = ToolsClass.Exp_Golomb_Coded_Value(buffer, byteOffset, ref bitOffset);
					}
				}
				this.loop_filter_across_tiles_enabled_flag = (byte)ToolsClass.ReadBits(buffer, byteOffset, ref bitOffset, 1) == 1;
			}
			this.pps_loop_filter_across_slices_enabled_flag = (byte)ToolsClass.ReadBits(buffer, byteOffset, ref bitOffset, 1) == 1;
			this.deblocking_filter_control_present_flag = (byte)ToolsClass.ReadBits(buffer, byteOffset, ref bitOffset, 1) == 1;
			if (this.deblocking_filter_control_present_flag)
			{
				this.deblocking_filter_override_enabled_flag = (byte)ToolsClass.ReadBits(buffer, byteOffset, ref bitOffset, 1) == 1;
				this.pps_deblocking_filter_disabled_flag = (byte)ToolsClass.ReadBits(buffer, byteOffset, ref bitOffset, 1) == 1;
				if (!this.pps_deblocking_filter_disabled_flag)
				{
					this.pps_beta_offset_div2 = ToolsClass.Exp_Golomb_Coded_Sign_Value(buffer, byteOffset, ref bitOffset);
					this.pps_tc_offset_div2 = ToolsClass.Exp_Golomb_Coded_Sign_Value(buffer, byteOffset, ref bitOffset);
				}
			}
			this.pps_scaling_list_data_present_flag = (byte)ToolsClass.ReadBits(buffer, byteOffset, ref bitOffset, 1) == 1;
		}

		/// Each listed tile size takes at least one bit, so a count cannot exceed the bits left in the buffer
		private static int ReadTileCount(byte[] buffer, int byteOffset, ref int bitOffset)
		{
			double value = ToolsClass.Exp_Golomb_Coded_Value(buffer, byteOffset, ref bitOffset);
			// The limit is computed as long so that buffer length times 8 cannot overflow int. The
			// clamp to zero keeps a bit offset past the end from giving a negative limit. Example:
			// a 20-byte buffer with byteOffset 4 and bitOffset 30 leaves 16 * 8 - 30 = 98 bits, so
			// a count of 120 throws.
			long remainingBits = Math.Max(0L, (long)(buffer.Length - byteOffset) * 8 - bitOffset);
			// The range test is negated so that a NaN value, which fails both comparisons, is also
			// rejected.
			if (!(value >= 0 && value <= remainingBits))
			{
				throw new ArgumentOutOfRangeException("buffer");
			}
			return (int)value;
		}
	}

	/// 7.3.4 Scaling list data syntax
	public class ScalingListData
	{
		/// <summary>
		/// Indexed [sizeId, matrixId]. Every row is allocated with six columns, but sizeId 3 only
		/// fills columns 0 and 1.
		/// </summary>
		public bool[,] scaling_list_pred_mode_flag;
		public double[,] scaling_list_pred_matrix_id_delta;
		/// <summary>
		/// Indexed [sizeId - 2, matrixId], so only rows 0 and 1 are ever written, for sizeIds 2 and
		/// 3.
		/// </summary>
		public int[,] scaling_list_dc_coef_minus8;
		/// <summary>
		/// Holds only the most recent delta; each loop pass overwrites it before adding it into
		/// nextCoef.
		/// </summary>
		private int scaling_list_delta_coef;
		/// <summary>
		/// Indexed [sizeId, matrixId, coefficient]. Entries for matrices whose mode flag is clear
		/// stay zero.
		/// </summary>
		public int[,,] ScalingList;

		/// 7.3.4 Scaling list data syntax
		public ScalingListData(byte[] buffer, int byteOffset, ref int bitOffset, int dataLength)
		{
			// Parsing happens in the constructor, so the caller's bitOffset ends up just past the
			// scaling list data.
			Parse(buffer, byteOffset, ref bitOffset, dataLength);
		}

		public void Parse(byte[] buffer, int byteOffset, ref int bitOffset, int dataLength)
		{
			// The arrays are reallocated on each call, so a second Parse discards earlier results.
			this.scaling_list_pred_mode_flag = new bool[4, 6];
			this.scaling_list_pred_matrix_id_delta = new double[4, 6];
			this.scaling_list_dc_coef_minus8 = new int[4, 6];
			this.ScalingList = new int[4, 6, 64];
			for (int i = 0; i < 4; i++)
			{
				for (int l = 0; l < (i == 3 ? 2 : 6); l++)
				{
					this.scaling_list_pred_mode_flag[i, l] = (byte)ToolsClass.ReadBits(buffer, byteOffset, ref bitOffset, 1) == 1;
					// A clear flag means only a matrix id delta follows and no coefficients are
					// read.
					if (!this.scaling_list_pred_mode_flag[i, l])
					{
						this.scaling_list_pred_matrix_id_delta[i, l] = ToolsClass.Exp_Golomb_Coded_Value(buffer, byteOffset, ref bitOffset);
					}
					else
					{
						int nextCoef = 8;
						// Shift binds looser than addition, so this is 1 << (4 + 2i). That gives
						// 16 coefficients for sizeId 0 and 64 for sizeId 1, while 256 and 1024 are
						// capped to 64 for sizeIds 2 and 3.
						int coefNum = Math.Min(64, 1 << 4 + (i << 1));
						// The larger sizes carry a separate DC value, and nextCoef starts from
						// that value plus 8 instead of 8.
						if (i > 1)
						{
							this.scaling_list_dc_coef_minus8[i - 2, l] = (int)ToolsClass.Exp_Golomb_Coded_Sign_Value(buffer, byteOffset, ref bitOffset);
							nextCoef = this.scaling_list_dc_coef_minus8[i - 2, l] + 8;
						}
						for (int c = 0; c < coefNum; c++)
						{
							this.scaling_list_delta_coef = (int)ToolsClass.Exp_Golomb_Coded_Sign_Value(buffer, byteOffset, ref bitOffset);
							// Adding 256 before the modulo keeps a small negative sum in range.
							// For example, nextCoef 8 with delta -10 gives (8 - 10 + 256) % 256 =
							// 254.
							nextCoef = (nextCoef + this.scaling_list_delta_coef + 256) % 256;
							if (c < this.ScalingList.GetLength(2))
							{
								this.ScalingList[i, l, c] = nextCoef;
							}
						}
					}
				}
			}
		}
	}
}
