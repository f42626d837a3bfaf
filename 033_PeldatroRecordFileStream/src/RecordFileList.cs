/*
 * Keeps file description rows in a list sorted by their timetag column, in the direction
 * IsSortFilesDescending picks. Fill replaces the list and Add merges new rows by start time. Both
 * raise add or update events, and handler exceptions are published, not thrown. The query methods
 * walk the sorted list to clip file spans to an interval, split them into fixed windows, find the
 * file for a time or name, step to the next file and judge completeness. Clone copies row values
 * into new rows without the handlers or the sort direction.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using System.Threading;
using System.Data;

using VideoSource;
using Microsoft.ApplicationBlocks.ExceptionManagement;
using log4net;

namespace Peldatro.RecordFileStream
{	
	public class RecordFileList : ICloneable
	{
		public delegate void FileDescriptionAddDelegate(object sender, DataRow fileDescription);
		private FileDescriptionAddDelegate fileDescriptionAdd;
		public delegate void FileDescriptionUpdateDelegate(object sender, DataRow fileDescription);
		private FileDescriptionUpdateDelegate fileDescriptionUpdate;

		private List<DataRow> rows = new List<DataRow>();
		/// <summary>
		/// Compares on timetag only; both Sort and BinarySearch in Add use it, so it must match the
		/// list's current order.
		/// </summary>
		private IComparer<DataRow> comparer = new FileRowComparerASC();
		private bool _isSortFilesDescending = false;

		public List<DataRow> Rows
		{
			get { return rows; }
		}

		public bool IsSortFilesDescending
		{
			get { return _isSortFilesDescending; }
			set
			{
				// Only the comparer changes; existing rows keep their order until the next Fill or
				// Add sorts them.
				_isSortFilesDescending = value;
				if (_isSortFilesDescending)
					comparer = new FileRowComparerDSC();
				else
					comparer = new FileRowComparerASC();
			}
		}

		public DateTime LowTimeBound
		{
			// Reads the first row, which is the earliest start only in ascending order; an empty
			// list gives MinValue.
			get { return rows.Count > 0 ? Convert.ToDateTime(rows[0]["timetag"]) : DateTime.MinValue; }
		}

		public DateTime HighTimeBound
		{
			// A last row with no close time gives MaxValue as an open end; an empty list gives
			// MinValue.
			get { return rows.Count > 0 ? (rows[rows.Count - 1]["close_timetag"] != DBNull.Value ? Convert.ToDateTime(rows[rows.Count - 1]["close_timetag"]) : DateTime.MaxValue) : DateTime.MinValue; }
		}

		public RecordFileList() { }

		public RecordFileList(DataTable table)
		{
			Fill(table);
		}

		public void Fill(DataTable table)
		{
			// Add events fire in table order before the sort, and a null table just leaves the
			// list empty.
			Clear();
			if (table != null)
			{
				foreach (DataRow row in table.Rows)
				{
					rows.Add(row);
					OnFileDescriptionAdd(row);
				}
				rows.Sort(comparer);
			}
		}
		public void Add(DataTable table)
		{
			if (table != null)
			{
				foreach (DataRow row in table.Rows)
				{
					// BinarySearch matches on "timetag" only, so a row with an existing start time
					// updates that row instead of being added twice. The search needs rows sorted,
					// which holds because new rows are inserted in order and each call ends with a sort.
					int n = rows.BinarySearch(row, comparer);
					if (n < 0)
					{
						rows.Insert(~n, row);
						OnFileDescriptionAdd(row);
					}
					else
					{
						// For a matched row, only its close time is copied over, and the update
						// event gets the incoming row rather than the stored one.
						if (rows[n]["close_timetag"] != row["close_timetag"])
						{
							rows[n]["close_timetag"] = row["close_timetag"];
							OnFileDescriptionUpdate(row);
						}
					}
				}
				// New rows are inserted at their sorted position inside the loop; the sort keeps
				// the order.
				rows.Sort(comparer);
			}
		}

		/// <summary>
		/// Clips each file's span to outerBound: bounds 10:00–11:00 turn a file from 09:50 to 10:20
		/// into 10:00–10:20, and an open file from 10:40 into 10:40–11:00. Files ending at or
		/// before the low bound are skipped. The loop stops at the first file starting after the
		/// high bound, which assumes ascending order.
		/// </summary>
		public List<TimeSpanBound> GetTimeSpanBounds(TimeSpanBound outerBound)
		{
			List<TimeSpanBound> timeBounds = new List<TimeSpanBound>();

			DateTime fileTimeBound, fileDurationEnd;
			foreach (DataRow fileDescription in rows)
			{
				fileTimeBound = Convert.ToDateTime(fileDescription["timetag"]);
				fileDurationEnd = fileDescription["close_timetag"] != DBNull.Value ? Convert.ToDateTime(fileDescription["close_timetag"]) : DateTime.MaxValue;

				if (fileTimeBound > outerBound.highBound)
					break;
				else if (fileDurationEnd > outerBound.lowBound)
					timeBounds.Add(new TimeSpanBound(
						DateTime.Compare(fileTimeBound, outerBound.lowBound) < 0 ? outerBound.lowBound : fileTimeBound,
						DateTime.Compare(fileDurationEnd, outerBound.highBound) < 0 ? fileDurationEnd : outerBound.highBound));
			}

			return timeBounds;
		}

		/// <param name="timeIntervalMaxLength">В секундах</param>
		/// <param name="files">
		/// For using at Hub.CS !!!
		/// Список отсортирован по возрастанию времени. Поле files.
		/// </param>
		public static List<TimeSpanBound> GetTimeSpanBounds(DataRowCollection files, DateTime initTime, int timeIntervalMaxLength)
		{
			// Groups consecutive files into bounds inside windows of timeIntervalMaxLength seconds
			// counted from initTime, with a 2 second margin before each window end. With initTime
			// 0 and length 60, files 10–20 and 30–70 give 10–60 and 60–70, because the second file
			// crosses 58 and is cut at the window end. Rows with no timetag and files ending
			// before initTime are skipped, and a file with no close time counts as ending at its
			// start.
			List<TimeSpanBound> timeBounds = new List<TimeSpanBound>();
			// грани интервала времени, в котором находятся файлы при одном обращении к файловому хабу
			DateTime min = initTime;
			DateTime max = initTime.AddSeconds(timeIntervalMaxLength);
			TimeSpanBound timeBound = null;
			foreach (DataRow file in files)
			{
				if (file["timetag"] != DBNull.Value)
				{
					DateTime fileStart = Convert.ToDateTime(file["timetag"]);
					DateTime fileEnd = file["close_timetag"] != DBNull.Value ? Convert.ToDateTime(file["close_timetag"]) : fileStart;
					if (fileEnd < initTime)
						continue;

					// A file starting past the margin closes the open bound before the window
					// moves.
					if (fileStart > max.AddSeconds(-2) && timeBound != null)
					{
						timeBounds.Add((TimeSpanBound)timeBound.Clone());
						timeBound = null;
					}

					// Определяем интервал времени
					if (fileStart >= max.AddSeconds(-2))
					{
						// Вычисляем новый минимум
						double n = Math.Ceiling((((fileStart - max.AddSeconds(-2)).TotalSeconds) / timeIntervalMaxLength));
						min = min.AddSeconds(timeIntervalMaxLength * n);
						max = min.AddSeconds(timeIntervalMaxLength);
					}
					if (timeBound == null)
						timeBound = new TimeSpanBound(fileStart, fileEnd);
					else
						timeBound.highBound = fileEnd;

					// A file running past the margin is cut at each window end, and a new bound
					// starts at the next window's start.
					while (fileEnd > max.AddSeconds(-2))
					{
						timeBound.highBound = max;
						timeBounds.Add((TimeSpanBound)timeBound.Clone());

						min = min.AddSeconds(timeIntervalMaxLength);
						max = max.AddSeconds(timeIntervalMaxLength);

						timeBound = new TimeSpanBound(min, fileEnd);
					}

				}
			}
			// The last open bound is only added here, after the loop.
			if (timeBound != null)
				timeBounds.Add((TimeSpanBound)timeBound.Clone());

			return timeBounds;
		}
		
		/// <summary>
		/// Returns the first file whose span holds time. Otherwise it returns the file with the
		/// smallest gap under 24 hours, measured to the file's start when the file lies after time,
		/// or to its close when before. For 12:00, a file ending at 11:50 beats one starting at
		/// 12:30. Ties keep the earlier row because the comparison is strict, and no file within 24
		/// hours gives "". Failures other than a thread abort are wrapped in
		/// FileNameByTimeException.
		/// </summary>
		public string GetFullFileNameOnTime(DateTime time, out DateTime registrationTime)
		{
			registrationTime = DateTime.MinValue;
			try
			{
				TimeSpan delta = new TimeSpan(24, 0, 0);
				DataRow nearFileDescription = null;
				// rowIndex follows the position in rows, so both the skip branch and the loop end
				// advance it.
				int rowIndex = 0;
				foreach (DataRow fileDescription in rows)
				{
					if (fileDescription["timetag"] != DBNull.Value)
					{
						DateTime timetag = Convert.ToDateTime(fileDescription["timetag"]);
						DateTime close_timetag;
						if (fileDescription["close_timetag"] == DBNull.Value)
						{
							// A file without a close time counts as open-ended only when it is the
							// newest row; otherwise it is skipped.
							if (rowIndex == (_isSortFilesDescending ? 0 : rows.Count - 1))
							{
								close_timetag = DateTime.MaxValue;
							}
							else
							{
								rowIndex++;
								continue;
							}
						}
						else
							close_timetag = Convert.ToDateTime(fileDescription["close_timetag"]);

						if (time >= timetag && time <= close_timetag)
						{
							registrationTime = Convert.ToDateTime(fileDescription["timetag"]);
							return GetFullFileName(fileDescription);
						}
						else if (time < timetag)
						{
							// ближе к начальной дате
							if (TimeSpan.Compare(delta, timetag - time) == 1)
							{
								delta = timetag - time;
								nearFileDescription = fileDescription;
							}
						}
						else
						{
							if (close_timetag == DateTime.MaxValue)
							{
								registrationTime = Convert.ToDateTime(fileDescription["timetag"]);
								return GetFullFileName(fileDescription);
							}
							// ближе к конечной дате
							if (TimeSpan.Compare(delta, time - close_timetag) == 1)
							{
								delta = time - close_timetag;
								nearFileDescription = fileDescription;
							}
						}
					}
					
					rowIndex++;
				}
				if (nearFileDescription != null)
				{
					registrationTime = Convert.ToDateTime(nearFileDescription["timetag"]);
					return GetFullFileName(nearFileDescription);
				}
				else
					return string.Empty;
			}
			catch (ThreadAbortException) {
				throw;
			}
			catch (Exception e)
			{
				throw new FileNameByTimeException(time, e);
			}
		}

		/// <summary>
		/// An exact case-insensitive match returns at once; otherwise the last row whose path
		/// contains the name wins, or "" if none does.
		/// </summary>
		public string GetFullFileNameOnName(string fileName)
		{
			string result1 = "";
			if (rows != null)
			{
				if (rows.Count > 0)
				{
					foreach (DataRow f in rows)
					{
						string n = GetFullFileName(f);
						if (n.ToLower() == fileName.ToLower())
							return n;

						if (n.ToLower().Contains(fileName.ToLower()))
							result1 = n;
					}
				}
			}
			return result1;
		}

		/// <summary>
		/// Метод для плеера
		/// </summary>
		public string GetNextFileName(string fileName, out DateTime registrationTime)
		{
			// registrationTime stays MinValue when no next file is found.
			registrationTime = DateTime.MinValue;
			bool found = false;
			foreach (DataRow fileDescription in rows)
			{
				// Returns the first row after the first exact name match that names another file,
				// so the result depends on the current sort direction; the last file or an unknown
				// name gives "".
				if (found && GetFullFileName(fileDescription) != fileName)
				{
					registrationTime = Convert.ToDateTime(fileDescription["timetag"]);
					return GetFullFileName(fileDescription);
				}
				else
					found = GetFullFileName(fileDescription) == fileName;
			}
			return string.Empty;
		}

		/// <summary>
		/// True only when the first row with this exact name is closed and its close time is more
		/// than 30 seconds before the local clock; an unknown name gives false.
		/// </summary>
		public bool IsFileComplete(string fileName)
		{
			foreach (DataRow fileDescription in rows)
			{
				if (GetFullFileName(fileDescription) == fileName)
					return fileDescription["close_timetag"] != DBNull.Value &&
						(DateTime.Now - Convert.ToDateTime(fileDescription["close_timetag"])).TotalSeconds > 30;
			}
			return false;
		}

		public event FileDescriptionAddDelegate FileDescriptionAddHandler
		{
			// Subscribes without a lock: it combines with a snapshot of the field and stores the
			// result only if the field still holds that snapshot, retrying otherwise, so
			// concurrent subscribers are not lost.
			add
			{
				FileDescriptionAddDelegate temp;
				FileDescriptionAddDelegate original;
				do
				{
					original = fileDescriptionAdd;
					temp = (FileDescriptionAddDelegate)Delegate.Combine(original, value);
				} while (original != Interlocked.CompareExchange(ref fileDescriptionAdd, temp, original));
			}
			// Removal uses the same compare-and-retry loop.
			remove
			{
				FileDescriptionAddDelegate temp;
				FileDescriptionAddDelegate original;
				do
				{
					original = fileDescriptionAdd;
					temp = (FileDescriptionAddDelegate)Delegate.Remove(original, value);
				} while (original != Interlocked.CompareExchange(ref fileDescriptionAdd, temp, original));
			}
		}
		private void OnFileDescriptionAdd(DataRow fileDescription)
		{
			if (fileDescriptionAdd != null)
			{
				// A throwing handler stops the rest of the invocation list, and its exception is
				// published and swallowed; a caught ThreadAbortException is still re-raised by the
				// runtime at the end of its catch.
				try { fileDescriptionAdd(this, fileDescription); }
				catch (ThreadAbortException) { }
				catch (Exception e) { ExceptionManager.Publish(e); }
			}
		}

		public event FileDescriptionUpdateDelegate FileDescriptionUpdateHandler
		{
			// Uses the same compare-and-retry accessors as the add event.
			add
			{
				FileDescriptionUpdateDelegate temp;
				FileDescriptionUpdateDelegate original;
				do
				{
					original = fileDescriptionUpdate;
					temp = (FileDescriptionUpdateDelegate)Delegate.Combine(original, value);
				} while (original != Interlocked.CompareExchange(ref fileDescriptionUpdate, temp, original));
			}
			remove
			{
				FileDescriptionUpdateDelegate temp;
				FileDescriptionUpdateDelegate original;
				do
				{
					original = fileDescriptionUpdate;
					temp = (FileDescriptionUpdateDelegate)Delegate.Remove(original, value);
				} while (original != Interlocked.CompareExchange(ref fileDescriptionUpdate, temp, original));
			}
		}
		private void OnFileDescriptionUpdate(DataRow fileDescription)
		{
			if (fileDescriptionUpdate != null)
			{
				try { fileDescriptionUpdate(this, fileDescription); }
				catch (ThreadAbortException) { }
				catch (Exception e) { ExceptionManager.Publish(e); }
			}
		}

		/// <summary>
		/// Joins destination and filename with the platform separator and collapses a space next to
		/// a backslash. For example, destination "rec" and filename "cam1 \ a.avi" give "rec", the
		/// separator, then "cam1\a.avi". An empty destination gives the filename alone, and a null
		/// row or a DBNull in either column gives "".
		/// </summary>
		public static string GetFullFileName(DataRow fileDescription)
		{
			if (fileDescription != null && fileDescription["destination"] != DBNull.Value
				&& fileDescription["filename"] != DBNull.Value)
				return
					(fileDescription["destination"].ToString().Length > 0
						? (string)fileDescription["destination"] + System.IO.Path.DirectorySeparatorChar : "")
					+ ((string)fileDescription["filename"]).Replace(@"\ ", @"\").Replace(@" \", @"\");
			else
				return string.Empty;
		}

		private static readonly ILog log = LogManager.GetLogger(typeof(RecordFileList));

		private class FileRowComparerASC : IComparer<DataRow>
		{
			#region IComparer<DataRow> Members

			/// <summary>
			/// Orders rows by timetag and puts a null row before any other.
			/// </summary>
			public int Compare(DataRow x, DataRow y)
			{
				if (x == null)
				{
					if (y == null)
						return 0;
					else
						return -1;
				}
				else
				{
					if (y == null)
						return 1;
					else
						return DateTime.Compare(Convert.ToDateTime(x["timetag"]), Convert.ToDateTime(y["timetag"]));
				}
			}

			#endregion
		}
		private class FileRowComparerDSC : IComparer<DataRow>
		{
			#region IComparer<DataRow> Members

			/// <summary>
			/// Reverses the timetag order by swapping the arguments, but still puts a null row
			/// first.
			/// </summary>
			public int Compare(DataRow x, DataRow y)
			{
				if (x == null)
				{
					if (y == null)
						return 0;
					else
						return -1;
				}
				else
				{
					if (y == null)
						return 1;
					else
						return DateTime.Compare(Convert.ToDateTime(y["timetag"]), Convert.ToDateTime(x["timetag"]));
				}
			}

			#endregion
		}
		/// <summary>
		/// Empties only the list and raises no events.
		/// </summary>
		public virtual void  Clear()
		{
			rows.Clear();
		}

		/// <summary>
		/// Copies each row that has a Table by value into a new row from that table, which NewRow
		/// does not add to the table; rows without a table are dropped. The clone starts in
		/// ascending order with no handlers.
		/// </summary>
		public object Clone()
		{
			RecordFileList clone = new RecordFileList();
			clone.rows = new List<DataRow>(rows.Count > 0 ? rows.Count : 1);
			foreach (DataRow row in rows)
			{
				if (row.Table != null)
				{
					DataRow r = row.Table.NewRow();
					r.ItemArray = row.ItemArray;
					clone.rows.Add(r);
				}
			}
			return clone;
		}

	}
}
