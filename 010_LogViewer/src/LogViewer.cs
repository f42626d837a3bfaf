/*
 * Provides a form that queries an event log database, shows the matching events in a grid coloured
 * by event type, and exports them to an Excel sheet built from a template. On load it reads a
 * stored retention value and fills the event-type and camera filters from distinct values found in
 * the log table. On search it runs one of three parameterised queries, chosen by the camera
 * filter, and binds the result to the grid. The single DBManager instance is connected and
 * disconnected around each operation. Cell painting and export both map the EVNAME column back to
 * EventType through GetRowType, and the export loop shares its row counter with the progress
 * callback FillProgress.
 */
using System;
using System.Collections.Generic;
using System.Windows.Forms;
using Peldatro.ExcelWrapper;
using Microsoft.ApplicationBlocks.ExceptionManagement;
using VideoSource;
using VisualComponents;
using Peldatro.ApplicationLog;

namespace LogViewer
{
    public partial class LogViewer:IPVForm
    {
        /// <summary>
        /// Next worksheet row to write during export. It starts at 6, below the column titles in
        /// row 5, and is advanced by the export loop. FillProgress reads it for the progress form
        /// and resets it to 0 at the end.
        /// </summary>
        private int ProgressExportRowCount;

        /// <summary>
        /// Holds the last search result that was not null; each such search replaces it.
        /// </summary>
        private System.Data.DataSet mainData;

        /// <summary>
        /// Retention value read from the SearchSettings table in InitForm, with a default of 20.
        /// SaveSettings compares it with numLogLiveTime when the form closes. It is not clamped to
        /// the control's range; only the control's shown value is.
        /// </summary>
        private int killDayCount = 20;
        public int KillDayCount { get { return killDayCount; } }
        
        /// <summary>
        /// Set only when the user confirms a new retention value in SaveSettings, and exposed
        /// through KillDayCountChanged.
        /// </summary>
        private bool killDayCountChanged;
        public bool KillDayCountChanged { get { return killDayCountChanged; } }


        /// <summary>
        /// Background colours per event type. LogView_CellPainting uses them for the grid and
        /// GetRowColor uses them for exported rows. VideoLossColor and NetworkErrColor hold the
        /// same RGB value.
        /// </summary>
        private System.Drawing.Color MotionColor = System.Drawing.Color.FromArgb(255, 196, 196);

        private System.Drawing.Color SensorColor = System.Drawing.Color.FromArgb(206, 227, 255);

        private System.Drawing.Color ConnectionColor = System.Drawing.Color.FromArgb(248, 248, 220);

        private System.Drawing.Color SystemColor = System.Drawing.Color.FromArgb(225, 255, 223);

        private System.Drawing.Color VideoLossColor = System.Drawing.Color.FromArgb(239, 222, 255);

        private System.Drawing.Color NetworkErrColor = System.Drawing.Color.FromArgb(239, 222, 255);

        private System.Drawing.Color UserActionColor = System.Drawing.Color.FromArgb(255, 222, 180);

        private System.Drawing.Color TestEventColor = System.Drawing.Color.FromArgb(150, 240, 100);

        private System.Drawing.Color DefaultEventColor = System.Drawing.Color.FromArgb(120, 120, 120);

        private System.Drawing.Color CamAuthColor = System.Drawing.Color.FromArgb(120, 120, 250);

        private System.Drawing.Color GroupFirmwareUpdateStartColor = System.Drawing.Color.FromArgb(120, 250, 120);

        private System.Drawing.Color GroupFirmwareUpdateFinishColor = System.Drawing.Color.FromArgb(180, 200, 100);

        private System.Drawing.Color CamFirmwareUpdateStartColor = System.Drawing.Color.FromArgb(120, 200, 100);

        private System.Drawing.Color CamFirmwareUpdateFinishColor = System.Drawing.Color.FromArgb(100, 200, 180);

        private System.Drawing.Color TemplateLoadingStartColor = System.Drawing.Color.FromArgb(150, 50, 150);

        private System.Drawing.Color TemplateLoadingFinishColor = System.Drawing.Color.FromArgb(50, 10, 250);

        private System.Drawing.Color CamResetSettingsColor = System.Drawing.Color.FromArgb(170, 200, 240);

        private System.Drawing.Color CamRebootColor = System.Drawing.Color.FromArgb(240, 200, 170);

