/*
 * Declares the output formats for the B-series decoder's mode call, and three serializable
 * exceptions for its failures: audio start-up, video start-up, and setting the video output mode.
 * Each exception has a fixed message and can wrap the underlying cause.
 */
using System;
using System.Runtime.Serialization;
using Microsoft.ApplicationBlocks.ExceptionManagement;

namespace b900Decoder
{
	/// <summary>
	/// Output formats of HHVideo_SetDecoderMode (HH5KDecoder.dll): the YUV420 planes feed the
	/// colour converter, RGB24 is what the decoder gives for H.265.
	/// </summary>
	public enum HH_OUTFORMAT
	{
		/// <summary>
		/// The values are explicit and start at 1, so default(HH_OUTFORMAT), which is 0, matches no
		/// member.
		/// </summary>
		OUTFORMAT_YUV422 = 1,
		OUTFORMAT_YUV420 = 2,
		OUTFORMAT_RGB24 = 3,
	}

	[Serializable]
	public class AudioDecoderInitException : BaseApplicationException
	{
		/// <summary>
		/// The message is fixed; the inner overload below keeps the native or interop failure as
		/// InnerException.
		/// </summary>
		public AudioDecoderInitException() : base("The B-series audio decoder (HH5KDecoder) could not be initialised.") { }
		public AudioDecoderInitException(Exception inner) : base("The B-series audio decoder (HH5KDecoder) could not be initialised.", inner) { }
		/// <summary>
		/// The runtime needs this (info, context) constructor to rebuild the exception when
		/// deserializing; [Serializable] alone does not supply it.
		/// </summary>
		protected AudioDecoderInitException(SerializationInfo info, StreamingContext context) : base(info, context) { }
	}

	[Serializable]
	public class VideoDecoderInitException : BaseApplicationException
	{
		public VideoDecoderInitException() : base("The B-series video decoder (HH5KDecoder) could not be initialised.") { }
		public VideoDecoderInitException(Exception inner) : base("The B-series video decoder (HH5KDecoder) could not be initialised.", inner) { }
		protected VideoDecoderInitException(SerializationInfo info, StreamingContext context) : base(info, context) { }
	}

	[Serializable]
	public class SetVideoDecoderModeException : BaseApplicationException
	{
		public SetVideoDecoderModeException() : base("The output mode of the B-series video decoder could not be set.") { }
		public SetVideoDecoderModeException(Exception inner) : base("The output mode of the B-series video decoder could not be set.", inner) { }
		protected SetVideoDecoderModeException(SerializationInfo info, StreamingContext context) : base(info, context) { }
	}
}
