/*
 * Pairs an SDKMessageType with an untyped payload in one object; both values are fixed by the
 * constructor, since the setters are private.
 */
namespace b900Cam
{
    /// <summary>
    /// class SDKMessage
    /// </summary>
    internal class SDKMessage
    {
        /// <summary>
        /// параметр типа pSDKMessageType
        /// </summary>
        public SDKMessageType WParam { get; private set; }
        /// <summary>
        /// параметр
        /// </summary>
        public object LParam { get; private set; }

        public SDKMessage(SDKMessageType wParam, object lParam)
        {
            this.WParam = wParam;
            this.LParam = lParam;
        }
    }
}
