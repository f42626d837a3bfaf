namespace b900Cam.Support
{
    /// <summary>
    /// System options a model offers: TV systems and transport protocols as semicolon-separated
    /// lists, with the defaults as indexes into them.
    /// </summary>
    public sealed class SystemOptionsStandart
    {
        public bool TVSystemSupported { get; set; }
        public string TVSystemAvailable { get; set; }
        public int TVSystemDefault { get; set; }
        public string TransportProtocolTypeAvailable { get; set; }
        public int TransportProtocolTypeDefault { get; set; }
    }
}
