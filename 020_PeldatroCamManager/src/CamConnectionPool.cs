/*
 * Keeps one shared pool of camera connections, backed by an in-memory table of camera rows that is
 * read from and written to the settings store at settingsDBPath. Connections are found by camera
 * ID, by MAC and channel (optionally with IP), or created from a row or a connection string. Every
 * new connection passes through AddConnection, which hooks its tour events, queues it for info
 * filling and gives it an ID. Row and camera are synchronized both ways: UpdateCameraInfoFromRow
 * pushes row values into the camera and flags reconnects, while UpdateCameraRowFromConnection and
 * the settings-changed handler copy camera values back and write a row only when it ended up
 * Modified. A polling loop, woken when a connection reports Connected, reads model and firmware
 * and stores them in the rows until Dispose signals it to stop.
 */
using System;
using System.IO;
using System.Data;
using System.Data.Common;
using System.Timers;
using System.Threading;
using System.Windows.Forms;
using System.Collections.Generic;
using Peldatro.Camera;
using VideoSource;
using Peldatro.CamManager;

using Microsoft.ApplicationBlocks.ExceptionManagement;
using DBManager;

using System.Linq;

namespace Peldatro.CamManager
{
	public class CamConnectionPool
	{
        bool displayVideo = false;

        public bool DisplayVideo
        {
            get { return displayVideo; }
            set { displayVideo = value; }
        }

        /// <summary>
        /// Holds one row per saved camera. LoadCameraList replaces it wholesale with a copy of the
        /// table read from the store, so DataRow references taken before a reload belong to the old
        /// table.
        /// </summary>
        protected DataTable _cameraListData;
        protected DataTable cameraListData
	    {
            get { return _cameraListData; }
	        set 
            {
                _cameraListData = value; 
            }
	    }

        /// <summary>
        /// Exposes the live table, not a copy, so edits made by callers change the same rows that
        /// the sync methods compare against and write out.
        /// </summary>
        public DataTable CameraListData
        {
            get
            {
                return cameraListData;
            }
        }

        /// <summary>
        /// Every connection the pool has handed out. Lookups scan it in insertion order and the
        /// first match wins.
        /// </summary>
        protected List<CamConnection> connectionList;

        private Thread connectionFillInfoThread;

        /// <summary>
        /// Shared pool created when the type initializes; the protected constructor keeps other
        /// code from creating more, though subclasses still can.
        /// </summary>
        public static CamConnectionPool instance = new CamConnectionPool();
        
        /// <summary>
        /// The table starts with no columns and no rows; it gets its real schema and data only when
        /// LoadCameraList replaces it.
        /// </summary>
        protected CamConnectionPool()
        {
            cameraListData = new DataTable("Camera");            
            connectionList = new List<CamConnection>();
        }

        /// <summary>
        /// Looks the camera up by its MAC, channel and IP. When nothing matches, it wraps this same
        /// camera object in a new connection, passes the pool's alarm-disabled flag and registers
        /// it, so the result is never null. cam must not be null, because its fields are read
        /// first.
        /// </summary>
        public CamConnection GetConnectionForCamera(IAMCamera cam)
        {// Запрос подключения из пула или (если нет) создание и добавление его
            CamConnection res = GetConnectionForCamera(cam.MacAddress, (int)cam.conString.channel, cam.conString.ip);
            if (res != null)
            {
                return res;
            }

            res = new CamConnection(cam, IsAlarmDisabled);
            AddConnection(res);

            return res;
        }

        /// <summary>
        /// Attached by CreateConnection(ConString, ...) to every camera it creates. It mirrors the
        /// reported settings into that camera's row and persists the row only when a value actually
        /// changed.
        /// </summary>
        void cam_CameraSettingsChanged(IAMCamera sender, List<SettingsItemDescription> settings)
        {
            try
            {
                DataRow connectionRow = GetRowFromCamera(sender);
                if (connectionRow == null)
                {
                    return;
                }

                // All rows share one table, so the lock serializes this handler across cameras
                // whose events may arrive on different threads.
                lock (connectionRow.Table)
                {
                    foreach (SettingsItemDescription setting in settings)
                    {
                        // Only settings whose name matches a column are copied. A DBNull cell is
                        // first turned into an empty string so that the string cast and the
                        // comparison below work.
                        if (connectionRow.Table.Columns.Contains(setting.name))
                        {
                            connectionRow[setting.name] = connectionRow[setting.name] == DBNull.Value ? "" : (string)connectionRow[setting.name];
                            if (setting.defstrval != (string)connectionRow[setting.name])
                            {
                                connectionRow[setting.name] = setting.defstrval;
                            }
                        }

                        // This runs inside the settings loop, so it repeats for each setting. It
                        // only ever sets Misc to Intercom and never clears it.
                        if (connectionRow.Table.Columns.Contains("Misc"))
                        {
                            if (sender.IsIntercom && connectionRow["Misc"].ToString() != "Intercom")
                            {
                                connectionRow["Misc"] = "Intercom";
                            }
                        }

                        // A setting named Specific causes the camera's type parameters to be
                        // serialized and stored as bytes in CameraTypeParameters, if that column
                        // exists.
                        if (setting.name == "Specific")
                        {
                            using (MemoryStream ms = new MemoryStream())
                            {
                                sender.WriteCameraTypeParameters(ms);
                                if (connectionRow.Table.Columns.Contains("CameraTypeParameters"))
                                {
                                    connectionRow["CameraTypeParameters"] = ms.GetBuffer();
                                }
                            }
                        }
                    }

                    // The store is written only when the row is Modified. A row still in the Added
                    // state is not written here.
                    if (connectionRow.RowState == DataRowState.Modified)
                    {
                        CameraListSerialization.WriteCameraInfo(connectionRow, settingsDBPath);
                    }
                }
            }
            catch (Exception ex)
            {
                // Failures are published wrapped with the camera's connection string instead of
                // propagating back into the code that raised the camera event.
                ExceptionManager.Publish(new CameraSettingsChangedException(sender.conString, ex));
            }
        }

        /// <summary>
        /// Accepts MAC text with or without dashes: 00-1A-2B-3C-4D-5E is passed on as 001A2B3C4D5E.
        /// The IP is not checked on this path.
        /// </summary>
        public CamConnection GetConnectionForCamera(string mac, int channel)

