/*
 * Declares the callback signature for a change of the selected file player controller, with the
 * previous controller passed first and the next one second.
 */
namespace Peldatro.FilePlayer {
    public delegate void SelectedFilePlayControllerChangedHandler(FilePlayerController prevSelectedController, FilePlayerController nextSelectedController);
}
