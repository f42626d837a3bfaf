/*
 * Reads H.265 profile, tier and level fields for the general layer and for each sub-layer,
 * advancing the caller's bit offset. The constructor stores the profile-present flag and the
 * sub-layer count before calling Parse, because Parse uses only these two values to decide which
 * fields exist. The sub-layer presence flags are read in a first pass. A second pass then uses
 * them to choose which per-sub-layer fields to read. Fields whose presence flag is clear keep
 * their default values.
 */
namespace Peldatro.AudioVideoFormats.H265
{
	using VideoSource;

	/// 7.3.3 Profile, tier and level syntax
	public class ProfileTierLevel
	{
		/// <summary>
		/// Decides whether the general profile block is read; it is set only by the constructor.
		/// </summary>
		private bool profilePresentFlag;
		/// <summary>
		/// Sets the size of every sub-layer array. When it is zero, no sub-layer array is allocated
		/// and all of them stay null.
		/// </summary>
		private byte maxNumSubLayersMinus1;

		#region 7.3.3 Profile, tier and level syntax

		public byte general_profile_space;
		public bool general_tier_flag;
		public byte general_profile_idc;
		public bool[] general_profile_compatibility_flag;
		public bool general_progressive_source_flag;
		public bool general_interlaced_source_flag;
		public bool general_non_packed_constraint_flag;
		public bool general_frame_only_constraint_flag;		
		public byte general_level_idc;
		public bool[] sub_layer_profile_present_flag;
		public bool[] sub_layer_level_present_flag;
		public byte[] reserved_zero_2bits;
		public byte[] sub_layer_profile_space;
		public bool[] sub_layer_tier_flag;
		public byte[] sub_layer_profile_idc;
		public bool[,] sub_layer_profile_compatibility_flag;
		public bool[] sub_layer_progressive_source_flag;
		public bool[] sub_layer_interlaced_source_flag;
		public bool[] sub_layer_non_packed_constraint_flag;
		public bool[] sub_layer_frame_only_constraint_flag;
		public byte[] sub_layer_level_idc;

		#endregion

		/// 7.3.3 Profile, tier and level syntax
		public ProfileTierLevel(bool profilePresentFlag, byte maxNumSubLayersMinus1, byte[] buffer, int byteOffset, ref int bitOffset, int dataLength)
		{
			this.profilePresentFlag = profilePresentFlag;
			this.maxNumSubLayersMinus1 = maxNumSubLayersMinus1;
			// Parse runs immediately, so on return bitOffset points just past this structure.
			Parse(buffer, byteOffset, ref bitOffset, dataLength);
		}

