/*
 * Adds a logon id and native logon handle to the shared parameters, with explicit log on and log
 * off calls.
 */
using System;


namespace b900Cam.SDK
{
    public interface ISDKTransmittedParameters : ITransmittedParameters
    {
        long LogonId { get; }
        IntPtr HLogon { get; }

        bool LogOn();
        void LogOff();
    }
}
