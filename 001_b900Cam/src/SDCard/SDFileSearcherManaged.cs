/*
 * Searches a camera's SD card for recorded files over a socket session. OpenSession connects the
 * socket, logs on, and stores the logon ID and new-search support in the session parameters, which
 * are then passed to the constructor. For each day-sized interval, PerformSearch sends a file
 * search request. As portions of the response arrive, a callback cuts them into fixed-size
 * records, and each record not seen before becomes a FrameStream, a descriptor row and a progress
 * event. The B9xx variant sends the older search command with a text payload.
 */
using System;
using System.Net.Sockets;
using System.Net;
using System.Linq;
using b900Cam.SDK;
using Peldatro.BSeries.Interface;
using VideoSource;
using Peldatro.RecordFileStream;
using System.Data;
using System.Threading;
using Peldatro.BSeries.CamSettings;
using Peldatro.Camera;
using System.Runtime.InteropServices;

namespace b900Cam.SDCard
{
	public class SDFileSearcherManaged: SDFileSearcherBase
	{
        /// <summary>
        /// This is the socket connected by OpenSession; every request of this searcher uses it, and
        /// Dispose closes it.
        /// </summary>
        protected Socket socket;
        protected int logonID;

		public SDFileSearcherManaged(SearchSessionParamsManaged ssParams): base(ssParams.ConString, ssParams.SearchTimeout)
		{
			logonID = ssParams.LogonID;
			conString = ssParams.ConString;
			socket = ssParams.Socket;
		}
  
		// static methods:
		public static void OpenSession(SearchSessionParamsManaged ssParams)
		{
			// Static because it runs before the searcher exists and fills ssParams for its
			// constructor.
			HHERR_CODE logonResult = HHERR_CODE.HHERR_SUCCESS;
 
          log4net.ILog sLog = log4net.LogManager.GetLogger(typeof(SDFileSearcherManaged).FullName + "_OpenSession");
			if(sLog.IsDebugEnabled)
				sLog.DebugFormat(LogMessages.Log_SDFS_OpenSession, ssParams.ConString.ip, ssParams.SocketRSTimeout);

			try
			{
				// A timeout of 0 or less leaves the socket's timeouts untouched.
				if(ssParams.SocketRSTimeout > 0)
					ssParams.Socket.SendTimeout = ssParams.Socket.ReceiveTimeout = ssParams.SocketRSTimeout;

				ssParams.Socket.Connect(new IPEndPoint(IPAddress.Parse(ssParams.ConString.ip), (int)ssParams.ConString.port));

				SDKRequest request = SDKRequest.CreateAcceptHeadRequest(ssParams.Socket, SOCK_TYPE.HH_SOCK_WATCH, ssParams.ConString, "");
              request.Log = sLog;
				SDKResponse response = request.GetResponse();
				_COMM_HEAD responseHead = response.ResponseHead;

               // The device reports support for the newer search by answering with
               // HH_NEW_SEARCH_REC_FILE in the command field.
               ssParams.IsNewSearchSupported = responseHead.nCommand == _HHNET_CMD_TYPE.HH_NEW_SEARCH_REC_FILE;
               ssParams.LogonID = responseHead.nLogonID;
               // The logon code only decides whether the success message is logged; a failure code
               // raises no exception here.
               logonResult = (HHERR_CODE)responseHead.nErrorCode;

				if(sLog.IsDebugEnabled && logonResult == HHERR_CODE.HHERR_SUCCESS)
                   sLog.DebugFormat(LogMessages.Log_SDFS_OpenSessionSuccessfull, ssParams.ConString.ip, ssParams.IsNewSearchSupported, ssParams.LogonID);
			}
			catch (ThreadAbortException){ }
			catch (Exception ex)
			{
                   throw new OpenFileSearchSessionException(ssParams.ConString.ip, ex); 
			}
		} // OpenSession
		
