/*
 * Defines device command flags whose members are distinct powers of two, so several commands can
 * be combined in one value, with None as zero.
 */
using System;
using DirectShowLib;
using Microsoft.ApplicationBlocks.ExceptionManagement;

namespace Peldatro.BDSeries
{
    [FlagsAttribute]
    public enum BDJointCommandsMessage
    {
        None = 0,
        ReconnectDevice = 0x00000001,
        RebootDevice = 0x00000002,
        CloseVideoStream = 0x00000004,
        GetVideoStream = 0x00000008,
        AlarmDisconnect = 0x00000010,
        AlarmConnect = 0x00000020
    }
}