        { // Запрос подключения из пула по MAC и номеру канала
            return GetConnectionForCamera(ToolsClass.HexRepresentation2Byte(mac.Replace("-", "")), channel);
        }

        /// <summary>
        /// Returns the first pooled connection whose camera has the same MAC bytes and channel. An
        /// empty ip matches any address; otherwise the IP must be equal too. Returns null when
        /// nothing matches. Example: with ip empty and two pooled cameras sharing MAC and channel
        /// but with different IPs, the one added first is returned.
        /// </summary>
        public CamConnection GetConnectionForCamera(byte[] mac, int channel, string ip = "")
        {
            CamConnection res = null;
            foreach (CamConnection con in connectionList)
            {
                if (con.Camera != null && ToolsClass.CompareMac(con.Camera.MacAddress, mac) && con.Camera.conString.channel == channel)
                {
                    // This groups as (ip given and equal) or (ip empty), because && binds tighter
                    // than ||.
                    if (ip != "" && con.Camera.conString.ip == ip
                        || ip == "")
                    {
                        res = con;
                        break;
                    }
                }
            }

            return res;

        }

        /// <summary>
        /// Tries the current table first. If that fails, it reloads the whole list from the store
        /// and tries again, and throws CamConnectionLoadException when the ID is still not found.
        /// The reload creates connections for every row, so it can add connections for other
        /// cameras as well.
        /// </summary>
        public virtual CamConnection GetConnectionForCamera(int camID)
        {// Описание в интерфейсе IConnectionPool

            CamConnection res = CreateConnectionFromList(camID);
            if (res != null)
            {
                // CreateConnectionFromList may return a connection that is already pooled, and a
                // newly built one has already been registered through AddConnection inside
                // CreateConnection. This check keeps both cases from adding a duplicate entry.
                if (!connectionList.Contains(res))
                {
                    AddConnection(res);
                }

                return res;
            }

            // Reads from whatever path LoadSettings last stored in settingsDBPath, and replaces
            // cameraListData.
            LoadCameraList();

            res = CreateConnectionFromList(camID);
            if (res != null)
            {
                if (!connectionList.Contains(res))
                {
                    AddConnection(res);
                }

                return res;
            }


            throw new CamConnectionLoadException();
        }

        /// <summary>
        /// Finds the row for camID and first looks for a pooled connection that already matches it,
        /// either by an equal nonzero CameraID or by the row's MAC text, channel and IP. A match is
        /// stamped with camID and returned. A new connection is built from the row only when there
        /// is no match. Returns null when the table has no row with that ID.
        /// </summary>
        public CamConnection CreateConnectionFromList(int camID)
        {// Создание подключения из списка подключений, сохраненных в БД
            CamConnection res = null;
            // The ID is concatenated into a DataTable filter expression; camID 7 gives the filter
            // CameraID = 7.
            DataRow[] rows = cameraListData.Select("CameraID = " + Convert.ToString(camID));
            if (rows.Length > 0)
            {
                foreach (CamConnection item in connectionList)
                {
                    // The MAC is compared as text: the camera's bytes are formatted by
                    // MacAddressToString and must equal the stored string exactly. MacAddress and
                    // Ip are cast straight to string, so the row must hold non-null strings there.
                    if ((item.Camera.CameraID != 0 && item.Camera.CameraID == camID)
                        || (ToolsClass.MacAddressToString(item.Camera.MacAddress) == (string)rows[0]["MacAddress"]
                        && item.Camera.conString.channel == Convert.ToUInt32(rows[0]["Channel"])
                        && item.Camera.conString.ip == (string)rows[0]["Ip"]))
                    {
                        // Stamping the ID links a connection that was found by MAC, channel and IP
                        // to the row's ID, so later lookups can match it by ID directly.
                        item.Camera.CameraID = camID;
                        return item;
                    }
                }

                try
                {
                    res = CreateConnection(rows[0]);
                }
                catch
                {
                    throw;
                }
            }
            return res;
        }

	    /// <summary>
	    /// Returns the pool's own list, not a copy, so changes the caller makes to it affect the
	    /// pool.
	    /// </summary>
	    public List<CamConnection> GetConnectionList()
	    {// Описание в интерфейсе IConnectionPool
	        return connectionList;
	    }

        /// <summary>
        /// Builds a new list holding each connection's camera, in pool order.
        /// </summary>
        public List<IAMCamera> GetCameraList()
        {// Описание в интерфейсе IConnectionPool
            List<IAMCamera> res = new List<IAMCamera>();
            foreach (CamConnection con in connectionList)
            {
                res.Add(con.Camera);
            }

            return res;
        }

        /// <summary>
        /// Connections still waiting for FillConnectionInfo to read their model and firmware.
        /// AddConnection and the fill loop both lock on the list itself before touching it.
        /// </summary>
        private List<CamConnection> connectionForFillList = new List<CamConnection>();
        /// <summary>
        /// Set once by Dispose to end the fill loop. It is a manual-reset event, so it stays
        /// signaled for every later check.
        /// </summary>
        private ManualResetEvent disposeEvent = new ManualResetEvent(false);
        /// <summary>
        /// Wakes the fill loop when a connection reports Connected. Because it resets
        /// automatically, several sets before the loop wakes collapse into one pass, and that pass
        /// scans the whole queue anyway.
        /// </summary>
        private AutoResetEvent fillConnectionInfoEvent = new AutoResetEvent(false);

        /// <summary>
        /// Registers a connection: it subscribes the tour relays, queues the connection once for
        /// info filling, draws a fresh ID from the store when the connection has none and a path is
        /// known, then appends it. The append does not check for duplicates, so callers look the
        /// connection up first.
        /// </summary>
        private void AddConnection(CamConnection con)
        {
            con.TourStarted += connection_TourStarted;
            con.TourStoped += connection_TourStoped;

            lock (connectionForFillList)
            {
                if (!connectionForFillList.Contains(con))
                {
                    connectionForFillList.Add(con);
                }
            }

            // ID 0 means not yet saved. A connection built from a bare ConString arrives with 0
            // and gets a new ID here, while one built from a row keeps the row's nonzero ID.
            if (con.Camera.CameraID == 0 && settingsDBPath != "")
            {
                con.Camera.CameraID = CameraListSerialization.GetCameraID(settingsDBPath);
            }

            connectionList.Add(con);
        }

