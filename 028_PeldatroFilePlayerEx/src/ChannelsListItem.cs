/*
 * A value-type list entry pairing a VideoSource ConString with a Name; assigning it copies both
 * fields.
 */
using VideoSource;

namespace Peldatro.FilePlayerEx
{
    public struct ChannelsListItem
    {
        public ConString conString;
        public string Name;
        
    }
}