      // Executor:
      protected override void PerformSearch(TimeSpanBound interval)
      {
          try
          {
				// A span over one day throws into the general handler below, which wraps it as
				// PerformFileSearchException.
				if(interval == null || interval.highBound.Subtract(interval.lowBound).TotalDays > 1) // invalid interval specified
					throw new ArgumentOutOfRangeException("interval");

          			// GetSearchInfoStruct is stricter and rejects 86400 seconds or more, so an
          			// interval of exactly one day passes the check above but fails there.
          			INNER_SEARCH_REC_FILE_EX srParams = GetSearchInfoStruct(interval, snapshot);

              SDKRequest request = SDKRequest.CreateRequest(socket, _HHNET_CMD_TYPE.HH_SEARCH_REC_FILE_EX, srParams);
              request.Priority = 1;
              request.LogonId = logonID;
              request.Timeout = searchTimeout;
              request.UseSegmentSizeTerminationHeuristic = true;
              request.Log = log;

              // The callback is registered before GetResponse, so records are parsed as each
              // portion of the response arrives rather than after the whole reply.
              request.RegisterIntermediateResponseCallback(IntermediateResponseCallback, 0);
              request.GetResponse();
		}
      catch (ThreadAbortException){ }
      catch (SDKResponseCodeException ex) // no video file in the interval is not an error
           {
				// An empty day answers with HHERR_NO_VIDEO_FILE; it is swallowed, so
				// GetFrameStreams records no fault for that day.
				if(ex.ErrorCode != HHERR_CODE.HHERR_NO_VIDEO_FILE)
				{
                	   throw new PerformFileSearchException(conString.ip, interval, ex);
				}
           }
           catch(Exception ex)
           {
                   throw new PerformFileSearchException(conString.ip, interval, ex);
           }
	} // PerformSearch

	private INNER_SEARCH_REC_FILE_EX GetSearchInfoStruct(TimeSpanBound interval, bool snapshot)
	{
		// A full piece from GetSearchIntervals, 00:00 to 23:59, is 86340 seconds and passes.
		if(interval.TotalSeconds >= 86400)
			throw new ArgumentException("", "interval");

        // Convert.ToByte throws OverflowException for channels above 255. With snapshot set,
        // SD_SNAPSHOT is OR-ed onto ALL_REC_TYPE so that both kinds are listed.
        INNER_SEARCH_REC_FILE_EX srParams = new INNER_SEARCH_REC_FILE_EX() {
                nOpenChannel = Convert.ToByte((int)conString.channel),
              	nRecType = snapshot ? HIDISK_RECTYPE_EX.ALL_REC_TYPE | HIDISK_RECTYPE_EX.SD_SNAPSHOT : HIDISK_RECTYPE_EX.ALL_REC_TYPE,
                tmStart = (uint)new HH_TIME(interval.lowBound).dwLongTime,
                tmEnd = (uint)new HH_TIME(interval.highBound).dwLongTime,
                rsvd = new byte[2]
              };
		return srParams;
	}

	// struct _SEARCH_REC_FILE_EX
	private void IntermediateResponseCallback(byte[] portionBytes)
	{
		IntPtr searchRecPtr = IntPtr.Zero;
		try
		{
			// using HH_FILE_INFO_EX:
			int sizeofSearchRec = Marshal.SizeOf(typeof(HH_FILE_INFO_EX));
			int fileInfoSize = sizeofSearchRec - 260; // the received record is 260 bytes shorter than HH_FILE_INFO_EX.
			// One unmanaged buffer of the full structure size is reused for every record and freed
			// in finally.
			searchRecPtr = Marshal.AllocHGlobal(sizeofSearchRec);
			// until keeps reads to whole records. With fileInfoSize N and 2N+5 bytes, records at
			// offsets 0 and N are parsed, i ends at 2N, and the 5 trailing bytes are skipped,
			// which the debug log shows by comparing i with the length.
			int i = 0, until = portionBytes.Length - fileInfoSize + 1;
			for(; i < until; i += fileInfoSize){
				Marshal.Copy(portionBytes, i, searchRecPtr, fileInfoSize);
				FillFileInfo(searchRecPtr, snapshot);
			}
			if(log.IsDebugEnabled)
				log.DebugFormat(LogMessages.Log_SDFS_ResponseAnalysisFinished, "CommBuffer", i, portionBytes.Length);
		}
		finally
		{
			if (searchRecPtr != IntPtr.Zero)
				Marshal.FreeHGlobal(searchRecPtr);
		}
	} // IntermediateResponseCallback