        /// <summary>
        /// On Connected, writes the camera's current MAC text into its row when it differs, then
        /// wakes the fill loop. The row change exists only in memory until something writes the
        /// table or that row to the store.
        /// </summary>
        private void con_ConnectionStateChanged(CamConnection sender, ConStatus status)
        {
            if (status == ConStatus.Connected)
            {
                if (sender.Camera != null && sender.Camera.CameraID != 0)
                {// Записываем MAC из Adapter в поле MacAddress(из CameraList)

                    DataRow[] rows = cameraListData.Select("cameraID=" + sender.Camera.CameraID);
                    if (rows.Length > 0)
                    {
                        string macadrToString = ToolsClass.MacAddressToString(sender.Camera.MacAddress);
                        if (rows[0]["MacAddress"].ToString() != macadrToString)
                        {
                            rows[0]["MacAddress"] = macadrToString;
                        }
                    }
                }

                // Set even when the camera has no ID or no row, so every connected camera still
                // gets its model and firmware read.
                fillConnectionInfoEvent.Set();
            }
        }

        /// <summary>
        /// Removes the connection from the pool, unhooks the tour relays and disposes it. The
        /// caller should not use the connection afterwards.
        /// </summary>
        public void RemoveConnection(CamConnection removedConnection)
        {
            connectionList.Remove(removedConnection);
            removedConnection.TourStarted -= connection_TourStarted;
            removedConnection.TourStoped -= connection_TourStoped;
            removedConnection.Dispose();
        }

        [NonSerialized]
        private Action<bool> disconnectStateChangedHandlers;
        public event Action<bool> DisconnectStateChanged
        {
            [System.Runtime.CompilerServices.MethodImpl(System.Runtime.CompilerServices.MethodImplOptions.Synchronized)]
            add
            {
                disconnectStateChangedHandlers -= value;
                disconnectStateChangedHandlers += value;
            }
            [System.Runtime.CompilerServices.MethodImpl(System.Runtime.CompilerServices.MethodImplOptions.Synchronized)]
            remove
            {
                disconnectStateChangedHandlers -= value;
            }
        }

        /// <summary>
        /// Handlers run on the calling thread. For DisconnectStart that is the disconnect thread,
        /// so a handler that touches Windows Forms controls has to marshal to the UI thread.
        /// </summary>
        private void OnDisconnectStateChanged(bool state)
        {
            if (disconnectStateChangedHandlers != null)
                disconnectStateChangedHandlers(state);
        }
        
        /// <summary>
        /// Returns at once; the disconnecting runs on a new foreground thread that raises
        /// DisconnectStateChanged(true) before its loop and (false) afterwards. Passing null
        /// disconnects every pooled connection.
        /// </summary>
        public void DisconnectAllExceptThis(List<CamConnection> connections)
        {
            Thread disconnectThread = new Thread(DisconnectStart);
            disconnectThread.Name = "CamConnectionPool Disconnect Thread";
            disconnectThread.Start(connections);
        }
        
        private void DisconnectStart(object connections)
        {
            try
            {
                // An argument that is not a connection list ends the thread before true is raised,
                // yet the finally block still raises DisconnectStateChanged(false).
                if (connections != null)
                {
                    if (!(connections is List<CamConnection>))
                    {
                        return;
                    }
                }

                List<CamConnection> exceptConnections = connections as List<CamConnection>;

                List<CamConnection> cons = GetConnectionList();

                OnDisconnectStateChanged(true);

                // An index is used instead of foreach, so a connection added concurrently does not
                // raise the collection-modified exception. Connections already in the Stoped state
                // are skipped.
                for (int i = 0; i < cons.Count; i++)
                {
                    var con = cons[i];
                    if (exceptConnections == null || !exceptConnections.Contains(con))
                    {
                        if (con.Status != ConStatus.Stoped)
                        {
                            try
                            {
                                con.Disconnect();
                            }
                            catch (ThreadAbortException)
                            {
                                return;
                            }
                            catch (Exception ex)
                            {
                                ExceptionManager.Publish(ex);
                            }
                        }
                    }
                }
            }
            catch (ThreadAbortException)
            {
            }
            finally
            {
                OnDisconnectStateChanged(false);
            }
        }

        /// <summary>
        /// Empty until LoadSettings sets it. While it is empty, AddConnection assigns no new IDs.
        /// </summary>
        protected string settingsDBPath = "";
	    /// <summary>
	    /// Stores the path for every later read and write, then loads the table and creates a
	    /// connection for each row.
	    /// </summary>
	    public void LoadSettings(string settingsDBPath)
	    {// Загрузка списка подключений из пути к источнику
            this.settingsDBPath = settingsDBPath;
            LoadCameraList();
	    }

        protected void LoadCameraList()
        {// Загрузка списка подключений
            LoadCameraList(null);
        }

        /// <summary>
        /// Passes ids to the reader; the parameterless overload passes null. When the reader
        /// returns a table, its copy replaces cameraListData under the name Camera and a connection
        /// is created for each row. A null result leaves the old table in place. A row that fails
        /// is published, and the remaining rows are still processed.
        /// </summary>
        protected virtual void LoadCameraList(List<int> ids)
        {// Загрузка списка подключений

            DataTable list = CameraListSerialization.ReadCameraInfoList(settingsDBPath, ids);
            if (list != null)
            {
                cameraListData = list.Copy();
                cameraListData.TableName = "Camera";

                ConString conStr;
                foreach (DataRow connectionInfo in cameraListData.Rows)
                {
                    conStr = new ConString();
                    try
                    {
                        CreateConnection(connectionInfo);
                    }
                    catch (ThreadAbortException)
                    {
                    }
                    catch (Exception ex)
                    {
                        ExceptionManager.Publish(new CamOptionsSettingException(conStr, ex));
                    }
                }
            }
        }

