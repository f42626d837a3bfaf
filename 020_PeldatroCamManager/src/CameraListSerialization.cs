/*
 * Stores camera settings as rows of the Camera table in either a Firebird database or a SQL Server
 * database, chosen by the static databaseType and, for SQL Server, by the static server, login and
 * password fields. Every database access holds the shared lock, opens a fresh manager through
 * GetDBManager, does its work and disposes that manager in finally. GetDBManager also creates the
 * database and the Camera table when missing, or checks the table's columns. Writes go through the
 * protected WriteCameraInfo(row, manager), which updates or inserts one row inside a transaction
 * its caller has opened. GetCameraID hands out new ids from the GEN_CAMERA generator.
 */
using System;
using System.Collections.Generic;
using System.Data;

using VideoSource;
using DBManager;
using Peldatro.Camera;

namespace Peldatro.CamManager
{
    public class CameraListSerialization
    {
        /// <summary>
        /// Picks the Firebird or SQL Server branch in every method; GetDBManager treats any value
        /// other than Firebird as SQL Server.
        /// </summary>
        public static DatabaseTypes databaseType = DatabaseTypes.Firebird;
        /// <summary>
        /// Used only on the SQL Server path, together with dbLogin and dbPass. GetDBManager refuses
        /// to connect while any of these or the database name is empty.
        /// </summary>
        public static string dbServer = "";
        public static string dbLogin = "";
        public static string dbPass = "";

        /// <summary>
        /// One lock shared by all static operations, held from opening a manager until it is
        /// disposed, so calls from this class never run database work at the same time.
        /// </summary>
        protected static object dbManagerLockObject = new object();

        private static readonly string tableName = "Camera";
        public static string TableName
        {
            get { return CameraListSerialization.tableName; }
        }

        /// <summary>
        /// Column definitions used both to create the Firebird table and to check an existing
        /// table's structure; the SQL Server path swaps Blob for Image before its check.
        /// WriteCameraInfo writes only some of these columns: URL, Http, MultyScreenProfile and
        /// FullScreenProfile are not among them.
        /// </summary>
        private static readonly string fieldsList = "CameraID Integer, DeviceID VarChar(100), Name VarChar(100), MacAddress VarChar(30), IP VarChar(30), Port Integer, " +
                                                    "Login VarChar(50), Pass VarChar(50), CamType VarChar(50), CamModel VarChar(50), Firmware Varchar(255), Displayed SmallInt, " +
                                                    "Counter VarChar(10), PauseIfTourStoped Integer, GoToIfAlarmType VarChar(50), GoToIfAlarmNum Integer, Channel Integer, " +
                                                    "CameraTypeParameters Blob, UserDisconnectedFlag SmallInt, Resolution VarChar(20), FrameRate VarChar(10), " +
                                                    "VideoFormat VarChar(20), Transport VarChar(50), URL varchar(255), Profile varchar(32), Http Integer, Misc varchar(255), " +
                                                    "RtspPort Integer, MultyScreenProfile VarChar(50), FullScreenProfile VarChar(50)";

        /// <summary>
        /// Filters by the MAC address text produced by ToolsClass.MacAddressToString, so stored
        /// values must use that same text form. Returns the first matching row, or null when none
        /// match.
        /// </summary>
        public static DataRow ReadCameraInfo(string databaseName, byte[] macAddress)
        {
            DataTable dt = ReadCameraInfoList(databaseName, "where MacAddress='" + ToolsClass.MacAddressToString(macAddress) + "'");
            if (dt.Rows.Count > 0)
                return dt.Rows[0];

            return null;
        }

        /// <summary>
        /// An empty filter selects every row of the table.
        /// </summary>
        public static DataTable ReadCameraInfoList(string databaseName)
        {
            return ReadCameraInfoList(databaseName, "");
        }

