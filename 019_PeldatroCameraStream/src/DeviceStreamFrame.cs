/*
 * Represents one media frame, whose wire form is a fixed binary header followed by the frame
 * payload. The nested Header marshals the frame type, the time as DateTime binary and the
 * timestamp to and from raw bytes. ParsingBuffer reads that header and then hands the remaining
 * bytes to the base StreamFrame parser. CopyTo writes the header and then the payload. The payload
 * lives either in a managed array or in unmanaged memory, and the isByteArrValid flag, set by the
 * two Fill overloads, decides which one Content and CopyTo read from.
 */
using System;
using System.Collections.Generic;
using System.Text;
using System.Runtime.InteropServices;
using VideoSource;
using Peldatro.DirectShowFilterInterfaces;

namespace Peldatro.CameraStream {
	public class DeviceStreamFrame : StreamFrame {
		#region 上层向下发送区
		#region Constant
		/// <summary>
		/// The header's marshalled byte size, shared by every frame.
		/// </summary>
		public int HeaderLength { get { return Header.length; } }

		public const string boundary = "--<boundary>\r\n";
		public static readonly byte[] boundaryBytes = Encoding.ASCII.GetBytes(boundary);
		#endregion

		#region Classes

		/// <summary>
		/// The sequential layout fixes the field order as frameType, frameTime, timeStamp. Padding
		/// can make the marshalled size larger than 16 bytes, and with default packing it is
		/// typically 24.
		/// </summary>
		[StructLayout(LayoutKind.Sequential)]
		private class Header {
			#region Constant

			public static readonly int length = Marshal.SizeOf(typeof(Peldatro.CameraStream.DeviceStreamFrame.Header));

			#endregion

			#region Member variables

			/// <summary>
			/// Stored as an int, but written and read only through Int16, so just the low 16 bits
			/// of the FrameType value carry over.
			/// </summary>
			private int frameType = 0;
			private long frameTime = 0;
			private uint timeStamp = 0;

			#endregion

			#region Constructed functions

			public Header() {

			}

			public Header(StreamFrame streamFrame) {
				this.FrameType = streamFrame.Type;
				this.FrameTime = streamFrame.FrameTime;
				this.timeStamp = streamFrame.TimeStamp;
			}
			#endregion

			#region Properties

			public FrameType FrameType {
				// Any exception thrown during the conversion makes the getter return
				// FrameType.Unknown.
				get { try { return (FrameType)(Int16)this.frameType; } catch { return Peldatro.CameraStream.FrameType.Unknown; } }
				set { this.frameType = (Int16)value; }
			}

			public DateTime FrameTime {
				// FromBinary throws on a malformed value. The getter catches that and returns
				// DateTime.MinValue instead.
				get { try { return DateTime.FromBinary(this.frameTime); } catch { return DateTime.MinValue; } }
				set { this.frameTime = value.ToBinary(); }
			}

			public uint TimeStamp {
				get { return this.timeStamp; }
				set { this.timeStamp = value; }
			}
			#endregion

