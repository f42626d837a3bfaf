namespace LogViewer
{
    /// <summary>
    /// Изменён срок хранения журнала событий (дней).
    /// </summary>
    public delegate void KillIntervalChangedHandler(int interval);
}