        /// <summary>
        /// Builds an IN list from the ids; for example, [3, 7] first gives ",3,7", and Substring(1)
        /// then yields "where CameraID in (3,7)". A null or empty list adds no filter, so every
        /// camera is returned.
        /// </summary>
        public static DataTable ReadCameraInfoList(string databaseName, List<int> ids)
        {
            string whereCondition =  string.Empty;
            if (ids != null)
            {
                foreach (int id in ids)
                    whereCondition += "," + id.ToString();

                if (whereCondition != string.Empty)
                    whereCondition = "where CameraID in (" + whereCondition.Substring(1) + ")";
            }

            return ReadCameraInfoList(databaseName, whereCondition); 
        }

        /// <summary>
        /// The where text is appended after the table name exactly as given and must carry its own
        /// "where" keyword. The method returns the first table of the result, or null when the
        /// backend gave no DataSet or no tables. Any failure other than a thread abort, including
        /// connection or table-setup errors from GetDBManager, is wrapped in
        /// CamListFromDatabaseLoadException with the database name.
        /// </summary>
        public static DataTable ReadCameraInfoList(string databaseName, string where)
        {
            lock (dbManagerLockObject)
            {
                DBManager.DBManager dbManager = null;
                try
                {
                    dbManager = GetDBManager(databaseName);

                    DataSet ds = null;
                    if (databaseType == DatabaseTypes.Firebird)
                    {
                        ds = (DataSet)dbManager.QuerryExecuteSellect("select * from " + tableName + " " + where, (object[])null, 15);
                    }
                    else if (databaseType == DatabaseTypes.SQLServer)
                    {
                        ds = dbManager.MSSQL_QuerryExecuteSellect("select * from " + tableName + " " + where, (object[])null, -1);
                    }
                    if (ds != null)
                    {
                        if (ds.Tables.Count > 0)
                        {
                            return ds.Tables[0];
                        }
                    }
                }
                catch (System.Threading.ThreadAbortException ex)
                {
                    // A thread abort passes through unwrapped, so it is not reported as a load
                    // error.
                    throw ex;
                }
                catch (Exception ex)
                {
                    throw new CamListFromDatabaseLoadException(databaseName, ex);
                }
                finally
                {
                    // Each call owns the manager it opened, so the manager is disposed here on
                    // success and on failure alike.
                    if (dbManager != null) dbManager.Dispose();
                }

                return null;
            }
        }

        /// <summary>
        /// Saves every non-deleted row of infos in a single transaction. WriteCameraInfo updates or
        /// inserts each row, and on any failure the whole batch is rolled back. IP tracks the row
        /// currently being written, so the raised exception can name that camera.
        /// </summary>
        public static void WriteCameraInfoList(string databaseName, DataTable infos)
        {
            lock (dbManagerLockObject)
            {
                DBManager.DBManager dbManager = null;
                string IP = "";
                try
                {
                    dbManager = GetDBManager(databaseName);

                    if (databaseType == DatabaseTypes.Firebird)
                    {
                        dbManager.TransactBegin();
                    }
                    else if (databaseType == DatabaseTypes.SQLServer)
                    {
                        dbManager.MSSQL_TransactBegin();
                    }

                    foreach (DataRow info in infos.Rows)
                    {
                        if (info.RowState != DataRowState.Deleted)
                        {
                            // Read before the row is written so a failure reports this camera; the
                            // row must have an ip column holding a string.
                            IP = (string)info["ip"];

                            WriteCameraInfo(info, dbManager);
                        }
                    }

                    if (databaseType == DatabaseTypes.Firebird)
                    {
                        dbManager.TransactCommit();
                    }
                    else if (databaseType == DatabaseTypes.SQLServer)
                    {
                        dbManager.MSSQL_TransactCommit();
                    }
                }
                catch (System.Threading.ThreadAbortException ex)
                {
                    throw ex;
                }
                catch (Exception ex)
                {
                    // If GetDBManager itself failed, dbManager is still null here and there is
                    // nothing to roll back.
                    if (databaseType == DatabaseTypes.Firebird)
                    {
                        dbManager?.TransactRollBack();
                    }
                    else if (databaseType == DatabaseTypes.SQLServer)
                    {
                        dbManager?.MSSQL_TransactRollBack();
                    }

                    // Wraps the original error with the database name and the IP of the last row
                    // attempted. IP is still empty if the failure came before the first row.
                    throw new CamInfoDataBaseUpdatingException(databaseName, IP, ex);
                }
                finally
                {
                    if (dbManager != null) dbManager.Dispose();
                }
            }
        }

