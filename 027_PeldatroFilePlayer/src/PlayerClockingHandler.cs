using System;

namespace Peldatro.FilePlayer {

    /// <summary>
    /// Оповещает о состоянии расшифрофки и передачи видеофайла в проигрыватель
    /// </summary>
    /// <param name="timePoint">В случае успешного продлжения расшифровки в этом параметре дата события расшифровки</param>
    public delegate void PlayerClockingHandler(DateTime timePoint);
}
