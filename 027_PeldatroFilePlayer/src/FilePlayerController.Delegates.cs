/*
 * Delegate signatures for the player's events: file start and end notices carrying a file name and
 * time tag, mouse events forwarded from a FilePlayerController, full-screen selection and a
 * parameterless next-graph callback.
 */
using System;
using System.Windows.Forms;

namespace Peldatro.FilePlayer
{
    public delegate void FileStartPlayHandler(String fileName, DateTime timeTag);

    public delegate void FileEndPlayHandler(String fileName, DateTime timeTag);

    public delegate void MouseDownHandler(FilePlayerController sender, MouseEventArgs e);

    public delegate void MouseMoveHandler(FilePlayerController sender, MouseEventArgs e);

    public delegate void MouseClickHandler(FilePlayerController sender, MouseEventArgs e);

    public delegate void MouseDoubleClickHandler(FilePlayerController sender, MouseEventArgs e);

    /// <summary>
    /// Unlike FileStartPlayHandler, the next-file and controller variants also pass the
    /// FilePlayerController that raised the notice.
    /// </summary>
    public delegate void NextFileStartPlayHandler(FilePlayerController sender, String fileName, DateTime timeTag);

    public delegate void ControllerFileStartPlayHandler(FilePlayerController sender, String fileName, DateTime timeTag);

    public delegate void InitNextGraphDelegate();

    public delegate void FullScreenSelectHandler(FilePlayerController controller);

}
