/*
 * Builds the log event for a restored stream, either from a formatted IP address message or from a
 * fixed message carrying the camera as Param.
 */
using VideoSource;
using Peldatro.ApplicationLog;
using Peldatro.Camera;

namespace Peldatro.WebSourceView
{
	public class StreamReconnectEvent : Event
	{
		public StreamReconnectEvent(string ip) 
			: base(string.Format(EventMessages.MSG_StreamReconnect, ip), 
					EventType.Information, EventName.CamReconnect)
		{
		}

		public StreamReconnectEvent(IAMCamera cam) : base(EventMessage.CamReconnect, 
					EventType.Information, EventName.CamReconnect)
		{
			Param = cam;
		}
	}
}
