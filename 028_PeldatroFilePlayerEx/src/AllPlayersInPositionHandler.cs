/*
 * Delegate signature for handlers that receive an AllPlayersInPositionArgs payload along with the
 * sender.
 */
namespace Peldatro.FilePlayerEx
{
  public delegate void AllPlayersInPositionHandler(object sender, AllPlayersInPositionArgs e);
}
