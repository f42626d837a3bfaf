using System;

namespace Peldatro.SDP
{
    /// <summary>
    /// Представляет индекс MsDpWrapper.FieldTypes для получения того, что нужно
    /// </summary>
    public enum FieldTypes
    {
        /// <summary>
        /// Атрибут
        /// </summary>
        Attribute = 0,
        /// <summary>
        /// Полоса
        /// </summary>
        Bandwidth = 1,
        /// <summary>
        /// Соединение
        /// </summary>
        Connection = 2,
        /// <summary>
        /// Электронная почта
        /// </summary>
        Email = 3,
        /// <summary>
        /// Номер телефона
        /// </summary>
        Phone = 4,
        /// <summary>
        /// Медиа данные
        /// </summary>
        Media = 5,
        /// <summary>
        /// Информация автора
        /// </summary>
        Origin = 6,
        /// <summary>
        /// Дополнительная информация о сессии
        /// </summary>
        Info = 7,
        /// <summary>
        /// Название сессии
        /// </summary>
        Session = 8,
        /// <summary>
        /// Время в сессии
        /// </summary>
        Time = 9,
        /// <summary>
        /// URI DDescription версии протокола
        /// </summary>
        Uri = 10,
        /// <summary>
        /// Версия протокола
        /// </summary>
        Version = 11
    }
}
