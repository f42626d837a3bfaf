using System;
using System.Collections;
using System.Linq;
using System.Data;
using System.Globalization;
using System.IO;
using System.Text.RegularExpressions;
using System.Windows.Forms;
using System.Configuration;

using Microsoft.ApplicationBlocks.ExceptionManagement;
using DBManager;


namespace Peldatro.ApplicationEnviroment
{
	/// <summary>
	/// Провайдер глобального окружения и общих настроек приложения
	/// </summary>
	/// <remarks>
	/// Кроме обеспечения явного доступа к настройкам данный клас обеспечивает также и неявное обращение к настройкам.
	/// 
	/// В процессе работы с настройками могут возникать ошибки вызванные нарушением структуры БД или отсутствием файла настроек.
	/// При этом такие ошибки маскируются на этапе доступа к настройкам и в зависимости от типа делаются: 
	/// 1) попытки по восстановлению файла настроек или БД; 
	/// 2) нумируются значения показывающие отсутствие возможности чтения или записи (null или save as default)
	/// </remarks>
	public static class ApplicationEnviroment
	{
		#region private static IntPtr _MainFormHandle = IntPtr.Zero;
		/// <summary>
		/// дескриптор окна в системе для приложения
		/// </summary>
		private static IntPtr _MainFormHandle = IntPtr.Zero; 
		#endregion
		/// <summary>
		/// Set window handle of main form in system
		/// </summary>
		public static IntPtr MainFormHandle { get { return _MainFormHandle; } set { _MainFormHandle = value; } }

		#region Определение и установка культуры приложения
		/// <summary>
		/// перечень поддерживаемых приложением культур
		/// </summary>
		public static readonly CultureInfo[] supportedCultures = 
			new CultureInfo[] 
			{ 
				new CultureInfo("pl-PL"),
				new CultureInfo("en-US") 
			};
        /// <summary>
        /// Default language (if that is supported - language name list in CultureElementCollection)
        /// </summary>
		public readonly static CultureInfo defaultLanguage = supportedCultures[0];
        /// <summary>
        /// Currnet application language (if that is supported - language name list in CultureElementCollection)
        /// </summary>
		private static CultureInfo appCulture = null;

        /// <summary>
        /// Get application language
        /// </summary>
		public static CultureInfo AppCulture
		{
			// Under a command line containing "video.run" or "AppHost.exe" the default language is
			// returned without touching appCulture or the settings file.
			get
			{
				try
				{
					// Run flag for design run
					if (Environment.CommandLine.Contains("video.run") || Environment.CommandLine.Contains("AppHost.exe")) return defaultLanguage;

					// The null check is repeated neither inside nor after the lock, so two threads
					// arriving together can both read the settings file; the second simply
					// overwrites appCulture with the same result.
					if (appCulture == null)
					{
						// The lock object is the shared readonly defaultLanguage instance, the
						// same one SetAppCulture locks on, so reading and setting the culture
						// never run at once.
						lock (defaultLanguage)
						{
							try
							{
								// The "unknown" placeholder marks that the key was absent:
								// ReadAppSettings(ref ht) only overwrites keys already present in
								// the table passed in.
								Hashtable ht = new Hashtable();
								ht.Add("languageName", "unknown");

								ReadAppSettings(ref ht);
								//v5.2.4.1 определение языка пользователя
								if (!(ht["languageName"] is string) || (string)ht["languageName"] == "unknown")
								{
									// A missing or placeholder value is written back as the
									// default, so the next start finds a stored language.
									// WriteAppSettings(Hashtable) then also assigns AppCulture,
									// which re-enters SetAppCulture under the same lock; Monitor
									// is reentrant, so this does not deadlock.
									ht["languageName"] = defaultLanguage.Name;
									WriteAppSettings(ht);
								}

								// A stored name that matches no supported culture (for example
								// "de-DE") falls back to the default instead of failing.
								appCulture = defaultLanguage;
								foreach (CultureInfo culture in supportedCultures)
									if ((string)ht["languageName"] == culture.Name)
									{
										appCulture = culture;
										break;
									}
							}
							catch (Exception ex) { throw new FiledGetCultureException(ex); }
						}
					}
				}
				catch (Exception ex) 
				{
					// Any failure, including the FiledGetCultureException thrown above, is
					// published and the default language is used, so this getter never throws to
					// the caller.
					ExceptionManager.Publish(ex); 
					appCulture = defaultLanguage; 
				}

				return appCulture;
			}
			// The setter always saves, which also raises the language-changed event.
			set { SetAppCulture(value, true);}
		}

