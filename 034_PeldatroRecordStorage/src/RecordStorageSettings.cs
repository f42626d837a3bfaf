using System;
using System.Collections;
using System.Collections.Generic;
using System.Data;
using Microsoft.ApplicationBlocks.ExceptionManagement;

namespace Peldatro.RecordStorage
{
    /// <summary>
    /// Класс, содержащий настройки компонента.   
    /// </summary>
    [Serializable]
    public class RecordStorageSettings : ICloneable
    {
        /// <summary>
        /// Имя таблицы, содержащей настройки директорий.
        /// </summary>
        private const string dirTableName = "DirSettingsTable";

        /// <summary>
        /// Таблица настроек директорий.
        /// </summary>
        private DataTable directoriesSettings;

        /// <summary>
        /// Таблица настроек.
        /// </summary>
        private Hashtable registrationFilesSettings;

        #region Свойства

        /// <summary>
        /// Таблица настроек директоиров.
        /// </summary>
        public DataTable DirectoriesSettings
        {
            set;
            get;
        }

        /// <summary>
        /// Свойство, указывающее, были ли изменены настройки регистрации файлов (с момента загрузки или сохранения). 
        /// </summary>
        private bool isRegFilesSettingsChanged = false;
        /// <summary>
        /// Свойство, указывающее, были ли изменены настройки регистрации файлов (с момента загрузки или сохранения). 
        /// </summary>
        public bool IsRegFilesSettingsChanged
        {
            get
            {
                return isRegFilesSettingsChanged;
            }
            set
            {
                isRegFilesSettingsChanged = value;
            }
        }

        /// <summary>
        /// Свойство, указывающее адрес сервера настроек.
        /// </summary>
        public string DbServer
        {
            get
            {
                return registrationFilesSettings["dbServer"].ToString();
            }
            set
            {
                // The changed flag is set only when the value actually differs. Assigning the
                // current value again does not cause a write.
                if (value != registrationFilesSettings["dbServer"].ToString())
                {
                    isRegFilesSettingsChanged = true;
                    registrationFilesSettings["dbServer"] = value;
                }
            }
        }
        /// <summary>
        /// Свойство, указывающее имя базы данных.
        /// </summary>
        public string DbName
        {
            get
            {
                return registrationFilesSettings["dbName"].ToString();
            }
            set
            {
                if (value != registrationFilesSettings["dbName"].ToString())
                {
                    isRegFilesSettingsChanged = true;
                    registrationFilesSettings["dbName"] = value;
                }
            }
        }
        /// <summary>
        /// Свойство, указывающее имя пользователя базы данных для подключения.
        /// </summary>
        public string DbLogin
        {
            get
            {
                return registrationFilesSettings["dbLogin"].ToString();
            }
            set
            {
                if (value != registrationFilesSettings["dbLogin"].ToString())
                {
                    isRegFilesSettingsChanged = true;
                    registrationFilesSettings["dbLogin"] = value;
                }
            }
        }
        /// <summary>
        /// Свойство, указывающее пароль пользователя базы данных для подключения.
        /// </summary>
        public string DbPass
        {
            get
            {
                return registrationFilesSettings["dbPass"].ToString();
            }
            set
            {
                if (value != registrationFilesSettings["dbPass"].ToString())
                {
                    isRegFilesSettingsChanged = true;
                    registrationFilesSettings["dbPass"] = value;
                }
            }
        }
        /// <summary>
        /// Свойство, указывающее тип регистрации файлов на сервере.
        /// </summary>
        public FileRegistrationType FileRegistrationType
        {
            get
            {
                // An empty stored value maps to UNKNOWN. Any other value must be the name or
                // number of a FileRegistrationType member, or Enum.Parse throws.
                if (string.IsNullOrEmpty(registrationFilesSettings["FILE_REG_TYPE"].ToString()))
                {
                    return FileRegistrationType.UNKNOWN;
                }

                return (FileRegistrationType)Enum.Parse(typeof(FileRegistrationType), registrationFilesSettings["FILE_REG_TYPE"].ToString());
            }
            set
            {
                // The enum is stored by name, so the getter's Enum.Parse reads it back.
                if (value.ToString() != registrationFilesSettings["FILE_REG_TYPE"].ToString())
                {
                    isRegFilesSettingsChanged = true;
                    registrationFilesSettings["FILE_REG_TYPE"] = value.ToString();
                }
            }
        }
        /// <summary>
        /// Свойство, указывающее соответствия путей к директориям в файлах регистрации и реальных путей на сервере.
        /// </summary>
        public Dictionary<string, string> PathsMapping
        {
            get;
            set;
        }
        /// <summary>
        /// Свойство, указывающее строка подключения к базе данных.
        /// </summary>
        public string ConnectionString
        {
            get
            {
                // The key must be spelled exactly as in ReadRegistrationFilesSettings. Otherwise
                // the indexer returns null and ToString throws.
                return registrationFilesSettings["сonnectionString"].ToString();
            }
            set
            {
                if (value != registrationFilesSettings["сonnectionString"].ToString())
                {
                    isRegFilesSettingsChanged = true;
                    registrationFilesSettings["сonnectionString"] = value;
                }
            }
        }

