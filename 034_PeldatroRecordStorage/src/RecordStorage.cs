using System;
using System.IO;
using System.Collections.Generic;
using System.Text.RegularExpressions;
using System.Collections;
using System.Data;
using System.Data.SqlClient;
using Microsoft.ApplicationBlocks.ExceptionManagement;
using VideoSource;
using System.Linq;

namespace Peldatro.RecordStorage
{
	/// <summary>
	///  ласс осуществл€ющий запись и хранение видеопотока в файловой системе
	/// </summary>
	public class RecordStorage : IDisposable
	{
		/// <summary> Structure of the video archive table </summary>
		public static readonly string videoArchiveStructure = "TIMETAG DATETIME, DESTINATION VARCHAR(256), FILENAME VARCHAR(256), FILESIZE BIGINT, DEVICEIP VARCHAR(16), DEVICETYPE VARCHAR(64), MOTIONDETECTION SMALLINT, CLOSE_TIMETAG DATETIME, CHANNEL SMALLINT, PORT INT, HTTP INT";
		/// <summary> Settings for recordsStorage </summary>
		public RecordStorageSettings Settings
		{
			get
			{
				return settings;
			}
		}

		/// <summary> GUI for Application </summary>
		RecordStorageForm mainForm;
		/// <summary> Settings for recordsStorage </summary>
		RecordStorageSettings settings;

		/// <summary> Handlers of the file state changed event </summary>
		protected RSFileStateHandler fileStateChanged;
		/// <summary> Raised when the state of a recorded file changes </summary>
		public event RSFileStateHandler FileStateChanged
		{
			[System.Runtime.CompilerServices.MethodImpl(System.Runtime.CompilerServices.MethodImplOptions.Synchronized)]
			add { fileStateChanged -= value; fileStateChanged += value; }
			[System.Runtime.CompilerServices.MethodImpl(System.Runtime.CompilerServices.MethodImplOptions.Synchronized)]
			remove { fileStateChanged -= value; }
		}
		/// <summary> ¬ызывает событие file state changed </summary>
		/// <param name="fileName"> “екущее им€ файла</param>
		/// <param name="type"> “ип события</param>
		protected void OnFileStateChanged(string fileName, FileStateTypes type)
		{
			if (fileStateChanged != null)
				fileStateChanged(this, fileName, type);
		}


		/// <summary> —оздание RecordStorage с настройками по умолчанию </summary>
		public RecordStorage() : this(new RecordStorageSettings()) { }
		/// <summary> —оздание RecordStorage на основе настроек </summary>
		/// <param name="settings"> Ќастройки, на основе которых создаетс€ обхект </param>
		public RecordStorage(RecordStorageSettings settings)
		{
			this.settings = settings;

			if (settings.FileRegistrationType == FileRegistrationType.NULL)
			{
				settings.FileRegistrationType = FileRegistrationType.MS_SQL;
			}

			mainForm = new RecordStorageForm(this.settings);
			mainForm.FileStateChanged += new RSFileStateHandler(mainForm_FileStateChanged);

		}

		private void mainForm_FileStateChanged(object sender, string fileName, FileStateTypes type)
		{
			OnFileStateChanged(fileName, type);
		}

		/// <summary> ќткрывает главную форму </summary>
		public void RecordStorageFormShow()
		{
			try
			{
				mainForm.Show();
			}
			catch(Exception ex)
			{
				ExceptionManager.Publish(ex);
			}
		}
		/// <summary> Opens the main form as a modal dialog </summary>
		public void RecordStorageFormShowModal()
		{
			try
			{
				mainForm.ShowDialog();
			}
			catch(Exception ex)
			{
				ExceptionManager.Publish(ex);
			}
		}

		/// <summary> «акрывает главную форму </summary>
		public void RecordStorageFormClose()
		{
			mainForm.Close();
		}

		/// <summary> —крывает главную форму </summary>
		public void RecordStorageFormHide()
		{
			mainForm.Hide();
		}