		/// <summary>
		/// Set application language
		/// </summary>
		/// <param name="appCultureParam">setting language</param>
		/// <param name="isSave">with save</param>
		public static void SetAppCulture(CultureInfo appCultureParam, bool isSave)
		{
			// Equals compares culture names, so setting the current culture again does nothing: it
			// writes nothing and raises no event. A null argument throws NullReferenceException
			// here.
			if (!appCultureParam.Equals(appCulture))
				lock (defaultLanguage)
				{
					// Unsupported cultures are replaced by the default rather than rejected.
					appCulture = supportedCultures.FirstOrDefault(c => c.Equals(appCultureParam)) ?? defaultLanguage;	
					
					if (isSave)
					{
						// Writing "languageName" assigns AppCulture again inside WriteAppSettings;
						// appCulture already equals the value, so that inner call returns at the
						// Equals check and the event is raised once.
						WriteAppSettings("languageName", appCulture.ToString());
						//v5.2.3.3 mofif AppEvents provider
						VideoSource.AppEvents.OnLanguageChanged(null);
					}
				}
		}
		#endregion

		#region ReadAppSettings in AppConfigX.dll
		/// <summary>
		/// Прочитать значение параметра [keyName] из общего файла настроек 
		/// <list type="bullet">
		/// <listheader>condition: </listheader> 
		///		<item>kyName value in DBName.fdb file</item> 
		/// </list>
		/// </summary>
		/// <param name="keyName">Имя параметра KEYNAME в БД</param>
		/// <returns>value of param or null if operation not be execute</returns>
		public static object ReadAppSettings(string keyName) { return ReadAppSettings(keyName, "", "AppSettings"); }

		/// <summary>
		/// Прочитать значения параметров из таблицы KEYNAMEs [TableName] из файла настроек [DBName]
		/// <list type="bullet">
		/// <listheader>condition: </listheader> 
		///		<item>KEYNAMEs values in DBName.fdb file</item> 
		/// </list>
		/// </summary>
		/// <param name="ht">HashTable(KEYNAME, KEYVALUE) get back by ref</param>
		public static void ReadAppSettings(ref Hashtable ht) { ReadAppSettings(ref ht, "", "AppSettings"); }

		/// <summary>
		/// Прочитать значение параметра [keyName] из таблицы KEYNAMEs [TableName] из файла настроек [DBName]
		/// <list type="bullet">
		/// <listheader>condition: </listheader> 
		///		<item>kyName value in DBName.fdb file</item> 
		/// </list>
		/// </summary>
		/// <param name="keyName">Имя параметра KEYNAME в БД</param>
		/// <param name="DBName">Имя файла БД без расширения</param>
		/// <param name="TableName">Имя таблицы БД</param>
		/// <returns>value of param or null if operation not be execute</returns>
		public static object ReadAppSettings(string keyName, string DBName, string TableName)
		{
			// Returns null both when the key has no row and when GetSettingsDBManager yields no
			// manager.
			object ret = null;

			DBManager.DBManager manager = null;

			try
			{
				manager = GetSettingsDBManager(DBName);

				if (manager != null)
				{
					// The table name is concatenated into the SQL text, so it must pass this check
					// first; key and value go in as parameters.
					CheckTableName(TableName);
					// CheckTable validity
					manager.CheckTableStructure(TableName, "KEYNAME VARCHAR(32), KEYVALUE VARCHAR(256)");

					// The value 15 is passed through to the manager unchanged; only the first row
					// is read if KEYNAME has duplicates.
					DataSet dataSet = manager.QuerryExecuteSellect("select KEYVALUE from " + TableName + " where KEYNAME = ?", new object[] { keyName }, 15) as DataSet;
					// If dataSet.Tables.Count = 0 => DataBase not exist
					if (dataSet != null)
						if (dataSet.Tables[0].Rows.Count > 0) ret = dataSet.Tables[0].Rows[0]["KEYVALUE"];
						else ret = null;
					else ret = null;
				}
			}
			catch (Exception ex) { throw new LoadSettingsException(ex); }
			finally { if (manager != null) manager.Dispose(); }

			return ret;
		}