        /// <summary>
        /// Does not begin or commit a transaction; the caller must have one open and must commit
        /// it. Only columns present in the row's table are written, so a table holding just a few
        /// of the camera fields updates just those fields.
        /// </summary>
        protected static void WriteCameraInfo(DataRow info, DBManager.DBManager dbManager)
        {
            if (info.RowState != DataRowState.Deleted)
            {
                bool deviceIDExists = info.Table.Columns.Contains("DeviceID");
                bool nameExists = info.Table.Columns.Contains("Name");
                bool macAddressExists = info.Table.Columns.Contains("MacAddress");
                bool ipExists = info.Table.Columns.Contains("IP");
                bool portExists = info.Table.Columns.Contains("Port");
                bool loginExists = info.Table.Columns.Contains("Login");
                bool passExists = info.Table.Columns.Contains("Pass");
                bool channelExists = info.Table.Columns.Contains("Channel");
                bool camTypeExists = info.Table.Columns.Contains("CamType");
                bool DisplayedExists = info.Table.Columns.Contains("Displayed");
                bool CounterExists = info.Table.Columns.Contains("Counter");
                bool PauseIfTourStopedExists = info.Table.Columns.Contains("PauseIfTourStoped");
                bool GoToIfAlarmTypeExists = info.Table.Columns.Contains("GoToIfAlarmType");
                bool GoToIfAlarmNumExists = info.Table.Columns.Contains("GoToIfAlarmNum");
                bool CameraTypeParametersExists = info.Table.Columns.Contains("CameraTypeParameters");
                bool UserDisconnectedFlagExists = info.Table.Columns.Contains("UserDisconnectedFlag");
                bool CamModelExists = info.Table.Columns.Contains("CamModel");
                bool FirmwareExists = info.Table.Columns.Contains("Firmware");
                bool ResolutionExists = info.Table.Columns.Contains("Resolution");
                bool FrameRateExists = info.Table.Columns.Contains("FrameRate");
                bool VideoFormatExists = info.Table.Columns.Contains("VideoFormat");
                bool TransportExists = info.Table.Columns.Contains("Transport");
                bool ProfileExists = info.Table.Columns.Contains("Profile");
                bool MiscExists = info.Table.Columns.Contains("Misc");
                bool RtspPortExists = info.Table.Columns.Contains("RtspPort");

                // Counts the present columns to size the parameter array; for example, a table
                // with only Name and IP gives 2.
                int columnCount = (deviceIDExists ? 1 : 0) +
                        (nameExists ? 1 : 0) +
                        (macAddressExists ? 1 : 0) +
                        (ipExists ? 1 : 0) +
                        (portExists ? 1 : 0) +
                        (loginExists ? 1 : 0) +
                        (passExists ? 1 : 0) +
                        (channelExists ? 1 : 0) +
                        (camTypeExists ? 1 : 0) +
                        (DisplayedExists ? 1 : 0) +
                        (CounterExists ? 1 : 0) +
                        (PauseIfTourStopedExists ? 1 : 0) +
                        (GoToIfAlarmTypeExists ? 1 : 0) +
                        (GoToIfAlarmNumExists ? 1 : 0) +
                        (CameraTypeParametersExists ? 1 : 0) +
                        (UserDisconnectedFlagExists ? 1 : 0) +
                        (CamModelExists ? 1 : 0) +
                        (FirmwareExists ? 1 : 0) +
                        (ResolutionExists ? 1 : 0) +
                        (FrameRateExists ? 1 : 0) +
                        (VideoFormatExists ? 1 : 0) +
                        (TransportExists ? 1 : 0) +
                        (ProfileExists ? 1 : 0) +
                        (MiscExists ? 1 : 0) +
                        (RtspPortExists ? 1 : 0);

                object[] parameters = new object[columnCount];
                string querry = "";

                // The index i and the ",Col=?" fragments advance together, so the k-th parameter
                // always binds to the k-th placeholder, and the leading comma is later removed
                // with Substring(1). With only Name and IP present, querry becomes ",Name=?,IP=?"
                // and parameters becomes {Name, IP}. Adding a column means adding it to the
                // existence checks, the count and this chain in the same order.
                int i = 0;
                if (deviceIDExists)
                {
                    parameters[i++] = info["DeviceID"];
                    querry += ",DeviceID=?";
                }
                if (nameExists)
                {
                    parameters[i++] = info["Name"];
                    querry += ",Name=?";
                }
                if (macAddressExists)
                {
                    parameters[i++] = info["MacAddress"];
                    querry += ",MacAddress=?";
                }
                if (ipExists)
                {
                    parameters[i++] = info["IP"];
                    querry += ",IP=?";
                }
                if (portExists)
                {
                    parameters[i++] = info["Port"];
                    querry += ",Port=?";
                }
                if (loginExists)
                {
                    parameters[i++] = info["Login"];
                    querry += ",Login=?";
                }
                if (passExists)
                {
                    parameters[i++] = info["Pass"];
                    querry += ",Pass=?";
                }
                if (channelExists)
                {
                    parameters[i++] = info["Channel"];
                    querry += ",Channel=?";
                }
                if (camTypeExists)
                {
                    parameters[i++] = info["CamType"];
                    querry += ",CamType=?";
                }
                if (DisplayedExists)
                {
                    parameters[i++] = info["Displayed"];
                    querry += ",Displayed=?";
                }
                if (CounterExists)
                {
                    parameters[i++] = info["Counter"];
                    querry += ",Counter=?";
                }
                if (PauseIfTourStopedExists)
                {
                    parameters[i++] = info["PauseIfTourStoped"];
                    querry += ",PauseIfTourStoped=?";
                }
                if (GoToIfAlarmTypeExists)
                {
                    parameters[i++] = info["GoToIfAlarmType"];
                    querry += ",GoToIfAlarmType=?";
                }
                if (GoToIfAlarmNumExists)
                {
                    parameters[i++] = info["GoToIfAlarmNum"];
                    querry += ",GoToIfAlarmNum=?";
                }
                if (CameraTypeParametersExists)
                {
                    parameters[i++] = info["CameraTypeParameters"];
                    querry += ",CameraTypeParameters=?";
                }
                if (UserDisconnectedFlagExists)
                {
                    parameters[i++] = info["UserDisconnectedFlag"];
                    querry += ",UserDisconnectedFlag=?";
                }
                if (CamModelExists)
                {
                    parameters[i++] = info["CamModel"];
                    querry += ",CamModel=?";
                }
                if (FirmwareExists)
                {
                    parameters[i++] = info["Firmware"];
                    querry += ",Firmware=?";
                }
                if (ResolutionExists)
                {
                    parameters[i++] = info["Resolution"];
                    querry += ",Resolution=?";
                }
                if (FrameRateExists)
                {
                    parameters[i++] = info["FrameRate"];
                    querry += ",FrameRate=?";
                }
                if (VideoFormatExists)
                {
                    parameters[i++] = info["VideoFormat"];
                    querry += ",VideoFormat=?";
                }
                if (TransportExists)
                {
                    parameters[i++] = info["Transport"];
                    querry += ",Transport=?";
                }
                if (ProfileExists)
                {
                    parameters[i++] = info["Profile"];
                    querry += ",Profile=?";
                }
                if (MiscExists)
                {
                    parameters[i++] = info["Misc"];
                    querry += ",Misc=?";
                }
                if (RtspPortExists)
                {
                    parameters[i++] = info["RtspPort"];
                    querry += ",RtspPort=?";
                }

                // A row counts as existing only when it has a non-null CameraID that the table
                // already holds. A missing column or a DBNull id always leads to the insert
                // branch.
                bool exists = false;
                
                if (info.Table.Columns.Contains("CameraID") && info["CameraID"].GetType() != typeof(DBNull))
                {
                    DataSet ds = null;
                    if (databaseType == DatabaseTypes.Firebird)
                    {
                        ds = (DataSet)dbManager.QuerryExecuteSellect("select * from " + tableName + " where CameraID=?", new object[] { (int)info["CameraID"] }, 15);
                    }
                    else if (databaseType == DatabaseTypes.SQLServer)
                    {
                        ds = dbManager.MSSQL_QuerryExecuteSellect("select * from " + tableName + " where CameraID=?", new object[] { (int)info["CameraID"] }, -1);
                    }

                    // True only when the id lookup returned at least one row.
                    exists = ((ds != null) && (ds.Tables.Count > 0) && (ds.Tables[0].Rows.Count > 0));
                }
                                
                if (!exists)
                {
                    if (databaseType == DatabaseTypes.Firebird)
                    {
                        // On Firebird the whole row is handed to InsertWithGenReturn along with
                        // the generator name and the key column, and the row it returns replaces
                        // info; the parameters built above are not used on this branch.
                        info = dbManager.InsertWithGenReturn(tableName, info, "GEN_CAMERA", "CameraID");
                    }
                    else if (databaseType == DatabaseTypes.SQLServer)
                    {
                        // The SQL Server insert reuses the update fragments: removing "=?" turns
                        // ",Name=?,IP=?,CameraID" into column names, one "?" is added for each
                        // parameter, and the id goes in as literal text. For example, Name, IP and
                        // id 5 give "insert into Camera ( Name,IP,CameraID) values (?,?,5)". The
                        // row must therefore carry an integer CameraID, such as one from
                        // GetCameraID.
                        string querryValuesAddition = "";

                        for (int h = 0; h < columnCount; h++)
                            querryValuesAddition += ",?";

                        querry += ",CameraID";
                        querryValuesAddition += "," + (int)info["CameraID"];

                        dbManager.MSSQL_QuerryExecuteVoid("insert into " + tableName + " ( " + querry.Replace("=?", "").Substring(1) + ") values (" + querryValuesAddition.Substring(1) + ")", parameters);
                    }
                }
                else
                {
                    if (databaseType == DatabaseTypes.Firebird)
                    {
                        // The update sets only the present columns, bound in placeholder order;
                        // the id is put into the statement text through ToString.
                        dbManager.QuerryExecuteVoid("update " + tableName + " set " + querry.Substring(1) + " where CameraID=" + info["CameraID"].ToString(), parameters);
                    }
                    else if (databaseType == DatabaseTypes.SQLServer)
                    {
                        dbManager.MSSQL_QuerryExecuteVoid("update " + tableName + " set " + querry.Substring(1) + " where CameraID=" + info["CameraID"].ToString(), parameters);
                    }
                }
            }
        }

