/*
 * Frees disk space on drives that hold recording directories, then removes empty folders under
 * those directories. Each timer tick finds the drive roots whose free space is at or below a
 * recording directory's space limit. For each such root it reads closed archive rows older than 30
 * minutes, oldest first. It deletes their files and rows until free space exceeds the limit by one
 * gigabyte. The timer is disabled during a pass and re-enabled in finally, so the next 20-second
 * wait starts only after the pass ends.
 */
using System;
using System.Collections.Generic;
using System.Data.SqlClient;
using System.IO;
using System.Linq;
using System.Runtime.CompilerServices;
using System.Text;
using System.Threading;
using System.Timers;
using Peldatro.ApplicationEnviroment;
using DBManager;
using Peldatro;
using Microsoft.ApplicationBlocks.ExceptionManagement;
using VideoSource;
using Timer = System.Timers.Timer;

namespace SelteVan
{
	internal class ArchiveCleaner : IDisposable
	{
		/// <summary>
		/// Milliseconds between passes: 20000 ms is 20 seconds.
		/// </summary>
		public static readonly int Interval = 20000;

		/// <summary>
		/// The cast to long comes before the multiplication, giving 1073741824 bytes (1 GiB).
		/// Deletion stops once free space is at least this much above the root's limit.
		/// </summary>
		public static readonly long ReleasePlan = ((long)1024)*1024*1024;

		public static readonly bool DebugMode = false;

		/// <summary>
		/// Groups names that refer to the same volume, such as a local root and an equal network
		/// root, under one space limit. The first name is the one used for free-space checks.
		/// </summary>
		private class RootForClear
		{
			public readonly List<string> names = new List<string>();

			public long spaceLimit;

			public RootForClear(string firstName, long spaceLimit)
			{
				names.Add(firstName);
				this.spaceLimit = spaceLimit;
			}
		}

		private RecordServer recordServer;

		private DBManager.DBManager videoFileManager;

		private Timer timer;

		public ArchiveCleaner(RecordServer recordServer, DBManager.DBManager videoFileManager)
		{
			this.recordServer = recordServer;
			this.videoFileManager = videoFileManager;
			timer = new Timer(Interval) {Enabled = true};

			timer.Elapsed += OnTimerElapsed;
		}

		private void OnTimerElapsed(object sender, ElapsedEventArgs e)
		{
			try
			{
				// Elapsed runs on a pool thread, so the application culture is set on each tick.
				Thread.CurrentThread.CurrentCulture =
					Thread.CurrentThread.CurrentUICulture = ApplicationEnviroment.AppCulture;

				timer.Enabled = false;
				CheckAndClear(recordServer.TaskList, videoFileManager);
			}
			catch (Exception exception)
			{
				ExceptionManager.Publish(exception);
			}
			finally
			{
				timer.Enabled = true;
			}
		}

		public void Dispose()
		{
			timer.Dispose();
		}

		/// <summary>
		/// Поиск и удаление записей из видеоархива на чужих разделах, если места на них недостаточно
		/// </summary>
		/// <param name="tasks"></param>
		/// <param name="videoFileManager"></param>
		public void CheckAndClear(IEnumerable<RecordTask> tasks, DBManager.DBManager videoFileManager)
		{
			if (tasks == null)
			{
				throw new ArgumentNullException("tasks");
			}

			if (videoFileManager == null)
			{
				throw new ArgumentNullException("videoFileManager");
			}

			// Roots are chosen before any deletion, so deleting on one root does not change which
			// roots are selected in this pass.
			List<RootForClear> rootsForClears = GetRootsForClear(tasks);

			foreach (RootForClear rootForClear in rootsForClears)
			{
				IEnumerable<FileRecord> fileRecords = GetFileRecords(videoFileManager.ConnectionString, rootForClear);

				DeleteFileRecords(videoFileManager, fileRecords, rootForClear);
			}

			DeleteParentDirsIfEmpty(tasks);
		}