		/// <summary>
		/// Прочитать значения параметров из таблицы KEYNAMEs [TableName] из файла настроек [DBName]
		/// <list type="bullet">
		/// <listheader>condition: </listheader> 
		///		<item>KEYNAMEs values in DBName.fdb file</item> 
		/// </list>
		/// </summary>
		/// <param name="ht">HashTable(KEYNAME, KEYVALUE) get back by ref</param>
		/// <param name="DBName">Имя файла БД без расширения</param>
		/// <param name="TableName">Имя таблицы БД</param>
		public static void ReadAppSettings(ref Hashtable ht, string DBName, string TableName)
		{
			DBManager.DBManager manager = null;

			try
			{
				manager = GetSettingsDBManager(DBName);

				if (manager != null)
				{
					CheckTableName(TableName);
					// CheckTable validity
					manager.CheckTableStructure(TableName, "KEYNAME VARCHAR(32), KEYVALUE VARCHAR(256)");

					// Only keys the caller put in ht are filled; other rows in the table are
					// ignored, and keys with no row keep the value the caller supplied.
					DataSet dataSet = manager.QuerryExecuteSellect("select * from " + TableName, null, 15) as DataSet;
					// If dataSet.Tables.Count = 0 => DataBase not exist
					if (dataSet != null)
						foreach (DataRow row in dataSet.Tables[0].Rows)
							if (ht.ContainsKey(row["KEYNAME"]))
								ht[row["KEYNAME"]] = row["KEYVALUE"];
				}
			}
			catch (Exception ex) { throw new LoadSettingsException(ex); }
			finally { if (manager != null) manager.Dispose(); }
		}
		#endregion
		#region WriteAppSettings in AppConfigX.dll
		/// <summary>
		/// Сохранение параметра [keyName] с значением [KeyValue] в БД настроек
		/// </summary>
		/// <param name="keyName">Имя параметра KEYNAME в БД</param>
		/// <param name="keyValue">Значение параметра KEYVALUE в БД</param>
		public static void WriteAppSettings(string keyName, object keyValue) { WriteAppSettings(keyName, keyValue, "", "AppSettings"); }

		/// <summary>
		/// Сохранение параметра [keyName] с значением [KeyValue] в таблице KEYNAMEs [TableName] файла [DBName]
		/// </summary>
		/// <param name="keyName">Имя параметра KEYNAME в БД</param>
		/// <param name="keyValue">Значение параметра KEYVALUE в БД</param>
		/// <param name="DBName">Имя файла БД без расширения</param>
		/// <param name="TableName">Имя таблицы БД</param>
		public static void WriteAppSettings(string keyName, object keyValue, string DBName, string TableName)
		{
			DBManager.DBManager manager = null;

			try
			{
				manager = GetSettingsDBManager(DBName);

				if (manager != null)
				{
					CheckTableName(TableName);
					// CheckTable validity
					manager.CheckTableStructure(TableName, "KEYNAME VARCHAR(32), KEYVALUE VARCHAR(256)");

					DataSet dataSet = manager.QuerryExecuteSellect("select KEYVALUE from " + TableName + " where KEYNAME = ?", new object[] { keyName }, 15) as DataSet;
					// Unlike the read path, dataSet is not null-checked here; a null result throws
					// and is wrapped in SaveSettingsException.
					if (dataSet.Tables[0].Rows.Count == 0)
					{
						manager.TransactBegin();
						// A return value of 0 is treated as success and anything else as failure;
						// the same convention is used for the update below.
						if (manager.QuerryExecuteVoid("insert into " + TableName + " (KEYNAME, KEYVALUE) values(?, ?)", new object[] { keyName, keyValue }, -1) == 0)
							manager.TransactCommit();
						else
							manager.TransactRollBack();
					}
					else
					{
						manager.TransactBegin();
						if (manager.QuerryExecuteVoid("update " + TableName + " set KEYVALUE = ? where KEYNAME = ?", new object[] { keyValue, keyName }, -1) == 0)
							manager.TransactCommit();
						else
							manager.TransactRollBack();
					}
				}

				// The "keyValue != null" test is redundant after "is string", which is already
				// false for null.
				if (keyName == "languageName" && keyValue is string && keyValue != null)
					AppCulture = new CultureInfo((string)keyValue);
			}
			catch (Exception ex) { throw new SaveSettingsException(ex); }
			finally { if (manager != null) manager.Dispose(); }
		}

		/// <summary>
		/// Сохранение в БД настроек таблицы KEYNAMEs
		/// </summary>
		/// <param name="ht">HashTable(KEYNAME, KEYVALUE) which write to file</param>
		public static void WriteAppSettings(Hashtable ht) { WriteAppSettings(ht, "", "AppSettings"); }

