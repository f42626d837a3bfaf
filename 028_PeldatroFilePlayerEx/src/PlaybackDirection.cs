/*
 * Two playback directions plus Undefined; Forward is zero, so it is the enum's default value.
 */
namespace Peldatro.FilePlayerEx
{
  // PlaybackDirection.

  public enum PlaybackDirection
  {
    Forward,
    Backward,
    Undefined
  }
}