        /// <summary>
        /// Builds a connection string from the row: a URL-based one when URL is non-empty,
        /// otherwise a plain one from IP. It then creates or reuses a connection and lets the
        /// camera restore its remaining settings from the same row. Example: with PORT 8000 and
        /// HTTP and RtspPort both DBNull, the result has port 8000, HTTP 80 and RTSP 554.
        /// </summary>
        public CamConnection CreateConnection(DataRow camInfo)
        {// Создает подключение с помощью информации о нем
            ConString cs = new ConString();

            try
            {
                if (!String.IsNullOrEmpty(camInfo["URL"].AsString()))
                {
                    cs = new UrlConString { Url = camInfo["URL"].AsString() };
                }
                else
                {
                    cs.ip = camInfo["IP"].ToString();
                }
                var camType = ToolsClass.String2CamType(camInfo["CamType"].ToString());

                // PORT and Channel have no default, so DBNull or non-numeric values there throw.
                // The error is logged and rethrown as CamConnectionCreatingException.
                cs.port = Convert.ToUInt16(camInfo["PORT"]);
                cs.HttpPort = camInfo["HTTP"] != DBNull.Value ? Convert.ToUInt16(camInfo["HTTP"]) : (ushort)80;
                cs.RtspPort = camInfo["RtspPort"] != DBNull.Value ? Convert.ToUInt16(camInfo["RtspPort"]) : (ushort)554;
                cs.login = camInfo["Login"].ToString();
                cs.password = camInfo["Pass"].ToString();
                cs.channel = Convert.ToUInt16(camInfo["Channel"]);

                cs.ProfileKey = camInfo["Profile"].ToString();

                int camID = Convert.ToInt32(camInfo["CameraID"]);
                string camModel = camInfo["CAMMODEL"].ToString();
                cs.RtspPort = camInfo["RtspPort"] != DBNull.Value ? Convert.ToUInt16(camInfo["RtspPort"]) : (ushort)554;

                CamConnection con = CreateConnection(cs, camType, camID, camModel);
                // Called whether the inner overload created a new connection or returned an
                // already pooled one.
                con.Camera.RestoreFromRepository(camInfo);

                var keyAlarm = con.Camera.ActionOnPTZEvent;

                return con;
            }
            catch (ThreadAbortException)
            {
                throw;
            }
            catch (CamConnectionCreatingException ex)
            {
                Log.Write(Log.EventType.ftInfo, Log.Categories.CamManager,
                       string.Format("Create connection error : [{0}:{1} : {2}] :  [{3}]",
                       cs.ip, cs.port, cs.channel, ex.Message));
                throw ex;
            }
            catch (Exception ex)
            {
                Log.Write(Log.EventType.ftInfo, Log.Categories.CamManager,
                       string.Format("Create connection error : [{0}:{1} : {2}] :  [{3}]",
                       cs.ip, cs.port, cs.channel, ex.Message));

                throw new CamConnectionCreatingException(cs, ex);
            }
        }

        /// <summary>
        /// return existing connection or create new.
        /// </summary>
        /// <param name="cam"></param>
        /// <param name="isConStringRemappingDisabled"></param>
        /// <returns></returns>
        public CamConnection CreateConnection(IAMCamera cam, bool isConStringRemappingDisabled = false)
        {
            CamConnection connection = GetConnectionForCamera(cam);
            if (connection != null && cam != null)
            {
                // Unless remapping is disabled, the pooled camera takes cam's connection string,
                // so cam's current ports, credentials and other settings replace the stored ones.
                // The lookup already required the same MAC, channel and IP.
                if (!isConStringRemappingDisabled)
                {
                    connection.Camera.conString = cam.conString;
                }
            }
            return connection;
        }

        /// <summary>
        /// Returns the first pooled connection whose camera's connection string compares equal with
        /// == and whose type matches; cameraID and camModel are then ignored. Otherwise it creates
        /// a connection, sets its ID, hooks the settings-changed handler and registers it. Every
        /// failure other than an abort is wrapped in CamConnectionCreatingException.
        /// </summary>
        public CamConnection CreateConnection(ConString cString, CamType camType, int cameraID, string camModel = null)
        {
            try
            {
                foreach (CamConnection c in connectionList)
                {
                    if (c.Camera.conString == cString
                        && c.Camera.type == camType)
                    {
                        return c;
                    }
                }

                var con = new CamConnection(camType, cString, camModel, IsAlarmDisabled);
                con.Camera.CameraID = cameraID;

                con.Camera.CameraSettingsChanged += cam_CameraSettingsChanged;

                AddConnection(con);
                return con;

            }
            catch (ThreadAbortException)
            {
                throw;
            }
            catch (Exception ex)
            {
                throw new CamConnectionCreatingException(cString, ex);
            }
        }

        public CamConnection CreateConnection(ConString cString, CamType camType)
        {
            // Passing ID 0 makes AddConnection draw a new ID from the store when a settings path
            // is set.
            return CreateConnection(cString, camType, 0, null);
        }

        /// <summary>
        /// For each connection, finds the first live row with the same MAC text and channel; IP is
        /// not compared here. If that row was edited, it is applied to the camera, and the camera
        /// is reconnected when the apply flagged NeedReconnect. Every matched row then gets fresh
        /// type parameters and intercom marker and is accepted. Finally the whole table is written
        /// to the store.
        /// </summary>
        public virtual void UpdateCameraInfo()
        {
            try
            {
                List<CamConnection> cons = GetConnectionList();

                foreach (CamConnection con in cons)
                {
                    foreach (DataRow cinfo in cameraListData.Rows)
                    {
                        // RowState is tested first because reading a field of a Deleted row
                        // throws. MacAddress must be a string. The channel is compared after
                        // conversion to Int16, so a stored 2 matches channel 2.
                        if (cinfo.RowState != DataRowState.Deleted && ToolsClass.MacAddressToString(con.Camera.MacAddress) == (string)cinfo["MacAddress"]
                            && con.Camera.conString.channel == Convert.ToInt16(cinfo["channel"]))
                        {
                            // Only rows Modified since their last accept are pushed into the
                            // camera. Other matched rows just get the parameter refresh below.
                            if (cinfo.RowState == DataRowState.Modified)
                            {
                                UpdateCameraInfoFromRow(cinfo);
                                if (con.Camera.NeedReconnect)
                                {
                                    // UpdateCameraInfoFromRow sets NeedReconnect when the IP,
                                    // port, HTTP port, login or password changed.
                                    con.Reconnect();
                                }
                            }

                            using (MemoryStream ms = new MemoryStream())
                            {
                                con.Camera.WriteCameraTypeParameters(ms);
                                 cinfo["CameraTypeParameters"] =  ms.GetBuffer();
                                if (con.Camera.IsIntercom)
                                {
                                    cinfo["Misc"] = "Intercom";
                                }
                            }

                            // After the accept the row is Unchanged, so the next edit shows up as
                            // a new modification for this method and for the Modified checks
                            // elsewhere.
                            cinfo.AcceptChanges();

                            break;
                        }
                    }
                }

                // Writes the whole table, including rows that matched no connection.
                CameraListSerialization.WriteCameraInfoList(settingsDBPath, cameraListData);
            }
            catch (ThreadAbortException)
            {
                return;
            }
            catch (Exception ex)
            {
                ExceptionManager.Publish(new CamListInfoDataBaseUpdatingException(settingsDBPath, ex));
            }
        }

