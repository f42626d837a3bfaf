using System;
using System.Threading;

namespace Peldatro.CamManager
{
    /// <summary>
    /// State of one searcher of a background search: whether an iteration runs, when the next may
    /// begin, the pause between iterations and the devices first seen in the current one.
    /// </summary>
    public class SearcherContext
    {
        public bool IsSearchStarted;
        public DateTime NextSearchIterationBeginTime = DateTime.Now;
        public uint SearchIterationsInterval;
        public int FoundDevicesTotal;

        public SearcherContext(uint searchIterationsInterval)
        {
            SearchIterationsInterval = searchIterationsInterval;
        }
    }

    /// <summary>
    /// Holds a read lock of a ReaderWriterLockSlim until disposed.
    /// </summary>
    public sealed class ReadLocker : IDisposable
    {
        private readonly ReaderWriterLockSlim locker;

        public ReadLocker(ReaderWriterLockSlim locker)
        {
            this.locker = locker;
            locker.EnterReadLock();
        }

        public void Dispose()
        {
            locker.ExitReadLock();
        }
    }

    /// <summary>
    /// Holds a write lock of a ReaderWriterLockSlim until disposed.
    /// </summary>
    public sealed class WriteLocker : IDisposable
    {
        private readonly ReaderWriterLockSlim locker;

        public WriteLocker(ReaderWriterLockSlim locker)
        {
            this.locker = locker;
            locker.EnterWriteLock();
        }

        public void Dispose()
        {
            locker.ExitWriteLock();
        }
    }

    /// <summary>
    /// Holds an upgradeable read lock of a ReaderWriterLockSlim until disposed.
    /// </summary>
    public sealed class UpgradeableReadLocker : IDisposable
    {
        private readonly ReaderWriterLockSlim locker;

        public UpgradeableReadLocker(ReaderWriterLockSlim locker)
        {
            this.locker = locker;
            locker.EnterUpgradeableReadLock();
        }

        public void Dispose()
        {
            locker.ExitUpgradeableReadLock();
        }
    }
}