		private static List<RootForClear> GetRootsForClear(IEnumerable<RecordTask> tasks)
		{
			var rootsForClear = new List<RootForClear>();
			foreach (RecordTask task in tasks)
			{
				try
				{
					foreach (var recDir in task.RecDirs)
					{
						try
						{
							var rootName = Directory.GetDirectoryRoot(recDir.recDir);

							// A root already listed keeps the limit of the first recording
							// directory seen on it. A later directory with a different limit is
							// skipped.
							if (rootsForClear.Any(i => i.names.Any(name => name == rootName)))
							{
								continue;
							}

							// Equality is tested in both argument orders. A match is stored as an
							// alias with no free-space check of its own, so the query also matches
							// rows stored under that spelling.
							RootForClear foundRoot = rootsForClear.FirstOrDefault(root => root.names.Any(name =>
								ToolsClass.NetworckPathIsEqualRoot(rootName, name)
								|| ToolsClass.NetworckPathIsEqualRoot(name, rootName)));

							if (foundRoot != null)
							{
								foundRoot.names.Add(rootName);
								continue;
							}

							// Only roots at or below the limit are kept. For example, with a 10 GB
							// limit, 8 GB free is kept and 12 GB free is not. A root that is not
							// kept is checked again for each later recording directory on it.
							if (ToolsClass.GetDirFreeSpace(rootName) <= recDir.spaceLimit)
							{
								rootsForClear.Add(new RootForClear(rootName, recDir.spaceLimit));
							}
						}
						catch (Exception exception)
						{
							ExceptionManager.Publish(exception);
						}
					}
				}
				catch (Exception exception)
				{
					ExceptionManager.Publish(exception);
				}
			}

			return rootsForClear;
		}

		private IEnumerable<FileRecord> GetFileRecords(string connectionStringDB, RootForClear rootForClear)
		{
			using (var sqlConnection = new SqlConnection(connectionStringDB))
			{
				var querryStringBuilder = new StringBuilder();
				// The loop runs Count-1 times and the last term is added without " or ". With two
				// names this gives "...@RootName0 or ...@RootName1". Names always has at least one
				// entry from the constructor.
				for (int i = 0; i < rootForClear.names.Count - 1; i++)
				{
					querryStringBuilder.AppendFormat("SUBSTRING(DESTINATION, 1, @RootNameLength{0})=@RootName{0}", i);
					querryStringBuilder.Append(" or ");
				}

				querryStringBuilder.AppendFormat("SUBSTRING(DESTINATION, 1, @RootNameLength{0})=@RootName{0}",
					rootForClear.names.Count - 1);

				string querryString =
					string.Format(
						"select DESTINATION, FILENAME, FILESIZE, TIMETAG from VideoArchive with(nolock)" +
						"where ({0}) and TIMETAG <= @TimeTag and CLOSE_TIMETAG is not null order by TIMETAG ASC",
						querryStringBuilder);
				var sqlCommand = new SqlCommand(querryString, sqlConnection);

				for (int i = 0; i < rootForClear.names.Count; i++)
				{
					string parameterRootNameLength = string.Format("@RootNameLength{0}", i);
					sqlCommand.Parameters.Add(parameterRootNameLength, System.Data.SqlDbType.Int);
					sqlCommand.Parameters[parameterRootNameLength].Value = rootForClear.names[i].Length;

					string parameterRootName = string.Format("@RootName{0}", i);
					sqlCommand.Parameters.Add(parameterRootName, System.Data.SqlDbType.VarChar);
					sqlCommand.Parameters[parameterRootName].Value = rootForClear.names[i];
				}

				var parameterTimeTag = "@TimeTag";
				sqlCommand.Parameters.Add(parameterTimeTag, System.Data.SqlDbType.DateTime);
				sqlCommand.Parameters[parameterTimeTag].Value = DateTime.Now - TimeSpan.FromMinutes(30);

				sqlConnection.Open();

				// This method is an iterator, so rows are read lazily while the caller deletes
				// them. The connection is disposed when the enumeration ends, including the early
				// return in DeleteFileRecords.
				SqlDataReader reader = sqlCommand.ExecuteReader();

				if (reader.HasRows)
				{
					while (reader.Read())
					{
						yield return new FileRecord
						{
							Destination = (string) reader["DESTINATION"],
							FileName = (string) reader["FILENAME"]
						};
					}
				}
			}
		}

