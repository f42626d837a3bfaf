/*
 * Splits a requested time range into per-day search intervals and runs the subclass's
 * PerformSearch for each one. Found SD-card files are collected as FrameStream objects keyed by
 * file name, and their descriptor rows go into a caller-supplied DataTable. GetFrameStreams resets
 * the shared sdFileStreams, sdFileDescriptions and snapshot fields before searching, and
 * subclasses read them during PerformSearch, so one instance runs one search at a time. A
 * PerformFileSearchException for one interval does not stop the remaining days; such faults are
 * rethrown only after every interval was tried.
 */
using System;
using System.Collections.Generic;
using System.Data;
using Peldatro.Camera;
using System.Threading;
using Peldatro.RecordFileStream;
using Peldatro.DifferentPublishExceptions;
using Microsoft.ApplicationBlocks.ExceptionManagement;
using System.Linq.Expressions;
using VideoSource;

namespace b900Cam.SDCard
{
	public abstract class SDFileSearcherBase: ISDFileSearcher, IDisposable
	{
		// fields:
		protected log4net.ILog log;

		// The video connection string attributes.
		protected ConString conString;

		// Identifier of client's software.
		protected uint clientId;

		// Timeout for the overall sd-file search (all search iterations).
		protected int searchTimeout;

		/// <summary>
		/// Whether snapshot records are included in the current search; GetFrameStreams sets it and
		/// subclasses read it when they build requests.
		/// </summary>
		protected bool snapshot;

		// .ncb-files' descriptors container.
		protected DataTable sdFileDescriptions;

		// Founded .ncb-files' streams storage.
		protected Dictionary<string, FrameStream> sdFileStreams;

		private EventHandler<GetFrameStreamsInProgressArgs> ProgressChangedHandler;
		// events:
		// progress changed - occurs on search iteration completion:
		public event EventHandler<GetFrameStreamsInProgressArgs> ProgressChanged
		{
			add
			{
				// Lock-free subscribe: combine onto the last seen delegate and publish it with
				// CompareExchange. If another thread changed the field meanwhile, the exchange
				// returns that newer value and the loop retries with it, so no concurrent
				// subscription is lost.
				var handler = ProgressChangedHandler;
				EventHandler<GetFrameStreamsInProgressArgs> comparand;

				do
				{
					comparand = handler;
					var newHandler = (EventHandler<GetFrameStreamsInProgressArgs>)Delegate.Combine(comparand, value);
					handler = Interlocked.CompareExchange(ref ProgressChangedHandler, newHandler, comparand);
				} while (handler != comparand);
			}

			remove
			{
				// Same retry loop as add, but with Delegate.Remove; removing a handler that is not
				// subscribed leaves the delegate unchanged.
				var handler = ProgressChangedHandler;
				EventHandler<GetFrameStreamsInProgressArgs> comparand;

				do
				{
					comparand = handler;
					var newHandler = (EventHandler<GetFrameStreamsInProgressArgs>)Delegate.Remove(comparand, value);
					handler = Interlocked.CompareExchange(ref ProgressChangedHandler, newHandler, comparand);
				} while (handler != comparand);
			}
		}
		// eventmetods:
		protected void OnProgressChanged(GetFrameStreamsInProgressArgs args)
		{
			var handler = ProgressChangedHandler;
			if (handler != null)
				foreach (var handlerDelegate in ProgressChangedHandler.GetInvocationList())
				{
					var typedHandlerDelegate = (EventHandler<GetFrameStreamsInProgressArgs>)handlerDelegate;
					// Each subscriber is called on its own, so an exception from one is published
					// and the rest still receive the event.
					try
					{
						typedHandlerDelegate(this, args);
					}
					catch (Exception ex)
					{
						ExceptionManager.Publish(new OnGetFrameStreamsInProgressException(conString, typedHandlerDelegate.Method.Name, ex));
					}
				}
		} // OnProgressChanged
		

		// interface methods

		public SDFileSearcherBase(ConString conStr, int overallSearchTimeout)
		{
			log = log4net.LogManager.GetLogger(this.GetType());
			conString = conStr;
			clientId = (uint)NetClientStartup.GetID();
			searchTimeout = overallSearchTimeout;
		}

		/// <summary>
		/// Builds the row but does not add it; the caller adds it to the table. FILESIZE is always
		/// 0 and DEVICETYPE empty, and a null table yields null.
		/// </summary>
		protected DataRow CreateDescriptorRow(DataTable table, ConString conString, DateTime timeTag, string destination, string fileName,
            short motionDetection, DateTime closeTimeTag)
		{
			if (table == null) 
				return null; 

			DataRow result = table.NewRow(); 
			result["TIMETAG"] = timeTag; 
			result["DESTINATION"] = destination; 
			result["FILENAME"] = fileName; 
			result["FILESIZE"] = 0; 
			result["DEVICEIP"] = conString.GetRegistrationIP(); 
			result["DEVICETYPE"] = "";
			result["MOTIONDETECTION"] = motionDetection;
			result["CLOSE_TIMETAG"] = closeTimeTag;
			result["CHANNEL"] = (short)conString.channel;

			return result; 
		}

