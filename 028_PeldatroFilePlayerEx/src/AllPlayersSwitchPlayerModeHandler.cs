/*
 * Delegate signature for handlers that receive an AllPlayersSwitchPlayerModeArgs payload along
 * with the sender.
 */
namespace Peldatro.FilePlayerEx
{
  public delegate void AllPlayersSwitchPlayerModeHandler(object sender, AllPlayersSwitchPlayerModeArgs e);
}
