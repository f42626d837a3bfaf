/*
 * Classifies H.265 frames. CbsCtbsSize turns sequence parameter set fields into coding-block and
 * picture dimensions, which H265SeqParameterSet uses to size slice addresses. GetFrameType walks
 * the NAL units of a start-code-delimited buffer and reads each two-byte header. For slice units
 * it decides the frame type, using the stream's picture and sequence parameter sets to decode
 * non-IRAP slice headers.
 */
using System;
using log4net;
using Peldatro.CameraStream;
using VideoSource;

namespace Peldatro.AudioVideoFormats.H265
{
    public class CbsCtbsSize
	{
		public int MinCbLog2SizeY;
		public int CtbLog2SizeY;
		public int MinCbSizeY;
		public int CtbSizeY;
		public int PicWidthInMinCbsY;
		public int PicWidthInCtbsY;
		public int PicHeightInMinCbsY;
		public int PicHeightInCtbsY;
		public int PicSizeInMinCbsY;
		public int PicSizeInCtbsY;
		public int PicSizeInSamplesY;
		public int PicWidthInSamplesC;
		public int PicHeightInSamplesC;

		/// <summary>
		/// Example: with log2_min_luma_coding_block_size_minus3 0, a diff of 3 and a 1920x1080
		/// picture, MinCb is 8 and Ctb is 64. The width is 240 MinCbs and 30 CTBs, and the height
		/// is 135 MinCbs and 17 CTBs, since 1080/64 rounds up. That gives 510 CTBs and 2,073,600
		/// luma samples; min-CB counts truncate while CTB counts round up.
		/// </summary>
		public CbsCtbsSize(
			int log2_min_luma_coding_block_size_minus3,
			int log2_diff_max_min_luma_coding_block_size,
			int pic_width_in_luma_samples,
			int pic_height_in_luma_samples)
		{
			/// Equation 7-10
			MinCbLog2SizeY = log2_min_luma_coding_block_size_minus3 + 3;

			/// Equation 7-11
			CtbLog2SizeY = MinCbLog2SizeY + log2_diff_max_min_luma_coding_block_size;

			/// Equation 7-12
			MinCbSizeY = 1 << MinCbLog2SizeY;

			/// Equation 7-13
			CtbSizeY = 1 << CtbLog2SizeY;

			/// Equation 7-15
			PicWidthInMinCbsY = pic_width_in_luma_samples / MinCbSizeY;

			/// Equation 7-17
			PicWidthInCtbsY = (int)Math.Ceiling((double)pic_width_in_luma_samples / CtbSizeY);

			/// Equation 7-16
			PicHeightInMinCbsY = pic_height_in_luma_samples / MinCbSizeY;

			/// Equation 7-18
			PicHeightInCtbsY = (int)Math.Ceiling((double)pic_height_in_luma_samples / CtbSizeY);

			/// Equation 7-19
			PicSizeInMinCbsY = PicWidthInMinCbsY * PicHeightInMinCbsY;

			/// Equation 7-20
			PicSizeInCtbsY = PicWidthInCtbsY * PicHeightInCtbsY;

			/// Equation 7-21
			PicSizeInSamplesY = pic_width_in_luma_samples * pic_height_in_luma_samples;
		}
	}

	public abstract class H265
	{
		#region [  Variables  ]

		private static readonly ILog log = LogManager.GetLogger(typeof(H265));

		#endregion

		#region [  Methods  ]

        #region Получение типа кадра

        public static FrameType GetFrameType(H265PicParameterSet picParameterSet, H265SeqParameterSet seqParameterSet, byte[] frame, Int32 length)
        {
            int index = 0;
            int nextNalStart = ToolsClass.Find(frame, BaseFrame.h264NextNalStartCode, index, length);
            // Each pass moves index past the start code just found and searches the rest for the
            // next one. units is the byte count of the current NAL, running to length when no
            // further start code exists.
            while (nextNalStart > -1)
            {
                index = nextNalStart + BaseFrame.h264NextNalStartCode.Length;
                nextNalStart = ToolsClass.Find(frame, BaseFrame.h264NextNalStartCode, index, length - index);
                int units = (nextNalStart > 0 ? nextNalStart : length) - index;

                /// Тип нальной единицы
                int bitOffset = 0;
                // Reads the first 16 bits at index; it throws if the forbidden bit or nuh_layer_id
                // is non-zero, and that exception leaves this method.
                H265NalUnitHeader nalUnit = new H265NalUnitHeader(frame, index, ref bitOffset, units);
                switch (nalUnit.NalUnitType)
                {
                    /// Если SliceSegment
                    case H265_Unit_Types.TRAIL_N:
                    case H265_Unit_Types.TRAIL_R:
                    case H265_Unit_Types.TSA_N:
                    case H265_Unit_Types.TSA_R:
                    case H265_Unit_Types.STSA_N:
                    case H265_Unit_Types.STSA_R:
                    case H265_Unit_Types.RADL_N:
                    case H265_Unit_Types.RADL_R:
                    case H265_Unit_Types.RASL_N:
                    case H265_Unit_Types.RASL_R:
                    case H265_Unit_Types.BLA_W_LP:
                    case H265_Unit_Types.BLA_W_RADL:
                    case H265_Unit_Types.BLA_N_LP:
                    case H265_Unit_Types.IDR_W_RADL:
                    case H265_Unit_Types.IDR_N_LP:
                    case H265_Unit_Types.CRA_NUT:
                        {
                            /// Если картинка IRAP
                            if (nalUnit.IsIRAPPicture)
                            {
                                /// Ключевой кадр I
                                return FrameType.Iframe;
                            }
                            else
                            {
                                // Non-IRAP slices need the slice header, because the PPS and SPS
                                // decide which optional fields are present and how wide the slice
                                // address is. An Unknown result lets the scan continue with later
                                // NAL units, and non-slice types skip the switch entirely.
                                H265SliceSegmentHeader sliceSegmentHeader = new H265SliceSegmentHeader(picParameterSet, seqParameterSet, frame, index, units);
                                if (sliceSegmentHeader != null && sliceSegmentHeader.SliceType != FrameType.Unknown)
                                {
                                    return sliceSegmentHeader.SliceType;
                                }
                            }
                        }
                        break;
                }
            }

            // Reached when no slice unit gave a type, including a buffer with no start code.
            return FrameType.Unknown;
        }

        #endregion

		#endregion
	}
}
