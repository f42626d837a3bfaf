/*
 * Holds the WM_MOUSEACTIVATE message id and its MA_ reply codes, which choose activation and
 * whether the click is discarded.
 */
namespace VisualComponents
{
    internal sealed class NativeConstants
    {
        internal const uint WM_MOUSEACTIVATE = 0x0021;

        internal const uint MA_ACTIVATE = 1;
        internal const uint MA_ACTIVATEANDEAT = 2;
        internal const uint MA_NOACTIVATE = 3;
        internal const uint MA_NOACTIVATEANDEAT = 4;

        /// <summary>
        /// The private constructor blocks instances, since only constants are held.
        /// </summary>
        private NativeConstants()
        {
        }
    }
}
