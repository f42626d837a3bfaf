/*
 * Wraps a native decoding library through P/Invoke, holding an audio or a video decoder handle
 * plus one unmanaged output buffer. The audio constructor sizes that buffer from its argument. The
 * video constructor sets the output stride and pixel format and sizes the buffer from width,
 * height and format. Every decode writes into the same buffer and returns its address, so a result
 * is valid only until the next decode or Dispose. Dispose frees the buffer and releases whichever
 * handles exist.
 */
using System;
using System.Text;
using System.Runtime.InteropServices;
using System.Security;
using VideoSource;

namespace b900Decoder
{
	public class Decoder : IDisposable
	{
		#region Win32 Api for DLLImport
		/// <summary>
		/// HH5KDecoder.dll
		/// </summary>
		[DllImport("HH5KDecoder.dll", CharSet = CharSet.Auto)]
		public extern static IntPtr HHVideo_InitDecoder();

		[DllImport("HH5KDecoder.dll", CharSet = CharSet.Auto)]
		public extern static int HHVideo_ReleaseDecoder([In]IntPtr pDecoder);

		[DllImport("HH5KDecoder.dll", CharSet = CharSet.Auto)]
		public extern static int HHVideo_SelectNewH264([In]IntPtr pDecoder, [In] bool bNewH264);

		[DllImport("HH5KDecoder.dll", CharSet = CharSet.Auto)]
		public extern static int HHVideo_GetVideoInfo([In]IntPtr pDecoder,
			[In]IntPtr pEncFrame, [In] int lEncFrameSize, ref HHAV_INFO pAVInfo,
			ref Peldatro.BSeries.CamSettings.EXT_FRAME_VIDEO pFrameInfo);

		[DllImport("HH5KDecoder.dll", CharSet = CharSet.Auto)]
		public extern static int HHVideo_SetDecoderMode([In]IntPtr pDecoder,
			[In] int Out_Stride, [In] int Out_Format);

		[DllImport("HH5KDecoder.dll", CharSet = CharSet.Auto)]
		public extern static int HHVideo_SetDecoderParam([In]IntPtr pDecoder,
		[In] bool bQulity, [In] bool bDoDeInterlace, [In] bool bTwoField);

		/// <summary>
		/// Decodes one frame into pDecBuffer and reports its size in lDecBufSize;
		/// DecodeOneVideoFrame treats a return of -1 as failure.
		/// </summary>
		[DllImport("HH5KDecoder.dll", CharSet = CharSet.Auto)]
		public extern static int HHVideo_DecodeOneFrame([In]IntPtr pDecoder,
			[In]IntPtr pEncFrame, [In] int lEncFrameSize,
			[In]IntPtr pDecBuffer, out int lDecBufSize, [In]IntPtr pAVInfo);

		[DllImport("HH5KDecoder.dll", CharSet = CharSet.Auto)]
		public extern static IntPtr HHAudio_InitDecoder();

		[DllImport("HH5KDecoder.dll", CharSet = CharSet.Auto)]
		public extern static int HHAudio_ReleaseDecoder([In] IntPtr pDecoder);

		[DllImport("HH5KDecoder.dll", CharSet = CharSet.Auto)]
		public extern static int HHAudio_GetAudioInfo([In] IntPtr pDecoder,
			[In] IntPtr pEncBuf,
			[In] int lEncSize,
			ref HHAV_INFO pAVInfo,
			ref Peldatro.BSeries.CamSettings.EXT_FRAME_AUDIO pFrameInfo);

		[DllImport("HH5KDecoder.dll", CharSet = CharSet.Auto)]
		public extern static int HHAudio_DecodeData([In] IntPtr pDecoder,
			[In] IntPtr pEncBuf, [In] int lEncSize, [Out] IntPtr pDecBuf, out int lDecSize, [In]IntPtr pAVInfo);

		#region Peldatro G726
		/// <summary>
		/// HHMagicAudioDecoder.dll
		/// </summary>
		[DllImport("HHMagicAudioDecoder.dll", CharSet = CharSet.Auto)]
		public extern static IntPtr HH5KDecoder_InitDecoder();

		/// <summary>
		/// The G726 exports take no decoder handle; the managed wrapper below supplies their output
		/// buffer.
		/// </summary>
		[DllImport("HHMagicAudioDecoder.dll", CharSet = CharSet.Auto)]
		public extern static IntPtr HH5KDecoder_InitDecoder_G726();

		[DllImport("HHMagicAudioDecoder.dll", CharSet = CharSet.Auto)]
		public extern static int HH5KDecoder_DecodeData_G726(
			[In] IntPtr BuffIn, [In] int InNum, [In]IntPtr BuffOut);

		[DllImport("HHMagicAudioDecoder.dll", CharSet = CharSet.Auto)]
		public extern static int HH5KDecoder_EncodeData_G726([In] IntPtr BuffIn,
			[In] int InNum, [In]IntPtr BuffOut);
		#endregion

