/*
 * Plays recorded video files picked from a folder tree laid out as root\yyyy-MM-dd\camera\channel,
 * keeping only files whose creation time of day falls inside a begin–end window. Root folders come
 * from application settings, and LoadCameraList merges same-named camera folders from every root.
 * Selecting a camera fills the channel list, and selecting a channel fills the file list through
 * LoadFileList. Playback alternates two FileVideoGraph instances over two video panels: when a
 * clip completes, nextVideoGraph is built on the free panel and timerNextGraphStart swaps it in
 * once curVideoGraph reports STOPPED. PlayFile is a second entry point that shows the form modally
 * on a fixed file list and sets isLoadComplete so that no folder scanning happens. Hot keys arrive
 * through MessageFilter and are handled only while this form is the foreground window.
 */
using System;
using System.IO;
using System.Text;
using System.Threading;
using System.Collections;
using System.Collections.Generic;
using System.ComponentModel;
using System.Drawing;
using System.Windows.Forms;
using System.Data;
using Microsoft.ApplicationBlocks.ExceptionManagement;
using Peldatro.DirectShow;
using Peldatro.ApplicationEnviroment;
using VideoSource;
using VisualComponents;
using XCtrls;


namespace Peldatro.FilePlayer
{
	/// <summary>
	/// Реализует воспроизведение видео из файла.
	/// </summary>
	public class PlayerForm : Form
	{
		/// <summary>
		/// Устанавливает режим инициализации списка камер и файлов.
		/// </summary>
		private bool isInitMode;
		/// <summary>
		/// Определяет, что инициализация была завершена.
		/// Значение присваивается в методе PlayFile в случае, когда был
		/// передан только список файлов.
		/// В этом случае не следует производить операции инициализации
		/// списка камер, т.к.ве они были взяты из файлов и кроме того
		/// не происходит перехода из PlayerForm_Load.
		/// </summary>
		private bool isLoadComplete;
		/// <summary>
		/// Граф для воспроизведения видео из файлов.
		/// </summary>
		private FileVideoGraph curVideoGraph;
		/// <summary>
		/// Файл, в данный момент воспроизводимый графом curVideoGraph.
		/// </summary>
		private ListViewItem curPlayingFile;
		/// <summary>
		/// Устанавливает, что процесс изменения трек-бара ползунка активности вызван
		/// таймером.
		/// </summary>
		private bool isTmrPlay;
		/// <summary>
		/// Граф для воспроизведения следующего по времени файла.
		/// </summary>
		private FileVideoGraph nextVideoGraph;
		/// <summary>
		/// Файл, воспроизводимый графом nextVideoGraph.
		/// </summary>
		private ListViewItem nextPlayingFile;
		/// <summary>
		/// Инициализирует граф для воспроизведения следующего файла.
		/// </summary>
		private InitNextGraphDelegate initNextGraph;
		/// <summary>
		/// Вызывается при возникновении события FileStartPlayHandlers графа curVideoGraph.
		/// </summary>
		private OnFileStartPlayDelegate onFileStartPlay;
		/// <summary>
		/// Последняя обработанная горячая клавиша.
		/// </summary>
		private ShorticutKeys lastKey;

		private System.ComponentModel.IContainer components;
		private VideoPanel videoPanelA;
		private BitmapButton btnBackwardFrame;
		private BitmapButton btnForwardFrame;
		private BitmapButton btnExit;
		private BitmapButton btnStart;
		private BitmapButton btnPause;
		private TrackBar trckBar;
		private Label lblCurrentTime;
		private Label lblTotalTime;
		private TextBox txtBoxPath;
		private Button btnRootFolderList;
		private DateTimePicker dateTimePicker;
		private ComboBox cmbCamera;
		private ComboBox cmbChannel;
		private ListView listViewFiles;
		private ColumnHeader colName;
		/// <summary>
		/// Ticks every 50 ms (Interval set in InitializeComponent) and moves trckBar and
		/// lblCurrentTime with the position of curVideoGraph; Start starts it, and Pause and Stop
		/// stop it.
		/// </summary>
		private System.Windows.Forms.Timer timerPlay;
		private Button btnRefresh;
		/// <summary>
		/// Enabled by InitNextGraph; its Tick handler polls until curVideoGraph is STOPPED, then
		/// disables itself and swaps in nextVideoGraph.
		/// </summary>
		private System.Windows.Forms.Timer timerNextGraphStart;
		/// <summary>
		/// videoPanelA and videoPanelB take turns: the next graph renders on whichever panel the
		/// current graph is not using, and the swap brings it to the front.
		/// </summary>
		private VideoPanel videoPanelB;
		private BitmapButton btnStop;
		private BitmapButton btnPlayRate4;
		private BitmapButton btnPlayRate2;
		private BitmapButton btnPlayRate1;
		private ToolTip generalToolTip;
		private TrackBar trkBarVolume;
		private Label label1;
		/// <summary>
		/// Holds a single table "RootFolders" with one column "folder", one row per root path;
		/// RootFolderListShow replaces the whole DataSet with the edited copy.
		/// </summary>
		private DataSet rootFolderDataSet;
		private DataTable rootFolders;
		private DataColumn dataColumn1;
		private DateTimePicker begTimePicker;
		private Label label2;
		private Label label3;
		private DateTimePicker endTimePicker;
		private ContextMenuStrip panelContextMenu;
		private ToolStripMenuItem captureMenuItem;
		private ContextMenuStrip fileListContextMenu;
		private ToolStripMenuItem cyclePlayMenuItem;
		private ToolStripMenuItem refreshMenuItem;
		private ToolStripMenuItem playMenuItem;

		/// <summary>
		/// Свойство VideoPanel, которое в данный момент не используется графом curVideoGraph.
		/// </summary>
		protected VideoPanel FreePanel
		{
			// With no current graph, panel A counts as free; otherwise it is whichever panel's
			// handle differs from curVideoGraph.Handle, so a graph built while another plays lands
			// on the other panel.
			get{return (curVideoGraph == null ? videoPanelA :
				   (curVideoGraph.Handle == videoPanelA.Handle ? videoPanelB : videoPanelA));}
		}
		/// <summary>
		/// Свойство VideoPanel, которое в данный момент используется графом curVideoGraph.
		/// </summary>
		protected VideoPanel UsedPanel
		{
			// Returns null when nothing is playing; any graph handle other than panel A's is
			// treated as panel B.
			get{return (curVideoGraph == null ? null :
				   (curVideoGraph.Handle == videoPanelA.Handle ? videoPanelA : videoPanelB));}
		}

        /// <summary>
        /// Builds root\date\camera\channel\ from the current selections, e.g. "D:\Video" with
        /// camera Cam1 and channel 2 gives "D:\Video\&lt;yyyy-MM-dd&gt;\Cam1\2\".
        /// </summary>
        protected string FilePrefix
		{
			get
            {
                string basePath = txtBoxPath.Text;
                // A blank root gives an empty prefix before the combo selections are touched, so
                // empty combos do not matter in that case.
                if (basePath.Trim().Length==0)
                    return "";

                // A trailing backslash is added only when missing, so "D:\Video" and "D:\Video\"
                // produce the same prefix.
                if (basePath.Substring(basePath.Length-1,1)!="\\")
                    basePath+="\\";
                return basePath+dateTimePicker.Value.ToString("yyyy-MM-dd")+"\\"+
                    cmbCamera.SelectedItem.ToString()+"\\"+
                    cmbChannel.SelectedItem.ToString()+"\\";
			}
		}
		/// <summary>
		/// Текущий (установленный пользователем) коэффициент скорости воспроизведения видео.
		/// </summary>
		private double currentRate = 1.0;
		/// <summary>
		/// Текущее (установленное пользователем) значение громкости аудиопотока.
		/// </summary>
		private int curVolume = int.MinValue;
		/// <summary>
		/// Имя файла для циклического воспроизведения, когда значеие не равно пустой строке.
		/// </summary>
		private string cyclePlayFileName = "";
		/// <summary>
		/// Событие для остановки увеличения или уменьшения уровня громкости.
		/// </summary>
		private ManualResetEvent volumeChangedStop = new ManualResetEvent(false);
		/// <summary>
		/// Событие для остановки покадрового воспроизведения.
		/// </summary>
		private ManualResetEvent frameStepGoStop = new ManualResetEvent(false);
		/// <summary>
		/// Через заданное время 500мс отменяет блокировку потока после каждого перехода
		/// на одну клавишу при увеличении и уменьшении уровня громкости.
		/// </summary>
		private AutoResetEvent volumeChangeBlock = new AutoResetEvent(false);

		/// <summary>
		/// Конструктор класса.
		/// </summary>
		public PlayerForm()
		{
			//
			// Required for Windows Form Designer support
			//
			InitializeComponent();

			this.Text = string.Format(this.Text, OEMResources.Items.TradeMark);
			Icon = OEMResources.Items.FormIcon;
			Icon = OEMResources.Items.FormIcon;
			Text = OEMResources.Items.TradeMark;

			// Graph callbacks reach the UI thread through Invoke with these two delegates, which
			// are built once here.
			initNextGraph = new InitNextGraphDelegate(InitNextGraph);
			onFileStartPlay = new OnFileStartPlayDelegate(OnFileStartPlay);
		}

		/// <summary>
		/// Загружает данные о камерах из конфигурационного файла и отображает список камер.
		/// </summary>
		private void PlayerForm_Load(object sender, EventArgs e)
		{
			try
			{
				// While isInitMode is true, dateTimePicker_ValueChanged ignores the programmatic
				// date change below and does not rebuild the camera list twice.
				isInitMode = true;

				Text = Messages.PlayerFormTitle;
				videoPanelA.BringToFront();
				// When PlayFile has already filled the controls, the settings and the root folders
				// are not loaded, so its fixed file list is not overwritten.
				if (!isLoadComplete)
				{
					dateTimePicker.Value = DateTime.Now;
				
					// The defaults cover the whole current day, 00:00:00 to 23:59:59;
					// ReadAppSettings replaces them through the ref Hashtable with stored values
					// where they exist.
					Hashtable settings = new Hashtable();
					settings.Add("begTime", DateTime.Now.Date.ToString());
					settings.Add("endTime", DateTime.Now.Date.AddDays(1).AddSeconds(-1).ToString());
					ApplicationEnviroment.ApplicationEnviroment.ReadAppSettings(ref settings);
					// Only the time of day of the stored value is kept and attached to today's
					// date, so a stored date part has no effect on filtering.
					begTimePicker.Value = DateTime.Now.Date.Add(Convert.ToDateTime((string)settings["begTime"]).TimeOfDay);
					endTimePicker.Value = DateTime.Now.Date.Add(Convert.ToDateTime((string)settings["endTime"]).TimeOfDay);

					string path = "";
                    string pathItem;
                    int paramNum = 0;
					// Root folders are stored under the keys txtBoxPath, txtBoxPath1, txtBoxPath2
					// and so on; the loop stops at the first missing key and skips blank ones.
					// Example: "A", "", "B" yields rows A and B and the text "A,B".
					object pathParam = ApplicationEnviroment.ApplicationEnviroment.ReadAppSettings("txtBoxPath");
					while (pathParam != null)
					{
						pathItem = (string)pathParam;
                        if (pathItem.Trim().Length>0)
                        {
                            rootFolderDataSet.Tables["RootFolders"].Rows.Add(new object[] { pathItem });
                            path += (path == "" ? "" : ",") + pathItem;
                        }
						pathParam = ApplicationEnviroment.ApplicationEnviroment.ReadAppSettings("txtBoxPath" + (++paramNum));
					}
					// Assigning the text fires txtBoxPath_TextChanged, which builds the camera
					// list from the rows just added because isLoadComplete is still false.
					if (path!="")
                        txtBoxPath.Text = path;

					fileListContextMenu.Items["refreshMenuItem"].Enabled = true;
				}
				// The subscription is removed again in PlayerForm_FormClosing and in Dispose.
				MessageFilter.ShorticutPressedEvent += new ShorticutPressed(MessageFilter_ShorticutPressedEvent);

				isInitMode = false;
			}
			catch (Exception ex)
			{
				ExceptionManager.Publish(ex);
			}
		}

		private void PlayerForm_FormClosing(object sender, FormClosingEventArgs e)
		{
			// Answering No cancels the close and leaves both graphs running untouched.
			if (MessageBox.Show(Messages.ExitConfirm, Messages.Warning, MessageBoxButtons.YesNo, MessageBoxIcon.Warning) == DialogResult.No)
			{
				e.Cancel = true;
				return;
			}
			if (curVideoGraph!=null)
				curVideoGraph.Dispose();
			if (nextVideoGraph != null)
				nextVideoGraph.Dispose();

			MessageFilter.ShorticutPressedEvent -= new ShorticutPressed(MessageFilter_ShorticutPressedEvent);
		}