		/// <summary> ¬озвращает список каталогов, €вл€ющихс€ дл€ записи видео </summary>
		public string[] GetFolderList()
		{
			try
			{
				return mainForm.FoldersList;
			}
			catch(Exception ex)
			{
				ExceptionManager.Publish(ex);
				return null;
			}
		}
		/// <summary> ѕоказывает форму добавлени€ каталога, всплывающую в случае добавлени€ каталога, недоступного дл€ записи </summary>
		/// <returns> Path of the added folder </returns>
		public string AddFolder()
		{
			string res = null;

			try
			{
				res = mainForm.AddFolderFormShow();					
			}
			catch(Exception ex)
			{
				ExceptionManager.Publish(ex);
			}

			return res;
		}

		/// <summary> ƒобавл€ет в список каталогов каталог, к которому присоединитс€ производитс€ по имени и паролю пользовател€, от имени которого запущено приложение </summary>
		/// <param name="path"> ѕуть к каталогу, дл€ записи видео </param>
		/// <param name="user"> »м€ пользовател€ компутера, к которому присоедин€етс€ каталог </param>
		/// <param name="password"> ѕароль пользовател€ компутера, к которому присоедин€етс€ каталог </param>
		/// <param name="cleanType">“ип автоматической очистки каталога от старых записей</param>
		/// <param name="cleanParam">ѕараметр автоматической очистки каталога от старых записей</param>
		public bool AddFolder(string path, string user, string password, AutoCleanType cleanType, long cleanParam)
		{
			bool res = false;

			try
			{
				mainForm.TryAddFolder(path, user, password, cleanType, cleanParam);
				mainForm.SaveChanges();
				res = true;
			}
			catch(Exception ex)
			{
				ExceptionManager.Publish(ex);
			}

			return res;
		}
		/// <summary> ќчищает наименовани€ каталогов, в которых производитс€ запись видео </summary>
		public void ClearFoldersList()
		{
			try
			{
				mainForm.ClearFoldersList();
				mainForm.SaveChanges();
			}
			catch(Exception ex)
			{
				ExceptionManager.Publish(ex);
			}
		}

		/// <summary> ¬ыполн€ет операцию присоединение каталога по логину на паролю пользовател€ </summary>
		/// <param name="path"> ѕуть к каталогу, дл€ записи видео </param>
		/// <param name="userName"> »м€ пользовател€ компутера, к которому присоедин€етс€ каталог </param>
		/// <param name="userPass"> ѕароль пользовател€ компутера, к которому присоедин€етс€ каталог </param>
		public void ConnectFolder(string path, string userName, string userPass)
		{
#if !__MonoCS__
			try
			{
				if(! VideoSource.Win32NetApi.ConnectSharedFolder(path, userName, userPass, ""))
					throw(new Exception(Messages.CantConnectFolder));
			}
			catch(Exception ex)
			{
				ExceptionManager.Publish(ex);
			}
#endif
		}
		/// <summary> ¬ыполн€ет операцию присоединени€ к каталогу </summary>
		/// <param name="path"> ѕуть к каталогу, дл€ записи видео </param>
		public void ConnectFolder(string path)
		{
			ConnectFolder(path, "login", "password");
		}

		/// <summary> ¬ыполн€ет операцию отсоединени€ к каталогу </summary>
		/// <param name="path"> ѕуть к каталогу, дл€ записи видео </param>
		public void DisconnectFolder(string path)
		{
#if !__MonoCS__
			try
			{
				VideoSource.Win32NetApi.DisconnectSharedFolder(path);
			}
			catch(Exception ex)
			{
				ExceptionManager.Publish(ex);
			}
#endif
		}

