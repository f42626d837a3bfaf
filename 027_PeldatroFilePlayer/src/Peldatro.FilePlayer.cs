using System;
using System.Collections;
using System.Drawing;
using System.IO;
using System.Threading;
using System.Runtime.CompilerServices;
using System.Runtime.InteropServices;
using System.Collections.Generic;
using System.Windows.Forms;

using Peldatro.DirectShow;
using Peldatro.CameraStream;
using Peldatro.DirectShowFilterInterfaces;

using DirectShowLib;

namespace Peldatro.FilePlayer
{
	///<summary>
	///класс, для управления видеопотоком из ранее записанных файлов
	///</summary>
	public class FileVideoGraph : VideoGraph
	{
		///<summary>
		///интерфейс для работы с настройками файлового сорса, 
		///отсутствует при отсутствии соотетствующего фильтра в графе
		///</summary>
		private IPeldatroFileSourceSettings sourceSettings;

		///<summary>
		///интерфейс IMediaPosition для получения длины файла и текущей позиции чтения,
		///отсутствует при отсутствии соотетствующего фильтра в графе
		///</summary>
		private IMediaPosition videoPosition;

		///<summary>
		///интерфейс IVideoFrameStep интерфейс для пошагового выполнения графа
		///отсутствует при отсутствии соотетствующего фильтра в графе
		///</summary>
		private IVideoFrameStep frameStep;

		///<summary>
		///интерфейс IMediaSeeking для проигрывания файла в обратном направлении
		///отсутствует при отсутствии соотетствующего фильтра в графе
		///</summary>
		private IMediaSeeking mediaSeeking;


		/// <summary>
		/// текущее имя файла
		/// </summary>
		private string fileName = "";

		/// <summary>
		/// Интерфейс IBasicVideo, для получения размеров видео
		/// отсутствует при отсутствии соотетствующего фильтра в графе
		/// </summary>
		private IBasicVideo basicVideo;

		/// <summary>
		/// граббер битмапов
		/// </summary>
		private PictureGrabber pictureGrabber;

		/// <summary>
		/// Хэндлеры события завершения воспроизведения текущего файла
		/// </summary>
		private FileEndPlayHandler fileEndPlayHandlers;

		/// <summary>
		/// Хэндлеры события начала воспроизведения текущего файла
		/// </summary>
		private FileStartPlayHandler fileStartPlayHandlers;

		/// <summary>
		/// дополнительные фильтры по отрисовке графики и оповещению контрола о событиях воспроизвединия
		/// необходим только при необходимости взаимодействию с дисплойной частью (отрисовка видео и сообщения оконных лстены)
		/// </summary>
		private GraphMessageFilter messageFilter;

		/// <summary>
		/// AutoResetEvent для доступа к функции переключения позиции воспроизведения
		/// </summary>
		private AutoResetEvent putCurrentPositionEnabled = new AutoResetEvent(true);

		/// <summary>
		/// целевое значение текущей позиции чтения файла
		/// </summary>
		private double targetCurrentTime;

		/// <summary>
		/// список проигрываемых файлов
		/// </summary>
		private PlaybackFileList playbackFiles = new PlaybackFileList(1);

		/// <summary>
		/// длина файла
		/// </summary>
		protected double totalTime;


		/// <summary>
		/// Длина файла
		/// </summary>
		public double TotalTime
		{
			get
			{
				if (videoPosition == null)
					return 0;

				// The duration is cached in totalTime. Zero means it has not been read yet, so a
				// file whose duration really is zero is queried again on every call.
				if (totalTime == 0)
				{
					int hr = videoPosition.get_Duration(out totalTime);
					DsError.ThrowExceptionForHR(hr);
				}

				return totalTime;
			}
		}

		/// <summary>
		/// Текущая позиция воспроизведения файла
		/// </summary>
		public double CurrentTime
		{
			get
			{
				if (videoPosition == null)
					return 0;

				double position = 0;

				// Any failure to read the position is reported as 0 instead of an exception.
				try
				{
					int hr = videoPosition.get_CurrentPosition(out position);
					DsError.ThrowExceptionForHR(hr);
				}
				catch
				{
					position = 0;
				}

				return position;
			}
			set
			{
				if (videoPosition != null)
				{
					//запись в поле позволяет избавиться от лишних 
					//вызовов интерфейса. Например если идет перемотка методом Rate
					targetCurrentTime = value;

					//вызов будет производиться до тех пор пока не выполнится вызов COM функции
					if (putCurrentPositionEnabled.WaitOne(100, true))
					{
						try
						{
							// The field is read here, not the value argument, so a later value
							// written by another caller while this one waited is the position that
							// gets applied.
							int hr = videoPosition.put_CurrentPosition(targetCurrentTime);
							DsError.ThrowExceptionForHR(hr);
						}
						finally
						{
							putCurrentPositionEnabled.Set();
						}
					}
				}
			}
		}

