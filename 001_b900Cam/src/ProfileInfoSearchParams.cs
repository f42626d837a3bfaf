using VideoSource;

namespace b900Cam
{
    /// <summary>
    /// What a profile is searched by, and how much each matching field weighs.
    /// </summary>
    public class ProfileInfoSearchParams
    {
        public class PriorityFields
        {
            public uint Resolution;
        }

        public PriorityFields Priority = new PriorityFields();
        public VideoResolution Resolution;
    }
}
