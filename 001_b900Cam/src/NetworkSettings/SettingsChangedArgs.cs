using System;

namespace b900Cam.NetworkSettings
{
    /// <summary> Аргументы события SettingsChanged.</summary>
    public class SettingsChangedArgs : EventArgs
    {
        /// <summary>Получает значение, показывающее, требуется ли перезагрузка для вступления изменений в силу.</summary>
        public bool IsNeedReboot { get; private set; }

        /// <summary>Получает значение, показывающее, требуется ли переподключение для вступления изменений в силу.</summary>
        public bool IsNeedReconnect { get; private set; }

        /// <summary>Получает значение сетевых настроек.</summary>
        /// <remarks>Возможные значения сетевых настроек:
        /// <see cref="Peldatro.Camera.NetworkSettings.LanSettings"/>,
        /// <see cref="Peldatro.Camera.NetworkSettings.DdnsSettings"/>,
        /// <see cref="Peldatro.Camera.NetworkSettings.UpnpSettings"/>.</remarks>
        public object Settings { get; private set; }

        /// <summary> Инициализирует новый экземпляр класса SettingsChangedArgs.</summary>
        /// <param name="settings">Изменившиеся настройки.</param>
        /// <param name="isNeedReboot">Признак необходимости перезагрузки камеры.</param>
        /// <param name="isNeedReconnect">Признак необходимости переподключения к камере.</param>
        public SettingsChangedArgs(object settings, bool isNeedReboot, bool isNeedReconnect)
        {
            // The setters are private, so the arguments cannot change once raised. Settings may
            // hold any of the types listed in the remarks, and handlers must check which. The
            // one-argument constructor comes here with both flags false.
            Settings = settings;
            IsNeedReboot = isNeedReboot;
            IsNeedReconnect = isNeedReconnect;
        }

        /// <summary> Инициализирует новый экземпляр класса SettingsChangedArgs.</summary>
        /// <param name="settings">Изменившиеся настройки.</param>
        public SettingsChangedArgs(object settings)
            : this(settings, false, false)
        {
        }
    }
}
