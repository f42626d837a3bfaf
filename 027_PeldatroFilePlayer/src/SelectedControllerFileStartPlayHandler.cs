using System;

namespace Peldatro.FilePlayer {

    /// <summary>
    /// Оповещает о начале воспроизведения файла
    /// </summary>
    /// <param name="fileName">Имя файла</param>
    /// <param name="timeTag">Решифровано до момента</param>
    public delegate void SelectedControllerFileStartPlayHandler(string fileName, DateTime timeTag);
}