        /// <summary>
        /// Shared by the grid's date column and the export, so both show milliseconds in the same
        /// layout.
        /// </summary>
        private string DateTimeFormat = "dd.MM.yyyy  HH:mm:ss:fff";

        /// <summary>
        /// Default path only; the constructor replaces it with the caller's value before any
        /// connection is made.
        /// </summary>
        private string dbName = "db\\syslog.fdb";

        /// <summary>
        /// One manager shared by every handler; each handler connects, works inside a transaction
        /// and disconnects again.
        /// </summary>
        DBManager.DBManager dMan = new DBManager.DBManager();

        /// <summary>
        /// Runs the designer setup before setting the icon and the database path. The path is only
        /// used later, when the Load event runs InitForm.
        /// </summary>
        public LogViewer(string dbNameParam)
        {
            InitializeComponent();
            Icon = OEMResources.Items.FormIcon;
            dbName = dbNameParam;
        }

        /// <summary>
        /// Load handler. It reads the retention setting, then fills the two filter combo boxes from
        /// the log table, all on one connection that is opened in the first region and closed in
        /// the camera region's finally block. Each region wraps its failure in its own exception
        /// type, and the outer catch wraps that again in LogViewerInitException.
        /// </summary>
        private void InitForm(object sender, EventArgs e)
        {
            try
            {
                // Moves the start picker back one day, so a first search covers the day before the
                // end picker's value.
                dateTimeBefore.Value = dateTimeBefore.Value.Subtract(new TimeSpan(1,0,0,0));
                #region "Init LogKeeper settings"
                try
                {
                    dMan.Connect(dbName);
                    
                    
                    // On first run this creates the settings table and keeps the default
                    // retention. Later runs read only the first row, and a stored value of 60 is
                    // not applied, which leaves the default in place.
                    if (!dMan.ExistsTable("SearchSettings"))
                    {
                        dMan.TransactBegin();
                        dMan.QuerryExecuteVoid("Create table SearchSettings(Name varchar(50),pValue integer)",
                                               null, -1);
                        dMan.TransactCommit();
                    }
                    else
                    {
                        dMan.TransactBegin();
                        System.Data.DataSet data =(System.Data.DataSet) dMan.QuerryExecuteSellect("Select * from SearchSettings", null, 15);
                        dMan.TransactCommit();
                        if (data != null)
                        {
                            System.Data.DataTable table = data.Tables[0];
                            if (table.Rows.Count != 0)
                                if ((int) table.Rows[0]["pValue"] != 60)
                                    killDayCount = (int) table.Rows[0]["pValue"];
                        }
                    }

                    // Clamps only what the control shows to its designer range of 10 to 55. A
                    // stored 70 shows as 55 while killDayCount stays 70, so closing the form will
                    // ask whether to save 55.
                    if (killDayCount < numLogLiveTime.Minimum)
                        numLogLiveTime.Value = numLogLiveTime.Minimum;
                    else if (killDayCount > numLogLiveTime.Maximum)
                        numLogLiveTime.Value = numLogLiveTime.Maximum;
                    else
                        numLogLiveTime.Value = killDayCount;


                }
                catch (Exception ex)
                {
                    throw new LogViewerInitLogKeeperSettingsException(ex);
                }
                #endregion

                btSearch.Focus();
                #region "Init EVTYPE combobox"
                int maxwidth = 0;
                try
                {
                    string[] names = Enum.GetNames(typeof (EventType));

                    dMan.TransactBegin();
                    System.Data.DataSet ds =
                        (System.Data.DataSet)dMan.QuerryExecuteSellect("SELECT DISTINCT EVNAME FROM log ", null, 15);
                    dMan.TransactCommit();
                    
                    // Used only as a lookup set of the event names present in the log, keyed by
                    // the EVNAME text.
                    Dictionary<string,string> currentDataBaseEvents = new Dictionary<string,string>();
                    for (int i = 0; i < ds.Tables[0].Rows.Count; i++)
                        currentDataBaseEvents.Add(ds.Tables[0].Rows[i]["EVNAME"].ToString(), "");


                    // Offers an enum member only if EnumToStr gives it display text and its name
                    // occurs in the log at load time. Camera_Video_Signal_Dissapeared is excluded
                    // outright.
                    foreach (string name in names)
                    {
                        EventType type = (EventType) Enum.Parse(typeof (EventType), name);
                        if (type != EventType.Camera_Video_Signal_Dissapeared)
                        {
                            string value = EnumToStr.TypeToString(type);
                            if ((value != "")&&(currentDataBaseEvents.ContainsKey(name)))
                            {
                                cbEVTYPE.Items.Add(EnumToStr.TypeToString(type));
                                System.Drawing.Graphics g = System.Drawing.Graphics.FromHwnd(cbEVTYPE.Handle);
                                System.Drawing.SizeF strLen = g.MeasureString(value, cbEVTYPE.Font);

                                // maxwidth keeps the widest text measured so far, plus 8 pixels of
                                // padding.
                                if (strLen.Width > maxwidth)
                                    maxwidth = (int)strLen.Width + 8;

                            }
                            if (type == EventType.All)
                                cbEVTYPE.SelectedItem = value;
                        }
                    }

                    // The drop-down widens only when the text is wider than the box, and is capped
                    // at twice the box width. A 120-pixel box whose longest entry measures 300
                    // gets a 240-pixel drop-down.
                    if (maxwidth > cbEVTYPE.Width)
                    {
                        if (maxwidth > cbEVTYPE.Width*2)
                            cbEVTYPE.DropDownWidth = cbEVTYPE.Width*2;
                        else
                            cbEVTYPE.DropDownWidth = maxwidth;
                    }

                    // Added after the loop, this entry is the one left selected, whatever the loop
                    // selected.
                    cbEVTYPE.Items.Add(Messages.AllEventType);
                    cbEVTYPE.SelectedItem = Messages.AllEventType;
                }
                catch (Exception ex)
                {
                    throw new LogViewerInitMessageTypeException(ex);
                }
                #endregion

#region "Init CAMList combobox"
                try
                {
                    dMan.TransactBegin();
                    System.Data.DataSet ds =
                        (System.Data.DataSet)dMan.QuerryExecuteSellect("SELECT DISTINCT EVIP,EVCAMNAME FROM log ", null, 15);
                    dMan.TransactCommit();
                    System.Data.DataTable cams = ds.Tables[0];
                    maxwidth = 0;
                    System.Drawing.Graphics g = System.Drawing.Graphics.FromHwnd(cbCamSellect.Handle);
                    foreach (System.Data.DataRow row in cams.Rows)
                    {
                        // Entries are built as name(ip), the exact shape that btSearch_Click
                        // splits apart again. Rows with an empty EVIP add no entry.
                        if (row["EVIP"].ToString() != "")
                        {
                            string cam = (string) row["EVCAMNAME"] + "(" + (string) row["EVIP"] + ")";
                            cbCamSellect.Items.Add(cam);

                            System.Drawing.SizeF strLen = g.MeasureString(cam, cbCamSellect.Font);

                            if (strLen.Width > maxwidth)
                                maxwidth = (int)strLen.Width + 8;
                        }
                    }

                    // The all-cameras entry goes after the cameras and is selected, so a first
                    // search is not filtered by camera.
                    cbCamSellect.Items.Add(Messages.AllCameras);
                    cbCamSellect.SelectedItem = Messages.AllCameras;

                    
                    if(maxwidth>cbCamSellect.Width)
                    {
                        if(maxwidth>cbCamSellect.Width*2)
                            cbCamSellect.DropDownWidth = cbCamSellect.Width * 2;
                        else
                            cbCamSellect.DropDownWidth = maxwidth;
                    }
                    
                }
                catch (Exception ex)
                {
                    throw new LogViewerInitCamListException(ex);
                }

                finally
                {
                    // Closes the connection opened in the settings region, after all three lookups
                    // have run.
                    dMan.Disconnect();
                }
                #endregion

                //Format DataGridColumn
                colEVDate.DefaultCellStyle.Format = DateTimeFormat;

                AppEvents.LanguageChanged += AppEvents_LanguageChanged;
                AppEvents_LanguageChanged(null);
                //Dissable export button
                btExport.Enabled = false;
            }
            catch (Exception ex)
            {
                throw new LogViewerInitException(ex);
            }
        }

