using System;

namespace Peldatro.NetworkDeviceInfo
{
  /// <summary>
  /// Carries the error a network source raises while it loads.
  /// </summary>
  public class ErrorArgs : EventArgs
  {
    public Exception Error { get; private set; }

    public ErrorArgs(Exception error)
    {
      Error = error;
    }
  }
}
