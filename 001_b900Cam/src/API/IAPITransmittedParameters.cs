/*
 * Extends the shared connection parameters with a network timeout aggregator for API-based access.
 */
using VideoSource;


namespace b900Cam.API
{
    public interface IAPITransmittedParameters : ITransmittedParameters
    {
        INetworkTimeoutAggregator NetworkTimeouts { get; }
    }
}
