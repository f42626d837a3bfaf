/*
 * Describes a network camera. Its MAC and IP addresses are fixed at construction, and port,
 * network and model details are filled in afterwards.
 */
namespace Peldatro.BDSeries
{
  public class CameraInfo
  {
    public string MACAddress { get; private set; }
    public string IPAddress { get; private set; }
    public int Port { get; set; }
    public string DNSAddress { get; set; }
    public string Gateway { get; set; }
    public string Netmask { get; set; }
    public string ModelName { get; set; }
    public string Project { get; set; }
    public string UniqueDeviceName { get; set; }

    public CameraInfo(string macAddress, string ipAddress)
    {
      MACAddress = macAddress;
      IPAddress = ipAddress;
    }
  }
}
