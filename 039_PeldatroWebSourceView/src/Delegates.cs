using Peldatro.Camera;
using Peldatro.CameraStream;

namespace Peldatro.WebSourceView
{
	public delegate void CameraEventHandler(object sender, StreamFrame frame);

	public delegate void CameraStreamStateChangedHandler(StreamState state, string note);

	/// <summary>
	/// A camera stream receiver (WebSource and its HTTP and RTSP kinds).
	/// </summary>
	public interface IWebSource
	{
		event CameraEventHandler NewFrame;
		event CameraStreamStateChangedHandler CameraStreamStateChanged;
		void Start();
		void SignalToStop();
		void Stop();
	}
}
