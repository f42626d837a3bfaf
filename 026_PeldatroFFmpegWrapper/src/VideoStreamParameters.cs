/*
 * Holds H.264 sequence-parameter, VUI and HRD fields and MPEG-4 video-object-layer and plane
 * fields, and derives picture size, frame rate and display labels from them. The H.264 classes
 * have no parsing code of their own; their properties compute picture size from macroblock counts
 * and crop offsets, and map coded indices to names or sample-aspect ratios. MPEG4StreamParameter
 * joins a layer and a plane. MPEG4VideoObjectLayer.Parse reads the layer header bit by bit and
 * records how many bits the time-increment resolution needs. MPEG4VideoObjectPlane.Parse needs
 * that count, so a layer must be parsed and attached to the stream parameter before any plane is
 * parsed.
 */
using System;
using System.Text;
using System.Collections;
using VideoSource;
using log4net;

namespace Peldatro.FFmpegWrapper
{
    #region VideoStreamParameters
    /// <summary>
    /// Resolution, profile_name and aspect_ratio_idc_name read the public fields on every access
    /// and cache nothing; Resolution truncates the double fields to int before doing arithmetic.
    /// </summary>
    public class H264SeqParameter
    {
        public int profile_idc;
        public byte constraint_set0_flag;
        public byte constraint_set1_flag;
        public byte constraint_set2_flag;
        public byte constraint_set3_flag;
        public byte constraint_set4_flag;
        public byte constraint_set5_flag;
        public int reserved_zero_2bits;
        public byte level_idc;
        public double seq_parameter_set_id;
        /// <summary>
        /// Defaults to 1, so until this field is set Resolution uses the two-sample chroma crop
        /// units rather than the one-sample units used for chroma_format_idc 0.
        /// </summary>
        public double chroma_format_idc = 1;
        public byte separate_colour_plane_flag;
        public double bit_depth_luma_minus8;
        public double bit_depth_chroma_minus8;
        public byte qpprime_y_zero_transform_bypass_flag;
        public byte seq_scaling_matrix_present_flag;
        public byte[] seq_scaling_list_present_flag;
        public double log2_max_frame_num_minus4;
        public double pic_order_cnt_type;
        public double log2_max_pic_order_cnt_lsb_minus4;
        public byte delta_pic_order_always_zero_flag;
        public double offset_for_non_ref_pic;
        public double offset_for_top_to_bottom_field;
        public double num_ref_frames_in_pic_order_cnt_cycle;
        public double[] offset_for_ref_frame;
        public double num_ref_frames;
        public byte gaps_in_frame_num_value_allowed_flag;
        public double pic_width_in_mbs_minus1;
        public double pic_height_in_map_units_minus1;
        public byte frame_mbs_only_flag;
        public byte mb_adaptive_frame_field_flag;
        public byte direct_8x8_inference_flag;
        public byte frame_cropping_flag;
        public double frame_crop_left_offset;
        public double frame_crop_right_offset;
        public double frame_crop_top_offset;
        public double frame_crop_bottom_offset;
        public byte vui_parameters_present_flag;
        public H264VuiParameters vui_parameters;

        /// <summary>
        /// Maps profile_idc to a label with one space on each side, e.g. 100 gives " (high) "; any
        /// value not listed, including 0 on an unfilled object, gives " (unknown) ".
        /// </summary>
        public string profile_name
        {
            get
            {
                switch (profile_idc)
                {
                    case 66:
                        return " (baseline) ";
                    case 77:
                        return " (main) ";
                    case 88:
                        return " (extended) ";
                    case 100:
                        return " (high) ";
                    case 110:
                        return " (high 10) ";
                    case 122:
                        return " (high 4:2:2) ";
                    case 244:
                        return " (high 4:4:4 predictive) ";
                    default:
                        return " (unknown) ";
                }
            }
        }