        /// <summary>
        /// Saves one row in its own transaction through the same path as WriteCameraInfoList. The
        /// IP is read before connecting, so even connection errors name the camera in
        /// CamInfoDataBaseUpdatingException.
        /// </summary>
        public static void WriteCameraInfo(DataRow info, string databaseName)
        {
            lock (dbManagerLockObject)
            {
                DBManager.DBManager dbManager = null;
                string IP = "";
                try
                {
                    IP = (string)info["ip"];

                    dbManager = GetDBManager(databaseName);

                    if (databaseType == DatabaseTypes.Firebird)
                    {
                        dbManager.TransactBegin();
                    }
                    else if (databaseType == DatabaseTypes.SQLServer)
                    {
                        dbManager.MSSQL_TransactBegin();
                    }

                    WriteCameraInfo(info, dbManager);

                    if (databaseType == DatabaseTypes.Firebird)
                    {
                        dbManager.TransactCommit();
                    }
                    else if (databaseType == DatabaseTypes.SQLServer)
                    {
                        dbManager.MSSQL_TransactCommit();
                    }
                }
                catch (System.Threading.ThreadAbortException ex)
                {
                    throw ex;
                }
                catch (Exception ex)
                {
                    throw new CamInfoDataBaseUpdatingException(databaseName, IP, ex);
                }
                finally
                {
                    if (dbManager != null) dbManager.Dispose();
                }
             }
        }