		/// <summary> ¬осстанавливает им€ файла по настройкам каталога и пути к файлу </summary>
		/// <param name="folderPath"> ѕуть к каталогу, дл€ записи видео </param>
		/// <param name="deviceName"> »м€ камера </param>
		/// <param name="conString"> ќбъект, содержащий в себе соединение с базой данных MS_SQL. а если оно не реализовано,то null </param>
		/// <param name="fileExtention">Extention of file</param>
		/// <param name="recordInitiator">Ќовый файл записываетс€ is_schedule||is_motion||is_sensor</param>
		/// <returns> »м€ файла </returns>
		public string GetFileName(string folderPath, string deviceName, ConString conString, RecordFileExtentionsEnum fileExtention, VideoSource.RecordType recordInitiator)
		{
			return mainForm.GetFileName(folderPath, deviceName, conString, fileExtention, recordInitiator);
		}

		/// <summary> ¬ зависимости от полноты настроек, выполн€етс€ запрос на DirectoriesSettings, DataBase, FileSystem </summary>
		/// <returns>¬озвращает список файлов (по циклам: мес€цы (если в запросе не указаны ни ip ни порт), каналы (если в запросе не указаны ни ip ни порт), дни, файлы)</returns>
		public DataTable GetVideoArchive()
		{
			return GetVideoArchive("", "", "", "", -1, new TimeSpanBound(DateTime.MinValue, DateTime.MaxValue));
		}
		/// <summary> ¬ зависимости от полноты настроек, выполн€етс€ запрос на DirectoriesSettings, DataBase, FileSystem </summary>
		/// <param name="timeBounds">Bounds of time interval of period</param>
		/// <returns>¬озвращает список файлов (по циклам: мес€цы (если в запросе не указаны ни ip ни порт), каналы (если в запросе не указаны ни ip ни порт), дни, файлы)</returns>
		public DataTable GetVideoArchive(TimeSpanBound timeBounds)
		{
			return GetVideoArchive("", "", "", "", -1, timeBounds);
		}
		/// <summary> ¬ зависимости от полноты настроек, выполн€етс€ запрос на DirectoriesSettings, DataBase, FileSystem </summary>
		/// <param name="folder">Directory, where is placed file</param>
		/// <param name="login">Login to the directory, where is placed file</param>
		/// <param name="password">Password to the directory, where is placed file</param>
		/// <param name="ip"> IP камеры, с которой производилась запись </param>
		/// <param name="channel">Channel of storage file</param>		
		/// <returns>¬озвращает список файлов (по циклам: дни, каналы, файлы)</returns>
		public DataTable GetVideoArchive(string folder, string login, string password, string ip, Int32 channel, UInt16 port = 0)
		{
			return GetVideoArchive(folder, login, password, ip, channel, new TimeSpanBound(DateTime.MinValue, DateTime.MaxValue), port);
		}
		/// <summary> ¬ зависимости от полноты настроек, выполн€етс€ запрос на DirectoriesSettings, DataBase, FileSystem </summary>
		/// <param name="folder">Directory, where is placed file</param>
		/// <param name="login">Login to the directory, where is placed file</param>
		/// <param name="password">Password to the directory, where is placed file</param>
		/// <param name="ip"> IP камеры, с которой производилась запись </param>
		/// <param name="channel">Channel of storage file</param>		
		/// <param name="timeBounds">»нтервал поиска файлов</param>
		/// <returns>¬озвращает список файлов (по циклам: дни, каналы, файлы)</returns>
		public DataTable GetVideoArchive(string folder, string login, string password, string ip, Int32 channel, TimeSpanBound timeBounds, UInt16 port = 0)
		{
			string[] f = null;
			string[] l = null;
			string[] p = null;
            if (settings.FileRegistrationType == FileRegistrationType.FILE_SYSTEM)
            {
                CreateFoldersArray(out f, out l, out p);
            }
            if (folder.Trim().Length > 0)
            {
                f = new string[] { folder };
            }
            if (login.Trim().Length > 0)
            {
                l = new string[] { login };
            }
            if (password.Trim().Length > 0)
            {
                p = new string[] { password };
            }

			return mainForm.GetVideoArchive(f, l, p, (ip.Trim().Length > 0) ? new string[] { ip } : null, (channel > -1) ? new Int32[] { channel } : null, timeBounds, ((port > 0) ? (new UInt16[]{(UInt16)port}) : null));
		}

