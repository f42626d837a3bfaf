namespace Peldatro.RecordStorage
{
    /// <summary>
    /// Тип автоматической очистки каталога записи. Хранится в настройках каталога по имени.
    /// </summary>
    public enum AutoCleanType
    {
        noAutoClean,
        freeSpace,
        usedSpace,
        savingDays,
        /// <summary>A root folder of the file player: kept as it is, never cleaned.</summary>
        Folder
    }

    /// <summary>
    /// Способ регистрации записанных файлов. Хранится в настройках по имени (FILE_REG_TYPE);
    /// NULL и UNKNOWN - не задан (пустая строка настроек).
    /// </summary>
    public enum FileRegistrationType
    {
        NULL = 0,
        UNKNOWN = NULL,
        FILE_SYSTEM,
        MS_SQL,
        MYSQL,
        // other names of the same kinds (as ApplicationSettingsForm uses them)
        FileSystemRegistration = FILE_SYSTEM,
        SQLNativeRegistration = MS_SQL,
        MySQLRegistration = MYSQL
    }

    /// <summary>
    /// Изменение состояния записанного файла, о котором сообщает FileStateChanged.
    /// </summary>
    public enum FileStateTypes
    {
        RegistrationStarted,
        RegistrationFinished,
        Deleted
    }

    /// <summary>
    /// Расширения файлов записи, которые читает архив: '_' в имени означает '.' (_avi - ".avi").
    /// </summary>
    public enum RecordFileExtentionsEnum
    {
        _avi,
        _mp4,
        _mp6,
        _264,
        _h264,
        _flv,
        _dravinia
    }

    /// <summary>
    /// Вспомогательные методы для сообщений журнала.
    /// </summary>
    public static class SmallHelpMethods
    {
        /// <summary>
        /// Текст типа автоочистки для журнала событий.
        /// </summary>
        public static string TransformAutoCleanType(AutoCleanType cleanType)
        {
            return LogEventMessages.ResourceManager.GetString(cleanType.ToString());
        }
    }
}