        #endregion      

        #region Конструкторы
               
        /// <summary>
        /// Конструктор класса.  
        /// </summary>
        public RecordStorageSettings()
        {
            ReadSettings();           
        }

        /// <summary>
        /// Конструктор класса. 
        /// </summary>
        /// <param name="isSettingsReadNeeds"> Признак необходимости чтения настроек при создании экземпляра класса.</param>
        public RecordStorageSettings(bool isSettingsReadNeeds)
        {
            // Passing false leaves both hashtable and tables null until ReadSettings is called or
            // the fields are set, as Clone does.
            if (isSettingsReadNeeds)
            {
                ReadSettings();
            }
        }
        #endregion

        #region Чтение / сохранение настроек

        /// <summary>
        /// Чтение настроек регистрации файлов на сервере.
        /// </summary>
        private void ReadRegistrationFilesSettings()
        {
            try
            {
                registrationFilesSettings = new Hashtable();
                // Defaults are filled in first. ReadAppSettings then overwrites them by key, so
                // every key the properties index exists even if the application settings lack it.
                registrationFilesSettings.Add("dbServer", "unknown");
                registrationFilesSettings.Add("dbName", VideoSource.RecordSettingsConstants.SQLDBName);
                registrationFilesSettings.Add("dbLogin", "sa");
                registrationFilesSettings.Add("dbPass", "<db-password>");
                registrationFilesSettings.Add("FILE_REG_TYPE", "");
                registrationFilesSettings.Add("сonnectionString", "");
                registrationFilesSettings.Add("serverSubpath", "");
                registrationFilesSettings.Add("clientSubpath", "");
                
                // If this call throws, the hashtable keeps the defaults added above, because it
                // was already assigned.
                ApplicationEnviroment.ApplicationEnviroment.ReadAppSettings(ref registrationFilesSettings);
            }
            catch (Exception exc)
            {
                throw new ReadRegistrationFilesSettingsException(exc);
            }

        }

        /// <summary>
        /// Чтение настроек директорий.
        /// </summary>
        private void ReadDirectoriesSettings()
        {
            // Declared outside try so the finally block can dispose it whether the read succeeds
            // or throws.
            DBManager.DBManager dbManager = null;

            try
            {
                dbManager = ApplicationEnviroment.ApplicationEnviroment.GetSettingsDBManager(string.Empty);

                if (dbManager != null)
                {
                    // The table structure is checked before the select, using the column
                    // definition in directoriesTableStructure.
                    dbManager.CheckTableStructure(dirTableName, directoriesTableStructure);
                }
                else
                {
                    // A null manager is turned into an exception so the caller sees a
                    // ReadDirectoriesSettingsException instead of a null reference later.
                    throw new Exception(Messages.DataBaseAccessError);
                }

                DataSet ds = (DataSet)dbManager.QuerryExecuteSellect("select * from " + dirTableName, null);
                if (ds != null)
                {
                    directoriesSettings = ds.Tables[0];
                    // The public table is a separate copy, so edits made through
                    // DirectoriesSettings do not touch the snapshot that WriteSettings compares
                    // against.
                    DirectoriesSettings = directoriesSettings.Copy();
                }
                else
                {
                    // Both tables are set to empty before throwing, so a failed select leaves
                    // empty tables rather than the previous ones.
                    directoriesSettings = new DataTable();
                    DirectoriesSettings = new DataTable();

                    throw new Exception(Messages.DataBaseReadError);
                }
            }
            catch (Exception exc)
            {
                throw new ReadDirectoriesSettingsException(exc);
            }
            finally
            {
                if (dbManager != null)
                {
                    // The manager is disposed on every path, including after a thrown exception.
                    dbManager.Dispose();
                }
            }
        }