		/// <summary> ¬ зависимости от полноты настроек, выполн€етс€ запрос на DirectoriesSettings, DataBase, FileSystem </summary>
		/// <returns>¬озвращает список камер, по которым были записи</returns>
		public DataTable GetVideoArchiveChannels(TimeSpanBound dateBounds = null)
		{
			string[] f = null;
			string[] l = null;
			string[] p = null;
			if(settings.FileRegistrationType == FileRegistrationType.FILE_SYSTEM)
			{
				CreateFoldersArray(out f, out l, out p);
			}
			return mainForm.GetVideoArchiveChannels(f, l, p, dateBounds);
		}

		/// <summary> ¬ зависимости от полноты настроек, выполн€етс€ запрос на DirectoriesSettings, DataBase, FileSystem </summary>
		/// <returns>¬озвращает список мес€цев, за которые есть записи</returns>
		public DataTable GetVideoArchiveMonths()
		{
			return GetVideoArchiveMonths("", "", -1, new TimeSpanBound(DateTime.MinValue, DateTime.MaxValue));
		}
		/// <summary> ¬ зависимости от полноты настроек, выполн€етс€ запрос на DirectoriesSettings, DataBase, FileSystem </summary>
		/// <param name="sort"> —трока сортировки </param>
		/// <returns>¬озвращает список мес€цев, за которые есть записи</returns>
		public DataTable GetVideoArchiveMonths(string sort)
		{
			return GetVideoArchiveMonths(sort, "", -1, new TimeSpanBound(DateTime.MinValue, DateTime.MaxValue));
		}
		/// <summary> ¬ зависимости от полноты настроек, выполн€етс€ запрос на DirectoriesSettings, DataBase, FileSystem </summary>
		/// <param name="sort"> —трока сортировки </param>
		/// <param name="deviceip"> IP камеры, с которой производилась запись</param>
		/// <param name="channel">Channel of storage file</param>
		/// <returns>¬озвращает список мес€цев, за которые есть записи</returns>
		public DataTable GetVideoArchiveMonths(string sort, string deviceip, Int32 channel)
		{
			return GetVideoArchiveMonths(sort, deviceip, channel, new TimeSpanBound(DateTime.MinValue, DateTime.MaxValue));
		}
		/// <summary> ¬ зависимости от полноты настроек, выполн€етс€ запрос на DirectoriesSettings, DataBase, FileSystem </summary>
		/// <param name="sort"> —трока сортировки </param>
		/// <param name="deviceip"> IP камеры, с которой производилась запись</param>
		/// <param name="channel">Channel of storage file</param>
		///<param name="desired_time">»нтервал поиска файлов</param>
		/// <returns>¬озвращает список мес€цев, за которые есть записи</returns>
		public DataTable GetVideoArchiveMonths(string sort, string deviceip, Int32 channel, TimeSpanBound desired_time)
		{
			string[] f = null;
			string[] l = null;
			string[] p = null;
			if(settings.FileRegistrationType == FileRegistrationType.FILE_SYSTEM)
			{
				CreateFoldersArray(out f, out l, out p); 
			}
			return mainForm.GetVideoArchiveMonths(f, l, p, sort, deviceip, channel, desired_time);
		}

