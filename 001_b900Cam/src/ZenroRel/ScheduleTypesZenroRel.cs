/*
 * Three schedule kinds with implicit values 0 to 2.
 */
namespace b900Cam.ZenroRel
{
    public enum ScheduleTypesZenroRel
    {
        RecordPeriodicSend,
        RecordMotionSend,
        RecordInputSend
    }
}
