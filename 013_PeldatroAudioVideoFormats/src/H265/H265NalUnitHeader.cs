/*
 * Parses the 16-bit H.265 NAL unit header: a forbidden bit, a six-bit unit type, a six-bit layer
 * id and a three-bit temporal id plus one. It advances the shared bitOffset by 16.
 */
using System;
using Peldatro.CameraStream;
using VideoSource;

namespace Peldatro.AudioVideoFormats.H265
{
	public class H265NalUnitHeader
	{
		#region [  Variables  ]

		private byte nal_unit_type;
		private byte nuh_layer_id;
		private byte nuh_temporal_id_plus1;

		#endregion

		#region [  Properties  ]

		/// <summary>
		/// Тип нальной единицы
		/// </summary>
		public H265_Unit_Types NalUnitType
		{
			get
			{
				return (H265_Unit_Types)nal_unit_type;
			}
		}

		public bool IsIRAPPicture
		{
			get
			{
				// IRAP is the enum range from BLA_W_LP through RSV_IRAP_VCL23, unit types 16 to 23
				// in H.265, and the check relies on those members being consecutive.
				return NalUnitType >= H265_Unit_Types.BLA_W_LP && NalUnitType <= H265_Unit_Types.RSV_IRAP_VCL23;
			}
		}

		#endregion

		#region [  Constructors  ]

		public H265NalUnitHeader(byte[] buffer)
		{
			int offset = 0;
			Parse(buffer, 0, ref offset, buffer.Length);
		}

		public H265NalUnitHeader(byte[] buffer, int byteOffset, ref int bitOffset, Int32 dataLength)
		{
			Parse(buffer, byteOffset, ref bitOffset, dataLength);
		}

		#endregion

		#region [  Methods  ]

		public void Parse(byte[] buffer, int byteOffset, ref int bitOffset, Int32 dataLength)
		{
			if ((byte)ToolsClass.ReadBits(buffer, byteOffset, ref bitOffset, 1) != 0x00)
			{
				throw new Exception("Бит F должен быть равен 0.");
			}

			nal_unit_type = (byte)ToolsClass.ReadBits(buffer, byteOffset, ref bitOffset, 6);

			nuh_layer_id = (byte)ToolsClass.ReadBits(buffer, byteOffset, ref bitOffset, 6);
			// Only single-layer streams are accepted; any other layer id throws.
			if (nuh_layer_id != 0x00)
			{
				throw new Exception("LayerId должен быть равен 0.");
			}

			nuh_temporal_id_plus1 = (byte)ToolsClass.ReadBits(buffer, byteOffset, ref bitOffset, 3);
		}

		#endregion
	}
}