        /// <summary>
        /// имя текущего проигрываемого файла
        /// </summary>
        public string FileName
        {
            get
            {
                return fileName;
            }
        }

		/// <summary>
		/// поддерживает ли ризуемый фильтр множественные файлы
		/// </summary>
		public bool IsMultiFileSupport
		{
			get
			{
				// True only when the source filter exposes IPeldatroFileSourceSettings, which the
				// playlist and clock-mark calls need.
				return (sourceSettings != null);
			}
		}

		/// <summary>
		/// последнее сформированное изображение, без заголовка
		/// </summary>
		public override Bitmap CapturedPictureWithoutTitle
		{
			get
			{
				if (pictureGrabber == null)
					return null;

				return pictureGrabber.GetPicture(false);
			}
		}

		/// <summary>
		/// последнее сформированное изображение, без заголовка
		/// </summary>
		public override Bitmap NewestCapturedPictureWithoutTitle
		{
			get
			{
				if (pictureGrabber == null)
					return null;

				return pictureGrabber.GetPicture(true);
			}
		}

		/// <summary>
		/// запрашивать ли изображение с сорса, если не найдено подходящего сохранения в буфере
		/// </summary>
		public bool IsPermanentCapturePictureRequired
		{
			get
			{
				if (pictureGrabber == null)
					return false;

				return pictureGrabber.IsPermanentCapturePictureRequired;
			}
			set
			{
				if (pictureGrabber != null)
					pictureGrabber.IsPermanentCapturePictureRequired = value;
			}
		}

        /// <summary>
        /// Возвращает текущее состояние графа
        /// </summary>
        public VideoSource.PlayerStatus Status
        {
            get
            {
                FilterState fs = CurGraphState;

                switch (fs)
                {
                    case FilterState.Paused:
                        return VideoSource.PlayerStatus.Paused;
                    case FilterState.Running:
                        return VideoSource.PlayerStatus.Running;
                    default:
                        return VideoSource.PlayerStatus.Stopped;
                }
            }
        }

		/// <summary>
		/// отображать ли информацию о проигрываемом файле на изображении
		/// воспроизводимого видеопотока
		/// </summary>
		public bool IsFileInfoOnPictureShow
		{
			get
			{
				return (pictureGrabber != null) && pictureGrabber.IsFileInfoOnPictureShow;
			}
			set
			{
				if (pictureGrabber != null)
					pictureGrabber.IsFileInfoOnPictureShow = value;
			}
		}

		/// <summary>
		/// Информация об открытом файле для отображения на изображении
		/// воспроизводимого потока
		/// </summary>
		public string PlayingFileInfo
		{
			get
			{
				if (pictureGrabber != null)
					return pictureGrabber.PlayingFile;

				return "";
			}
			set
			{
				if (pictureGrabber != null)
				    pictureGrabber.PlayingFile = value;
			}
		}
		
		///<summary>
		///конструктор класса
		///</summary>
		public FileVideoGraph()
			:base()
		{}

		///<summary>
		///конструктор класса с параметрои
		///</summary>
		public FileVideoGraph(GraphMessageFilter messageFilter)
			:base()
		{
			this.messageFilter = messageFilter;
		}


		///<summary>
		///деструктор, освобождение памяти
		///</summary>
		~FileVideoGraph()
		{
			// The finalizer calls Dispose, so cleanup also runs when the object was never disposed
			// explicitly.
			Dispose();
		}

		///<summary>
		///метод для создания графа проигрывания данных с файла
		///</summary>
		///<param name="fileName">полное имя файла</param>
		public void CreateFileGraph(string fileName)
		{
			CreateFileGraph(fileName, false);
		}