			#region Functions of field variables operation
			/// <summary>
			/// fill header instance from info from specific buffer
			/// </summary>
			/// <param name="buffer">buffer with info</param>
			/// <param name="offset">offset from which we try get info</param>
			/// <param name="bufferLength">effective data length in buffer</param>
			public void Fill(byte[] buffer, ref int offset, int bufferLength) {
				IntPtr ptr = IntPtr.Zero;

				try {
					// Both checks must pass: the array must hold length bytes past offset, and
					// bufferLength must be at least length. For example, with length 24, offset
					// 100 and a 110-byte array, the first check throws. Either failure comes out
					// wrapped as DeviceStreamFrameHeaderFillException.
					if (buffer.Length < offset + length) {
						throw new NotEnoughBufferDataException(buffer.Length, offset + length);
					}

					if (bufferLength < length) {
						throw new NotEnoughBufferDataException(bufferLength, length);
					}

					// The bytes are copied into unmanaged memory so that PtrToStructure can build
					// a Header from them.
					ptr = Marshal.AllocHGlobal(length);

					Marshal.Copy(buffer, offset, ptr, length);

					Header tempHeader = (Header)Marshal.PtrToStructure(ptr, typeof(Header));

					this.frameType = tempHeader.frameType;
					this.frameTime = tempHeader.frameTime;
					this.timeStamp = tempHeader.timeStamp;

					// offset moves forward only on success, so the caller continues reading at the
					// first payload byte.
					offset += length;
				}
				catch (System.Threading.ThreadAbortException) { throw; }
				catch (Exception e) {
					throw new DeviceStreamFrameHeaderFillException(e);
				}
				finally {
					// The unmanaged block is freed on every path. Errors from freeing it are
					// ignored.
					if (ptr != IntPtr.Zero) {
						try { Marshal.FreeHGlobal(ptr); }
						catch { }
						finally { ptr = IntPtr.Zero; }
					}
				}
			}

			public Header(byte[] buffer, ref int offset, int bufferLength) {
				this.Fill(buffer, ref offset, bufferLength);
			}

			public byte[] ToByteArray() {
				byte[] result = new byte[length];

				this.CopyTo(result, 0);

				return result;
			}

			public void CopyTo(byte[] destination, int startIndex) {
				IntPtr ptr = IntPtr.Zero;
				try {
					ptr = Marshal.AllocHGlobal(length);
					Marshal.StructureToPtr(this, ptr, true);
					Marshal.Copy(ptr, destination, startIndex, length);
				}
				catch (System.Threading.ThreadAbortException) { throw; }
				catch (Exception e) {
					throw new FrameHeaderCopyException(e);
				}
				finally {
					if (ptr != IntPtr.Zero) {
						try { Marshal.FreeHGlobal(ptr); }
						catch { }
						finally { ptr = IntPtr.Zero; }
					}

				}
			}
			#endregion
		}
		#endregion

		#region Member variables
		/// <summary>
		/// A reusable unmanaged scratch block for CopyTo. It is allocated on first use and freed in
		/// Dispose.
		/// </summary>
		private IntPtr headerPtr = IntPtr.Zero;

		#endregion

		#region Constructed functions
		public DeviceStreamFrame(StreamFrame streamFrame) : base(streamFrame) { }
		public DeviceStreamFrame(byte[] content, int length, FrameType type, DateTime frameTime) : base(content,length,type,frameTime) { }
		public DeviceStreamFrame(int totalLength, StreamInfo streamInfo) : base(totalLength,streamInfo) { }
		public DeviceStreamFrame(IntPtr contentPtr, int length, FrameType type, DateTime frameTime, uint timeStamp) : base(contentPtr, length, type, frameTime, timeStamp) { }
		#endregion

		#region Properties

		public override FrameType Type {
			get { return base.type; }
			set { base.type = value; }
		}

		public override bool IsVideo {
			// Five frame types count as video: plain, I, P, B and S.
			get { return (this.type == FrameType.Video || this.type == FrameType.Video_I || this.type == FrameType.Video_P || this.type == FrameType.Video_B || this.type == FrameType.Video_S); }
		}

		public override bool IsAudio {
			get { return (this.type == FrameType.Audio); }
		}

		/// <summary>
		/// When the data is in unmanaged memory, the getter copies frameLength bytes into the
		/// managed array. The array is reallocated only if it is too small, so it can be longer
		/// than the frame.
		/// </summary>
		public override byte[] Content {
			get {
				if (this.isByteArrValid) return base.Content;

				if (this.content == null || this.content.Length < this.frameLength) {
					this.content = new byte[this.frameLength];
				}
				Marshal.Copy(this.contentPtr, this.content, 0, this.frameLength);
				return this.content;
			}
			set {
				base.Content = value;
			}
		}