        /// <summary>
        /// Reads vui_parameters.aspect_ratio_idc, so vui_parameters must be assigned or the getter
        /// throws NullReferenceException. Values 1 to 16 give the same ratios that
        /// H264VuiParameters.sar_width and sar_height return as numbers.
        /// </summary>
        public string aspect_ratio_idc_name
        {
            get
            {
                switch (vui_parameters.aspect_ratio_idc)
                {
                    case 0:
                        return "unspecified";
                    case 1:
                        return "1:1 (square)";
                    case 2:
                        return "12:11";
                    case 3:
                        return "10:11";
                    case 4:
                        return "16:11";
                    case 5:
                        return "40:33";
                    case 6:
                        return "24:11";
                    case 7:
                        return "20:11";
                    case 8:
                        return "32:11";
                    case 9:
                        return "80:33";
                    case 10:
                        return "18:11";
                    case 11:
                        return "15:11";
                    case 12:
                        return "64:33";
                    case 13:
                        return "160:99";
                    case 14:
                        return "4:3";
                    case 15:
                        return "3:2";
                    case 16:
                        return "2:1";
                    case 255:
                        return "Extended_SAR";
                    default:
                        // A byte above 16 and below 255 is labelled as reserved together with its
                        // number, e.g. 20 gives "reserved (20)".
                        if (vui_parameters.aspect_ratio_idc > 16 && vui_parameters.aspect_ratio_idc < 255)
                        {
                            return string.Format("reserved ({0})", vui_parameters.aspect_ratio_idc);
                        }
                        return vui_parameters.aspect_ratio_idc.ToString();
                }
            }
        }

        /// <summary>
        /// Computes the cropped picture size from counts of 16-sample macroblocks, minus the crop
        /// offsets scaled by the crop unit.
        /// </summary>
        public VideoResolution Resolution
        {
            get
            {
                // Returns an empty VideoResolution when either count is 0, which covers an object
                // whose fields were never set; a real picture one macroblock wide or one map unit
                // tall is reported the same way.
                if (pic_width_in_mbs_minus1 == 0 || pic_height_in_map_units_minus1 == 0) { return new VideoResolution(); }
                
                // These subsampling factors are fixed at 2 and are used for every non-zero
                // chroma_format_idc.
                int SubWidthC = 2;
                int SubHeightC = 2;

                int CropUnitX;
                int CropUnitY;
                // Crop offsets count crop units: one sample wide when chroma_format_idc is 0 and
                // two otherwise. The vertical unit is doubled when frame_mbs_only_flag is 0,
                // matching the height term, where each map unit then covers two rows of
                // macroblocks.
                if (chroma_format_idc == 0)
                {
                    CropUnitX = 1;
                    CropUnitY = ( 2 - frame_mbs_only_flag );
                }
                else
                {
                    // Interlaced example: chroma_format_idc 1, frame_mbs_only_flag 0,
                    // pic_height_in_map_units_minus1 33 and crop bottom 2 give CropUnitY 4 and a
                    // height of 34*2*16 - 4*2 = 1088 - 8 = 1080.
                    CropUnitX = SubWidthC;
                    CropUnitY = SubHeightC * ( 2 - frame_mbs_only_flag );
                }

                // The crop offsets of both sides are subtracted. For example, 1920x1080
                // has width 119, height 67, frame_mbs_only 1 and crop bottom 4, giving 120*16 =
                // 1920 and 68*16 - 2*4 = 1088 - 8 = 1080.
                return new VideoResolution(
                    (int)(pic_width_in_mbs_minus1 + 1) * 16 - CropUnitX * ((int)frame_crop_left_offset + (int)frame_crop_right_offset),
                    (int)(pic_height_in_map_units_minus1 + 1) * (2 - frame_mbs_only_flag) * 16 - CropUnitY * ((int)frame_crop_top_offset + (int)frame_crop_bottom_offset));
            }
        }
    }

