/*
 * Holds one reference-counted logon session to the SDK server for a connection, so one handle is
 * shared among users: the first AddRef logs on and the last Release logs off. The session ID is
 * taken from NetClientStartup once and reused on every logon. TryReLogOn rebuilds the handle in
 * place. Dispose marks the token dead first, then logs off if references remain.
 */
using System;
using Peldatro;
using Peldatro.BSeries.CamSettings;
using Peldatro.Camera;
using Peldatro.ApplicationEnviroment;
using VideoSource;

namespace b900Cam
{
	public class LogonToken: ICheckDisposable, IDisposable
	{
		private object
			_syncRoot = new object(),
			_disposeLockObject = new object();

		private int
			_refCnt = 0;

		private ConString
			_conString;

		public IntPtr
			HLogon { get; private set; }

		public Int64
			LogonId { get; private set; }

		public bool
			IsDisposed { get; private set; }
		
		public object DisposeLockObject { get { return _disposeLockObject; } }

		public LogonToken(ConString conString)
		{
			_conString = conString;
			HLogon = IntPtr.Zero;
			LogonId = NetClientStartup.GetID();
		}

		public void AddRef()
		{
			lock (_syncRoot)
			{
				// After disposal, AddRef and Release change nothing. A LogOn failure throws before
				// the count rises, so the count stays at 0.
				if (!this.CheckDisposed(false))
				{
					if (_refCnt == 0)
						LogOn();
					_refCnt++;
				}
			}
		}

		public void Release()
		{
			lock (_syncRoot)
			{
				if (!this.CheckDisposed(false))
				{
					// An unbalanced Release at zero is ignored rather than driving the count
					// negative.
					if (_refCnt == 0)
						return;
					_refCnt--;
					if (_refCnt == 0)
						LogOff();
				}
			}
		}

		public bool TryReLogOn()
		{
			try
			{
				lock (_syncRoot)
				{
					HHERR_CODE erro;
					IntPtr hLogon;
					if (this.HLogon == IntPtr.Zero)
					{
						// With no handle and no references, there is nothing to rebuild, so the
						// result is true. Otherwise LogOn is tried, and any exception it throws
						// becomes false in the catch.
						return _refCnt == 0 || LogOn();
					}
					// Logoff and logon run under the SDK lock for this handle, so other calls on
					// it are not interleaved.
					lock (Peldatro.BSeries.CamSettings.ExecNetClient.GetLockableObj(this.HLogon))
					{
						erro = Peldatro.BSeries.CamSettings.ExecNetClient.HHNET_LogoffServer(this.HLogon);
						if (erro != HHERR_CODE.HHNETERR_0)
						{
							return false;
						}

						// Makes up to three logon attempts. HLogon takes each attempt's output, so
						// after three failures it holds whatever the last call returned.
						for (int i = 0; i < 3; i++)
						{
							erro = Peldatro.BSeries.CamSettings.ExecNetClient.HHNET_LogonServer(_conString.ip, _conString.port, "", _conString.login, _conString.password, (int)this.LogonId, out hLogon, IntPtr.Zero);
							this.HLogon = hLogon;
							if (erro == HHERR_CODE.HHNETERR_0)
								break;
						}
						return erro == HHERR_CODE.HHNETERR_0;
					}
				}
			}
			catch
			{
				return false;
			}
		}

		private bool LogOn()
		{
			// Returns false without calling the SDK when a handle already exists.
			if (this.HLogon != IntPtr.Zero)
				return false;
			IntPtr hLogon;
			HHERR_CODE err = Peldatro.BSeries.CamSettings.ExecNetClient.HHNET_LogonServer(
				_conString.ip, _conString.port, "", _conString.login, _conString.password, (int)this.LogonId, out hLogon, IntPtr.Zero);
			this.HLogon = hLogon;
			if (err != HHERR_CODE.HHNETERR_0)
			{
				this.HLogon = IntPtr.Zero;
				Exception ex = null;
				// HHNETERR_10 gets an inner exception marking invalid connection parameters. Other
				// codes throw without one.
				if (err == HHERR_CODE.HHNETERR_10)
					ex = new CameraConnectParamsInvalidException(_conString);
				throw new SDKFunctionCallException(
					"HHNET_LogonServer", _conString.ip, err.ToString(), ex, Peldatro.DifferentPublishExceptions.PublishVariants.None);
			}
			return true;
		}

		private void LogOff()
		{
			if (this.HLogon != IntPtr.Zero)
			{
				Peldatro.BSeries.CamSettings.ExecNetClient.HHNET_LogoffServer(this.HLogon);
				this.HLogon = IntPtr.Zero;
			}
		}

		#region IDisposable implementation

		public void Dispose()
		{
			// Set before taking the lock, so AddRef and Release calls waiting on it become no-ops.
			IsDisposed = true;
			lock (_syncRoot)
			{
				if (_refCnt == 0)
					return;
				_refCnt = 0;
				LogOff();
			}
		}

		#endregion

	}
}
