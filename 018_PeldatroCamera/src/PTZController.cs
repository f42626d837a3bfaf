/*
 * Stores per-camera PTZ settings in a settings database and applies them to cameras. The settings
 * are presets, tours, the order of presets within each tour, and washer configurations. Each
 * constructor builds a new static DBManager for the settings file and creates any missing tables,
 * generators and indexes, so all instances share one manager and one path. GetData reads the rows
 * for a camera's MAC string and channel into a DataSet and stores a copy in cam.PresetConfig;
 * SetData writes a DataSet's pending row changes back and refreshes that copy. The tour and preset
 * methods fill PresetConfig through GetData when it is still null, query it in memory and then
 * drive the camera's PTZ control. Washer configurations are cached in a static list that every
 * washer write marks for reload.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using DBManager;
using System.Windows.Forms;
using Peldatro.ApplicationEnviroment;
using System.Data;
using System.Threading;
using System.Drawing.Drawing2D;
using VideoSource;




namespace Peldatro.Camera
{
    /// <summary>
    /// Управление PTZ. Сюда же входит работа с preset, tour и т.п.
    /// Этот класс предназначен для получения настроек и прямого управления камерой
    /// 
    /// данные о PTZ содержаться в базе настроек Settings.FDB
    /// в таблицах Preset, Tour, PresetTour
    /// </summary>
    public class PTZController : IPTZController
    {
        #region Таблицы и строки запросов для работы с базой данных
        /// <summary>
        /// Static and replaced by every constructor, so all controllers use whichever manager the
        /// most recent constructor created; each public method opens and closes its own connection
        /// on it.
        /// </summary>
        protected static DBManager.DBManager dbMan = null;
        /// <summary>
        /// Static backing field behind an instance property, so setting dbPath on one controller
        /// changes it for every controller; Init only fills it while it is still empty, so the
        /// first constructor fixes the path.
        /// </summary>
        private static string _dbPath = "";
        public string dbPath
        {
            get { return _dbPath; }
            set
            {
                _dbPath = value;
            }
        }

        
        //поля таблицы Preset
        private static string presetTableFields = "PID INTEGER NOT NULL PRIMARY KEY,NumP Integer,PresetNAME VARCHAR(250), " +
            "WaitTime integer,PresetByDefault smallint,ButtonNum integer,MACADDRESS VARCHAR(30), CHANNEL INTEGER";
        //поля таблицы Tour
        private static string tourTableFields = "TID INTEGER NOT NULL PRIMARY KEY,NumT Integer,TourNAME VARCHAR(250),byDefault SMALLINT,MACADDRESS VARCHAR(30),autoRun SMALLINT, CHANNEL INTEGER";
        //поля таблицы PresetTour
        private static string presetTourTableFields = "NumP INTEGER NOT NULL, NumT INTEGER NOT NULL,PresetOrder INTEGER,WaitTime INTEGER,MACADDRESS VARCHAR(30), CHANNEL INTEGER";

        #region Washer
        /// <summary>
        /// Column list used both to create the washer table and, through CheckTableStructure, to
        /// compare an existing table against it.
        /// </summary>
        private const string washerTableFields = "WID INTEGER NOT NULL PRIMARY KEY, NumP Integer,washerDelay integer, washerDuration integer, " +
            "washerQuanto integer, washerInterval integer,brushDelay integer, brushDuration integer,MACADDRESS VARCHAR(30), CHANNEL INTEGER";
        /// <summary>
        /// Also forms the generator name GEN_washer that CheckTable creates and that the insert in
        /// CreateNewWasherOptions feeds through GEN_ID.
        /// </summary>
        protected const string washerTableName = "washer";
        #endregion

        public string WasherTableName
        {
            get { return washerTableName; }
        }
        #endregion

        /// <summary>
        /// Shared lock: every controller writing through the shared static manager, and every
        /// constructor replacing it, is serialized against the others.
        /// </summary>
        private static object ptzControllerLockObject = new object();

        /// <summary>
        /// Starts true so the first GetWasherConfiguration(cam) call loads the table; every washer
        /// write sets it back to true so the next read reloads instead of serving the stale list.
        /// </summary>
        private static bool isChangeWasherConfigurations = true;
        /// <summary>
        /// Holds every washer row for all cameras; filtering by camera happens on each lookup, not
        /// at load time.
        /// </summary>
        private static ICollection<WasherConfiguration> washerConfigurations = new List<WasherConfiguration>();

        /// <summary>
        /// Конфигурация помывки по умолчанию
        /// </summary>
        private WasherConfigurationOptions washerConfigurationOptions = new WasherConfigurationOptions(
            true, 1, 100, 1, 1, 
            true, 2500, 600000000, 100, 2500, 
            true, 100, 600000000, 100, 500,
            true, 1, 10, 1, 2, 
            true, 100, 600000000, 100, 1000, 
            true, 2500, 600000000, 100, 3000, 
            true, 100, 600000000, 100, 1500);

        /// <summary>
        /// Init runs on every construction, so each new controller reconnects, re-checks the whole
        /// schema and replaces the shared manager while holding the shared lock.
        /// </summary>
        public PTZController()
        {
            lock (ptzControllerLockObject)
                Init();
        }

        /// <summary>
        /// Инициализация класса
        /// </summary>
        private void Init()
        {
            
            // Builds the default path from the settings folder, falling back to the application
            // folder when SettingsPath is null; for example SettingsPath "C:\Data" gives
            // "C:\Data\db\Settings.FDB".
            if (dbPath == "")
                dbPath = (ApplicationEnviroment.ApplicationEnviroment.SettingsPath ?? Application.StartupPath) + "\\db\\Settings.FDB";

            dbMan = new DBManager.DBManager(dbPath);

            try
            {                
                // CreateDB is called on every construction before Connect, so the connection below
                // always targets a file that CreateDB has been asked to create.
                DBManager.DBManager.CreateDB(dbPath, "");
                
                dbMan.Connect(dbPath);

                //проверка таблицы Preset, используемой для хранения информации о позициях поворотной камеры                
                if (!dbMan.ExistsTable("Preset"))
                {
                    // Each of the four steps runs only if the previous one returned 0, and the
                    // commit is reached only when all four succeed; the generator, table and index
                    // are meant to appear together.
                    if (dbMan.TransactBegin() == 0)
                    {
                        // GEN_Preset supplies PID values through GEN_ID(GEN_Preset,1) in the
                        // Preset insert in SetData, so the generator must exist before any preset
                        // is saved.
                        if (dbMan.QuerryExecuteVoid("CREATE GENERATOR GEN_Preset", null, -1) == 0)
                        {
                            if (dbMan.QuerryExecuteVoid(
                                "SET GENERATOR GEN_Preset TO 0", null, -1) == 0)
                            {

                                if (dbMan.QuerryExecuteVoid("create table Preset(" +
                                                            presetTableFields + ")", null, -1) == 0)
                                {
                                    if (dbMan.QuerryExecuteVoid(
                                        "create index idxPID on Preset(PID)", null, -1) == 0)
                                    {
                                        dbMan.TransactCommit();
                                    }
                                }

                            }
                        }
                    }
                }

                // Runs whether or not the table was just created, so an older Preset table is
                // checked against the current column list, including MACADDRESS and CHANNEL.
                dbMan.CheckTableStructure("Preset", presetTableFields);


                //проверка таблицы Tour, используемой для хранения информации о турах поворотной камеры
                if (!dbMan.ExistsTable("Tour"))
                {
                    if (dbMan.TransactBegin() == 0)
                    {
                        if (dbMan.QuerryExecuteVoid("CREATE GENERATOR GEN_Tour", null, -1) == 0)
                        {
                            if (dbMan.QuerryExecuteVoid(
                                "SET GENERATOR GEN_Tour TO 0", null, -1) == 0)
                            {

                                if (dbMan.QuerryExecuteVoid("create table Tour(" +
                                                            tourTableFields + ")", null, -1) == 0)
                                {
                                    if (dbMan.QuerryExecuteVoid(
                                        "create index idxTID on Tour(TID)", null, -1) == 0)
                                    {
                                        dbMan.TransactCommit();
                                    }
                                }

                            }
                        }
                    }
                }

                // Same check for Tour; the TID values come from GEN_Tour in the Tour insert in
                // SetData.
                dbMan.CheckTableStructure("Tour", tourTableFields);


                //проверка таблицы PresetTour, используемой для установки порядка preset в туре
                if (!dbMan.ExistsTable("PresetTour"))
                {
                    // PresetTour gets no generator or primary key; its rows are identified only by
                    // NumP, NumT, MACADDRESS and CHANNEL and are rewritten wholesale by SetData.
                    if (dbMan.TransactBegin() == 0)
                    {
                       if (dbMan.QuerryExecuteVoid("create table PresetTour(" +
                                                    presetTourTableFields + ")", null, -1) == 0)
                       {
                           if (dbMan.QuerryExecuteVoid(
                                "create index idxPTPID on PresetTour(NumP)", null, -1) == 0)
                           {

                               if (dbMan.QuerryExecuteVoid(
                                    "create index idxPTTID on PresetTour(NumT)", null, -1) == 0)
                               {
                                   dbMan.TransactCommit();
                               }
                           }
                       }
                    }
                }

                dbMan.CheckTableStructure("PresetTour", presetTourTableFields);

                // The washer table goes through the generic helper, which also rolls back when a
                // step fails.
                CheckTable(washerTableName, washerTableFields, "WID");
            }
            catch (ThreadAbortException)
            {

            }
            catch (Exception e)
            {
                // A ThreadAbortException is let through the empty catch above, while any other
                // failure is wrapped; in both cases the finally block disconnects.
                throw new PTZControllerInitException(e);
            }
            finally
            {
                dbMan.Disconnect();
            }
        }

        /// <summary>
        /// Static because it works only on the shared dbMan. The caller must already be connected,
        /// as Init is.
        /// </summary>
        private static void CheckTable(string tableName, string tableFields, string indexColumn)
        {
            //проверка таблицы, при отсутствии она создается вместе с генератором и индексом
            if (!dbMan.ExistsTable(tableName))
            {
                if (dbMan.TransactBegin() == 0)
                {
                    // The result is threaded through the chain: once a step returns nonzero, each
                    // later step keeps that value instead of running.
                    var result = dbMan.QuerryExecuteVoid(string.Format("CREATE GENERATOR GEN_{0}", tableName), null, -1);

                    result = result == 0 ? dbMan.QuerryExecuteVoid(
                        string.Format("SET GENERATOR GEN_{0} TO 0", tableName), null, -1) : result;

                    result = result == 0 ? dbMan.QuerryExecuteVoid(
                            string.Format("create table {0}({1})", tableName, tableFields), null, -1) : result;
                        
                    // For washer and WID this produces "create index idxWID on washer(WID)": the
                    // index name is "idx" plus the column name.
                    result = result == 0 ? dbMan.QuerryExecuteVoid(
                        string.Format("create index idx{1} on {0}({1})", tableName, indexColumn), null, -1) : result;

                    // For example, if CREATE GENERATOR returns 1, the three later statements are
                    // skipped, result stays 1 and the transaction is rolled back.
                    if (result == 0)
                        dbMan.TransactCommit();
                    else
                        dbMan.TransactRollBack();
                }
            }

            // Like the inline checks in Init, this runs even right after creation so that an
            // existing table is compared with the current field list.
            dbMan.CheckTableStructure(tableName, tableFields);
        }



        /// <summary>
        /// Получить данные о позициях, турах и т.п.
        /// </summary>
        /// <param name="inDS">Dataset, куда получаются данные</param>
        public void GetData(DataSet inDS, IAMCamera cam)
        {
            try
            {
                // The MAC string and cam.conString.channel together key every query below, so one
                // physical device can hold separate settings per channel.
                string mac = ToolsClass.MacAddressToString(cam.MacAddress);

                // An empty MAC string is reported under the name "cam.MacAddress", the same name
                // as a null address; only a null inDS gets "inDS".
                if (inDS == null || cam.MacAddress == null || mac == "")
                    throw new PTZControllerGetDataException(
                        new WrongDataException(inDS == null ? "inDS" : "cam.MacAddress", "PTZController.GetData"));


                // заполнить таблицы

                //Preset
                DataSet ds = dbMan.QuerryExecuteSellectWithConnect("select * from Preset where (MACADDRESS=? and CHANNEL=?) order by NumP", new object[] { mac, cam.conString.channel });
                
                
                // The result table is renamed so that inDS receives a table named Preset. Clone
                // copies only the schema, and ImportRow then appends the rows with their state and
                // values. Rows are appended, not merged, so calling GetData twice on the same
                // DataSet duplicates them.
                if (ds != null)
                {
                    // Later lookups such as Tables["Preset"] in the tour and preset methods depend
                    // on this exact table name.
                    ds.Tables[0].TableName = "Preset";

                    if (!inDS.Tables.Contains("Preset"))
                        inDS.Tables.Add(ds.Tables[0].Clone());

                    foreach (DataRow row in ds.Tables[0].Rows)
                        inDS.Tables["Preset"].ImportRow(row);
                }
                
                //Tour
                ds = dbMan.QuerryExecuteSellectWithConnect("select * from Tour where (MACADDRESS=? and CHANNEL=?) order by NumT", new object[] { mac, cam.conString.channel });
                
                // Tour rows arrive ordered by NumT, so selecting the first byDefault or autoRun
                // row later picks the tour with the lowest number.
                if (ds != null)
                {
                    ds.Tables[0].TableName = "Tour";

                    if (!inDS.Tables.Contains("Tour"))
                        inDS.Tables.Add(ds.Tables[0].Clone());

                    foreach (DataRow row in ds.Tables[0].Rows)
                        inDS.Tables["Tour"].ImportRow(row);
                }//if
                
                //PresetTour
                ds = dbMan.QuerryExecuteSellectWithConnect("select * from PresetTour where (MACADDRESS=? and CHANNEL=?) order by PresetOrder ", new object[] { mac, cam.conString.channel });
                // PresetTour rows arrive ordered by PresetOrder across all tours of the camera;
                // StartTour re-sorts them per tour anyway.
                if (ds != null)
                {
                    ds.Tables[0].TableName = "PresetTour";

                    if (!inDS.Tables.Contains("PresetTour"))
                        inDS.Tables.Add(ds.Tables[0].Clone());

                    foreach (DataRow row in ds.Tables[0].Rows)
                        inDS.Tables["PresetTour"].ImportRow(row);
                }
                // The camera receives a copy, so later edits to inDS do not reach cam.PresetConfig
                // until SetData stores a new copy.
                cam.PresetConfig = inDS.Copy();

            }
            catch (ThreadAbortException)
            {
            }
            catch (Exception e)
            {
                throw new PTZControllerGetDataException(e);
            }

        }
        /// <summary>
        /// получить данные из  таблицы
        /// </summary>       
        private static void GetDataFromTable(DataSet inDS, string tableName, string querry, object[] querryParam)
        {
            if (querry == null)
                throw new ArgumentNullException("querry");

            if (inDS == null)
                throw new ArgumentNullException("inDS");

            DataSet ds = dbMan.QuerryExecuteSellectWithConnect(querry, querryParam);

            if (ds != null)
            {
                ds.Tables[0].TableName = tableName;

                if (!inDS.Tables.Contains(tableName))
                    inDS.Tables.Add(ds.Tables[0].Clone());

                foreach (DataRow row in ds.Tables[0].Rows)
                    inDS.Tables[tableName].ImportRow(row);
            }//if
        }

        /// <summary>
        /// Установить данные о позициях, турах и т.п.
        /// </summary>
        /// <param name="info">Dataset, содержащий таблицы</param>
        public void SetData(DataSet info, IAMCamera cam)
        {
            // All writes in this method go through the shared static manager, so this lock
            // serializes SetData across all instances.
            lock (ptzControllerLockObject)
            {
                try
                {
                    string macAddress = ToolsClass.MacAddressToString(cam.MacAddress);
                    // The whole method runs under one connection and three separate transactions:
                    // Preset, Tour and then PresetTour. A failure in a later stage leaves the
                    // earlier stages committed.
                    dbMan.Connect(dbPath);

                    DataTable dt = new DataTable();


                    dbMan.TransactBegin();


                    //удаление информации из таблицы , которые помечены для удаления
                    dt = info.Tables["Preset"].GetChanges(DataRowState.Deleted);

                    // GetChanges returns a copy, so the rows in info keep their Deleted state.
                    if (dt != null && dt.Rows != null)
                    {
                        for (int i = 0; i < dt.Rows.Count; i++)
                        {
                            // A deleted row's current values cannot be read, so the copy is
                            // restored first to read its NumP for the delete.
                            dt.Rows[i].RejectChanges();
                            dbMan.QuerryExecuteVoid("delete from Preset " +
                                "where (NumP=? and MACADDRESS=? and CHANNEL=?)", new object[] { dt.Rows[i]["NumP"],
                                macAddress, cam.conString.channel }, -1);
                        }
                    }

                    // Added rows are inserted with PID drawn from GEN_Preset. Modified rows are
                    // updated by NumP, MAC and channel, so NumP itself is never changed by an
                    // update. Unchanged and Deleted rows are skipped here.
                    foreach (DataRow dr in info.Tables["Preset"].Rows)
                    {
                        if (dr.RowState == DataRowState.Added)
                        {
                            dbMan.QuerryExecuteVoid("insert into preset (PID,NumP,PresetName,waitTime,PresetByDefault,ButtonNum,MACADDRESS,CHANNEL) values(GEN_ID(GEN_Preset,1),?,?,?,?,?,?,?)",
                                    new object[] { dr["NumP"], dr["PresetName"], dr["waitTime"], dr["PresetByDefault"], dr["ButtonNum"],
                                    macAddress, cam.conString.channel }, -1);
                        }

                        if (dr.RowState == DataRowState.Modified)
                        {
                            // The Preset update has no effect when it finds no row with that NumP
                            // for this camera and channel.
                            dbMan.QuerryExecuteVoid("update Preset set PresetName=?, waitTime=?,PresetByDefault=?,ButtonNum=? " +
                                "where (NumP=? and MACADDRESS=? and CHANNEL=?)",
                                new object[] { dr["PresetName"], dr["waitTime"], dr["PresetByDefault"], dr["ButtonNum"], dr["NumP"],
                                macAddress, cam.conString.channel }, -1);
                        }
                    }

                    dbMan.TransactCommit();

                    //обновление таблицы Tour
                    dbMan.TransactBegin();

                    //удаление информации из таблицы , которые помечены для удаления
                    dt = info.Tables["Tour"].GetChanges(DataRowState.Deleted);

                    if (dt != null && dt.Rows != null)
                    {
                        for (int i = 0; i < dt.Rows.Count; i++)
                        {
                            // Restores the copied row so NumT can be read for the delete, as with
                            // presets.
                            dt.Rows[i].RejectChanges();
                            dbMan.QuerryExecuteVoid("delete from tour " +
                                "where (NumT=? and MACADDRESS=? and channel=?)", new object[] { dt.Rows[i]["NumT"], 
                                macAddress, cam.conString.channel }, -1);
                        }
                    }

                    // DataTableCollection lookups ignore case when only one table matches, so
                    // "tour" finds the Tour table that GetData added.
                    foreach (DataRow dr in info.Tables["tour"].Rows)
                    {
                        if (dr.RowState == DataRowState.Added)
                        {
                        
                            // Unlike presets, tours use else-if between Added and Modified; a row
                            // has only one state, so the result is the same.
                            dbMan.QuerryExecuteVoid("insert into tour (TID,NumT,TourNAME,byDefault,autoRun,MACADDRESS,CHANNEL) values(GEN_ID(GEN_Tour,1),?,?,?,?,?,?)",
                                    new object[] { dr["NumT"], dr["TourName"], dr["byDefault"], dr["autoRun"], macAddress, cam.conString.channel }, -1);
                            
                        }
                        else if (dr.RowState == DataRowState.Modified)
                        {
                            dbMan.QuerryExecuteVoid("update tour set TourName=?, byDefault=?, autoRun=? " +
                                "where (NumT=? and MACADDRESS=? and CHANNEL=?)",
                                new object[] { dr["TourName"], dr["byDefault"], dr["autoRun"],
                            dr["NumT"], macAddress, cam.conString.channel }, -1);
                        }
                    }


                    dbMan.TransactCommit();


                    //очистка таблицы PresetTour
                    dbMan.TransactBegin();

                    // PresetTour is rebuilt in full: every row for this camera and channel is
                    // deleted, then each row in info that is not Deleted is inserted, whatever its
                    // state. Unchanged rows must therefore stay in info, or they are lost.
                    dbMan.QuerryExecuteVoid("delete from presettour where (MACADDRESS=? and CHANNEL=?)", new object[] { macAddress, cam.conString.channel }, -1);

                        foreach (DataRow dr in info.Tables["presettour"].Rows)
                        {

                            // Deleted rows are skipped both because they must not be reinserted
                            // and because reading their fields would throw.
                            if (dr.RowState != DataRowState.Deleted)
                            {
                                dbMan.QuerryExecuteVoid("insert into PresetTour (NUMP,NUMT,PRESETORDER,WAITTIME,MACADDRESS,CHANNEL) values(?,?,?,?,?,?)",
                                        new object[] { dr["NumP"], dr["NumT"], dr["presetOrder"], dr["waitTime"], macAddress, cam.conString.channel }, -1);
                            }
                        }

                    
                    dbMan.TransactCommit();

                    // The camera cache gets a copy of info with its row states as they are;
                    // nothing here accepts the changes.
                    cam.PresetConfig = info.Copy();


                }// try
                catch (ThreadAbortException)
                {
                }
                catch (Exception e)
                {
                    // Any failure, including a missing Preset, Tour or PresetTour table in info,
                    // is wrapped; the finally block still disconnects.
                    throw new PTZControllerSetDataException(e);
                }
                finally
                {
                    dbMan.Disconnect();
                }
            }//lock
        }


        /// <summary>
        /// Reads every row of the washer table for all cameras and builds one configuration from
        /// each row, using this instance's default options.
        /// </summary>
        private ICollection<WasherConfiguration> GetWasherConfiguration()
        {
            var result = dbMan.QuerryExecuteSellectWithConnect(string.Format("select * from {0}",
                                                                    washerTableName), null);

            // The list is sized to the row count up front.
            var washerList = new List<WasherConfiguration>(result.Tables["Table"].Rows.Count);

            foreach (DataRow row in result.Tables["Table"].Rows)
            {
                washerList.Add(WasherConfiguration.CreateWasherOptionsFromRow(row, washerConfigurationOptions));
            }
            return washerList;
        }

        #region Washer

        /// <summary>
        /// Serves lookups from the static cache and reloads it only after a write has set the flag.
        /// </summary>
        public virtual WasherConfiguration GetWasherConfiguration(IAMCamera cam)
        {
            if (cam == null)
                throw new ArgumentNullException("cam");

            if(isChangeWasherConfigurations)
            {
                washerConfigurations = GetWasherConfiguration();
                isChangeWasherConfigurations = false;
            }

            // Matching uses the same MAC string form and channel that were written on insert. The
            // result is null when the camera has no washer row.
            return washerConfigurations.FirstOrDefault(o => o.MACADDRESS == ToolsClass.MacAddressToString(cam.MacAddress) && o.CHANNEL == cam.conString.channel);
        }


        /// <summary>
        /// Удаляет конфигурацию помывки
        /// </summary>
        /// <param name="opt">Конфигурация помывки</param>
        public virtual void DellWasherOptions(WasherConfiguration opt)
        {
            // The row is removed by WID alone, so opt only needs a valid WID.
            if (opt == null)
                throw new ArgumentNullException("opt");

            lock (ptzControllerLockObject)
            {
                try
                {
                    dbMan.Connect(dbPath);

                    dbMan.QuerryExecuteVoid(string.Format("delete from {0} where WID=?",
                                            washerTableName), new object[] { opt.WID }, -1);
                }
                finally
                {
                    dbMan.Disconnect();

                    // The flag is set in finally, so the cache is reloaded on the next read even
                    // when the delete failed.
                    isChangeWasherConfigurations = true;
                }
            }
        }


        /// <summary>
        /// Сиздает конфигурацию помывки
        /// </summary>
        /// <param name="cam">Камера</param>
        /// <returns>Конфигурация помывки</returns>
        public virtual WasherConfiguration CreateNewWasherOptions(IAMCamera cam)
        {
            // Passes NumP 1, WasherDelay 2500, WasherDuration 500, WasherQuanto 2, WasherInterval
            // 1000, BrushDelay 2500 and BrushDuration 1500 to the overload below.
            return CreateNewWasherOptions(cam, 1, 2500, 500, 2, 1000, 2500, 1500);
        }

        public virtual WasherConfiguration CreateNewWasherOptions(IAMCamera cam, int NumP, int WasherDelay, int WasherDuration,
                                                                  int WasherQuanto, int WasherInterval, int BrushDelay, int BrushDuration)
        {
            // The options come from GetWasherConfigurationOptions, which returns this controller's
            // built-in default set.
            return CreateNewWasherOptions(cam, NumP, WasherDelay, WasherDuration,
                                          WasherQuanto, WasherInterval, BrushDelay, BrushDuration,
                                          GetWasherConfigurationOptions(cam));
        }
        public virtual WasherConfiguration CreateNewWasherOptions(IAMCamera cam, int NumP, int WasherDelay, int WasherDuration,
                                                                  int WasherQuanto, int WasherInterval, int BrushDelay, int BrushDuration, 
                                                                  WasherConfigurationOptions options)
        {
            lock(ptzControllerLockObject)
            {
                try
                {
                    dbMan.Connect(dbPath);

                    // WID is drawn from GEN_washer, so the generator created by CheckTable must
                    // exist. MAC and channel tie the new row to the camera.
                    dbMan.QuerryExecuteVoid(string.Format("insert into {0} (WID, NumP,washerDelay, washerDuration, " +
                            "washerQuanto, washerInterval,brushDelay, brushDuration,MACADDRESS, CHANNEL) " +
                            "values(GEN_ID(GEN_{0},1),?,?,?,?,?,?,?,?,?)", washerTableName),
                            new object[] { NumP, WasherDelay, WasherDuration, WasherQuanto, WasherInterval,
                            BrushDelay, BrushDuration, ToolsClass.MacAddressToString(cam.MacAddress), cam.conString.channel }, -1);

                    var dSet = (DataSet)dbMan.QuerryExecuteSellect(string.Format("select * from {0} " +
                        "where (MACADDRESS=? and CHANNEL=?)", washerTableName),
                        new object[] { ToolsClass.MacAddressToString(cam.MacAddress), cam.conString.channel }, 15);

                    // The configuration returned is built from the first row read back for this
                    // camera and channel.
                    var row = dSet.Tables["Table"].Rows[0];

                    return  WasherConfiguration.CreateWasherOptionsFromRow(row, options);
                }
                finally
                {
                    dbMan.Disconnect();
                    // Marking the cache stale in finally makes the next
                    // GetWasherConfiguration(cam) see the new row.
                    isChangeWasherConfigurations = true;
                }
            }
        }

        
        /// <summary>
        /// Сохраняет конфигурацию помывки
        /// </summary>
        /// <param name="opt">Конфигурация помывки</param>
        public virtual void SaveWasherOptions(WasherConfiguration opt)
        {
            if(opt == null)
                throw new ArgumentNullException("opt");
                
            lock (ptzControllerLockObject)
            {
                try
                {
                    dbMan.Connect(dbPath);

                    // WID is formatted into the SQL text while the other values are passed as
                    // parameters. MACADDRESS and CHANNEL are not updated, so a saved configuration
                    // always stays with its camera.
                    dbMan.QuerryExecuteVoid(string.Format("update {0} set NumP=?, washerDelay=?, washerDuration=?, washerQuanto=?, washerInterval=?,brushDelay=?, brushDuration=? " +
                            "where WID={1}", washerTableName, opt.WID),
                            new object[] { opt.NumP, opt.WasherDelay, opt.WasherDuration, opt.WasherQuanto,
                            opt.WasherInterval, opt.BrushDelay, opt.BrushDuration }, -1);
                }
                finally
                {
                    dbMan.Disconnect();
                    isChangeWasherConfigurations = true;
                }
            }
        }

        /// <summary>
        /// Получает конфигурацию помывки по умолчанию
        /// </summary>
        /// <param name="cam">Камера</param>
        /// <returns>Конфигурация помывки по умолчанию</returns>
        public virtual WasherConfigurationOptions GetWasherConfigurationOptions(IAMCamera cam)
        {
            // The camera argument is not used; every call on this controller returns the same
            // field value.
            return washerConfigurationOptions;
        }
        #endregion

        
        /// <summary>
        /// Запуск тура
        /// </summary>
        /// <param name="tourNum">Номер тура</param>
        public void StartTour(IAMCamera cam, int tourNum)
        {

            // A camera without PTZ control is rejected before any data is loaded.
            if (cam == null || cam.ptzCtrl == null)
                throw new WrongDataException("cam", "PTZController.StartTour");

            try
            {
                // The first use loads the camera's settings from the database and caches them on
                // the camera; later calls query only the cached DataSet.
                if (cam.PresetConfig == null)
                {
                    var startTourData = new DataSet();
                    GetData(startTourData, cam);
                    cam.PresetConfig = startTourData;

                    if (startTourData == null)
                        throw new PTZControllerGetDataException();
                }

                // Builds a filter expression from the tour number, for example tourNum 3 gives
                // "NUMT=3", with the steps sorted by PresetOrder so the camera receives them in
                // tour order.
                DataRow[] result = cam.PresetConfig.Tables["PresetTour"].Select("NUMT=" + Convert.ToString(tourNum), "PresetOrder asc");
                // A tour with no PresetTour rows raises TourNotFoundException, which the catch
                // below wraps into PTZControllerGetDataException.
                if (result.Length > 0)
                {
                    //загрузка данных в класс сервера ptz  
                    cam.StartTour(result, tourNum);

                }
                else
                    throw new TourNotFoundException(tourNum, cam.conString);
            }
            catch (ThreadAbortException)
            {

            }
            catch (Exception e)
            {
                // Exceptions that are already PTZControllerGetDataException, such as those from
                // GetData, are rethrown unwrapped to avoid nesting.
                if (e is PTZControllerGetDataException)
                    throw e;
                throw new PTZControllerGetDataException(e);
            }
        }

        /// <summary>
        /// Автозапуск тура
        /// </summary>
        public void AutorunTour(IAMCamera cam)
        {
            try
            {
                // A missing camera or PTZ control ends the method silently, and the surrounding
                // try makes an exception from reading ptzCtrl do the same.
                if (cam == null || cam.ptzCtrl == null)
                    return;
            }
            catch
            {
                return;
            }

            try
            {
                if (cam.PresetConfig == null)
                {
                    var startTourData = new DataSet();
                    GetData(startTourData, cam);
                    cam.PresetConfig = startTourData;

                    if (startTourData == null)
                        throw new PTZControllerGetDataException();
                }

                // Only the first tour flagged autoRun=1 is started; with GetData's NumT ordering,
                // that is the lowest-numbered one.
                DataRow[] result = cam.PresetConfig.Tables["Tour"].Select("autoRun=1");
                if (result.Length > 0)
                {
                    // The direct cast requires NumT to be stored as Int32; StartTour then repeats
                    // the lookup and validation.
                    StartTour(cam, (int)result[0]["NumT"]);
                }
            }
            catch (ThreadAbortException)
            {
            }
            catch (Exception e)
            {
                if (e is PTZControllerGetDataException)
                    throw e;
                throw new PTZControllerGetDataException(e);
            }
        }


        /// <summary>
        /// Остановка тура
        /// </summary>
        public void StopTour(IAMCamera cam)
        {
            // Delegates directly to the camera without checking for null.
            cam.StopTour();
        }

            /// <summary>
        /// Запуск тура по умолчанию
        /// </summary>
        public void StartDefaultTour(IAMCamera cam)
        {
            if (cam == null || cam.ptzCtrl == null)
                throw new WrongDataException("cam", "PTZController.StartDefaultTour");

            try
            {
                if (cam.PresetConfig == null)
                {
                    var startTourData = new DataSet();
                    GetData(startTourData, cam);
                    cam.PresetConfig = startTourData;
                }

                // The first tour with byDefault=1 is used. A missing default tour, or a default
                // tour with no steps, raises WrongDataException.
                DataRow[] result = cam.PresetConfig.Tables["Tour"].Select("byDefault=1");
                if (result.Length > 0)
                {
                    string numTour = Convert.ToString(result[0]["NumT"]);

                    // numTour is the tour number as text, for example "2", giving the filter
                    // "NumT=2".
                    DataRow[] tourPresets = cam.PresetConfig.Tables["PresetTour"].Select("NumT=" + numTour, "PresetOrder ASC");

                    if (tourPresets.Length > 0)
                    {
                        //загрузка данных в класс сервера ptz  
                        cam.StartTour(tourPresets, Convert.ToInt32(numTour));

                    }
                    else
                        throw new WrongDataException("DefaultTour", "PTZController.StartTour");
                }
                else
                    throw new WrongDataException("DefaultTour", "PTZController.StartTour");
            }
            catch (ThreadAbortException)
            {
            }
            catch (Exception e)
            {
                // Unlike StartTour, every exception is wrapped here, so an exception from GetData
                // ends up nested inside another PTZControllerGetDataException.
                throw new PTZControllerGetDataException(e);
            }
        }

        /// <summary>
        /// Переход на preset по умолчанию
        /// </summary>
        public void GoToDefaultPreset(IAMCamera cam)
        {
            if (cam == null || cam.ptzCtrl == null)
                throw new WrongDataException("cam", "PTZController.GoToDefaultPreset");

            try
            {
                if (cam.PresetConfig == null)
                {
                    var defTourData = new DataSet();
                    GetData(defTourData, cam);
                    cam.PresetConfig = defTourData;

                    if (defTourData == null)
                        throw new PTZControllerGetDataException();
                }

                // When no preset is flagged as default, the method returns without moving the
                // camera.
                DataRow[] result = cam.PresetConfig.Tables["Preset"].Select("PresetByDefault=1");
                if (result.Length > 0)
                {
                    int presetNum = Convert.ToInt32(result[0]["NumP"]);

                    cam.ptzCtrl.GoToPreset(presetNum);
                }
            }
            catch (ThreadAbortException)
            {
            }
            catch (Exception e)
            {
                if (e is PTZControllerGetDataException)
                    throw e;
                throw new PTZControllerGetDataException(e);
            }
        }

        /// <summary>
        /// Получить список названий существующих Tour
        /// </summary>
        /// <returns></returns>
        public List<TourDescription> GetTourNameList(IAMCamera cam)
        {
            // A camera that exists but has no PTZ control gets an empty list, not an exception.
            if (cam == null)
                throw new WrongDataException("cam", "PTZController.StartTour");

            // если камера не поворотная, назад пустой список
            if (cam.ptzCtrl == null)
                return new List<TourDescription>();



            List<TourDescription> result = new List<TourDescription>();
            try
            {
                if (cam.PresetConfig == null)
                {
                    var nameListData = new DataSet();
                    GetData(nameListData, cam);
                    cam.PresetConfig = nameListData;
                }

                foreach (DataRow row in cam.PresetConfig.Tables["Tour"].Rows)
                {
                    // Deleted rows are skipped because their fields cannot be read; Detached rows
                    // are never part of Rows.
                    if (row.RowState != DataRowState.Deleted && row.RowState != DataRowState.Detached)
                    {
                        TourDescription td = new TourDescription();

                        td.Name = row["TourName"].ToString();

                        // Only the value 1 marks the default tour; any other number gives false,
                        // and a DBNull value throws on conversion and is wrapped below.
                        if (Convert.ToInt32(row["BYDEFAULT"]) == 1)
                            td.ByDefault = true;
                        else
                            td.ByDefault = false;

                        td.NumT = Convert.ToInt32(row["NUMT"]);

                        result.Add(td);
                    }
                }
                return result;
            }
            catch (ThreadAbortException)
            {
                // A thread abort returns null, not the partly filled list.
                return null;
            }
            catch (Exception e)
            {
                throw new PTZControllerGetDataException(e);
            }
        }


        /// <summary>
        /// Получить список названий существующих Preset
        /// </summary>
        /// <returns></returns>
        public List<PresetDescription> GetPresetNameList(IAMCamera cam)
        {
            if (cam == null)
                throw new WrongDataException("cam", "PTZController.StartTour");
            
            // если камера не поворотная, назад пустой список
            if (cam.ptzCtrl == null)
                return new List<PresetDescription>();



            List<PresetDescription> result = new List<PresetDescription>();

            try
            {
                if (cam.PresetConfig == null)
                {
                    var nameListData = new DataSet();
                    GetData(nameListData, cam);
                    cam.PresetConfig = nameListData;
                }


                foreach (DataRow row in cam.PresetConfig.Tables["Preset"].Rows)
                {
                    if (row.RowState != DataRowState.Deleted && row.RowState != DataRowState.Detached)
                    {
                        // The direct casts require NumP to be Int32 and PresetName to be a
                        // non-null string; a DBNull name throws a cast exception, which is wrapped
                        // below.
                        result.Add(new PresetDescription((int)row["NumP"], (string)row["PresetName"]));
                    }
                }

                return result;
            }
            catch (ThreadAbortException)
            {
                return null;
            }
            catch (Exception e)
            {
                throw new PTZControllerGetDataException(e);
            }
        }

        //переход камеры к позиции preset с заданным номером
        public void GoToPreset(IAMCamera cam, int PresetNum)
        {
            if (cam == null || cam.ptzCtrl == null)
                throw new WrongDataException("cam", "PTZController.GoToDefaultPreset");

            try
            {

                if (cam.PresetConfig == null)
                {
                    var gotoPresetData = new DataSet();
                    GetData(gotoPresetData, cam);
                    cam.PresetConfig = gotoPresetData;
                }


                // The preset number is first checked against this camera's presets; an unknown
                // number leaves the camera still, with no error.
                DataRow[] result = cam.PresetConfig.Tables["Preset"].Select("NumP=" + Convert.ToString(PresetNum));
                if (result.Length > 0)
                {
                    int preset = Convert.ToInt32(result[0]["NumP"]);

                    cam.ptzCtrl.GoToPreset(preset);
                }
            }
            catch (ThreadAbortException)
            {
            }
            catch (Exception e)
            {
                throw new PTZControllerGetDataException(e);
            }
        }

        /// <summary>
        /// Активация Preset по номеру кнопки, которая к нему привязана
        /// </summary>
        /// <param name="ButtonNum">Номер кнопки, по которой произошел click</param>
        public void GoToPresetFromButton(IAMCamera cam, int ButtonNum)
        {
            if (cam == null || cam.ptzCtrl == null)
                throw new WrongDataException("cam", "PTZController.GoToPresetFromButton");

            try
            {
                if (cam.PresetConfig == null)
                {
                    var gotoPresetData = new DataSet();
                    GetData(gotoPresetData, cam);
                    cam.PresetConfig = gotoPresetData;
                }

                // When several presets share a button number, the first one in load order (lowest
                // NumP) wins. A button with no preset does nothing.
                DataRow[] result = cam.PresetConfig.Tables["Preset"].Select("ButtonNum=" + Convert.ToString(ButtonNum));
                if (result.Length > 0)
                {
                    int preset = Convert.ToInt32(result[0]["NumP"]);
                    cam.ptzCtrl.GoToPreset(preset);
                }
            }
            catch (ThreadAbortException)
            {
            }
            catch (Exception e)
            {
                throw new PTZControllerGetDataException(e);
            }
        }

        /// <summary>
        /// Проверяет, существует ли в таблице PresetTour настройка, работающая с tour
        /// </summary>
        /// <param name="NumT">Номер Tour</param>
        /// <returns></returns>
        public bool TourIsAvaliable(IAMCamera cam, int NumT)
        {
            if (cam == null)
                throw new WrongDataException("cam", "PTZController.StartTour");
            if (cam.ptzCtrl == null)
                return false;

            try
            {
                if (cam.PresetConfig == null)
                {
                    var gotoPresetData = new DataSet();
                    GetData(gotoPresetData, cam);
                    cam.PresetConfig = gotoPresetData;
                }

                // Only PresetTour rows count, so a tour that exists in Tour but has no steps gives
                // false.
                DataRow[] result = cam.PresetConfig.Tables["PresetTour"].Select("NUMT=" + Convert.ToString(NumT));

                if (result.Length > 0)
                    return true;
                else
                    return false;
            }
            catch (ThreadAbortException)
            {
                return false;
            }
            catch (Exception e)
            {
                throw new PTZControllerGetDataException(e);
            }

        }


        /// <summary>
        /// Получить список кнопок, привязанных к preset поворотной камеры
        /// </summary>
        /// <returns></returns>
        public List<int> GetAvalibleButtonForCamera(IAMCamera cam)
        {

            if (cam == null)
                throw new WrongDataException("cam", "PTZController.GetAvalibleButtonForCamera");
            // если камера не поворотная, назад пустой список
            if (cam.ptzCtrl == null)
                return new List<int>();



            List<int> result = new List<int>();

            try
            {
                if (cam.PresetConfig == null)
                {
                    var avButData = new DataSet();
                    GetData(avButData, cam);
                    cam.PresetConfig = avButData;
                }

                result = new List<int>();
                // The list may contain repeated numbers when several presets share a button.
                if (cam.PresetConfig != null)
                {
                    foreach (DataRow row in cam.PresetConfig.Tables["Preset"].Rows)
                    {
                        // Detached rows are not reached through Rows; a preset without a button
                        // (DBNull ButtonNum) is skipped.
                        if (row.RowState != DataRowState.Deleted)
                        {
                            if (!row.IsNull("ButtonNum"))
                                result.Add((int)row["ButtonNum"]);
                        }
                    }
                }

                return result;
            }
            catch (ThreadAbortException)
            {
                return null;
            }
            catch (Exception e)
            {
                // Failures are wrapped in a separate exception type that also carries the camera's
                // connection string.
                throw new AvaliblePresetButtonControllerGetDataException(cam.conString, e);
            }
        }

        /// <summary>
        /// The result is the washer table name for every configuration passed in.
        /// </summary>
        public string CreateWasherActionID(WasherConfiguration washerOptions)
        {
            return  washerTableName; 
        }
    }
}
