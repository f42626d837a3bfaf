/*
 * Lists parameter message kinds. AvailableProfiles and AvailableProfilesOld are pinned at 0 and 1,
 * and the later members count up from there, ending with NetworkSettings at 6.
 */
using Schedule;

using VideoSource;
using Microsoft.ApplicationBlocks.ExceptionManagement;



namespace Peldatro.BDSeries
{
    public enum BDJointParametersMessage
    {
        AvailableProfiles = 0,
        AvailableProfilesOld=1,
        CurrentProfile,
        ConfigurationOptions,
        DisplayOnMultyScreenProfileKey,
        DisplayOnFullScreenProfileKey,
        NetworkSettings
    }

}