        /// <summary>
        /// Чтение всех настроек (с сервера).
        /// </summary>
        public void ReadSettings()
        {
            try
            {
                // Each part is read separately and failures are published instead of thrown. A
                // failure in one part does not stop the other, and the constructors do not throw
                // from reading.
                ReadRegistrationFilesSettings();
            }
            catch (Exception rfsExc)
            {
                ExceptionManager.Publish(rfsExc);
            }

            try
            {
                // If the settings database cannot be reached before either table is assigned, the
                // directory tables keep their previous values. In a new instance that means null.
                ReadDirectoriesSettings();
            }
            catch (Exception dsExc)
            {
                ExceptionManager.Publish(dsExc);
            }
        }

        /// <summary>
        /// Сохранение настроек регистрации файлов на сервере.   
        /// </summary>
        private void WriteRegistrationFilesSettings()
        {
            try
            {
                if (registrationFilesSettings != null)
                {
                    ApplicationEnviroment.ApplicationEnviroment.WriteAppSettings(registrationFilesSettings);
                }
                else
                {
                    // Without data there is nothing to write. The exception is wrapped below like
                    // any other write failure.
                    throw new Exception(Messages.NoRegFilesSettingsData);
                }
            }
            catch (Exception exc)
            {
                throw new WriteRegistrationFilesSettingsException(exc);
            }
        }

        /// <summary>
        /// Сохранение настроек директорий.
        /// </summary>
        private void WriteDirectoriesSettings()
        {
            // Declared outside try so both the rollback in catch and the dispose in finally can
            // reach it.
            DBManager.DBManager dbManager = null;

            try
            {
                dbManager = ApplicationEnviroment.ApplicationEnviroment.GetSettingsDBManager(string.Empty);

                if (dbManager != null)
                {
                    if (DirectoriesSettings != null)
                    {
                        dbManager.TransactBegin();

                        // The table is fully replaced inside one transaction. Every row is
                        // deleted, then every current row is inserted again. If any statement
                        // fails, the catch block rolls back, so the stored table is never left
                        // half-written by this method.
                        dbManager.QuerryExecuteVoid("delete from " + dirTableName, null);
                        for (int i = 0; i < DirectoriesSettings.Rows.Count; i++)
                        {
                            // Rows marked Deleted are skipped because they must not be reinserted.
                            // Reading ItemArray on a deleted DataRow also throws.
                            if (DirectoriesSettings.Rows[i].RowState != DataRowState.Deleted)
                            {
                                // The ItemArray order must match the five columns in
                                // directoriesTableString and the five placeholders. A column added
                                // to directoriesTableStructure needs all three changed together.
                                dbManager.QuerryExecuteVoid("insert into " + dirTableName + directoriesTableString + " values(?,?,?,?,?)", DirectoriesSettings.Rows[i].ItemArray);
                            }
                        }

                        dbManager.TransactCommit();
                    }
                    else
                    {
                        // A null editable table is treated as an error rather than as an empty
                        // table, so the stored rows are not deleted.
                        throw new Exception(Messages.NoDirSettingsData);
                    }
                }
                else
                {
                    throw new Exception(Messages.DataBaseAccessError);
                }
            }
            catch (Exception exc)
            {
                if (dbManager != null)
                {
                    dbManager.TransactRollBack();
                }
                throw new WriteDirectoriesSettingsException(exc);
            }
            finally
            {
                if (dbManager != null)
                {
                    dbManager.Dispose();
                }
            }   
        }

        /// <summary>
        /// Запись настроек (на сервер).
        /// </summary>
        public void WriteSettings()
        {
            try
            {
                // Registration settings and directory settings are saved independently. A failure
                // saving one is published and does not prevent saving the other.
                if (isRegFilesSettingsChanged)
                {
                    // The flag is not cleared after a successful write. It stays true until
                    // something sets IsRegFilesSettingsChanged to false.
                    WriteRegistrationFilesSettings();
                }
            }
            catch (Exception rfsExc)
            {
                ExceptionManager.Publish(rfsExc);
            }
            try
            {
                // DirectoriesSettings is the editable copy and directoriesSettings is the snapshot
                // taken when the settings were read. The directory table is written only when the
                // two differ by row count, column count, a cell value, or a Deleted row state.
                if (!CompareDataTables(DirectoriesSettings,directoriesSettings))
                {
                    WriteDirectoriesSettings();
                }
            }
            catch (Exception dsExc)
            {
                ExceptionManager.Publish(dsExc);
            }
        }