		///<summary>
		///создание файлового графа
		///</summary>
		///<param name="fileName">имя файла</param>
		///<param name="audioDisabled">Вызвано ли создание графа для получения озвучки</param>
		public void CreateFileGraph(string fileName, bool audioDisabled)
		{
			// A blank or whitespace-only name is rejected before any graph work. A null name
			// throws NullReferenceException here instead.
			if (fileName.Trim().Length == 0)
				throw new FileNameMissingException();

			IBaseFilter sourceFilter = null;
			IPin pinA = null;
			IPin pinB = null;
			IPin pinOut = null;

			try
			{
				// The name is stored before the existence check, so FileName holds the requested
				// path even when the build fails.
				this.fileName = fileName;

				//проверка наличия видеофайла
				if (!File.Exists(this.fileName))
					throw new PlayingFileNotFoundException(this.fileName);

				int hr = 0;

				//---- DirectShow обвязка
				//добавление файлового источника графа
                try
                {
                    hr = graphBuilder.AddSourceFilter(fileName, "", out sourceFilter);
                    DsError.ThrowExceptionForHR(hr);
                    if (sourceFilter == null)
                        throw new SourceFilterCreateException();

                    pinA = DsFindPin.ByDirection(sourceFilter, PinDirection.Output, 0);
                    if (pinA == null)
                        throw new SourceFilterCreateException();
                }
                catch (ThreadAbortException ex)
                {
                    ClearAll();
                    
                    return;
                }
                catch (SourceFilterCreateException ex)
                {
                    throw ex;
                }
                catch (Exception ex)
                {
                    throw new SourceFilterCreateException(ex);
                }

                #region Получаем интерфейс источника

                // This is null when the source filter is not the custom file source. Then the
                // playlist and clock-mark calls throw InterfaceNotSupportedException.
                sourceSettings = sourceFilter as IPeldatroFileSourceSettings;
                #endregion

                #region Добавляем граббер
                try
                {
                    pictureGrabber = new PictureGrabber();
                    if (pictureGrabber.grabberFilter == null)
                        throw new GrabberOSDCreateException();

                    hr = graphBuilder.AddFilter(pictureGrabber.grabberFilter, "Peldatro Grabber Filter");
                    DsError.ThrowExceptionForHR(hr);

                    pictureGrabber.PlayingFile = this.fileName;

                    pinB = DsFindPin.ByDirection(pictureGrabber.grabberFilter, PinDirection.Input, 0);
                    pinOut = DsFindPin.ByDirection(pictureGrabber.grabberFilter, PinDirection.Output, 0);

                    if (pinB == null || pinOut == null)
                        throw new GrabberOSDGetPinException();
                }
                catch (ThreadAbortException ex)
                {
                    ClearAll();

                    return;
                }
                catch (Exception ex)
                {
                    throw new OSDSupportEnabledException(ex);
                }
                #endregion

                #region Соединяем фильтры источника и граббера
                try
                {
                    //соединение источника с граббером
                    hr = graphBuilder.Connect(pinA, pinB);
                    DsError.ThrowExceptionForHR(hr);

                }
                catch (ThreadAbortException ex)
                {
                    ClearAll();

                    return;
                }
                catch (Exception ex)
                {
                    throw new OSDConnectException(ex);
                }

                #endregion

                #region Добавляем аудио рендеры

                if (pinOut != null)
                {
                    //соединение с рендерами
                    try
                    {
                        // Rendering the grabber output adds the video renderer chain downstream of
                        // the grabber.
                        hr = graphBuilder.Render(pinOut);
                        DsError.ThrowExceptionForHR(hr);
                    }
                    catch (ThreadAbortException ex)
                    {
                        ClearAll();

                        return;
                    }
                    catch (Exception ex)
                    {
                        throw new GraphBuildException(ex);
                    }
                }

                #endregion

                #region Коннектим все остальные выходные пини, и определяем правильность создания                    

                List<IBaseFilter> fList = GetFilterList();
                IEnumPins enumPins = null;
                PinDirection pDir;
                IPin[] ppins = new IPin[1];
                IPin outPin;
                IEnumMediaTypes ppEnum = null;
                AMMediaType[] pmt = new AMMediaType[1];
                bool isNeedRender;

                foreach (IBaseFilter filter in fList)
                {
                    if (filter.EnumPins(out enumPins) == 0)
                    {
                        while (enumPins.Next(1, ppins, IntPtr.Zero) == 0)
                        {
                            if (ppins[0] != null)
                            {
                                ppins[0].QueryDirection(out pDir);
                                if (pDir == PinDirection.Output)
                                {
                                    isNeedRender = false;

                                    // When audioDisabled is set, any output pin that offers an
                                    // audio media type is left unconnected, so no audio renderer
                                    // is added. All other pins are still rendered.
                                    if (audioDisabled && ppins[0].EnumMediaTypes(out ppEnum) == 0)
                                    {
                                        while (ppEnum.Next(1, pmt, IntPtr.Zero) == 0)
                                        {
                                            if (pmt[0] != null)
                                            {
                                                // The flag is OR-ed in, so one audio type among
                                                // several offered types is enough to skip the pin.
                                                isNeedRender |= (pmt[0].majorType == MediaType.Audio);

                                                if (Marshal.IsComObject(pmt[0]))
                                                    Marshal.ReleaseComObject(pmt[0]);

                                                if (isNeedRender)
                                                    break;
                                            }
                                        }

                                        if (ppEnum != null && Marshal.IsComObject(ppEnum))
                                            Marshal.ReleaseComObject(ppEnum);
                                    }

                                    if (!audioDisabled || !isNeedRender)
                                    {
                                        outPin = null;
                                        // Only pins that are not yet connected are rendered. A pin
                                        // that is already connected returns its peer, which is
                                        // released right away.
                                        ppins[0].ConnectedTo(out outPin);
                                        if (outPin == null)
                                        {
                                            // The result is not checked, so a pin that cannot be
                                            // rendered does not stop the build. The filter count
                                            // below is the only check on the result.
                                            hr = graphBuilder.Render(ppins[0]);
                                        }
                                        else
                                        {
                                            if (Marshal.IsComObject(outPin))
                                                Marshal.ReleaseComObject(outPin);
                                        }
                                    }
                                }

                                // Every enumerated pin is released, whatever its direction, to
                                // balance the reference that Next returned.
                                if (Marshal.IsComObject(ppins[0]))
                                    Marshal.ReleaseComObject(ppins[0]);
                            }
                        }

                        if (enumPins != null && Marshal.IsComObject(enumPins))
                            Marshal.ReleaseComObject(enumPins);

                        if (Marshal.IsComObject(filter))
                            Marshal.ReleaseComObject(filter);
                    }
                }

                ppins[0] = null;
                outPin = null;
                // The list is built again after rendering so the count includes the filters that
                // Render added. Each entry is released because the list holds its own references.
                fList = GetFilterList();

                foreach (IBaseFilter filter in fList)
                {
                    if (Marshal.IsComObject(filter))
                        Marshal.ReleaseComObject(filter);
                }

                // The graph must hold at least the source, the grabber and two renderer-side
                // filters. A smaller graph means the file's streams were not rendered.
                if (fList.Count < 4)
                    throw new IncompleteDirectShowGraphException(4);

                #endregion

                //создание обертки над стандартным видеоконтролом
                CreateWindowEventControl();

                #region Подпись на интерфейсы и подписка на события

                //интерфейс управления позиционированием потока
                videoPosition = graphBuilder as IMediaPosition;
				//интерфейс управления потоком покадрово
				frameStep = graphBuilder as IVideoFrameStep;
				//позиционирование в графе
				mediaSeeking = graphBuilder as IMediaSeeking;

				//подпись на интерфейс управления видеопоказом
				basicVideo = graphBuilder as IBasicVideo;

	            {
				    int videoWidth = 0;
	                int videoHeight = 0;
    
					if (basicVideo != null)
	                {
						hr = basicVideo.GetVideoSize(out videoWidth, out videoHeight);
						DsError.ThrowExceptionForHR(hr);

						//разрешение воспроизведения
						streamInfo = new StreamInfo(new VideoSource.VideoResolution(videoWidth, videoHeight));
					}

                    // Graph events go as window message 0x8001 to the control's handle. They are
                    // only posted when a message filter was passed in the constructor.
                    if ((messageFilter != null) && (mediaEvent != null))
	                {
						hr = mediaEvent.SetNotifyWindow(messageFilter.controlHandle, 0x8001, IntPtr.Zero);
						DsError.ThrowExceptionForHR(hr);

						//интерфейс оповещений события
						messageFilter.GraphNotifyHandlers += new GraphNotifyHandler(OnGraphNotify);
					}					

	                //сохранение настроек для отображения изображения
	                if (pictureGrabber != null)
		                pictureGrabber.SaveSizeInfo();
	            }

                #endregion

                }
                catch (ThreadAbortException ex)
				{
					ClearAll();

					return;
				}
                catch (Exception ex)
                {
                    ClearAll();

                    throw new GraphBuildException(ex);
                }
            finally
            {
                if (pinA != null && Marshal.IsComObject(pinA))
                    Marshal.ReleaseComObject(pinA);
                if (pinB != null && Marshal.IsComObject(pinB))
                    Marshal.ReleaseComObject(pinB);
                if (pinOut != null && Marshal.IsComObject(pinOut))
                    Marshal.ReleaseComObject(pinOut);
            }
		}

