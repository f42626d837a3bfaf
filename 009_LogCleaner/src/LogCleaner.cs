/*
 * Deletes old rows from a LOG table on a timer, through one shared instance reached via the static
 * instance field. Start binds the cleaner to a database name, reads the retention in days from
 * SearchSettings and starts a timer whose ticks call ClearRecords. Failures are published through
 * ExceptionManager rather than thrown, and Stop or Dispose halts the timer.
 */
using System;
using System.Timers;
using DBManager;
using Microsoft.ApplicationBlocks.ExceptionManagement;
using System.Text.RegularExpressions;
using System.Data;

namespace LogCleaner
{
    /// <summary>
    /// Периодическая очистка таблицы лога
    /// </summary>
    public sealed class LogCleaner : IDisposable
    {
        public bool isStarted
        {
            get { return _isStarted; }
        }

        /// <summary>
        /// Values under one hour are raised to one hour, so 30 minutes stores 1:00:00, and the
        /// timer interval is updated at once (3,600,000 ms).
        /// </summary>
        public TimeSpan ClearInterval
        {
            get { return _clearInterval; }
            set
            {
                if (value < new TimeSpan(1, 0, 0))
                {
                    _clearInterval = new TimeSpan(1, 0, 0);
                }
                else
                {
                    _clearInterval = value;
                }
                _killTimer.Interval = ClearInterval.TotalMilliseconds;
            }
        }
        /// <summary>
        /// Retention in days used by ClearRecords; starts at KillIntervalDefault and is replaced by
        /// RefreshKillInterval when SearchSettings has a row.
        /// </summary>
        public int KillInterval { get;set;}
        string _dbName = "";
        private DBManager.DBManager dMan = new DBManager.DBManager();
        private bool _isStarted = false;
        private int _killInterval = 60;
        Timer _killTimer = new Timer();
        private TimeSpan _clearInterval = new TimeSpan(1, 0, 0);

        public const int KillIntervalDefault = 20; 

        // Регулярное выражение для поиска повреждённого файла БД
        private const string RegexPatternForDatabaseFileAppearsCorrupt = @"dadabase file appears corrupt \(.+.FBD\)";
        private const string RegexPatternForFileName = @"\(.+.FBD\)";
        Regex RegexForForDatabaseFileAppearsCorrupt = new Regex(RegexPatternForDatabaseFileAppearsCorrupt, RegexOptions.IgnoreCase);
        Regex RegexForForFileName = new Regex(RegexPatternForDatabaseFileAppearsCorrupt, RegexOptions.IgnoreCase);
        private bool isDebug = false;

        private LogCleaner()
        {
            this.KillInterval = KillIntervalDefault;
        }

        /// <summary>
        /// The constructor is private, so every caller shares this timer, connection manager and
        /// database name.
        /// </summary>
        public static LogCleaner instance = new LogCleaner();

        /// <summary>
        /// Returns 0 when running or already running, -1 when setup throws. A new name stops the
        /// timer, stores the name and re-enters Start, where the name check then passes and setup
        /// runs.
        /// </summary>
        public int Start(string dbName)
        {
            try
            {
                if (_dbName != dbName)
                {
                    Stop();
                    _dbName = dbName;
                    return Start(_dbName);
                }
                if (isStarted)
                {
                    return 0;
                }
                // Retention is read once per start, before the first tick.
                RefreshKillInterval();
                _killTimer.Interval = ClearInterval.TotalMilliseconds;
                // Removing the handler before adding it keeps one subscription across repeated
                // Stop and Start, so a tick never deletes twice.
                _killTimer.Elapsed -= new System.Timers.ElapsedEventHandler(ClearRecords);
                _killTimer.Elapsed += new System.Timers.ElapsedEventHandler(ClearRecords);
                _isStarted = true;
                _killTimer.Start();
                return 0;
            }
            catch
            {
                return -1;
            }
        }

        public void Stop()
        {
            _killTimer.Stop();
            _isStarted = false;
        }

        /// <summary>
        /// With retention 20, rows whose EVDATE is earlier than now minus 20 days are deleted in
        /// one transaction; without a LOG table nothing runs. Errors are published, not rethrown,
        /// and the connection is closed in finally on every tick.
        /// </summary>
        private void ClearRecords(Object sender, ElapsedEventArgs e)
        {
            try
            {
                dMan.Connect(_dbName);
                if (dMan.ExistsTable("LOG"))
                {
                    dMan.TransactBegin();
                    dMan.QuerryExecuteVoid("delete from LOG where (EVDATE < ?)", new object[] { DateTime.Now.Subtract(new TimeSpan(KillInterval, 0, 0, 0)) }, -1);
                    dMan.TransactCommit();
                }
            }
            catch (Exception ex)
            {
                // Если есть внутренняя ошибка
                if (ex.InnerException != null && RegexForForFileName.Matches(ex.InnerException.Message).Count > 0)
                {
                    // The first match in the inner message is formatted into the
                    // LogFileAppearsCorrupt text.
                    ExceptionManager.Publish(new LogCleanerClearRecordsException(String.Format(ErrorMessages.LogFileAppearsCorrupt, RegexForForFileName.Matches(ex.InnerException.Message)[0]), ex));
                }
                else
                {
                    ExceptionManager.Publish(new LogCleanerClearRecordsException(ex));
                }
            }
            finally
            {
                dMan.Disconnect();
            }
        }
        public void RefreshKillInterval()
        {
            try
            {
                dMan.Connect(_dbName);
                if (dMan.ExistsTable("SearchSettings"))
                {
                    DataSet ds = (DataSet)dMan.QuerryExecuteSellect("Select * from SearchSettings", null, 15);
                    if (ds != null)
                    {
                        DataTable dt = ds.Tables[0];
                        if (dt.Rows.Count != 0)
                        {
                            // Only the first row's pValue is used; the unboxing cast throws unless
                            // the column holds an int, and then the error is published and
                            // KillInterval keeps its value.
                            KillInterval = (int)dt.Rows[0]["pValue"];
                        }

                    }
                }
            }
            catch (Exception ex)
            {
                ExceptionManager.Publish(ex);
            }
            finally
            {
                dMan.Disconnect();
            }
        }
        #region IDisposable Members
        public void Dispose()
        {
            Dispose(true);            
        }



        #endregion

        #region // Mark: IDispose implemented

        bool disposed = false;

        /// <summary>
        /// Освобождает ресурсы
        /// </summary>
        /// <param name="disposing">
        /// Задаёт, нужно освобождать обьекты логгера или нет
        /// </param>
        private void Dispose(bool disposing)
        {
            // Calls after the first do nothing.
            if (disposed)
            {
                return;
            }

            if (disposing)
            {
                Stop();
                _killTimer.Dispose();
            }

            disposed = true;
        }

        #endregion
    }
}
