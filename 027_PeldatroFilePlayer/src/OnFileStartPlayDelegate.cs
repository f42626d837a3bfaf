namespace Peldatro.FilePlayer {

    /// <summary>
    /// Использовать с вызовом BeginInvoke
    /// </summary>
    public delegate void OnFileStartPlayDelegate(object fileName);
}