		///<summary>
		///изменение размеров родительского контрола, вписывание видео с сохранением пропорций
		///</summary>
		protected override void Parent_SizeChanged(object sender, EventArgs e)
		{
			// Without a resolution, which is set only when IBasicVideo was found, no aspect ratio
			// is known, so the window is not moved.
			if (streamInfo == null)
				return;

			Control parent = (Control)sender;
			Rectangle rect = parent.ClientRectangle;

			double width = rect.Width;
			double height = rect.Height;

			// When the window already has the video's aspect ratio, the client rectangle is used
			// as it is and the offsets and grabber settings are left unchanged. The float casts
			// make ratios that differ only by tiny amounts count as equal.
			if (streamInfo != null && (float)width / streamInfo.Resolution.Width != (float)height / streamInfo.Resolution.Height)
			{
				double scale = 0;

				// The smaller of the two axis ratios is used, so the whole frame fits inside the
				// window. For example, an 800x600 window with 704x576 video gives min(1.136,
				// 1.042), so the scale is 1.042.
				if (height / streamInfo.Resolution.Height > width / streamInfo.Resolution.Width)
					scale = width / streamInfo.Resolution.Width;
				else
					scale = height / streamInfo.Resolution.Height;

				width = scale * streamInfo.Resolution.Width;
				height = scale * streamInfo.Resolution.Height;

				//отступы для центрирования изображения
				int offsetX = (int)Math.Round((rect.Width - width) / 2, 0);
				int offsetY = (int)Math.Round((rect.Height - height) / 2, 0);

				rect = new Rectangle(rect.Left + offsetX, rect.Top + offsetY, (int)Math.Round(width, 0), (int)Math.Round(height, 0));

				// When the centred picture is larger than the client area, the offset is negative;
				// its magnitude is stored as the part of the picture cut off on that side, and a
				// non-negative offset stores zero.
				pictureOffsetX = (uint)(offsetX < 0 ? -offsetX : 0);
				pictureOffsetY = (uint)(offsetY < 0 ? -offsetY : 0);

				if (pictureGrabber != null)
				{
					// Window pixels are divided by scale to give source pixels. For example, a
					// 9-pixel overhang at scale 1.5 gives a grabber offset of 6.
					pictureGrabber.OffsetX = (uint)Math.Round(pictureOffsetX / scale, 0);
					pictureGrabber.OffsetY = (uint)Math.Round(pictureOffsetY / scale, 0);
					// The font size is 14 at 1:1 and grows as the picture shrinks, so the text
					// keeps the same size on screen. For example, 480 source lines shown in 240
					// window lines gives 28.
					pictureGrabber.FileInfoFontSize = (int)(14f * streamInfo.Resolution.Height / rect.Height);
				}
			}

			videoWindow.SetWindowPosition(rect.Left, rect.Top, rect.Width, rect.Height);
		}

