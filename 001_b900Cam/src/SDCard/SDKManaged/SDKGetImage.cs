/*
 * Logs on to a camera server over a TCP socket and grabs one image that arrives as a series of
 * packets. OpenSession connects, sends a logon header with encrypted credentials, and reads back
 * the reply header and server info. GetImage then sends a grab command on the same session.
 * Reception alternates asynchronously between a fixed-size picture header and its payload, adding
 * each payload to a shared list. When the last packet arrives, data stops coming, or Dispose runs,
 * a manual-reset event releases the caller, which joins the payloads in order.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Net;
using System.Net.Sockets;
using System.Runtime.InteropServices;
using System.Threading;
using Peldatro.BSeries.CamSettings;
using Peldatro.BSeries.Interface;
using VideoSource;

namespace b900Cam.SDCard.SDKManaged
{
    public class SDKGetImage: IDisposable 
    {
		/// <summary>
		/// Passed by value as the async state, so each handler works on its own copy and passes the
		/// changed copy on to the next receive.
		/// </summary>
		private struct PartPic
		{
			public Socket Socket;
			public byte[] Buffer;
			public _NET_PIC_HEAD Head;
		}

		public _LOGON_SERVER_INFO ServerInfo;
		public SessionParams Session;
		private readonly ManualResetEvent _asyncWaitHandle;
		private readonly int _headerLength;
		private readonly List<byte[]> _result;
		/// <summary>
		/// 0 while live and 1 after Dispose; Interlocked is used so the polling loop on another
		/// thread sees the change.
		/// </summary>
		private int _isDispose;

		public SDKGetImage() 
		{		
			_asyncWaitHandle = new ManualResetEvent(false);          
			_headerLength = Marshal.SizeOf(typeof (_NET_PIC_HEAD));
			_result = new List<byte[]>();
			_isDispose = 0;
		}

		public HHERR_CODE OpenSession(SessionParams ssParams)
		{
			Session = ssParams;
               // A timeout of zero or less leaves the socket's own send and receive timeouts
               // unchanged.
               if(ssParams.SocketRSTimeout > 0)
                      ssParams.Socket.SendTimeout = ssParams.Socket.ReceiveTimeout = ssParams.SocketRSTimeout;

			ssParams.Socket.Connect(new IPEndPoint(IPAddress.Parse(ssParams.ConString.ip), (int)ssParams.ConString.port));
			if(ssParams.Socket.Connected){
				var accept = new _ACCEPT_HEAD(Functions.EncriptString(ssParams.ConString.login), Functions.EncriptString(ssParams.ConString.password),
					Functions.EncriptString("")) {nFlag = 0x4567, nSockType = 5/* HH_SOCK_MON */};
				byte[] acceptByte = accept.StructToByte();
				byte[] arBuff = new byte[Marshal.SizeOf(typeof(_COMM_HEAD))];
				ssParams.Socket.Send(acceptByte, acceptByte.Length, SocketFlags.None);
				ssParams.Socket.Receive(arBuff);
				var head = (_COMM_HEAD)arBuff.ByteToStruct(typeof(_COMM_HEAD));
				var ierRes = (HHERR_CODE)head.nErrorCode;
				if (HHERR_CODE.HHERR_SUCCESS == ierRes)
				{
					// LOGON success
					arBuff = new byte[Marshal.SizeOf(typeof(_LOGON_SERVER_INFO))];
					ssParams.Socket.Receive(arBuff);
					ServerInfo = (_LOGON_SERVER_INFO)arBuff.ByteToStruct(typeof(_LOGON_SERVER_INFO));      

					// Any 16 extra bytes already buffered after the server info are read and
					// discarded.
					if(ssParams.Socket.Available >= 16){
						arBuff = new byte[16];
						ssParams.Socket.Receive(arBuff, arBuff.Length, SocketFlags.None);
					}
				}

				return ierRes;
			}
			return HHERR_CODE.HHERR_NET_CONNECT;
		}

		public byte[] GetImage()
		{
			// Reset comes before the send so that a Set left over from an earlier grab cannot
			// release WaitOne early.
			_asyncWaitHandle.Reset();
			_result.Clear();
			var mn = new _COMM_HEAD {nFlag = 0x4567, nLogonID = Session.LogonID, nCommand = _HHNET_CMD_TYPE.HH_GRAB_IMAGE};
			var send = mn.StructToByte();
			Session.Socket.Send(send, send.Length, SocketFlags.None);
			var part = new PartPic {Socket = Session.Socket};
			PicHead(part);
			// Waits with no timeout, so a handler or Dispose must call Set.
			_asyncWaitHandle.WaitOne();
			return _result.SelectMany(a => a).ToArray();
		}

		private void AsyncPicHeadHandler(IAsyncResult aResult)
		{
			try
			{
				var part = (PartPic)aResult.AsyncState;
				part.Socket.EndReceive(aResult);
				part.Head = (_NET_PIC_HEAD)part.Buffer.ByteToStruct(typeof(_NET_PIC_HEAD));
				// A negative size, or a payload that is not fully buffered before the timeout,
				// ends the grab with only the payloads collected so far.
				if(part.Head.nBufferSize >= 0 && WaitData(part.Head.nBufferSize, part))
				{
					part.Buffer = new byte[part.Head.nBufferSize];
					part.Socket.BeginReceive(part.Buffer, 0, part.Head.nBufferSize, SocketFlags.None ,AsyncDataPicHandler, part);
				}
				else
				{
					_asyncWaitHandle.Set();
				}
			}
		        catch
			{
				try { _asyncWaitHandle.Set(); } catch (ObjectDisposedException) { }
		        }
		}

		private void AsyncDataPicHandler(IAsyncResult aResult)
		{
			try
			{
				var part = (PartPic)aResult.AsyncState;
				part.Socket.EndReceive(aResult);
				_result.Add(part.Buffer);
				// Packet numbers start at zero: with a count of 3 the packets are 0, 1 and 2, and
				// after packet 2 the check 2 >= 2 ends the grab.
				if(part.Head.nPakcetNo >= part.Head.nPakcetCount - 1)
				{
					_asyncWaitHandle.Set();
				}
				else
				{
					if(WaitData(_headerLength, part))
					{
						PicHead(part);
					}
					else
					{
						_asyncWaitHandle.Set();
					}
				}
			}
			catch
			{
				try { _asyncWaitHandle.Set(); } catch (ObjectDisposedException) { }
			}
		}

		/// <summary>
		/// Polls Available every millisecond until compValue bytes are buffered, and returns false
		/// on timeout or after Dispose.
		/// </summary>
		private bool WaitData(int compValue, PartPic part)
		{
			DateTime start = DateTime.Now;
			while(IsWork(start))
			{
				if(part.Socket.Available >= compValue)
				{
					return true;
				}
				Thread.Sleep(1);
			}
			return false;
		}

		private bool IsWork(DateTime start)
		{
			if(Interlocked.CompareExchange(ref _isDispose, 0, 0) == 1)
			{
				return false;
			}
			int milliseconds = (int)(DateTime.Now - start).TotalMilliseconds;
			// A ReceiveTimeout of zero or less means wait without limit; with 5000 the loop gives
			// up after 5 seconds.
			return Session.Socket.ReceiveTimeout <= 0 || milliseconds < Session.Socket.ReceiveTimeout;
		}

		private void PicHead(PartPic part)
		{
			part.Buffer = new byte[_headerLength];
			part.Socket.BeginReceive(part.Buffer, 0, _headerLength, SocketFlags.None, AsyncPicHeadHandler, part);
		}

		public void Dispose()
		{
			// Exchange makes every call after the first do nothing.
			if(Interlocked.Exchange(ref _isDispose, 1) == 0)
			{
				// Set comes before Dispose so that a caller blocked in GetImage returns.
				_asyncWaitHandle.Set();
				_asyncWaitHandle.Dispose();
				_result.Clear();
				if(Session.Socket != null) {
					try{
						Session.Socket.Close();
						Session.Socket.Dispose();
					}catch{
					}
				}
			}
		}
	}
}
