/*
 * Holds, as compile-time constants, the Russian-language captions and prompts of the schedule grid
 * and its interval dialog. Because the class is internal, they can be used only inside this
 * assembly.
 */
namespace Schedule
{
    /// <summary>
    /// Строки интерфейса сетки расписания
    /// </summary>
    internal static class Messages
    {
        internal const string Delete = "Удалить";
        internal const string Change = "Изменить";
        internal const string Copy = "Копировать";
        internal const string RemoveOneIntervalQuestion = "Вы действительно хотите удалить интервал?";
        internal const string IntervalRemoveConfirmation = "Подтверждение удаления";
        internal const string CannotAddInterval = "Невозможно добавить интервал";
        internal const string Error = "Ошибка";
        internal const string Interval = "Интервал";
        internal const string Day = "День";
        internal const string Start = "Начало";
        internal const string End = "Окончание";
        internal const string Cancel = "Отмена";
    }
}