		/// <summary>
		/// Returns true when the key was consumed and false to let it go on to normal processing.
		/// </summary>
		private bool MessageFilter_ShorticutPressedEvent(ShorticutKeys hotKey)
		{
			// Keys pressed while another window is in front are left alone, so several forms can
			// share the same MessageFilter event.
			if (VideoSource.ToolsClass.GetForegroundWindow() != this.Handle)
				return false;
			// Remembered so the combo SelectedIndexChanged handlers can tell a list-opening key
			// from a real selection change.
			lastKey = hotKey;
			try
			{
				switch (hotKey)
				{
					case ShorticutKeys.FilePlayer_RootFolder:
						if (btnRootFolderList.Enabled)
							RootFolderListShow();
						return true;
					case ShorticutKeys.FilePlayer_Date:
						if (dateTimePicker.Enabled)
							dateTimePicker.Select();
						return true;
					case ShorticutKeys.FilePlayer_TimeIntBegin:
						if (begTimePicker.Enabled)
							begTimePicker.Select();
						return true;
					case ShorticutKeys.FilePlayer_TimeIntEnd:
						if (endTimePicker.Enabled)
						endTimePicker.Select();
						return true;
					case ShorticutKeys.FilePlayer_Camera:
						if (cmbCamera.Enabled && cmbCamera.Items.Count>0)
						{
							cmbCamera.Select();
							cmbCamera.DroppedDown = true;
						}
						return true;
					case ShorticutKeys.FilePlayer_Channel:
						if (cmbChannel.Enabled && cmbChannel.Items.Count > 0)
						{
							cmbChannel.Select();
							cmbChannel.DroppedDown = true;
						}
						return true;
					case ShorticutKeys.FilePlayer_FileList:
						listViewFiles.Select();
						return true;
					case ShorticutKeys.FilePlayer_Update:
						FileListRefresh();
						return true;
					case ShorticutKeys.Play_Start:
						Start();
						return true;
					// Enter is consumed only while the file list has focus; elsewhere it returns
					// false so the KeyPress handlers of the combos and time pickers still receive
					// it.
					case ShorticutKeys.Play_Enter:
						if (listViewFiles.Focused)
						{
							if (listViewFiles.SelectedItems.Count > 0)
								listViewFiles_DoubleClick(listViewFiles, EventArgs.Empty);
							return true;
						}
						return false;
					case ShorticutKeys.Play_Pause:
						Pause();
						return true;
					case ShorticutKeys.Play_Stop:
						Stop();
						return true;
					case ShorticutKeys.Play_Exit:
					case ShorticutKeys.Play_Exit2:
						Close();
						return true;
					// The stop event is reset first so that a Set left over from an earlier
					// release does not end the new change at once.
					case ShorticutKeys.Volume_Increase:
						volumeChangedStop.Reset();
						StartVolumeChanged(1);
						return true;
					case ShorticutKeys.Volume_Decrease:
						volumeChangedStop.Reset();
						StartVolumeChanged(-1);
						return true;
					case ShorticutKeys.Volume_MouseUp:
					case ShorticutKeys.Volume_MouseDown:
						volumeChangedStop.Set();
						return true;
					// Frame stepping repeats in StartFrameStepGo until the matching MouseUp key
					// sets frameStepGoStop.
					case ShorticutKeys.Rewind_FrameStepBack:
						frameStepGoStop.Reset();
						StartFrameStepGo(-1);
						return true;
					case ShorticutKeys.Forward_FrameStep:
						frameStepGoStop.Reset();
						StartFrameStepGo(1);
						return true;
					case ShorticutKeys.Rewind_FrameStepBack_MouseUp:
					case ShorticutKeys.Forward_FrameStep_MouseUp:
						frameStepGoStop.Set();
						return true;
				}
			}
			catch (Exception ex)
			{
				// Failures are reported together with the key that caused them, and the key still
				// counts as handled.
				ExceptionManager.Publish(new ShorticutEventProcessingException(hotKey, ex));
				return true;
			}
			return false;
		}

		/// <summary>
		/// Открывает окно воспроизведения на заданные файлы.
		/// </summary>
		/// <param name="files">Файлы для воспроизведения.</param>
		public void PlayFile(DateTime date, string path, string camName, string chanName, List<string> files)
		{
			try
			{
				// isLoadComplete makes the path, camera and channel handlers skip folder scanning,
				// so in this mode the combos hold plain strings rather than FolderListItem
				// objects.
				isLoadComplete = true;
				isInitMode = true;

				txtBoxPath.Text = path;
				dateTimePicker.Value = date;
				cmbCamera.Items.Add(camName);
				cmbCamera.SelectedItem = cmbCamera.Items[0];
				cmbChannel.Items.Add(chanName);
				cmbChannel.SelectedItem = cmbChannel.Items[0];

				// begTime starts at the latest time and endTime at the earliest, so the first
				// existing file sets both. Example: files created at 10:15 and 11:40 give the
				// window 10:15–11:40.
				TimeSpan begTime = new TimeSpan(23, 59, 59);
				TimeSpan endTime = new TimeSpan(0, 0, 0);

				FileInfo fileInfo;
				ListViewItem listItem;
				foreach (string fileName in files)
				{
					fileInfo = new FileInfo(fileName);
					// Paths that do not exist are skipped without a message; if none exist, the
					// window is reset further below.
					if (fileInfo.Exists)
					{
						listItem = listViewFiles.Items.Add(new ListViewItem(fileInfo.Name));
						// Tag holds the full path; every playback method reads the file from Tag,
						// while Text holds only the name.
						listItem.Tag = fileName;
						if (fileInfo.CreationTime.TimeOfDay < begTime)
						{
							begTime = fileInfo.CreationTime.TimeOfDay;
						}
						if (fileInfo.CreationTime.TimeOfDay > endTime)
						{
							endTime = fileInfo.CreationTime.TimeOfDay;
						}
					}
				}
				begTimePicker.Value = DateTime.Now.Date.Add(begTime);
				endTimePicker.Value = DateTime.Now.Date.Add(endTime);

				if (listViewFiles.Items.Count > 0)
				{
					listViewFiles.Items[0].Selected = true;
					listViewFiles.Select();
					fileListContextMenu.Items["cyclePlayMenuItem"].Enabled = true;
					fileListContextMenu.Items["playMenuItem"].Enabled = true;
				}
				// All folder and filter controls are disabled because this mode plays only the
				// files it was given.
				txtBoxPath.Enabled = btnRootFolderList.Enabled = dateTimePicker.Enabled =
					cmbCamera.Enabled = cmbChannel.Enabled = btnRefresh.Enabled =
					begTimePicker.Enabled = endTimePicker.Enabled = false;

				isInitMode = false;
				if (listViewFiles.Items.Count > 0)
				{
					// listViewFiles sorts ascending, so Items[0] is the alphabetically first name,
					// not necessarily files[0].
					curPlayingFile = listViewFiles.Items[0];
					FilePlayBegin((string)curPlayingFile.Tag);
				}
				else
				{
					begTimePicker.Value = DateTime.Now.Date.Add(new TimeSpan(0, 0, 0));
					endTimePicker.Value = DateTime.Now.Date.Add(new TimeSpan(23, 59, 59));
				}
				// ShowDialog blocks until the form closes, and playback runs inside that modal
				// loop.
				this.ShowDialog();
			}
			catch(Exception ex)
			{
				// Any failure is rethrown wrapped with the first requested file name, or with an
				// empty name when the list was empty.
				throw new PlayerStartException(files.Count==0?"":files[0], ex);
			}
		}

		private void txtBoxPath_TextChanged(object sender, EventArgs e)
		{
			if (!isLoadComplete)
				LoadCameraList();
		}

		/// <summary>
		/// The picker is reselected because the reload cascade ends in LoadFileList, which moves
		/// focus to the file list.
		/// </summary>
		private void dateTimePicker_ValueChanged(object sender, EventArgs e)
		{
			if (!isInitMode)
			{
				LoadCameraList();
				dateTimePicker.Select();
			}
		}

		/// <summary>
		/// Создает граф воспроизвения указанного файла и проверяет возможность воспроизведения.
		/// </summary>
		/// <param name="graph">Возвращает переменную графа.</param>
		/// <param name="fileName">Файл для проверки.</param>
		private void CreateGraph(ref FileVideoGraph graph, string fileName)
		{
			if (graph != null)
			{
				graph.Dispose();
				graph = null;
			}
			try
			{
				graph = new FileVideoGraph();
				graph.CreateFileGraph(fileName);
				// When curVideoGraph itself is being replaced it is already null here, so
				// FreePanel yields panel A; when nextVideoGraph is built, it yields the panel the
				// playing graph is not using.
				graph.SetDisplayControl(FreePanel);
				graph.ClipCompletedHandlers += new ClipCompletedHandler(graph_ClipCompletedHandlers);
				graph.FileStartPlayHandlers += new FileStartPlayHandler(graph_FileStartPlayHandlers);
				// The first graph ever created turns the int.MinValue sentinel into the graph's
				// minimum volume.
				if (curVolume == int.MinValue)
					curVolume = graph.MinVolumeValue;
				// Every new graph starts at minimum volume; Start applies curVolume once playback
				// begins, so a prepared next graph stays silent while it waits.
				graph.Volume = graph.MinVolumeValue;
			}
			catch (Exception ex)
			{
				ExceptionManager.Publish(new FilePlayException(fileName, ex));
				if (graph != null)
				{
					graph.Dispose();
					graph = null;
				}
			}
		}

		/// <summary>
		/// Вызается при окончании воспроизведения для видео-графа.
		/// Инициализируется граф для следующего воспроизведения.
		/// </summary>
		private void graph_ClipCompletedHandlers(object sender)
		{
			// Without multi-file support, or in cycle mode, a next graph is built on the UI
			// thread; if none can be built, playback stops. A multi-file graph has already played
			// its whole list, so completion stops playback and disables the panel menu.
			if ((curVideoGraph == null) || !curVideoGraph.IsMultiFileSupport || cyclePlayFileName.Length > 0)
			{
				Invoke(initNextGraph);
				if (nextVideoGraph == null)
					btnStop_Click(null, null);
			}
			else
			{
				btnStop_Click(null, null);
				panelContextMenu.Enabled = false;
			}
		}

		private void graph_FileStartPlayHandlers(string fileName, DateTime timeTag)
		{
			// Marshals the started file's name to OnFileStartPlay on the UI thread.
			Invoke(onFileStartPlay, new object[]{fileName});
		}

		/// <summary>
		/// Selects and scrolls to the list item whose Tag equals the full path, puts the path in
		/// the title, then refreshes the total time and the volume range from curVideoGraph.
		/// </summary>
		private void OnFileStartPlay(object oFileName)
		{
			string curFileName = (string)oFileName;
			int itemNum = 0;
			foreach (ListViewItem item in listViewFiles.Items)
			{
				if ((string)item.Tag == curFileName)
				{
					item.ListView.EnsureVisible(itemNum);
					item.Selected = item.Focused = true;
					item.ListView.Select();
					break;
				}
				itemNum++;
			}
			Text = Messages.PlayerFormTitle + (curFileName!=""?" ("+curFileName+")":"");
			InitFileInfo(curVideoGraph);
			trkBarVolume.Enabled =curVideoGraph.IsAudioEnabled;
			trkBarVolume.Maximum = curVideoGraph.MaxVolumeValue;
			trkBarVolume.Minimum = curVideoGraph.MinVolumeValue;
			// Ten ticks across the range: if a graph reported -10000..0, ticks fall every 1000.
			trkBarVolume.TickFrequency = (trkBarVolume.Maximum - trkBarVolume.Minimum) / 10;
			// The value is set only when there is audio, so curVolume is applied inside a range
			// the graph actually reported.
			if (trkBarVolume.Enabled)
				trkBarVolume.Value = curVolume;
			panelContextMenu.Enabled = true;
			// Item 0 of panelContextMenu is captureMenuItem, which becomes usable once a file is
			// playing.
			panelContextMenu.Items[0].Enabled = true;
		}

		/// <summary>
		/// Инициализирует граф воспроизведения следующего файла.
		/// </summary>
		private void InitNextGraph()
		{
			// A next graph left from an earlier completion is disposed before another is prepared.
			if (nextVideoGraph != null)
			{
				nextVideoGraph.Dispose();
				nextVideoGraph = null;
			}
			// Normal mode walks forward from the current item and skips files whose graph fails.
			// Example: current index 2, item 3 fails, item 4 succeeds, so item 4 plays next.
			if (cyclePlayFileName.Length == 0)
			{
				int selIndex = listViewFiles.Items.IndexOf(curPlayingFile);
				// If the current item has left the list (for example after a reload), IndexOf
				// returns -1, no next graph is built, and playback stops.
				if (selIndex != -1)
				{
					while ((nextVideoGraph == null) && (selIndex + 1 < listViewFiles.Items.Count))
					{
						nextPlayingFile = listViewFiles.Items[++selIndex];
						CreateGraph(ref nextVideoGraph, (string)nextPlayingFile.Tag);
					}
				}
			}
			else
			{
				// Cycle mode rebuilds the same file, so it plays again from the start after each
				// completion.
				nextPlayingFile = curPlayingFile;
				CreateGraph(ref nextVideoGraph, cyclePlayFileName);
			}
			if (nextVideoGraph != null)
				timerNextGraphStart.Enabled = true;
			else
				Stop();
		}

		/// <summary>
		/// Определяет время воспроизведения указанного графа.
		/// </summary>
		/// <param name="graph">Граф, для которого необходимо определить время воспроизведения.</param>
		private void InitFileInfo(FileVideoGraph graph)
		{
			try
			{
				if (graph!=null)
				{
					double totalTime = graph.TotalTime;
					trckBar.Maximum = (int)(totalTime * 100);
					trckBar.TickFrequency = trckBar.Maximum / 50;
					int h = (int)totalTime / 60/ 60;
					int m = ((int)totalTime - (h*60*60)) / 60;
					int s = (int)totalTime % 60;
					lblTotalTime.Text = h.ToString("D2")+":"+m.ToString("D2")+":"+s.ToString("D2");
				}
			}
			catch (Exception ex)
			{
				ExceptionManager.Publish(new FileTotalTimeException(graph.FileName, ex));
			}
		}

