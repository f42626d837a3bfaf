namespace Peldatro.Attributes
{
    /// <summary>
    /// Tells whether allowed values come from a list or from a range.
    /// </summary>
    public enum LimitValues
    {
        Collection,
        Range
    }
}