	private void FillFileInfo(IntPtr fileInfoPtr, bool snapshot)
	{
		HH_FILE_INFO_EX searchRecord = (HH_FILE_INFO_EX)Marshal.PtrToStructure(fileInfoPtr, typeof(HH_FILE_INFO_EX));

		DateTime start = HH_TIME.ToDateTime(searchRecord.tmStart);
		DateTime end = HH_TIME.ToDateTime(searchRecord.tmEnd);
		if(log.IsDebugEnabled){
			string recType = "";
			int fileSize = searchRecord.nRecSize;
			HIDISK_RECTYPE_EX nRecType = searchRecord.nRecType;
			// For the log only: snapshot records print their size as is, and other records are
			// scaled from kilobytes to bytes.
			if(nRecType.HasFlag(HIDISK_RECTYPE_EX.SD_SNAPSHOT)){
				recType = HIDISK_RECTYPE_EX.SD_SNAPSHOT.ToString() + ", " + (nRecType ^ HIDISK_RECTYPE_EX.SD_SNAPSHOT).ToString();
			}else{
				fileSize *= 1024;	// KB.
                recType = nRecType.ToString();
			}

			log.DebugFormat(LogMessages.Log_SDFS_RecordFound,           // One record.
                    conString.ip, recType, start.ToString("yyyy.MM.dd HH:mm:ss"), end.ToString("yyyy.MM.dd HH:mm:ss"), fileSize);
		}

		// The name has the form yyyyMMddHHmmss-yyyyMMddHHmmss and is written into the record, so
		// the FrameStream carries the same key as the dictionary and the descriptor row.
		string fileName = string.Format("{0}-{1}", start.ToString("yyyyMMddHHmmss"), end.ToString("yyyyMMddHHmmss"));
		searchRecord.szFileName = ToolsClass.StrToByte(fileName);
		// Records repeated across portions or searches produce the same name and are skipped, so
		// each file is reported once.
		if(!sdFileStreams.Keys.Contains(fileName)){
			FrameStream file = new FrameStreamNetworkOnBSeries(conString, searchRecord);
			DataRow row = CreateDescriptorRow(sdFileDescriptions, conString, start, "", fileName, 0, end);
			sdFileDescriptions.Rows.Add(row);
			sdFileStreams.Add(fileName, file);

			// Unlike the per-interval status event, this one carries the new file and its row.
			OnProgressChanged(new GetFrameStreamsInProgressArgs(sdFileStreams.Count, file, row, snapshot)); // news
		}
	} // FillFileInfo

	protected override void Dispose(bool disposing)
	{
		// The disposing flag is not consulted, so the finalizer also closes the socket. Errors are
		// ignored and the field is nulled, so a second call does nothing.
		if(socket != null) {
			try{
				socket.Close();
				socket.Dispose();
			}catch{
			}finally{
				socket = null;
			}
		}
	}
	}

// Restricted serie
public class SDFileSearcherB9xxManaged : SDFileSearcherManaged
{
    public SDFileSearcherB9xxManaged(SearchSessionParamsManaged ssParams)
        : base(ssParams)
    {
    }

    // Executor:
    protected override void PerformSearch(TimeSpanBound interval)
    {
        try
        {
            if(interval == null || interval.highBound.Subtract(interval.lowBound).TotalDays > 1) // invalid interval specified
					throw new ArgumentOutOfRangeException("interval");

				// The older command takes a byte payload of times and folder path instead of the
				// structure the base class sends.
				byte[] srParams = GetSearchInfoStruct(interval, snapshot);

            SDKRequest request = SDKRequest.CreateRequest(socket, _HHNET_CMD_TYPE.HH_SEARCH_REC_FILE, srParams);
            request.Priority = 1; 
            request.LogonId = logonID;
            request.Timeout = searchTimeout;
            request.UseSegmentSizeTerminationHeuristic = true;
            request.Log = log;

            request.RegisterIntermediateResponseCallback(IntermediateResponseCallback, 0);
            request.GetResponse();

        }
        catch (ThreadAbortException){ }
        catch (SDKResponseCodeException ex) // no video file in the interval is not an error
        {
            if(ex.ErrorCode != HHERR_CODE.HHERR_NO_VIDEO_FILE)
                throw new PerformFileSearchException(conString.ip, interval, ex);
        }
        catch (Exception ex)
        {
            throw new PerformFileSearchException(conString.ip, interval, ex); 
        }
    } // PerformSearch