        void AppEvents_LanguageChanged(object settings)
        {
        }

        /// <summary>
        /// Runs the search with the current filters and binds the rows to the grid. The button is
        /// disabled during the query. After a date error it stays disabled until a date change
        /// passes CheckDateRange. On any other failure the exception is published and the button is
        /// re-enabled.
        /// </summary>
        private void btSearch_Click(object sender, EventArgs e)
        {
            try
            {
                System.Data.DataSet ds = null;
                btSearch.Enabled = false;
                dMan.Connect(dbName);
                dMan.TransactBegin();
                DateTime dateBefore = dateTimeBefore.Value;
                DateTime dateAfter = dateTimeAfter.Value;

                // Equal dates are accepted; only a start later than the end is rejected. The
                // return still goes through the finally block, which disconnects.
                if (dateBefore > dateAfter)
                {
                    MessageBox.Show(Messages.DateAfterLesserDateBefore, Messages.Warning, MessageBoxButtons.OK,
                                    MessageBoxIcon.Exclamation);
                    return;
                }

                string queryType = "%" + cbEVTYPE.Text + "%";

                // Maps the chosen display text back to EventType. EVNAME holds the enum member
                // name, not the display text, so the member name becomes the LIKE pattern, and All
                // becomes the match-anything %.
                EventType type = EnumToStr.StringToType(cbEVTYPE.Text);

                if (type == EventType.All)
                    queryType = "%";
                else
                    queryType = type.ToString();

                // No selected item means the user typed into the editable camera box. The typed
                // text is then matched as a substring of either the camera name or the IP.
                if (cbCamSellect.SelectedItem == null)
                {
                    ds =
                     (System.Data.DataSet)
                     dMan.QuerryExecuteSellect(
                         "select EVDATE,EVNAME,EVTYPE,EVDISCRIPTION,EVCAMNAME||IIF(EVIP='','',' (')||EVIP||IIF(EVIP='','',')') as EVIPNAME from log where (EVDATE between ? and ? and EVNAME like ? and (EVCAMNAME like ? or EVIP like ?)) order by EVDATE desc",
                         new object[] { dateBefore, dateAfter, queryType, "%" + cbCamSellect.Text + "%",
                         "%" + cbCamSellect.Text + "%" }, 15);
                }
                else
                {
                    if ((string)cbCamSellect.SelectedItem != Messages.AllCameras)
                    {
                        string ip = "";
                        string camname = "";
                        // Undoes the name(ip) format built in InitForm by splitting on every '('
                        // so that a name containing brackets survives. For example, Hall(2)(abc)
                        // splits into Hall, 2) and abc). That gives camname Hall(2), and ip abc
                        // once the last character is dropped.
                        string[] splt = cbCamSellect.Text.Split(new char[1] { '(' });
                        for (int i = 0; i < splt.Length - 1; i++)
                        {
                            if (i != 0)
                                camname += "(" + splt[i];
                            else
                                camname += splt[i];
                        }

                        ip = splt[splt.Length - 1].Remove(splt[splt.Length - 1].Length - 1);

                        // Exact match on both columns, because each list entry was built from one
                        // EVCAMNAME and EVIP pair.
                        ds =
                            (System.Data.DataSet)
                            dMan.QuerryExecuteSellect(
                                "select EVDATE,EVNAME,EVTYPE,EVDISCRIPTION,EVCAMNAME||IIF(EVIP='','',' (')||EVIP||IIF(EVIP='','',')') as EVIPNAME from log where (EVDATE between ? and ? and EVNAME like ? and (EVCAMNAME =? and EVIP = ?)) order by EVDATE desc",
                                new object[] { dateBefore, dateAfter, queryType, camname, ip }, 15);
                    }
                    else
                    {
                        // For all cameras, only the date range and event name filters apply.
                        ds =
                            (System.Data.DataSet)
                            dMan.QuerryExecuteSellect(
                                "select EVDATE,EVNAME,EVTYPE,EVDISCRIPTION,EVCAMNAME||IIF(EVIP='','',' (')||EVIP||IIF(EVIP='','',')') as EVIPNAME from log where (EVDATE between ? and ? and EVNAME like ?) order by EVDATE desc",
                                new object[] { dateBefore, dateAfter, queryType }, 15);
                    }
                }

                if (ds != null)
                {
                    mainData = ds;
                    // Only the designer columns are shown; each is bound by its DataPropertyName.
                    LogView.AutoGenerateColumns = false;
                    System.Windows.Forms.BindingSource bindingSource = new BindingSource();
                    bindingSource.DataSource = ds;
                    // DataMember must equal the name of the table inside the returned DataSet, or
                    // the binding finds no rows.
                    bindingSource.DataMember = "Table";
                    

                    LogView.Columns["colEVDate"].DataPropertyName = "EVDATE";
                    LogView.Columns["colEVTYPE"].DataPropertyName = "EVTYPE";
                    LogView.Columns["colEVDiscription"].DataPropertyName = "EVDISCRIPTION";
                    LogView.Columns["colEVIPEVName"].DataPropertyName = "EVIPNAME";
                    // colEVID carries the raw EVNAME value. GetRowType parses it back into
                    // EventType to colour rows in the grid and in the export.
                    LogView.Columns["colEVID"].DataPropertyName = "EVNAME";
                    LogView.DataSource = bindingSource;
                    dMan.TransactCommit();
                    btSearch.Enabled = true;
                }
                else
                    throw new ArgumentException("Bad querry");
                
            }catch(Exception ex)
            {
                // Any failure, including a null result, is published and the button comes back so
                // the search can be run again.
                ExceptionManager.Publish(ex);
                btSearch.Enabled = true;
            }
            finally
            {
                dMan.Disconnect();
                btSearch.Focus();
            }
            
        }