		public void Parse(byte[] buffer, int byteOffset, ref int bitOffset, int dataLength)
		{
			// When this flag is false, the general profile fields keep their defaults and
			// general_profile_compatibility_flag stays null, but general_level_idc is still read.
			if (this.profilePresentFlag)
			{
				general_profile_space = (byte)ToolsClass.ReadBits(buffer, byteOffset, ref bitOffset, 2);
				general_tier_flag = (byte)ToolsClass.ReadBits(buffer, byteOffset, ref bitOffset, 1) == 1;
				general_profile_idc = (byte)ToolsClass.ReadBits(buffer, byteOffset, ref bitOffset, 5);
				general_profile_compatibility_flag = new bool[32];
				for (int i = 0; i < general_profile_compatibility_flag.Length; i++)
				{
					general_profile_compatibility_flag[i] = (byte)ToolsClass.ReadBits(buffer, byteOffset, ref bitOffset, 1) == 1;
				}
				general_progressive_source_flag = (byte)ToolsClass.ReadBits(buffer, byteOffset, ref bitOffset, 1) == 1;
				general_interlaced_source_flag = (byte)ToolsClass.ReadBits(buffer, byteOffset, ref bitOffset, 1) == 1;
				general_non_packed_constraint_flag = (byte)ToolsClass.ReadBits(buffer, byteOffset, ref bitOffset, 1) == 1;
				general_frame_only_constraint_flag = (byte)ToolsClass.ReadBits(buffer, byteOffset, ref bitOffset, 1) == 1;
				// Four 11-bit reads skip 44 bits, and their values are discarded.
				for (int i = 0; i < 4; i++)
				{
					ToolsClass.ReadBits(buffer, byteOffset, ref bitOffset, 11); // reserved_zero_44bits
				}
			}
			this.general_level_idc = (byte)ToolsClass.ReadBits(buffer, byteOffset, ref bitOffset, 8);
			if (maxNumSubLayersMinus1 > 0)
			{
				this.sub_layer_profile_present_flag = new bool[maxNumSubLayersMinus1];
				this.sub_layer_level_present_flag = new bool[maxNumSubLayersMinus1];
				for (int i = 0; i < maxNumSubLayersMinus1; i++)
				{
					this.sub_layer_profile_present_flag[i] = (byte)ToolsClass.ReadBits(buffer, byteOffset, ref bitOffset, 1) == 1;
					this.sub_layer_level_present_flag[i] = (byte)ToolsClass.ReadBits(buffer, byteOffset, ref bitOffset, 1) == 1;
				}
				// Pads the sub-layer flag pairs out to eight entries of two bits each. With
				// maxNumSubLayersMinus1 = 2, the loop reads indices 2 to 7, six 2-bit values, so 4
				// flag bits plus 12 padding bits make 16. Indices below the count stay zero.
				if (maxNumSubLayersMinus1 < 8)
				{
					this.reserved_zero_2bits = new byte[8];
					for (int i = maxNumSubLayersMinus1; i < 8; i++)
					{
						this.reserved_zero_2bits[i] = (byte)ToolsClass.ReadBits(buffer, byteOffset, ref bitOffset, 2);
					}
				}
				this.sub_layer_profile_space = new byte[maxNumSubLayersMinus1];
				this.sub_layer_tier_flag = new bool[maxNumSubLayersMinus1];
				this.sub_layer_profile_idc = new byte[maxNumSubLayersMinus1];
				this.sub_layer_profile_compatibility_flag = new bool[maxNumSubLayersMinus1, 32];
				this.sub_layer_progressive_source_flag = new bool[maxNumSubLayersMinus1];
				this.sub_layer_interlaced_source_flag = new bool[maxNumSubLayersMinus1];
				this.sub_layer_non_packed_constraint_flag = new bool[maxNumSubLayersMinus1];
				this.sub_layer_frame_only_constraint_flag = new bool[maxNumSubLayersMinus1];
				this.sub_layer_level_idc = new byte[maxNumSubLayersMinus1];
				for (int i = 0; i < maxNumSubLayersMinus1; i++)
				{
					// Each profile block that is present takes 2 + 1 + 5 + 32 + 4 + 44 = 88 bits.
					// Absent entries stay zero or false.
					if (this.sub_layer_profile_present_flag[i])
					{
						this.sub_layer_profile_space[i] = (byte)ToolsClass.ReadBits(buffer, byteOffset, ref bitOffset, 2);
						this.sub_layer_tier_flag[i] = (byte)ToolsClass.ReadBits(buffer, byteOffset, ref bitOffset, 1) == 1;
						this.sub_layer_profile_idc[i] = (byte)ToolsClass.ReadBits(buffer, byteOffset, ref bitOffset, 5);
						for (int j = 0; j < 32; j++)
						{
							this.sub_layer_profile_compatibility_flag[i, j] = (byte)ToolsClass.ReadBits(buffer, byteOffset, ref bitOffset, 1) == 1;
						}
						this.sub_layer_progressive_source_flag[i] = (byte)ToolsClass.ReadBits(buffer, byteOffset, ref bitOffset, 1) == 1;
						this.sub_layer_interlaced_source_flag[i] = (byte)ToolsClass.ReadBits(buffer, byteOffset, ref bitOffset, 1) == 1;
						this.sub_layer_non_packed_constraint_flag[i] = (byte)ToolsClass.ReadBits(buffer, byteOffset, ref bitOffset, 1) == 1;
						this.sub_layer_frame_only_constraint_flag[i] = (byte)ToolsClass.ReadBits(buffer, byteOffset, ref bitOffset, 1) == 1;
						for (int j = 0; j < 4; j++)
						{
							ToolsClass.ReadBits(buffer, byteOffset, ref bitOffset, 11); // reserved_zero_44bits
						}
					}
					// The level does not depend on the profile flag and takes 8 bits when present.
					if (this.sub_layer_level_present_flag[i])
					{
						this.sub_layer_level_idc[i] = (byte)ToolsClass.ReadBits(buffer, byteOffset, ref bitOffset, 8);
					}
				}
			}
		}
	}
}
