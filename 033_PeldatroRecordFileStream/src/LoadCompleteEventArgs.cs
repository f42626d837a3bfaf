using System;

namespace Peldatro.RecordFileStream
{
    /// <summary>
    /// Агрументы обработчиков события о завершении загрузки аудио/видео архивов
    /// </summary>
    public class LoadCompleteEventArgs : EventArgs
    {
        /// <summary>
        /// Полное имя подгруженного файла
        /// </summary>
        public string FileName
        {
            get;
            private set;
        }

        /// <summary>
        /// Полный размер подгружаемых данных
        /// </summary>
        public long TotalBytes
        {
            get;
            private set;
        }

        /// <summary>
        /// Загруженный размер данных
        /// </summary>
        public long DowloadedBytes
        {
            get;
            private set;
        }

        /// <summary>
        /// Признак того, что был записан лог
        /// </summary>
        public bool IsLoggingDone { get; set; }

        /// <summary>
        /// Конструктор класса LoadCompleteEventArgs
        /// </summary>
        /// <param name="fileName">название (полное) файла</param>
        /// <param name="totalBytes">полный объём данных</param>
        /// <param name="downloadedBytes">загруженный объём данных</param>
        /// <param name="isLoggingDone">признак того, что было записано сообщение в лог</param>
        public LoadCompleteEventArgs(string fileName, long totalBytes, long downloadedBytes, bool isLoggingDone = false)
        {
            FileName = fileName;
            TotalBytes = totalBytes;
            DowloadedBytes = downloadedBytes;
            IsLoggingDone = isLoggingDone;
        }
    }
}