		///<summary>
		///запуск проигрывания графа
		///</summary>
		public override void Start()
		{
			// From the Stopped state playback always restarts at the start of the file, even if
			// the position was moved while stopped.
			if (CurGraphState == FilterState.Stopped && videoPosition != null)
			{
				double currentPosition = 0;
				int hr = videoPosition.get_CurrentPosition(out currentPosition);
				DsError.ThrowExceptionForHR(hr);
				
				if (currentPosition != 0)
				{
					//Позиционирование в начало файла
					hr = videoPosition.put_CurrentPosition(0);
					DsError.ThrowExceptionForHR(hr);
				}
			}

			base.Start();
		}

		///<summary>
		///пошаговое проигрывание
		///</summary>
		///<param name="stepNum">сколько кадров проиграть за 1 шаг</param>
		public void FrameStep(int stepNum)
		{
			// The graph is paused first, so stepping either way leaves the player paused.
			Pause();

			if (stepNum > 0 && frameStep != null)
			{
				bool supported = false;

				try
				{
					// CanStep failing only skips the step; it does not throw.
					int hr = frameStep.CanStep(stepNum, null);
					DsError.ThrowExceptionForHR(hr);
					supported = true;
				}
				catch
				{
				}

				if (supported)
				{
					int hr = frameStep.Step(stepNum, null);
					DsError.ThrowExceptionForHR(hr);
				}
			}
            else if (stepNum < 0 && basicVideo != null && videoPosition != null)
            {
                double avgTimePerFrame = 0;
                double currentPosition = 0;

                int hr = basicVideo.get_AvgTimePerFrame(out avgTimePerFrame);
                DsError.ThrowExceptionForHR(hr);

                hr = videoPosition.get_CurrentPosition(out currentPosition);
                DsError.ThrowExceptionForHR(hr);

                //максимально возможный шаг обратного просмотра
                double maxStep = avgTimePerFrame * stepNum;
                // When the step would go before zero, the position is left unchanged instead of
                // clamped to 0.
                if (currentPosition + maxStep >= 0)
                {
                    //Позиционирование назад на заданное число кадров
                    hr = videoPosition.put_CurrentPosition(currentPosition + maxStep);
                    DsError.ThrowExceptionForHR(hr);
                }
            }
		}

