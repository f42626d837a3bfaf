/*
 * Signatures of the callbacks for search start and end and for camera connection status changes.
 */
using VideoSource;

namespace Peldatro.CamManager
{
    public delegate void SearchEnded();
    public delegate void SearchStartedHandler();
    public delegate void SearchEndedHandler();
    public delegate void ConnectionStateChangedHandler(CamConnection sender, ConStatus status);
}