    private HHERR_CODE CloseSession()
    {
        HHERR_CODE closeResult = 0;
        IntPtr ptr = IntPtr.Zero;

        if (log.IsDebugEnabled)
            log.Debug("Closing search session.");

        try
        {
            // The stop command is a bare header. It is marshalled into unmanaged memory, copied
            // out as bytes and sent, and the reply is read into the same buffer.
            int len = Marshal.SizeOf(typeof(_COMM_HEAD));
            ptr = Marshal.AllocHGlobal(len);
            byte[] buffer = new byte[len];

            _COMM_HEAD closeCommand = new _COMM_HEAD()
            {
                nCommand = _HHNET_CMD_TYPE.HH_STOP_SEARCH_REC_FILE,
                nErrorCode = 0,
                nLogonID = logonID,
                nFlag = 0x4567, // HHFLAG_NORMAL
                nBufSize = 0,
                nPriority = 1
            };

            Marshal.StructureToPtr(closeCommand, ptr, true);
            Marshal.Copy(ptr, buffer, 0, len);

            socket.Send(buffer, buffer.Length, SocketFlags.None);
            int bytesRecieved = socket.Receive(buffer, len, SocketFlags.None);

            // The reply is decoded only when a full header arrived in this one Receive; otherwise
            // closeResult stays 0.
            if (bytesRecieved == len)
            {
                Marshal.Copy(buffer, 0, ptr, len);
                closeCommand = (_COMM_HEAD)Marshal.PtrToStructure(ptr, typeof(_COMM_HEAD));
                closeResult = (HHERR_CODE)closeCommand.nErrorCode;
            }
        }
        catch (ThreadAbortException){ }
        catch (Exception ex)
        {
            // Failures are wrapped in a plain Exception named after the method; the unmanaged
            // buffer is freed either way.
            throw new Exception("CloseSession", ex); 
        }
        finally
        {
            if (ptr != IntPtr.Zero)
                Marshal.FreeHGlobal(ptr);
        }

        return closeResult;
    }

    private byte[] GetSearchInfoStruct(TimeSpanBound interval, bool snapshot)
    {
        byte[] begin = ToolsClass.StrToByte(interval.lowBound.ToString("HH:mm"));
        byte[] end = ToolsClass.StrToByte(interval.highBound.ToString("HH:mm"));
        // Payload layout: one zero byte from the new array, then the start as HH:mm, the end as
        // HH:mm, and the folder path #yyyy-MM-dd\ipcam\N. N is the channel plus one, so channel 0
        // searches folder 1, and the date comes from the low bound only.
        byte[] foldPath = ToolsClass.StrToByte(@"#" + interval.lowBound.ToString("yyyy-MM-dd") + @"\ipcam\" + (conString.channel + 1).ToString());
        byte[] result = new byte[1 + begin.Length + end.Length + foldPath.Length];
        Array.Copy(begin, 0, result, 1, begin.Length);
        Array.Copy(end, 0, result, 1 + begin.Length, end.Length);
        Array.Copy(foldPath, 0, result, 1 + begin.Length + end.Length, foldPath.Length);

        return result;
    }

    // struct _SEARCH_REC_FILE:
    private void IntermediateResponseCallback(byte[] portionBytes)
    {
    }

    private void FillFileInfo(IntPtr fileInfoPtr, bool snapshot)
    {
        HH_FILE_INFO searchRecord = (HH_FILE_INFO)Marshal.PtrToStructure(fileInfoPtr, typeof(HH_FILE_INFO));

        DateTime start = DateTime.MinValue;
        DateTime end = DateTime.MaxValue;
        if (log.IsDebugEnabled)
        {
            log.DebugFormat(LogMessages.Log_SDFS_RecordFound,           // One record.
                        conString.ip, "", start.ToString("yyyy.MM.dd hh:mm:ss"), end.ToString("yyyy.MM.dd hh:mm:ss"));
        }
    } // FillFileInfo
} // SDFileSearcherB9xxManaged
}
