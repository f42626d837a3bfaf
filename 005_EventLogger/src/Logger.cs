/*
 * Records application events in a database LOG table. The constructor makes sure the database and
 * table exist, connects the shared DBManager, starts a writer thread and subscribes to
 * VideoSource.AppEvents. The event handler only enqueues into the static queue. The writer thread
 * drains that queue under a lock and inserts the rows that pass a camera/type filter, polling
 * every 100 ms. Dispose sets ClosingFl, which makes the writer add one AppExit row and exit, then
 * joins the thread, unsubscribes and disconnects. CreateDBCopy copies the database file into
 * another folder.
 */
using System;
using System.Collections.Generic;
using System.Threading;
using Microsoft.ApplicationBlocks.ExceptionManagement;
using System.IO;

using Peldatro.ApplicationLog;   			/// Ňčďű ńîáűňčé
using Peldatro.Camera;
using DBManager;               			/// Ň.ę. ńîőđŕíĺíčĺ ńîáčňčé ďđîčçâîäčňń˙ â áŕçó ńîáčňčé

namespace EventLogger
{
    public class Logger: IDisposable
    {
        /// <summary>
        /// Database file path, used for creation, connection and CreateDBCopy.
        /// </summary>
        private string _dbName = "";

        /// <summary>
        /// The queue, the connection and ClosingFl are static, so every Logger instance shares
        /// them; ClosingFl is set back to false when a new Logger is created.
        /// </summary>
        static Queue<IAMAppEvent> queue = new Queue<IAMAppEvent>();
        static DBManager.DBManager dMan = new DBManager.DBManager();
        static bool ClosingFl = false;        
        
        /// <summary>
        /// Used both as the VARCHAR size of EVDISCRIPTION and as the truncation limit in
        /// WriteMessage, so the two stay equal.
        /// </summary>
        int msgMaxLength = 300;
        Thread LoggerWriter; 
        bool _disposed = false;

        /// Ęîíńňđóęňîđ
        public Logger(string DbName)
        {
            _dbName = DbName;
            CreateDB(DbName);

            dMan.Connect(_dbName);
            
            ClosingFl = false;
            // The writer thread must start after dMan.Connect, because it uses the static
            // connection straight away.
            LoggerWriter = new Thread(WriteMessage);           /// Çŕďóńę ďîňîęŕ Writer
            LoggerWriter.Start();
            VideoSource.AppEvents.AppEventOccur += new AppEvent(AppEvents_AppEventOccur);

            LogCleaner.LogCleaner.instance.Start(DbName);
        }

        /// <summary>
        /// The finalizer goes through Dispose(false), which only sets _disposed; it does not stop
        /// the writer thread or unsubscribe.
        /// </summary>
        ~Logger()
        {
             Dispose(false);
        }

        /// Ńîçäŕíčĺ äŕííűő ëîăŕ (ĺńëč ôŕéë çŕíîâî ńîçäŕí)
        int CreateDB(string DbName)
        {
            // Creation or connection failures surface as LoggerDataBaseConnectionException.
            try
            {
                DBManager.DBManager.CreateDB(DbName, "");
                dMan.Connect(DbName);
            }
            catch (Exception Inner)
            {
                throw new LoggerDataBaseConnectionException(Inner);
            }
            try
            {
                // Table setup runs only when LOG is missing, so an existing database keeps its
                // data and generator value.
                if (!dMan.ExistsTable("LOG"))
                {
                    dMan.TransactBegin();
                    try
                    {
                        // The && chain stops at the first statement that does not return 0, and in
                        // that case TransactCommit is not called.
                        if (dMan.QuerryExecuteVoid("CREATE GENERATOR GEN_LOG", null, -1) == 0 &&
                            dMan.QuerryExecuteVoid("SET GENERATOR GEN_LOG TO 0", null, -1) == 0 &&
                            dMan.QuerryExecuteVoid(String.Format("create table LOG(ID INTEGER NOT NULL PRIMARY KEY,EVDATE TIMESTAMP,EVNAME VARCHAR(50),EVTYPE VARCHAR(50),EVDISCRIPTION VARCHAR({0}), EVIP VARCHAR(30),EVCAMNAME VARCHAR(100))", msgMaxLength), null, -1) == 0 &&
                            dMan.QuerryExecuteVoid("create index idxEVIP on LOG(EVIP)", null, -1) == 0 &&
                        /// 28.11.08
                            dMan.QuerryExecuteVoid("create index idxEVCAMNAME on LOG(EVCAMNAME)", null, -1) == 0)
                            dMan.TransactCommit();
                    }
                    catch (Exception Inner)
                    {
                        // Any exception while creating the generator, table or indexes is wrapped
                        // as LoggerTableCreateException.
                        throw new LoggerTableCreateException(Inner);
                    }
                }
            }
            finally
            {
                // The finally block disconnects even after a failure; the constructor then
                // reconnects on its own.
                dMan.Disconnect();
            }
            // Returns 0 whenever it does not throw.
            return 0;
        }

