namespace VideoSource
{
    public interface IRequestTimeout
    {
        int GetRequestTimeoutByIP(string ip);
    }

    public interface INetworkTimeoutAggregator : IRequestTimeout
    {
        int GetHostAccessibleTimeoutByIP(string ip);
    }

    /// <summary>
    /// Timeouts in ms by address: short ones for local addresses (ConString.IsIPLocal), long
    /// ones for the rest.
    /// </summary>
    public class NetworkTimeoutAggregator : INetworkTimeoutAggregator
    {
        public static readonly NetworkTimeoutAggregator Default = new NetworkTimeoutAggregator();

        public int GetRequestTimeoutByIP(string ip)
        {
            return ConString.IsIPLocal(ip) ? 2500 : 5000;
        }

        public int GetHostAccessibleTimeoutByIP(string ip)
        {
            return ConString.IsIPLocal(ip) ? 1000 : 5000;
        }
    }
}
