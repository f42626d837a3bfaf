/*
 * Adds one boolean switch, ZenroRelEnabled, to the shared system options.
 */
namespace b900Cam
{
    using VideoSource;
    
    public class BSeriesSystemOptions : SysOptions
	{
        public bool ZenroRelEnabled
        {
            get;
            set;
        }
	}
}