		/// <summary>
		/// Заполняет список файлов, относящихся к данной камере.
		/// </summary>
		private void cmbCamera_SelectedIndexChanged(object sender, EventArgs e)
		{
			// In PlayFile mode the combo holds a plain string, so the cast below is never reached.
			if (isLoadComplete)
			{
				return;
			}
			// Команды не будут изменяться если валяется список, а в тексте появляется символ ключа вызова
			// списка (буква русского или английского алфавита)
			if (((ComboBox)sender).DroppedDown && (lastKey == ShorticutKeys.FilePlayer_ListKeyRus || lastKey == ShorticutKeys.FilePlayer_ListKeyEng))// Список валяется
			{
				return;
			}
			// One camera may span several roots; channel subfolders are merged by name. Example:
			// root A has Cam1\1 and Cam1\2, root B has Cam1\2, which gives channel "1" with one
			// folder and "2" with two.
			FolderListItem curCamera = (FolderListItem)((ComboBox)sender).SelectedItem;
			// The channel list is cleared first so that no channel of the previous camera stays
			// selected.
			cmbChannel.SelectedItem = null;
			cmbChannel.Items.Clear();
			if (curCamera != null)
			{
				foreach (string curCameraName in curCamera.FullNames)
				{
					DirectoryInfo dirInfo = new DirectoryInfo(curCameraName + "\\");
					DirectoryInfo[] dirList = dirInfo.GetDirectories();
					foreach (DirectoryInfo channelDirectory in dirList)
					{
						FolderListItem curChannel = null;
						foreach (FolderListItem channelItem in cmbChannel.Items)
						{
							if (channelItem.Name == channelDirectory.Name)
							{
								curChannel = channelItem;
								break;
							}
						}
						if (curChannel == null)
						{
							cmbChannel.Items.Add(new FolderListItem(channelDirectory));
						}
						else
							curChannel.AddDirectoryInfo(channelDirectory);
					}
				}
				// Selecting the first channel fires cmbChannel_SelectedIndexChanged, which fills the
				// file list; it runs once the channels of every root are merged.
				if (cmbChannel.Items.Count > 0)
					cmbChannel.SelectedIndex = 0;
			}
		}

		/// <summary>
		/// Enter runs the selection handler explicitly with the current item, which loads the
		/// channels even when a list-key press made the automatic call return early.
		/// </summary>
		private void cmbCamera_KeyPress(object sender, KeyPressEventArgs e)
		{
			if (e.KeyChar == '\r')
			{
				cmbCamera_SelectedIndexChanged(sender, EventArgs.Empty);
				e.Handled = true;
			}
		}

		private void cmbChannel_SelectedIndexChanged(object sender, EventArgs e)
		{
			// Команды не будут изменяться если валяется список, а в тексте появляется символ ключа вызова
			// списка (буква русского или английского алфавита)
			if (((ComboBox)sender).DroppedDown && (lastKey == ShorticutKeys.FilePlayer_ListKeyRus || lastKey == ShorticutKeys.FilePlayer_ListKeyEng))// Список валяется
			{
				return;
			}
			// Files are loaded only in folder mode; PlayFile has already filled the list.
			if (!isLoadComplete)
				LoadFileList();
		}

		private void cmbChannel_KeyPress(object sender, KeyPressEventArgs e)
		{
			if (e.KeyChar == '\r')
			{
				cmbChannel_SelectedIndexChanged(sender, EventArgs.Empty);
				e.Handled = true;
			}
		}

		/// <summary>
		/// Заполняет список камер на основании данных о камерах.
		/// </summary>
		private void LoadCameraList()
		{
            // The selection is cleared before the items so that no SelectedIndexChanged refers to
            // a removed camera.
            cmbCamera.SelectedItem = null;
            cmbCamera.Items.Clear();

            foreach (DataRow rootFolderRow in rootFolderDataSet.Tables["RootFolders"].Rows)
			{
				try
				{
					DirectoryInfo rootInfo = new DirectoryInfo((string)rootFolderRow["folder"] + "\\" + 
                        dateTimePicker.Value.ToString("yyyy-MM-dd") + "\\");
					// A null result means the date folder is missing or the user declined to log
					// on, and that root adds no cameras.
					DirectoryInfo[] cameraDirInfo = GetSubdirList(rootInfo, (string)rootFolderRow["folder"]);
					if (cameraDirInfo != null)
					{
						foreach (DirectoryInfo cameraDirInfoItem in cameraDirInfo)
						{
							FolderListItem curCamera = null;
							foreach (FolderListItem cameraItem in cmbCamera.Items)
							{
								if (cameraItem.Name == cameraDirInfoItem.Name)
								{
									curCamera = cameraItem;
									break;
								}
							}
							if (curCamera == null)
							{
								cmbCamera.Items.Add(new FolderListItem(cameraDirInfoItem));
							}
							else
								curCamera.AddDirectoryInfo(cameraDirInfoItem);
						}
					}
				}
				catch (Exception ex)
				{
					// An error publishes and ends the scan of the remaining roots; cameras already
					// merged stay in the list.
					ExceptionManager.Publish(ex);
					break;
				}
			}
			// The first camera is selected once the cameras of every root are merged.
			if (cmbCamera.Items.Count > 0)
				cmbCamera.SelectedIndex = 0;
		}

		/// <summary>
		/// Retries the listing until it succeeds or gives up: a missing folder returns null at
		/// once, while another IOException asks for credentials, connects the share and tries
		/// again.
		/// </summary>
		private DirectoryInfo[] GetSubdirList(DirectoryInfo dirInfo, string root)
		{
			while (true)
			{
				try
				{
					DirectoryInfo[] cameraDirInfo = dirInfo.GetDirectories();
					return cameraDirInfo;
				}
				catch (DirectoryNotFoundException)
				{
					// DirectoryNotFoundException derives from IOException, so this catch must stay
					// before the general one for a missing folder to return null without asking
					// for a logon.
					return null;
				}
				catch (IOException)
				{
					string userName = "";
					string password = "";
					bool connected = false;
					// A failed connection is swallowed and the credential prompt appears again,
					// until a connection succeeds or the user cancels.
					while (!connected && Win32NetApi.PromptForCredentials(root, ref userName, ref password, this.Handle))
					{
						try
						{
							Win32NetApi.ConnectSharedFolder(root, userName, password, "");
							connected = true;
						}
						catch
						{
						}
					}
					if (!connected)
						return null;
				}
			}
		}

		/// <summary>
		/// Заполняет список файлов на основании данных о камерах и выбранных фильтров.
		/// </summary>
		private void LoadFileList()
		{
			// Both play items are disabled up front and enabled again only when at least one file
			// passes the filters.
			fileListContextMenu.Items["cyclePlayMenuItem"].Enabled = false;
			fileListContextMenu.Items["playMenuItem"].Enabled = false;

			listViewFiles.SelectedItems.Clear();
			listViewFiles.Items.Clear();
			if (cmbChannel.SelectedItem != null)
			{
				FolderListItem curChannel = (FolderListItem)cmbChannel.SelectedItem;
				foreach (string curChanneltName in curChannel.FullNames)
				{
					DirectoryInfo dirInfo = new DirectoryInfo(curChanneltName);
					// Files from every folder merged into the selected channel end up in one list.
					FileInfo[] fileInfo = dirInfo.GetFiles("*.*");
					foreach (FileInfo fileInfoElement in fileInfo)
					{
						// Directories, hidden files, system files and zero-length files are left
						// out.
						if (((fileInfoElement.Attributes & FileAttributes.Directory) != FileAttributes.Directory) &&
							((fileInfoElement.Attributes & FileAttributes.Hidden) != FileAttributes.Hidden) &&
							((fileInfoElement.Attributes & FileAttributes.System) != FileAttributes.System) &&
							(fileInfoElement.Length > 0))
						{
							// Both ends are inclusive and only the time of day is compared: a
							// window of 08:00:00–09:00:00 keeps a file created at 09:00:00 but
							// drops one created at 09:00:01.
							if ((fileInfoElement.CreationTime.TimeOfDay >= begTimePicker.Value.TimeOfDay) &&
								(fileInfoElement.CreationTime.TimeOfDay <= endTimePicker.Value.TimeOfDay))
							{
								ListViewItem curFile = new ListViewItem(fileInfoElement.Name);
								curFile.Tag = fileInfoElement.FullName;
								listViewFiles.Items.Add(curFile);
							}
						}
					}
				}
				if (listViewFiles.Items.Count>0)
				{
					fileListContextMenu.Items["cyclePlayMenuItem"].Enabled = true;
					fileListContextMenu.Items["playMenuItem"].Enabled = true;
					listViewFiles.Items[0].Selected = true;
					listViewFiles.Select();
				}
			}
		}

		/// <summary>
		/// Also called by the Enter hot key and by Start with null arguments, so the list is taken
		/// from sender; a double-click leaves cycle mode before playing the selection.
		/// </summary>
		private void listViewFiles_DoubleClick(object sender, EventArgs e)
		{
			ListView objectControl = (ListView)sender;
			objectControl.Enabled = false;
			if (objectControl.SelectedItems.Count > 0)
			{
				cyclePlayFileName = "";
				curPlayingFile = objectControl.SelectedItems[0];
				FilePlayBegin((string)curPlayingFile.Tag);
			}
			objectControl.Enabled = true;
		}

		/// <summary>
		/// Builds curVideoGraph for the file; a multi-file graph outside cycle mode is also given
		/// the selected item and every item after it, then the UI is updated and playback starts.
		/// </summary>
		private void FilePlayBegin(string selectedFileName)
		{
			CreateGraph(ref curVideoGraph, selectedFileName);
			if (curVideoGraph != null)
			{
				if (curVideoGraph.IsMultiFileSupport && cyclePlayFileName.Length==0)
				{
					Hashtable fileList = new Hashtable();
					bool catchSelectedItem = false;
					foreach (ListViewItem item in listViewFiles.Items)
					{
						// catchSelectedItem latches at the selected item, so only it and the items
						// after it in list order are collected.
						catchSelectedItem = catchSelectedItem || (string)item.Tag==selectedFileName;
						if (catchSelectedItem)
						{
							try
							{
								// The start time comes from characters 0-1, 3-4 and 6-7 of the
								// item text on the picked date. Example: "14-05-30.avi" gives
								// 14:05:30. Names that fail to parse, and duplicate times that
								// Hashtable.Add rejects, are skipped by the empty catch.
								DateTime time = new DateTime(dateTimePicker.Value.Year, dateTimePicker.Value.Month,
									dateTimePicker.Value.Day, Convert.ToInt32(item.Text.Substring(0,2)),
									Convert.ToInt32(item.Text.Substring(3,2)), Convert.ToInt32(item.Text.Substring(6,2)));
								string path = (string)item.Tag;
								fileList.Add(time, path);
							}
							catch
							{}
						}
					}
					if (fileList.Count > 0)
						curVideoGraph.SetPlaybackFileList(fileList);
				}
				OnFileStartPlay(curVideoGraph.FileName);
				btnStart_Click(null, null);
				// The volume is still at the minimum set in CreateGraph only when curVolume equals
				// it; the trackbar then gets two thirds of the range. Example: range -10000..0
				// gives -10000 + 3333*2 = -3334, and trkBarVolume_ValueChanged passes it to the
				// graph and curVolume.
				if ((curVideoGraph != null) && curVideoGraph.IsAudioEnabled && (curVideoGraph.Volume == curVideoGraph.MinVolumeValue))
				{
					trkBarVolume.Value = (curVolume != curVideoGraph.MinVolumeValue ? curVolume :
						curVideoGraph.MinVolumeValue + (curVideoGraph.MaxVolumeValue - curVideoGraph.MinVolumeValue)/3*2);
				}
			}
		}

		/// <summary>
		/// Каждые 0.05 секунды (20 раз в сек.) изменяет трекбар ползунка активности
		/// на соответствующий проигрываемому видеопотоку.
		/// </summary>
		private void timerPlay_Tick(object sender, EventArgs e)
		{
			try
			{
				if (curVideoGraph != null)
				{
					double curTime = curVideoGraph.CurrentTime;
					// Example: 123.456 s becomes position 12345.
					int timePos = (int)(curTime * 100);
					if (timePos >= trckBar.Minimum)
					{
						// isTmrPlay tells trckBar_ValueChanged that this change comes from the
						// timer, so it does not pause and seek.
						isTmrPlay = true;
						// Clamped because the reported time can pass the Maximum derived from
						// TotalTime.
						trckBar.Value = Math.Min(timePos, trckBar.Maximum);
						isTmrPlay = false;
					}
					int h = (int)curTime / 60 / 60;
					int m = ((int)curTime - (h * 60 * 60)) / 60;
					int s = (int)curTime % 60;
					lblCurrentTime.Text = h.ToString("D2") + ":" + m.ToString("D2") + ":" + s.ToString("D2");
				}
			}
			catch (Exception ex)
			{
				ExceptionManager.Publish(new CurrentTimeTrackBarSynchronizationException(ex));
			}
		}

		/// <summary>
		/// Изменяет текущее время проигрываемого видеопотока на позицию ползунка активности.
		/// </summary>
		private void trckBar_ValueChanged(object sender, EventArgs e)
		{
			if (!isTmrPlay)
			{
				Pause();
				curVideoGraph.CurrentTime = (double)trckBar.Value / 100;
				listViewFiles.Select();
			}
		}

		/// <summary>
		/// Вызывается таймером timerNextGraphStart для окончания завершения графа
		/// текущего файла и запуска графа для воспроизведения следующего файла.
		/// </summary>
		private void timerNextGraphStart_Tick(object sender, EventArgs e)
		{
			try
			{
				if ((curVideoGraph != null) && (curVideoGraph.Status == PlayerStatus.STOPPED))
				{
					((System.Windows.Forms.Timer)sender).Enabled = false;
					if (nextVideoGraph != null)
					{
						FileVideoGraph oldGraph = curVideoGraph;
						curVideoGraph = nextVideoGraph;
						nextVideoGraph = null;
						curPlayingFile = nextPlayingFile;
						nextPlayingFile = null;
						btnStart_Click(null, null);
						OnFileStartPlay(curVideoGraph.FileName);
						UsedPanel.BringToFront();
						oldGraph.Dispose();

						listViewFiles.Items[listViewFiles.Items.IndexOf(curPlayingFile)].Selected = true;
						listViewFiles.Select();
					}
					else
						curVideoGraph.Dispose();
				}
			}
			catch (Exception ex)
			{
				ExceptionManager.Publish(new NextGraphStartException(ex));
			}
		}

