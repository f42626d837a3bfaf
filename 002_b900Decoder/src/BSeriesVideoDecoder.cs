/*
 * Decodes compressed camera frames into planar YUV 4:2:0 with a native decoder, then optionally
 * scales or converts them to a chosen pixel format. The constructor writes an HHAV_INFO block into
 * unmanaged memory and sets the YUV line sizes. Decoding first reads an extension header that
 * follows the frame head. That header picks the stream format and updates the encode type in the
 * unmanaged block. The native decoder is then created lazily to match that format. H265 output
 * arrives as BGR24 and is converted back to YUV420P before the plane pointers are set. Every
 * public decode path and Reset lock on isDisposed, and Dispose releases the native objects and the
 * unmanaged block.
 */
using System.Collections.Generic;
using System.Runtime.InteropServices;
using System;
using Peldatro.FFmpegWrapper;
using static Peldatro.FFmpegWrapper.FFmpeg52;
using Peldatro.BSeries.CamSettings;
using Peldatro.DirectShowFilter;
using VideoSource;

namespace b900Decoder
{
	public class BSeriesVideoDecoder : VideoDecoder
	{
		#region Fields
		private VideoResolution resolution;
		private ENCODE_VIDEO_TYPE encodeVideoType;
		/// <summary>
		/// Unmanaged HHAV_INFO passed to every native decode call; ExtensionExecute rewrites its
		/// encode type in place, and Dispose frees it.
		/// </summary>
		IntPtr avInfo_ptr = IntPtr.Zero;
		private Decoder _nativeDecoder = null;
		private ColorSpaceConverter colorSpaceConvertor = null;
		private ColorSpaceConverter rgbToYuvConvertor = null;
		/// <summary>
		/// Cleared by Reset, so the next decoded frame has its extension header parsed again.
		/// </summary>
		private bool isExtensionCompleted = false;
		/// <summary>
		/// Holds the default StreamFormat value until an extension header sets it; it decides the
		/// native decoder's output format.
		/// </summary>
		StreamFormat nativeVideoFormat;
		IntPtr[] rgbFrameData;
		int[] rgbFrameLinesize;


		/// <summary>
		/// The format is read only when the decoder is created, so the extension header must be
		/// parsed before the first access; after Reset the next access rebuilds the decoder with
		/// the current format.
		/// </summary>
		private Decoder nativeDecoder
		{
			get
			{
				if (_nativeDecoder == null)
				{
					if (nativeVideoFormat != StreamFormat.H265)
					{
						_nativeDecoder = new Decoder(resolution.Width, resolution.Height, (int)HH_OUTFORMAT.OUTFORMAT_YUV420);
					}
					else
					{
						_nativeDecoder = new Decoder(resolution.Width, resolution.Height, (int)HH_OUTFORMAT.OUTFORMAT_RGB24);
						// Unlike the decoder, this converter survives Reset and is created only
						// once.
						if (rgbToYuvConvertor == null)
							rgbToYuvConvertor = new ColorSpaceConverter(resolution, PixelFormat.PIX_FMT_BGR24, PixelFormat.PIX_FMT_YUV420P);
						rgbFrameData = new IntPtr[] { IntPtr.Zero, IntPtr.Zero, IntPtr.Zero, IntPtr.Zero };
						// Packed BGR24 uses only the first plane, so the other pointers and
						// strides stay zero.
						rgbFrameLinesize = new int[] { rgbToYuvConvertor.Src_Stride, 0, 0, 0 };
					}
				}
				return _nativeDecoder;
			}
		}
		#endregion
		#region Properties
		public override int SrcWidth
		{
			get { return resolution.Width; }
		}
		public override int SrcHeight
		{
			get { return resolution.Height; }
		}
		public override int Dst_Stride
		{
			get
			{
				// Without a converter the output is the raw YUV420P frame, so its stride is the Y
				// line size.
				if (colorSpaceConvertor == null)
					return capturedFrameLinesize[0];
				return colorSpaceConvertor.Dst_Stride;
			}
		}
		public override VideoResolution OverlayResolution
		{
			get { return resolution; }
		}
		#endregion
		#region Ctor
        public BSeriesVideoDecoder(int encodeType, VideoResolution resolution, PixelFormat dstPixelFormat)
			: base()
		{
			InitDecoder(encodeType, resolution, dstPixelFormat);
		}

