namespace Peldatro.FFmpegWrapper
{
	/// <summary>
	/// MPEG4 video object layer shape type
	/// </summary>
	public enum MPEG4VideoObjectLayerShapeType : short
	{
		/// <summary>
		/// Rectangular
		/// </summary>
		Rectangular = 0,
		/// <summary>
		/// Binary
		/// </summary>
		Binary = 1,
		/// <summary>
		/// Binary only 
		/// (should not be in scalable profiles)
		/// </summary>
		BinaryOnly = 2,
		/// <summary>
		/// Grayscale 
		/// <para>(should not be in scalable profiles)</para>
		/// </summary>
		Grayscale = 3
	}
	/// <summary>
	/// MPEG4 sprite enable codewords
	/// </summary>
	public enum MPEG4SpriteEnableCodewords : short
	{
		/// <summary>
		/// Sprite not used
		/// </summary>
		SpriteNotUsed = 0,
		/// <summary>
		/// Static
		/// </summary>
		Static = 1,
		/// <summary>
		/// GMC
		/// </summary>
		GMC = 2,
		/// <summary>
		/// Reserved
		/// </summary>
		Reserved = 3
	}
}
