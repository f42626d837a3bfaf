/*
 * Carries the connection string, user security level and supported-function set that device
 * components are handed.
 */
using Peldatro.Camera;
using b900Cam.Support;


namespace b900Cam
{
    public interface ITransmittedParameters
    {
        VideoSource.ConString conString { get; }
        UserSecurityLevelType SecurityLevel { get; }
        SupportFunctions CamSupportFunctions { get; }
    }
}