		#endregion

		#region Functions of field variables operation

		/// <summary>
		/// parsing data from buffer
		/// </summary>
		/// <remarks>data in buffer should be assembly from frames, boudaries, header and content by turn </remarks>
		public override void ParsingBuffer(byte[] buffer, int offset, int length,bool withoutLineParsing = true) {
			// Example: with offset 0, length 1024 and a 24-byte header, the base parser receives
			// offset 24 and length 1000.
			int preOffset = offset;
			Header receivedHeader = new Header(buffer, ref offset, length);
			this.type = receivedHeader.FrameType;
			this.frameTime = receivedHeader.FrameTime;
			base.ParsingBuffer(buffer, offset, length - (offset - preOffset), withoutLineParsing);
			// frameLength takes the length that the base parser has just set.
			this.frameLength = this.length;
			this.TimeStamp = receivedHeader.TimeStamp;
		}

		/// <summary>
		/// Copies length bytes starting at offset into the managed array, which is reused unless it
		/// is too small. isByteArrValid is then set to true so readers use the array.
		/// </summary>
		public void Fill(byte[] content, int length, FrameType type, DateTime frameTime, uint timeStamp, int offset = 0)
		{
			this.type = type;
			this.FrameTime = frameTime;
			this.timeStamp = timeStamp;
            this.length = this.frameLength = length;
			if (this.content == null || this.content.Length < frameLength)
			{
                this.content = new byte[frameLength];
			}
			Buffer.BlockCopy(content, offset, this.content, 0, length);
			isByteArrValid = true;
		}

		public void Fill(IntPtr contentPtr, int length, FrameType type, DateTime frameTime, uint timeStamp)
		{
			this.type = type;
			this.FrameTime = frameTime;
			this.timeStamp = timeStamp;
			this.length = this.frameLength = length;

            // The unmanaged buffer only ever grows. The old block is freed before a larger one is
            // allocated, and maxLenght keeps track of the current capacity.
            if (maxLenght < frameLength)
            {
                if(this.contentPtr != IntPtr.Zero) Marshal.FreeHGlobal(this.contentPtr);
                maxLenght = frameLength;
                this.contentPtr = Marshal.AllocHGlobal(maxLenght);
            }
			ToolsClass.memcpy(this.contentPtr, contentPtr, length);
			// Readers now take the payload from contentPtr instead of the array.
			isByteArrValid = false;
		}

		public byte[] HeaderToByteArray() {
			Header tempHeader = new Header(this);
			return tempHeader.ToByteArray();
		}

		/// <summary>
		/// destination must have HeaderLength plus length bytes free from startIndex. For example,
		/// a 24-byte header and a 1000-byte payload written at 0 fill bytes 0 to 1023.
		/// </summary>
		public void CopyTo(byte[] destination, int startIndex) {
			if (this.headerPtr == IntPtr.Zero) {
				this.headerPtr = Marshal.AllocHGlobal(this.HeaderLength);
			}
			Marshal.StructureToPtr(new Header(this), this.headerPtr, true);
			Marshal.Copy(this.headerPtr, destination, startIndex, this.HeaderLength);
			startIndex += this.HeaderLength;

			if (this.isByteArrValid) {
				Buffer.BlockCopy(this.Content, 0, destination, startIndex, this.length);
			} else {
				Marshal.Copy(this.contentPtr, destination, startIndex, this.length);
			}
		}


		/// <summary>
		/// Frees the header scratch block after the base class has released its own resources.
		/// Errors from freeing are ignored.
		/// </summary>
		public override void Dispose() {
			base.Dispose();
			if (this.headerPtr != IntPtr.Zero) {
				try { Marshal.FreeHGlobal(this.headerPtr); }
				catch { }
				finally { this.headerPtr = IntPtr.Zero; }
			}
		}

		#endregion

		#endregion
	}
}