        /// <summary>
        /// Deletes the listed cameras in one transaction. A null or empty ids list leaves the
        /// statement without a where clause, so every row in the table is deleted.
        /// </summary>
        public static void DeleteCameraInfo(string databaseName, List<int> ids)
        {
            lock (dbManagerLockObject)
            {
                DBManager.DBManager dbManager = null;
                try
                {
                    dbManager = GetDBManager(databaseName);

                    if (databaseType == DatabaseTypes.Firebird)
                    {
                        dbManager.TransactBegin();
                    }
                    else if (databaseType == DatabaseTypes.SQLServer)
                    {
                        dbManager.MSSQL_TransactBegin();
                    }

                    string whereCondition = string.Empty;
                    if (ids != null)
                    {
                        foreach(int id in ids)
                            whereCondition += "," + id.ToString();
                    }

                    // For example, [2, 9] becomes " where CameraID in (2,9)". The leading space
                    // matters because this text is appended directly after the table name.
                    if (whereCondition != string.Empty)
                        whereCondition = " where CameraID in (" + whereCondition.Substring(1) + ")";

                    if (databaseType == DatabaseTypes.Firebird)
                    {
                        dbManager.QuerryExecuteVoid("delete from " + tableName + whereCondition, null);
                    }
                    else if (databaseType == DatabaseTypes.SQLServer)
                    {
                        dbManager.MSSQL_QuerryExecuteVoid("delete from " + tableName + whereCondition, null);
                    }

                    if (databaseType == DatabaseTypes.Firebird)
                    {
                        dbManager.TransactCommit();
                    }
                    else if (databaseType == DatabaseTypes.SQLServer)
                    {
                        dbManager.MSSQL_TransactCommit();
                    }
                }
                catch (System.Threading.ThreadAbortException ex)
                {
                    throw ex;
                }
                catch (Exception ex)
                {
                    // Wraps any failure, including errors from connecting, with the database name.
                    throw new CamInfoDataBaseDeletingException(databaseName, ex);
                }
                finally
                {
                    if (dbManager != null) dbManager.Dispose();
                }
            }
        }

