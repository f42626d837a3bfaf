/*
 * Keeps the video panels on a host panel as a pool of player controllers, lays them out in a
 * square grid, and binds devices with their playback file lists to free controllers. Play, pause,
 * stop and clock changes reach every attached controller through pool-level events. A
 * camera-to-panel binding table is loaded once from a local database by the static constructor,
 * and CreatePlayers uses it so a camera returns to its remembered panel. Dragging one panel onto
 * another swaps them and saves the new binding. Bulk operations share one AutoResetEvent gate:
 * each sets isCurOperationBreak so a running loop stops, waits up to one second for the gate,
 * clears the flag and releases the gate in finally.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using System.Data;
using System.Drawing;
using System.Runtime.CompilerServices;
using System.Windows.Forms;
using System.Threading;

using Peldatro.DirectShowFilterInterfaces;

using DBManager;
using Microsoft.ApplicationBlocks.ExceptionManagement;
using System.IO;
using VideoSource;
using VisualComponents;

namespace Peldatro.FilePlayer
{
	/// <summary>
	/// Пул контроллеров с воспроизводяимым контентом видео
	/// </summary>
	public class FilePlayerControllerPool: IDisposable
	{
		// Информация о соединенных камерах
		private static readonly string dataBasePath = Path.GetFullPath(Application.StartupPath) + @"\DB\" + Path.GetFileNameWithoutExtension(Application.ExecutablePath) + ".fdb";

        // Контролирует полное выполнение операции процесса
        private bool isCurOperationBreak = false;

        /// <summary>
        /// Пул контроллеров опрашиваемых источников видео
        /// </summary>
        private List<FilePlayerControllerNT> pool = new List<FilePlayerControllerNT>();

        /// <summary>
        /// Name of the binding table, used by the static loader, by CreatePlayers and by
        /// SaveCameraVideoPanelAttachment.
        /// </summary>
        private static readonly string cameraVideoPanelAttachmentTableName = "CameraVideoPanelAttachment";
		/// <summary>
		/// Used both to create the table, with ID rewritten as a NOT NULL primary key, and to check
		/// the structure of an existing table.
		/// </summary>
		private static readonly string fieldsList = "ID Integer, VideoPanelName VarChar(32), CameraName VarChar(100)";
		/// <summary>
		/// Shared by all pool instances. It stays null when the table did not exist at startup, and
		/// it is reloaded after every save.
		/// </summary>
		private static DataSet cameraVideoPanelAttachment = null;

		/// <summary>
		/// Host whose direct child VideoPanel controls become pool members; its width and height
		/// set the grid cell size.
		/// </summary>
		private Panel commonPanel;

		// Количество видимых панелей, которые размещаются на extControl
		private int visiblePanelNumber = 0; // Количество видимых панелей

		/// <summary>
		/// The controller chosen by a left click, or null. DisposeController clears it when that
		/// controller is disposed.
		/// </summary>
		private FilePlayerController selectedFilePlayerController;
		
		/// <summary>
		/// Records where and when the left button went down, so a move can be told apart from a
		/// click and can start a drag.
		/// </summary>
		private MouseDownContext mouseDownContext = new MouseDownContext(DateTime.Now);

		/// <summary>
		/// The child PictureBox named "movedPanelPicture". Its screen rectangle picks the drop
		/// target, and it is hidden after every mouse move.
		/// </summary>
		private PictureBox mouseMovePicture;
		/// <summary>
		/// Starts signaled. The drag handler returns early when it is not signaled and calls Set
		/// after each swap attempt.
		/// </summary>
		private ManualResetEvent panelMoverFree = new ManualResetEvent(true);

		/// <summary>
		/// Starts signaled and resets automatically, so only one waiting bulk operation gets
		/// through until finally calls Set.
		/// </summary>
		private AutoResetEvent poolFree = new AutoResetEvent(true);

		/// <summary>
		/// Applied to each newly attached controller, so late attachments match the rate last set
		/// by SetRatePlayers.
		/// </summary>
		private double curPlayRate = 1.0;

		/// <summary>
		/// Событие смены рамки у текущего подключения к источнику видеопотока
		/// </summary>
		event SelectedFilePlayControllerChangedHandler selectedFilePlayControllerChangedHandlers;
		/// <summary>
		/// The remove-then-add accessor keeps a handler from being subscribed twice. Synchronized
		/// makes add and remove lock on this instance.
		/// </summary>
		public event SelectedFilePlayControllerChangedHandler SelectedFilePlayControllerChangedHandlers
		{
			[MethodImpl(MethodImplOptions.Synchronized)]
				add { selectedFilePlayControllerChangedHandlers -= value; selectedFilePlayControllerChangedHandlers += value; }
			[MethodImpl(MethodImplOptions.Synchronized)]
				remove { selectedFilePlayControllerChangedHandlers -= value; }
		}

		/// <summary>
		/// Событие старта воспроизведения обрабатывается в компоненте, сопоставленном с ActiveX
		/// </summary>
		event SelectedControllerFileStartPlayHandler selectedControllerFileStartPlayHandlers;
		/// <summary>
		/// Raised from the file-start handler only when the controller that started the file is the
		/// selected one.
		/// </summary>
		public event SelectedControllerFileStartPlayHandler SelectedControllerFileStartPlayHandlers
		{
			[MethodImpl(MethodImplOptions.Synchronized)]
				add { selectedControllerFileStartPlayHandlers -= value; selectedControllerFileStartPlayHandlers += value; }
			[MethodImpl(MethodImplOptions.Synchronized)]
				remove { selectedControllerFileStartPlayHandlers -= value; }
		}

		/// <summary>
		/// Событие старта воспроизведения следующего файла
		/// </summary>
		event NextFileStartPlayHandler nextFileStartPlayHandlers;
		/// <summary>
		/// Raised for every controller that starts a file, selected or not.
		/// </summary>
		public event NextFileStartPlayHandler NextFileStartPlayHandlers
		{
			[MethodImpl(MethodImplOptions.Synchronized)]
				add { nextFileStartPlayHandlers -= value; nextFileStartPlayHandlers += value; }
			[MethodImpl(MethodImplOptions.Synchronized)]
				remove { nextFileStartPlayHandlers -= value; }
		}

		/// <summary>
		/// Обработчик событий перехода в полноэкранный режим
		/// </summary>
		private FullScreenSelectHandler fullScreenSelectHandlers;
		/// <summary>
		/// Raised by a double click on any panel, with the clicked controller as the argument.
		/// </summary>
		public event FullScreenSelectHandler FullScreenSelectHandlers
		{
			[MethodImpl(MethodImplOptions.Synchronized)]
				add { fullScreenSelectHandlers -= value; fullScreenSelectHandlers += value; }
			[MethodImpl(MethodImplOptions.Synchronized)]
				remove { fullScreenSelectHandlers -= value; }
		}

		/// <summary>
		/// Количество файлов, воспроизводимых в данный момент
		/// </summary>
		public int PlayingFileCount
		{
			// AttachDeviceToController subscribes each attached controller here, so StartPlayers,
			// PausedPlayers and StopPlayers reach every attached controller.
			get
			{
				// Counts only controllers that are occupied and playing at the same time; a free
				// controller is never counted.
				int playingFileCount = 0;
				foreach (FilePlayerController filePlayerController in pool)
				{
					if (filePlayerController.IsOccupied && filePlayerController.IsPlayingExecuted)
						playingFileCount++;
				}
				return playingFileCount;
			}
		}

		/// <summary>
		/// Количество видимых панелей
		/// </summary>
		public int VisiblePanelNumber
		{
			get { return visiblePanelNumber; }
		}

		/// <summary>
		/// Обработчик события смена статуса плеера
		/// </summary>
		private event PlayerStatusChangedHandler playerStatusChangedHandlers;
		/// <summary>
		/// AttachDeviceToController adds each attached controller's PlayerStatusChangedHandler
		/// here.
		/// </summary>
		public event PlayerStatusChangedHandler PlayerStatusChangedHandlers
		{
			[MethodImpl(MethodImplOptions.Synchronized)]
				add { playerStatusChangedHandlers -= value; playerStatusChangedHandlers += value; }
			[MethodImpl(MethodImplOptions.Synchronized)]
				remove { playerStatusChangedHandlers -= value; }
		}

		/// <summary>
		/// Обработчик события смена отметки времени
		/// </summary>
		private event PlayerClockingHandler playerClockingHandlers;
		/// <summary>
		/// SetPlayerClockingMark broadcasts through this event to every attached controller's
		/// playerClockingHandler.
		/// </summary>
		public event PlayerClockingHandler PlayerClockingHandlers
		{
			[MethodImpl(MethodImplOptions.Synchronized)]
            add { playerClockingHandlers -= value; playerClockingHandlers += value; }
			[MethodImpl(MethodImplOptions.Synchronized)]
            remove { playerClockingHandlers -= value; }
		}

		/// <summary>
		/// Загрузка сохраненных привязок камер к видеопанелям
		/// </summary>
		static FilePlayerControllerPool()
		{
			// Stays null if the constructor throws, so finally skips Dispose. Any exception
			// escapes the static constructor, and the runtime wraps it in
			// TypeInitializationException.
			DBManager.DBManager dBManager = null;
			try
			{
				dBManager = new DBManager.DBManager(dataBasePath);
				// When the table is missing, the DataSet stays null and CreatePlayers places every
				// device on the first free controller.
				if (dBManager.ExistsTable(cameraVideoPanelAttachmentTableName))
					cameraVideoPanelAttachment = dBManager.QuerryExecuteSellectWithConnect("select * from " + cameraVideoPanelAttachmentTableName, null);
			}
			finally
			{
				if (dBManager != null)
					dBManager.Dispose();
			}
		}

		/// <summary>
		/// Конструктор контроллера области воспроизведения пула видеоисточников
		/// </summary>
		/// <param name="commonPanel">объект panel для контролов VideoPanel</param>
		public FilePlayerControllerPool(Panel commonPanel)
		{
			// Only direct children of commonPanel are inspected; nested controls are not
			// collected.
			this.commonPanel = commonPanel;
			FilePlayerControllerNT filePlayerController;

			// Подписка каждого контрола VideoPanel дочернего в commonPanel на соответствующих обработчиков событий
			foreach (Control control in commonPanel.Controls)
			{
				if (control is VideoPanel)
				{
					// Each VideoPanel gets exactly one controller. The controller's mouse and
					// file-start events are routed to this pool's handlers.
					filePlayerController = new FilePlayerControllerNT((VideoPanel)control);
					filePlayerController.MouseClickHandlers += 
						new MouseClickHandler(filePlayerController_MouseClickHandler);
					filePlayerController.MouseDoubleClickHandlers += 
						new MouseDoubleClickHandler(filePlayerController_MouseDoubleClickHandler);
					filePlayerController.MouseDownHandlers += 
						new MouseDownHandler(filePlayerController_MouseDownHandlers);
					filePlayerController.MouseMoveHandlers += 
						new MouseMoveHandler(filePlayerController_MouseMoveHandlers);
					filePlayerController.ControllerFileStartPlayHandlers +=
						new ControllerFileStartPlayHandler(filePlayerController_ControllerFileStartPlayHandler);
					// Every pool controller starts synchronized, with audio enabled and without
					// cyclic playback.
					filePlayerController.isSynchronized = true;
					filePlayerController.isAudioDisabled = false;
					filePlayerController.isCyclical = false;
					// The pool order after sorting decides grid positions, which panels stay
					// visible and which free controller is handed out first.
					this.pool.Add(filePlayerController);
				}
				else if (control is PictureBox && control.Name == "movedPanelPicture")
					mouseMovePicture = (PictureBox)control;
			}
			// Пул контроллеров сортируется в поряке возрастания видеоконтролов
			this.pool.Sort(FilePlayerController.CompareFilePlayerControllerPanel);
		}

		/// <summary>
		/// Скрыть и показать VideoPanel соразмерно заданному числу, видимые VideoPanel выравниваются
		/// </summary>
		/// <param name="visiblePanelNumber">Количество видимых панелей</param>
		public void SetVisiblePanelNumber(int visiblePanelNumber)
		{
			// An unchanged count returns at once and leaves the layout as it is; because the field
			// starts at 0, a first call with 0 does nothing.
			if(this.visiblePanelNumber == visiblePanelNumber)
				return;
			this.visiblePanelNumber = visiblePanelNumber;
			// The grid side is the integer square root of the count: 4 gives 2, 9 gives 3.
			int quard = (int)Math.Sqrt(this.visiblePanelNumber);
			if (commonPanel != null)
			{
				int borderGapH = 1; // расстояние по горизонтали между двумя соседними видеопанелями
				int borderGapW = 1; // расстояние по вертикали между двумя соседними видеопанелями
				// One pixel of gap sits at each edge and between cells. For a width of 801 and a
				// side of 2, each cell is (801 - 3) / 2 = 399 wide.
				int filePlayerControllerWidth = ((int)commonPanel.Width - (quard + 1) * borderGapH) / quard; // ширина видимой панели
				int filePlayerControllerHeight = ((int)commonPanel.Height - (quard + 1) * borderGapW) / quard; // высота видимой панели
				bool videoPanelInFullScreen = false; // торет, если в контроллере имеется панель на весь диапазон
				// Сделать видимым весь диапазон областью VideoPanel
				if (visiblePanelNumber == 1)
				{
					// With a count of 1, only the selected controller is shown and sized to the
					// whole area; all others are hidden. If none is selected, the grid branch
					// below runs instead.
					foreach (FilePlayerControllerNT filePlayerController in  pool)
					{
						if(!filePlayerController.Selected)
							filePlayerController.Visible = false;
						else
						{
							filePlayerController.Size = new Size(filePlayerControllerWidth, filePlayerControllerHeight);
						
							filePlayerController.Location = new Point(borderGapH, borderGapW);
						
							filePlayerController.Visible = true;
							videoPanelInFullScreen = true;
						}
					}
				}
				// Grid mode also runs for a count of 1 when no controller is selected.
				if (!videoPanelInFullScreen)
				{
					// i is the 1-based slot in sorted pool order. Column = (i-1) mod side and row
					// = floor((i-1)/side); with side 2, slot 3 lands at column 0, row 1, i.e. x =
					// 1 and y = 1 + height + 1.
					int i = 1;
					// Задать размер и положение VideoPanel и сделать видимой только visiblePanelNumber VideoPanel	
					foreach(FilePlayerController filePlayerController in  pool)
					{
						// Controllers past the requested count are hidden but stay in the pool.
						if(i > this.visiblePanelNumber)
							filePlayerController.Visible = false;
						else
						{
							filePlayerController.Size = new Size(filePlayerControllerWidth, filePlayerControllerHeight);
							filePlayerController.Location = new Point(
								borderGapH + (i - 1 - (int)Math.Floor((decimal)(i - 1) / (decimal)quard) * quard) * (filePlayerControllerWidth + borderGapH),
								borderGapW + (int)Math.Floor((decimal)(i - 1) / (decimal)quard) * (filePlayerControllerHeight + borderGapW));
							filePlayerController.Visible = true;
						}						
						i++;
					}
				}
			}
		}

		public void CreatePlayers(Hashtable files, DateTime initTimePoint)
		{
			// Setting the flag first lets a bulk loop already running on another thread break
			// early and release the gate. The flag is cleared once this call holds the gate.
			isCurOperationBreak = true;
			if(!poolFree.WaitOne(1000, false))
				throw new TimeoutPreviousControllerPoolOperationWaitingException(Messages.CreatingPlayersOperation);
			isCurOperationBreak = false;

            // Devices without a usable remembered panel wait for a second pass, so remembered
            // panels are claimed before free ones are handed out.
            ArrayList bufferFiles = new ArrayList();
            try
			{
				FilePlayerControllerNT filePlayerController;
				foreach(string deviceName in files.Keys)
				{
					// Stops placing devices as soon as another bulk operation raises the flag.
					if (isCurOperationBreak)
						break;
					filePlayerController = null;
					if(cameraVideoPanelAttachment != null)
					{  // Определить видеоконтрол для подключения устройства по имени камеры
						// Looks up the camera's remembered panel by name, with quotes escaped for
						// the filter literal.
						DataRow[] rows = cameraVideoPanelAttachment.Tables[0].Select("CameraName='" + EscapeQuotes(deviceName) + "'");
						if (rows.Length > 0)
						{
							foreach (FilePlayerControllerNT filePlayerControllerNT in pool)
							{
								// Only the first matching row is used; its VideoPanelName is
								// compared with each controller's Name.
								if (filePlayerControllerNT.Name == (string)rows[0]["VideoPanelName"])
								{
									filePlayerController = filePlayerControllerNT;
									break;
								}
							}
						}
						// A remembered panel that is hidden in the current layout is not used; the
						// device falls back to the second pass.
						if (filePlayerController != null && !filePlayerController.Visible)
							filePlayerController = null;
                    }
                    if (filePlayerController == null)
                        bufferFiles.Add(deviceName);
                    else
                    {
                        // All devices are initialised at the same initTimePoint and given the
                        // current rate, so they start in step.
                        AttachDeviceToController(filePlayerController, deviceName, (PlaybackFileList)files[deviceName]);
                        filePlayerController.Init(initTimePoint);
                        filePlayerController.Rate = curPlayRate;
                    }
                }

				// Second pass: each deferred device takes the first free controller in pool order.
				foreach (string deviceName in bufferFiles)
				{
					if (isCurOperationBreak)
						break;
					// When the pool runs out of free controllers, the remaining devices are left
					// without a player.
					filePlayerController = GetUnattachedPlayerController();
					if(filePlayerController != null)
					{
						AttachDeviceToController(filePlayerController, deviceName, (PlaybackFileList)files[deviceName]);
						filePlayerController.Init(initTimePoint);
                        filePlayerController.Rate = curPlayRate;
                    }
				}
			}
			finally
			{
				poolFree.Set();
			}
		}

		/// <summary>
		/// This method does not take the poolFree gate. It returns true when the device already has
		/// a controller or a free one was attached.
		/// </summary>
		public bool CreatePlayer(string deviceName, PlaybackFileList files)
		{ // Просмотреть устройство, если есть подключенный для него контроллер, выход с кодом true
			// A device that is already attached is left as it is and reported as success.
			foreach (FilePlayerController filePlayerController in pool)
				if (filePlayerController.deviceName == deviceName)
					return true;

			// Если есть свободный контроллер, то подключить
			FilePlayerControllerNT filePlayerControllerCon = GetUnattachedPlayerController();
			if (filePlayerControllerCon != null)
				if (AttachDeviceToController(filePlayerControllerCon, deviceName, files))
				{
					// The start time comes from the first file in the device's list, not from a
					// shared time point.
					DateTime initTimePoint = DateTime.MinValue;
					files.GetFirstFile(out initTimePoint);
					filePlayerControllerCon.Init(initTimePoint);
                    filePlayerControllerCon.Rate = curPlayRate;
                    return true;
				}
			// Returned when no controller is free or when attaching fails.
			return false;
		}

		/// <summary>
		/// Раннее созданные плееры переводятся в состояние проигрывания
		/// </summary>
		public void StartPlayers()
		{
			isCurOperationBreak = true;
			if(!poolFree.WaitOne(1000, false))
				throw new TimeoutPreviousControllerPoolOperationWaitingException(Messages.StartPlayersOperation);
			isCurOperationBreak = false;

            try
			{
				// Playback starts only through the status event, so it reaches only controllers
				// that AttachDeviceToController subscribed.
				if(this.playerStatusChangedHandlers != null)
					this.playerStatusChangedHandlers(PlayerStatus.RUN);
			}
			finally
			{
				poolFree.Set();
			}
		}

		public void StartPlayer(string deviceName)
		{
			foreach (FilePlayerController filePlayerController in pool)
			{
				if (filePlayerController.deviceName == deviceName)
				{
                    // Calls the one controller's handler directly instead of the pool event. Only
                    // the first controller with that name is affected.
                    filePlayerController.PlayerStatusChangedHandler(PlayerStatus.RUN);
                    break;
                }
            }
        }

		/// <summary>
		/// Раннее созданные плееры переводятся в состояние паузы
		/// </summary>
		public void PausedPlayers()
		{
			isCurOperationBreak = true;
			if(!poolFree.WaitOne(1000, false))
				throw new TimeoutPreviousControllerPoolOperationWaitingException(Messages.PausePlayersOperation);
			isCurOperationBreak = false;

            try
			{
				if(this.playerStatusChangedHandlers != null)
					this.playerStatusChangedHandlers(PlayerStatus.PAUSED);
			}
			finally
			{
				poolFree.Set();
			}
		}

		/// <summary>
		/// Раннее созданные плееры советаются на positions кадров
		/// </summary>
		/// <param name="stepNum">количество кадров</param>
		public void FrameStepPlayers(int stepNum)
		{
			isCurOperationBreak = true;
			if(!poolFree.WaitOne(1000, false))
				throw new TimeoutPreviousControllerPoolOperationWaitingException(Messages.FrameStepPlayersOperation);
			isCurOperationBreak = false;

            try
			{
				foreach (FilePlayerController filePlayerController in pool)
				{
					if (isCurOperationBreak)
						break;
					// Controllers whose Graph is null are skipped; every other controller steps
					// stepNum frames.
					if(filePlayerController.Graph != null)
						filePlayerController.Graph.FrameStep(stepNum);
				}
			}
			finally
			{
				poolFree.Set();
			}
		}

		public void SetRatePlayers(double playRate)
		{
            // An unchanged rate returns before the gate, so no timeout exception can occur in that
            // case.
            if (this.curPlayRate == playRate)
                return;

            isCurOperationBreak = true;
			if(!poolFree.WaitOne(1000, false))
				throw new TimeoutPreviousControllerPoolOperationWaitingException(Messages.SetRatePlayersOperation);
			isCurOperationBreak = false;

            // Stored before the loop, so controllers attached later get the new rate even if this
            // loop breaks early.
            this.curPlayRate = playRate;

            try
			{
				foreach (FilePlayerControllerNT filePlayerController in pool)
				{
					if (isCurOperationBreak)
						break;
					filePlayerController.Rate = playRate;
				}
			}
			finally
			{
				poolFree.Set();
			}
		}

		/// <summary>
		/// Раннее созданные плееры переводятся в состояние остановки
		/// </summary>
		public void StopPlayers()
		{
			isCurOperationBreak = true;
			if(!poolFree.WaitOne(1000, false))
				throw new TimeoutPreviousControllerPoolOperationWaitingException(Messages.StopPlayersOperation);
			isCurOperationBreak = false;

            try
			{
				if(this.playerStatusChangedHandlers != null)
					this.playerStatusChangedHandlers(PlayerStatus.STOP);
			}
			finally
			{
				poolFree.Set();
			}
		}

		/// <summary>
		/// Удалить все плееры
		/// </summary>
		public void DeletePlayers()
		{
			isCurOperationBreak = true;
			if(!poolFree.WaitOne(1000, false))
				throw new TimeoutPreviousControllerPoolOperationWaitingException(Messages.DeletePlayersOperation);
			isCurOperationBreak = false;

            // Удалить все плееры
            try
			{
				foreach (FilePlayerController filePlayerController in pool)
				{
					// Only occupied controllers are disposed. This loop does not check the break
					// flag, so it always runs to the end.
					if (filePlayerController.IsOccupied)
						DisposeController(filePlayerController);
				}
			}
			finally
			{
				poolFree.Set();
			}
		}

		public void DeletePlayer(string deviceName)
		{
			// Not gated by poolFree; only the first controller with that device name is disposed.
			foreach (FilePlayerController filePlayerController in pool)
			{
				if (filePlayerController.deviceName == deviceName)
				{
					DisposeController(filePlayerController);
					break;
				}
			}
		}

		private void DisposeController(FilePlayerController controller)
		{
			// A selected controller is deselected first and the change event reports (old =
			// controller, new = null), so subscribers hear of it before the controller is
			// disposed.
			if(controller.Selected)
			{	// Если controller сфокусированный, то сфокусируем другой FilePlayerController
				controller.Selected = false;
				if(selectedFilePlayControllerChangedHandlers != null)
					selectedFilePlayControllerChangedHandlers(controller, null);
				selectedFilePlayerController = null;
			}
			controller.Dispose();
		}

		/// <summary>
		/// Отдельно создать и подключить устройство видеоконтроллера ранее созданному контроллеру
		/// </summary>
		/// <param name="controller"></param>
		/// <param name="deviceName"></param>
		/// <returns></returns>
		private bool AttachDeviceToController(FilePlayerController controller, string deviceName, PlaybackFileList files)
		{
			try
			{
				// Any exception while binding files, name or events is published and turned into a
				// false result.
				controller.PlaybackFiles = files;
				controller.deviceName = deviceName;

                // The remove-then-add accessors mean that attaching the same controller again does
                // not subscribe it twice.
                this.PlayerStatusChangedHandlers += controller.PlayerStatusChangedHandler;
				this.PlayerClockingHandlers += controller.playerClockingHandler;

                return true;
			}
			catch (Exception exc)
			{
				ExceptionManager.Publish(new AttachDeviceToControllerException(deviceName, exc));
				return false;
			}
		}

		public void SetPlayerClockingMark(DateTime clockingMark)
		{
			isCurOperationBreak = true;
			if(!poolFree.WaitOne(1000, false))
				throw new TimeoutPreviousControllerPoolOperationWaitingException(Messages.SetClockingMarkPlayerOperation);
			isCurOperationBreak = false;

            try
			{
				// Sends the clock mark to every attached controller at once.
				if(this.playerClockingHandlers != null)
					this.playerClockingHandlers(clockingMark);
			}
			finally
			{
				poolFree.Set();
			}
		}
		
		/// <summary>
		/// Взять свободный контроллер из пула
		/// </summary>
		/// <returns></returns>
		private FilePlayerControllerNT GetUnattachedPlayerController()
		{
			// The first free controller in sorted pool order, which is also grid order, is
			// returned; null means the pool is full.
			foreach (FilePlayerControllerNT vsc in this.pool)
			{
				if (!vsc.IsOccupied)
					return vsc;
			}
			return null;
		}

		/// <summary>
		/// Экранирование кавычек в строковом литерале запроса
		/// </summary>
		private static string EscapeQuotes(string value)
		{
			// Doubles single quotes so a name can sit inside a quoted SQL or filter literal: it's
			// becomes it''s. Null passes through unchanged.
			return value == null ? value : value.Replace("'", "''");
		}

		private void SaveCameraVideoPanelAttachment(FilePlayerController controller)
		{
			// Nothing is saved when either the panel name or the device name is empty.
			if(controller.Name.Length == 0 || controller.deviceName.Length == 0)
				return;
			// CreateDB is called for the database path on every save, before connecting.
			DBManager.DBManager.CreateDB(dataBasePath, "");

			DBManager.DBManager dBManager = new DBManager.DBManager();
			try
			{
				dBManager.Connect(dataBasePath);

				bool existCameraVideoPanelAttachmentTable = dBManager.ExistsTable(cameraVideoPanelAttachmentTableName);
				if (!existCameraVideoPanelAttachmentTable)
				{
					// First save only: a Firebird generator is created and reset, and the work is
					// committed only when both statements return 0.
					dBManager.TransactBegin();
                    if (dBManager.QuerryExecuteVoid("CREATE GENERATOR GEN_CAMERA", null) == 0)
                        if (dBManager.QuerryExecuteVoid("SET GENERATOR GEN_CAMERA TO 0", null) == 0)
                            dBManager.TransactCommit();
					
					dBManager.TransactBegin();
					// The table is created with ID promoted to a primary key that the generator
					// fills.
					if(dBManager.QuerryExecuteVoid("create table " + cameraVideoPanelAttachmentTableName + " (" + fieldsList.Replace("ID Integer", "ID INTEGER NOT NULL PRIMARY KEY") + ")", null) == 0)
						dBManager.TransactCommit();
				}
				else
					dBManager.CheckTableStructure(cameraVideoPanelAttachmentTableName, fieldsList);
				
				// Deleting rows that match either the panel or the camera keeps each panel and
				// each camera in at most one row. The new pair is then inserted in the same
				// transaction.
				dBManager.TransactBegin();
				if(existCameraVideoPanelAttachmentTable)
					dBManager.QuerryExecuteVoid("delete from " + cameraVideoPanelAttachmentTableName + " where VideoPanelName='" + EscapeQuotes(controller.Name) + "' or CameraName='" +  EscapeQuotes(controller.deviceName) + "'", null);
				dBManager.QuerryExecuteVoid("insert into " + cameraVideoPanelAttachmentTableName + " (ID, VideoPanelName, CameraName) values(GEN_ID(GEN_CAMERA,1),'" + EscapeQuotes(controller.Name) + "','" +  EscapeQuotes(controller.deviceName) + "')", null);
				dBManager.TransactCommit();
				
				// Reloads the whole table into the shared DataSet, so the next CreatePlayers sees
				// the new binding.
				cameraVideoPanelAttachment = dBManager.QuerryExecuteSellectWithConnect("select * from " + cameraVideoPanelAttachmentTableName, null);

			}
			finally
			{
				dBManager.Dispose();
			}
		}

		/// <summary>
		/// Событие начала воспроизведении видеофайла
		/// </summary>
		/// <param name="sender">FilePlayerController запустивший воспроизведение</param>
		/// <param name="fileName">Имя файла</param>
		/// <param name="timeTag">Метка времени файла</param>
		private void filePlayerController_ControllerFileStartPlayHandler(FilePlayerController sender, string fileName, DateTime timeTag)
		{
			try
			{
				// The selected-file event fires only for the selected controller. The next-file
				// event fires for every sender, after it.
				if (sender.Selected && this.selectedControllerFileStartPlayHandlers != null)
				{
					this.selectedControllerFileStartPlayHandlers(fileName, timeTag); // код контроллироует обработка события и при этом вызывается playerClockingHandler
				}

				// Событие старта воспроизведения следующего файла
				if(this.nextFileStartPlayHandlers != null)
					this.nextFileStartPlayHandlers(sender, fileName, timeTag);
			}
			catch(Exception exc)
			{
				// Any handler failure is rethrown wrapped with the file name.
				throw new FileStartProcessingException(fileName, exc);
			}
		}

		/// <summary>
		/// A struct held in a field, so the handlers change it in place through mouseDownContext.
		/// </summary>
		private struct MouseDownContext
		{
			public Rectangle dragBox;
			public DateTime timePoint;

			public MouseDownContext(DateTime timePoint)
			{
				this.timePoint = timePoint;
				dragBox = Rectangle.Empty;
			}
		}

		/// <summary>
		/// Событие mouseDownHandlers для FilePlayerController
		/// </summary>
		/// <param name="sender"></param>
		/// <param name="e"></param>
		private void filePlayerController_MouseDownHandlers(FilePlayerController sender, MouseEventArgs e)
		{
			// Tests the left-button bit, so a press that includes the left button still counts.
			if((e.Button & MouseButtons.Left) == MouseButtons.Left)
			{
				// Remember the point where the mouse down occurred. 
				// The DragSize indicates the size that the mouse can move before a drag event should be started.                
				Size dragSize = SystemInformation.DragSize;

				// Create a rectangle using the DragSize, with the mouse position being
				// at the center of the rectangle.
                mouseDownContext.dragBox = new Rectangle(new Point(e.X - (dragSize.Width / 2), e.Y - (dragSize.Height / 2)), dragSize);
				// The press time starts the 500 ms window that the move handler allows for
				// starting a drag.
				mouseDownContext.timePoint = DateTime.Now;
			}
			else
				// Reset the rectangle if the mouse is not over it.
				mouseDownContext.dragBox = Rectangle.Empty;
		}

		/// <summary>
		/// Событие mouseMoveHandler для FilePlayerController
		/// </summary>
		/// <param name="sender"></param>
		/// <param name="e"></param>
		private void filePlayerController_MouseMoveHandlers(FilePlayerController sender, MouseEventArgs e)
		{
			// A drag needs the left button held, an occupied controller with a panel, a recorded
			// press, and a pointer that has left the drag box around the press point.
			if((e.Button & MouseButtons.Left) == MouseButtons.Left && sender.Panel != null &&
				sender.IsOccupied &&
				mouseDownContext.dragBox != Rectangle.Empty && 
				!mouseDownContext.dragBox.Contains(e.X,  e.Y)) 
			{
				// Movement more than 500 ms after the press starts no drag; it only clears the
				// drag box below.
				if((DateTime.Now - mouseDownContext.timePoint).TotalMilliseconds < 500)
					if(sender.Panel.DoDragDrop(sender, DragDropEffects.Move) == DragDropEffects.Move)
					{
						if(mouseMovePicture != null)
						{
							// Checked without waiting; when the event is not signaled the handler
							// returns at once.
							if(!panelMoverFree.WaitOne(0, false))
								return;
							try
							{
								FilePlayerController filePlayerControllerTarget = null;
								// определить VideoPanel в котором мышь
								Rectangle mouseMovePictureScreen = mouseMovePicture.RectangleToScreen(mouseMovePicture.ClientRectangle); 
								Rectangle filePlayerControllerTargetScreen;
								Rectangle part;
								int wabsMax = 0;
								int wabs;
								foreach (FilePlayerController filePlayerControllerLoop in pool)
								{
									if(filePlayerControllerLoop.Visible)
									{
										filePlayerControllerTargetScreen = 
											filePlayerControllerLoop.Panel.RectangleToScreen(filePlayerControllerLoop.Panel.ClientRectangle);
										part = Rectangle.Intersect(mouseMovePictureScreen, filePlayerControllerTargetScreen);
										// Area of the overlap; a rectangle that does not intersect
										// gives 0 and can never win. For overlaps of 30x20 = 600
										// and 10x10 = 100, the first wins, and on a tie the
										// earlier controller stays.
										wabs = part.Width * part.Height;
										
										if(wabs > wabsMax)
										{
											filePlayerControllerTarget = filePlayerControllerLoop;
											wabsMax = wabs;
										}
									}
								}

								// No swap when there is no target or the panel was dropped on
								// itself.
								if(filePlayerControllerTarget != null && filePlayerControllerTarget != sender)
								{
									// Поменяять местам координаты VideoPanel
									Point tempLoc = sender.Location;
									// Locations and names are exchanged together, so each name
									// stays with its screen slot.
									string tempSenderName = sender.Name;
									string tempFilePlayerController = filePlayerControllerTarget.Name;
									sender.Location = filePlayerControllerTarget.Location;
									filePlayerControllerTarget.Location = tempLoc;
						
									// Поменяять местам информация о подключения источника видеоданных и проигрывателей	
									filePlayerControllerTarget.Name += filePlayerControllerTarget.Name;
									sender.Name = tempFilePlayerController;
									filePlayerControllerTarget.Name = tempSenderName;

									// Only the sender is saved. The target's old row named this
									// slot, so the delete inside SaveCameraVideoPanelAttachment
									// removes it.
									SaveCameraVideoPanelAttachment(sender);

									// Пул контроллеров сортируется в поряке возрастания видеоконтролов
									this.pool.Sort(FilePlayerController.CompareFilePlayerControllerPanel);
								}
							}
							finally
							{
								panelMoverFree.Set();
							}
						}
					}
				// Clearing the drag box after any attempt means one press starts at most one drag.
				mouseDownContext.dragBox = Rectangle.Empty;
			}
			// The moving picture is hidden after every move, whether or not a drag happened.
			if(mouseMovePicture != null)
				mouseMovePicture.Visible = false;
		}

		/// <summary>
		/// Событие mouseClickHandler для FilePlayerController
		/// </summary>
		/// <param name="sender"></param>
		/// <param name="e"></param>
		private void filePlayerController_MouseClickHandler(FilePlayerController sender, MouseEventArgs e)
		{
			// Only a pure left click changes the selection. Clicking the already selected
			// controller does nothing.
			if(e.Button == MouseButtons.Left)
			{
				if(selectedFilePlayerController == null || sender != selectedFilePlayerController)
				{
					// The change event receives the previous selection, which may be null, and the
					// new one.
					if(sender.deviceName.Length > 0)
					{ // если VideoPanel не имеет видеопоток, то VideoPanel не может стать сфокусированным
						FilePlayerController oldValue = selectedFilePlayerController;
						if (selectedFilePlayerController != null)
							selectedFilePlayerController.Selected = false; // снимает фокуса с предыдущего FilePlayerController
						selectedFilePlayerController = sender; // FilePlayerController становится сфокусированным 
						selectedFilePlayerController.Selected = true; // делает VideoPanel сфокусированным 
						if(selectedFilePlayControllerChangedHandlers != null)
							selectedFilePlayControllerChangedHandlers(oldValue, selectedFilePlayerController);
					}
				}
				// Clearing the drag box keeps the moves that follow a click from starting a drag.
				mouseDownContext.dragBox = Rectangle.Empty;
			}
		}

		/// <summary>
		/// Событие mouseDoubleClickHandler для FilePlayerController
		/// </summary>
		/// <param name="sender"></param>
		/// <param name="e"></param>
		private void filePlayerController_MouseDoubleClickHandler(FilePlayerController sender, MouseEventArgs e)
		{
			// The clicked controller is passed to subscribers. The drag box is cleared for the
			// same reason as after a single click.
			if(fullScreenSelectHandlers != null)
				this.fullScreenSelectHandlers(sender);
			mouseDownContext.dragBox = Rectangle.Empty;
		}

		/// <summary>
		/// Освобождение ресурсов компонета
		/// </summary>
		public void Dispose()
		{
			// Disposes every controller, free or occupied, without raising the selection-change
			// event that DisposeController raises.
			foreach (FilePlayerController filePlayerController in pool)
				filePlayerController.Dispose();
		}
	}
}