		// calculates sequence of search intervals within the boundaries of originalInterval that need to be covered by individual searches:
		protected List<TimeSpanBound> GetSearchIntervals(TimeSpanBound origInterval)
		{
			if(origInterval == null)
				throw new ArgumentException("origInterval");

			List<TimeSpanBound> result = new List<TimeSpanBound>();

			// A low bound on the DateTime.MinValue date searches only today, from 00:00 to 23:59.
			if(origInterval.lowBound.Date == DateTime.MinValue){ // search for the most recent sd-file (i.e. the one closest to "now"):
				DateTime highBound = DateTime.Now.Date.AddHours(23);  highBound = highBound.AddMinutes(59);
             result.Add(new TimeSpanBound(DateTime.Now.Date, highBound));

             return result;	// only the current day is searched.
         }

         // Example for several days: day D 15:30 to day D+2 10:00 gives [D 15:30, D 23:59], [D+1
         // 00:00, D+1 23:59] and [D+2 00:00, D+2 10:00]. The middle loop counts whole days as
         // Ticks divided by one day's ticks, so it adds nothing when the bounds fall on adjacent
         // days.
         if (origInterval.lowBound.Date == origInterval.highBound.Date) // just for one day.
         {
				result.Add(origInterval);
             return result;
         }

         // otherwise:
         // the first (partial) day comes first
         result.Add(new TimeSpanBound(origInterval.lowBound, origInterval.lowBound.Date.AddDays(1).AddMinutes(-1)));

         // then the full days
         for (long index = origInterval.lowBound.Date.Ticks/864000000000 + 1;
            index <= origInterval.highBound.Date.Ticks/864000000000 - 1; index++)
             result.Add(new TimeSpanBound(new DateTime(index*864000000000), new DateTime((index+1)*864000000000).AddMinutes(-1)));

         // and then the last (partial) day:
         result.Add(new TimeSpanBound(origInterval.highBound.Date, origInterval.highBound));

			return result;
		}

		// It's common for b900-family:
		public virtual List<FrameStream> GetFrameStreams(TimeSpanBound interval, bool snapshot, DataTable descriptions)
		{
			if(descriptions == null)
				throw new ArgumentException("descriptions");
			if(interval == null)
				throw new ArgumentException("interval");
			if(interval.highBound < interval.lowBound) // invalid interval specified
				throw new ArgumentException("interval.highBound < interval.lowBound");

			// A fresh dictionary is made for each call, but rows are appended to the caller's
			// table, which is not cleared.
			sdFileStreams = new Dictionary<string, FrameStream>();
			sdFileDescriptions = descriptions;
			this.snapshot = snapshot;
			List<Exception> faults = new List<Exception>();

           try
           {
				// These adjustments assign the bounds of the caller's interval object in place.
				if(interval.highBound == DateTime.MaxValue) // search until "now":
					interval.highBound = DateTime.Now.AddDays(1);

				// Example: a 40-day span ending at 14:00 is cut to start 31 days earlier at 14:00,
				// which GetSearchIntervals turns into 32 daily searches.
				if(interval.TotalDays > 31)	// .sd-file is rotated on a monthly basis.
					interval.lowBound = interval.highBound.AddDays(-31);

				List<TimeSpanBound> searchIntervals = GetSearchIntervals(interval);
				// iterate throw search intervals:
               for(int index = 0; index < searchIntervals.Count; index++)
				{
					if(log.IsDebugEnabled)
						log.DebugFormat(LogMessages.Log_SDFS_PerformSearch,
							GetType().Name, conString.ip, interval.lowBound, interval.highBound);
	
					HHERR_CODE searchResult = HHERR_CODE.HHERR_SUCCESS; // Assume success by default.
					// Null file and row mark this event as a status update that carries only the
					// running count.
					try{
						PerformSearch(searchIntervals[index]);
						OnProgressChanged(new GetFrameStreamsInProgressArgs(sdFileStreams.Count, null, null, snapshot)); // Status only.
					}
					catch(PerformFileSearchException ex){
						// The fault is kept and the loop moves on to the next interval; the
						// inner-exception chain is walked only to find an SDK error code for the
						// debug log.
						faults.Add(ex);
						for(Exception exInner = ex.InnerException; exInner.InnerException != null; exInner = exInner.InnerException)
							if(exInner.InnerException is SDKResponseCodeException){
								searchResult = ((SDKResponseCodeException)(exInner.InnerException)).ErrorCode;
								break;	// ready
							}
					}
					if(log.IsDebugEnabled)
						log.DebugFormat(LogMessages.Log_SDFS_PerformSearchFinished, conString.ip, sdFileStreams.Count, searchResult);
				}
			}
			catch(ThreadAbortException){ }
           catch (Exception ex)
           {
				throw new RemoteFileSearchException(conString, interval, ex); 
           }

			// A single fault is rethrown as it is and several are wrapped in an
			// AggregateException; in both cases the streams found so far are not returned.
			if(faults.Count > 1)
				throw new AggregateException(faults);
			else if(faults.Count == 1)
				throw faults[0];

           return new List<FrameStream>(sdFileStreams.Values);
		} // GetFrameStreams

		// interface Dispose methods.
		~SDFileSearcherBase() {
			// The finalizer calls Dispose(false); Dispose() calls Dispose(true) and suppresses
			// finalization, so the finalizer does not also run after an explicit Dispose.
			Dispose(false);
		}

		public void Dispose() {
			Dispose(true);
			GC.SuppressFinalize(this);
		}

		/// <summary>
		/// Searches one interval of at most a day and adds results to the shared fields; a failure
		/// must surface as PerformFileSearchException to be collected rather than end the whole
		/// search.
		/// </summary>
		protected abstract void PerformSearch(TimeSpanBound interval);

		protected abstract void Dispose(bool disposing);
	}
}