        /// <summary>
        /// Works in the opposite direction from UpdateCameraInfoFromRow: copies the camera's name,
        /// connection fields, PTZ alarm actions, device ID, MAC, type, channel, user-disconnect
        /// flag, intercom marker and profile keys into its row. Each column is touched only if the
        /// table has it. The row is written to DBPath only when it ended up Modified. Does nothing
        /// when con is null or no row matches.
        /// </summary>
        public void UpdateCameraRowFromConnection(CamConnection con, string DBPath)
        {
            if (con != null)
            {
                DataRow dbRow = GetRowFromConnection(con);
                if (dbRow != null)
                {
                    if (dbRow.Table.Columns.Contains("Name"))
                    {
                        dbRow["Name"] = dbRow["Name"] == DBNull.Value ? "" : (string)dbRow["Name"];
                        if (con.Camera.DeviceName != (string)dbRow["Name"])
                        {
                            dbRow["Name"] = con.Camera.DeviceName;
                        }
                    }

                    if (dbRow.Table.Columns.Contains("IP"))
                    {
                        dbRow["IP"] = dbRow["IP"] == DBNull.Value ? "" : (string)dbRow["IP"];
                        if (con.Camera.conString.ip != (string)dbRow["IP"])
                        {
                            dbRow["IP"] = con.Camera.conString.ip;
                        }
                    }

                    if (dbRow.Table.Columns.Contains("Port"))
                    {
                        // A DBNull port is turned into 0 before the comparison. Example: a null
                        // PORT and a camera port of 8000 leave 8000 in the row.
                        dbRow["PORT"] = dbRow["PORT"] == DBNull.Value ? (ushort)0 : Convert.ToUInt16(dbRow["Port"]);
                        if (con.Camera.conString.port != Convert.ToUInt16(dbRow["Port"]))
                        {
                            dbRow["Port"] = con.Camera.conString.port;
                        }
                    }

                    if (dbRow.Table.Columns.Contains("Http"))
                    {
                        dbRow["HTTP"] = dbRow["HTTP"] == DBNull.Value ? (ushort)0 : Convert.ToUInt16(dbRow["Http"]);
                        if (con.Camera.conString.HttpPort != Convert.ToUInt16(dbRow["Http"]))
                        {
                            dbRow["Http"] = con.Camera.conString.HttpPort;
                        }
                    }

                    if (dbRow.Table.Columns.Contains("Login"))
                    {
                        dbRow["Login"] = dbRow["Login"] == DBNull.Value ? "" : (string)dbRow["Login"];
                        if (con.Camera.conString.login != (string)dbRow["Login"])
                        {
                            dbRow["Login"] = con.Camera.conString.login;
                        }
                    }

                    if (dbRow.Table.Columns.Contains("Pass"))
                    {
                        dbRow["Pass"] = dbRow["Pass"] == DBNull.Value ? "" : (string)dbRow["Pass"];
                        if (con.Camera.conString.password != (string)dbRow["Pass"])
                        {
                            dbRow["Pass"] = con.Camera.conString.password;
                        }
                    }

                    if (dbRow.Table.Columns.Contains("GOTOIFALARMTYPE"))
                    {
                        // PTZ alarm settings are copied only when the camera has an action object;
                        // a null action leaves the stored values as they are.
                        if (con.Camera.ActionOnPTZEvent != null)
                        {
                            dbRow["GoToIfAlarmType"] = con.Camera.ActionOnPTZEvent.GoToIfAlarmType.ToString();
                        }
                    }

                    if (dbRow.Table.Columns.Contains("PauseIfTourStoped"))
                    {
                        if (con.Camera.ActionOnPTZEvent != null)
                        {
                            dbRow["PauseIfTourStoped"] = con.Camera.ActionOnPTZEvent.PauseIfTourStoped;
                        }
                    }

                    if (dbRow.Table.Columns.Contains("GoToIfAlarmNum"))
                    {
                        if (con.Camera.ActionOnPTZEvent != null)
                        {
                            dbRow["GoToIfAlarmNum"] = con.Camera.ActionOnPTZEvent.GoToIfAlarmNum;
                        }
                    }



                    // Compared as text so the stored type does not have to match the live one; an
                    // integer cell holding 5 equals CamID 5.
                    if (dbRow.Table.Columns.Contains("DeviceID") && con.Camera.CamID.ToString() != dbRow["DeviceID"].ToString())
                    {
                        dbRow["DeviceID"] = con.Camera.CamID;
                    }
                    if (dbRow.Table.Columns.Contains("MACADDRESS") && ToolsClass.MacAddressToString(con.Camera.MacAddress) != dbRow["MACADDRESS"].ToString())
                    {
                        dbRow["MACADDRESS"] = ToolsClass.MacAddressToString(con.Camera.MacAddress);
                    }
                    if (dbRow.Table.Columns.Contains("CAMTYPE") && con.Camera.type.ToString() != dbRow["CAMTYPE"].ToString())
                    {
                        dbRow["CamType"] = con.Camera.type.ToString();
                    }
                    if (dbRow.Table.Columns.Contains("CHANNEL") && Convert.ToUInt32(dbRow["CHANNEL"]) != con.Camera.conString.channel)
                    {
                        dbRow["CHANNEL"] = con.Camera.conString.channel;
                    }
                    if (dbRow.Table.Columns.Contains("USERDISCONNECTEDFLAG"))
                    {
                        // A DBNull flag is always filled in. Otherwise the flag is written only
                        // when its boolean value actually differs.
                        if (dbRow["USERDISCONNECTEDFLAG"] == DBNull.Value)
                        {
                            dbRow["USERDISCONNECTEDFLAG"] = con.Camera.UserDisconnectedFlag;
                        }
                        else if (Convert.ToBoolean(dbRow["USERDISCONNECTEDFLAG"]) != con.Camera.UserDisconnectedFlag)
                        {
                            dbRow["USERDISCONNECTEDFLAG"] = con.Camera.UserDisconnectedFlag;
                        }
                    }

                    if (dbRow.Table.Columns.Contains("Misc"))
                    {
                        // As in the other sync paths, the intercom marker is only ever set here,
                        // never cleared.
                        if (con.Camera.IsIntercom && dbRow["Misc"].ToString() != "Intercom")
                        {
                            dbRow["Misc"] = "Intercom";
                        }
                    }

                    if (dbRow.Table.Columns.Contains("Profile"))
                    {
                        dbRow["Profile"] = dbRow["Profile"] == DBNull.Value ? "" : (string)dbRow["Profile"];
                        if (con.Camera.conString.ProfileKey != (string)dbRow["Profile"])
                        {
                            dbRow["Profile"] = con.Camera.conString.ProfileKey;
                        }
                    }

                    if (dbRow.Table.Columns.Contains("MultyScreenProfile"))
                    {
                        dbRow["MultyScreenProfile"] = dbRow["MultyScreenProfile"] == DBNull.Value ? "" : (string)dbRow["MultyScreenProfile"];
                        if (con.Camera.DisplayOnMultyScreenProfileKey != (string)dbRow["MultyScreenProfile"])
                        {
                            dbRow["MultyScreenProfile"] = con.Camera.DisplayOnMultyScreenProfileKey;
                        }
                    }

                    if (dbRow.Table.Columns.Contains("FullScreenProfile"))
                    {
                        dbRow["FullScreenProfile"] = dbRow["FullScreenProfile"] == DBNull.Value ? "" : (string)dbRow["FullScreenProfile"];
                        if (con.Camera.DisplayOnFullScreenProfileKey != (string)dbRow["FullScreenProfile"])
                        {
                            dbRow["FullScreenProfile"] = con.Camera.DisplayOnFullScreenProfileKey;
                        }
                    }

                    if (dbRow.Table.Columns.Contains("RTSPPORT"))
                    {
                        // A DBNull RTSP port takes the camera's value directly, with no default
                        // applied.
                        if (dbRow["RTSPPORT"] == DBNull.Value || con.Camera.conString.RtspPort != Convert.ToUInt16(dbRow["RTSPPORT"]))
                        {
                            dbRow["RTSPPORT"] = con.Camera.conString.RtspPort;
                        }
                    }

                    if (dbRow.RowState == DataRowState.Modified)
                    {
                        // Writes to the path passed in, which need not be settingsDBPath.
                        CameraListSerialization.WriteCameraInfo(dbRow, DBPath);
                    }
                }
            }
        }

