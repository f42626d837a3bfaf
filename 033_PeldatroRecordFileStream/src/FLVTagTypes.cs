namespace Peldatro.RecordFileStream
{
    /// <summary>
    /// TagType of an FLV tag.
    /// </summary>
    public enum FLVTagTypes : byte
    {
        Audio = 8,
        Video = 9,
        ScriptData = 18
    }
}
