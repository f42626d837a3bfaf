using VideoSource;

namespace Peldatro.FilePlayer {
    /// <summary>
    /// Оповещает о состоянии воспроизведения
    /// </summary>
    public delegate void PlayerStatusChangedHandler(PlayerStatus status);
}