        /// <summary>
        /// Finds the row's connection by CameraID when present, which can reload the list or throw
        /// CamConnectionLoadException for an unknown ID, and otherwise by MAC text, channel and IP.
        /// It then copies the row into that camera. A change to IP, port, HTTP port, login or
        /// password sets NeedReconnect and leaves the reconnect to the caller. The row is also
        /// edited: DBNull text becomes an empty string and a null port becomes 0, or 554 for RTSP.
        /// </summary>
        public void UpdateCameraInfoFromRow(DataRow info)
        {
            CamConnection con = null;
            if (info["CameraID"] != DBNull.Value)
            {
                con = GetConnectionForCamera(Convert.ToInt32(info["CameraID"]));
            }
            else
            {
                lock (connectionList)
                    foreach (CamConnection item in connectionList)
                    {
                        // Matches like GetRowFromCamera, but starting from the row: MAC text,
                        // channel as UInt32 and IP must all be equal.
                        if (ToolsClass.MacAddressToString(item.Camera.MacAddress) == info["MacAddress"].ToString() && item.Camera.conString.channel == Convert.ToUInt32(info["channel"]) && item.Camera.conString.ip == info["Ip"].ToString())
                        {
                            con = item;
                            break;
                        }
                    }
            }

            if (con != null)
            {
                if (info.Table.Columns.Contains("CameraID"))
                { // ставим ид подключения из DataRow, потому что по id_устройства из DataRow определяется CamConnection

                    // данное значение записывается в DataRow из CamConnection при создании канала видео (VideoChannelPanel.cs LoadVideo())
                    // и этот код интересен на предмет предотвращения ситуации, когда пользователь удалил камеру из список и добавил заново
                    // у такой камеры будет camera_id = 0, по этому идентификация будет произведена по IP, Mac-адресу, каналу

                    if (info["CameraID"] != DBNull.Value && con.Camera.CameraID != Convert.ToInt32(info["CameraID"]))
                    {
                        con.Camera.CameraID = Convert.ToInt32(info["CameraID"]);
                    }
                }

                if (info.Table.Columns.Contains("Name"))
                {
                    info["Name"] = info["Name"] == DBNull.Value ? "" : (string)info["Name"];
                    if (con.Camera.DeviceName != (string)info["Name"])
                    {
                        con.Camera.DeviceName = (string)info["Name"];
                    }
                }

                if (info.Table.Columns.Contains("IP"))
                {
                    info["IP"] = info["IP"] == DBNull.Value ? "" : (string)info["IP"];
                    if (con.Camera.conString.ip != (string)info["IP"])
                    {
                        con.Camera.conString.ip = (string)info["IP"];
                        con.Camera.NeedReconnect = true;
                    }
                }

                if (info.Table.Columns.Contains("Port"))
                {
                    info["PORT"] = info["PORT"] == DBNull.Value ? (ushort)0 : Convert.ToUInt16(info["Port"]);
                    if (con.Camera.conString.port != Convert.ToUInt16(info["Port"]))
                    {
                        con.Camera.conString.port = Convert.ToUInt16(info["Port"]);
                        con.Camera.NeedReconnect = true;
                    }
                }

                if (info.Table.Columns.Contains("Http"))
                {
                    info["HTTP"] = info["HTTP"] == DBNull.Value ? (ushort)0 : Convert.ToUInt16(info["Http"]);
                    if (con.Camera.conString.HttpPort != Convert.ToUInt16(info["Http"]))
                    {
                        con.Camera.conString.HttpPort = Convert.ToUInt16(info["Http"]);
                        con.Camera.NeedReconnect = true;
                    }
                }

                if (info.Table.Columns.Contains("Login"))
                {
                    info["Login"] = info["Login"] == DBNull.Value ? "" : (string)info["Login"];
                    if (con.Camera.conString.login != (string)info["Login"])
                    {
                        con.Camera.conString.login = (string)info["Login"];
                        con.Camera.NeedReconnect = true;
                    }
                }

                if (info.Table.Columns.Contains("Pass"))
                {
                    info["Pass"] = info["Pass"] == DBNull.Value ? "" : (string)info["Pass"];
                    if (con.Camera.conString.password != (string)info["Pass"])
                    {
                        con.Camera.conString.password = (string)info["Pass"];
                        con.Camera.NeedReconnect = true;
                    }
                }

                if (info.Table.Columns.Contains("GOTOIFALARMTYPE"))
                {
                    if (con.Camera.ActionOnPTZEvent == null)
                    {
                        con.Camera.ActionOnPTZEvent = new PTZAction();
                    }
                    // A null or empty alarm type means NoPTZAction. Any other text must parse as
                    // PresetTour, or Enum.Parse throws and the exception reaches the caller.
                    con.Camera.ActionOnPTZEvent.GoToIfAlarmType = info["GoToIfAlarmType"] == DBNull.Value || (string)info["GoToIfAlarmType"] == ""
                        ? PresetTour.NoPTZAction
                        : (PresetTour)Enum.Parse(typeof(PresetTour), (string)info["GoToIfAlarmType"]);
                }
                if (info.Table.Columns.Contains("PauseIfTourStoped"))
                {
                    if (con.Camera.ActionOnPTZEvent == null)
                    {
                        con.Camera.ActionOnPTZEvent = new PTZAction();
                    }
                    // The (int) cast unboxes, so the cell must hold an Int32; DBNull gives 0.
                    // GoToIfAlarmNum below follows the same rule.
                    con.Camera.ActionOnPTZEvent.PauseIfTourStoped = info["PauseIfTourStoped"] == DBNull.Value ? 0 : (int)info["PauseIfTourStoped"];
                }
                if (info.Table.Columns.Contains("GoToIfAlarmNum"))
                {
                    if (con.Camera.ActionOnPTZEvent == null)
                    {
                        con.Camera.ActionOnPTZEvent = new PTZAction();
                    }
                    con.Camera.ActionOnPTZEvent.GoToIfAlarmNum = info["GoToIfAlarmNum"] == DBNull.Value ? 0 : (int)info["GoToIfAlarmNum"];
                }

                if (info.Table.Columns.Contains("Profile"))
                {
                    info["Profile"] = info["Profile"] == DBNull.Value ? "" : (string)info["Profile"];
                    if (con.Camera.conString.ProfileKey != (string)info["Profile"])
                    {
                        con.Camera.conString.ProfileKey = (string)info["Profile"];
                    }
                }

                // Screen profiles are handled differently from the fields above. An empty cell is
                // filled from the main profile key, in both row and camera, while a differing
                // non-empty value in the row is overwritten with the camera's key instead of being
                // applied. Example: with the cell empty and ProfileKey P1, both the row and the
                // camera end up with P1.
                if (info.Table.Columns.Contains("MultyScreenProfile"))
                {
                    if (info["MultyScreenProfile"] == DBNull.Value || (string)info["MultyScreenProfile"] == "")
                    {
                        info["MultyScreenProfile"] = con.Camera.conString.ProfileKey;
                        con.Camera.DisplayOnMultyScreenProfileKey = con.Camera.conString.ProfileKey;
                    }
                    else
                    {
                        if (con.Camera.DisplayOnMultyScreenProfileKey != (string)info["MultyScreenProfile"])
                        {
                            info["MultyScreenProfile"] = con.Camera.DisplayOnMultyScreenProfileKey;
                        }
                    }

                }

                if (info.Table.Columns.Contains("FullScreenProfile"))
                {
                    if (info["FullScreenProfile"] == DBNull.Value || (string)info["FullScreenProfile"] == "")
                    {
                        info["FullScreenProfile"] = con.Camera.conString.ProfileKey;
                        con.Camera.DisplayOnFullScreenProfileKey = con.Camera.conString.ProfileKey;
                    }
                    else
                    {
                        if (con.Camera.DisplayOnFullScreenProfileKey != (string)info["FullScreenProfile"])
                        {
                            info["FullScreenProfile"] = con.Camera.DisplayOnFullScreenProfileKey;
                        }
                    }
                }

                if (info.Table.Columns.Contains("RTSPPORT"))
                {
                    // A null RTSP port defaults to 554, the same default CreateConnection uses.
                    info["RTSPPORT"] = info["RTSPPORT"] == DBNull.Value ? (ushort)554 : Convert.ToUInt16(info["RTSPPORT"]);
                    if (con.Camera.conString.RtspPort != Convert.ToUInt16(info["RTSPPORT"]))
                    {
                        con.Camera.conString.RtspPort = Convert.ToUInt16(info["RTSPPORT"]);
                    }
                }
            }
        }