		private static void DeleteFileRecords(DBManager.DBManager videoFileManager, IEnumerable<FileRecord> fileRecords,
			RootForClear rootForClear)
		{
			foreach (var fileRecord in fileRecords)
			{
				try
				{
					// Free space is checked before each file. For example, with a 10 GiB limit and
					// 10.5 GiB free, 0.5 GiB is below the plan, so deletion goes on until 11 GiB
					// is free.
					if (ToolsClass.GetDirFreeSpace(rootForClear.names.First()) - rootForClear.spaceLimit
						>= ReleasePlan)
					{
						return;
					}

					DeleteFile(videoFileManager, fileRecord);
				}
				catch (Exception exception)
				{
					ExceptionManager.Publish(exception);
				}
			}
		}

		private static long DeleteFile(DBManager.DBManager videoFileManager, FileRecord fileRecord)
		{
			var fileSize = (long) 0;
			var filePath = fileRecord.Destination + @"\" + fileRecord.FileName;

			try
			{
				var fi = new FileInfo(filePath);
				if (fi.Exists)
				{
					long length = fi.Length;
					// The parent directory is taken before the delete so it can be cleaned
					// afterwards.
					DirectoryInfo di = fi.Directory;
					fi.Delete();
					fileSize += length;
					fileSize += DeleteDirectoryIsEmpty(di);
				}
				// The row is removed even when the file no longer exists. If the file delete
				// throws, the row stays.
				DeleteFileFromDatabase(videoFileManager, fileRecord);
			}
			catch (Exception exception)
			{
				ExceptionManager.Publish(exception);
			}

			return fileSize;
		}

		private static void DeleteFileFromDatabase(DBManager.DBManager videoFileManager, FileRecord fileRecord)
		{
			// The two ? placeholders are filled in order from the array: destination, then file
			// name.
			videoFileManager.MSSQL_QuerryExecuteVoidWithConnect(
				"delete " +
					"from VideoArchive " +
					"where DESTINATION=? and " +
					"FILENAME=?",
				new object[] { fileRecord.Destination, fileRecord.FileName },
				-1,
				false);
		}

		private static long DeleteDirectoryIsEmpty(DirectoryInfo directory)
		{
			try
			{
				var fileSystemSize = (long) 0;
				if (directory.Exists)
				{
					// Subdirectories are cleaned first, so nested empty folders disappear
					// bottom-up before this folder is tested.
					foreach (DirectoryInfo dir in directory.GetDirectories())
						DeleteDirectoryIsEmpty(dir);
					if (directory.GetDirectories().IsEmpty())
					{
						var files = directory.GetFiles();
						// && binds tighter than ||. A folder counts as empty when it has no files,
						// or exactly one file whose lowercased name passes ContainsIn with
						// "thumbs.db".
						if (files.IsEmpty() || files.Count() == 1 && files[0].Name.ToLower().ContainsIn("thumbs.db"))
						{
							foreach (var file in directory.GetFiles())
							{
								var fileSize = file.Length;
								file.Delete();

								fileSystemSize += fileSize;
							}
							directory.Delete();
						}
					}
				}

				return fileSystemSize;
			}
			catch (Exception exception)
			{
				ExceptionManager.Publish(exception);

				// On any error the bytes already freed in this call are not reported.
				return 0;
			}
		}

		private void DeleteParentDirsIfEmpty(IEnumerable<RecordTask> tasks)
		{
			foreach (RecordTask task in tasks)
			{
				foreach (var recordDirectory in task.RecDirs)
				{
					// Only children are passed in, so each recording directory itself is kept. A
					// missing recording directory makes GetDirectories throw. That error is caught
					// in OnTimerElapsed and ends this step for the remaining tasks.
					foreach (var dir in new DirectoryInfo(recordDirectory.recDir).GetDirectories())
					{
						DeleteDirectoryIsEmpty(dir);
					}
				}
			}
		}
	}

	/// <summary>
	/// Holds only the folder and name needed to build the path and match the database row.
	/// </summary>
	public struct FileRecord
	{
		public string Destination
		{
			get;
			set;
		}

		public string FileName
		{
			get;
			set;
		}
	}
}
