using System;
using UPNPLib;

namespace Peldatro.UPnP
{
	/// <summary>
	/// A camera as its UPnP device description gives it. Address and port are read from the
	/// presentation URL; the serial number is the camera's MAC address in hex.
	/// </summary>
	public class UPnPCameraInfo
	{
		public string IPAddress { get; }

		/// <summary>
		/// 0 when the presentation URL names no port of its own, i.e. the default HTTP port.
		/// </summary>
		public int Port { get; }

		public string ModelName { get; }

		public string ModelNumber { get; }

		public string SerialNumber { get; }

		/// <exception cref="UPnPGetCameraInfoException">The presentation URL names no host.</exception>
		public UPnPCameraInfo(IUPnPDevice device)
		{
			Uri presentationUri;
			if (!Uri.TryCreate(device.PresentationURL, UriKind.Absolute, out presentationUri) || presentationUri.Host.Length == 0)
			{
				throw new UPnPGetCameraInfoException(device.PresentationURL);
			}
			IPAddress = presentationUri.Host;
			Port = presentationUri.IsDefaultPort ? 0 : presentationUri.Port;
			ModelName = device.ModelName;
			ModelNumber = device.ModelNumber;
			SerialNumber = device.SerialNumber;
		}
	}
}