        private void ChangeEVType(object sender, EventArgs e)
        {
            
        }

        /// <summary>
        /// FormClosing handler. When the spinner differs from the loaded retention value and the
        /// user answers Yes, the old killDayCount row is deleted and a new one inserted before the
        /// commit. Answering No drops the change without cancelling the close.
        /// </summary>
        private void SaveSettings(object sender, FormClosingEventArgs e)
        {
            try
            {
                int result = 0;

                if (killDayCount != (int)numLogLiveTime.Value)
                {
                    DialogResult mbResult =MessageBox.Show(Messages.ChangeLogStoreConfirmMessage, Messages.Warning,
                                    MessageBoxButtons.YesNo, MessageBoxIcon.Exclamation);

                    if (mbResult == DialogResult.Yes)
                    {
                        killDayCountChanged = true;
                        dMan.Connect(dbName);

                        dMan.TransactBegin();
                        // Deleting first keeps a single killDayCount row, and InitForm reads only
                        // the first row of the table.
                        result = dMan.QuerryExecuteVoid("delete from SearchSettings where name='killDayCount'", null, -1);
                        if (result < 0)
                        {
                            dMan.TransactBegin();
                            
                        }
                        // Updated before the insert, so the stored row and KillDayCount carry the
                        // same value.
                        killDayCount = (int)numLogLiveTime.Value;
                        dMan.QuerryExecuteVoid("INSERT into SearchSettings values(?,?)", new object[] { "killDayCount", killDayCount }, -1);
                        dMan.TransactCommit();

                    }
                }
            }
            catch (Exception ex)
            {
                ExceptionManager.Publish(ex);
            }
            finally
            {
                dMan.Disconnect();
            }
        }

