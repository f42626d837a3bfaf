/*
 * Handler signature for resolution-change notifications, reusing the
 * VideoResolutionChangeEventArgs type from VideoSource.
 */
namespace Peldatro.FilePlayerEx
{
  using VideoSource;

  public delegate void OverlayResolutionChangedDelegate(
          object sender, VideoResolutionChangeEventArgs args);
}
