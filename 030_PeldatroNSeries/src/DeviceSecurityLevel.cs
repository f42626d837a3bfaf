namespace Peldatro.NSeries
{
    /// <summary>
    /// The camera's user levels, as UserSecurityLevelType values: settings that need full
    /// (administrator) access compare against SL_ADVANCED_AND_AUTENTIFICATION.
    /// </summary>
    public enum DeviceSecurityLevel : long
    {
        SL_ADVANCED_AND_AUTENTIFICATION = 2047
    }
}
