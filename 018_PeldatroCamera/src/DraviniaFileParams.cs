using log4net.Config;
using System;
using Peldatro.CameraStream;
using Microsoft.ApplicationBlocks.ExceptionManagement;
using System.Linq;
using Peldatro.RecordFileStream;
using Peldatro.ApplicationEnviroment;
using log4net;

namespace Peldatro.Camera
{
	//<summary>
	//	Формат файла бвудного потока имеет фиксированный размер
	//<summary>
	public class DraviniaFileParams : VideoSource.IFileParams
	{
		//Количество видеокадров в файле
		private int videoFramesTotalCount = 0;
		//Количество видеокадров-интр в файле
		private int intraFramesTotalCount = 0;
		//Количество аудиопакетов в файле
		private int audioFramesTotalCount = 0;

        //Размер группы изображения (gop), если 0, то нет ни одной gop группы (то есть либо есть ровно одна интра,
        //либо вообще одного интра)
        private int gopGroupSize = 0;
        //Номер для временной группы gop
        private int curGopGroup = 0;

        //Сумма байт, занятых видеокадрами (кроме индексных фреймов и контейнера)
        private long videoFramesTotalLength = 0;
        //Сумма байт, занятых аудиокадрами (кроме индексных фреймов и контейнера)
        private long audioFramesTotalLength = 0;

        //Время первого кадра
        private DateTime firstFrameTime = DateTime.MinValue;
        //Время последнего кадра
        private DateTime lastFrameTime = DateTime.MinValue;

        public bool isIntraFrameSended { get; set; }

        #region interface IFileParams

        public int VideoFramesTotalCount
		{
			get
			{
				return videoFramesTotalCount;
			}
		}

		public int IntraFramesTotalCount
		{
			get
			{
				return intraFramesTotalCount;
			}
		}

		public int AudioFramesTotalCount
		{
			get
			{
				return audioFramesTotalCount;
			}
		}

		public int GopGroupSize
		{
			get
			{
				return gopGroupSize;
			}
		}

		public int FrameIndexCount
		{
			get
			{
				return frameIndex.Count;
			}
		}

		public long VideoFramesTotalLength
		{
			get
			{
				return videoFramesTotalLength;
			}
		}

		public long AudioFramesTotalLength
		{
			get
			{
				return audioFramesTotalLength;
			}
		}

        public TimeSpan Duration
        {
            get
            {
                // Zero until frames arrive. After a single frame it is still zero because the
                // first and last times are equal.
                return lastFrameTime - firstFrameTime;
            }
        }

        public void ClearFrameIndex()
        {
            frameIndex.Clear();
        }

        public byte[] GetFrameIndexBuffer()
        {
            return frameIndex.ToByteArray();
        }

        #endregion

        #region Свойства записи

		private DraviniaFrameIndex frameIndex = new DraviniaFrameIndex();

        //Время последнего видеокадра
        public DateTime lastVideoFrameTime = DateTime.MinValue;
        //Время последнего аудиокадра
        public DateTime lastAudioFrameTime = DateTime.MinValue;


        #endregion

        //<summary>
        //Вызывать если был добавлен новый пакет в файл
        //<summary>
        public void FrameAdded(FrameType type, int frameLength, DateTime timeStamp, long position, int streamNum)
		{
            // Every packet is indexed before the counters change, audio included, so
            // FrameIndexCount covers both kinds.
            frameIndex.AddFrameInfo(type, position, timeStamp, frameLength, streamNum);

            //Обновляется статистика о работе с фреймами

			//Если аудио пакет
			if (type == FrameType.A)
			{
				audioFramesTotalCount++;
				audioFramesTotalLength += frameLength;
				lastAudioFrameTime = timeStamp;
			}
			else
			{
				videoFramesTotalCount++;
				videoFramesTotalLength += frameLength;
				lastVideoFrameTime = timeStamp;

				//Если интра пакет
				if (type == FrameType.I)
				{
					//Обозначение, что найдена очередная gop группа
					gopGroupSize = System.Math.Max(gopGroupSize, curGopGroup);

					curGopGroup = 0;
					intraFramesTotalCount++;
				}

				// The intra frame counts as the first member of its new group.
				curGopGroup++;
			}

			// MinValue marks "no frame yet". A real MinValue timestamp would make the next frame
			// become the first.
			if (firstFrameTime == DateTime.MinValue)
				firstFrameTime = timeStamp;

			lastFrameTime = timeStamp;
        }
    }
}