        /// <summary>
        /// Returns a connected manager with the database and the Camera table already in place; the
        /// caller owns it and must dispose it. If any setup step throws, the partly built manager
        /// is disposed before the error is rethrown.
        /// </summary>
        private static DBManager.DBManager GetDBManager(string databaseName)
        {
            DBManager.DBManager dbManager = null;
            try
            {
                if (databaseType == DatabaseTypes.Firebird)
                {
                    // CreateDB is called with the database name on every open, before connecting,
                    // and the table is then created or checked.
                    DBManager.DBManager.CreateDB(databaseName, "");

                    dbManager = new DBManager.DBManager();
                    dbManager.Connect(databaseName);

                    CheckCameraListTable(dbManager);
                }
                else 
                {
                    // Collects the label of each empty setting, each followed by ", ". For
                    // example, an empty server and password give "Messages.SQLServer,
                    // Messages.SQLPassword, ", and Remove cuts the final two characters before the
                    // exception is thrown.
                    string fieldNames = "";
                    if (dbServer == "")
                        fieldNames += Messages.SQLServer + ", ";
                    if (databaseName == "")
                        fieldNames += Messages.SQLDbName + ", ";
                    if (dbLogin == "")
                        fieldNames += Messages.SQLLogin + ", ";
                    if (dbPass == "")
                        fieldNames += Messages.SQLPassword + ", ";

                    if (fieldNames != "")
                        throw new MSSQLInvalidConnectionParameters(fieldNames.Remove(fieldNames.Length - 2));

                    dbManager = new DBManager.DBManager(dbServer, dbLogin, dbPass);
                    if (dbManager == null)
                        throw new MSSQLDbManagerCreateException();

                    dbManager.MSSQL_Connect();

                    // Creates the database only when it is missing; any closing bracket in the
                    // name is doubled, so the whole name stays one bracketed identifier.
                    if (!dbManager.MSSQL_ExistsDatabase(databaseName))
                        dbManager.MSSQL_QuerryExecuteVoid("create database [" + databaseName.Replace("]", "]]") + "]", (object[])null, (List<object>)null);

                    // Switching to the target database and reconnecting must follow the create
                    // step, so that the table check below runs against databaseName.
                    dbManager.SQLDataBase = databaseName;
                    dbManager.MSSQL_Reconnect();

                    // SQL Server has no Blob type, so the binary CameraTypeParameters column is
                    // declared as Image for the structure check.
                    string mssqlFieldsList = fieldsList.Replace(" Blob,", " Image,");
                    dbManager.MSSQL_CheckTableStructure(tableName, mssqlFieldsList);
                }
            }
            catch (System.Threading.ThreadAbortException ex)
            {
                throw ex;
            }
            catch (Exception ex)
            {
                if (dbManager != null)
                    dbManager.Dispose();

                throw ex;
            }

            return dbManager;
        }

