using Peldatro.RecordFileStream;
using Peldatro.AVIWrapper;
using System;
using System.IO;
using System.Collections.Generic;
using VideoSource;
using System.Drawing.Imaging;
using System.Windows.Forms;
using Microsoft.ApplicationBlocks.ExceptionManagement;
using DBManager;
using Peldatro.ApplicationEnviroment;
using log4net;

namespace Peldatro.Camera
{
    [Serializable]
    public class WrittenFile
    {
        //Используется контейнер данных для записи в файл
        public ContainerFormat containerFormat;
        //Время открытия файла
        public DateTime openTime = DateTime.Now;
        //Время закрытия файла
        public DateTime closeTime;
        //Полное имя файла
        public string fullFileName = "";
        //Имя файла
        public string fileName
        {
            get
            {
                // An empty path yields an empty name instead of letting FileInfo throw.
                return fullFileName == "" ? "" : new FileInfo(fullFileName).Name;
            }
        }
        //Путь к папке с файлом
        public string dirPath
        {
            get
            {
                return fullFileName == "" ? "" : new FileInfo(fullFileName).DirectoryName;
            }
        }
        //файл
        public object file;
        //параметры файла
        public object fileParams;

        //дополнительный аудио поток у avi контейнера
        private SortedDictionary<int, AudioStream> optionalAudioStreams = new SortedDictionary<int, AudioStream>();
        //результаты тайм - стампа
        public TimeStampStatistic TimeStampStatistic;
        //время последнего записанного кадра, накопленное расхождение (мс) и число повторов кадра в AVI с фиксированной частотой
        public DateTime lastFrameTime;
        public int accumulatedDiscrepancy;
        public int count;

        //<summary>
        //попытаться записать в файл информацию о втором аудио потоке
        //<summary>
        //<param name="audioStream">аудио поток, данные которого необходимо записать в файл</param>
        //<returns>номер аудио стрима</returns>
        public int AddOptionalAudioStream(AudioStream audioStream)
        {
            // The next index is the current count, so streams get 0, 1, 2 in order. This holds
            // only while entries are added through this method and never removed.
            int index = optionalAudioStreams.Keys.Count;
            optionalAudioStreams[index] = audioStream;
            return index;
        }

        /// <summary>
        /// Out-of-range indexes return null instead of throwing. A negative index is not caught by
        /// the check and would throw.
        /// </summary>
        public AudioStream this[int audioStreamItem]
        {
            get
            {
                if (audioStreamItem < optionalAudioStreams.Keys.Count)
                {
                    return optionalAudioStreams[audioStreamItem];
                }

                return null;
            }
        }
    }
}
