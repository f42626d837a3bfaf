namespace Peldatro.AudioVideoFormats.H265
{
	/// <summary>
	/// nal_unit_type values of H.265 (ITU-T H.265 Table 7-1).
	/// </summary>
	public enum H265_Unit_Types : byte
	{
		TRAIL_N = 0,
		TRAIL_R = 1,
		TSA_N = 2,
		TSA_R = 3,
		STSA_N = 4,
		STSA_R = 5,
		RADL_N = 6,
		RADL_R = 7,
		RASL_N = 8,
		RASL_R = 9,
		BLA_W_LP = 16,
		BLA_W_RADL = 17,
		BLA_N_LP = 18,
		IDR_W_RADL = 19,
		IDR_N_LP = 20,
		CRA_NUT = 21,
		RSV_IRAP_VCL23 = 23,
	}
}