    /// <summary>
    /// Container for VUI fields; only sar_width and sar_height compute anything, deriving the
    /// sample aspect ratio from aspect_ratio_idc.
    /// </summary>
    public class H264VuiParameters
    {
        public byte aspect_ratio_info_present_flag;
        public byte aspect_ratio_idc;
		/// <summary>
		/// Backing values for sar_width and sar_height. The setters always store here, but the
		/// getters return these only when aspect_ratio_idc is outside 1 to 16.
		/// </summary>
		private short sar_width_value;
		private short sar_height_value;
        public byte overscan_info_present_flag;
        public byte overscan_appropriate_flag;
        public byte video_signal_type_present_flag;
        public byte video_format;
        public byte video_full_range_flag;
        public byte colour_description_present_flag;
        public byte colour_primaries;
        public byte transfer_characteristics;
        public byte matrix_coefficients;
        public byte chroma_loc_info_present_flag;
        public double chroma_sample_loc_type_top_field;
        public double chroma_sample_loc_type_bottom_field;
        public byte timing_info_present_flag;
        public int num_units_in_tick;
        public int time_scale;
        public byte fixed_frame_rate_flag;
        public byte nal_hrd_parameters_present_flag;
        public H264HrdParameters hrd_parameters_nal;
        public byte vcl_hrd_parameters_present_flag;
        public H264HrdParameters hrd_parameters_vcl;
        public byte low_delay_hrd_flag;
        public byte pic_struct_present_flag;
        public byte bitstream_restriction_flag;
        public byte motion_vectors_over_pic_boundaries_flag;
        public double max_bytes_per_pic_denom;
        public double max_bits_per_mb_denom;
        public double log2_max_mv_length_horizontal;
        public double log2_max_mv_length_vertical;
        public double num_reorder_frames;
        public double max_dec_frame_buffering;
		/// <summary>
        /// ширина поля видимости точки
		/// </summary>
		public short sar_width { 
			// Predefined ratios come from aspect_ratio_idc, e.g. 14 gives a width of 4 that pairs
			// with a sar_height of 3. The values 0 and 255, and reserved values, fall back to the
			// stored width, which is 0 until set.
			get {
				switch (aspect_ratio_idc) {
					case 1:  return 1;    case 2:  return 12;	  case 3:  return 10;    case 4:  return 16;    case 5:  return 40;    case 6:  return 24;  
					case 7:  return 20;   case 8:  return 32;	  case 9:  return 80;	   case 10: return 18;	  case 11: return 15;	  case 12: return 64;	 
					case 13: return 160;  case 14: return 4;	  case 15: return 3;	   case 16: return 2;
					default: return sar_width_value;
				}
			}
			set { sar_width_value = value; } 
		}
		/// <summary>
		/// высота поля видимости точки
		/// </summary>
        public short sar_height
        {
            // Mirrors sar_width: idc 1 to 16 give fixed heights, e.g. idc 2 yields 12 and 11
            // across the pair, and every other idc returns what the setter stored.
            get
            {
                switch (aspect_ratio_idc)
                {
                    case 1: return 1; case 2: return 11; case 3: return 11; case 4: return 11; case 5: return 33; case 6: return 11;
                    case 7: return 11; case 8: return 11; case 9: return 33; case 10: return 11; case 11: return 11; case 12: return 33;
                    case 13: return 99; case 14: return 3; case 15: return 2; case 16: return 1;
                    default: return sar_height_value;
				}
			}
			set { sar_height_value = value; }
		}
    }

    /// <summary>
    /// Container for one HRD parameter set; H264VuiParameters holds one instance for NAL and one
    /// for VCL.
    /// </summary>
    public class H264HrdParameters
    {
        public int cpb_cnt_minus1;
        public byte bit_rate_scale;
        public byte cpb_size_scale;
        public double[] bit_rate_value_minus1;
        public double[] cpb_size_value_minus1;
        public double[] cbr_flag;
        public byte initial_cpb_removal_delay_length_minus1;
        public byte cpb_removal_delay_length_minus1;
        public byte dpb_output_delay_length_minus1;
        public byte time_offset_length;
    }

    /// <summary>
    /// Pairs a layer header and a plane header of an MPEG-4 stream; MPEG4VideoObjectPlane.Parse
    /// reads videoObjectLayer through the instance passed to it.
    /// </summary>
    public class MPEG4StreamParameter
    {
        public MPEG4VideoObjectLayer videoObjectLayer;
        public MPEG4VideoObjectPlane videoObjectPlane;
        private VideoSource.VideoResolution resolution;
        /// <summary>
        /// Built from the layer width and height on the first read after videoObjectLayer is set,
        /// then cached, so replacing or reparsing the layer later does not change the value
        /// returned. Returns null while videoObjectLayer is null.
        /// </summary>
        public VideoResolution Resolution
        {
            get
            {
                if (resolution == null && videoObjectLayer != null)
                {
                    resolution = new VideoResolution(
                        videoObjectLayer.video_object_layer_width,
                        videoObjectLayer.video_object_layer_height);
                }
                return resolution;
            }
        }