        /// <summary>
        /// Runs for each cell paint and colours the cell by its row's event type, so every cell in
        /// a row gets the same colour. Header cells, whose index is -1, are left alone.
        /// </summary>
        private void LogView_CellPainting(object sender, DataGridViewCellPaintingEventArgs e)
        {
            DataGridView d = sender as DataGridView;

            //Skip header rows
            if (e.ColumnIndex < 0 || e.RowIndex < 0)
                return;

            //reading cell style from DataGridView
            DataGridViewCell cell = null;
            cell = d[e.ColumnIndex, e.RowIndex];
            if (cell != null)
            {
                // Names that cannot be parsed come back as All and fall through to
                // DefaultEventColor.
                EventType t = EventType.All;
                //reading type from EVNAME Colunm
                t = GetRowType(e.RowIndex);
                //Paint rows
                DataGridViewCellStyle style = cell.Style;
                switch (t)
                {
                    case EventType.Device_System_Event:
                        style.BackColor = SystemColor;
                        cell.Style = style;
                        break;
                    case EventType.Device_Network_Connection:
                        style.BackColor = ConnectionColor;
                        cell.Style = style;
                        break;
                    case EventType.Camera_Motion_Detection:
                        style.BackColor = MotionColor;
                        cell.Style = style;
                        break;
                    case EventType.Camera_Sensor_Input:
                        style.BackColor = SensorColor;
                        cell.Style = style;
                        break;
                    // Video loss and network errors share one colour here. Device_NetworkError
                    // uses NetworkErrColor in GetRowColor, which has the same RGB value.
                    case EventType.Camera_Video_Signal_Dissapeared:
                        style.BackColor = VideoLossColor;
                        cell.Style = style;
                        break;
                    case EventType.Device_NetworkError:
                        style.BackColor = VideoLossColor;
                        cell.Style = style;
                        break;
                    case EventType.User_Action:
                        style.BackColor = UserActionColor;
                        cell.Style = style;
                        break;
                    case EventType.Test_Event:
                        style.BackColor = TestEventColor;
                        cell.Style = style;
                        break;
                    case EventType.Group_Cameras_Authorization:
                        style.BackColor = CamAuthColor;
                        cell.Style = style;
                        break;
                    case EventType.Camera_Firmware_Update_Start:
                        style.BackColor = CamFirmwareUpdateStartColor;
                        cell.Style = style;
                        break;
                    case EventType.Camera_Firmware_Update_Finish:
                        style.BackColor = CamFirmwareUpdateFinishColor;
                        cell.Style = style;
                        break;
                    case EventType.Group_Camera_Firmware_Update_Start:
                        style.BackColor = GroupFirmwareUpdateStartColor;
                        cell.Style = style;
                        break;
                    case EventType.Group_Camera_Firmware_Update_Finish:
                        style.BackColor = GroupFirmwareUpdateFinishColor;
                        cell.Style = style;
                        break;
                    case EventType.IPEVTEMPLATE_LOADING_START:
                        style.BackColor = TemplateLoadingStartColor;
                        cell.Style = style;
                        break;
                    case EventType.IPEVTEMPLATE_LOADING_FINISH:
                        style.BackColor = TemplateLoadingFinishColor;
                        cell.Style = style;
                        break;
                    case EventType.Camera_Reset_To_Defaults:
                        style.BackColor = CamResetSettingsColor;
                        cell.Style = style;
                        break;
                    case EventType.Camera_Reboot:
                        style.BackColor = CamRebootColor;
                        cell.Style = style;
                        break;
                    default:
                        style.BackColor = DefaultEventColor;
                        cell.Style = style;
                        break;
                }

            }
            else
                return;
        }