		/// <summary>
		/// Изменяет уровень громкости воспроизводимого файла.
		/// </summary>
		private void trkBarVolume_ValueChanged(object sender, EventArgs e)
		{
			TrackBar objectControl = (TrackBar)sender;
			if (curVideoGraph != null)
				curVideoGraph.Volume = objectControl.Value;
			curVolume = objectControl.Value;
		}

		/// <summary>
		/// Рисует элемент списка выпадения.
		/// </summary>
		private void cmbList_DrawItem(object sender, DrawItemEventArgs e)
		{
			if (e.Index > -1)
			{
				ComboBox objectControl = (ComboBox)sender;
				object item = objectControl.Items[e.Index];
				e.DrawBackground();
				Brush text = ((e.State & DrawItemState.Selected) == DrawItemState.Selected) ? Brushes.White : Brushes.Black;
				e.Graphics.DrawString(item.ToString(), e.Font, text, e.Bounds, StringFormat.GenericDefault);
				e.DrawFocusRectangle();
			}
		}

		/// <summary>
		/// Focus cannot leave a picker while the begin time is later than the end time; equal times
		/// are allowed.
		/// </summary>
		private void timePicker_Validating(object sender, CancelEventArgs e)
		{
			e.Cancel = !timePicker_Valid();
		}

		/// <summary>
		/// Only times of day are compared, matching the way LoadFileList filters files.
		/// </summary>
		private bool timePicker_Valid()
		{
			DateTime begDate = begTimePicker.Value;
			if (begDate.TimeOfDay > endTimePicker.Value.TimeOfDay)
			{
				MessageBox.Show(Messages.MSG_InvalidInterval, Messages.Error, MessageBoxButtons.OK, MessageBoxIcon.Error);
				return false;
			}
			return true;
		}

		/// <summary>
		/// After a valid change the window is saved and the camera list rebuilt, which cascades to
		/// the file list; focus then moves to the top-level control whose TabIndex is one higher.
		/// </summary>
		private void timePicker_Validated(object sender, EventArgs e)
		{
			TimeIntervalStore();
			LoadCameraList();
			foreach (Control c in this.Controls)
			{
				if (c.TabIndex == ((Control)sender).TabIndex + 1)
				{
					c.Select();
					break;
				}
			}
		}

		/// <summary>
		/// Full date-time strings are stored; PlayerForm_Load uses only their time of day.
		/// </summary>
		private void TimeIntervalStore()
		{
			Hashtable settings = new Hashtable();
			settings.Add("begTime", begTimePicker.Value.ToString());
			settings.Add("endTime", endTimePicker.Value.ToString());
			ApplicationEnviroment.ApplicationEnviroment.WriteAppSettings(settings);
		}

		/// <summary>
		/// Enter validates, saves and reloads only the file list of the current channel without
		/// rescanning cameras.
		/// </summary>
		private void timePicker_KeyPress(object sender, KeyPressEventArgs e)
		{
			if (e.KeyChar == '\r')
			{
				if (timePicker_Valid())
				{
					TimeIntervalStore();
					listViewFiles.Select();
					LoadFileList();
				}
				e.Handled = true;
			}
		}

		/// <summary>
		/// Перезагружает список файлов
		/// </summary>
		private void FileListRefresh()
		{
			LoadFileList();
		}

		private void captureMenuItem_Click(object sender, EventArgs e)
		{
			if (curVideoGraph == null)
				return;
			try
			{
				Bitmap picture = null;
				try
				{
					// While playing, the newest frame is taken; while paused, the picture kept
					// because Pause switched on permanent capture.
					if (curVideoGraph.Status == PlayerStatus.PLAYING)
						picture = curVideoGraph.NewestCapturedPictureWithoutTitle;
					else
						picture = curVideoGraph.CapturedPictureWithoutTitle;
					if (picture != null)
					{
						double curTimeForGraph = curVideoGraph.CurrentTime;
						int curHour = (int)curTimeForGraph / 60 / 60;
						int curMin = ((int)curTimeForGraph - (curHour * 60 * 60)) / 60;
						int curSec = (int)curTimeForGraph % 60;
						// The frame time is the start time from the file name plus the playback
						// position. Example: "14-05-30.avi" at 75.9 s gives 14:06:45 on the picked
						// date.
						FileInfo fi = new FileInfo((string)curPlayingFile.Tag);
						DateTime time = DateTime.MinValue;
						try
						{
							// The name without extension is parsed as HH-mm-ss and then moved onto
							// the picked date; if parsing fails, the file's creation time is used
							// instead.
							time = DateTime.ParseExact(fi.Name.Replace(fi.Extension, ""), "HH-mm-ss",
								System.Threading.Thread.CurrentThread.CurrentUICulture);
							time = time.AddYears(dateTimePicker.Value.Year - time.Year);
							time = time.AddMonths(dateTimePicker.Value.Month - time.Month);
							time = time.AddDays(dateTimePicker.Value.Day - time.Day);
						}
						catch
						{
							time = fi.CreationTime;
						}
						time = time.AddHours(curHour);
						time = time.AddMinutes(curMin);
						time = time.AddSeconds(curSec);

						FrameCaptureForm displayForm = new FrameCaptureForm();
						// The capture form gets its own clone because the original picture is
						// disposed in the finally block.
						displayForm.Picture = (Bitmap)picture.Clone();
						displayForm.Title = Messages.Camera + ": " + cmbCamera.Text + ", " + time.ToString("dd.MM.yyyy HH:mm:ss");
						displayForm.ShowDialog();
					}
				}
				finally
				{
					if (picture != null)
						picture.Dispose();
				}
			}
			catch (Exception ex)
			{
				ExceptionManager.Publish(ex);
			}
		}

		/// <summary>
		/// Opens the editor on a copy of the rows; on OK the edited DataSet replaces the current
		/// one and the settings keys are rewritten in row order.
		/// </summary>
		private void RootFolderListShow()
		{
			RootFolderForm form = new RootFolderForm();
			foreach (DataRow dataRow in rootFolderDataSet.Tables["RootFolders"].Rows)
				form.RootFoldersDataSet.Tables["RootFolders"].ImportRow(dataRow);
			if (form.ShowDialog() == DialogResult.OK)
			{
				rootFolderDataSet = form.RootFoldersDataSet.Copy();
				rootFolderDataSet.AcceptChanges();
				
				int i = 0;
				string paramName, pathParam;
                String rootFolders = ""; 
				foreach (DataRow r in rootFolderDataSet.Tables["RootFolders"].Rows)
                {
					pathParam = (string)r["folder"];
					paramName = "txtBoxPath" + (i == 0 ? "":i.ToString());
					ApplicationEnviroment.ApplicationEnviroment.WriteAppSettings(paramName, pathParam);
                    rootFolders += (rootFolders == "" ? "":",") + pathParam;
					i++;
				}
				// Setting the joined text fires txtBoxPath_TextChanged and rebuilds the cameras
				// when the text differs and the form is not in PlayFile mode.
				txtBoxPath.Text = rootFolders;
                
				// i now equals the row count, so keys from a longer earlier list are blanked.
				// Example: 3 roots before, 2 now, so txtBoxPath2 becomes "". With no rows, the key
				// txtBoxPath itself is blanked, and PlayerForm_Load skips blank values.
				paramName = "txtBoxPath" + (i == 0 ? "" : i.ToString());
				object setting = ApplicationEnviroment.ApplicationEnviroment.ReadAppSettings(paramName);
				while (setting != null)
				{
					ApplicationEnviroment.ApplicationEnviroment.WriteAppSettings(paramName, "");
					paramName = "txtBoxPath" + (++i).ToString();
					setting = ApplicationEnviroment.ApplicationEnviroment.ReadAppSettings(paramName);
				}
				CoolMessageBox.Show(this, Messages.ConfigUpdated, Messages.Notification, MessageBoxButtons.OK, MessageBoxIcon.Information);
			}
		}

		/// <summary>
		/// Запускает или продолжает воспроизведение текущего файла.
		/// </summary>
		private void Start()
		{
			if (curVideoGraph != null)
			{
				if (curVideoGraph.Status != PlayerStatus.PLAYING)
				{
					try
					{
						timerPlay.Start();
						curVideoGraph.Start();
						btnStart.Enabled = false;
						btnStop.Enabled = btnPause.Enabled = btnBackwardFrame.Enabled = btnForwardFrame.Enabled = true;
						trckBar.Enabled = true;
					}
					catch (Exception ex)
					{
						// A failed start is reported and everything is torn down through Stop.
						ExceptionManager.Publish(new PlayerStartException(curVideoGraph.FileName, ex));
						Stop();
						return;
					}
					// Rate and volume are reapplied after every start, each in its own try, so a
					// failure in one is reported without stopping playback.
					try
					{
						curVideoGraph.SetRate(currentRate);
					}
					catch (Exception ex)
					{
						ExceptionManager.Publish(new PlayerStartException(curVideoGraph.FileName, ex));
					}
					try
					{
						curVideoGraph.Volume = curVolume;
					}
					catch (Exception ex)
					{
						ExceptionManager.Publish(new PlayerStartException(curVideoGraph.FileName, ex));
					}
					// Permanent capture stays on only while paused, where captureMenuItem_Click
					// relies on it.
					curVideoGraph.IsPermanentCapturePictureRequired = false;
				}
			}
			else if (listViewFiles.SelectedItems.Count > 0)
				listViewFiles_DoubleClick(listViewFiles, null);
			listViewFiles.Select();
		}

		/// <summary>
		/// Приостанавливает воспроизведение текущего файла.
		/// </summary>
		private void Pause()
		{
			// Acts only while playing; the timer stops first so the trackbar holds the paused
			// position.
			if ((curVideoGraph != null) && (curVideoGraph.Status == PlayerStatus.PLAYING))
			{
				timerPlay.Stop();
				Bitmap picture = null;
				try
				{
					picture = curVideoGraph.NewestCapturedPictureWithoutTitle;
					curVideoGraph.IsPermanentCapturePictureRequired = true;
					curVideoGraph.Pause();
					btnStart.Enabled = true;
					btnPause.Enabled = false;
				}
				finally
				{
					if (picture != null)
						picture.Dispose();
				}
			}
			listViewFiles.Select();
		}

		/// <summary>
		/// Останавливает воспроизведение и освобождает графы.
		/// </summary>
		private void Stop()
		{
			panelContextMenu.Enabled = false;
			if (curVideoGraph != null)
			{
				try
				{
					curVideoGraph.Stop();
					// The display is detached before Dispose.
					curVideoGraph.SetDisplayControl(null);
				}
				catch (Exception ex)
				{
					ExceptionManager.Publish(ex);
				}
				try
				{
					try
					{
						curVideoGraph.Dispose();
					}
					catch (Exception ex)
					{
						ExceptionManager.Publish(ex);
					}
				}
				finally
				{
					curVideoGraph = null;
					btnStop.Enabled = btnPause.Enabled = btnBackwardFrame.Enabled = btnForwardFrame.Enabled = false;
				}
			}
			if (nextVideoGraph != null)
			{
				try
				{
					try
					{
						nextVideoGraph.SetDisplayControl(null);
						nextVideoGraph.Dispose();
					}
					catch (Exception ex)
					{
						ExceptionManager.Publish(ex);
					}
				}
				finally
				{
					nextVideoGraph = null;
				}
			}
			Text = Messages.PlayerFormTitle;
			timerPlay.Stop();
			btnStart.Enabled = true;
			// Set before resetting trckBar so that trckBar_ValueChanged does not pause or seek on
			// the null graph.
			isTmrPlay = true;
			trckBar.Value = trckBar.Minimum;
			trckBar.Enabled = false;
			listViewFiles.Select();
		}

		protected override void Dispose(bool disposing)
		{
			// A form disposed without being closed leaves the key filter here.
			MessageFilter.ShorticutPressedEvent -= new ShorticutPressed(MessageFilter_ShorticutPressedEvent);
			if (disposing && (components != null))
			{
				components.Dispose();
			}
			base.Dispose(disposing);
		}

		#region Windows Form Designer generated code

