using System;
using System.Collections.Generic;

using VideoSource;




namespace Peldatro.FFmpegWrapper
{
	/// <summary>
	/// Interface for video decoder, allows decode video frames to destination color space
	/// </summary>
	public interface IVideoDecoder : IDisposable
	{
		/// <summary>
		/// Width of video frames in destination color space 
		/// </summary>
		int DstWidth { get; }
		/// <summary>
		/// Height of video frames in destination color space
		/// </summary>
		int DstHeight { get; }
		/// <summary>
		/// Stride of image frames in destination color space
		/// </summary>
		int Dst_Stride { get; }
		/// <summary>
		/// Destination color space pixel format
		/// </summary>
		FFmpeg52.PixelFormat DstPixelFormat { get; }
		/// <summary>
		/// Current codec extradata
		/// </summary>
		byte[] CodecExtraData { get; set; }
		/// <summary>
		/// Init swscale context
		/// </summary>
		/// <param name="width">Width of video image frame</param>
		/// <param name="height">Height of video image fram</param>
		void InitSwsScale(int width, int height);
		/// <summary>
		/// Decode and convert video image frame to unmanaged memory 
		/// </summary>
		/// <param name="encodedFrames">List of encoded image frames</param>
		/// <param name="decodedFrameLength">Returned length of decoded image frame</param>
		/// <returns>Pointer to decoded image frame</returns>
		IntPtr DecodeFrameToPtr(List<FrameData> encodedFrames, out int decodedFrameLength);
		/// <summary>
		/// Decode and convert video image frame to unmanaged memory 
		/// </summary>
		/// <param name="encodedFramePtr">Pointer to encoded image frame</param>
		/// <param name="encodedFrameLength">Length of image frame to decode</param>
		/// <param name="isKey">key frame</param>
		/// <param name="decodedFrameLength">Returned length of decoded image frame</param>
		/// <returns>Pointer to decoded image frame</returns>
		IntPtr DecodeFrameToPtr(IntPtr encodedFramePtr, int encodedFrameLength, bool isKey, out int decodedFrameLength);
		/// <summary>
		/// Decode and convert video image frame
		/// </summary>
		/// <param name="encodedFrame">Pointer to image frame to decode</param>
		/// <param name="encodedFrameLength">Length of image frame to decode</param>
		/// <param name="isKey">key frame</param>
		/// <param name="decodedFrameLength">Returned length of decoded image frame</param>
		/// <returns>Pointer to decoded frame</returns>
		IntPtr DecodeFrameToPtr(byte[] encodedFrame, int encodedFrameLength, bool isKey, out int decodedFrameLength);
		/// <summary>
		/// Captured video frames
		/// </summary>
		IntPtr[] CapturedFrame { get; }
		/// <summary>
		/// Pixel format of Captured video frame
		/// </summary>
		FFmpeg52.PixelFormat CapturedPixelFormat { get; }
		/// <summary>
		/// Stride of captured video frame
		/// </summary>
		int[] Captured_Stride { get; }
		/// <summary>
		/// Width of video frames in source color space 
		/// </summary>
		int SrcWidth { get; }
		/// <summary>
		/// Height of video frames in source color space
		/// </summary>
		int SrcHeight { get; }
		/// <summary>
		/// Event - Changed size of video frame in source color space
		/// </summary>
		event EventHandler<VideoResolutionChangeEventArgs> SrcSizeChanged;
		/// <summary>
		/// Video resolution provided by some graphical overlays
		/// <para>it is not changed before first image frame is sent</para>
		/// </summary>
		VideoResolution OverlayResolution { get; }
		/// <summary>
		/// Reset state of decoder
		/// </summary>
		void Reset();
	}
}
