namespace Peldatro.RecordFileStream
{
    /// <summary>
    /// fccType of an AVI stream header (strh); the names are the four characters in the file.
    /// </summary>
    public enum StreamType
    {
        vids,
        auds
    }
}