        /// <summary>
        /// Used on the Firebird path only. When the table is missing, it creates GEN_CAMERA and
        /// sets it to 0 in one transaction, then creates the table in a second transaction.
        /// </summary>
        private static void CheckCameraListTable(DBManager.DBManager dbManager)
        {
            if (dbManager != null)
            {
                if (!dbManager.ExistsTable(tableName))
                {
                    //создание таблицы
                    dbManager.TransactBegin();

                    int result = dbManager.QuerryExecuteVoid("CREATE GENERATOR GEN_CAMERA", null);
                                        
                    // The generator is only zeroed if its creation returned 0, and that first
                    // transaction is committed only when both statements returned 0.
                    if(result == 0)
                        result = dbManager.QuerryExecuteVoid("SET GENERATOR GEN_CAMERA TO 0", null);

                    if (result == 0)
                        dbManager.TransactCommit();                                        

                    dbManager.TransactBegin();
                    // The table creation commits only when its statement returns 0.
                    if (dbManager.QuerryExecuteVoid("create table " + tableName + " (" + fieldsList.Replace("CameraID INTEGER", "CameraID INTEGER NOT NULL PRIMARY KEY") + ")", null) == 0)
                        dbManager.TransactCommit();
                }
                else
                {
                    //проверка таблицы
                    dbManager.CheckTableStructure(tableName, fieldsList);
                }
            }
        }

        /// <summary>
        /// Returns the next GEN_CAMERA value for use as a new CameraID. GetDBManager prepares the
        /// database and table first, so this works on a fresh database. Failures other than thread
        /// aborts are wrapped in GetCameraIDException with the path.
        /// </summary>
        public static int GetCameraID(string dbPath)
        {
            lock (dbManagerLockObject)
            {
                DBManager.DBManager dbManager = null;
                int id = 0;
                try
                {
                    dbManager = GetDBManager(dbPath);

                    id = dbManager.GenerateID("GEN_CAMERA");
                }
                catch (System.Threading.ThreadAbortException ex)
                {
                    throw ex;
                }
                catch (Exception ex)
                {
                    throw new GetCameraIDException(dbPath, ex);
                }
                finally
                {
                    if (dbManager != null) dbManager.Dispose();
                }

                return id;
            }
        }
    }
}