        /// <summary>
        /// Parses the EVNAME cell by enum member name. A null cell, an unknown name or an
        /// out-of-range row index all land in the empty catch and return All.
        /// </summary>
        private EventType GetRowType(int rowIndex)
        {
            try{
            return (EventType)Enum.Parse(typeof(EventType), LogView.Rows[rowIndex].Cells["colEVID"].Value.ToString());
            }
            catch{}
            return EventType.All;
        }

        /// <summary>
        /// Colour lookup for the export. It follows the same type-to-colour pairs as
        /// LogView_CellPainting for the types it lists; any other type gets DefaultEventColor.
        /// </summary>
        private System.Drawing.Color GetRowColor(int rowIndex)
        {
            EventType t = GetRowType(rowIndex);

            switch (t)
            {
                case EventType.Device_Network_Connection:
                    return ConnectionColor;
                case EventType.Camera_Motion_Detection:
                    return MotionColor;
                case EventType.Device_NetworkError:
                    return NetworkErrColor;
                case EventType.Camera_Sensor_Input:
                    return SensorColor;
                case EventType.Device_System_Event:
                    return SystemColor;
                case EventType.Test_Event:
                    return TestEventColor;
                case EventType.Group_Cameras_Authorization:
                    return CamAuthColor;
                case EventType.Camera_Firmware_Update_Start:
                    return CamFirmwareUpdateStartColor;
                case EventType.Camera_Firmware_Update_Finish:
                    return CamFirmwareUpdateFinishColor;
                case EventType.Group_Camera_Firmware_Update_Start:
                    return GroupFirmwareUpdateStartColor;
                case EventType.Group_Camera_Firmware_Update_Finish:
                    return GroupFirmwareUpdateFinishColor;
                case EventType.IPEVTEMPLATE_LOADING_START:
                    return TemplateLoadingStartColor;
                case EventType.IPEVTEMPLATE_LOADING_FINISH:
                    return TemplateLoadingFinishColor;
                case EventType.Camera_Reset_To_Defaults:
                    return CamResetSettingsColor;
                case EventType.Camera_Reboot:
                    return CamRebootColor;
                default:
                    return DefaultEventColor;
            }
        }