        /// <summary>
        /// Ticks per second divided by ticks per frame, e.g. a resolution of 30000 and a fixed
        /// increment of 1001 give about 29.97. The resolution is cast through ushort so 16-bit
        /// values above 32767 stay positive. The result is 0 when the layer is missing or no fixed
        /// increment was read.
        /// </summary>
        public float Fps
        {
            get
            {
                return videoObjectLayer == null || videoObjectLayer.fixed_vop_time_increment == 0 ? 0 : (float)(ushort)videoObjectLayer.vop_time_increment_resolution /videoObjectLayer.fixed_vop_time_increment;
            }
        }
    }

    /// <summary>
    /// Parse fills the layer header fields in bitstream order; fields on branches it skips keep
    /// their previous values, which are 0 on a new instance.
    /// </summary>
    public class MPEG4VideoObjectLayer
    {
        /// <summary>
        /// Both arrays start with 64 entries. Parse may shrink them to the number of values read,
        /// and a later Parse on the same instance then reads at most that many.
        /// </summary>
        public byte[] intra_quant_mat = new byte[64];
        public byte[] nonintra_quant_mat = new byte[64];
        public short short_video_header;
        public short random_accessible_vol;
        public short video_object_type_indication;
        public short is_object_layer_identifier;
        public short video_object_layer_verid;
        public short video_object_layer_priority;
        public short aspect_ratio_info;
        public short par_width;
        public short par_height;
        public short vol_control_parameters;
        public short chroma_format;
        public short low_delay;
        public short vbv_parameters;
        public short first_half_bit_rate;
        public short latter_half_bit_rate;
        public short first_half_vbv_buffer_size;
        public short latter_half_vbv_buffer_size;
        public short first_half_vbv_occupancy;
        public short latter_half_vbv_occupancy;
        public MPEG4VideoObjectLayerShapeType video_object_layer_shape;
        public short video_object_layer_shape_extension;
        public short vop_time_increment_resolution;
        public short fixed_vop_rate;
        public short fixed_vop_time_increment;
        public short video_object_layer_width;
        public short video_object_layer_height;
        public short interlaced;
        public short obmc_disable;
        public MPEG4SpriteEnableCodewords sprite_enable;
        public short sprite_width;
        public short sprite_height;
        public short sprite_left_coordinate;
        public short sprite_top_coordinate;
        public short no_of_sprite_warping_points;
        public short sprite_warping_accuracy;
        public short sprite_brightness_change;
        public short low_latency_sprite_enable;
        public short sadct_disable;
        public short not_8_bit;
        public short quant_precision;
        public short bits_per_pixel;
        public short no_gray_quant_update;
        public short composition_method;
        public short linear_composition;
        public short quant_type;
        public short load_intra_quant_mat;
        public short load_nonintra_quant_mat;
        public short load_intra_quant_mat_grayscale;
        /// <summary>
        /// Set from the bit count of vop_time_increment_resolution when the layer is parsed.
        /// MPEG4VideoObjectPlane.Parse uses it as the bit width of vop_time_increment and stops
        /// early while it is below 1.
        /// </summary>
        public short vop_time_increment_resolution_bit_count;