		/// <summary> ¬ зависимости от полноты настроек, выполн€етс€ запрос на DirectoriesSettings, DataBase, FileSystem </summary>
		/// <returns>¬озвращает список дней, за которые есть записи</returns>
		public DataTable GetVideoArchiveDays()
		{
			return GetVideoArchiveDays("", "", -1, new TimeSpanBound(DateTime.MinValue, DateTime.MaxValue));
		}
		/// <summary> ¬ зависимости от полноты настроек, выполн€етс€ запрос на DirectoriesSettings, DataBase, FileSystem </summary>
		/// <param name="sort"> —трока сортировки </param>
		/// <returns>¬озвращает список дней, за которые есть записи</returns>
		public DataTable GetVideoArchiveDays(string sort)
		{
			return GetVideoArchiveDays(sort, "", -1, new TimeSpanBound(DateTime.MinValue, DateTime.MaxValue));
		}
		/// <summary> ¬ зависимости от полноты настроек, выполн€етс€ запрос на DirectoriesSettings, DataBase, FileSystem </summary>
		/// <param name="sort"> —трока сортировки </param>
		/// <param name="deviceip"> IP камеры, с которой производилась запись</param>
		/// <param name="channel">Channel of storage file</param>
		///<param name="timeBounds">»нтервал поиска файлов</param>
		/// <returns>¬озвращает список дней, за которые есть записи</returns>
		public DataTable GetVideoArchiveDays(string sort, string deviceip, Int32 channel, TimeSpanBound timeBounds)
		{
			string[] f = null;
			string[] l = null;
			string[] p = null;
			if(settings.FileRegistrationType == FileRegistrationType.FILE_SYSTEM)
			{
				CreateFoldersArray(out f, out l, out p); 
			}
			return mainForm.GetVideoArchiveDays(f, l, p, sort, deviceip, channel, timeBounds);
		}


		/// <summary> создает масиивы каталогов, их логинов и паролей </summary>
		/// <param name="folders"> список каталогов </param>
		/// <param name="logins"> логины к каталогам </param>
		/// <param name="passwords"> пароли к каталогам </param>
		void CreateFoldersArray(out string[] folders ,out string[] logins, out string[] passwords)
		{
			folders = new string[0];
			logins = new string[0];
			passwords = new string[0];
			if(settings != null)
			{
				if (settings.DirectoriesSettings.Rows.Count > 0)
				{
					List<string> lfolders = new List<string>();
					List<string> llogins = new List<string>();
					List<string> lpasswords = new List<string>();
					DataRow row;
					for (int i = 0; i < settings.DirectoriesSettings.Rows.Count; i++)
						if (settings.DirectoriesSettings.Rows[i].RowState != DataRowState.Deleted)
						{
							row = settings.DirectoriesSettings.Rows[i];
							object folder = row["dir"];
							object login = row["dir_login"];
							object password = row["dir_pass"];
							if (folder != System.DBNull.Value)
							{
								lfolders.Add((string)folder);
								llogins.Add((login != System.DBNull.Value) ? ((string)login) : null);
								lpasswords.Add((password != System.DBNull.Value) ? ((string)password) : null);
							}
						}

					folders = lfolders.ToArray();
					logins = llogins.ToArray();
					passwords = lpasswords.ToArray();
				}
			}
		}

		/// <summary> создает соединение к SQL серверу </summary>
		public void CreateConnectionToSQLServer()
		{
			try
			{
				mainForm.CreateConnectionToSQLServer();
			}
			catch(Exception ex)
			{
				ExceptionManager.Publish(ex);
			}
		}
		
		/// <summary> «апускает нумерацию файлов, с определенным начальными параметрами </summary>
		///<param name="fileName">Filename</param>
		/// <param name="recordInitiator">why and how record was started</param>
		///<param name="deviceIPAdress">IP address, which needs to be recorded</param>
		///<param name="channelNumber">Channel number, which needs to be recorded</param>
		public void FileRegistrationStart(string fileName, VideoSource.RecordType recordInitiator, string deviceIPAdress, Int32 channelNumber)
		{
			mainForm.FileRegistrationStart(fileName, recordInitiator, deviceIPAdress, channelNumber);
		}