        #endregion

        #region Вспомогательные методы

        /// <summary>
        /// Сравнение двух таблиц данных tableOne и tableTwo. 
        /// </summary>
        /// <param name="tableOne"> таблица данных для первоначального сравнения.</param>
        /// <param name="tableTwo"> таблица данных для итогового сравнения.</param>
        /// <returns> Возвращает 
        /// <b>true</b> если таблицы данных одинакове;
        /// <b>false</b> если таблицы данных отличаются.
        /// </returns>
        private bool CompareDataTables(DataTable tableOne, DataTable tableTwo)
        {
            // Tables with a different shape differ at once. The cell loop then compares rows by
            // position, so reordered rows count as a change.
            if (tableOne.Rows.Count != tableTwo.Rows.Count ||
                tableOne.Columns.Count != tableTwo.Columns.Count)
            {
                return false;
            }

            for (int iRow = 0; iRow < tableOne.Rows.Count; iRow++)
            {
                for (int iColumn = 0; iColumn < tableOne.Columns.Count; iColumn++)
                {
                    // Different row states alone do not make rows differ. For example, Added
                    // against Unchanged passes here. Only a Deleted state on either side does.
                    if (tableOne.Rows[iRow].RowState != tableTwo.Rows[iRow].RowState)
                    {
                        if (tableOne.Rows[iRow].RowState == DataRowState.Deleted || tableTwo.Rows[iRow].RowState == DataRowState.Deleted)
                        {
                            return false;
                        }
                    }
                    // object.Equals compares boxed values by value. For example, two cells holding
                    // 5L are equal even though they are separate objects.
                    if (!object.Equals(tableOne.Rows[iRow].ItemArray[iColumn], tableTwo.Rows[iRow].ItemArray[iColumn]))
                    {
                        return false;
                    }
                }
            }
            return true;
        }

        /// <summary>
        /// Сравнение двух таблиц данных tableOne и tableTwo. 
        /// </summary>
        /// <param name="tableOne"> таблица данных для первоначального сравнения.</param>
        /// <param name="tableTwo"> таблица данных для итогового сравнения.</param>
        /// <returns> Возвращает 
        /// <b>true</b> если таблицы данных одинакове;
        /// <b>false</b> если таблицы данных отличаются.
        /// </returns>
        private bool CompareHashtables(Hashtable tableOne, Hashtable tableTwo)
        {
            // Enumerating a Hashtable yields DictionaryEntry items, so each key here is a
            // DictionaryEntry.
            foreach (object key in tableOne)
            {
                if (tableOne[key] != tableTwo[key])
                {
                    return false;
                }
            }           
            return true;
        }

        #endregion

        #region Строки запроса по созданию таблиц

        /// <summary>
        /// Строка запроса создания заголовка (имени полей) таблицы настроек.
        /// </summary>
        public static readonly string directoriesTableStructure = "DIR VARCHAR(256), DIR_LOGIN VARCHAR(256), DIR_PASS VARCHAR(256), AUTO_CLEAR_TYPE VARCHAR(32), AUTO_CLEAR_PARAMETER BIGINT";

        /// <summary>
        /// Строка часть запроса вставки записей в таблицы настроек.
        /// </summary>
        private readonly string directoriesTableString = " (DIR, DIR_LOGIN, DIR_PASS, AUTO_CLEAR_TYPE, AUTO_CLEAR_PARAMETER)";

        #endregion 

        #region Реализация интерфейса ICloneable
                
        /// <summary>
        /// Создает новый объект, который является копией текущего объекта.
        /// </summary>
        /// <returns>Возвращает новый объект, являющийся копией этого объекта.</returns>
        public object Clone()
        {
            // The false argument skips reading from the server, and the clone gets its own copy of
            // the snapshot and editable tables, the paths mapping and the hashtable.
            // isRegFilesSettingsChanged starts false in the clone.
            return new RecordStorageSettings(false)
            {
                directoriesSettings = directoriesSettings.Copy(),                
                DirectoriesSettings = DirectoriesSettings.Copy(),
                PathsMapping = PathsMapping == null ? null : new Dictionary<string, string>(PathsMapping),
                registrationFilesSettings = (Hashtable)registrationFilesSettings.Clone(),
            };
        }
        #endregion
    }
}