        /// <summary>
        /// byteOffset marks the first header byte in buffer, and bitOffset counts bits from there.
        /// The same bitOffset is passed by ref to every ToolsClass.ReadBits call, so reads and
        /// skips must follow the header layout exactly; one misplaced step shifts every later
        /// field.
        /// </summary>
        public void Parse(byte[] buffer, int byteOffset, MPEG4StreamParameter streamParameter)
        {
            int bitOffset = 0;
            random_accessible_vol = (short)ToolsClass.ReadBits(buffer, byteOffset, ref bitOffset, 1);
            video_object_type_indication = (short)ToolsClass.ReadBits(buffer, byteOffset, ref bitOffset, 8);
            is_object_layer_identifier = (short)ToolsClass.ReadBits(buffer, byteOffset, ref bitOffset, 1);
            // video_object_layer_verid is read only here. When the flag is 0 it keeps its previous
            // value, so on a new instance the later verid != 1 checks treat it as not 1.
            if (is_object_layer_identifier > 0)
            {
                video_object_layer_verid = (short)ToolsClass.ReadBits(buffer, byteOffset, ref bitOffset, 4);
                video_object_layer_priority = (short)ToolsClass.ReadBits(buffer, byteOffset, ref bitOffset, 3);
            }
            aspect_ratio_info = (short)ToolsClass.ReadBits(buffer, byteOffset, ref bitOffset, 4);
            // Only the value 15 is followed by explicit par_width and par_height bytes; any other
            // value leaves both unchanged.
            if (aspect_ratio_info == 15)
            {
                par_width = (short)ToolsClass.ReadBits(buffer, byteOffset, ref bitOffset, 8);
                par_height = (short)ToolsClass.ReadBits(buffer, byteOffset, ref bitOffset, 8);
            }
            vol_control_parameters = (short)ToolsClass.ReadBits(buffer, byteOffset, ref bitOffset, 1);
            if (vol_control_parameters > 0)
            {
                chroma_format = (short)ToolsClass.ReadBits(buffer, byteOffset, ref bitOffset, 2);
                low_delay = (short)ToolsClass.ReadBits(buffer, byteOffset, ref bitOffset, 1);
                vbv_parameters = (short)ToolsClass.ReadBits(buffer, byteOffset, ref bitOffset, 1);
                if (vbv_parameters > 0)
                {
                    first_half_bit_rate = (short)ToolsClass.ReadBits(buffer, byteOffset, ref bitOffset, 15);
                    // Each bitOffset++ steps over one bit that lies between two fields, without
                    // storing it.
                    bitOffset++;
                    latter_half_bit_rate = (short)ToolsClass.ReadBits(buffer, byteOffset, ref bitOffset, 15);
                    bitOffset++;
                    first_half_vbv_buffer_size = (short)ToolsClass.ReadBits(buffer, byteOffset, ref bitOffset, 15);
                    bitOffset++;
                    // The last 3 bits of the buffer size are followed directly by the 11 occupancy
                    // bits, with no skipped bit between them.
                    latter_half_vbv_buffer_size = (short)ToolsClass.ReadBits(buffer, byteOffset, ref bitOffset, 3);
                    first_half_vbv_occupancy = (short)ToolsClass.ReadBits(buffer, byteOffset, ref bitOffset, 11);
                    bitOffset++;
                    latter_half_vbv_occupancy = (short)ToolsClass.ReadBits(buffer, byteOffset, ref bitOffset, 15);
                    bitOffset++;
                }
            }
            // The 2-bit value becomes the enum through its decimal string; Enum.Parse accepts a
            // numeric string even when no enum member has that value.
            video_object_layer_shape = (MPEG4VideoObjectLayerShapeType)Enum.Parse(typeof(MPEG4VideoObjectLayerShapeType),
                ToolsClass.ReadBits(buffer, byteOffset, ref bitOffset, 2).ToString());
            if (video_object_layer_shape == MPEG4VideoObjectLayerShapeType.Grayscale && video_object_layer_verid != 1)
            {
                video_object_layer_shape_extension = (short)ToolsClass.ReadBits(buffer, byteOffset, ref bitOffset, 4);
            }
            bitOffset++;
            vop_time_increment_resolution = (short)ToolsClass.ReadBits(buffer, byteOffset, ref bitOffset, 16);
            vop_time_increment_resolution_bit_count = 0;
            // Counts the significant bits of the resolution read as an unsigned 16-bit value, e.g.
            // 30 (binary 11110) gives 5 and 0 gives 0.
            while (((ushort)vop_time_increment_resolution >> vop_time_increment_resolution_bit_count) > 0) { vop_time_increment_resolution_bit_count++; }
            bitOffset++;
            fixed_vop_rate = (short)ToolsClass.ReadBits(buffer, byteOffset, ref bitOffset, 1);
            if (fixed_vop_rate > 0)
            {
                // Finds the highest set bit among the 16 bits from BitConverter.GetBytes to size
                // fixed_vop_time_increment, which gives the same width as the count above. For
                // example, 30 reads 5 bits, while 0 leaves i at -1 and requests 0 bits.
                BitArray bitArray = new BitArray(BitConverter.GetBytes(vop_time_increment_resolution));
                int i = bitArray.Length - 1;
                for (; i > -1; i--) { if (bitArray[i]) { break; } }
                fixed_vop_time_increment = (short)ToolsClass.ReadBits(buffer, byteOffset, ref bitOffset, i + 1);
            }
            // A BinaryOnly shape skips the rest of the header, so the dimension, sprite and
            // quantizer fields keep their previous values.
            if (video_object_layer_shape != MPEG4VideoObjectLayerShapeType.BinaryOnly)
            {
                // Width and height are read only when the shape value is 0; for other shapes the
                // earlier dimensions stay, and MPEG4StreamParameter.Resolution would use them.
                if ((short)video_object_layer_shape == 0)
                {
                    bitOffset++;
                    video_object_layer_width = (short)ToolsClass.ReadBits(buffer, byteOffset, ref bitOffset, 13);
                    bitOffset++;
                    video_object_layer_height = (short)ToolsClass.ReadBits(buffer, byteOffset, ref bitOffset, 13);
                    bitOffset++;
                }
                interlaced = (short)ToolsClass.ReadBits(buffer, byteOffset, ref bitOffset, 1);
                obmc_disable = (short)ToolsClass.ReadBits(buffer, byteOffset, ref bitOffset, 1);
                // Sprite mode is 1 bit when verid is 1 and 2 bits otherwise, converted to the enum
                // the same way as the shape.
                sprite_enable = (MPEG4SpriteEnableCodewords)Enum.Parse(typeof(MPEG4SpriteEnableCodewords),
                    ToolsClass.ReadBits(buffer, byteOffset, ref bitOffset, video_object_layer_verid == 1 ? 1 : 2).ToString());
                // Static and GMC both read the warping points, accuracy and brightness change;
                // only Static also reads the sprite size, position and low-latency flag.
                if (sprite_enable == MPEG4SpriteEnableCodewords.Static || sprite_enable == MPEG4SpriteEnableCodewords.GMC)
                {
                    if (sprite_enable != MPEG4SpriteEnableCodewords.GMC)
                    {
                        sprite_width = (short)ToolsClass.ReadBits(buffer, byteOffset, ref bitOffset, 13);
                        bitOffset++;
                        sprite_height = (short)ToolsClass.ReadBits(buffer, byteOffset, ref bitOffset, 13);
                        bitOffset++;
                        sprite_left_coordinate = (short)ToolsClass.ReadBits(buffer, byteOffset, ref bitOffset, 13);
                        bitOffset++;
                        sprite_top_coordinate = (short)ToolsClass.ReadBits(buffer, byteOffset, ref bitOffset, 13);
                        bitOffset++;
                    }
                    no_of_sprite_warping_points = (short)ToolsClass.ReadBits(buffer, byteOffset, ref bitOffset, 6);
                    sprite_warping_accuracy = (short)ToolsClass.ReadBits(buffer, byteOffset, ref bitOffset, 2);
                    sprite_brightness_change = (short)ToolsClass.ReadBits(buffer, byteOffset, ref bitOffset, 1);
                    if (sprite_enable != MPEG4SpriteEnableCodewords.GMC)
                    {
                        low_latency_sprite_enable = (short)ToolsClass.ReadBits(buffer, byteOffset, ref bitOffset, 1);
                    }
                }
                // sadct_disable is read only for a non-zero shape value when verid is not 1.
                if (video_object_layer_verid != 1 && (short)video_object_layer_shape != 0)
                {
                    sadct_disable = (short)ToolsClass.ReadBits(buffer, byteOffset, ref bitOffset, 1);
                }
                not_8_bit = (short)ToolsClass.ReadBits(buffer, byteOffset, ref bitOffset, 1);
                if (not_8_bit > 0)
                {
                    quant_precision = (short)ToolsClass.ReadBits(buffer, byteOffset, ref bitOffset, 4);
                    bits_per_pixel = (short)ToolsClass.ReadBits(buffer, byteOffset, ref bitOffset, 4);
                }
                if (video_object_layer_shape == MPEG4VideoObjectLayerShapeType.Grayscale)
                {
                    no_gray_quant_update = (short)ToolsClass.ReadBits(buffer, byteOffset, ref bitOffset, 1);
                    composition_method = (short)ToolsClass.ReadBits(buffer, byteOffset, ref bitOffset, 1);
                    linear_composition = (short)ToolsClass.ReadBits(buffer, byteOffset, ref bitOffset, 1);
                }
                quant_type = (short)ToolsClass.ReadBits(buffer, byteOffset, ref bitOffset, 1);
                // The intra matrix can be loaded only when quant_type is set, while the non-intra
                // flag further down is read in either case.
                if (quant_type > 0)
                {
                    load_intra_quant_mat = (short)ToolsClass.ReadBits(buffer, byteOffset, ref bitOffset, 1);
                    if (load_intra_quant_mat > 0)
                    {
                        // Reads up to the array's length in 8-bit entries, stopping at a 0 value,
                        // and the 0 itself is consumed. The array is then cut to the entries read:
                        // 10 values followed by 0 leave 10 entries, while a leading 0 leaves the
                        // array at its earlier length and contents.
                        int count = 0;
                        while (count < intra_quant_mat.Length)
                        {
                            short quantValue = (short)ToolsClass.ReadBits(buffer, byteOffset, ref bitOffset, 8);
                            if (quantValue == 0) { break; }
                            intra_quant_mat[count] = (byte)quantValue;
                            count++;
                        }
                        if (count > 0)
                        {
                            Array.Resize(ref intra_quant_mat, count);
                        }
                    }
                }
                load_nonintra_quant_mat = (short)ToolsClass.ReadBits(buffer, byteOffset, ref bitOffset, 1);
                if (load_nonintra_quant_mat > 0)
                {
                    // Same rule as the intra loop; i holds the number of entries read once the for
                    // loop ends.
                    int i = 0;
                    for (; i < nonintra_quant_mat.Length; i++)
                    {
                        short quantValue = (short)ToolsClass.ReadBits(buffer, byteOffset, ref bitOffset, 8);
                        if (quantValue == 0) { break; }
                        nonintra_quant_mat[i] = (byte)quantValue;
                    }
                    if (i > 0)
                    {
                        Array.Resize(ref nonintra_quant_mat, i);
                    }
                }
            }
        }
    }