		/// <summary>
		/// Сохранение в таблице KEYNAMEs [TableName] файла настроек [DBName] значений параметров, представленных HashTable ht
		/// </summary>
		/// <param name="ht">HashTable (KEYNAME, KEYVALUE), значения которой сохраняются в файле</param>
		/// <param name="DBName">Имя файла БД без расширения</param>
		/// <param name="TableName">Имя таблицы БД</param>
		public static void WriteAppSettings(Hashtable ht, string DBName, string TableName)
		{
			DBManager.DBManager manager = null;

			try
			{
				manager = GetSettingsDBManager(DBName);

				if (manager != null)
				{
					CheckTableName(TableName);
					// CheckTable validity
					manager.CheckTableStructure(TableName, "KEYNAME VARCHAR(32), KEYVALUE VARCHAR(256)");

					// All keys are written in one transaction, and the first failed statement
					// stops the loop.
					bool rollBack = false;
					manager.TransactBegin();
					DataSet dataSet;
					foreach (DictionaryEntry dictionaryEntry in ht)
					{
						dataSet = manager.QuerryExecuteSellect("select KEYVALUE from " + TableName + " where KEYNAME = ?", new object[] { dictionaryEntry.Key }, 15) as DataSet;

						if (dataSet.Tables[0].Rows.Count == 0)
						{
							if (manager.QuerryExecuteVoid("insert into " + TableName + " (KEYNAME, KEYVALUE) values(?, ?)", new object[] { dictionaryEntry.Key, dictionaryEntry.Value }, -1) != 0)
								{ rollBack = true; break; }
						}
						else
						{
							if (manager.QuerryExecuteVoid("update " + TableName + " set KEYVALUE = ? where KEYNAME = ?", new object[] { dictionaryEntry.Value, dictionaryEntry.Key }, -1) != 0)
								{ rollBack = true; break; }
						}
					}
					// When rollBack is set, the transaction is neither committed nor rolled back
					// here; it is left to the manager's Dispose.
					if (!rollBack)
						manager.TransactCommit();
				}

				// A non-string languageName value makes this cast throw, and the error surfaces as
				// SaveSettingsException after the data has been committed.
				if (ht["languageName"] != null)
					AppCulture = new CultureInfo((string)ht["languageName"]);
			}
			catch (Exception ex) { throw new SaveSettingsException(ex); }
			finally { if (manager != null) manager.Dispose(); }
		}

		#endregion
		#region config DB section

		/// <summary>
		/// Путь к файлам настроек. Не задан - DBPath -> APP
		/// </summary>
		public static string SettingsPath = null;
		
		#endregion
		#region работа с БД настроек.
		/// <summary>
		/// Проверка имени таблицы перед подстановкой в текст запроса
		/// </summary>
		/// <param name="TableName">Имя таблицы БД</param>
		private static void CheckTableName(string TableName)
		{
			// Allows only a letter or underscore, followed by letters, digits, underscores or '$';
			// for example "AppSettings" passes and "T; drop" is rejected.
			if (TableName == null || !Regex.IsMatch(TableName, "^[A-Za-z_][A-Za-z0-9_$]*$"))
				throw new ArgumentException("Invalid table name", "TableName");
		}

		/// <summary>
		/// Получить DbManager для работы с файлом настроек приложения
		/// </summary>
		/// <returns></returns>
		public static DBManager.DBManager GetSettingsDBManager(string dbPath)
		{
			DBManager.DBManager manager = new DBManager.DBManager();

			if (manager != null)
			{
				// dbName or fill default from App
				string sdbName = "";
				// An empty string selects the configured or default file. Any other value is used
				// as a full file path as given, with no ".fdb" added.
				if (dbPath == "")
				{
					object conf = ConfigurationManager.GetSection("applicationEnvironmentConfiguration");
					ApplicationEnvironmentConfigurationSection ec = (conf == null) ? null : conf as ApplicationEnvironmentConfigurationSection;

					// dbName directory
					if (ec != null)
					{
						// Get property value
						sdbName = ec.DBPath;
						// A configured dbPath that is empty, as the section's default is, makes
						// Substring throw ArgumentOutOfRangeException.
						if (sdbName.Substring(sdbName.Length - 1, 1) != Path.DirectorySeparatorChar.ToString()) sdbName += Path.DirectorySeparatorChar;
					}
					else
					{
						// default dbName path (APP\DB\)
						string appPath = (SettingsPath == null) ? Path.GetFullPath(Application.StartupPath) : SettingsPath;
						// With no config section the file is <SettingsPath or startup dir>\DB\<exe
						// name>.fdb, for example C:\App\DB\video.fdb.
						sdbName = Path.Combine(appPath, "DB") + Path.DirectorySeparatorChar;
					}
					// dbName file
					if (ec != null) sdbName += ec.SettingsDbName;
					else sdbName += Path.GetFileNameWithoutExtension(Application.ExecutablePath);
					sdbName += ".fdb";
				}
				else
					sdbName = dbPath;

				// If valid file not exist - create default
				if (!File.Exists(sdbName))
					DBManager.DBManager.CreateDB(sdbName, "");

				// The file is created before connecting, so a first run starts from an empty
				// database; the table itself is created later by CheckTableStructure.
				manager.Connect(sdbName);
			}

			return manager;
		}
		#endregion
	}
}