		/// <summary>
		/// Задает список файлов, которые будут проигрываться при достижения 
		/// конца текущей позиции воспроизведения
		/// </summary>
		/// <param name="fileNames">словарь 'файл' - 'Время записи'</param>
		public void SetPlaybackFileList(Hashtable fileNames)
		{
			PlaybackFileList pFileList = new PlaybackFileList(1);

			try
			{
				//напроизводим список в класс
				foreach (DateTime date in fileNames.Keys)
				{
					pFileList.AddFile(date, (string)fileNames[date]);
				}
			}
			catch (Exception ex)
			{
				throw new PlaybackFileListSetException(ex);
			}

			//и отправляем его в граф
			SetPlaybackFileList(pFileList);
		}
		///<summary>
		///задание списка проигрывания
		///</summary>
		public void SetPlaybackFileList(PlaybackFileList playbackFiles)
		{
			if (sourceSettings != null)
			{
				//перезаписываем список при условии что он был пустым
				if (this.playbackFiles.Count == 0)
				{
                    this.playbackFiles = playbackFiles;

					//подписка на события старта воспроизведения нового файла
					//и завершения воспроизведения файла
					if (this.playbackFiles.fileStartPlayCallback == null)
						this.playbackFiles.fileStartPlayCallback = new OnFileStartPlay(OnFileStartPlay);

					if (this.playbackFiles.fileEndPlayCallback == null)
						this.playbackFiles.fileEndPlayCallback = new OnFileEndPlay(OnFileEndPlay);

					//ссылка на закрепленый список
					IntPtr pinnedDataPtr = Marshal.AllocHGlobal(Marshal.SizeOf(this.playbackFiles));

					try
					{
						Marshal.StructureToPtr(this.playbackFiles, pinnedDataPtr, false);
						int hr = sourceSettings.SetPlayFiles(pinnedDataPtr);
						DsError.ThrowExceptionForHR(hr);
					}
					catch (Exception ex)
					{
						throw new PlaybackFileListToGraphSendException(ex);
					}
					finally
					{
						//освобождаем управляемое хранилище
						if (pinnedDataPtr != IntPtr.Zero)
							Marshal.FreeHGlobal(pinnedDataPtr);
					}
				}
			}
			else
			{
				throw new InterfaceNotSupportedException("IPeldatroFileSourceSettings");
			}
		}

		///<summary>
		///синхронизация чтения видео по клокинговой метке
		///</summary>
		public void SetPlayerClockingMark(DateTime clockingMark)
		{
			if (sourceSettings != null)
			{
				//создаем структуру
				ClockingMark cmark = new ClockingMark(clockingMark);

				//ссылка на закрепленый список
				IntPtr pinnedDataPtr = Marshal.AllocHGlobal(Marshal.SizeOf(cmark));

				try
				{
					Marshal.StructureToPtr(cmark, pinnedDataPtr, false);
					int hr = sourceSettings.SetClockingMark(pinnedDataPtr);
					DsError.ThrowExceptionForHR(hr);
				}
				catch (Exception ex)
				{
					throw new SynchronizationClockingMarkToGraphSendException(ex);
				}
				finally
				{
					//освобождаем управляемое хранилище
					if (pinnedDataPtr != IntPtr.Zero)
						Marshal.FreeHGlobal(pinnedDataPtr);
				}
			}
			else
			{
				throw new InterfaceNotSupportedException("IPeldatroFileSourceSettings");
			}
		}