		/// <summary> «асчитывает текущую нумерацию, обновл€ет запись в таблице </summary>
		/// <param name="fileName"> »м€ файла, в соответствии с таблицей videoarchive </param>
		public void FileRegistrationClose(string fileName)
		{
			mainForm.FileRegistrationClose(fileName);
		}

		/// <summary> ќчистка базы данных </summary>
		public void ClearDataBase()
		{
			mainForm.ClearDataBase();
		}

		/// <summary> Runs automatic cleaning of the record folders </summary>
		public void RunAutoCleaners()
		{
			mainForm.RunAutocleaners();
		}


		/// <summary> ”ничтожает экземпл€р </summary>
		public void Dispose()
		{
			if (mainForm != null)
			{
				mainForm.FileStateChanged -= new RSFileStateHandler(mainForm_FileStateChanged);
				mainForm.Dispose();
			}
		}

		private static Regex regexParseIPFromName = new Regex(@"([01]?\d\d?|2[0-4]\d|25[0-5])\.([01]?\d\d?|2[0-4]\d|25[0-5])\.([01]?\d\d?|2[0-4]\d|25[0-5])\.([01]?\d\d?|2[0-4]\d|25[0-5])", RegexOptions.Compiled);
		/// <summary>
		/// Collects the channel names from the record folders
		/// </summary>
		/// <returns>Key is the camera IP followed by the channel number, value is the channel name or the IP</returns>
		public Hashtable GetChanelNames()
		{
			Hashtable result = new Hashtable();
			try
			{
				string[] folders, logins, passwords;
				CreateFoldersArray(out folders, out logins, out passwords);

				Regex isChanelDir = new Regex(@"\d(_.+)*-CAM\d", RegexOptions.Compiled);
				for(int i = 0; i < folders.Length; i++)
				{
					try

					{
						var dirsOnDiskErrors = SQL_FS_HelpClass.GetSubdirs(folders[i], logins[i], passwords[i], null);
						var datesDirsOnDiskErrors = dirsOnDiskErrors.Where(dir => IsDate(dir.Name)).OrderBy(dir => dir.Name);
						if(datesDirsOnDiskErrors.Count() == 0)
							throw new NoDateDirsException(folders[i]);

						foreach(var dateDirOnDiskErrors in datesDirsOnDiskErrors)
						{
							foreach(System.IO.DirectoryInfo ipDirOnDiskErrors in dateDirOnDiskErrors.GetDirectories())
							{
								try
								{
									string ip = ParseIPFromName(ipDirOnDiskErrors);
									string chName = ipDirOnDiskErrors.Name.Contains("_") ? ipDirOnDiskErrors.Name.Substring(ipDirOnDiskErrors.Name.IndexOf("_") + 1) : "";
									var camDirOnDiskErrors = ipDirOnDiskErrors.GetDirectories().First(dir => isChanelDir.IsMatch(dir.Name));
									char channel = camDirOnDiskErrors.Name.First();
									result[ip + channel] = (chName.IsNullOrEmpty()) ? ip : chName;
								}
								catch(System.Threading.ThreadAbortException)
								{
									break;
								}
								catch(Exception ex)
								{
									ExceptionManager.Publish(new GetChannelNameException(ipDirOnDiskErrors.FullName, ex));
								}
							}
						}
					}
					catch(Exception ex)
					{
						ExceptionManager.Publish(ex);
					}							
				}
			}
			catch(Exception ex)
			{
				ExceptionManager.Publish(ex);
			}

			return result;
		}

		private static string ParseIPFromName(DirectoryInfo camDir)
		{
			Match mtch = regexParseIPFromName.Match(camDir.Name);
			if(mtch.Success)
				return mtch.Value;

			throw new NoIPInDirNameException(camDir.Name);
		}

		private bool IsDate(string str)
		{
			Regex isDate = new Regex(@"\d\d\d\d-[01]\d-[0-3]\d");
			var res = isDate.Match(str);
			return res.Success;
		}

	}

}