		/// <summary>
		/// HH5KDecoder.dll
		/// </summary>
		[DllImport("HH5KDecoder.dll", CharSet = CharSet.Auto)]
		public extern static int HH5KDecoder_SetDecoderMode([In]IntPtr pDecoder,
			[In] int Out_Stride, [In] int Out_Format);

		[DllImport("HH5KDecoder.dll", CharSet = CharSet.Auto)]
		public extern static int HH5KDecoder_SetDecoderParam([In]IntPtr pDecoder,
		[In] bool bQuality, [In] bool bDoDeInterlace, [In] bool bTwoField);

		[DllImport("HH5KDecoder.dll", CharSet = CharSet.Auto)]
		public extern static int HH5KDecoder_DecodeOneFrame(IntPtr pDecoder,
			IntPtr Buf_Src, IntPtr buf_Dst, IntPtr pAVInfo);
		#endregion
		#region Fields
		/// <summary>
		/// Width used to compute the output stride passed to the native decoder.
		/// </summary>
		int videoWidth;
		int outFormat;
		IntPtr ptrVideoDecoder = IntPtr.Zero;
		/// <summary>
		/// Shared output buffer for whichever decoder was created; every decode overwrites it.
		/// </summary>
		IntPtr ptrOutBuffer = IntPtr.Zero;
		IntPtr ptrAudioDecoder = IntPtr.Zero;
		uint decodedFramesCount = 0;
		#endregion
		#region Ctor
		public Decoder(int outBufferLength)
		{
			try
			{
				// A failed init always surfaces as AudioDecoderInitException. A zero handle throws
				// it directly, and any other exception, such as a missing library, is wrapped in
				// one.
				ptrAudioDecoder = HHAudio_InitDecoder();
				if (ptrAudioDecoder == IntPtr.Zero)
					throw new AudioDecoderInitException();
			}
			catch (AudioDecoderInitException ex)
			{
				throw ex;
			}
			catch (Exception ex)
			{
				throw new AudioDecoderInitException(ex);
			}
			// Zero selects the default size of 10240 bytes.
			if (outBufferLength == 0)
				outBufferLength = 10240;//10k
			ptrOutBuffer = Marshal.AllocHGlobal(outBufferLength);
		}
		public Decoder(int videoWidth, int videoHeight, int outFormat)
		{
			if (ptrVideoDecoder == IntPtr.Zero)
			{
				this.videoWidth = videoWidth;
				this.outFormat = outFormat;
				try
				{
					ptrVideoDecoder = HHVideo_InitDecoder();
					if (ptrVideoDecoder == IntPtr.Zero)
						throw new VideoDecoderInitException();

					// Called with false, so the decoder runs with this option off; the
					// one-argument static overload passes true instead.
					HHVideo_SelectNewH264(ptrVideoDecoder, false);
				}
				catch (VideoDecoderInitException ex)
				{
					throw ex;
				}
				catch (Exception ex)
				{
					throw new VideoDecoderInitException(ex);
				}

				// Bytes per pixel used for the stride: at width 640, RGB24 gives 1920, YUV420
				// gives 1280 and YUV422 gives 640. An unlisted format leaves 0.
				int colorRatio = 0;
				switch (outFormat)
				{
					case (int)HH_OUTFORMAT.OUTFORMAT_RGB24: colorRatio = 3; break;

					case (int)HH_OUTFORMAT.OUTFORMAT_YUV422: colorRatio = 1; break;
					case (int)HH_OUTFORMAT.OUTFORMAT_YUV420: colorRatio = 2; break;

				}

				int retSetDecoderMode = 0;
				try
				{
					retSetDecoderMode = HHVideo_SetDecoderMode(ptrVideoDecoder, this.videoWidth * colorRatio, this.outFormat);
				}
				catch (Exception ex)
				{
					throw new SetVideoDecoderModeException(ex);
				}
				// Any non-zero result from setting the mode is treated as failure and throws.
				if (retSetDecoderMode != 0)
					throw new SetVideoDecoderModeException();
			}

			int length = 0;
			switch (outFormat)
			{
				// Output buffer size per format: 640x480 YUV420 gives 640*480*3/2 = 460800 bytes.
				// An unlisted format leaves length at 0.
				case (int)HH_OUTFORMAT.OUTFORMAT_RGB24: length = this.videoWidth * videoHeight * 10; break;
				case (int)HH_OUTFORMAT.OUTFORMAT_YUV422: length = this.videoWidth * videoHeight * 2; break;
				case (int)HH_OUTFORMAT.OUTFORMAT_YUV420: length = this.videoWidth * videoHeight * 3 / 2; break;
			}

			if (ptrOutBuffer == IntPtr.Zero)
				ptrOutBuffer = Marshal.AllocHGlobal(length);

		}
		#endregion
		#region Public Methods