		/// <summary>
		/// trkBarVolume starts with Minimum -100000 and Value at that minimum; cmbCamera is Sorted,
		/// listViewFiles sorts ascending and allows a single selection; both video panels share
		/// panelContextMenu, and the file list uses fileListContextMenu.
		/// </summary>
		private void InitializeComponent()
		{
			this.components = new System.ComponentModel.Container();
			System.ComponentModel.ComponentResourceManager resources = new System.ComponentModel.ComponentResourceManager(typeof(PlayerForm));
			this.btnBackwardFrame = new XCtrls.BitmapButton();
			this.btnForwardFrame = new XCtrls.BitmapButton();
			this.btnExit = new XCtrls.BitmapButton();
			this.btnStart = new XCtrls.BitmapButton();
			this.btnPause = new XCtrls.BitmapButton();
			this.trckBar = new System.Windows.Forms.TrackBar();
			this.lblCurrentTime = new System.Windows.Forms.Label();
			this.lblTotalTime = new System.Windows.Forms.Label();
			this.txtBoxPath = new System.Windows.Forms.TextBox();
			this.btnRootFolderList = new System.Windows.Forms.Button();
			this.dateTimePicker = new System.Windows.Forms.DateTimePicker();
			this.cmbCamera = new System.Windows.Forms.ComboBox();
			this.cmbChannel = new System.Windows.Forms.ComboBox();
			this.listViewFiles = new System.Windows.Forms.ListView();
			this.colName = new System.Windows.Forms.ColumnHeader();
			this.fileListContextMenu = new System.Windows.Forms.ContextMenuStrip(this.components);
			this.refreshMenuItem = new System.Windows.Forms.ToolStripMenuItem();
			this.playMenuItem = new System.Windows.Forms.ToolStripMenuItem();
			this.cyclePlayMenuItem = new System.Windows.Forms.ToolStripMenuItem();
			this.timerPlay = new System.Windows.Forms.Timer(this.components);
			this.btnRefresh = new System.Windows.Forms.Button();
			this.timerNextGraphStart = new System.Windows.Forms.Timer(this.components);
			this.btnStop = new XCtrls.BitmapButton();
			this.btnPlayRate4 = new XCtrls.BitmapButton();
			this.btnPlayRate2 = new XCtrls.BitmapButton();
			this.btnPlayRate1 = new XCtrls.BitmapButton();
			this.generalToolTip = new System.Windows.Forms.ToolTip(this.components);
			this.trkBarVolume = new System.Windows.Forms.TrackBar();
			this.begTimePicker = new System.Windows.Forms.DateTimePicker();
			this.endTimePicker = new System.Windows.Forms.DateTimePicker();
			this.label1 = new System.Windows.Forms.Label();
			this.label2 = new System.Windows.Forms.Label();
			this.label3 = new System.Windows.Forms.Label();
			this.videoPanelB = new VisualComponents.VideoPanel();
			this.panelContextMenu = new System.Windows.Forms.ContextMenuStrip(this.components);
			this.captureMenuItem = new System.Windows.Forms.ToolStripMenuItem();
			this.videoPanelA = new VisualComponents.VideoPanel();
			this.rootFolderDataSet = new System.Data.DataSet();
			this.rootFolders = new System.Data.DataTable();
			this.dataColumn1 = new System.Data.DataColumn();
			((System.ComponentModel.ISupportInitialize)(this.trckBar)).BeginInit();
			this.fileListContextMenu.SuspendLayout();
			((System.ComponentModel.ISupportInitialize)(this.trkBarVolume)).BeginInit();
			this.panelContextMenu.SuspendLayout();
			((System.ComponentModel.ISupportInitialize)(this.rootFolderDataSet)).BeginInit();
			((System.ComponentModel.ISupportInitialize)(this.rootFolders)).BeginInit();
			this.SuspendLayout();
			// 
			// btnBackwardFrame
			// 
			this.btnBackwardFrame.AccessibleDescription = null;
			this.btnBackwardFrame.AccessibleName = null;
			resources.ApplyResources(this.btnBackwardFrame, "btnBackwardFrame");
			this.btnBackwardFrame.BackgroundDisplayed = true;
			this.btnBackwardFrame.BackgroundImage = null;
			this.btnBackwardFrame.BorderColor = System.Drawing.Color.FromArgb(120, 120, 120);
			this.btnBackwardFrame.BorderDisplayed = false;
			this.btnBackwardFrame.FlatAppearance.BorderColor = System.Drawing.Color.White;
			this.btnBackwardFrame.FlatAppearance.BorderSize = 0;
			this.btnBackwardFrame.FocusRectangleEnabled = false;
			this.btnBackwardFrame.Font = null;
			this.btnBackwardFrame.Image = null;
			this.btnBackwardFrame.ImageBorderColor = System.Drawing.Color.FromArgb(120, 120, 120);
			this.btnBackwardFrame.ImageBorderEnabled = false;
			this.btnBackwardFrame.ImageDropShadow = true;
			this.btnBackwardFrame.ImageFocused = ((System.Drawing.Image)(resources.GetObject("btnBackwardFrame.ImageFocused")));
			this.btnBackwardFrame.ImageInactive = ((System.Drawing.Image)(resources.GetObject("btnBackwardFrame.ImageInactive")));
			this.btnBackwardFrame.ImageMouseOver = ((System.Drawing.Image)(resources.GetObject("btnBackwardFrame.ImageMouseOver")));
			this.btnBackwardFrame.ImageNormal = ((System.Drawing.Image)(resources.GetObject("btnBackwardFrame.ImageNormal")));
			this.btnBackwardFrame.ImagePressed = ((System.Drawing.Image)(resources.GetObject("btnBackwardFrame.ImagePressed")));
			this.btnBackwardFrame.InnerBorderColor = System.Drawing.Color.FromArgb(120, 120, 120);
			this.btnBackwardFrame.InnerBorderColor_Focus = System.Drawing.Color.FromArgb(120, 120, 120);
			this.btnBackwardFrame.InnerBorderColor_MouseOver = System.Drawing.Color.FromArgb(120, 120, 120);
			this.btnBackwardFrame.Name = "btnBackwardFrame";
			this.btnBackwardFrame.OffsetPressedContent = false;
			this.btnBackwardFrame.StretchImage = true;
			this.btnBackwardFrame.TextDropShadow = true;
			this.generalToolTip.SetToolTip(this.btnBackwardFrame, resources.GetString("btnBackwardFrame.ToolTip"));
			this.btnBackwardFrame.UseVisualStyleBackColor = false;
			this.btnBackwardFrame.Click += new System.EventHandler(this.btnBackwardFrame_Click);
			// 
			// btnForwardFrame
			// 
			this.btnForwardFrame.AccessibleDescription = null;
			this.btnForwardFrame.AccessibleName = null;
			resources.ApplyResources(this.btnForwardFrame, "btnForwardFrame");
			this.btnForwardFrame.BackgroundDisplayed = true;
			this.btnForwardFrame.BackgroundImage = null;
			this.btnForwardFrame.BorderColor = System.Drawing.Color.FromArgb(120, 120, 120);
			this.btnForwardFrame.BorderDisplayed = false;
			this.btnForwardFrame.FlatAppearance.BorderColor = System.Drawing.Color.White;
			this.btnForwardFrame.FlatAppearance.BorderSize = 0;
			this.btnForwardFrame.FocusRectangleEnabled = false;
			this.btnForwardFrame.Font = null;
			this.btnForwardFrame.Image = null;
			this.btnForwardFrame.ImageBorderColor = System.Drawing.Color.FromArgb(120, 120, 120);
			this.btnForwardFrame.ImageBorderEnabled = false;
			this.btnForwardFrame.ImageDropShadow = true;
			this.btnForwardFrame.ImageFocused = ((System.Drawing.Image)(resources.GetObject("btnForwardFrame.ImageFocused")));
			this.btnForwardFrame.ImageInactive = ((System.Drawing.Image)(resources.GetObject("btnForwardFrame.ImageInactive")));
			this.btnForwardFrame.ImageMouseOver = ((System.Drawing.Image)(resources.GetObject("btnForwardFrame.ImageMouseOver")));
			this.btnForwardFrame.ImageNormal = ((System.Drawing.Image)(resources.GetObject("btnForwardFrame.ImageNormal")));
			this.btnForwardFrame.ImagePressed = ((System.Drawing.Image)(resources.GetObject("btnForwardFrame.ImagePressed")));
			this.btnForwardFrame.InnerBorderColor = System.Drawing.Color.FromArgb(120, 120, 120);
			this.btnForwardFrame.InnerBorderColor_Focus = System.Drawing.Color.FromArgb(120, 120, 120);
			this.btnForwardFrame.InnerBorderColor_MouseOver = System.Drawing.Color.FromArgb(120, 120, 120);
			this.btnForwardFrame.Name = "btnForwardFrame";
			this.btnForwardFrame.OffsetPressedContent = false;
			this.btnForwardFrame.StretchImage = true;
			this.btnForwardFrame.TextDropShadow = true;
			this.generalToolTip.SetToolTip(this.btnForwardFrame, resources.GetString("btnForwardFrame.ToolTip"));
			this.btnForwardFrame.UseVisualStyleBackColor = false;
			this.btnForwardFrame.Click += new System.EventHandler(this.btnForwardFrame_Click);
			// 
			// btnExit
			// 
			this.btnExit.AccessibleDescription = null;
			this.btnExit.AccessibleName = null;
			resources.ApplyResources(this.btnExit, "btnExit");
			this.btnExit.BackgroundDisplayed = true;
			this.btnExit.BackgroundImage = null;
			this.btnExit.BorderColor = System.Drawing.Color.FromArgb(120, 120, 120);
			this.btnExit.BorderDisplayed = false;
			this.btnExit.FlatAppearance.BorderColor = System.Drawing.Color.White;
			this.btnExit.FlatAppearance.BorderSize = 0;
			this.btnExit.FocusRectangleEnabled = false;
			this.btnExit.Font = null;
			this.btnExit.Image = null;
			this.btnExit.ImageBorderColor = System.Drawing.Color.FromArgb(120, 120, 120);
			this.btnExit.ImageBorderEnabled = false;
			this.btnExit.ImageDropShadow = true;
			this.btnExit.ImageFocused = ((System.Drawing.Image)(resources.GetObject("btnExit.ImageFocused")));
			this.btnExit.ImageInactive = ((System.Drawing.Image)(resources.GetObject("btnExit.ImageInactive")));
			this.btnExit.ImageMouseOver = ((System.Drawing.Image)(resources.GetObject("btnExit.ImageMouseOver")));
			this.btnExit.ImageNormal = ((System.Drawing.Image)(resources.GetObject("btnExit.ImageNormal")));
			this.btnExit.ImagePressed = ((System.Drawing.Image)(resources.GetObject("btnExit.ImagePressed")));
			this.btnExit.InnerBorderColor = System.Drawing.Color.FromArgb(120, 120, 120);
			this.btnExit.InnerBorderColor_Focus = System.Drawing.Color.FromArgb(120, 120, 120);
			this.btnExit.InnerBorderColor_MouseOver = System.Drawing.Color.FromArgb(120, 120, 120);
			this.btnExit.Name = "btnExit";
			this.btnExit.OffsetPressedContent = false;
			this.btnExit.StretchImage = true;
			this.btnExit.TextDropShadow = true;
			this.generalToolTip.SetToolTip(this.btnExit, resources.GetString("btnExit.ToolTip"));
			this.btnExit.UseVisualStyleBackColor = false;
			this.btnExit.Click += new System.EventHandler(this.btnExit_Click);
			// 
			// btnStart
			// 
			this.btnStart.AccessibleDescription = null;
			this.btnStart.AccessibleName = null;
			resources.ApplyResources(this.btnStart, "btnStart");
			this.btnStart.BackgroundDisplayed = true;
			this.btnStart.BackgroundImage = null;
			this.btnStart.BorderColor = System.Drawing.Color.FromArgb(120, 120, 120);
			this.btnStart.BorderDisplayed = false;
			this.btnStart.FlatAppearance.BorderColor = System.Drawing.Color.White;
			this.btnStart.FlatAppearance.BorderSize = 0;
			this.btnStart.FocusRectangleEnabled = false;
			this.btnStart.Font = null;
			this.btnStart.ForeColor = System.Drawing.Color.Red;
			this.btnStart.Image = null;
			this.btnStart.ImageBorderColor = System.Drawing.Color.FromArgb(120, 120, 120);
			this.btnStart.ImageBorderEnabled = false;
			this.btnStart.ImageDropShadow = true;
			this.btnStart.ImageFocused = ((System.Drawing.Image)(resources.GetObject("btnStart.ImageFocused")));
			this.btnStart.ImageInactive = ((System.Drawing.Image)(resources.GetObject("btnStart.ImageInactive")));
			this.btnStart.ImageMouseOver = ((System.Drawing.Image)(resources.GetObject("btnStart.ImageMouseOver")));
			this.btnStart.ImageNormal = ((System.Drawing.Image)(resources.GetObject("btnStart.ImageNormal")));
			this.btnStart.ImagePressed = ((System.Drawing.Image)(resources.GetObject("btnStart.ImagePressed")));
			this.btnStart.InnerBorderColor = System.Drawing.Color.FromArgb(120, 120, 120);
			this.btnStart.InnerBorderColor_Focus = System.Drawing.Color.FromArgb(120, 120, 120);
			this.btnStart.InnerBorderColor_MouseOver = System.Drawing.Color.FromArgb(120, 120, 120);
			this.btnStart.Name = "btnStart";
			this.btnStart.OffsetPressedContent = false;
			this.btnStart.StretchImage = true;
			this.btnStart.TextDropShadow = true;
			this.generalToolTip.SetToolTip(this.btnStart, resources.GetString("btnStart.ToolTip"));
			this.btnStart.UseVisualStyleBackColor = false;
			this.btnStart.Click += new System.EventHandler(this.btnStart_Click);
			// 
			// btnPause
			// 
			this.btnPause.AccessibleDescription = null;
			this.btnPause.AccessibleName = null;
			resources.ApplyResources(this.btnPause, "btnPause");
			this.btnPause.BackgroundDisplayed = true;
			this.btnPause.BackgroundImage = null;
			this.btnPause.BorderColor = System.Drawing.Color.FromArgb(120, 120, 120);
			this.btnPause.BorderDisplayed = false;
			this.btnPause.FlatAppearance.BorderColor = System.Drawing.Color.White;
			this.btnPause.FlatAppearance.BorderSize = 0;
			this.btnPause.FocusRectangleEnabled = false;
			this.btnPause.Font = null;
			this.btnPause.Image = null;
			this.btnPause.ImageBorderColor = System.Drawing.Color.FromArgb(120, 120, 120);
			this.btnPause.ImageBorderEnabled = false;
			this.btnPause.ImageDropShadow = true;
			this.btnPause.ImageFocused = ((System.Drawing.Image)(resources.GetObject("btnPause.ImageFocused")));
			this.btnPause.ImageInactive = ((System.Drawing.Image)(resources.GetObject("btnPause.ImageInactive")));
			this.btnPause.ImageMouseOver = ((System.Drawing.Image)(resources.GetObject("btnPause.ImageMouseOver")));
			this.btnPause.ImageNormal = ((System.Drawing.Image)(resources.GetObject("btnPause.ImageNormal")));
			this.btnPause.ImagePressed = ((System.Drawing.Image)(resources.GetObject("btnPause.ImagePressed")));
			this.btnPause.InnerBorderColor = System.Drawing.Color.FromArgb(120, 120, 120);
			this.btnPause.InnerBorderColor_Focus = System.Drawing.Color.FromArgb(120, 120, 120);
			this.btnPause.InnerBorderColor_MouseOver = System.Drawing.Color.FromArgb(120, 120, 120);
			this.btnPause.Name = "btnPause";
			this.btnPause.OffsetPressedContent = false;
			this.btnPause.StretchImage = true;
			this.btnPause.TextDropShadow = true;
			this.generalToolTip.SetToolTip(this.btnPause, resources.GetString("btnPause.ToolTip"));
			this.btnPause.UseVisualStyleBackColor = false;
			this.btnPause.Click += new System.EventHandler(this.btnPause_Click);
			// 
			// trckBar
			// 
			this.trckBar.AccessibleDescription = null;
			this.trckBar.AccessibleName = null;
			resources.ApplyResources(this.trckBar, "trckBar");
			this.trckBar.BackgroundImage = null;
			this.trckBar.Font = null;
			this.trckBar.Name = "trckBar";
			this.generalToolTip.SetToolTip(this.trckBar, resources.GetString("trckBar.ToolTip"));
			this.trckBar.ValueChanged += new System.EventHandler(this.trckBar_ValueChanged);
			// 
			// lblCurrentTime
			// 
			this.lblCurrentTime.AccessibleDescription = null;
			this.lblCurrentTime.AccessibleName = null;
			resources.ApplyResources(this.lblCurrentTime, "lblCurrentTime");
			this.lblCurrentTime.Font = null;
			this.lblCurrentTime.ForeColor = System.Drawing.Color.Red;
			this.lblCurrentTime.Name = "lblCurrentTime";
			this.generalToolTip.SetToolTip(this.lblCurrentTime, resources.GetString("lblCurrentTime.ToolTip"));
			// 
			// lblTotalTime
			// 
			this.lblTotalTime.AccessibleDescription = null;
			this.lblTotalTime.AccessibleName = null;
			resources.ApplyResources(this.lblTotalTime, "lblTotalTime");
			this.lblTotalTime.Font = null;
			this.lblTotalTime.ForeColor = System.Drawing.Color.Red;
			this.lblTotalTime.Name = "lblTotalTime";
			this.generalToolTip.SetToolTip(this.lblTotalTime, resources.GetString("lblTotalTime.ToolTip"));
			// 
			// txtBoxPath
			// 
			this.txtBoxPath.AccessibleDescription = null;
			this.txtBoxPath.AccessibleName = null;
			resources.ApplyResources(this.txtBoxPath, "txtBoxPath");
			this.txtBoxPath.BackColor = System.Drawing.Color.Gainsboro;
			this.txtBoxPath.BackgroundImage = null;
			this.txtBoxPath.Font = null;
			this.txtBoxPath.Name = "txtBoxPath";
			this.txtBoxPath.ReadOnly = true;
			this.generalToolTip.SetToolTip(this.txtBoxPath, resources.GetString("txtBoxPath.ToolTip"));
			this.txtBoxPath.TextChanged += new System.EventHandler(this.txtBoxPath_TextChanged);
			// 
			// btnRootFolderList
			// 
			this.btnRootFolderList.AccessibleDescription = null;
			this.btnRootFolderList.AccessibleName = null;
			resources.ApplyResources(this.btnRootFolderList, "btnRootFolderList");
			this.btnRootFolderList.BackColor = System.Drawing.Color.FromArgb(44, 44, 44);
			this.btnRootFolderList.BackgroundImage = null;
			this.btnRootFolderList.Font = null;
			this.btnRootFolderList.ForeColor = System.Drawing.Color.Red;
			this.btnRootFolderList.Name = "btnRootFolderList";
			this.generalToolTip.SetToolTip(this.btnRootFolderList, resources.GetString("btnRootFolderList.ToolTip"));
			this.btnRootFolderList.UseVisualStyleBackColor = false;
			this.btnRootFolderList.Click += new System.EventHandler(this.btnRootFolderList_Click);
			// 
			// dateTimePicker
			// 
			this.dateTimePicker.AccessibleDescription = null;
			this.dateTimePicker.AccessibleName = null;
			resources.ApplyResources(this.dateTimePicker, "dateTimePicker");
			this.dateTimePicker.BackgroundImage = null;
			this.dateTimePicker.CalendarFont = null;
			this.dateTimePicker.CalendarTitleBackColor = System.Drawing.SystemColors.ControlText;
			this.dateTimePicker.CustomFormat = null;
			this.dateTimePicker.Font = null;
			this.dateTimePicker.Name = "dateTimePicker";
			this.generalToolTip.SetToolTip(this.dateTimePicker, resources.GetString("dateTimePicker.ToolTip"));
			this.dateTimePicker.ValueChanged += new System.EventHandler(this.dateTimePicker_ValueChanged);
			// 
			// cmbCamera
			// 
			this.cmbCamera.AccessibleDescription = null;
			this.cmbCamera.AccessibleName = null;
			resources.ApplyResources(this.cmbCamera, "cmbCamera");
			this.cmbCamera.BackColor = System.Drawing.Color.Gainsboro;
			this.cmbCamera.BackgroundImage = null;
			this.cmbCamera.DrawMode = System.Windows.Forms.DrawMode.OwnerDrawFixed;
			this.cmbCamera.DropDownWidth = 250;
			this.cmbCamera.Font = null;
			this.cmbCamera.Name = "cmbCamera";
			this.cmbCamera.Sorted = true;
			this.generalToolTip.SetToolTip(this.cmbCamera, resources.GetString("cmbCamera.ToolTip"));
			this.cmbCamera.DrawItem += new System.Windows.Forms.DrawItemEventHandler(this.cmbList_DrawItem);
			this.cmbCamera.SelectedIndexChanged += new System.EventHandler(this.cmbCamera_SelectedIndexChanged);
			this.cmbCamera.KeyPress += new System.Windows.Forms.KeyPressEventHandler(this.cmbCamera_KeyPress);
			// 
			// cmbChannel
			// 
			this.cmbChannel.AccessibleDescription = null;
			this.cmbChannel.AccessibleName = null;
			resources.ApplyResources(this.cmbChannel, "cmbChannel");
			this.cmbChannel.BackColor = System.Drawing.Color.Gainsboro;
			this.cmbChannel.BackgroundImage = null;
			this.cmbChannel.DrawMode = System.Windows.Forms.DrawMode.OwnerDrawFixed;
			this.cmbChannel.Font = null;
			this.cmbChannel.FormattingEnabled = true;
			this.cmbChannel.Name = "cmbChannel";
			this.generalToolTip.SetToolTip(this.cmbChannel, resources.GetString("cmbChannel.ToolTip"));
			this.cmbChannel.DrawItem += new System.Windows.Forms.DrawItemEventHandler(this.cmbList_DrawItem);
			this.cmbChannel.SelectedIndexChanged += new System.EventHandler(this.cmbChannel_SelectedIndexChanged);
			this.cmbChannel.KeyPress += new System.Windows.Forms.KeyPressEventHandler(this.cmbChannel_KeyPress);
			// 
			// listViewFiles
			// 
			this.listViewFiles.AccessibleDescription = null;
			this.listViewFiles.AccessibleName = null;
			resources.ApplyResources(this.listViewFiles, "listViewFiles");
			this.listViewFiles.AutoArrange = false;
			this.listViewFiles.BackColor = System.Drawing.Color.Gainsboro;
			this.listViewFiles.BackgroundImage = null;
			this.listViewFiles.CausesValidation = false;
			this.listViewFiles.Columns.AddRange(new System.Windows.Forms.ColumnHeader[] {
			this.colName});
			this.listViewFiles.ContextMenuStrip = this.fileListContextMenu;
			this.listViewFiles.Font = null;
			this.listViewFiles.FullRowSelect = true;
			this.listViewFiles.GridLines = true;
			this.listViewFiles.HideSelection = false;
			this.listViewFiles.MultiSelect = false;
			this.listViewFiles.Name = "listViewFiles";
			this.listViewFiles.Sorting = System.Windows.Forms.SortOrder.Ascending;
			this.generalToolTip.SetToolTip(this.listViewFiles, resources.GetString("listViewFiles.ToolTip"));
			this.listViewFiles.UseCompatibleStateImageBehavior = false;
			this.listViewFiles.View = System.Windows.Forms.View.Details;
			this.listViewFiles.DoubleClick += new System.EventHandler(this.listViewFiles_DoubleClick);
			// 
			// colName
			// 
			resources.ApplyResources(this.colName, "colName");
			// 
			// fileListContextMenu
			// 
			this.fileListContextMenu.AccessibleDescription = null;
			this.fileListContextMenu.AccessibleName = null;
			resources.ApplyResources(this.fileListContextMenu, "fileListContextMenu");
			this.fileListContextMenu.BackgroundImage = null;
			this.fileListContextMenu.Font = null;
			this.fileListContextMenu.Items.AddRange(new System.Windows.Forms.ToolStripItem[] {
			this.refreshMenuItem,
			this.playMenuItem,
			this.cyclePlayMenuItem});
			this.fileListContextMenu.Name = "fileListContextMenu";
			this.generalToolTip.SetToolTip(this.fileListContextMenu, resources.GetString("fileListContextMenu.ToolTip"));
			// 
			// refreshMenuItem
			// 
			this.refreshMenuItem.AccessibleDescription = null;
			this.refreshMenuItem.AccessibleName = null;
			resources.ApplyResources(this.refreshMenuItem, "refreshMenuItem");
			this.refreshMenuItem.BackgroundImage = null;
			this.refreshMenuItem.Name = "refreshMenuItem";
			this.refreshMenuItem.Click += new System.EventHandler(this.refreshMenuItem_Click);
			// 
			// playMenuItem
			// 
			this.playMenuItem.AccessibleDescription = null;
			this.playMenuItem.AccessibleName = null;
			resources.ApplyResources(this.playMenuItem, "playMenuItem");
			this.playMenuItem.BackgroundImage = null;
			this.playMenuItem.Name = "playMenuItem";
			this.playMenuItem.Click += new System.EventHandler(this.playMenuItem_Click);
			// 
			// cyclePlayMenuItem
			// 
			this.cyclePlayMenuItem.AccessibleDescription = null;
			this.cyclePlayMenuItem.AccessibleName = null;
			resources.ApplyResources(this.cyclePlayMenuItem, "cyclePlayMenuItem");
			this.cyclePlayMenuItem.BackgroundImage = null;
			this.cyclePlayMenuItem.Name = "cyclePlayMenuItem";
			this.cyclePlayMenuItem.ShortcutKeyDisplayString = null;
			this.cyclePlayMenuItem.Click += new System.EventHandler(this.cyclePlayMenuItem_Click);
			// 
			// timerPlay
			// 
			this.timerPlay.Interval = 50;
			this.timerPlay.Tick += new System.EventHandler(this.timerPlay_Tick);
			// 
			// btnRefresh
			// 
			this.btnRefresh.AccessibleDescription = null;
			this.btnRefresh.AccessibleName = null;
			resources.ApplyResources(this.btnRefresh, "btnRefresh");
			this.btnRefresh.BackgroundImage = null;
			this.btnRefresh.Font = null;
			this.btnRefresh.ForeColor = System.Drawing.Color.Red;
			this.btnRefresh.Name = "btnRefresh";
			this.generalToolTip.SetToolTip(this.btnRefresh, resources.GetString("btnRefresh.ToolTip"));
			this.btnRefresh.UseVisualStyleBackColor = false;
			this.btnRefresh.Click += new System.EventHandler(this.btnRefresh_Click);
			// 
			// timerNextGraphStart
			// 
			this.timerNextGraphStart.Tick += new System.EventHandler(this.timerNextGraphStart_Tick);
			// 
			// btnStop
			// 
			this.btnStop.AccessibleDescription = null;
			this.btnStop.AccessibleName = null;
			resources.ApplyResources(this.btnStop, "btnStop");
			this.btnStop.BackgroundDisplayed = true;
			this.btnStop.BackgroundImage = null;
			this.btnStop.BorderColor = System.Drawing.Color.FromArgb(120, 120, 120);
			this.btnStop.BorderDisplayed = false;
			this.btnStop.FlatAppearance.BorderColor = System.Drawing.Color.White;
			this.btnStop.FlatAppearance.BorderSize = 0;
			this.btnStop.FocusRectangleEnabled = false;
			this.btnStop.Font = null;
			this.btnStop.ForeColor = System.Drawing.Color.Red;
			this.btnStop.Image = null;
			this.btnStop.ImageBorderColor = System.Drawing.Color.FromArgb(120, 120, 120);
			this.btnStop.ImageBorderEnabled = false;
			this.btnStop.ImageDropShadow = true;
			this.btnStop.ImageFocused = ((System.Drawing.Image)(resources.GetObject("btnStop.ImageFocused")));
			this.btnStop.ImageInactive = ((System.Drawing.Image)(resources.GetObject("btnStop.ImageInactive")));
			this.btnStop.ImageMouseOver = ((System.Drawing.Image)(resources.GetObject("btnStop.ImageMouseOver")));
			this.btnStop.ImageNormal = ((System.Drawing.Image)(resources.GetObject("btnStop.ImageNormal")));
			this.btnStop.ImagePressed = ((System.Drawing.Image)(resources.GetObject("btnStop.ImagePressed")));
			this.btnStop.InnerBorderColor = System.Drawing.Color.FromArgb(120, 120, 120);
			this.btnStop.InnerBorderColor_Focus = System.Drawing.Color.FromArgb(120, 120, 120);
			this.btnStop.InnerBorderColor_MouseOver = System.Drawing.Color.FromArgb(120, 120, 120);
			this.btnStop.Name = "btnStop";
			this.btnStop.OffsetPressedContent = false;
			this.btnStop.StretchImage = true;
			this.btnStop.TextDropShadow = true;
			this.generalToolTip.SetToolTip(this.btnStop, resources.GetString("btnStop.ToolTip"));
			this.btnStop.UseVisualStyleBackColor = false;
			this.btnStop.Click += new System.EventHandler(this.btnStop_Click);
			// 
			// btnPlayRate4
			// 
			this.btnPlayRate4.AccessibleDescription = null;
			this.btnPlayRate4.AccessibleName = null;
			resources.ApplyResources(this.btnPlayRate4, "btnPlayRate4");
			this.btnPlayRate4.BackgroundDisplayed = true;
			this.btnPlayRate4.BackgroundImage = null;
			this.btnPlayRate4.BorderColor = System.Drawing.Color.FromArgb(120, 120, 120);
			this.btnPlayRate4.BorderDisplayed = false;
			this.btnPlayRate4.FlatAppearance.BorderColor = System.Drawing.Color.White;
			this.btnPlayRate4.FlatAppearance.BorderSize = 0;
			this.btnPlayRate4.FocusRectangleEnabled = false;
			this.btnPlayRate4.Font = null;
			this.btnPlayRate4.ForeColor = System.Drawing.Color.Red;
			this.btnPlayRate4.Image = null;
			this.btnPlayRate4.ImageBorderColor = System.Drawing.Color.FromArgb(120, 120, 120);
			this.btnPlayRate4.ImageBorderEnabled = false;
			this.btnPlayRate4.ImageDropShadow = true;
			this.btnPlayRate4.ImageFocused = ((System.Drawing.Image)(resources.GetObject("btnPlayRate4.ImageFocused")));
			this.btnPlayRate4.ImageInactive = ((System.Drawing.Image)(resources.GetObject("btnPlayRate4.ImageInactive")));
			this.btnPlayRate4.ImageMouseOver = ((System.Drawing.Image)(resources.GetObject("btnPlayRate4.ImageMouseOver")));
			this.btnPlayRate4.ImageNormal = ((System.Drawing.Image)(resources.GetObject("btnPlayRate4.ImageNormal")));
			this.btnPlayRate4.ImagePressed = ((System.Drawing.Image)(resources.GetObject("btnPlayRate4.ImagePressed")));
			this.btnPlayRate4.InnerBorderColor = System.Drawing.Color.FromArgb(120, 120, 120);
			this.btnPlayRate4.InnerBorderColor_Focus = System.Drawing.Color.FromArgb(120, 120, 120);
			this.btnPlayRate4.InnerBorderColor_MouseOver = System.Drawing.Color.FromArgb(120, 120, 120);
			this.btnPlayRate4.Name = "btnPlayRate4";
			this.btnPlayRate4.OffsetPressedContent = false;
			this.btnPlayRate4.StretchImage = true;
			this.btnPlayRate4.TextDropShadow = true;
			this.generalToolTip.SetToolTip(this.btnPlayRate4, resources.GetString("btnPlayRate4.ToolTip"));
			this.btnPlayRate4.UseVisualStyleBackColor = false;
			this.btnPlayRate4.Click += new System.EventHandler(this.btnPlayRate_Click);
			// 
			// btnPlayRate2
			// 
			this.btnPlayRate2.AccessibleDescription = null;
			this.btnPlayRate2.AccessibleName = null;
			resources.ApplyResources(this.btnPlayRate2, "btnPlayRate2");
			this.btnPlayRate2.BackgroundDisplayed = true;
			this.btnPlayRate2.BackgroundImage = null;
			this.btnPlayRate2.BorderColor = System.Drawing.Color.FromArgb(120, 120, 120);
			this.btnPlayRate2.BorderDisplayed = false;
			this.btnPlayRate2.FlatAppearance.BorderColor = System.Drawing.Color.White;
			this.btnPlayRate2.FlatAppearance.BorderSize = 0;
			this.btnPlayRate2.FocusRectangleEnabled = false;
			this.btnPlayRate2.Font = null;
			this.btnPlayRate2.ForeColor = System.Drawing.Color.Red;
			this.btnPlayRate2.Image = null;
			this.btnPlayRate2.ImageBorderColor = System.Drawing.Color.FromArgb(120, 120, 120);
			this.btnPlayRate2.ImageBorderEnabled = false;
			this.btnPlayRate2.ImageDropShadow = true;
			this.btnPlayRate2.ImageFocused = ((System.Drawing.Image)(resources.GetObject("btnPlayRate2.ImageFocused")));
			this.btnPlayRate2.ImageInactive = ((System.Drawing.Image)(resources.GetObject("btnPlayRate2.ImageInactive")));
			this.btnPlayRate2.ImageMouseOver = ((System.Drawing.Image)(resources.GetObject("btnPlayRate2.ImageMouseOver")));
			this.btnPlayRate2.ImageNormal = ((System.Drawing.Image)(resources.GetObject("btnPlayRate2.ImageNormal")));
			this.btnPlayRate2.ImagePressed = ((System.Drawing.Image)(resources.GetObject("btnPlayRate2.ImagePressed")));
			this.btnPlayRate2.InnerBorderColor = System.Drawing.Color.FromArgb(120, 120, 120);
			this.btnPlayRate2.InnerBorderColor_Focus = System.Drawing.Color.FromArgb(120, 120, 120);
			this.btnPlayRate2.InnerBorderColor_MouseOver = System.Drawing.Color.FromArgb(120, 120, 120);
			this.btnPlayRate2.Name = "btnPlayRate2";
			this.btnPlayRate2.OffsetPressedContent = false;
			this.btnPlayRate2.StretchImage = true;
			this.btnPlayRate2.TextDropShadow = true;
			this.generalToolTip.SetToolTip(this.btnPlayRate2, resources.GetString("btnPlayRate2.ToolTip"));
			this.btnPlayRate2.UseVisualStyleBackColor = false;
			this.btnPlayRate2.Click += new System.EventHandler(this.btnPlayRate_Click);
			// 
			// btnPlayRate1
			// 
			this.btnPlayRate1.AccessibleDescription = null;
			this.btnPlayRate1.AccessibleName = null;
			resources.ApplyResources(this.btnPlayRate1, "btnPlayRate1");
			this.btnPlayRate1.BackgroundDisplayed = true;
			this.btnPlayRate1.BackgroundImage = null;
			this.btnPlayRate1.BorderColor = System.Drawing.Color.FromArgb(120, 120, 120);
			this.btnPlayRate1.BorderDisplayed = false;
			this.btnPlayRate1.FlatAppearance.BorderColor = System.Drawing.Color.White;
			this.btnPlayRate1.FlatAppearance.BorderSize = 0;
			this.btnPlayRate1.FocusRectangleEnabled = false;
			this.btnPlayRate1.Font = null;
			this.btnPlayRate1.ForeColor = System.Drawing.Color.Red;
			this.btnPlayRate1.Image = null;
			this.btnPlayRate1.ImageBorderColor = System.Drawing.Color.FromArgb(120, 120, 120);
			this.btnPlayRate1.ImageBorderEnabled = false;
			this.btnPlayRate1.ImageDropShadow = true;
			this.btnPlayRate1.ImageFocused = ((System.Drawing.Image)(resources.GetObject("btnPlayRate1.ImageFocused")));
			this.btnPlayRate1.ImageInactive = ((System.Drawing.Image)(resources.GetObject("btnPlayRate1.ImageInactive")));
			this.btnPlayRate1.ImageMouseOver = ((System.Drawing.Image)(resources.GetObject("btnPlayRate1.ImageMouseOver")));
			this.btnPlayRate1.ImageNormal = ((System.Drawing.Image)(resources.GetObject("btnPlayRate1.ImageNormal")));
			this.btnPlayRate1.ImagePressed = ((System.Drawing.Image)(resources.GetObject("btnPlayRate1.ImagePressed")));
			this.btnPlayRate1.InnerBorderColor = System.Drawing.Color.FromArgb(120, 120, 120);
			this.btnPlayRate1.InnerBorderColor_Focus = System.Drawing.Color.FromArgb(120, 120, 120);
			this.btnPlayRate1.InnerBorderColor_MouseOver = System.Drawing.Color.FromArgb(120, 120, 120);
			this.btnPlayRate1.Name = "btnPlayRate1";
			this.btnPlayRate1.OffsetPressedContent = false;
			this.btnPlayRate1.StretchImage = true;
			this.btnPlayRate1.TextDropShadow = true;
			this.generalToolTip.SetToolTip(this.btnPlayRate1, resources.GetString("btnPlayRate1.ToolTip"));
			this.btnPlayRate1.UseVisualStyleBackColor = false;
			this.btnPlayRate1.Click += new System.EventHandler(this.btnPlayRate_Click);
			// 
			// trkBarVolume
			// 
			this.trkBarVolume.AccessibleDescription = null;
			this.trkBarVolume.AccessibleName = null;
			resources.ApplyResources(this.trkBarVolume, "trkBarVolume");
			this.trkBarVolume.BackgroundImage = null;
			this.trkBarVolume.Font = null;
			this.trkBarVolume.Minimum = -100000;
			this.trkBarVolume.Name = "trkBarVolume";
			this.trkBarVolume.TickFrequency = 10000;
			this.generalToolTip.SetToolTip(this.trkBarVolume, resources.GetString("trkBarVolume.ToolTip"));
			this.trkBarVolume.Value = -100000;
			this.trkBarVolume.ValueChanged += new System.EventHandler(this.trkBarVolume_ValueChanged);
			// 
			// begTimePicker
			// 
			this.begTimePicker.AccessibleDescription = null;
			this.begTimePicker.AccessibleName = null;
			resources.ApplyResources(this.begTimePicker, "begTimePicker");
			this.begTimePicker.BackgroundImage = null;
			this.begTimePicker.CalendarFont = null;
			this.begTimePicker.Font = null;
			this.begTimePicker.Format = System.Windows.Forms.DateTimePickerFormat.Custom;
			this.begTimePicker.Name = "begTimePicker";
			this.begTimePicker.ShowUpDown = true;
			this.generalToolTip.SetToolTip(this.begTimePicker, resources.GetString("begTimePicker.ToolTip"));
			this.begTimePicker.Validated += new System.EventHandler(this.timePicker_Validated);
			this.begTimePicker.Validating += new System.ComponentModel.CancelEventHandler(this.timePicker_Validating);
			this.begTimePicker.KeyPress += new System.Windows.Forms.KeyPressEventHandler(this.timePicker_KeyPress);
			// 
			// endTimePicker
			// 
			this.endTimePicker.AccessibleDescription = null;
			this.endTimePicker.AccessibleName = null;
			resources.ApplyResources(this.endTimePicker, "endTimePicker");
			this.endTimePicker.BackgroundImage = null;
			this.endTimePicker.CalendarFont = null;
			this.endTimePicker.Font = null;
			this.endTimePicker.Format = System.Windows.Forms.DateTimePickerFormat.Custom;
			this.endTimePicker.Name = "endTimePicker";
			this.endTimePicker.ShowUpDown = true;
			this.generalToolTip.SetToolTip(this.endTimePicker, resources.GetString("endTimePicker.ToolTip"));
			this.endTimePicker.Validated += new System.EventHandler(this.timePicker_Validated);
			this.endTimePicker.Validating += new System.ComponentModel.CancelEventHandler(this.timePicker_Validating);
			this.endTimePicker.KeyPress += new System.Windows.Forms.KeyPressEventHandler(this.timePicker_KeyPress);
			// 
			// label1
			// 
			this.label1.AccessibleDescription = null;
			this.label1.AccessibleName = null;
			resources.ApplyResources(this.label1, "label1");
			this.label1.Font = null;
			this.label1.ForeColor = System.Drawing.Color.Red;
			this.label1.Name = "label1";
			this.generalToolTip.SetToolTip(this.label1, resources.GetString("label1.ToolTip"));
			// 
			// label2
			// 
			this.label2.AccessibleDescription = null;
			this.label2.AccessibleName = null;
			resources.ApplyResources(this.label2, "label2");
			this.label2.Font = null;
			this.label2.ForeColor = System.Drawing.Color.Red;
			this.label2.Name = "label2";
			this.generalToolTip.SetToolTip(this.label2, resources.GetString("label2.ToolTip"));
			// 
			// label3
			// 
			this.label3.AccessibleDescription = null;
			this.label3.AccessibleName = null;
			resources.ApplyResources(this.label3, "label3");
			this.label3.Font = null;
			this.label3.ForeColor = System.Drawing.Color.Red;
			this.label3.Name = "label3";
			this.generalToolTip.SetToolTip(this.label3, resources.GetString("label3.ToolTip"));
			// 
			// videoPanelB
			// 
			this.videoPanelB.AccessibleDescription = null;
			this.videoPanelB.AccessibleName = null;
			this.videoPanelB.AlarmBorderColor = System.Drawing.Color.Red;
			this.videoPanelB.AlarmBorderWidth = 0;
			resources.ApplyResources(this.videoPanelB, "videoPanelB");
			this.videoPanelB.BackColor = System.Drawing.Color.FromArgb(44, 44, 44);
			this.videoPanelB.BackgroundImage = null;
			this.videoPanelB.BorderColor = System.Drawing.Color.Gray;
			this.videoPanelB.BorderWidth = 0;
			this.videoPanelB.BottomStatusText = "";
			this.videoPanelB.ContextMenuStrip = this.panelContextMenu;
			this.videoPanelB.Font = null;
			this.videoPanelB.Name = "videoPanelB";
			this.videoPanelB.statusText = "";
			this.generalToolTip.SetToolTip(this.videoPanelB, resources.GetString("videoPanelB.ToolTip"));
			// 
			// panelContextMenu
			// 
			this.panelContextMenu.AccessibleDescription = null;
			this.panelContextMenu.AccessibleName = null;
			resources.ApplyResources(this.panelContextMenu, "panelContextMenu");
			this.panelContextMenu.BackgroundImage = null;
			this.panelContextMenu.Font = null;
			this.panelContextMenu.Items.AddRange(new System.Windows.Forms.ToolStripItem[] {
			this.captureMenuItem});
			this.panelContextMenu.Name = "panelContextMenu";
			this.generalToolTip.SetToolTip(this.panelContextMenu, resources.GetString("panelContextMenu.ToolTip"));
			// 
			// captureMenuItem
			// 
			this.captureMenuItem.AccessibleDescription = null;
			this.captureMenuItem.AccessibleName = null;
			resources.ApplyResources(this.captureMenuItem, "captureMenuItem");
			this.captureMenuItem.BackgroundImage = null;
			this.captureMenuItem.Name = "captureMenuItem";
			this.captureMenuItem.ShortcutKeyDisplayString = null;
			this.captureMenuItem.Click += new System.EventHandler(this.captureMenuItem_Click);
			// 
			// videoPanelA
			// 
			this.videoPanelA.AccessibleDescription = null;
			this.videoPanelA.AccessibleName = null;
			this.videoPanelA.AlarmBorderColor = System.Drawing.Color.Red;
			this.videoPanelA.AlarmBorderWidth = 0;
			resources.ApplyResources(this.videoPanelA, "videoPanelA");
			this.videoPanelA.BackColor = System.Drawing.Color.FromArgb(44, 44, 44);
			this.videoPanelA.BackgroundImage = null;
			this.videoPanelA.BorderColor = System.Drawing.Color.Gray;
			this.videoPanelA.BorderStyle = System.Windows.Forms.BorderStyle.Fixed3D;
			this.videoPanelA.BorderWidth = 2;
			this.videoPanelA.BottomStatusText = "";
			this.videoPanelA.ContextMenuStrip = this.panelContextMenu;
			this.videoPanelA.Font = null;
			this.videoPanelA.Name = "videoPanelA";
			this.videoPanelA.statusText = "";
			this.generalToolTip.SetToolTip(this.videoPanelA, resources.GetString("videoPanelA.ToolTip"));
			// 
			// rootFolderDataSet
			// 
			this.rootFolderDataSet.DataSetName = "RootFoldersDataSet";
			this.rootFolderDataSet.Tables.AddRange(new System.Data.DataTable[] {
			this.rootFolders});
			// 
			// rootFolders
			// 
			this.rootFolders.Columns.AddRange(new System.Data.DataColumn[] {
			this.dataColumn1});
			this.rootFolders.TableName = "RootFolders";
			// 
			// dataColumn1
			// 
			this.dataColumn1.Caption = "Папка с полным путём доступа";
			this.dataColumn1.ColumnName = "folder";
			// 
			// PlayerForm
			// 
			this.AccessibleDescription = null;
			this.AccessibleName = null;
			resources.ApplyResources(this, "$this");
			this.AutoScaleMode = System.Windows.Forms.AutoScaleMode.Font;
			this.BackColor = System.Drawing.Color.FromArgb(44, 44, 44);
			this.BackgroundImage = null;
			this.Controls.Add(this.endTimePicker);
			this.Controls.Add(this.label3);
			this.Controls.Add(this.label2);
			this.Controls.Add(this.begTimePicker);
			this.Controls.Add(this.label1);
			this.Controls.Add(this.trkBarVolume);
			this.Controls.Add(this.btnPlayRate1);
			this.Controls.Add(this.btnPlayRate2);
			this.Controls.Add(this.btnPlayRate4);
			this.Controls.Add(this.btnStop);
			this.Controls.Add(this.videoPanelB);
			this.Controls.Add(this.btnRefresh);
			this.Controls.Add(this.videoPanelA);
			this.Controls.Add(this.listViewFiles);
			this.Controls.Add(this.cmbChannel);
			this.Controls.Add(this.cmbCamera);
			this.Controls.Add(this.dateTimePicker);
			this.Controls.Add(this.btnRootFolderList);
			this.Controls.Add(this.txtBoxPath);
			this.Controls.Add(this.lblTotalTime);
			this.Controls.Add(this.lblCurrentTime);
			this.Controls.Add(this.trckBar);
			this.Controls.Add(this.btnPause);
			this.Controls.Add(this.btnStart);
			this.Controls.Add(this.btnExit);
			this.Controls.Add(this.btnForwardFrame);
			this.Controls.Add(this.btnBackwardFrame);
			this.Font = null;
			this.FormBorderStyle = System.Windows.Forms.FormBorderStyle.Fixed3D;
			this.Name = "PlayerForm";
			this.generalToolTip.SetToolTip(this, resources.GetString("$this.ToolTip"));
			this.Load += new System.EventHandler(this.PlayerForm_Load);
			this.FormClosing += new System.Windows.Forms.FormClosingEventHandler(this.PlayerForm_FormClosing);
			((System.ComponentModel.ISupportInitialize)(this.trckBar)).EndInit();
			this.fileListContextMenu.ResumeLayout(false);
			((System.ComponentModel.ISupportInitialize)(this.trkBarVolume)).EndInit();
			this.panelContextMenu.ResumeLayout(false);
			((System.ComponentModel.ISupportInitialize)(this.rootFolderDataSet)).EndInit();
			((System.ComponentModel.ISupportInitialize)(this.rootFolders)).EndInit();
			this.ResumeLayout(false);
			this.PerformLayout();
		}

