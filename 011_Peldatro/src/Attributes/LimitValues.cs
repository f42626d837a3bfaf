namespace Peldatro.Attributes
{
    /// <summary>
    /// Tells whether allowed values come from a list or from a range.
    /// </summary>
    public enum LimitValues
    {
        Collection,
        Range,
        /// <summary>A range whose bounds are the two bound properties, lower first.</summary>
        GreaterAndLess
    }
}