        /// <summary>
        /// Writes the grid rows into the chosen file, starting from EventLogTemplate.xls in the
        /// ExcelTemplates folder under the application path. A progress form is driven through
        /// FillProgress meanwhile. Returns at once with a message when Excel is reported as not
        /// installed.
        /// </summary>
        private void btExport_Click(object sender, EventArgs e)
        {
            if (Peldatro.ExcelWrapper.Constants.IsExcelInstalled == false)
            {
                MessageBox.Show(Messages.MSExcelDontInstal);
                return;
            }

            SaveFileDialog saveFileDlg = new SaveFileDialog();
            saveFileDlg.Filter = "Excel (*.xls)|*.xls;";
            saveFileDlg.InitialDirectory = Environment.GetFolderPath(Environment.SpecialFolder.Desktop);
            // The default file name is EventLog_ followed by today's day, month and two-digit
            // year.
            saveFileDlg.FileName = "EventLog_" + DateTime.Now.ToString("ddMMyy");
            DialogResult result = saveFileDlg.ShowDialog(this);

            if (result == DialogResult.OK)
            {
                SimpleProgressForm progressForm = null;

                try
                {
                    Application.DoEvents();
                    // FillProgress can return more than 100 near the end of a run, and this form's
                    // range is 0 to 200.
                    progressForm = new SimpleProgressForm(0, 200, FillProgress);
                    progressForm.ProgressText = Messages.ProgressMessage;
                    // The main form stays disabled for the whole export; the finally block
                    // re-enables it on every path.
                    Enabled = false;
                    progressForm.DisplayCenterParent(this);
                    Application.DoEvents();
                    Report report = new Report(saveFileDlg.FileName,
                                               Application.StartupPath +
                                               "\\ExcelTemplates\\EventLogTemplate.xls");
                    Cursor = Cursors.WaitCursor;

                    report.Open();
                    // Rows 2 and 3 take the header text. Row 5 takes the grid's column titles, in
                    // the same A to D order used for each data row.
                    report.SetCellValue("A2", Messages.LogHeaderDateMessage + " " + DateTime.Now.ToString("dd MMMM yyyy"));
                    report.SetCellValue("A3", string.Format(Messages.LogHeaderDateMessage1, dateTimeBefore.Value.ToString("dd MMMM yyyy"), dateTimeAfter.Value.ToString("dd MMMM yyyy")));
                    report.SetCellValue("A5", LogView.Columns["colEVDate"].HeaderText);
                    report.SetCellValue("B5", LogView.Columns["colEVIPEVName"].HeaderText);
                    report.SetCellValue("C5", LogView.Columns["colEVType"].HeaderText);
                    report.SetCellValue("D5", LogView.Columns["colEVDiscription"].HeaderText);
                    // Data starts at row 6. Each iteration inserts the row below before filling
                    // the current one, and after the loop the spare row past the last written one
                    // is deleted. With 2 grid rows, rows 6 and 7 are filled and row 8 is deleted.
                    ProgressExportRowCount = 6;
                    foreach (DataGridViewRow row in LogView.Rows)
                    {
                        report.InsertRow((ProgressExportRowCount + 1) + ":" + (ProgressExportRowCount + 1));
                        // Dates are written as text already formatted with DateTimeFormat, not as
                        // cell date values.
                        report.SetCellValue("A" + ProgressExportRowCount, ((DateTime)row.Cells["colEVDate"].Value).ToString(DateTimeFormat));
                        report.SetCellValue("B" + ProgressExportRowCount, row.Cells["colEVIPEVName"].Value.ToString());
                        report.SetCellValue("C" + ProgressExportRowCount, row.Cells["colEVType"].Value.ToString());
                        report.SetCellValue("D" + ProgressExportRowCount, row.Cells["colEVDiscription"].Value.ToString());
                        // Gives the row's four cells the colour GetRowColor returns for its
                        // EVNAME.
                        report.SetCellBColor(GetRowColor(row.Index), "A" + ProgressExportRowCount + ":D" + ProgressExportRowCount);
                        ProgressExportRowCount++;
                        // Lets the progress form, polled on this thread, show the count.
                        Application.DoEvents();
                    }
                    report.DeleteRow(ProgressExportRowCount + ":" + ProgressExportRowCount);
                    report.Close();
                }
                catch (System.IO.FileNotFoundException ex)
                {
                    // A missing file is republished as ExcelNotFoundException, and an
                    // ExcelCallException shows the not-installed message. Anything else is wrapped
                    // in ExportLogException. Each path closes the progress form first.
                    if (progressForm != null)
                        progressForm.Close();
                    ExceptionManager.Publish(new ExcelNotFoundException(ex));
                }
                catch (ExcelCallException)
                {
                    if (progressForm != null)
                        progressForm.Close();
                    MessageBox.Show(Messages.MSExcelDontInstal);
                }
                catch (Exception ex)
                {
                    if (progressForm != null)
                        progressForm.Close();
                    ExceptionManager.Publish(new ExportLogException(ex));
                }
                finally
                {
                    Cursor = Cursors.Default;
                    Application.DoEvents();
                    Enabled = true;
                }
            }
        }


