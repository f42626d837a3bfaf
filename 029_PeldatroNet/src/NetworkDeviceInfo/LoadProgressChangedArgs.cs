using System;

namespace Peldatro.NetworkDeviceInfo
{
  /// <summary>
  /// Carries how many bytes a network source has loaded so far.
  /// </summary>
  public class LoadProgressChangedArgs : EventArgs
  {
    public long DownloadedBytes { get; private set; }

    public LoadProgressChangedArgs(long downloadedBytes)
    {
      DownloadedBytes = downloadedBytes;
    }
  }
}