		#endregion

		#region События кнопок

		/// <summary>
		/// Graph callbacks and FilePlayBegin call the start and stop handlers with null arguments;
		/// every failure is published instead of being thrown.
		/// </summary>
		private void btnStart_Click(object sender, EventArgs e)
		{
			try
			{
				Start();
			}
			catch (Exception ex)
			{
				ExceptionManager.Publish(ex);
			}
		}

		private void btnPause_Click(object sender, EventArgs e)
		{
			try
			{
				Pause();
			}
			catch (Exception ex)
			{
				ExceptionManager.Publish(ex);
			}
		}

		private void btnStop_Click(object sender, EventArgs e)
		{
			try
			{
				Stop();
			}
			catch (Exception ex)
			{
				ExceptionManager.Publish(ex);
			}
		}

		private void btnExit_Click(object sender, EventArgs e)
		{
			Close();
		}

		private void btnBackwardFrame_Click(object sender, EventArgs e)
		{
			if (curVideoGraph != null)
			{
				try
				{
					// Steps one frame back and leaves the buttons in their paused state.
					curVideoGraph.FrameStep(-1);
					btnPause.Enabled = false;
					btnStart.Enabled = true;
				}
				catch (Exception ex)
				{
					ExceptionManager.Publish(ex);
				}
			}
			listViewFiles.Select();
		}