        /// <summary>
        /// Relays each pooled connection's tour events as the pool-wide AnyTourStoped and
        /// AnyTourStarted events, with the camera as sender.
        /// </summary>
        private void connection_TourStoped(IAMCamera sender)
        {
            OnAnyTourStoped(sender);
        }

        private void connection_TourStarted(IAMCamera sender, int tourNum)
        {
            OnAnyTourStarted(sender, tourNum);
        }

        /// <summary>
        /// True only when the camera has a nonzero ID and that ID is present in the table. ID 0
        /// means never saved, so it returns false without a lookup. Null table, connection or
        /// camera also give false.
        /// </summary>
        public bool CheckConnectionInTable(CamConnection connection)
        {
            if (cameraListData != null && connection != null && connection.Camera != null)
            {
                if (connection.Camera.CameraID == 0)
                {
                    return false;
                }
                else
                {
                    DataRow[] rows = cameraListData.Select("CameraID=" + Convert.ToString(connection.Camera.CameraID));

                    if (rows.Length > 0)
                    {
                        return true;
                    }
                    else
                    {
                        return false;
                    }
                }
            }
            else
            {
                return false;
            }
        }

        public DataRow GetRowFromConnection(CamConnection con)
        {
            if (con != null)
            {
                // Delegates to the camera-based lookup, so the connection itself plays no part in
                // matching.
                return GetRowFromCamera(con.Camera);
            }
            return null;
        }

