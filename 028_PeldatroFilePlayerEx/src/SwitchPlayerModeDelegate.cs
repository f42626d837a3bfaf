/*
 * Handler signature for mode-switch events, taking the sender and a SwitchPlayerModeEventArgs.
 */
namespace Peldatro.FilePlayerEx
{
  public delegate void SwitchPlayerModeDelegate(
          object sender, SwitchPlayerModeEventArgs args);
}