        /// Ôóíęöč˙ îáđŕáîňęč ńîáűňčé
        void AppEvents_AppEventOccur(IAMAppEvent Event)
        {
            // The handler can run on any thread that raises the event, so access to the queue is
            // locked here and in DequeueEvent.
            lock (queue)
            {
                queue.Enqueue(Event);
            }
        }

        /// çŕęđűňčĺ âńĺő đĺńóđńîâ
        public void Dispose()
        {
            Dispose(true);
            GC.SuppressFinalize(this);
        }

        protected virtual void Dispose(bool disposing)
        {
            if (!_disposed)
            {
                if (disposing)
                {
                    LogCleaner.LogCleaner.instance.Stop();
                    if (LoggerWriter != null)
                    {
                        // The writer checks this flag after draining the queue or after a 100 ms
                        // idle sleep, so events already queued are still written before the
                        // AppExit row.
                        ClosingFl = true;
                        // Join blocks until WriteMessage breaks out of its loop, which happens
                        // after the AppExit insert.
                        LoggerWriter.Join();	/// Îćčäŕĺě çŕâĺđřĺíč˙ Ďîňîęŕ çŕďčńč ńîáűňčé (WriteMessage)
                        // A later Logger subscribes its own handler, so each event is queued once.
                        VideoSource.AppEvents.AppEventOccur -= new AppEvent(AppEvents_AppEventOccur);
                        if (dMan != null)
                            dMan.Disconnect();
                    }
                }
                // Release unmanaged resources. If disposing is false,
                // only the following code is executed.

                _disposed = true;
            }
        }

