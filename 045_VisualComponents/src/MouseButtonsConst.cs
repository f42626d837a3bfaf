/*
 * Mirrors the Win32 MK_ key-state bit flags; each value is a distinct bit, so they combine with
 * bitwise OR.
 */
namespace VisualComponents
{
    internal enum MouseButtonsConst
    {
        MK_CONTROL = 0x0008,
        MK_LBUTTON = 0x0001,
        MK_MBUTTON = 0x0010,
        MK_RBUTTON = 0x0002,
        MK_SHIFT = 0x0004,
        MK_XBUTTON1 = 0x0020,
        MK_XBUTTON2 = 0x0040
    }
}
