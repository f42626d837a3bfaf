/// <summary>
/// Iris control direction
/// </summary>
internal enum IrisAction
{
    /// <summary>
    /// Open iris
    /// </summary>
    plus = 0,
    /// <summary>
    /// Close iris
    /// </summary>
    minus = 1,
    /// <summary>
    /// No action
    /// </summary>
    none = 2
}