        /// Ďîňîę çŕďčńč ńîáűňčé â áŕçó â ńîáűňčé 
        void WriteMessage()
        {
            IAMAppEvent Evt;
            
            // Culture-dependent formatting on this thread follows the application culture instead
            // of the system default.
            Thread.CurrentThread.CurrentCulture = Thread.CurrentThread.CurrentUICulture = Peldatro.ApplicationEnviroment.ApplicationEnviroment.AppCulture;
            
            while (true)
            {
                if (queue.Count > 0)
                {
                    try
                    {
                        // The inner loop drains every event present; DequeueEvent returns null on
                        // an empty queue, which ends it.
                        Evt = DequeueEvent();  /// Čçâëĺ÷ĺíęŕ ńîáűňč˙
                        while (Evt != null)
                        {
                            object param = Evt.Param;       /// âŕđłŕíň ďŕđŕěĺňđîâ ńîáűňčé
                            string address = "", cameraName = "", message;
                            // Address and camera name stay empty unless the parameter carries
                            // camera data.
                            CamInfoForEvent caminfo = EventParamToCamInfo(param);
                            if (caminfo != null)
                            {
                                address = caminfo.Ip;
                                cameraName = caminfo.ChannelName;
                                if (caminfo.MacAddress != null)
                                    try
                                    {
                                        // A MAC formatting failure is swallowed, so the row is
                                        // still written without the MAC suffix.
                                        cameraName += String.Format(" ({0})", VideoSource.ToolsClass.MacAddressToString(caminfo.MacAddress));
                                    }
                                    catch { }
                            }

                            message = Evt.Message;
                            // Example: a 450-character message is cut to its first 300 characters
                            // to fit the column.
                            if (message.Length > msgMaxLength)
                                message = message.Substring(0, msgMaxLength);
							// Incoming events named AppExit are never stored; the only AppExit row
							// is the one the writer adds on shutdown.
							if (Evt.Name == "AppExit")				/// čăíîđčđóĺě ńîáűňčĺ Âűőîä čç ďđîăđŕěěű
								Evt = DequeueEvent();
                            else
							if (!((Evt.Type == Peldatro.ApplicationLog.EventType.Alarm || 
								   Evt.Type == Peldatro.ApplicationLog.EventType.Error ||
								   Evt.Type == Peldatro.ApplicationLog.EventType.Info || 
								   Evt.Type == Peldatro.ApplicationLog.EventType.SysInfo || 
								   Evt.Type == Peldatro.ApplicationLog.EventType.Write) && (cameraName == "" && address == "")))///	(ńîáűňčĺ ń IP˙âë˙ĺňń˙ ŕäěčíńňđŕňčâíűě) 
                            {
                                /// 28.11.08
                                dMan.QuerryExecuteVoid("insert into log (ID, EVDATE , EVNAME, EVTYPE, EVDISCRIPTION, EVIP, EVCAMNAME) values(GEN_ID(GEN_Log,1),CURRENT_TIMESTAMP,?,?,?,?,?)",
                                    new object[] { Evt.Type.ToString(), VideoSource.EnumToStr.TypeToString(Evt.Type), message, address, cameraName }, -1);
                                // Example: an Error event with camera "Cam1" is inserted, while an
                                // Info event with no camera and no IP is skipped; types outside
                                // the five listed are inserted either way.
                                Evt = DequeueEvent();
                            }
                            else
                                Evt = DequeueEvent();
                        }
                        /// Ňîćĺ ÷ňî číčöčŕëčçŕöč˙ çŕďčńč çŕâĺđřĺíŕ - íŕäî âűőîäčňü
                        if (ClosingFl)
                        {
                            // Shutdown noticed right after a drain: this AppExit insert runs
                            // without an explicit transaction, and then the thread exits.
                            dMan.QuerryExecuteVoid("insert into log (ID, EVDATE , EVNAME, EVTYPE, EVDISCRIPTION, EVIP, EVCAMNAME) values(GEN_ID(GEN_Log,1),CURRENT_TIMESTAMP,?,?,?,?,?)",
                                    new object[] { Peldatro.ApplicationLog.EventType.AppExit.ToString(), VideoSource.EnumToStr.TypeToString(Peldatro.ApplicationLog.EventType.AppExit), VideoSource.EventMessage.AppExit, "", "" }, -1);
                            break;
                        }
                    }
                    catch (Exception ex)
                    {
                        // A failed insert is published and the loop keeps running; events still
                        // queued are handled on the next pass.
                        ExceptionManager.Publish(new LoggerDatabaseOperationException(dMan.Database, "insert", ex));
                    }
                }
                else
                    try
                    {
                        // The idle poll interval, which also sets how quickly Dispose is noticed.
                        Thread.Sleep(100);
                        // Exits only once the queue is empty, so nothing enqueued before shutdown
                        // is dropped on this path.
                        if (ClosingFl && queue.Count == 0)  /// Çŕęđűňčĺ ďîňîęŕ çŕďčńč
                        {
                            try
                            {
                                // The AppExit row is committed only when TransactBegin and the
                                // insert both return 0; a failed TransactBegin is published as
                                // LoggerDatabaseOperationException.
                                if (dMan.TransactBegin() == 0)
                                {
                                    if (dMan.QuerryExecuteVoid("insert into log (ID, EVDATE , EVNAME, EVTYPE, EVDISCRIPTION, EVIP, EVCAMNAME) values(GEN_ID(GEN_Log,1),CURRENT_TIMESTAMP,?,?,?,?,?)",
                                        new object[] { Peldatro.ApplicationLog.EventType.AppExit.ToString(), VideoSource.EnumToStr.TypeToString(Peldatro.ApplicationLog.EventType.AppExit), VideoSource.EventMessage.AppExit, "", "" }, -1) == 0)
                                        dMan.TransactCommit();
                                }
                                else
                                    ExceptionManager.Publish(new LoggerDatabaseOperationException(dMan.Database, "insert"));
                            }
                            catch (Exception ex)
                            {
                                ExceptionManager.Publish(new LoggerDatabaseOperationException(dMan.Database, "insert", ex));
                            }
                            // Breaks even when the AppExit insert failed, so Dispose's Join still
                            // returns.
                            break;
                        }
                    }
                    catch (Exception ex)
                    {
                        ExceptionManager.Publish(new LoggerDatabaseOperationException(dMan.Database, "insert", ex));
                    }
            }
        }

        /// <summary>
        /// Static, since it works only on the shared queue.
        /// </summary>
        static IAMAppEvent DequeueEvent()
        {
            lock (queue)
            {
                if (queue.Count > 0)
                    return queue.Dequeue();
                else
                    return null;
            }
        }

        /// <summary>
        /// Returns camera data for an IAMCamera (IP from conString, MAC, channel name), passes a
        /// CamInfoForEvent through unchanged, and returns null for any other parameter, including
        /// null.
        /// </summary>
        CamInfoForEvent EventParamToCamInfo(object param)
        {
            if (param is Peldatro.Camera.IAMCamera)
            {
                IAMCamera cam = param as IAMCamera;
                return new CamInfoForEvent(cam.conString.ip, cam.MacAddress, cam.ChannelName);
            }
            if (param is CamInfoForEvent)
                return param as CamInfoForEvent;

            return null;
        }

        public string CreateDBCopy(string folder)
        {
            try
            {
                // Example: folder "D:\backup" and _dbName "C:\data\events.fdb" give
                // "D:\backup\events_copy.fdb".
                string fold = folder + Path.DirectorySeparatorChar;
                fold.Replace("\\\\", "\\");
                string file = Path.GetFileNameWithoutExtension(_dbName);
                file = file + "_copy" + Path.GetExtension(_dbName);
                // Overwrites an existing copy, and returns the new path.
                File.Copy(_dbName, fold + file, true);
                return fold + file;
            }
            catch (Exception Inner)
            {
                // Any failure is wrapped with the source path as LoggerCopyDatabaseException.
                throw new LoggerCopyDatabaseException(_dbName, Inner);
            }
        }
    }
}