		private void btnForwardFrame_Click(object sender, EventArgs e)
		{
			if (curVideoGraph != null)
			{
				try
				{
					curVideoGraph.FrameStep(1);
					btnPause.Enabled = false;
					btnStart.Enabled = true;
				}
				catch (Exception ex)
				{
					ExceptionManager.Publish(ex);
				}
			}
			listViewFiles.Select();
		}

		private void btnRootFolderList_Click(object sender, EventArgs e)
		{
			try
			{
				RootFolderListShow();
			}
			catch (Exception ex)
			{
				ExceptionManager.Publish(ex);
			}
		}

		/// <summary>
		/// Перезагружает список камер
		/// </summary>
		private void btnRefresh_Click(object sender, EventArgs e)
		{
			FolderListItem curCamera = (FolderListItem)cmbCamera.SelectedItem;
			FolderListItem curChannel = (FolderListItem)cmbChannel.SelectedItem;
			// LoadCameraList already selects the first camera, which reloads channels and files
			// before the remembered names are applied.
			LoadCameraList();

			bool called = false;
			if ((curCamera != null) && (cmbCamera.Items.Count > 0))
			{
				foreach (FolderListItem item in cmbCamera.Items)
				{
					if (item.Name == curCamera.Name)
					{
						cmbCamera.SelectedItem = item;
						called = true;
						break;
					}
				}
			}
			if (!called)
			{
				if (cmbCamera.Items.Count > 0)
					cmbCamera.SelectedIndex = 0;
			}
			else
			{
				called = false;
				if ((curChannel != null) && (cmbChannel.Items.Count > 0))
				{
					foreach (FolderListItem item in cmbChannel.Items)
					{
						if (item.Name == curChannel.Name)
						{
							cmbChannel.SelectedItem = item;
							called = true;
							break;
						}
					}
				}
				if (!called)
				{
					if (cmbChannel.Items.Count > 0)
						cmbChannel.SelectedIndex = 0;
				}
			}
		}