        /// <summary>
        /// Scans linearly for the first live row whose MACADDRESS text, CHANNEL and IP equal the
        /// camera's. The camera ID is not used, so rows are found even for cameras whose ID is 0.
        /// Returns null when cam is null or nothing matches.
        /// </summary>
        public DataRow GetRowFromCamera(IAMCamera cam)
        {
            if (cam != null)
            {
                foreach (DataRow item in cameraListData.Rows)
                {
                    if (item.RowState != DataRowState.Deleted &&
						item.RowState != DataRowState.Detached &&
						item["MACADDRESS"].ToString() == ToolsClass.MacAddressToString(cam.MacAddress)
                        && cam.conString.channel == Convert.ToUInt32(item["CHANNEL"])
                        && cam.conString.ip == item["IP"].ToString())
                    {
                        return item;
                    }
                }
            }

            return null;
        }

        /// <summary>
        /// Until disposeEvent is set, waits up to 500 ms for a wake-up and takes a snapshot of the
        /// queued connections that are Connected. For each one it reads the model, asking the
        /// camera to fill it when empty, and the firmware from the system config. It stores these
        /// and the intercom marker in the row, writes the row if Modified and dequeues the
        /// connection. Connections that fail or are not yet connected stay queued for a later pass.
        /// </summary>
        void FillConnectionInfo()
        {
            List<CamConnection> fullList;
            while (!disposeEvent.WaitOne(0, true))
            {
                if (fillConnectionInfoEvent.WaitOne(500, true))
                {
                    fullList = new List<CamConnection>();
                    // The snapshot is taken under the lock so the slow camera calls below run
                    // without holding it, which lets AddConnection keep queuing meanwhile.
                    lock (connectionForFillList)
                    {
                        foreach (var con in connectionForFillList)
                        {
                            if (con.Status == ConStatus.Connected)
                            {
                                fullList.Add(con);
                            }
                        }
                    }

                    foreach (var con in fullList)
                    {
                        try
                        {
                            string camModel = "";
                            string firmware = "";

                            if (con.Camera.CamModel == "")
                            {
                                con.Camera.FillCamInfo();
                            }
                            camModel = con.Camera.CamModel;
                            IAMSysOptions sysOpt = con.Camera.GetSysConfig();
                            firmware = sysOpt.SysVer;
                            DataRow cameraRow = GetRowFromConnection(con);
                            // The row can be deleted from the table while the camera calls run, so
                            // its state is checked before any field is written.
                            if (cameraRow != null && cameraRow.RowState != DataRowState.Deleted && cameraRow.RowState != DataRowState.Detached)
                            {

                                if (cameraRow.Table.Columns.Contains("CAMMODEL"))
                                {
                                    cameraRow["CAMMODEL"] = camModel;
                                }

                                if (cameraRow.Table.Columns.Contains("FIRMWARE"))
                                {
                                    cameraRow["FIRMWARE"] = firmware;
                                }

                                if (cameraRow.Table.Columns.Contains("Misc"))
                                {
                                    if (con.Camera.IsIntercom && cameraRow["Misc"].ToString() != "Intercom")
                                    {
                                        cameraRow["Misc"] = "Intercom";
                                    }
                                }

                                if (cameraRow.RowState == DataRowState.Modified)
                                {
                                    CameraListSerialization.WriteCameraInfo(cameraRow, settingsDBPath);
                                }
                            }

                            // Dequeued only after everything above succeeded; an exception skips
                            // this step, and the connection is retried on the next wake-up.
                            lock (connectionForFillList)
                            {
                                connectionForFillList.Remove(con);
                            }
                        }
                        catch (ThreadAbortException)
                        {
                        }
                        catch (Exception ex)
                        {
                            // Publishing is itself guarded, so a failing publisher cannot end the
                            // loop.
                            try
                            {
                                ExceptionManager.Publish(new ModelAndFirmwareLoadException(con.Camera.conString, ex));
                            }
                            catch
                            {
                            }
                        }
                    }
                }
            }
        }


        [NonSerialized]
        private TourStartedHandler tourStartedHandlers;
        public event TourStartedHandler AnyTourStarted
        {
            [System.Runtime.CompilerServices.MethodImpl(System.Runtime.CompilerServices.MethodImplOptions.Synchronized)]
            add
            {
                tourStartedHandlers -= value;
                tourStartedHandlers += value;
            }
            [System.Runtime.CompilerServices.MethodImpl(System.Runtime.CompilerServices.MethodImplOptions.Synchronized)]
            remove
            {
                tourStartedHandlers -= value;
            }
        }

        private void OnAnyTourStarted(IAMCamera sender, int tourNum)
        {
            if (tourStartedHandlers != null)
                tourStartedHandlers(sender, tourNum);
        }

        [NonSerialized]
        private TourStopedHandler tourStopedHandlers;
        public event TourStopedHandler AnyTourStoped
        {
            [System.Runtime.CompilerServices.MethodImpl(System.Runtime.CompilerServices.MethodImplOptions.Synchronized)]
            add
            {
                tourStopedHandlers -= value;
                tourStopedHandlers += value;
            }
            [System.Runtime.CompilerServices.MethodImpl(System.Runtime.CompilerServices.MethodImplOptions.Synchronized)]
            remove
            {
                tourStopedHandlers -= value;
            }
        }

        private void OnAnyTourStoped(IAMCamera sender)
        {
            if (tourStopedHandlers != null)
                tourStopedHandlers(sender);
        }

        /// <summary>
        /// Passed by value to each new CamConnection, so changing it affects only connections
        /// created afterwards.
        /// </summary>
        public bool IsAlarmDisabled { get; set; }

        /// <summary>
        /// Signals the fill loop, gives its thread up to two seconds to finish and aborts it after
        /// that, then disposes every pooled connection. A failure in one connection is published so
        /// the rest are still disposed. The disposed connections stay in connectionList.
        /// </summary>
        public void Dispose()
        {
            disposeEvent.Set();

            if (connectionFillInfoThread != null)
            {
                if (!(connectionFillInfoThread.Join(2000)))
                {
                    connectionFillInfoThread.Abort();
                }
            }

            for (int i = 0; i < connectionList.Count; i++)
            {
                try
                {
                    connectionList[i].Dispose();
                }
                catch (ThreadAbortException)
                {
                }
                catch (Exception ex)
                {
                    ExceptionManager.Publish(ex);
                }
            }
        }
	}
}