    /// <summary>
    /// Parse fills only vop_coding_type, vop_time_increment and vop_coded; the other fields keep
    /// whatever values they already had.
    /// </summary>
    public class MPEG4VideoObjectPlane
    {
        public short vop_coding_type;
        public short vop_time_increment;
        public short vop_coded;
        public short vop_id;
        public short vop_id_for_prediction_indication;
        public short vop_id_for_prediction;
        public short vop_rounding_type;
        public short vop_reduced_resolution;
        public short vop_width;
        public short vop_height;
        public short vop_horizontal_mc_spatial_ref;
        public short vop_vertical_mc_spatial_ref;
        public short background_composition;
        public short change_conv_ratio_disable;
        public short vop_constant_alpha;
        public short vop_constant_alpha_value;
        public short intra_dc_vlc_thr;
        public short top_field_first;
        public short alternate_vertical_scan_flag;
        public short vop_quant;

        /// <summary>
        /// streamParameter is dereferenced and must not be null. Without a parsed videoObjectLayer,
        /// Parse stops after the time-base bits and leaves vop_time_increment and vop_coded from
        /// any earlier call.
        /// </summary>
        public void Parse(byte[] buffer, int byteOffset, MPEG4StreamParameter streamParameter)
        {
            int bitOffset = 0;
            vop_coding_type = (short)ToolsClass.ReadBits(buffer, byteOffset, ref bitOffset, 2);
            // Consumes a run of 1 bits and the 0 that ends it, counting from 1, e.g. bits 110 give
            // 3; these reads are what move bitOffset to the fields that follow.
            int modulo_time_base = 1;
            while (ToolsClass.ReadBits(buffer, byteOffset, ref bitOffset, 1) > 0)
            {
                modulo_time_base++;
            }
            if (streamParameter.videoObjectLayer == null ||
                streamParameter.videoObjectLayer.vop_time_increment_resolution_bit_count < 1)
            {
                return;
            }
            bitOffset++;
            // The increment is exactly vop_time_increment_resolution_bit_count bits wide, e.g. 5
            // bits for a resolution of 30, and is read between two skipped bits.
            vop_time_increment = (short)ToolsClass.ReadBits(buffer, byteOffset, ref bitOffset, streamParameter.videoObjectLayer.vop_time_increment_resolution_bit_count);
            bitOffset++;
            vop_coded = (short)ToolsClass.ReadBits(buffer, byteOffset, ref bitOffset, 1);
        }
    }
    #endregion
}