		/// <summary>
		/// Изменяет скорость воспроизведения видео.
		/// </summary>
		private void btnPlayRate_Click(object sender, EventArgs e)
		{
			if (curVideoGraph != null)
			{
				double oldRate = currentRate;
				BitmapButton btnCheckedButton = (BitmapButton)sender;
				// The rate is the last character of the button name: btnPlayRate4 gives 4.
				currentRate = Convert.ToDouble(btnCheckedButton.Name.Substring(btnCheckedButton.Name.Length - 1, 1));
				try
				{
					curVideoGraph.SetRate(currentRate);
					// The button for the active rate is disabled and the other two are enabled.
					switch ((int)currentRate)
					{
						case 1:
							btnPlayRate1.Enabled = false;
							btnPlayRate2.Enabled = btnPlayRate4.Enabled = true;
							break;
						case 2:
							btnPlayRate2.Enabled = false;
							btnPlayRate1.Enabled = btnPlayRate4.Enabled = true;
							break;
						case 4:
							btnPlayRate4.Enabled = false;
							btnPlayRate1.Enabled = btnPlayRate2.Enabled = true;
							break;
					}
				}
				catch (Exception ex)
				{
					// On failure the previous rate is restored and the buttons are left as they
					// were.
					currentRate = oldRate;
					ExceptionManager.Publish(ex);
				}
			}
		}

		#endregion

		#region Волшебная магия
		/// <summary>
		/// Изменяет уровень громкости проигрываемого файла или файлов в зависимости от
		/// выбранных условий.
		/// </summary>
		/// <param name="direct">Направление изменения уровня громкости.</param>
		private void StartVolumeChanged(int direct)
		{
			if (!trkBarVolume.Enabled)
				return;
			// One step is a fiftieth of the range: for -10000..0 that is 200.
			int volumeStep = (trkBarVolume.Maximum - trkBarVolume.Minimum) /  50;
			while (!volumeChangedStop.WaitOne(0, false))
			{
				if (direct == -1)	// Уменьшается
				{
					// The value is clamped to the range, and reaching either end ends the change.
					trkBarVolume.Value = Math.Max(trkBarVolume.Value - volumeStep, trkBarVolume.Minimum);
					if (trkBarVolume.Value == trkBarVolume.Minimum)
						return;
				}
				else				// Увеличивается
				{
					trkBarVolume.Value = Math.Min(trkBarVolume.Value + volumeStep, trkBarVolume.Maximum);
					if (trkBarVolume.Value == trkBarVolume.Maximum)
						return;
				}
				if (!volumeChangedStop.WaitOne(0, false))	// Состояние объекта - несигнальное, выход из процедуры
					return;
				volumeChangeBlock.WaitOne(500, false);
			}
		}

		/// <summary>
		/// Изменяет текущую позицию воспроизведения видеографа curVideoGraph на один кадр при
		/// приостановленном воспроизведении.
		/// </summary>
		/// <param name="direct">Напрвление перехода по кадрам.</param>
		private void StartFrameStepGo(int direct)
		{
			while ((curVideoGraph != null) && (curVideoGraph.Status == PlayerStatus.PAUSED) && !frameStepGoStop.WaitOne(500, false))
			{ // Пока процесс не получил запрос на выход
				curVideoGraph.FrameStep(direct);
				// DoEvents lets pending messages be processed inside this loop, so the release key
				// that sets frameStepGoStop can be handled.
				Application.DoEvents();
			}
		}
		#endregion

		/// <summary>
		/// Plays the selected file from the list's context menu; the list is disabled while the
		/// graph is built.
		/// </summary>
		private void playMenuItem_Click(object sender, EventArgs e)
		{
			listViewFiles.Enabled = false;
			if (listViewFiles.SelectedItems.Count > 0)
			{
				curPlayingFile = listViewFiles.SelectedItems[0];
				FilePlayBegin((string)curPlayingFile.Tag);
			}
			listViewFiles.Enabled = true;
		}

		private void cyclePlayMenuItem_Click(object sender, EventArgs e)
		{
			listViewFiles.Enabled = false;
			if (listViewFiles.SelectedItems.Count > 0)
			{
				curPlayingFile = listViewFiles.SelectedItems[0];
				// Keeping the full path makes InitNextGraph rebuild this file after each
				// completion and makes FilePlayBegin skip the multi-file list.
				cyclePlayFileName = (string)curPlayingFile.Tag;
				FilePlayBegin(cyclePlayFileName);
			}
			listViewFiles.Enabled = true;
		}

		private void refreshMenuItem_Click(object sender, EventArgs e)
		{
			FileListRefresh();
		}

		/// <summary>
		/// One camera or channel entry that collects same-named directories from several roots;
		/// Name comes from the first directory added, and ToString returns it for drawing and
		/// sorting in the combos.
		/// </summary>
		private class FolderListItem
		{
			private List<DirectoryInfo> directoryInfos = new List<DirectoryInfo>();

			public FolderListItem(DirectoryInfo directoryInfo)
			{
				this.directoryInfos.Add(directoryInfo);
			}

			public void AddDirectoryInfo(DirectoryInfo directoryInfo)
			{
				this.directoryInfos.Add(directoryInfo);
			}

			public string Name
			{
				get
				{
					// The constructor always adds one directory and none are removed, so the
					// empty-string branch is not reached for items built here.
					if (directoryInfos.Count > 0)
						return directoryInfos[0].Name;
					return "";
				}
			}

			public List<string> FullNames
			{
				get
				{
					// A new list is built on each call, so callers may iterate it while the combos
					// change.
					List<string> ret = new List<string>();
					foreach (DirectoryInfo dirInfo in directoryInfos)
						ret.Add(dirInfo.FullName);
					return ret;
				}
			}

			public override string ToString()
			{
				return Name;
			}
		}
	}
}