		private void InitDecoder(int encodeType, VideoResolution resolution, PixelFormat dstPixelFormat)
		{
			if (dstPixelFormat == PixelFormat.PIX_FMT_NONE)
				throw new UnrecognizedPixelFormatException(dstPixelFormat.ToString());
			this.resolution = resolution;
			this.DstWidth = resolution.Width;
			this.DstHeight = resolution.Height;
			// Enum.Parse of a numeric string returns that value even when no named member matches.
			this.encodeVideoType =
					(ENCODE_VIDEO_TYPE)
					Enum.Parse(typeof(ENCODE_VIDEO_TYPE), encodeType.ToString());
				this.dstPixelFormat = dstPixelFormat;

			VideoSource.HHAV_INFO avInfo = new VideoSource.HHAV_INFO();
			avInfo.nVideoEncodeType = (uint)encodeType;
			avInfo.nVideoWidth = (uint)resolution.Width;
			avInfo.nVideoHeight = (uint)resolution.Height;
			int ptr_size = Marshal.SizeOf(avInfo);
			avInfo_ptr = Marshal.AllocHGlobal(ptr_size);
			Marshal.StructureToPtr(avInfo, avInfo_ptr, true);
			this.capturedFrame = new IntPtr[4] { IntPtr.Zero, IntPtr.Zero, IntPtr.Zero, IntPtr.Zero };
			// YUV420P line sizes: at width 704 these are 704 for Y and 352 each for U and V.
			this.capturedFrameLinesize = new int[4] { resolution.Width, resolution.Width / 2, resolution.Width / 2, 0 };

			//Init convertor if need to scale or change format
			if (dstPixelFormat != PixelFormat.PIX_FMT_YUV420P)
			{
				this.colorSpaceConvertor = new ColorSpaceConverter(this.resolution, PixelFormat.PIX_FMT_YUV420P, dstPixelFormat);
			}
		}

	
		public override void InitSwsScale(int width, int height, PixelFormat dstPixFormat)
		{
			// This is a no-op unless size or format changes; it creates a converter if none
			// exists, so even a YUV420P target gets scaled.
			if (width != this.DstWidth || height != this.DstHeight
				|| this.dstPixelFormat != dstPixFormat)
			{
				this.DstWidth = width;
				this.DstHeight = height;
				this.dstPixelFormat = dstPixFormat;

				if (this.colorSpaceConvertor != null)
				{
					colorSpaceConvertor.InitSwsScale(new VideoResolution(this.DstWidth, this.DstHeight), dstPixelFormat);
					return;
				}
				else
				{
					this.colorSpaceConvertor = new ColorSpaceConverter(this.resolution, PixelFormat.PIX_FMT_YUV420P, dstPixelFormat);
					colorSpaceConvertor.InitSwsScale(new VideoResolution(this.DstWidth, this.DstHeight), dstPixelFormat);
				}
			}
		}
		#endregion
		#region Methods
		/// <summary>
		/// Disposes the native decoder and clears the extension flag, so decoding restarts from a
		/// fresh decoder state.
		/// </summary>
		public override void Reset()
		{
			lock (this.isDisposed)
			{
				if ((bool)this.isDisposed)
					return;

				isExtensionCompleted = false;

				if (_nativeDecoder != null)
				{
					try { _nativeDecoder.Dispose(); }
					catch { }
					finally { _nativeDecoder = null; }
				}
			}
		}
		public override IntPtr DecodeFrameToPtr(List<Peldatro.FFmpegWrapper.FrameData> frames, out int decodedFrameSize)
		{
			decodedFrameSize = 0;
			if (frames.Count == 0)
				return IntPtr.Zero;

			int i;
			lock (this.isDisposed)
			{
				if ((bool)this.isDisposed)
					return IntPtr.Zero;

				// C# locks are re-entrant, so Reset and the single-frame overload can take the
				// same lock here; each batch starts from a fresh decoder.
				Reset();
				if (HasExtensionHeader(frames[0].content_ptr, frames[0].content_length))
					ExtensionExecute(frames[0].content_ptr);
				for (i = 0; i < frames.Count; i++)
				{
					// Earlier frames are decoded only to build decoder state, and their output is
					// discarded; the last frame's result is returned.
					if (i < frames.Count - 1)
					{
						try
						{
							
							if (nativeDecoder != null)
								nativeDecoder.DecodeOneVideoFrame(frames[i].content_ptr, frames[i].content_length, avInfo_ptr);
						}
						catch (Exception ex)
						{
							// The exception is rethrown only if it is the first, of a new type, or
							// over a minute after the last recorded one; otherwise it is
							// swallowed.
							if (lastException == null || lastException.GetType() != ex.GetType()
								|| (DateTime.Now - lastExceptionTime).TotalMinutes > 1)
							{
								lastExceptionTime = DateTime.Now;
								lastException = ex;
								throw ex;
							}
						}
					}
					else
					{
						return DecodeFrameToPtr(frames[i].content_ptr, frames[i].content_length, false, out decodedFrameSize);
					}
				}
			}
			return IntPtr.Zero;
		}
		public override System.IntPtr DecodeFrameToPtr(IntPtr ptrEncodeFrame, int encodeFrameSize, bool isKey, out int decodedFrameSize)
		{
			IntPtr ptrDecodedFrame = IntPtr.Zero;
			decodedFrameSize = 0;

			lock (this.isDisposed)
			{
				if ((bool)this.isDisposed)
					return IntPtr.Zero;
				try
				{
					// If the list overload already parsed the header, the flag skips parsing it a
					// second time.
					if (!isExtensionCompleted && HasExtensionHeader(ptrEncodeFrame, encodeFrameSize))
						ExtensionExecute(ptrEncodeFrame);
					if(nativeDecoder != null)
					{
						ptrDecodedFrame = nativeDecoder.DecodeOneVideoFrame(ptrEncodeFrame, encodeFrameSize, avInfo_ptr);
						if (ptrDecodedFrame != IntPtr.Zero)
						{
							// For H265 the decoder emitted BGR24; converting it back gives the
							// same YUV420P layout as other formats.
							if (nativeVideoFormat == StreamFormat.H265)
							{
								rgbFrameData[0] = ptrDecodedFrame;
								capturedFrame[0] =
									rgbToYuvConvertor.ConvertFrame(rgbFrameData, rgbFrameLinesize);
								capturedFrame[1] = capturedFrame[0]
									+ resolution.Width * resolution.Height;
								capturedFrame[2] = capturedFrame[0]
									+ resolution.Width * resolution.Height * 5 / 4;
								ptrDecodedFrame = capturedFrame[0];
							}
							else
							{
								capturedFrame[0] = ptrDecodedFrame;
								// Planes are contiguous: at 704x576 Y is 405504 bytes, so U starts
								// at +405504 and V at +506880.
								capturedFrame[1] = capturedFrame[0]
									+ resolution.Width * resolution.Height;
								capturedFrame[2] = capturedFrame[0]
									+ resolution.Width * resolution.Height * 5 / 4;
							}

							// For 704x576 this is 704*576 + (352+352)*288 = 608256 bytes, which is
							// 1.5 times width*height.
							decodedFrameSize = capturedFrameLinesize[0] * resolution.Height
								+ (capturedFrameLinesize[1] + capturedFrameLinesize[2]) * (resolution.Height / 2);

							if (colorSpaceConvertor != null)
							{
								// The converter's output pointer and size replace the raw YUV
								// values.
								ptrDecodedFrame = colorSpaceConvertor.ConvertFrame(capturedFrame, capturedFrameLinesize);
								decodedFrameSize = colorSpaceConvertor.ResizedFrameSize;
							}
						}
					}
				}
				catch (Exception ex)
				{
					if (lastException == null || lastException.GetType() != ex.GetType()
						|| (DateTime.Now - lastExceptionTime).TotalMinutes > 1)
					{
						lastExceptionTime = DateTime.Now;
						lastException = ex;
						throw ex;
					}
				}
			}
			return ptrDecodedFrame;
		}
		/// <summary>
		/// The size check alone decides whether a header is present; its contents are checked by
		/// CheckExtFlag in ExtensionExecute.
		/// </summary>
		private static bool HasExtensionHeader(IntPtr ptrEncodeFrame, int encodeFrameSize)
		{
			if (ptrEncodeFrame == IntPtr.Zero)
				return false;
			long headSize = (long)Marshal.SizeOf(typeof(HV_FRAME_HEAD))
				+ Marshal.SizeOf(typeof(_EXT_FRAME_VIDEO_HEAD));
			return encodeFrameSize >= headSize;
		}
		private void ExtensionExecute(IntPtr ptrEncodeFrame)
		{
			//Extension

			_EXT_FRAME_VIDEO_HEAD extframe = new _EXT_FRAME_VIDEO_HEAD();
			// The extension header sits directly after HV_FRAME_HEAD.
			extframe
				= (_EXT_FRAME_VIDEO_HEAD)Marshal.PtrToStructure(ptrEncodeFrame + Marshal.SizeOf(typeof(HV_FRAME_HEAD)),
				typeof(_EXT_FRAME_VIDEO_HEAD));
			// If the flag check fails, the format and encode type keep their old values, but the
			// header still counts as handled.
			if (extframe.CheckExtFlag()) 
			{
                HHAV_INFO avInfo = (HHAV_INFO)Marshal.PtrToStructure(avInfo_ptr, typeof(VideoSource.HHAV_INFO));
                avInfo.nVideoEncodeType = extframe.szFrameInfo.nVideoEncodeType;
                Marshal.StructureToPtr(avInfo, avInfo_ptr, true);

                // Codes 3 and 4 both select H265, and any unlisted code falls back to H264.
                switch (extframe.szFrameInfo.nVideoEncodeType)
                {
                    case 0: nativeVideoFormat = StreamFormat.MPEG4; break;
                    case 1: nativeVideoFormat = StreamFormat.H264; break;
                    case 2: nativeVideoFormat = StreamFormat.MJPEG; break;
                    case 5: nativeVideoFormat = StreamFormat.E_STREAM_M3G; break;
                    case 3:
                    case 4: nativeVideoFormat = StreamFormat.H265; break;
                    default: nativeVideoFormat = StreamFormat.H264; break;
				}
			}
			isExtensionCompleted = true;
		}

		#endregion

		#region IDisposable Members
		/// <summary>
		/// Each native object is released with errors swallowed and its field nulled, so a second
		/// call skips it.
		/// </summary>
		public override void Dispose()
		{
			base.Dispose();
			if (_nativeDecoder != null)
			{
				try { _nativeDecoder.Dispose(); }
				catch { }
				finally { _nativeDecoder = null; }
			}
			if (colorSpaceConvertor != null)
			{
				try { colorSpaceConvertor.Dispose(); }
				catch { }
				finally { colorSpaceConvertor = null; }
			}
			if (rgbToYuvConvertor != null)
			{
				try { rgbToYuvConvertor.Dispose(); }
				catch { }
				finally { rgbToYuvConvertor = null; }
			}
			if (avInfo_ptr != IntPtr.Zero)
			{
				try { Marshal.FreeHGlobal(avInfo_ptr); }
				catch { }
				finally { avInfo_ptr = IntPtr.Zero; }
			}
		}
		#endregion
	}
}