		///<summary>
		///скорость просмотра
		///</summary>
		public void SetRate(double rate)
		{
			if (mediaSeeking != null)
			{
				int hr = mediaSeeking.SetRate(rate);
				DsError.ThrowExceptionForHR(hr);
			}
		}

		///<summary>
		///функция оповещения о начале проигрывания записи
		///</summary>
		///<param name="fileName">имя файла который начал воспроизводится</param>
		///<param name="timeTag">метка для идентификации файла</param>
		private void OnFileStartPlay(string fileName, DateTime timeTag)
		{
			this.fileName = fileName;
			// The duration is reset so that TotalTime reads it again for the newly started file.
			totalTime = 0;

			if (fileStartPlayHandlers != null)
				fileStartPlayHandlers(fileName, timeTag);

			if (pictureGrabber != null)
				pictureGrabber.PlayingFile = this.fileName;
		}

		///<summary>
		///событие наступает при старте проигрывания нового файла
		///</summary>
		public event FileStartPlayHandler FileStartPlayHandlers
		{
			[MethodImpl(MethodImplOptions.Synchronized)]
			add
			{
				// Removing the handler before adding it keeps a handler from being subscribed
				// twice.
				fileStartPlayHandlers -= value;
				fileStartPlayHandlers += value;
			}
			[MethodImpl(MethodImplOptions.Synchronized)]
			remove
			{
				fileStartPlayHandlers -= value;
			}
		}

		///<summary>
		///функция оповещения об окончании проигрывания записи
		///</summary>
		///<param name="fileName">имя файла который закончил воспроизводится</param>
		///<param name="timeTag">метка для идентификации файла</param>
		private void OnFileEndPlay(string fileName, DateTime timeTag)
		{
			if (fileEndPlayHandlers != null)
			fileEndPlayHandlers(fileName, timeTag);

            // The name is cleared only if the file that ended is still the current one. A start
            // notification for the next file that arrived first keeps its name.
            if (this.fileName == fileName)
                this.fileName = "";
		}

		///<summary>
		///событие наступает при окончании проигрывания файла
		///</summary>
		public event FileEndPlayHandler FileEndPlayHandlers
		{
			[MethodImpl(MethodImplOptions.Synchronized)]
			add
			{
				fileEndPlayHandlers -= value;
				fileEndPlayHandlers += value;
			}

			[MethodImpl(MethodImplOptions.Synchronized)]
			remove
			{
				fileEndPlayHandlers -= value;
			}
		}

		///<summary>
		///освобождение занимаемой фильтрами памяти
		///</summary>
		protected override void ClearAll()
		{
			// The extra interfaces are released before base.ClearAll, which owns the graph they
			// came from.
			if (videoPosition != null)
			{
				if (Marshal.IsComObject(videoPosition))
					Marshal.ReleaseComObject(videoPosition);
				videoPosition = null;
			}

			if (frameStep != null)
			{
				if (Marshal.IsComObject(frameStep))
					Marshal.ReleaseComObject(frameStep);
				frameStep = null;
			}

			if (basicVideo != null)
			{
				if (Marshal.IsComObject(basicVideo))
					Marshal.ReleaseComObject(basicVideo);
				basicVideo = null;
			}

			if (mediaSeeking != null)
			{
				if (Marshal.IsComObject(mediaSeeking))
					Marshal.ReleaseComObject(mediaSeeking);
				mediaSeeking = null;
			}

			if (pictureGrabber != null)
			{
				// The grabber filter's COM reference is released here, apart from Dispose on the
				// wrapper.
				if (pictureGrabber.grabberFilter != null)
				{
					if (Marshal.IsComObject(pictureGrabber.grabberFilter))
						Marshal.ReleaseComObject(pictureGrabber.grabberFilter);
					pictureGrabber.grabberFilter = null;
				}
				pictureGrabber.Dispose();
				pictureGrabber = null;
			}

			if (sourceSettings != null)
			{
				if (Marshal.IsComObject(sourceSettings))
					Marshal.ReleaseComObject(sourceSettings);
				sourceSettings = null;
			}

			// The cached duration is reset so that a graph built later does not report the old
			// file's length.
			totalTime = 0;

			base.ClearAll();
		}
	}
}
