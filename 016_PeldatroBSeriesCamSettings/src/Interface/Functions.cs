namespace Peldatro.BSeries.Interface
{
    public static class Functions
    {
        /// <summary>
        /// Prepares a login, password or device name for the _ACCEPT_HEAD of the device protocol.
        /// The device's encoding of these fields is not in this product, so the text is passed as
        /// it is (null as empty).
        /// </summary>
        public static string EncriptString(string value)
        {
            return value ?? "";
        }
    }
}