        /// <summary>
        /// Progress callback that returns ProgressExportRowCount divided by the grid row count plus
        /// 5, as a rounded percent. With 10 grid rows it starts at 6/15, which is 40. Once all rows
        /// are written the counter is 16, giving 107. When the counter equals rows plus 6, it
        /// clears Cancel on the passed closing args and resets the counter to 0. An empty grid
        /// gives 120 and resets at once.
        /// </summary>
        private int FillProgress(System.Windows.Forms.FormClosingEventArgs e)
        {
            int iProgress;
            iProgress = (int)Math.Round((double)(ProgressExportRowCount / (LogView.Rows.Count + 5.0f) * 100), 0);

            if ((ProgressExportRowCount == LogView.Rows.Count + 6))
            {
                e.Cancel = false;
                ProgressExportRowCount = 0;
            }

            return iProgress;
        }

        /// <summary>
        /// Combines the day of dateTimeBefore with the time of day from the up-down picker. A day
        /// part at 14:00 and a time part of 08:30 give that same day at 08:30. When that changes
        /// the value, dateTimeBefore_ValueChanged runs CheckDateRange as well.
        /// </summary>
        private void dateTimeBeforeTimePart_ValueChanged(object sender, EventArgs e)
        {
            dateTimeBefore.Value = dateTimeBefore.Value.Date + dateTimeBeforeTimePart.Value.TimeOfDay;
            CheckDateRange();
        }

        private void dateTimeAfterTimePart_ValueChanged(object sender, EventArgs e)
        {
            // Same merge, applied to the end of the range.
            dateTimeAfter.Value = dateTimeAfter.Value.Date + dateTimeAfterTimePart.Value.TimeOfDay;
            CheckDateRange();
        }

        private void dateTimeBefore_ValueChanged(object sender, EventArgs e)
        {
            CheckDateRange();
        }

        private void dateTimeAfter_ValueChanged(object sender, EventArgs e)
        {
            CheckDateRange();
        }

        /// <summary>
        /// Only ever enables the search button and never disables it; btSearch_Click rejects
        /// inverted ranges itself. This is also what re-enables the button after such a rejection.
        /// </summary>
        private void CheckDateRange()
        {
            if (dateTimeBefore.Value < dateTimeAfter.Value)
                btSearch.Enabled = true;  
        }

        private void LogView_RowsAdded(object sender, DataGridViewRowsAddedEventArgs e)
        {
            // Export becomes available as soon as the grid has any row.
            btExport.Enabled = true;
        }

        private void LogView_RowsRemoved(object sender, DataGridViewRowsRemovedEventArgs e)
        {
            // Export is disabled again only when the grid ends up with no rows.
            if (LogView.Rows.Count == 0)
                btExport.Enabled = false;
        }

        private void cbCamSellect_SelectedIndexChanged(object sender, EventArgs e)
        {

        }

        /// <summary>
        /// Wired to the camera box's DropDown event. It widens the list to the widest item text
        /// measured in the box's font, and never narrows it below the current DropDownWidth. An
        /// entry wider than the cap set in InitForm therefore lifts that cap.
        /// </summary>
        private void combobox_DropDown(object sender, EventArgs e)
        {
            ComboBox comboBox = sender as ComboBox;
            if (comboBox == null)
                return;
            System.Drawing.Graphics g = comboBox.CreateGraphics();
            int maxLength = comboBox.DropDownWidth;
            for (int i = 0; i < comboBox.Items.Count; i++)
            {
                int len = (int)g.MeasureString(comboBox.Items[i].ToString(), comboBox.Font).Width;
                if (maxLength < len)
                    maxLength = len;
            }
            comboBox.DropDownWidth = maxLength;
        }
    }
}