		/// <summary>
		/// Decodes G726 into a 3072-byte scratch block and copies the returned byte count into
		/// decodedBuffer. A zero result sets decodedBuffer to null, and the scratch block is freed
		/// in every case.
		/// </summary>
		public static int HH5KDecoder_DecodeData_G726(IntPtr Buf_Src, out byte[] decodedBuffer, int srcLenght)
		{
			int retValue = 0;
			IntPtr ptrGeneric = IntPtr.Zero;
			try
			{
				ptrGeneric = Marshal.AllocHGlobal(3 * 1024);
				decodedBuffer = new byte[3 * 1024];
				retValue = HH5KDecoder_DecodeData_G726(Buf_Src, srcLenght, ptrGeneric);
				if (retValue != 0)
				{
					Marshal.Copy(ptrGeneric, decodedBuffer, 0, retValue);
				}
				else
					decodedBuffer = null;
			}
			finally
			{
				if (ptrGeneric != IntPtr.Zero)
					Marshal.FreeHGlobal(ptrGeneric);
			}

			return retValue;
		}



		public IntPtr DecodeOneVideoFrame(IntPtr ptrData, int frameSize, IntPtr ptrAVInfo)
		{
			if (ptrVideoDecoder != IntPtr.Zero && ptrOutBuffer != IntPtr.Zero)
			{
				int lDecBufSize = 0;
				decodedFramesCount++;
				int nRetDecodeOneFrame = HHVideo_DecodeOneFrame(ptrVideoDecoder, ptrData, frameSize, ptrOutBuffer, out lDecBufSize, ptrAVInfo);

				// A -1 result is retried once with the same input; a second -1 gives IntPtr.Zero.
				if (nRetDecodeOneFrame == -1)
				{
					nRetDecodeOneFrame = HHVideo_DecodeOneFrame(ptrVideoDecoder, ptrData, frameSize, ptrOutBuffer, out lDecBufSize, ptrAVInfo);
				}
				if (nRetDecodeOneFrame == -1)
				{
					return IntPtr.Zero;
				}

				// Returns the same pointer on every call; lDecBufSize is not passed back, so
				// callers work out the frame size themselves.
				return ptrOutBuffer;
			}
			return IntPtr.Zero;
		}

		public IntPtr DecodeOneAudioFrame(IntPtr ptrData, int frameSize, IntPtr ptrAVInfo, out int decodeFrameSize)
		{

			decodeFrameSize = 0;
			if (ptrAudioDecoder != IntPtr.Zero && ptrOutBuffer != IntPtr.Zero)
			{

				decodedFramesCount++;
				// The native return code is not read. decodeFrameSize is the only sign of output,
				// and the buffer pointer is returned whenever both pointers are set.
				HHAudio_DecodeData(ptrAudioDecoder, ptrData, frameSize, ptrOutBuffer, out decodeFrameSize, ptrAVInfo);
				return ptrOutBuffer;
			}
			return IntPtr.Zero;
		}
		#endregion
		#region IDisposable Members
		public void Dispose()
		{
			// Each pointer is zeroed in finally so a second Dispose skips it, even when a free or
			// release call throws.
			if (ptrOutBuffer != IntPtr.Zero)
			{
				try { Marshal.FreeHGlobal(ptrOutBuffer); }
				finally { ptrOutBuffer = IntPtr.Zero; }
			}
			if (ptrVideoDecoder != IntPtr.Zero)
			{
				try { HHVideo_ReleaseDecoder(ptrVideoDecoder); }
				finally { ptrVideoDecoder = IntPtr.Zero; }
			}
			if (ptrAudioDecoder != IntPtr.Zero)
			{
				try { HHAudio_ReleaseDecoder(ptrAudioDecoder); }
				finally { ptrAudioDecoder = IntPtr.Zero; }
			}
		}
		/// <summary>
		/// Convenience overloads that fill in a fixed last argument: true for the H264 option, or
		/// IntPtr.Zero for the info block.
		/// </summary>
		public static int HHVideo_SelectNewH264([In]IntPtr pDecoder)
		{
			return HHVideo_SelectNewH264(pDecoder, true);
		}
		public static int HHVideo_DecodeOneFrame([In]IntPtr pDecoder,
			[In] IntPtr pEncFrame,
			[In] int lEncFrameSize, [In]IntPtr pDecBuffer, out int lDecBufSize)
		{
			return HHVideo_DecodeOneFrame(pDecoder, pEncFrame, lEncFrameSize, pDecBuffer, out lDecBufSize, IntPtr.Zero);
		}

		public static int HHAudio_DecodeData([In] IntPtr pDecoder,
			[In] IntPtr pEncBuf, [In] int lEncSize, [Out] IntPtr pDecBuf, out int lDecSize)
		{
			return HHAudio_DecodeData(pDecoder, pEncBuf, lEncSize, pDecBuf, out lDecSize, IntPtr.Zero);
		}
		#endregion
	}
}
