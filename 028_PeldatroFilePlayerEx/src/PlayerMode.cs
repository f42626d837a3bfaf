/*
 * Three player modes; Unknown is zero, so an unassigned PlayerMode field reads as Unknown.
 */
namespace Peldatro.FilePlayerEx
{
  public enum PlayerMode
  {
    Unknown,
    Running,
    Waiting
  }
}
