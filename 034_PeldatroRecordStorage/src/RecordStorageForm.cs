/*
 * Edits the recording-storage settings and also serves the recording and playback code that asks
 * for file paths and archive listings. Folder edits go into dirSettings, a working copy whose rows
 * line up with the grid rows; the form's add, change, delete and merge handlers change both lists
 * at the same index. The copy reaches settings only through SaveChanges, which then rebuilds the
 * database manager and the AutoCleaner list. Recording code calls GetFileName for a path,
 * FileRegistrationStart when writing begins and FileRegistrationClose when it ends; these keep
 * open files in filesInRecording under a static reader-writer lock. The GetVideoArchive family
 * picks a database or file-system query from the saved registration type, reconnecting first when
 * the manager is null or IsRegFilesSettingsChanged is set.
 */
using System;
using System.IO;

using System.Threading;
using System.Windows.Forms;
using Microsoft.ApplicationBlocks.ExceptionManagement;
using System.Text;
using System.Data.Sql;
using System.Data;
using System.Collections.Generic;
using System.Runtime.CompilerServices;
using System.Runtime.InteropServices;
using DBManager;
using System.Globalization;
using VideoSource;
using Peldatro.ApplicationEnviroment;

namespace Peldatro.RecordStorage
{
    /// <summary>
    /// Signature of FileStateChanged. The form passes itself as sender, the full file name and the
    /// new state: Deleted comes from a cleaner, while RegistrationStarted and RegistrationFinished
    /// come from the registration methods.
    /// </summary>
    public delegate void RSFileStateHandler(object sender, string fileName, FileStateTypes type);

    /// <summary>
    /// One instance is both the settings dialog and the storage service used by the recording code.
    /// The menu's exit items only hide it, so its registration manager, cleaners and
    /// filesInRecording table remain in use while it is not shown.
    /// </summary>
    public class RecordStorageForm : Form
    {
        /// <summary>
        /// The lock is static, so every form instance shares it. It covers the registration manager
        /// and the filesInRecording table.
        /// </summary>
        private static ReaderWriterLock rwl = new ReaderWriterLock();

        /// <summary>
        /// Live settings object from the caller. The form reads it on load and on discard, and
        /// changes it in SaveChanges and in CreateConnectionToSQLServer, which can replace an
        /// "unknown" server name and clears IsRegFilesSettingsChanged.
        /// </summary>
        private RecordStorageSettings settings;
        /// <summary>
        /// Working copy of settings.DirectoriesSettings, row-aligned with dirsDataGridView.
        /// Handlers edit it directly and read it both by column position and by the names DIR,
        /// DIR_LOGIN, DIR_PASS, AUTO_CLEAR_TYPE and AUTO_CLEAR_PARAMETER. Unsaved edits here are
        /// already seen by GetFileName, the sync dialog and the detail panel.
        /// </summary>
        private DataTable dirSettings;
        /// <summary>
        /// Count of ticked boxes in grid column 0. CellContentClick raises and lowers it, and it
        /// goes back to 0 whenever rows are cleared, deleted or merged. The delete and merge
        /// handlers size their arrays from it, so it has to match the real number of ticks.
        /// </summary>
        int checkedFoldersCount = 0;
        /// <summary>
        /// Short-lived manager for the connection test only. testSQLButton_Click creates it and
        /// disposes it on each run, and it has nothing to do with file registration.
        /// </summary>
        private DBManager.DBManager dbManager;
        /// <summary>
        /// Manager used for file registration and archive queries. CreateConnectionToSQLServer
        /// replaces it under the writer lock and leaves it null in file-system mode. The
        /// registration and query methods reconnect when it is null or when the settings flag says
        /// it is stale.
        /// </summary>
        private DBManager.DBManager videoFilesRegistrationDbManager;
        /// <summary>
        /// Set by addDirButton_Click only when its dialog added a new row. AddFolderFormShow reads
        /// it right after the click handler returns.
        /// </summary>
        private bool isFolderAdded = false;
        /// <summary>
        /// Device table from the most recent GetChannels call. Column 1 of each row is a channel
        /// count, and the ChannelsList dialog is built from this table.
        /// </summary>
        private DataTable devices;
        /// <summary>
        /// Files being written now, keyed by FILENAME, with their start TIMETAG. It is assigned
        /// only in InitForm, and the same instance is passed to every AutoCleaner. Rows are added
        /// and removed under the writer lock.
        /// </summary>
        private DataTable filesInRecording;
        /// <summary>
        /// One AutoCleaner for each folder whose cleanup type is not noAutoClean. AssignCleaners
        /// rebuilds the list, and RunAutocleaners starts the cleaners in it.
        /// </summary>
        private List<AutoCleaner> cleanersList;

        /// <summary>
        /// Lets the owner persist settings in its own way. When a handler is passed to the
        /// constructor, SaveChanges calls it instead of settings.WriteSettings.
        /// </summary>
        public delegate void SaveRecordStorageSettingsDelegate(RecordStorageSettings settings);
        private RecordStorageForm.SaveRecordStorageSettingsDelegate saveRecordStorageSettingsHandler = null;

        #region Свойства
        /// <summary>
        /// Rows in dirSettings use these columns: 0 folder, 1 login, 2 password, 3 cleanup type
        /// name, 4 cleanup parameter. Each array here follows the row order.
        /// </summary>
        private string[] UserNames
        {
            get
            {
                // An empty array, not null, comes back when there is no table, so callers can read
                // Length without a null check.
                string[] userNames = new string[0];
                if (dirSettings != null)
                {
                    // The array is built fresh on each read, one entry per row. Index i matches
                    // grid row i and the same index in FoldersList and Passwords.
                    userNames = new string[dirSettings.Rows.Count];
                    for (int i = 0; i < dirSettings.Rows.Count; i++)
                    {
                        // ToString turns a DBNull login into an empty string.
                        userNames[i] = dirSettings.Rows[i].ItemArray[1].ToString();
                    }
                }
                return userNames;
            }
        }
        private string[] Passwords
        {
            get
            {
                string[] passwords = new string[0];
                if (dirSettings != null)
                {
                    // Built fresh on each read, so unsaved password edits in dirSettings show up
                    // at once.
                    passwords = new string[dirSettings.Rows.Count];
                    for (int i = 0; i < dirSettings.Rows.Count; i++)
                    {
                        // Column 2 of each row. A DBNull password becomes an empty string.
                        passwords[i] = dirSettings.Rows[i].ItemArray[2].ToString();
                    }
                }
                return passwords;
            }
        }
        /// <summary>
        /// Public view of the folder paths in the unsaved working copy, in grid order.
        /// AssignCleaners and syncButton_Click read it alongside UserNames and Passwords by the
        /// same index.
        /// </summary>
        public string[] FoldersList
        {
            get
            {
                string[] foldersList = new string[0];
                if (dirSettings != null)
                {
                    foldersList = new string[dirSettings.Rows.Count];
                    for (int i = 0; i < dirSettings.Rows.Count; i++)
                    {
                        // Column 0 holds the folder path, the same value that the DIR filter in
                        // TryAddFolder and GetFileName matches.
                        foldersList[i] = dirSettings.Rows[i].ItemArray[0].ToString();
                    }
                }
                return foldersList;
            }
        }

        #endregion

        #region Принудительное изменения состояния файлов
        /// <summary>
        /// Backing delegate for FileStateChanged. OnFileStateChanged invokes it.
        /// </summary>
        protected RSFileStateHandler fileStateChanged;

        /// <summary>
        /// Событие, оповещающее о принудительном изменения состояния файла
        /// </summary>
        public event RSFileStateHandler FileStateChanged
        {
            // Removing before adding means that subscribing the same handler twice still calls it
            // only once. Both accessors share the instance lock.
            [MethodImpl(MethodImplOptions.Synchronized)]
            add
            {
                fileStateChanged -= value;
                fileStateChanged += value;
            }
            [MethodImpl(MethodImplOptions.Synchronized)]
            remove
            {
                fileStateChanged -= value;
            }
        }

        /// <summary>
        /// Оповещает о принудительном изменения состояния файла
        /// </summary>
        /// <param name="fileName">Полное имя файла</param>
        /// <param name="type">Новое состояние</param>
        protected void OnFileStateChanged(string fileName, FileStateTypes type)
        {
            // Handlers run synchronously on the thread that called OnFileStateChanged. For
            // cleaner_FileDeleted that is whichever thread the AutoCleaner raised FileDeleted on.
            if (fileStateChanged != null)
                fileStateChanged(this, fileName, type);
        }

        #endregion

        /// <summary>
        /// Constructor without a save handler, so SaveChanges writes through
        /// settings.WriteSettings. Of the two constructors, only this one sets the form icon.
        /// </summary>
        public RecordStorageForm(RecordStorageSettings newSettings)
        {
            // The language must be set before InitializeComponent, which loads the localized
            // resources.
            InitLanguage();

            this.Icon = OEMResources.Items.FormIcon;

            InitializeComponent();

            // settings has to be assigned before InitForm, because ReadSettings reads it and
            // AssignCleaners reads settings.FileRegistrationType without a null check.
            settings = newSettings;

            InitForm();
        }

        /// <summary>
        /// Constructor for owners that save settings themselves. The handler is stored before
        /// InitForm, but only SaveChanges calls it.
        /// </summary>
        public RecordStorageForm(RecordStorageSettings newSettings, RecordStorageForm.SaveRecordStorageSettingsDelegate saveRecordStorageSettingsHandler)
        {
            InitLanguage();

            // Same order as the other constructor: culture, then components, then settings, then
            // InitForm.
            InitializeComponent();

            settings = newSettings;
            this.saveRecordStorageSettingsHandler = saveRecordStorageSettingsHandler;
            InitForm();
        }

        /// <summary>
        /// The thread culture is set before InitializeComponent, so localized resources load in the
        /// application language.
        /// </summary>
        private void InitLanguage()
        {
            // If the culture cannot be read or applied, the error is published and the form is
            // built in the thread's existing culture.
            try
            {
                CultureInfo culture = ApplicationEnviroment.ApplicationEnviroment.AppCulture;
                Thread.CurrentThread.CurrentUICulture = culture;
                Thread.CurrentThread.CurrentCulture = culture;
                // Raised after both thread cultures are set, with null as its argument.
                AppEvents.OnLanguageChanged(null);
            }
            catch (Exception ex)
            {
                ExceptionManager.Publish(ex);
            }
        }

        /// <summary>
        /// Folders that ConnectToShares has connected during this form's life. Entries are only
        /// ever added, so each share is opened once per form.
        /// </summary>
        private List<string> sharedFolders = new List<string>();
        /// <summary>
        /// Folders whose last connection attempt in ConnectToShares failed. Each folder is listed
        /// at most once, and it is removed again after a later success.
        /// </summary>
        private List<string> inaccessibleFolders = new List<string>();

        /// <summary>
        /// Builds the in-memory recording table first, because AssignCleaners inside ReadSettings
        /// passes it to each cleaner.
        /// </summary>
        private void InitForm()
        {
            filesInRecording = new DataTable();
            // Both columns are untyped, so they hold strings. The DateTime that
            // FileRegistrationStart writes into TIMETAG is stored as text.
            filesInRecording.Columns.Add("FILENAME");
            filesInRecording.Columns.Add("TIMETAG");
            // FILENAME is the primary key. Rows.Find depends on it, and adding a duplicate name
            // throws.
            filesInRecording.PrimaryKey = new DataColumn[] { filesInRecording.Columns[0] };  //по ключу генерируется ошибка выполнении рандомного добавления
            ReadSettings();
            // Filling the grid fires RowsAdded and selecting the saved server fires
            // SelectedIndexChanged, and both enable save and discard. So the buttons are turned
            // off once loading is done.
            saveChangesButton.Enabled = false;
            discardChangesButton.Enabled = false;
        }

        /// <summary>
        /// Copies the saved settings into the grid, the database fields and the radio buttons,
        /// connects for MS SQL, and then rebuilds the cleaners. Errors are published rather than
        /// thrown, so a bad setting leaves the form partly filled instead of stopping it from
        /// opening.
        /// </summary>
        private void ReadSettings()
        {
            try
            {
                if (settings != null)
                {
                    if (settings.DirectoriesSettings != null)
                    {
                        // The form edits a copy, so the stored settings change only through
                        // SaveChanges.
                        dirSettings = settings.DirectoriesSettings.Copy();
                        // The grid is rebuilt only when the first row has a non-empty folder. A
                        // table with one blank row counts as empty.
                        if (dirSettings.Rows.Count != 0 && dirSettings.Rows[0].ItemArray[0].ToString() != "")
                        {
                            dirsDataGridView.Rows.Clear();
                            // Rows.Add(count) creates that many blank rows in one call. The loop
                            // then gives each one its folder path and an unticked box.
                            dirsDataGridView.Rows.Add(dirSettings.Rows.Count);
                            for (int i = 0; i < dirSettings.Rows.Count; i++)
                            {
                                dirsDataGridView.Rows[i].Cells[1].Value = dirSettings.Rows[i].ItemArray[0];
                                // Column 0 must hold a bool, because the delete, merge and click
                                // handlers cast it with (bool).
                                dirsDataGridView.Rows[i].Cells[0].Value = false;
                            }
                            // These buttons are only enabled here. RowsAdded and RowsRemoved
                            // disable them when the grid is empty.
                            if (dirsDataGridView.Rows.Count > 0)
                            {
                                deleteDirButton.Enabled = true;
                                changeDirButton.Enabled = true;
                                clearDirListButton.Enabled = true;
                            }                            
                        }
                        else
                        {
                            deleteDirButton.Enabled = false;
                            changeDirButton.Enabled = false;
                        }
                    }
                    // With a null DbServer the database fields and radio buttons keep their
                    // designer values, and the MS SQL connect below depends only on what the
                    // designer checked.
                    if (settings.DbServer != null)
                    {
                        // The saved server is added as an item and selected, so its text is what
                        // SaveChanges later reads back from serverDBComboBox.Text.
                        serverDBComboBox.Items.Add(settings.DbServer);
                        serverDBComboBox.SelectedIndex = 0;
                        dbNameTextBox.Text = settings.DbName;
                        dbLoginTextBox.Text = settings.DbLogin;
                        dbPassTextBox.Text = settings.DbPass;
                        // Setting Checked fires CheckedChanged. The handlers enable or disable the
                        // database controls, and the file-system handler can open the sync dialog
                        // when a manager already exists.
                        if (settings.FileRegistrationType == FileRegistrationType.MS_SQL)
                        {
                            registrSQLRadioButton.Checked = true;
                        }
                        else if (settings.FileRegistrationType == FileRegistrationType.MYSQL)
                        {                            
                            mySqlRadioButton.Checked = true;
                        }
                        else
                        {
                            registrFileSystemRadioButton.Checked = true;
                        }
                    }
                    saveChangesButton.Enabled = false;
                    discardChangesButton.Enabled = false;
                    // A connection is opened at load only for MS SQL registration. A failure is
                    // published and the manager stays null until a later call reconnects.
                    if (registrSQLRadioButton.Checked)
                    {
                        try
                        {
                            videoFilesRegistrationDbManager = GetDBManager();
                        }
                        catch (Exception ex)
                        {
                            ExceptionManager.Publish(ex);
                        }
                    }
                    // Cleaners are rebuilt even when no connection was made. They get whatever
                    // manager is current, which may be null.
                    AssignCleaners();
                }
            }
            catch (Exception ex)
            {
                ExceptionManager.Publish(ex);
            }
        }

        /// <summary>
        /// Removes the handler from each cleaner, disposes it, and then empties the list. Any
        /// failure is wrapped in AutoCleanersDisposeException, which AssignCleaners in turn wraps.
        /// </summary>
        private void DisposeCleaners()
        {
            try
            {
                if (cleanersList != null && cleanersList.Count != 0)
                {
                    for (int i = 0; i < cleanersList.Count; i++)
                    {
                        // The handler is removed before Dispose, so a FileDeleted raised during or
                        // after disposal no longer reaches this form.
                        cleanersList[i].FileDeleted -= new AutoCleaner.FileDeletedHandler(cleaner_FileDeleted);
                        cleanersList[i].Dispose();
                    }
                    cleanersList.Clear();
                }
            }
            catch (Exception ex)
            {
                throw new AutoCleanersDisposeException(ex);
            }
        }
        /// <summary>
        /// Existing cleaners are disposed and unsubscribed first, so that folders removed from the
        /// list stop being cleaned. Only folders whose type is not noAutoClean get a cleaner.
        /// </summary>
        private void AssignCleaners()
        {
            try
            {
                // Disposing first means that calling AssignCleaners twice still leaves one cleaner
                // per folder, not two.
                DisposeCleaners();
                cleanersList = new List<AutoCleaner>();
                // i indexes dirSettings, FoldersList, UserNames and Passwords alike, since all
                // four follow row order.
                for (int i = 0; i < dirSettings.Rows.Count; i++)
                {
                    AutoCleanType cleanType;
                    string stringValue = dirSettings.Rows[i].ItemArray[3].ToString();
                    try
                    {
                        // An unreadable type string is published and treated as noAutoClean, so
                        // one bad row does not stop the others.
                        cleanType = AutoCleaner.GetCleanerTypeFromString(stringValue);
                    }
                    catch (Exception ex)
                    {
                        cleanType = AutoCleanType.noAutoClean;
                        ExceptionManager.Publish(new StringToAutoCleanTypeConvertException(stringValue, ex));
                    }

                    if (cleanType != AutoCleanType.noAutoClean)
                    {
                        object cleanParamObj = dirSettings.Rows[i].ItemArray[4];
                        // A null parameter counts as 0. Any other value must parse as a long, or
                        // assigning the cleaners fails.
                        long cleanParam = cleanParamObj == DBNull.Value ? 0 : long.Parse(cleanParamObj.ToString());

                        // True for either database type and false for file-system registration.
                        // The value comes from the saved settings, not from the radio buttons.
                        bool isRegFileToSQL = true;
                        if (settings.FileRegistrationType != FileRegistrationType.MS_SQL
                                && settings.FileRegistrationType != FileRegistrationType.MYSQL)
                            isRegFileToSQL = false;

                        // Each cleaner gets the manager that is current now, plus this folder's
                        // path, credentials and the shared recording table. SaveChanges reconnects
                        // before it calls AssignCleaners, so the new cleaners get the new manager.
                        AutoCleaner cleaner = new AutoCleaner(
                            videoFilesRegistrationDbManager,
                            cleanType, FoldersList[i],
                            cleanParam,
                            isRegFileToSQL,
                            UserNames[i],
                            Passwords[i],
                            filesInRecording
                            );
                        cleaner.FileDeleted += new AutoCleaner.FileDeletedHandler(cleaner_FileDeleted);
                        cleanersList.Add(cleaner);
                    }
                }
            }
            catch (Exception ex)
            {
                // A failure at any row stops the rebuild and is wrapped in
                // AutoCleanersAssignException. Cleaners created before that row stay in the new
                // list.
                throw new AutoCleanersAssignException(ex);
            }
        }

        /// <summary>
        /// A file removed by a cleaner is reported to this form's subscribers as Deleted.
        /// </summary>
        private void cleaner_FileDeleted(AutoCleaner sender, string fileName)
        {
            OnFileStateChanged(fileName, FileStateTypes.Deleted);
        }

        /// <summary>
        /// Запуск комплекса автоформирования архива
        /// </summary>
        public void RunAutocleaners()
        {
            try
            {
                // AssignCleaners only creates cleaners. They start working only when this method
                // runs, and a Start that throws ends the loop inside AutoCleanersRunException.
                if (cleanersList != null && cleanersList.Count != 0)
                {
                    for (int i = 0; i < cleanersList.Count; i++)
                    {
                        cleanersList[i].Start();
                    }
                }
            }
            catch (Exception ex)
            {
                throw new AutoCleanersRunException(ex);
            }
        }

        /// <summary>
        /// Runs the add-folder dialog for an outside caller. It returns the new path, or null when
        /// the dialog was cancelled or the folder was already listed.
        /// </summary>
        public string AddFolderFormShow()
        {
            // Null sender and args are accepted because addDirButton_Click does not read them.
            this.addDirButton_Click(null, null);
            string resDir = null;
            try
            {
                if (isFolderAdded)
                {
                    // A new folder is always appended, so the last grid row holds it.
                    resDir = dirsDataGridView.Rows[dirsDataGridView.Rows.Count - 1].Cells[1].Value.ToString();
                }
            }
            catch (Exception ex)
            {
                ExceptionManager.Publish(ex);
            }
            return resDir;
        }

        /// <summary>
        /// Wired to Load by the designer but does no work. All loading happens in the constructor
        /// through InitForm.
        /// </summary>
        private void RecordStorage_Load(object sender, EventArgs e)
        {
        }

        /// <summary>
        /// A resize redraws the folder details panel through the same path as a selection change.
        /// </summary>
        private void RecordStorageForm_SizeChanged(object sender, EventArgs e)
        {
            dirsDataGridView_SelectionChanged_1(null, new EventArgs());
        }


        #region Подробные настройки
        /// <summary>
        /// Изменение настройки регистрации файлов
        /// </summary>
        /// <param name="sender"></param>
        /// <param name="e"></param>
        private void registrSQLRadioButton_CheckedChanged_1(object sender, EventArgs e)
        {
            // Both database radio buttons share this handler, so it also runs for
            // mySqlRadioButton. It only enables controls; disabling them is left to the
            // file-system handler.
            if (registrSQLRadioButton.Checked || mySqlRadioButton.Checked)
            {
                serverDBComboBox.Enabled = true;
                dbNameTextBox.Enabled = true;
                dbLoginTextBox.Enabled = true;
                dbPassTextBox.Enabled = true;
                refreshButton.Enabled = true;
                testSQLButton.Enabled = true;
                syncButton.Enabled = true;
            }
            // Save is offered only when moving away from file-system registration. Switching
            // between the two database types does not enable it here.
            if (settings.FileRegistrationType != FileRegistrationType.MS_SQL
                    && settings.FileRegistrationType != FileRegistrationType.MYSQL)
            {
                saveChangesButton.Enabled = true;
                discardChangesButton.Enabled = true;
            }
        }

        private void registrFileSystemRadioButton_CheckedChanged_1(object sender, EventArgs e)
        {
            if (registrFileSystemRadioButton.Checked)
            {
                serverDBComboBox.Enabled = false;
                dbNameTextBox.Enabled = false;
                dbLoginTextBox.Enabled = false;
                dbPassTextBox.Enabled = false;
                refreshButton.Enabled = false;
                testSQLButton.Enabled = false;
                // Before switching to file-system registration, a sync dialog is opened while a
                // database connection still exists.
                if (videoFilesRegistrationDbManager != null)
                {
                    // syncButton_Click ignores its arguments and reconnects first if the settings
                    // flag asks for it.
                    syncButton_Click(sender, e);
                }
                // ShowDialog in syncButton_Click blocks, so the sync button is disabled only after
                // that dialog has closed.
                syncButton.Enabled = false;
            }
            // Save is offered only when moving away from the currently saved database
            // registration.
            if (settings.FileRegistrationType != FileRegistrationType.FILE_SYSTEM)
            {
                saveChangesButton.Enabled = true;
                discardChangesButton.Enabled = true;
            }
        }

        #endregion

        #region Подробные настройки автоочистки
        /// <summary>
        /// Checking one cleanup button also unchecks the other three in code. Their handlers fire
        /// too, but return at once because their Checked is false.
        /// </summary>
        private void detailMemFreeRadioButton_CheckedChanged_1(object sender, EventArgs e)
        {
            // CurrentRow is null when the grid is empty. Its Index is also the dirSettings row to
            // edit.
            if (dirsDataGridView.CurrentRow != null && dirsDataGridView.CurrentRow.Index != -1)
            {
                if (detailMemFreeRadioButton.Checked)
                {
                    detailMemFreeNumericUpDown.Enabled = true;
                    detailDaysRadioButton.Checked = false;
                    detailDaysNumericUpDown.Enabled = false;
                    detailMemUsedRadioButton.Checked = false;
                    detailMemUsedNumericUpDown.Enabled = false;

                    // The enum member name is the text written to column 3.
                    object[] itemArray = dirSettings.Rows[dirsDataGridView.CurrentRow.Index].ItemArray;
                    // The type is written as the enum member name. AssignCleaners and GetFileName
                    // parse it back from this text.
                    if (itemArray[3].ToString() != AutoCleanType.freeSpace.ToString())
                    {
                        // Save is enabled only on a real change. Re-selecting a row whose stored
                        // type already matches, as SelectionChanged does, leaves the buttons as
                        // they were.
                        saveChangesButton.Enabled = true;
                        discardChangesButton.Enabled = true;
                        itemArray[3] = AutoCleanType.freeSpace.ToString();
                        // ItemArray returns a copy, so the edited array has to be assigned back
                        // for the change to reach the row.
                        dirSettings.Rows[dirsDataGridView.CurrentRow.Index].ItemArray = itemArray;
                    }
                }
            }
        }

        
        /// <summary>
        /// Same pattern as the free-space handler, storing usedSpace. GetFileName then measures the
        /// folder's used bytes against the limit instead of measuring disk free space.
        /// </summary>
        private void detailMemUsedRadioButton_CheckedChanged(object sender, EventArgs e)
        {
            if (dirsDataGridView.CurrentRow != null && dirsDataGridView.CurrentRow.Index != -1)
            {
                if (detailMemUsedRadioButton.Checked)
                {
                    detailMemUsedNumericUpDown.Enabled = true;
                    detailDaysRadioButton.Checked = false;
                    detailDaysNumericUpDown.Enabled = false;
                    detailMemFreeRadioButton.Checked = false;
                    detailMemFreeNumericUpDown.Enabled = false;

                    object[] itemArray = dirSettings.Rows[dirsDataGridView.CurrentRow.Index].ItemArray;
                    if (itemArray[3].ToString() != AutoCleanType.usedSpace.ToString())
                    {
                        saveChangesButton.Enabled = true;
                        discardChangesButton.Enabled = true;
                        itemArray[3] = AutoCleanType.usedSpace.ToString();
                        dirSettings.Rows[dirsDataGridView.CurrentRow.Index].ItemArray = itemArray;
                    }
                }
            }
        }
    

        /// <summary>
        /// Same pattern, storing savingDays. Only the days box is enabled, and its value goes into
        /// the shared parameter column.
        /// </summary>
        private void detailDaysRadioButton_CheckedChanged(object sender, EventArgs e)
        {
            if (dirsDataGridView.CurrentRow != null && dirsDataGridView.CurrentRow.Index != -1)
            {
                if (detailDaysRadioButton.Checked)
                {
                    detailDaysNumericUpDown.Enabled = true;
                    detailMemUsedRadioButton.Checked = false;
                    detailMemUsedNumericUpDown.Enabled = false;
                    detailMemFreeRadioButton.Checked = false;
                    detailMemFreeNumericUpDown.Enabled = false;

                    object[] itemArray = dirSettings.Rows[dirsDataGridView.CurrentRow.Index].ItemArray;
                    if (itemArray[3].ToString() != AutoCleanType.savingDays.ToString())
                    {
                        saveChangesButton.Enabled = true;
                        discardChangesButton.Enabled = true;
                        itemArray[3] = AutoCleanType.savingDays.ToString();
                        dirSettings.Rows[dirsDataGridView.CurrentRow.Index].ItemArray = itemArray;
                    }
                }
            }
        }
       
        /// <summary>
        /// Same pattern, storing noAutoClean. All three boxes are disabled, and after the next save
        /// AssignCleaners creates no cleaner for this folder.
        /// </summary>
        private void detailNoAutoCleanRadioButton_CheckedChanged(object sender, EventArgs e)
        {
            if (dirsDataGridView.CurrentRow != null && dirsDataGridView.CurrentRow.Index != -1)
            {
                if (detailNoAutoCleanRadioButton.Checked)
                {
                    detailDaysNumericUpDown.Enabled = false;
                    detailMemUsedRadioButton.Checked = false;
                    detailMemUsedNumericUpDown.Enabled = false;
                    detailMemFreeRadioButton.Checked = false;
                    detailMemFreeNumericUpDown.Enabled = false;
                    detailDaysRadioButton.Checked = false;

                    object[] itemArray = dirSettings.Rows[dirsDataGridView.CurrentRow.Index].ItemArray;
                    if (itemArray[3].ToString() != AutoCleanType.noAutoClean.ToString())
                    {
                        saveChangesButton.Enabled = true;
                        discardChangesButton.Enabled = true;
                        itemArray[3] = AutoCleanType.noAutoClean.ToString();
                        dirSettings.Rows[dirsDataGridView.CurrentRow.Index].ItemArray = itemArray;
                    }
                }
            }
        }

        /// <summary>
        /// Everything is reloaded from settings. Errors are published but not rethrown, and both
        /// buttons are disabled either way.
        /// </summary>
        public void DiscardChanges()
        {
            try
            {
                // The grid is emptied first because ReadSettings rebuilds it only when the saved
                // table has a non-blank first row.
                dirsDataGridView.Rows.Clear();
                // Ticks disappear with the rows, so the count is reset to match.
                checkedFoldersCount = 0;
                ReadSettings();
                // Redraws the detail panel for whichever row is now selected.
                dirsDataGridView_SelectionChanged_1(null, new EventArgs());
            }
            catch (Exception ex)
            {
                ExceptionManager.Publish(ex);    //сказать про исключение - другим исключением нельзя - не препятствует дальнейщей работе
            }
            saveChangesButton.Enabled = false;
            discardChangesButton.Enabled = false;
        }

        /// <summary>
        /// The edited table is copied back, then saved through the handler if one was given, or
        /// else written directly. After that the connection and cleaners are rebuilt from the saved
        /// values.
        /// </summary>
        public void SaveChanges()
        {
            try
            {
                if (settings != null)
                {
                    DataTable tempDirSettings = new DataTable();
                    if (dirSettings != null)
                    {
                        // Copy is called twice, so settings ends up with a table of its own,
                        // separate from dirSettings, which the form keeps editing.
                        tempDirSettings = dirSettings.Copy();
                        settings.DirectoriesSettings.Clear();
                        settings.DirectoriesSettings = tempDirSettings.Copy();
                    }

                    // Database fields are saved only when a server was already set. With a null
                    // DbServer the registration type does not change.
                    if (settings.DbServer != null)
                    {
                        // The server comes from the combo text, so a name typed in but not listed
                        // is saved too.
                        settings.DbServer = serverDBComboBox.Text;
                        settings.DbName = dbNameTextBox.Text;
                        settings.DbLogin = dbLoginTextBox.Text;
                        settings.DbPass = dbPassTextBox.Text;
                        if (registrSQLRadioButton.Checked)
                        {
                            settings.FileRegistrationType = FileRegistrationType.MS_SQL;
                        }
                        else if (mySqlRadioButton.Checked)
                        {
                            settings.FileRegistrationType = FileRegistrationType.MYSQL;
                        }
                        else
                        {
                            settings.FileRegistrationType = FileRegistrationType.FILE_SYSTEM;
                        }
                    }

                    if (saveRecordStorageSettingsHandler != null)
                        saveRecordStorageSettingsHandler(settings);
                    else
                        settings.WriteSettings();
                    // The new manager is built from the settings just saved, and AssignCleaners
                    // then gives it to the rebuilt cleaners. In file-system mode the previous
                    // manager is kept.
                    if (registrSQLRadioButton.Checked || mySqlRadioButton.Checked)
                    {
                        videoFilesRegistrationDbManager = GetDBManager();
                    }
                    AssignCleaners();
                }
            }
            catch (Exception ex)
            {
                // Errors are published, not thrown. By this point parts of settings, such as the
                // folder table, may already hold the new values.
                ExceptionManager.Publish(ex);
            }
            saveChangesButton.Enabled = false;
            discardChangesButton.Enabled = false;
        }

        private void discardChangesButton_Click(object sender, EventArgs e)
        {
            DiscardChanges();
        }

        private void saveChangesButton_Click(object sender, EventArgs e)
        {
            SaveChanges();
            // The detail panel is redrawn from the current row after saving.
            dirsDataGridView_SelectionChanged_1(null, new EventArgs());
        }
        #endregion
        #region Кнопки

        private void addDirButton_Click(object sender, EventArgs e)
        {
            try
            {
                // The flag is reset before the dialog, so AddFolderFormShow returns a path only
                // when this call added a row.
                isFolderAdded = false;
                AddDirForm frm = new AddDirForm();

                frm.ShowDialog();
                // When the dialog closes without a selection nothing changes, and the finally
                // block still redraws the detail panel.
                if (frm.IsDirectorySelected)
                {
                    // Таблицу для сохранения настроек необходимо заполнять данными только при подтверждении изменений
                    if (!TryAddFolder(frm.FullDirectoryPath, frm.UserLogin, frm.UserPassword, AutoCleanType.freeSpace, 0L))
                    {
                        // When the folder already exists, TryAddFolder has already overwritten
                        // that row's login, password and cleanup settings with the dialog values
                        // and freeSpace 0 before this warning appears.
                        MessageBox.Show(Messages.SuchFolderAlreadyExist, Messages.HeaderError, MessageBoxButtons.OK, MessageBoxIcon.Warning);
                    }
                    else
                    {
                        // The grid row is appended after the dirSettings row that TryAddFolder
                        // added, so both sit at the same last index.
                        dirsDataGridView.Rows.Add(new object[] { false, frm.FullDirectoryPath });
                        deleteDirButton.Enabled = true;
                        changeDirButton.Enabled = true;

                        clearDirListButton.Enabled = true;
                        isFolderAdded = true;
                        saveChangesButton.Enabled = true;
                        discardChangesButton.Enabled = true;
                    }
                }
            }
            catch (Exception ex)
            {
                ExceptionManager.Publish(ex);
            }
            finally
            {
                dirsDataGridView_SelectionChanged_1(null, new EventArgs());
            }
        }

        /// <summary>
        /// Doubling a single quote keeps it literal in a DataTable filter: O'Neil becomes
        /// 'O''Neil'.
        /// </summary>
        private static string EscapeFilterValue(string value)
        {
            return value == null ? null : value.Replace("'", "''");
        }

        /// <summary>
        /// An existing folder keeps its row, and its credentials and cleanup settings are
        /// overwritten. The return value is true only when a new row was added.
        /// </summary>
        public bool TryAddFolder(string path, string user, string password, AutoCleanType cleanType, long cleanParam)
        {
            // The match is exact and uses the DIR column.
            DataRow[] find = dirSettings.Select("DIR = '" + EscapeFilterValue(path) + "'");
            bool exists = find.Length > 0;
            if (!exists)
            {
                // The cleanup type is stored as its enum name, the form that AssignCleaners and
                // GetFileName parse back.
                dirSettings.Rows.Add(new object[] { path, user, password, cleanType.ToString(), cleanParam });
            }
            else
            {
                // Only the first matching row is updated.
                find[0][1] = user;
                find[0][2] = password;
                find[0][3] = cleanType.ToString();
                find[0][4] = cleanParam;
            }
            return !exists;
        }

        private void deleteDirButton_Click(object sender, EventArgs e)
        {
            try
            {
                int requestedFoldersCnt = 1;
                int curRowIdx = 0;
                // The array size is the ticked rows plus the current row when it is not ticked.
                // For example, two ticked rows and an unticked current row give 3, while a ticked
                // current row gives 2.
                if (checkedFoldersCount > 0)
                {
                    // the current row is taken too, ticked or not
                    requestedFoldersCnt = checkedFoldersCount + ((bool)dirsDataGridView.CurrentRow.Cells[0].Value ? 0 : 1);
                }
                else if (dirsDataGridView.CurrentRow.Index == -1)
                {
                    return;
                }

                curRowIdx = dirsDataGridView.CurrentRow.Index;

                string[] selectedFolders = new string[requestedFoldersCnt];
                string[] logins = new string[requestedFoldersCnt];
                string[] passwords = new string[requestedFoldersCnt];

                int selectedFldrsIdx = 0;
                // Grid rows and dirSettings rows share indices. Both are read by the same i, so
                // the two lists must always be changed together.
                for (int i = 0; i < dirsDataGridView.Rows.Count; i++)
                {
                    // A row is picked when it is ticked or is the current row, the same test the
                    // deletion loop uses. So the dialog lists exactly the folders that will be
                    // removed.
                    if ((bool)dirsDataGridView.Rows[i].Cells[0].Value
                            || i == curRowIdx)
                    {
                        selectedFolders[selectedFldrsIdx] = dirsDataGridView.Rows[i].Cells[1].Value.ToString();
                        logins[selectedFldrsIdx] = dirSettings.Rows[i].ItemArray[1].ToString();
                        passwords[selectedFldrsIdx] = dirSettings.Rows[i].ItemArray[2].ToString();
                        selectedFldrsIdx++;
                    }                    
                }
                                
                // The dialog gets paths, logins and passwords in matching order.
                DeleteDirForm frm = new DeleteDirForm(selectedFolders, logins, passwords);
                // Only a Yes answer deletes. Any other result leaves the grid and dirSettings
                // unchanged.
                if (frm.ShowDialog() == DialogResult.Yes)
                {
                    for (int i = 0; i < dirsDataGridView.Rows.Count; i++)
                    {
                        if ((bool)dirsDataGridView.Rows[i].Cells[0].Value
                            || i == curRowIdx)
                        {
                            // Once the current row has been handled, curRowIdx is set to -1 and
                            // only falls from there, so it no longer matches any index.
                            if (i == curRowIdx)
                            {
                                curRowIdx = -1;
                            }
                            string deletingFolder = dirsDataGridView.Rows[i].Cells[1].Value.ToString();

                            // Database records and the folder's cleaner are dropped only when the
                            // dialog asked for the files to be deleted. Otherwise only the list
                            // entry goes.
                            if (frm.IsDeletedFiles)
                            {
                                if (videoFilesRegistrationDbManager != null)
                                    SQL_FS_HelpClass.DeleteFolderFromSQL(videoFilesRegistrationDbManager, deletingFolder);
                                // only the folders cleaned automatically have a cleaner (AssignCleaners)
                                AutoCleaner cleaner = cleanersList.Find(c => c.Folder == deletingFolder);
                                if (cleaner != null)
                                {
                                    cleaner.Dispose();
                                    cleanersList.Remove(cleaner);
                                }
                            }

                            // The grid row and the settings row are removed at the same index to
                            // keep them aligned. i is then stepped back to visit the row that
                            // moved into this slot.
                            dirsDataGridView.Rows.RemoveAt(i);
                            dirSettings.Rows.RemoveAt(i);
                            i--;
                            // Each removal moves later rows up by one, so curRowIdx moves with
                            // them. Rows 0 to 3 with row 1 ticked and row 3 current: after
                            // removing row 1, i becomes 0 and curRowIdx becomes 2, and at i = 2
                            // the old row 3 matches.
                            curRowIdx--;
                        }                        
                    }                    
                    saveChangesButton.Enabled = true;
                    discardChangesButton.Enabled = true;
                    // Every ticked row has been removed, so no ticks remain.
                    checkedFoldersCount = 0;
                }
            }
            catch (Exception ex)
            {
                ExceptionManager.Publish(ex);
            }
            finally
            {
                dirsDataGridView_SelectionChanged_1(null, new EventArgs());
            }
        }

        private void changeDirButton_Click(object sender, EventArgs e)
        {
            try
            {
                // Throws when there is no current row, and the catch publishes it.
                ChangeDirForm frm = new ChangeDirForm(dirsDataGridView.CurrentRow.Cells[1].Value.ToString());
                frm.ShowDialog();
                if (frm.IsDirectoryChanged)
                {
                    // If the new path is already listed, the current entry is removed and the
                    // existing one kept, so no folder appears twice.
                    int selectedItemIdx = dirsDataGridView.CurrentRow.Index;
                    bool isPresent = false;
                    for (int i = 0; i < dirsDataGridView.Rows.Count; i++)
                    {
                        // The comparison is exact and case-sensitive, so a path that differs only
                        // in letter case counts as new.
                        if (dirsDataGridView.Rows[i].Cells[1].Value.ToString() == frm.FullDirectoryPath)
                        {
                            isPresent = true;
                            break;
                        }
                    }
                    if (!isPresent)
                    {
                        // The grid cell and the DIR column are renamed at the same index.
                        // Credentials and cleanup settings stay with the row.
                        dirsDataGridView.CurrentRow.Cells[1].Value = frm.FullDirectoryPath;
                        dirSettings.Rows[selectedItemIdx]["DIR"] = frm.FullDirectoryPath;
                    }
                    else
                    {
                        // The row is removed at the same index from both lists to keep them
                        // aligned.
                        dirsDataGridView.Rows.RemoveAt(selectedItemIdx);
                        dirSettings.Rows.RemoveAt(selectedItemIdx);
                    }
                    saveChangesButton.Enabled = true;
                    discardChangesButton.Enabled = true;
                }
            }
            catch (Exception ex)
            {
                ExceptionManager.Publish(ex);
            }
            finally
            {
                dirsDataGridView_SelectionChanged_1(null, new EventArgs());
            }
        }

        private void clearDirListButton_Click(object sender, EventArgs e)
        {
            try
            {
                // Confirmation is asked only in MS SQL mode. dirSettings is cleared along with the
                // grid so the two stay aligned.
                if(registrSQLRadioButton.Checked)
                {
                    DialogResult result = MessageBox.Show(Messages.CleanFoldersList, Messages.HeaderWarning, MessageBoxButtons.YesNo, MessageBoxIcon.Warning);
                    if (result == DialogResult.No)
                        return;
                }
                dirsDataGridView.Rows.Clear();
                checkedFoldersCount = 0;
                ClearFoldersList();
                // The grid was cleared and the count reset above, so these two buttons are turned
                // off here.
                deleteDirButton.Enabled = false;
                changeDirButton.Enabled = false;
            }
            catch (Exception ex)
            {
                ExceptionManager.Publish(ex);
            }
        }

        /// <summary>
        /// Clears only the working copy, not the grid or the stored settings. The change reaches
        /// settings only after SaveChanges.
        /// </summary>
        public void ClearFoldersList()
        {
            dirSettings.Clear();
        }

        private void mergeDirsButton_Click(object sender, EventArgs e)
        {
            try
            {
                // Sized by checkedFoldersCount, which must equal the number of ticked rows.
                // Merging is enabled only when that count is above 1.
                string[] selectedFolders = new string[checkedFoldersCount];
                int selectedCount = 0;
                for (int i = 0; i < dirsDataGridView.Rows.Count; i++)
                {
                    if ((bool)dirsDataGridView.Rows[i].Cells[0].Value)
                    {
                        selectedFolders[selectedCount] = dirsDataGridView.Rows[i].Cells[1].Value.ToString();
                        selectedCount++;
                    }
                }
                MergeDirsForm frm = new MergeDirsForm(selectedFolders);
                frm.ShowDialog();
                if (frm.IsFolderSelected)
                {
                    if (videoFilesRegistrationDbManager != null)
                        SQL_FS_HelpClass.GetFilesListFromSQL(videoFilesRegistrationDbManager);
                    // Ticked rows are removed from both lists at the same index, and i steps back,
                    // as in deleteDirButton_Click. Their cleaners are not touched here; the next
                    // save rebuilds the list.
                    for (int i = 0; i < dirsDataGridView.Rows.Count; i++)
                    {
                        if ((bool)dirsDataGridView.Rows[i].Cells[0].Value)
                        {
                            // The checked entries are removed and replaced by one merged folder.
                            // That folder gets no credentials and uses freeSpace cleanup with a
                            // reserve of 0.
                            dirsDataGridView.Rows.RemoveAt(i);
                            dirSettings.Rows.RemoveAt(i);
                            i--;
                        }
                    }                    
                    checkedFoldersCount = 0;

                    // The merged folder is appended to both lists, which keeps row indices
                    // aligned.
                    dirsDataGridView.Rows.Add(new object[] { false, frm.FullPath });
                    dirSettings.Rows.Add(new object[] { frm.FullPath, "", "", AutoCleanType.freeSpace.ToString(), 0 });
                    saveChangesButton.Enabled = true;
                    discardChangesButton.Enabled = true;
                }
            }
            catch (Exception ex)
            {
                ExceptionManager.Publish(ex);
            }
            finally
            {
                dirsDataGridView_SelectionChanged_1(null, new EventArgs());
            }
        }

        /// <summary>
        /// Any added or removed row enables save. With fewer than two rows merging is disabled, and
        /// with none the folder buttons are disabled.
        /// </summary>
        private void dirsDataGridView_RowsAdded(object sender, DataGridViewRowsAddedEventArgs e)
        {
            saveChangesButton.Enabled = true;
            discardChangesButton.Enabled = true;

            if (dirsDataGridView.Rows != null)
            {
                if (dirsDataGridView.Rows.Count < 2)
                {
                    mergeDirsButton.Enabled = false;
                    if (dirsDataGridView.Rows.Count == 0)
                    {
                        deleteDirButton.Enabled = false;
                        changeDirButton.Enabled = false;
                        clearDirListButton.Enabled = false;
                    }
                }
            }
                
            
        }

        /// <summary>
        /// Same rules as RowsAdded. Both fire for every add and remove, including those made while
        /// ReadSettings and DiscardChanges fill the grid.
        /// </summary>
        private void dirsDataGridView_RowsRemoved(object sender, DataGridViewRowsRemovedEventArgs e)
        {
            saveChangesButton.Enabled = true;
            discardChangesButton.Enabled = true;

            if (dirsDataGridView.Rows != null)
            {
                if (dirsDataGridView.Rows.Count < 2)
                {
                    mergeDirsButton.Enabled = false;
                    if (dirsDataGridView.Rows.Count == 0)
                    {
                        deleteDirButton.Enabled = false;
                        changeDirButton.Enabled = false;
                        clearDirListButton.Enabled = false;
                    }
                }
            }
        }
        #endregion

        #region Вспомогательные ф-и для свойств

        /// <summary>
        /// Asks Windows, through the SystemTools wrapper for GetVolumeInformation, whether the
        /// volume at rootPath supports disk quotas.
        /// </summary>
        bool GetFSInfo(string rootPath)
        {
            bool support = false;
            // These buffers receive the volume label and the file-system name. Only the flags
            // output is used afterwards.
            StringBuilder volume = new StringBuilder(261);
            StringBuilder systemName = new StringBuilder(261);
            uint serialNumber = 0;
            uint maxLen = 0;
            SystemTools.FileSystemFeature flags;
            string root = rootPath + "\\";

            // The call fails on a false return, and the Win32 error is raised as an exception. The
            // result is true only when the volume reports quota support.
            if (!SystemTools.GetVolumeInformation(
                root + "\\",
                volume,
                volume.Capacity,
                out serialNumber,
                out maxLen,
                out flags,
                systemName,
                systemName.Capacity))
            {
                // Turns the last Win32 error into an HRESULT and throws the matching exception, so
                // the flag test below runs only after a successful call.
                Marshal.ThrowExceptionForHR(Marshal.GetHRForLastWin32Error());
            }

            // VolumeQuotas is one bit in flags. Masking and comparing tests that bit alone.
            if ((flags & SystemTools.FileSystemFeature.VolumeQuotas) == SystemTools.FileSystemFeature.VolumeQuotas)
            {
                support = true;
            }
            return support;
        }

        /// <summary>
        /// Получает список каналов
        /// собранных устройств для каталога
        /// </summary>
        private void GetChannels(string folder, string userName, string password)
        {
            try
            {
                // In MS SQL mode the call is skipped when the manager is null, so devices keeps
                // the result of the previous call. All other modes, MySQL included, call with
                // false and whatever manager exists.
                if (registrSQLRadioButton.Checked)
                {
                    if (videoFilesRegistrationDbManager != null)
                    {
                        devices = SQL_FS_HelpClass.GetDevicesAndChannels(videoFilesRegistrationDbManager, folder,  userName, password, true);
                    }
                }
                else
                {
                    devices = SQL_FS_HelpClass.GetDevicesAndChannels(videoFilesRegistrationDbManager, folder, userName, password, false);
                }
                int channelsNum = 0;
                if (devices != null)
                {
                    for (int i = 0; i < devices.Rows.Count; i++)
                    {
                        // Column 1 of each device row is its channel count. The total shown is
                        // their sum, and a total of "0" disables the channel list button.
                        channelsNum += int.Parse(devices.Rows[i].ItemArray[1].ToString());
                    }
                }
                channelsNumTextBox.Text = channelsNum.ToString();
            }
            catch (Exception)
            {
                // Any failure, including a count that does not parse, shows 0 channels, and the
                // finally block then disables the list button.
                channelsNumTextBox.Text = "0";
            }
            finally
            {
                if (channelsNumTextBox.Text == "0")
                {
                    channelsListButton.Enabled = false;
                }
                else
                {
                    channelsListButton.Enabled = true;
                }
            }
        }

        private void dirsDataGridView_SelectionChanged_1(object sender, EventArgs e)
        {
            try
            {
                // Fills the detail panel from the selected row: credentials, channel count,
                // cleanup type and value, and disk space. Several handlers call this directly with
                // null arguments to refresh the panel.
                if (dirsDataGridView.SelectedRows != null)
                {
                    // A selected row with no path value, such as a blank row from Rows.Add(count),
                    // leaves the panel unchanged.
                    if (dirsDataGridView.SelectedRows.Count != 0 && dirsDataGridView.SelectedRows[0].Cells[1].Value != null)
                    {
                        string path = dirsDataGridView.SelectedRows[0].Cells[1].Value.ToString();
                        if (path != "")
                        {
                            // The selected grid index is used directly as the dirSettings row
                            // index.
                            int selectedIndex = dirsDataGridView.SelectedRows[0].Index;
                            // Setting these boxes fires their TextChanged handlers, which write
                            // back only when the text differs from the stored value.
                            detailUserNameTextBox.Text = dirSettings.Rows[selectedIndex].ItemArray[1].ToString();
                            detailPasswordTextBox.Text = dirSettings.Rows[selectedIndex].ItemArray[2].ToString();
                            // The boxes now hold the stored login and password, and those are what
                            // GetChannels receives.
                            GetChannels(path, detailUserNameTextBox.Text, detailPasswordTextBox.Text);
                            string autocleartype = dirSettings.Rows[selectedIndex].ItemArray[3].ToString();
                            // Each field defaults to 0, and days defaults to 10. Only the field
                            // that matches the stored type is filled from column 4.
                            long nudTBParametr = 0, nudFBParametr = 0, nudDayParametr = 10;
                            // The case labels are the enum names that the radio handlers store. A
                            // type string that matches none checks no button and leaves all three
                            // values at their defaults.
                            switch (autocleartype)
                            {
                                case "freeSpace":
                                    // Checking the button fires its handler. The handler finds the
                                    // stored type unchanged and only enables the matching box.
                                    detailMemFreeRadioButton.Checked = true;
                                    // The parameter must parse as a long. A bad value jumps to the
                                    // outer catch and leaves the rest of the panel as it was.
                                    nudFBParametr = long.Parse(dirSettings.Rows[selectedIndex].ItemArray[4].ToString());
                                    break;
                                case "usedSpace":
                                    detailMemUsedRadioButton.Checked = true;
                                    nudTBParametr = long.Parse(dirSettings.Rows[selectedIndex].ItemArray[4].ToString());
                                    break;
                                case "savingDays":
                                    detailDaysRadioButton.Checked = true;
                                    nudDayParametr = long.Parse(dirSettings.Rows[selectedIndex].ItemArray[4].ToString());
                                    break;
                                case "noAutoClean":
                                    detailNoAutoCleanRadioButton.Checked = true;
                                    break;
                            }
                            // Assigning Value raises nudAutoCleaner_ValueChanged once for each
                            // box.
                            detailMemFreeNumericUpDown.Value = nudFBParametr;
                            detailMemUsedNumericUpDown.Value = nudTBParametr;
                            detailDaysNumericUpDown.Value = nudDayParametr;
                            // предоставлять возможность удалять, если список папок содержит хотя бы две строки
                            if (dirsDataGridView.Rows.Count > 1)
                            {
                                deleteDirButton.Enabled = true;
                            }
                            changeDirButton.Enabled = true;
                            try
                            {

                                string login = detailUserNameTextBox.Text;
                                string sharedFolderPath = dirsDataGridView.SelectedRows[0].Cells[1].Value.ToString();
                                string sharedFolderPassword = detailPasswordTextBox.Text;
                                long availSpace, freeSpace;
                                // The folder's own credentials are passed in. The first output
                                // goes to availSpace and the second to freeSpace.
                                HelpFilesOperationsClass.GetFreeSpace(sharedFolderPath, login, sharedFolderPassword, out availSpace, out freeSpace);
                                // Bytes are converted to megabytes by dividing by 1048576. The
                                // division truncates, so 1.5 MB shows as 1.
                                availSpace = availSpace / 1048576;
                                freeSpace = freeSpace / 1048576;
                                availMemTextBox.Text = freeSpace.ToString();
                                freeMemTextBox.Text = availSpace.ToString();
                            }
                            catch (Exception)
                            {
                                // Any failure while reading the space shows N\A in both boxes. The
                                // rest of the panel is already filled by then.
                                availMemTextBox.Text = "N\\A";
                                freeMemTextBox.Text = "N\\A";
                            }
                        }
                        else
                        {
                            // A row with an empty path gets the free-space button checked, and
                            // that button's handler writes freeSpace into the row's type column if
                            // it differs.
                            detailMemFreeRadioButton.Checked = true;
                            changeDirButton.Enabled = true;
                        }
                    }
                }
                else
                {
                    // Runs only when SelectedRows itself is null, not when it is empty.
                    deleteDirButton.Enabled = false;
                    changeDirButton.Enabled = false;
                }
            }
            catch (Exception ex)
            {
                ExceptionManager.Publish(ex);
            }
        }

        private void dirsDataGridView_CellContentClick(object sender, DataGridViewCellEventArgs e)
        {
            // Clicks in the path column do nothing here; SelectionChanged handles selection.
            if (e.ColumnIndex == 0)
            {
                // The grid is read-only, so the check box is toggled in code here.
                // checkedFoldersCount follows the ticks, and merging needs at least two.
                dirsDataGridView.Rows[e.RowIndex].Cells[0].Value = !(bool)dirsDataGridView.Rows[e.RowIndex].Cells[0].Value;
                if ((bool)dirsDataGridView.Rows[e.RowIndex].Cells[0].Value)
                {
                    checkedFoldersCount++;
                }
                else
                {
                    checkedFoldersCount--;
                }
                // For example, ticking a third row after two makes the count 3 and keeps merge
                // enabled, and unticking down to 1 disables it.
                if (checkedFoldersCount > 1)
                {
                    mergeDirsButton.Enabled = true;
                }
                else
                {
                    mergeDirsButton.Enabled = false;
                }
            }
        }

        private void nudAutoCleaner_ValueChanged(object sender, EventArgs e)
        {
            try
            {
                // All three boxes share this handler, so the changed box is taken from sender.
                NumericUpDown nudAutoCleaner = sender as NumericUpDown;
                // Only the box of the chosen clean type holds the parameter; the others are filled on selection.
                if (!nudAutoCleaner.Enabled) return;
                // The value is stored as a decimal in the AUTO_CLEAR_PARAMETER column of the
                // current row. Save is enabled only when the text differs.
                if (dirsDataGridView.CurrentRow != null && dirsDataGridView.CurrentRow.Index != -1)
                {
                    string storedValue = dirSettings.Rows[dirsDataGridView.CurrentRow.Index]["AUTO_CLEAR_PARAMETER"].ToString();
                    // Both sides are compared as text. A stored 5 and a box value of 5 both read
                    // "5", so nothing is marked as changed.
                    if (storedValue != nudAutoCleaner.Value.ToString())
                    {
                        // The decimal is stored as is. AssignCleaners, GetFileName and
                        // SelectionChanged read it back later with long.Parse on its text.
                        dirSettings.Rows[dirsDataGridView.CurrentRow.Index]["AUTO_CLEAR_PARAMETER"] = nudAutoCleaner.Value;
                        saveChangesButton.Enabled = true;
                        discardChangesButton.Enabled = true;
                    }
                }
            }
            catch (Exception ex)
            {
                ExceptionManager.Publish(ex);
            }
        }

        private void detailUserNameTextBox_TextChanged(object sender, EventArgs e)
        {
            try
            {

                if (dirsDataGridView.CurrentRow != null && dirsDataGridView.CurrentRow.Index != -1)
                {
                    // Changes are written into the working copy at once, but stored only on save.
                    string storedValue = dirSettings.Rows[dirsDataGridView.CurrentRow.Index]["DIR_LOGIN"].ToString();
                    if (storedValue != detailUserNameTextBox.Text)
                    {
                        // Because the login is written into the working copy, the next
                        // SelectionChanged, sync dialog and GetFileName call use it before any
                        // save.
                        dirSettings.Rows[dirsDataGridView.CurrentRow.Index]["DIR_LOGIN"] = detailUserNameTextBox.Text;
                        saveChangesButton.Enabled = true;
                        discardChangesButton.Enabled = true;
                    }
                }
            }
            catch (Exception ex)
            {
                ExceptionManager.Publish(ex);
            }
        }

        private void detailPasswordTextBox_TextChanged(object sender, EventArgs e)
        {
            try
            {
                if (dirsDataGridView.CurrentRow != null && dirsDataGridView.CurrentRow.Index != -1)
                {
                    // Same as the login box, for the DIR_PASS column.
                    string storedValue = dirSettings.Rows[dirsDataGridView.CurrentRow.Index]["DIR_PASS"].ToString();
                    if (storedValue != detailPasswordTextBox.Text)
                    {
                        dirSettings.Rows[dirsDataGridView.CurrentRow.Index]["DIR_PASS"] = detailPasswordTextBox.Text;
                        saveChangesButton.Enabled = true;
                        discardChangesButton.Enabled = true;
                    }
                }
            }
            catch (Exception ex)
            {
                ExceptionManager.Publish(ex);
            }
        }
        #endregion

        private void exitToolStripMenuItem_Click(object sender, EventArgs e)
        {
            try
            {
                // The form is only hidden, not closed, so the cleaners and connection stay alive.
                this.Hide();
            }
            catch (Exception ex)
            {
                ExceptionManager.Publish(ex);
            }
        }
        /// <summary>
        /// The second menu item does the same as Exit.
        /// </summary>
        private void exit2ToolStripMenuItem_Click(object sender, EventArgs e)
        {
            this.exitToolStripMenuItem_Click(sender, e);
        }
        private void readSettingsToolStripMenuItem_Click(object sender, EventArgs e)
        {
            try
            {
                // DiscardChanges publishes its own errors. This catch covers anything thrown
                // outside its try.
                DiscardChanges();
            }
            catch (Exception ex)
            {
                ExceptionManager.Publish(ex);
            }
        }

        private void saveSettingsToolStripMenuItem_Click(object sender, EventArgs e)
        {
            try
            {
                // SaveChanges publishes its own errors. This catch covers anything thrown outside
                // its try.
                SaveChanges();
            }
            catch (Exception ex)
            {
                ExceptionManager.Publish(ex);
            }
        }

        private void refreshButton_Click(object sender, EventArgs e)
        {
            try
            {
                RefreshDBServers();
            }
            catch (Exception ex)
            {
                ExceptionManager.Publish(ex);
            }
        }

        private void RefreshDBServers()
        {
            Cursor oldCursor = this.Cursor;
            this.Cursor = Cursors.WaitCursor;
            // Existing items, including the saved server, are removed before the new list is
            // built.
            serverDBComboBox.Items.Clear();
  
            if (mySqlRadioButton.Checked)
            {
                // For MySQL no enumeration is done, and only the default instance name is offered.
                serverDBComboBox.Items.Add(RecordSettingsConstants.MySQLServerInstanceDefaultName);
            }
            else
            {
                // The SQL Server browser enumeration can take a while, which is why the wait
                // cursor is shown. A default instance has an empty InstanceName and is listed by
                // server name alone, otherwise as server\instance.
                DataTable dt = SqlDataSourceEnumerator.Instance.GetDataSources();
                foreach (DataRow row in dt.Rows)
                {
                    if (row["InstanceName"].ToString() == "")
                    {
                        serverDBComboBox.Items.Add(row["ServerName"]);
                    }
                    else
                    {
                        // For ServerName "srv" and InstanceName "INST" the item is "srv\INST".
                        serverDBComboBox.Items.Add(row["ServerName"] + "\\" + row["InstanceName"]);
                    }
                }
            }
            this.Cursor = oldCursor;
        }

        private void testSQLButton_Click(object sender, EventArgs e)
        {
            // This connection is used only for the test and is disposed in finally, whether or not
            // the test succeeds.
            dbManager = null;
            Cursor cursor = this.Cursor;
            try
            {
                this.Cursor = Cursors.WaitCursor;
                
                // The test uses the current box texts, saved or not: server, database name, login
                // and password. The registration manager is built through other constructors, from
                // the saved settings.
                dbManager = new DBManager.DBManager(serverDBComboBox.Text, dbNameTextBox.Text, dbLoginTextBox.Text, dbPassTextBox.Text);
                // A failed connect throws. The catch publishes it, and the success message is not
                // shown.
                dbManager.MSSQL_Connect();
                MessageBox.Show(Messages.DbSuccessfulyTested, Messages.HeaderSuccess, MessageBoxButtons.OK, MessageBoxIcon.Information);
            }
            catch (Exception ex)
            {
                ExceptionManager.Publish(ex);
            }
            finally
            {
                this.Cursor = cursor;
                if (dbManager != null)
                {
                    dbManager.Dispose();
                }
            }
        }

        /// <summary>
        /// Rebuilds the connection and returns the new manager, or lets
        /// MSSQLDbManagerCreateException through. In file-system mode it returns null.
        /// </summary>
        private DBManager.DBManager GetDBManager()
        {
            CreateConnectionToSQLServer();
            return videoFilesRegistrationDbManager;
        }

        /// <summary>
        /// Replaces the registration manager. It disposes the old one, builds a new one for MS SQL
        /// or MySQL from the saved settings (not from the form's boxes), connects, makes sure the
        /// database, the VideoArchive table and its four indexes exist, and clears
        /// IsRegFilesSettingsChanged. Every failure reaches the caller as
        /// MSSQLDbManagerCreateException, and the field is left null or holding the partly set-up
        /// new manager.
        /// </summary>
        public void CreateConnectionToSQLServer()
        {
            try
            {
                // The writer lock is taken with an infinite timeout. It keeps the manager from
                // being swapped while registration code on other threads uses the same lock.
                rwl.AcquireWriterLock(-1);
                try
                {
                    if (videoFilesRegistrationDbManager != null)
                    {
                        videoFilesRegistrationDbManager.Dispose();
                    }
                    videoFilesRegistrationDbManager = null;

                    if (settings.FileRegistrationType == FileRegistrationType.MS_SQL
                            || settings.FileRegistrationType == FileRegistrationType.MYSQL)
                    {
                        /* проверка */
                        if (settings.DbServer == "unknown")
                        {
                            // The "unknown" server placeholder is replaced with the default
                            // instance name for the selected engine.
                            if (settings.FileRegistrationType == FileRegistrationType.MS_SQL)
                            {
                                settings.DbServer = VideoSource.RecordSettingsConstants.SqlServerInstanceDefaultName;
                            } else
                            {
                                settings.DbServer = VideoSource.RecordSettingsConstants.MySQLServerInstanceDefaultName;
                            }
                        }

                        string dbName = settings.DbName;
                        // Collects the names of the missing items for the error message.
                        string emptySettings = "";

                        // Server, login and password are checked only when no full connection
                        // string is set. Missing items are joined with ", ", and Length - 2 cuts
                        // the trailing separator.
                        if (string.IsNullOrEmpty(settings.ConnectionString))
                        {
                            if (settings.DbServer == "")
                            {
                                emptySettings += Messages.InvalidSQLServerName + ", ";
                            }
                            if (settings.DbLogin == "")
                            {
                                emptySettings += Messages.InvalidSQLUserName + ", ";
                            }
                            if (settings.DbPass == "")
                            {
                                emptySettings += Messages.InvalidSQLUserPass + ", ";
                            }

                            if (emptySettings != "")
                            {
                                // For example, a 30-character list that ends in ", " keeps its
                                // first 28 characters.
                                throw new MSSQLInvalidConnectionParameters(emptySettings.Remove(emptySettings.Length - 2));
                            }
                        }
                        if (settings.FileRegistrationType == FileRegistrationType.MS_SQL)
                        {
                            if (string.IsNullOrEmpty(settings.ConnectionString))
                            {
                                // MS SQL without a connection string gets the server, login and
                                // password but no database name. The database is chosen below
                                // through SQLDataBase.
                                videoFilesRegistrationDbManager = new DBManager.DBManager(settings.DbServer, settings.DbLogin, settings.DbPass, DatabaseTypes.SQL);
                            }
                            else
                            {
                                // With a full connection string the separate fields are passed
                                // empty and the string is used instead.
                                videoFilesRegistrationDbManager = new DBManager.DBManager("", "", "", DatabaseTypes.SQL, settings.ConnectionString);
                            }
                        }
                        else
                        {
                            // The MySQL branch does not read ConnectionString, and it passes the
                            // charset=utf8 option.
                            videoFilesRegistrationDbManager = new DBManager.DBManager(settings.DbServer, settings.DbLogin, settings.DbPass, DatabaseTypes.MYSQL, "charset=utf8");
                        }
                           
                        if (videoFilesRegistrationDbManager == null)
                        {
                            throw new MSSQLDbManagerCreateException();
                        }
                        // MSSQL_Connect is called for MySQL as well. The manager was told its
                        // database type in the constructor.
                        videoFilesRegistrationDbManager.MSSQL_Connect();
                        // An empty database name falls back to the default name. The database is
                        // created if it does not exist yet.
                        if (dbName == "")
                        {
                            dbName = RecordSettingsConstants.SQLDBName;
                        }
                        if (!videoFilesRegistrationDbManager.MSSQL_ExistsDatabase(dbName))
                        {
                            videoFilesRegistrationDbManager.MSSQL_CreateDB(dbName);
                        }

                        // The database name must be set before reconnecting, so that the table
                        // check and the indexes apply to that database and not the server default.
                        videoFilesRegistrationDbManager.SQLDataBase = dbName;
                        videoFilesRegistrationDbManager.MSSQL_Reconnect();
                        // VideoArchive's columns come from RecordStorage.videoArchiveStructure.
                        // TIMETAG, DEVICEIP and DESTINATION are columns that GetVideoArchive
                        // filters on.
                        videoFilesRegistrationDbManager.MSSQL_CheckTableStructure("VideoArchive", RecordStorage.videoArchiveStructure, "", false);
                        videoFilesRegistrationDbManager.MSSQL_CreateIndex("VideoArchive", "TIMETAG", "TIMETAG");
                        videoFilesRegistrationDbManager.MSSQL_CreateIndex("VideoArchive", "DEVICEIP", "DEVICEIP");
                        videoFilesRegistrationDbManager.MSSQL_CreateIndex("VideoArchive", "DESTINATION", "DESTINATION");
                        videoFilesRegistrationDbManager.MSSQL_CreateIndex("VideoArchive", "FILENAME", "FILENAME");

                    }
                    // The flag is cleared even in file-system mode, so later calls do not
                    // reconnect until the settings change again.
                    settings.IsRegFilesSettingsChanged = false; //этот флаг становится ненужен
                }
                finally
                {
                    rwl.ReleaseWriterLock();
                }
            }
            catch (MSSQLDbManagerCreateException)
            {
                // An MSSQLDbManagerCreateException passes through unwrapped. Anything else,
                // including MSSQLInvalidConnectionParameters, is wrapped in one.
                throw;
            }
            catch (Exception ex)
            {
                throw new MSSQLDbManagerCreateException(ex);
            }
        }

        /// <summary>
        /// Registers a new file in the database (database modes only), adds it to filesInRecording,
        /// and raises RegistrationStarted. Errors are published and not returned to the caller.
        /// </summary>
        public void FileRegistrationStart(string fileName, RecordType recordInitiator, string deviceIPAdress, int channelNumber)
        {
            try
            {
                if (settings.FileRegistrationType == FileRegistrationType.MS_SQL
                        || settings.FileRegistrationType == FileRegistrationType.MYSQL)
                {
                    if (videoFilesRegistrationDbManager == null
                            || settings.IsRegFilesSettingsChanged)
                    {
                        // A failed connect throws to the outer catch, which skips both the
                        // in-memory row and the event.
                        CreateConnectionToSQLServer();
                    }
                    // Registration gets up to three attempts. fine stays true until AddFileToSQL
                    // succeeds. Only the last non-abort exception is kept, and it is thrown only
                    // if all three attempts fail.
                    Exception ex = null;
                    int cnt = 0;
                    bool fine = true;
                    while (fine == true
                            && cnt < 3)
                    {
                        try
                        {
                            cnt++;

                            // A ThreadAbortException is caught without being recorded. The runtime
                            // raises it again at the end of the catch, so the loop does not go on.
                            SQL_FS_HelpClass.AddFileToSQL(videoFilesRegistrationDbManager, fileName, recordInitiator, deviceIPAdress, channelNumber);
                            fine = false;
                        }
                        catch (ThreadAbortException)
                        {
                        }
                        catch (Exception e)
                        {
                            ex = e;
                        }
                    }
                    // Example: two failures and then a success leave fine false and throw nothing.
                    // Three failures throw, naming the database and the file.
                    if (fine && ex != null)
                    {
                        throw new MSSQLFileRegistrationException(videoFilesRegistrationDbManager.Database, fileName, ex);
                    }
                }
                // Rows.Find needs the FILENAME primary key, and adding a duplicate key throws. So
                // an old row for the same file is removed before the new one is added. The writer
                // lock is the static one, shared by every form instance.
                rwl.AcquireWriterLock(-1);
                try
                {
                    DataRow forDelRow = filesInRecording.Rows.Find(fileName);
                    if (forDelRow != null)
                        filesInRecording.Rows.Remove(forDelRow);
                    // TIMETAG is the local start time, written as text into the untyped column.
                    filesInRecording.Rows.Add(new object[] { fileName, DateTime.Now });
                }
                finally
                {
                    rwl.ReleaseWriterLock();
                }
                // Subscribers are notified only after both the database record and the in-memory
                // row exist.
                OnFileStateChanged(fileName, FileStateTypes.RegistrationStarted);
            }
            catch (Exception ex)
            {
                ExceptionManager.Publish(ex);
            }
        }

        /// <summary>
        /// Finishes a file's database record when recording stops, then drops its in-memory row.
        /// Database errors here reach the caller, and in that case the lock section below is not
        /// reached and the in-memory row stays.
        /// </summary>
        public void FileRegistrationClose(string fileName)
        {
            if (settings.FileRegistrationType == FileRegistrationType.MS_SQL
                        || settings.FileRegistrationType == FileRegistrationType.MYSQL)
            {
                if (videoFilesRegistrationDbManager == null
                        || settings.IsRegFilesSettingsChanged)
                {
                    CreateConnectionToSQLServer();
                }



                // A file that no longer exists on disk has its database record deleted.
                FileInfo fileInfo = new FileInfo(fileName);
                if (fileInfo.Exists == false)
                {
                    try
                    {
                        SQL_FS_HelpClass.DeleteFileFromSQL(videoFilesRegistrationDbManager, fileName);
                    }
                    catch (ThreadAbortException)
                    {
                    }
                    catch (Exception e)
                    {
                        throw e;
                    }
                }
                else
                {
                    // The registration row is read from the first row of this table. A null table
                    // skips the update, and no RegistrationFinished is raised.
                    DataTable fileInfoDT = SQL_FS_HelpClass.GetFileInformationFromSQL(videoFilesRegistrationDbManager, fileName);
                    DateTime tagTimeInSQL = DateTime.Now;
                    DateTime closeTimeInSQL = DateTime.Now;
                    if (fileInfoDT != null)
                    {
                        // Column 0 of the first row is read as the registration time and column 7
                        // as the close time. An empty close time leaves closeTimeInSQL at Now,
                        // which is never earlier than the tag, so the record is updated rather
                        // than deleted.
                        tagTimeInSQL = (DateTime)fileInfoDT.Rows[0].ItemArray[0];
                        string close_time = fileInfoDT.Rows[0].ItemArray[7].ToString();
                        if (close_time != "")
                        {
                            // The stored text is parsed with the current culture.
                            closeTimeInSQL = System.Convert.ToDateTime(close_time);
                        }
                        // A close time earlier than the registration time marks the record as
                        // stale, so it is removed instead of updated. A file missing from disk is
                        // removed the same way above.
                        if (closeTimeInSQL < tagTimeInSQL)
                        {
                            SQL_FS_HelpClass.DeleteFileFromSQL(videoFilesRegistrationDbManager, fileName);
                        }
                        else
                        {
                            SQL_FS_HelpClass.UpdateSizeAndTimeFileFromSQL(videoFilesRegistrationDbManager, fileName);
                            // RegistrationFinished is raised only when the record is updated, not
                            // when it is deleted.
                            OnFileStateChanged(fileName, FileStateTypes.RegistrationFinished);
                        }
                    }

                }
            }
            // The in-memory entry is always dropped, whatever the registration type and whether or
            // not the database branch ran. This keeps filesInRecording limited to files still
            // being written.
            rwl.AcquireWriterLock(-1);
            try
            {
                DataRow forDelRow = filesInRecording.Rows.Find(fileName);
                if (forDelRow != null)
                    filesInRecording.Rows.Remove(forDelRow);
            }
            finally
            {
                rwl.ReleaseWriterLock();
            }
        }
        /// <summary>
        /// All file records are removed through the current registration manager.
        /// </summary>
        public void ClearDataBase()
        {
            SQL_FS_HelpClass.DeleteAllFilesFromSQL(videoFilesRegistrationDbManager);
        }

        #region Синхронизация
        private void syncButton_Click(object sender, EventArgs e)
        {
            try
            {
                // Only MS SQL mode lets the dialog change database data. MySQL passes false, as
                // file-system mode does.
                bool changeSqlData = registrSQLRadioButton.Checked;
                // The connection is rebuilt first when missing or when the registration settings
                // changed.
                if (videoFilesRegistrationDbManager == null || settings.IsRegFilesSettingsChanged)
                {
                    // A failed reconnect throws to the catch below, so the dialog does not open.
                    CreateConnectionToSQLServer();
                }
                // The dialog gets the unsaved folder list and credentials, all in the same row
                // order.
                SynchronizationForm frm = new SynchronizationForm(videoFilesRegistrationDbManager, FoldersList, UserNames, Passwords, changeSqlData);
                
                if (frm != null)
                {
                    frm.ShowDialog();
                }
            }
            catch (Exception ex)
            {
                ExceptionManager.Publish(ex);
            }
            finally
            {
                dirsDataGridView_SelectionChanged_1(null, new EventArgs());
            }
        }
        #endregion

        #region Запись и Чтение

        /// <summary>
        /// Builds the full path for a new recording. It checks the folder's space against its
        /// cleanup setting, creates the date, device and channel folders, and returns the path
        /// under them. For example, a device on port 80 named "cam", channel 0 and initiator 1 at
        /// 14:03:07 give ...\yyyy-MM-dd\&lt;ip&gt;(80)_cam\1-CAM1\14-03-07_1 followed by the
        /// extension. It throws when folderPath is not listed, when space is short, or when a
        /// folder cannot be created.
        /// </summary>
        public string GetFileName(string folderPath, string deviceName, ConString conString, RecordFileExtentionsEnum fileExtention, RecordType recordInitiator)
        {
            // These are starting values in bytes. GetFreeSpace or GetUsedSpace overwrites the one
            // its branch uses before the space check.
            long freeSpace = 10 * 1024;
            long availableFreeSpace = 10 * 1024;
            long usedSpace = 0;
            // The extension comes from the enum name with '_' turned into '.'. For example, a
            // member named _avi gives ".avi", and the file name becomes "HH-mm-ss_<initiator
            // number>.avi".
            string recordFileExt = fileExtention.ToString().Replace("_", ".");
            DateTime now = DateTime.Now;
            // The name has one-second resolution, so two calls in the same second for the same
            // initiator and channel folder give the same name.
            string fileName = now.ToString("HH-mm-ss") + "_" + ((int)recordInitiator).ToString() + recordFileExt;
            Impersonator identity = null;

            try
            {

                // Indexing [0] throws if folderPath is not in dirSettings. Single quotes in the
                // path are doubled so the DataTable filter stays well formed.
                DataRow row = dirSettings.Select("DIR = '" + EscapeFilterValue(folderPath) + "'")[0];
                // A type string that GetCleanerTypeFromString rejects, or a parameter that does
                // not parse as a long, throws out of this method.
                AutoCleanType auto_clean_type = AutoCleaner.GetCleanerTypeFromString(row["AUTO_CLEAR_TYPE"].ToString());
                long auto_clear_parameter = long.Parse(row["AUTO_CLEAR_PARAMETER"].ToString());
                string login = row["DIR_LOGIN"].ToString();
                string pass = row["DIR_PASS"].ToString();
                
                // For a UNC path the domain is the server name. For "\\srv\share\rec",
                // Substring(2) is "srv\share\rec", its first '\' is at 3, and the domain becomes
                // "srv". Local paths keep the current user's domain.
                string domain = Environment.UserDomainName;
                if (folderPath.IndexOf("\\\\") != -1)
                {
                    domain = folderPath.Substring(2, folderPath.Substring(2, folderPath.Length - 2).IndexOf("\\"));
                }
                // Impersonation is tried only when the stored login or domain differs from the
                // current user and a password is stored. If it fails, the error is ignored and the
                // work continues under the current identity.
                if (Environment.UserName != login
                        || Environment.UserDomainName != domain)
                {
                    if (pass != "")
                    {
                        try
                        {
                            identity = new Impersonator(login, domain, pass);
                        }
                        catch (Exception)
                        {
                        }
                    }
                }
                try
                {
                    if (auto_clean_type == AutoCleanType.usedSpace)
                    {
                        // The folder's login and password are passed here too, whether or not
                        // impersonation above succeeded.
                        HelpFilesOperationsClass.GetUsedSpace(folderPath, login, pass, out usedSpace);
                    }
                    else
                    {
                        HelpFilesOperationsClass.GetFreeSpace(folderPath, login, pass, out freeSpace, out availableFreeSpace);
                    }                    
                }
                catch (Exception ex)
                {
                    // Any failure while reading space is reported as NoAccessRightsException for
                    // this login and folder.
                    throw new NoAccessRightsException(login, folderPath, ex);
                }
                
                // Remaining room in bytes. For freeSpace, it is free space minus the configured
                // reserve. For usedSpace, it is the configured limit minus bytes already used: a
                // limit of 500 MB with 499.5 MB used leaves 0.5 MB, which is refused. Other types
                // use the raw free space.
                if (auto_clean_type == AutoCleanType.freeSpace)
                {
                    // Example: 5,000,000,000 bytes free with a 1,000,000,000-byte reserve leaves
                    // 4,000,000,000. A reserve larger than the free space gives a negative value,
                    // which the check below refuses.
                    freeSpace -= auto_clear_parameter;
                }
                else  if (auto_clean_type == AutoCleanType.usedSpace)
                {
                    freeSpace = auto_clear_parameter - usedSpace;
                }
                // A new file is refused when less than 1 MiB (1048576 bytes) of room remains.
                if (freeSpace < 1048576L)
                {
                    throw new LowFreeSpaceException(folderPath, null);
                }

                // DateTime.Now is read again here, separately from the now used for the file name.
                string dirFullPath = folderPath + "\\" + DateTime.Now.ToString("yyyy-MM-dd");
                DirectoryInfo directory = new DirectoryInfo(dirFullPath);
                try
                {
                    if (!directory.Exists)
                        directory.Create();

                    // The "_device" suffix is added only when the device name has non-blank text
                    // after trimming.
                    dirFullPath += "\\" + conString.ip + "(" + conString.port.ToString() + ")" + (deviceName.Trim().Length > 0 ? ("_" + deviceName) : "");
                    directory = new DirectoryInfo(dirFullPath);
                    if (!directory.Exists)
                        directory.Create();

                    // Channels are stored zero-based and shown one-based, so channel 0 becomes
                    // "1-CAM1".
                    dirFullPath += "\\" + (conString.channel + 1).ToString() + "-CAM" + (conString.channel + 1).ToString();
                    directory = new DirectoryInfo(dirFullPath);
                    if (!directory.Exists)
                        directory.Create();

                }
                catch (Exception ex)
                {
                    // The path in the error is as far as building got: the date folder alone, or
                    // with the device or channel part added.
                    throw new FolderCreatingException(dirFullPath, deviceName, ex);
                }
                fileName = dirFullPath + "\\" + fileName;
            }
            finally
            {
                // The impersonation is undone on every exit path, including the space and
                // folder-creation exceptions.
                if (identity != null)
                {
                    identity.Dispose();
                }
            }
            return fileName;
        }

        /// <summary>
        /// Returns file rows for the given folders, devices, channels and time range. In database
        /// modes it builds a parameterised WHERE, reads the registered files, rewrites destinations
        /// through PathsMapping and fills in missing close times. In file-system mode it hands the
        /// work to GetArchiveFilesFromFS.
        /// </summary>
        public DataTable GetVideoArchive(string[] folders, string[] logins, string[] passwords, string[] ip, int[] channels, TimeSpanBound timeBounds, ushort[] ports = null)
        {
            if (settings.FileRegistrationType == FileRegistrationType.MS_SQL
                        || settings.FileRegistrationType == FileRegistrationType.MYSQL)
            {
                if (videoFilesRegistrationDbManager == null
                        || settings.IsRegFilesSettingsChanged)
                {
                    CreateConnectionToSQLServer();
                }
                string where = "";
                List<object> parameters = new List<object>();
                // Each ip pairs with the channel at the same index, so the two arrays must have
                // equal length. Values go in as ? parameters. Ports are used only when their array
                // matches ip in length, and are written into the text as numbers. A row with no
                // port matches any port. Two devices give "(deviceip=? and channel=? or deviceip=?
                // and channel=? )".
                if (ip != null && ip.Length > 0)
                {
                    // A null channel array or one of a different length throws
                    // IPChannelParityException with both lengths.
                    if (channels == null || channels.Length != ip.Length)
                        throw new Peldatro.RecordStorage.IPChannelParityException(ip != null ? ip.Length : 0, channels != null ? channels.Length : 0);
                    for (int i = 0; i < ip.Length; i++)
                    {
                        where += (where.Length > 0 ? " or " : "")
                            + "deviceip=? and channel=? "
                            + (ports != null && ports.Length == ip.Length ? (" and (port is null or port=" + ports[i] + ") ") : "");
                        parameters.Add(ip[i]);
                        parameters.Add(channels[i]);
                    }
                    where = "(" + where + ")";
                }
                if (folders != null && folders.Length > 0)
                {
                    where += (where.Length > 0 ? " and " : "") + "destination in (";
                    // Produces "destination in (?,?,...)" with one parameter per folder. A leading
                    // "(" means no comma is needed yet.
                    foreach (string folder in folders)
                    {
                        where += (where.EndsWith("(") ? "" : ",") + "?";
                        parameters.Add(folder);
                    }
                    where += ")";
                }
                // DateTime.MinValue and MaxValue mean an open bound. Both set gives BETWEEN, one
                // set gives a single comparison, and neither adds no time condition.
                if (timeBounds.lowBound != DateTime.MinValue && timeBounds.highBound != DateTime.MaxValue)
                {
                    where += (where.Length > 0 ? " and " : "") + "timetag between ? and ?";
                    // BETWEEN includes both ends.
                    parameters.Add(timeBounds.lowBound);
                    parameters.Add(timeBounds.highBound);
                }
                else if (timeBounds.lowBound != DateTime.MinValue)
                {
                    where += (where.Length > 0 ? " and " : "") + "timetag>=?";
                    parameters.Add(timeBounds.lowBound);
                }
                else if (timeBounds.highBound != DateTime.MaxValue)
                {
                    where += (where.Length > 0 ? " and " : "") + "timetag<=?";
                    parameters.Add(timeBounds.highBound);
                }
                // With no conditions the whole list is read, and parameters are passed as null
                // rather than as an empty array.
                DataTable videoArchive = SQL_FS_HelpClass.GetFilesListFromSQL(videoFilesRegistrationDbManager, "*", where.Length > 0 ? " where " + where : "", parameters.Count > 0 ? parameters.ToArray() : null);
                // Shares are connected before destinations are rewritten, so the mapped paths can
                // be reached when file times are read below.
                bool isSharedFoldersMapping = settings.PathsMapping != null && settings.PathsMapping.Count > 0;
                if (isSharedFoldersMapping)
                {
                    ConnectToShares();
                }
                string dest, keyLow, path = "";
                if (videoArchive != null && videoArchive.Rows.Count > 0)
                {
                    foreach (DataRow row in videoArchive.Rows)
                    {
                        if (row["destination"] != DBNull.Value)
                        {
                            // Prefix matching is case-insensitive because both sides are
                            // lowercased. Only the first matching key is applied, and the row is
                            // rewritten only when a key matches.
                            dest = ((string)row["destination"]).ToLower();
                            if (isSharedFoldersMapping)
                            {
                                foreach (string key in settings.PathsMapping.Keys)
                                {
                                    keyLow = key.ToLower();
                                    if (dest.IndexOf(keyLow) == 0)
                                    {
                                        // Example: with the key \\SRV\Rec mapped to E:\Rec, the
                                        // destination \\srv\rec\cam becomes E:\Rec\cam. The part
                                        // after the key stays lowercase.
                                        dest = dest.Replace(keyLow, settings.PathsMapping[key]);
                                        row["destination"] = dest;
                                        break;
                                    }
                                }
                            }
                            // Open records get a derived close time: the file's last write time,
                            // or the start time if the file is missing, but never earlier than the
                            // start time.
                            if (row["close_timetag"] == DBNull.Value)
                            {
                                try
                                {
                                    if (row["filename"] != DBNull.Value)
                                    {
                                        // dest is the lowercased and possibly remapped path, so
                                        // the file is looked up there.
                                        path = dest + "\\" + (string)row["filename"];
                                        FileInfo fileInfo = new FileInfo(path);
                                        row["close_timetag"] = fileInfo.Exists ? fileInfo.LastWriteTime : row["timetag"];
                                        if ((DateTime)row["close_timetag"] < (DateTime)row["timetag"])
                                        {
                                            row["close_timetag"] = row["timetag"];
                                        }
                                        // A record that still ends at its own start time and began
                                        // less than an hour ago is treated as recording in
                                        // progress, and its close time becomes Now.
                                        if ((DateTime)row["close_timetag"] == (DateTime)row["timetag"])
                                        {
                                            if ((DateTime.Now - (DateTime)row["timetag"]).TotalHours < 1)
                                            {
                                                row["close_timetag"] = DateTime.Now;
                                            }
                                        }
                                    }
                                }
                                catch (Exception ex)
                                {
                                    // A failure on one row is published and the loop goes on, so a
                                    // single bad file does not drop the whole result.
                                    ExceptionManager.Publish(new FileCloseTimeDeterminationException(path, ex));
                                }
                            }
                        }
                    }
                }
                // Rows are changed only in the returned table. Nothing here writes them back to
                // the database.
                return videoArchive;
            }
            else if (settings.FileRegistrationType == FileRegistrationType.FILE_SYSTEM)
            {
                // The file-system branch searches only the first ip, channel and port. A null ip
                // becomes "", and a null channel array becomes -1.
                if (folders != null)
                    return SQL_FS_HelpClass.GetArchiveFilesFromFS(folders, logins, passwords, ip != null ? ip[0] : "", channels != null ? channels[0] : -1, timeBounds, ports != null && ports.Length == ip.Length ? ports[0] : (ushort)0);
                else
                    return null;
            }
            // Any other registration type gets null.
            return null;
        }

        /// <summary>
        /// Reads settings.DirectoriesSettings, the saved table, not the form's working copy.
        /// </summary>
        private void ConnectToShares()
        {
            // Folders are matched against mapping values, not keys. A folder is connected when
            // some mapped target starts with it.
            if (settings.PathsMapping != null && settings.PathsMapping.Count > 0
                && settings.DirectoriesSettings != null && settings.DirectoriesSettings.Rows.Count > 0)
            {
                string folder, login, password, domain = "";
                foreach (DataRow row in settings.DirectoriesSettings.Rows)
                {
                    folder = (string)row["DIR"];
                    foreach (string key in settings.PathsMapping.Keys)
                    {
                        // The inner loop stops at the first matching key, whether the connection
                        // succeeded, failed or was not tried.
                        if (settings.PathsMapping[key].IndexOf(folder) == 0)
                        {
                            // Folders already connected in this form's lifetime are skipped, so
                            // each share is opened only once.
                            if (sharedFolders.Contains(folder))
                            {
                                break;
                            }
                            login = (string)row["DIR_LOGIN"];
                            password = (string)row["DIR_PASS"];
                            // A connection is tried only when both login and password are stored.
                            // Otherwise the folder is left to the current identity.
                            if (login != "" && password != "")
                            {
                                try
                                {
                                    domain = "";
                                    if (folder.StartsWith("\\\\"))
                                    {
                                        // The domain is the UNC server name. "\\srv\share" gives
                                        // "srv", and "\\srv" with no further '\' gives "srv" too.
                                        domain = (folder.LastIndexOf("\\") > 1 ? folder.Substring(0, folder.IndexOf("\\", 2)) : folder).Substring(2);
                                    }

                                    // The folder is marked as connected only if GetSubdirs returns
                                    // without throwing.
                                    SQL_FS_HelpClass.GetSubdirs(folder, login, password, domain);
                                    lock (sharedFolders)
                                    {
                                        sharedFolders.Add(folder);
                                    }
                                    if (inaccessibleFolders.Contains(folder))
                                    {
                                        lock (inaccessibleFolders)
                                        {
                                            inaccessibleFolders.Remove(folder);
                                        }
                                    }
                                    break;
                                }
                                catch (Exception ex)
                                {
                                    // Each failing folder is published once. It is listed as
                                    // inaccessible until a later successful connect removes it.
                                    if (!inaccessibleFolders.Contains(folder))
                                    {
                                        lock (inaccessibleFolders)
                                        {
                                            inaccessibleFolders.Add(folder);
                                        }
                                        ExceptionManager.Publish(new ConnectionToSharedFolderException(folder, login, ex));
                                    }
                                    break;
                                }
                            }
                            else
                            {
                                break;
                            }
                        }
                    }
                }
            }
        }

        /// <summary>
        /// In database mode the folders and credentials are ignored. Only the date bounds are used
        /// to filter.
        /// </summary>
        public DataTable GetVideoArchiveChannels(string[] folders, string[] logins, string[] passwords, TimeSpanBound dateBounds = null)
        {
            if (settings.FileRegistrationType == FileRegistrationType.MS_SQL
                        || settings.FileRegistrationType == FileRegistrationType.MYSQL)
            {
                if (videoFilesRegistrationDbManager == null
                        || settings.IsRegFilesSettingsChanged)
                {
                    // A failed reconnect throws MSSQLDbManagerCreateException to the caller. These
                    // query methods do not catch it.
                    CreateConnectionToSQLServer();
                }
                if (videoFilesRegistrationDbManager != null)
                    return SQL_FS_HelpClass.GetArchiveChannelsFromSQL(videoFilesRegistrationDbManager, dateBounds);
                else
                    return null;
            }
            else if (settings.FileRegistrationType == FileRegistrationType.FILE_SYSTEM)
            {
                if (folders != null)
                    return SQL_FS_HelpClass.GetArchiveChannelsFromFS(folders, logins, passwords, dateBounds);
                else
                    return null;
            }
            return null;
        }
        public DataTable GetVideoArchiveMonths(string[] folders, string[] logins, string[] passwords)
        {
            // Open time bounds, no device and channel -1 request every month.
            return GetVideoArchiveMonths(folders, logins, passwords, "", "", -1, new TimeSpanBound(DateTime.MinValue, DateTime.MaxValue));
        }
        public DataTable GetVideoArchiveMonths(string[] folders, string[] logins, string[] passwords, string sort)
        {
            // Same defaults as the overload above, with the caller's sort order.
            return GetVideoArchiveMonths(folders, logins, passwords, sort, "", -1, new TimeSpanBound(DateTime.MinValue, DateTime.MaxValue));
        }
        /// <summary>
        /// The database branch passes the sort order through. The file-system branch always passes
        /// an empty sort.
        /// </summary>
        public DataTable GetVideoArchiveMonths(string[] folders, string[] logins, string[] passwords, string sort, string deviceip, int channel, TimeSpanBound desired_time)
        {
            if (settings.FileRegistrationType == FileRegistrationType.MS_SQL
                        || settings.FileRegistrationType == FileRegistrationType.MYSQL)
            {
                if (videoFilesRegistrationDbManager == null
                        || settings.IsRegFilesSettingsChanged)
                {
                    CreateConnectionToSQLServer();
                }
                // deviceip, channel and desired_time are passed through unchanged in both
                // branches.
                if (videoFilesRegistrationDbManager != null)
                    return SQL_FS_HelpClass.GetArchiveMonthsFromSQL(videoFilesRegistrationDbManager, sort, deviceip, channel, desired_time);
                else
                    return null;
            }
            else if (settings.FileRegistrationType == FileRegistrationType.FILE_SYSTEM)
            {
                if (folders != null)
                    return SQL_FS_HelpClass.GetArchiveMonthsFromFS(folders, logins, passwords, "", deviceip, channel, desired_time);
                else
                    return null;
            }
            return null;
        }

        public DataTable GetVideoArchiveDays(string[] folders, string[] logins, string[] passwords)
        {
            // Open time bounds, no device and channel -1 request every day.
            return GetVideoArchiveDays(folders, logins, passwords, "", "", -1, new TimeSpanBound(DateTime.MinValue, DateTime.MaxValue));
        }

        public DataTable GetVideoArchiveDays(string[] folders, string[] logins, string[] passwords, string sort)
        {
            // Same defaults as the overload above, with the caller's sort order.
            return GetVideoArchiveDays(folders, logins, passwords, sort, "", -1, new TimeSpanBound(DateTime.MinValue, DateTime.MaxValue));
        }

        /// <summary>
        /// The database branch passes the sort order through. The file-system branch always passes
        /// an empty sort.
        /// </summary>
        public DataTable GetVideoArchiveDays(string[] folders, string[] logins, string[] passwords, string sort, string deviceip, int channel, TimeSpanBound timeBounds)
        {
            if (settings.FileRegistrationType == FileRegistrationType.MS_SQL
                        || settings.FileRegistrationType == FileRegistrationType.MYSQL)
            {
                if (videoFilesRegistrationDbManager == null
                        || settings.IsRegFilesSettingsChanged)
                {
                    CreateConnectionToSQLServer();
                }
                // As in GetVideoArchiveMonths, a failed reconnect throws to the caller.
                if (videoFilesRegistrationDbManager != null)
                    return SQL_FS_HelpClass.GetArchiveDaysFromSQL(videoFilesRegistrationDbManager, sort, deviceip, channel, timeBounds);
                else
                    return null;
            }
            else if (settings.FileRegistrationType == FileRegistrationType.FILE_SYSTEM)
            {
                if (folders != null)
                    return SQL_FS_HelpClass.GetArchiveDaysFromFS(folders, logins, passwords, "", deviceip, channel, timeBounds);
                else
                    return null;
            }
            return null;
        }
        #endregion
        private void dbLoginTextBox_TextChanged(object sender, EventArgs e)
        {
            // Any edit to the database login enables save, even one typed back to the saved value.
            saveChangesButton.Enabled = true;
            discardChangesButton.Enabled = true;
        }

        private void dbPassTextBox_TextChanged(object sender, EventArgs e)
        {
            // Any edit to the database password enables save, with no comparison against the
            // stored value.
            saveChangesButton.Enabled = true;
            discardChangesButton.Enabled = true;
        }

        private void serverDBComboBox_SelectedIndexChanged(object sender, EventArgs e)
        {
            // Selecting the saved server in ReadSettings fires this too, and ReadSettings turns
            // both buttons off again later.
            saveChangesButton.Enabled = true;
            discardChangesButton.Enabled = true;
        }

        private void channelsListButton_Click(object sender, EventArgs e)
        {
            // Shows the devices table from the last GetChannels call. GetChannels enables this
            // button only when it counted at least one channel.
            ChannelsList chanList = new ChannelsList(devices);
            chanList.ShowDialog();
        }

        /// <summary>
        /// Cleaners are disposed before the registration manager they were given. A failure while
        /// disposing them is published so the form still closes.
        /// </summary>
        protected override void Dispose(bool disposing)
        {
            try
            {
                DisposeCleaners();
            }
            catch (Exception ex)
            {
                ExceptionManager.Publish(ex);
            }
            // Runs whether disposing is true or false.
            if (videoFilesRegistrationDbManager != null)
            {
                videoFilesRegistrationDbManager.Dispose();
            }
            if (disposing && (components != null))
            {
                components.Dispose();
            }
            base.Dispose(disposing);
        }

        #region Windows Form Designer generated code

        /// <summary>
        /// Designer-built layout with two tabs, the properties tab holding the folder grid, the
        /// detail panel and the database box. It wires the grid events, one handler per cleanup
        /// radio button, the shared nudAutoCleaner_ValueChanged for all three boxes, and both
        /// database radio buttons to registrSQLRadioButton_CheckedChanged_1. The grid is read-only
        /// with single full-row selection, which the handlers rely on when they toggle ticks in
        /// code and treat SelectedRows[0] as the current row.
        /// </summary>
        private void InitializeComponent()
        {
            System.ComponentModel.ComponentResourceManager resources = new System.ComponentModel.ComponentResourceManager(typeof(RecordStorageForm));
            System.Windows.Forms.DataGridViewCellStyle dataGridViewCellStyle1 = new System.Windows.Forms.DataGridViewCellStyle();
            this.splitContainer1 = new System.Windows.Forms.SplitContainer();
            this.splitContainer2 = new System.Windows.Forms.SplitContainer();
            this.groupBox1 = new System.Windows.Forms.GroupBox();
            this.splitContainer5 = new System.Windows.Forms.SplitContainer();
            this.dirsDataGridView = new System.Windows.Forms.DataGridView();
            this.checkBoxDir = new System.Windows.Forms.DataGridViewCheckBoxColumn();
            this.directories = new System.Windows.Forms.DataGridViewTextBoxColumn();
            this.mergeDirsButton = new System.Windows.Forms.Button();
            this.clearDirListButton = new System.Windows.Forms.Button();
            this.changeDirButton = new System.Windows.Forms.Button();
            this.deleteDirButton = new System.Windows.Forms.Button();
            this.addDirButton = new System.Windows.Forms.Button();
            this.groupBox3 = new System.Windows.Forms.GroupBox();
            this.detailNoAutoCleanRadioButton = new System.Windows.Forms.RadioButton();
            this.channelsListButton = new System.Windows.Forms.Button();
            this.detailDaysNumericUpDown = new System.Windows.Forms.NumericUpDown();
            this.detailDaysRadioButton = new System.Windows.Forms.RadioButton();
            this.detailMemUsedNumericUpDown = new System.Windows.Forms.NumericUpDown();
            this.detailMemUsedRadioButton = new System.Windows.Forms.RadioButton();
            this.detailMemFreeNumericUpDown = new System.Windows.Forms.NumericUpDown();
            this.detailMemFreeRadioButton = new System.Windows.Forms.RadioButton();
            this.detailPasswordTextBox = new System.Windows.Forms.TextBox();
            this.detailUserNameTextBox = new System.Windows.Forms.TextBox();
            this.channelsNumTextBox = new System.Windows.Forms.TextBox();
            this.freeMemTextBox = new System.Windows.Forms.TextBox();
            this.availMemTextBox = new System.Windows.Forms.TextBox();
            this.label6 = new System.Windows.Forms.Label();
            this.label5 = new System.Windows.Forms.Label();
            this.label4 = new System.Windows.Forms.Label();
            this.label3 = new System.Windows.Forms.Label();
            this.label2 = new System.Windows.Forms.Label();
            this.label1 = new System.Windows.Forms.Label();
            this.groupBox2 = new System.Windows.Forms.GroupBox();
            this.mySqlRadioButton = new System.Windows.Forms.RadioButton();
            this.testSQLButton = new System.Windows.Forms.Button();
            this.refreshButton = new System.Windows.Forms.Button();
            this.dbPassTextBox = new System.Windows.Forms.TextBox();
            this.dbLoginTextBox = new System.Windows.Forms.TextBox();
            this.dbNameTextBox = new System.Windows.Forms.TextBox();
            this.serverDBComboBox = new System.Windows.Forms.ComboBox();
            this.label10 = new System.Windows.Forms.Label();
            this.label7 = new System.Windows.Forms.Label();
            this.label8 = new System.Windows.Forms.Label();
            this.label9 = new System.Windows.Forms.Label();
            this.syncButton = new System.Windows.Forms.Button();
            this.registrFileSystemRadioButton = new System.Windows.Forms.RadioButton();
            this.registrSQLRadioButton = new System.Windows.Forms.RadioButton();
            this.discardChangesButton = new System.Windows.Forms.Button();
            this.saveChangesButton = new System.Windows.Forms.Button();
            this.splitContainer3 = new System.Windows.Forms.SplitContainer();
            this.videoTreeView = new System.Windows.Forms.TreeView();
            this.splitContainer4 = new System.Windows.Forms.SplitContainer();
            this.textBox1 = new System.Windows.Forms.TextBox();
            this.toFileButton = new System.Windows.Forms.Button();
            this.label12 = new System.Windows.Forms.Label();
            this.toDateTimePicker = new System.Windows.Forms.DateTimePicker();
            this.label11 = new System.Windows.Forms.Label();
            this.fromDateTimePicker = new System.Windows.Forms.DateTimePicker();
            this.forwardButton = new System.Windows.Forms.Button();
            this.backwardButton = new System.Windows.Forms.Button();
            this.stopButton = new System.Windows.Forms.Button();
            this.startButton = new System.Windows.Forms.Button();
            this.mainTab = new System.Windows.Forms.TabControl();
            this.properties = new System.Windows.Forms.TabPage();
            this.archive = new System.Windows.Forms.TabPage();
            this.menuStrip1 = new System.Windows.Forms.MenuStrip();
            this.fileToolStripMenuItem = new System.Windows.Forms.ToolStripMenuItem();
            this.readSettingsToolStripMenuItem = new System.Windows.Forms.ToolStripMenuItem();
            this.saveSettingsToolStripMenuItem = new System.Windows.Forms.ToolStripMenuItem();
            this.toolStripSeparator1 = new System.Windows.Forms.ToolStripSeparator();
            this.exitToolStripMenuItem = new System.Windows.Forms.ToolStripMenuItem();
            this.exit2ToolStripMenuItem = new System.Windows.Forms.ToolStripMenuItem();
            ((System.ComponentModel.ISupportInitialize)(this.splitContainer1)).BeginInit();
            this.splitContainer1.Panel1.SuspendLayout();
            this.splitContainer1.Panel2.SuspendLayout();
            this.splitContainer1.SuspendLayout();
            ((System.ComponentModel.ISupportInitialize)(this.splitContainer2)).BeginInit();
            this.splitContainer2.Panel1.SuspendLayout();
            this.splitContainer2.Panel2.SuspendLayout();
            this.splitContainer2.SuspendLayout();
            this.groupBox1.SuspendLayout();
            ((System.ComponentModel.ISupportInitialize)(this.splitContainer5)).BeginInit();
            this.splitContainer5.Panel1.SuspendLayout();
            this.splitContainer5.Panel2.SuspendLayout();
            this.splitContainer5.SuspendLayout();
            ((System.ComponentModel.ISupportInitialize)(this.dirsDataGridView)).BeginInit();
            this.groupBox3.SuspendLayout();
            ((System.ComponentModel.ISupportInitialize)(this.detailDaysNumericUpDown)).BeginInit();
            ((System.ComponentModel.ISupportInitialize)(this.detailMemUsedNumericUpDown)).BeginInit();
            ((System.ComponentModel.ISupportInitialize)(this.detailMemFreeNumericUpDown)).BeginInit();
            this.groupBox2.SuspendLayout();
            ((System.ComponentModel.ISupportInitialize)(this.splitContainer3)).BeginInit();
            this.splitContainer3.Panel1.SuspendLayout();
            this.splitContainer3.Panel2.SuspendLayout();
            this.splitContainer3.SuspendLayout();
            ((System.ComponentModel.ISupportInitialize)(this.splitContainer4)).BeginInit();
            this.splitContainer4.Panel2.SuspendLayout();
            this.splitContainer4.SuspendLayout();
            this.mainTab.SuspendLayout();
            this.properties.SuspendLayout();
            this.archive.SuspendLayout();
            this.menuStrip1.SuspendLayout();
            this.SuspendLayout();
            // 
            // splitContainer1
            // 
            resources.ApplyResources(this.splitContainer1, "splitContainer1");
            this.splitContainer1.FixedPanel = System.Windows.Forms.FixedPanel.Panel1;
            this.splitContainer1.Name = "splitContainer1";
            // 
            // splitContainer1.Panel1
            // 
            resources.ApplyResources(this.splitContainer1.Panel1, "splitContainer1.Panel1");
            this.splitContainer1.Panel1.Controls.Add(this.splitContainer2);
            // 
            // splitContainer1.Panel2
            // 
            resources.ApplyResources(this.splitContainer1.Panel2, "splitContainer1.Panel2");
            this.splitContainer1.Panel2.Controls.Add(this.discardChangesButton);
            this.splitContainer1.Panel2.Controls.Add(this.saveChangesButton);
            // 
            // splitContainer2
            // 
            resources.ApplyResources(this.splitContainer2, "splitContainer2");
            this.splitContainer2.FixedPanel = System.Windows.Forms.FixedPanel.Panel1;
            this.splitContainer2.Name = "splitContainer2";
            // 
            // splitContainer2.Panel1
            // 
            resources.ApplyResources(this.splitContainer2.Panel1, "splitContainer2.Panel1");
            this.splitContainer2.Panel1.Controls.Add(this.groupBox1);
            // 
            // splitContainer2.Panel2
            // 
            resources.ApplyResources(this.splitContainer2.Panel2, "splitContainer2.Panel2");
            this.splitContainer2.Panel2.Controls.Add(this.groupBox2);
            // 
            // groupBox1
            // 
            resources.ApplyResources(this.groupBox1, "groupBox1");
            this.groupBox1.Controls.Add(this.splitContainer5);
            this.groupBox1.Name = "groupBox1";
            this.groupBox1.TabStop = false;
            // 
            // splitContainer5
            // 
            resources.ApplyResources(this.splitContainer5, "splitContainer5");
            this.splitContainer5.FixedPanel = System.Windows.Forms.FixedPanel.Panel1;
            this.splitContainer5.Name = "splitContainer5";
            // 
            // splitContainer5.Panel1
            // 
            resources.ApplyResources(this.splitContainer5.Panel1, "splitContainer5.Panel1");
            this.splitContainer5.Panel1.Controls.Add(this.dirsDataGridView);
            this.splitContainer5.Panel1.Controls.Add(this.mergeDirsButton);
            this.splitContainer5.Panel1.Controls.Add(this.clearDirListButton);
            this.splitContainer5.Panel1.Controls.Add(this.changeDirButton);
            this.splitContainer5.Panel1.Controls.Add(this.deleteDirButton);
            this.splitContainer5.Panel1.Controls.Add(this.addDirButton);
            // 
            // splitContainer5.Panel2
            // 
            resources.ApplyResources(this.splitContainer5.Panel2, "splitContainer5.Panel2");
            this.splitContainer5.Panel2.Controls.Add(this.groupBox3);
            // 
            // dirsDataGridView
            // 
            resources.ApplyResources(this.dirsDataGridView, "dirsDataGridView");
            this.dirsDataGridView.AllowUserToAddRows = false;
            this.dirsDataGridView.AllowUserToDeleteRows = false;
            this.dirsDataGridView.AllowUserToResizeColumns = false;
            this.dirsDataGridView.AllowUserToResizeRows = false;
            this.dirsDataGridView.AutoSizeColumnsMode = System.Windows.Forms.DataGridViewAutoSizeColumnsMode.Fill;
            this.dirsDataGridView.BackgroundColor = System.Drawing.SystemColors.Window;
            dataGridViewCellStyle1.Alignment = System.Windows.Forms.DataGridViewContentAlignment.TopCenter;
            dataGridViewCellStyle1.BackColor = System.Drawing.SystemColors.Control;
            dataGridViewCellStyle1.Font = new System.Drawing.Font("Microsoft Sans Serif", 8.25F, System.Drawing.FontStyle.Regular, System.Drawing.GraphicsUnit.Point, ((byte)(204)));
            dataGridViewCellStyle1.ForeColor = System.Drawing.SystemColors.WindowText;
            dataGridViewCellStyle1.SelectionBackColor = System.Drawing.SystemColors.Highlight;
            dataGridViewCellStyle1.SelectionForeColor = System.Drawing.SystemColors.HighlightText;
            dataGridViewCellStyle1.WrapMode = System.Windows.Forms.DataGridViewTriState.True;
            this.dirsDataGridView.ColumnHeadersDefaultCellStyle = dataGridViewCellStyle1;
            this.dirsDataGridView.ColumnHeadersHeightSizeMode = System.Windows.Forms.DataGridViewColumnHeadersHeightSizeMode.DisableResizing;
            this.dirsDataGridView.Columns.AddRange(new System.Windows.Forms.DataGridViewColumn[] {
            this.checkBoxDir,
            this.directories});
            this.dirsDataGridView.EditMode = System.Windows.Forms.DataGridViewEditMode.EditProgrammatically;
            this.dirsDataGridView.MultiSelect = false;
            this.dirsDataGridView.Name = "dirsDataGridView";
            this.dirsDataGridView.ReadOnly = true;
            this.dirsDataGridView.RowHeadersVisible = false;
            this.dirsDataGridView.SelectionMode = System.Windows.Forms.DataGridViewSelectionMode.FullRowSelect;
            this.dirsDataGridView.CellContentClick += new System.Windows.Forms.DataGridViewCellEventHandler(this.dirsDataGridView_CellContentClick);
            this.dirsDataGridView.RowsAdded += new System.Windows.Forms.DataGridViewRowsAddedEventHandler(this.dirsDataGridView_RowsAdded);
            this.dirsDataGridView.RowsRemoved += new System.Windows.Forms.DataGridViewRowsRemovedEventHandler(this.dirsDataGridView_RowsRemoved);
            this.dirsDataGridView.SelectionChanged += new System.EventHandler(this.dirsDataGridView_SelectionChanged_1);
            // 
            // checkBoxDir
            // 
            this.checkBoxDir.AutoSizeMode = System.Windows.Forms.DataGridViewAutoSizeColumnMode.None;
            resources.ApplyResources(this.checkBoxDir, "checkBoxDir");
            this.checkBoxDir.Name = "checkBoxDir";
            this.checkBoxDir.ReadOnly = true;
            // 
            // directories
            // 
            resources.ApplyResources(this.directories, "directories");
            this.directories.Name = "directories";
            this.directories.ReadOnly = true;
            this.directories.SortMode = System.Windows.Forms.DataGridViewColumnSortMode.NotSortable;
            // 
            // mergeDirsButton
            // 
            resources.ApplyResources(this.mergeDirsButton, "mergeDirsButton");
            this.mergeDirsButton.Name = "mergeDirsButton";
            this.mergeDirsButton.UseVisualStyleBackColor = true;
            this.mergeDirsButton.Click += new System.EventHandler(this.mergeDirsButton_Click);
            // 
            // clearDirListButton
            // 
            resources.ApplyResources(this.clearDirListButton, "clearDirListButton");
            this.clearDirListButton.Name = "clearDirListButton";
            this.clearDirListButton.UseVisualStyleBackColor = true;
            this.clearDirListButton.Click += new System.EventHandler(this.clearDirListButton_Click);
            // 
            // changeDirButton
            // 
            resources.ApplyResources(this.changeDirButton, "changeDirButton");
            this.changeDirButton.Name = "changeDirButton";
            this.changeDirButton.UseVisualStyleBackColor = true;
            this.changeDirButton.Click += new System.EventHandler(this.changeDirButton_Click);
            // 
            // deleteDirButton
            // 
            resources.ApplyResources(this.deleteDirButton, "deleteDirButton");
            this.deleteDirButton.Name = "deleteDirButton";
            this.deleteDirButton.UseVisualStyleBackColor = true;
            this.deleteDirButton.Click += new System.EventHandler(this.deleteDirButton_Click);
            // 
            // addDirButton
            // 
            resources.ApplyResources(this.addDirButton, "addDirButton");
            this.addDirButton.Name = "addDirButton";
            this.addDirButton.UseVisualStyleBackColor = true;
            this.addDirButton.Click += new System.EventHandler(this.addDirButton_Click);
            // 
            // groupBox3
            // 
            resources.ApplyResources(this.groupBox3, "groupBox3");
            this.groupBox3.Controls.Add(this.detailNoAutoCleanRadioButton);
            this.groupBox3.Controls.Add(this.channelsListButton);
            this.groupBox3.Controls.Add(this.detailDaysNumericUpDown);
            this.groupBox3.Controls.Add(this.detailDaysRadioButton);
            this.groupBox3.Controls.Add(this.detailMemUsedNumericUpDown);
            this.groupBox3.Controls.Add(this.detailMemUsedRadioButton);
            this.groupBox3.Controls.Add(this.detailMemFreeNumericUpDown);
            this.groupBox3.Controls.Add(this.detailMemFreeRadioButton);
            this.groupBox3.Controls.Add(this.detailPasswordTextBox);
            this.groupBox3.Controls.Add(this.detailUserNameTextBox);
            this.groupBox3.Controls.Add(this.channelsNumTextBox);
            this.groupBox3.Controls.Add(this.freeMemTextBox);
            this.groupBox3.Controls.Add(this.availMemTextBox);
            this.groupBox3.Controls.Add(this.label6);
            this.groupBox3.Controls.Add(this.label5);
            this.groupBox3.Controls.Add(this.label4);
            this.groupBox3.Controls.Add(this.label3);
            this.groupBox3.Controls.Add(this.label2);
            this.groupBox3.Controls.Add(this.label1);
            this.groupBox3.Name = "groupBox3";
            this.groupBox3.TabStop = false;
            // 
            // detailNoAutoCleanRadioButton
            // 
            resources.ApplyResources(this.detailNoAutoCleanRadioButton, "detailNoAutoCleanRadioButton");
            this.detailNoAutoCleanRadioButton.Name = "detailNoAutoCleanRadioButton";
            this.detailNoAutoCleanRadioButton.TabStop = true;
            this.detailNoAutoCleanRadioButton.UseVisualStyleBackColor = true;
            this.detailNoAutoCleanRadioButton.CheckedChanged += new System.EventHandler(this.detailNoAutoCleanRadioButton_CheckedChanged);
            // 
            // channelsListButton
            // 
            resources.ApplyResources(this.channelsListButton, "channelsListButton");
            this.channelsListButton.Name = "channelsListButton";
            this.channelsListButton.UseVisualStyleBackColor = true;
            this.channelsListButton.Click += new System.EventHandler(this.channelsListButton_Click);
            // 
            // detailDaysNumericUpDown
            // 
            resources.ApplyResources(this.detailDaysNumericUpDown, "detailDaysNumericUpDown");
            this.detailDaysNumericUpDown.Maximum = new decimal(new int[] {
            1569325056,
            23283064,
            0,
            0});
            this.detailDaysNumericUpDown.Minimum = new decimal(new int[] {
            1,
            0,
            0,
            0});
            this.detailDaysNumericUpDown.Name = "detailDaysNumericUpDown";
            this.detailDaysNumericUpDown.Value = new decimal(new int[] {
            1,
            0,
            0,
            0});
            this.detailDaysNumericUpDown.ValueChanged += new System.EventHandler(this.nudAutoCleaner_ValueChanged);
            // 
            // detailDaysRadioButton
            // 
            resources.ApplyResources(this.detailDaysRadioButton, "detailDaysRadioButton");
            this.detailDaysRadioButton.Name = "detailDaysRadioButton";
            this.detailDaysRadioButton.TabStop = true;
            this.detailDaysRadioButton.UseVisualStyleBackColor = true;
            this.detailDaysRadioButton.CheckedChanged += new System.EventHandler(this.detailDaysRadioButton_CheckedChanged);
            // 
            // detailMemUsedNumericUpDown
            // 
            resources.ApplyResources(this.detailMemUsedNumericUpDown, "detailMemUsedNumericUpDown");
            this.detailMemUsedNumericUpDown.Maximum = new decimal(new int[] {
            -1486618624,
            232830643,
            0,
            0});
            this.detailMemUsedNumericUpDown.Name = "detailMemUsedNumericUpDown";
            this.detailMemUsedNumericUpDown.ValueChanged += new System.EventHandler(this.nudAutoCleaner_ValueChanged);
            // 
            // detailMemUsedRadioButton
            // 
            resources.ApplyResources(this.detailMemUsedRadioButton, "detailMemUsedRadioButton");
            this.detailMemUsedRadioButton.Name = "detailMemUsedRadioButton";
            this.detailMemUsedRadioButton.TabStop = true;
            this.detailMemUsedRadioButton.UseVisualStyleBackColor = true;
            this.detailMemUsedRadioButton.CheckedChanged += new System.EventHandler(this.detailMemUsedRadioButton_CheckedChanged);
            // 
            // detailMemFreeNumericUpDown
            // 
            resources.ApplyResources(this.detailMemFreeNumericUpDown, "detailMemFreeNumericUpDown");
            this.detailMemFreeNumericUpDown.Maximum = new decimal(new int[] {
            -1486618624,
            232830643,
            0,
            0});
            this.detailMemFreeNumericUpDown.Name = "detailMemFreeNumericUpDown";
            this.detailMemFreeNumericUpDown.ValueChanged += new System.EventHandler(this.nudAutoCleaner_ValueChanged);
            // 
            // detailMemFreeRadioButton
            // 
            resources.ApplyResources(this.detailMemFreeRadioButton, "detailMemFreeRadioButton");
            this.detailMemFreeRadioButton.Name = "detailMemFreeRadioButton";
            this.detailMemFreeRadioButton.TabStop = true;
            this.detailMemFreeRadioButton.UseVisualStyleBackColor = true;
            this.detailMemFreeRadioButton.CheckedChanged += new System.EventHandler(this.detailMemFreeRadioButton_CheckedChanged_1);
            // 
            // detailPasswordTextBox
            // 
            resources.ApplyResources(this.detailPasswordTextBox, "detailPasswordTextBox");
            this.detailPasswordTextBox.Name = "detailPasswordTextBox";
            this.detailPasswordTextBox.UseSystemPasswordChar = true;
            this.detailPasswordTextBox.TextChanged += new System.EventHandler(this.detailPasswordTextBox_TextChanged);
            // 
            // detailUserNameTextBox
            // 
            resources.ApplyResources(this.detailUserNameTextBox, "detailUserNameTextBox");
            this.detailUserNameTextBox.Name = "detailUserNameTextBox";
            this.detailUserNameTextBox.TextChanged += new System.EventHandler(this.detailUserNameTextBox_TextChanged);
            // 
            // channelsNumTextBox
            // 
            resources.ApplyResources(this.channelsNumTextBox, "channelsNumTextBox");
            this.channelsNumTextBox.Name = "channelsNumTextBox";
            this.channelsNumTextBox.ReadOnly = true;
            // 
            // freeMemTextBox
            // 
            resources.ApplyResources(this.freeMemTextBox, "freeMemTextBox");
            this.freeMemTextBox.Name = "freeMemTextBox";
            this.freeMemTextBox.ReadOnly = true;
            // 
            // availMemTextBox
            // 
            resources.ApplyResources(this.availMemTextBox, "availMemTextBox");
            this.availMemTextBox.Name = "availMemTextBox";
            this.availMemTextBox.ReadOnly = true;
            // 
            // label6
            // 
            resources.ApplyResources(this.label6, "label6");
            this.label6.BackColor = System.Drawing.Color.Transparent;
            this.label6.Name = "label6";
            // 
            // label5
            // 
            resources.ApplyResources(this.label5, "label5");
            this.label5.BackColor = System.Drawing.Color.Transparent;
            this.label5.Name = "label5";
            // 
            // label4
            // 
            resources.ApplyResources(this.label4, "label4");
            this.label4.BackColor = System.Drawing.Color.Transparent;
            this.label4.Name = "label4";
            // 
            // label3
            // 
            resources.ApplyResources(this.label3, "label3");
            this.label3.BackColor = System.Drawing.Color.Transparent;
            this.label3.Name = "label3";
            // 
            // label2
            // 
            resources.ApplyResources(this.label2, "label2");
            this.label2.BackColor = System.Drawing.Color.Transparent;
            this.label2.Name = "label2";
            // 
            // label1
            // 
            resources.ApplyResources(this.label1, "label1");
            this.label1.BackColor = System.Drawing.Color.Transparent;
            this.label1.Name = "label1";
            // 
            // groupBox2
            // 
            resources.ApplyResources(this.groupBox2, "groupBox2");
            this.groupBox2.Controls.Add(this.mySqlRadioButton);
            this.groupBox2.Controls.Add(this.testSQLButton);
            this.groupBox2.Controls.Add(this.refreshButton);
            this.groupBox2.Controls.Add(this.dbPassTextBox);
            this.groupBox2.Controls.Add(this.dbLoginTextBox);
            this.groupBox2.Controls.Add(this.dbNameTextBox);
            this.groupBox2.Controls.Add(this.serverDBComboBox);
            this.groupBox2.Controls.Add(this.label10);
            this.groupBox2.Controls.Add(this.label7);
            this.groupBox2.Controls.Add(this.label8);
            this.groupBox2.Controls.Add(this.label9);
            this.groupBox2.Controls.Add(this.syncButton);
            this.groupBox2.Controls.Add(this.registrFileSystemRadioButton);
            this.groupBox2.Controls.Add(this.registrSQLRadioButton);
            this.groupBox2.Name = "groupBox2";
            this.groupBox2.TabStop = false;
            // 
            // mySqlRadioButton
            // 
            resources.ApplyResources(this.mySqlRadioButton, "mySqlRadioButton");
            this.mySqlRadioButton.Name = "mySqlRadioButton";
            this.mySqlRadioButton.TabStop = true;
            this.mySqlRadioButton.UseVisualStyleBackColor = true;
            this.mySqlRadioButton.CheckedChanged += new System.EventHandler(this.registrSQLRadioButton_CheckedChanged_1);
            // 
            // testSQLButton
            // 
            resources.ApplyResources(this.testSQLButton, "testSQLButton");
            this.testSQLButton.Name = "testSQLButton";
            this.testSQLButton.UseVisualStyleBackColor = true;
            this.testSQLButton.Click += new System.EventHandler(this.testSQLButton_Click);
            // 
            // refreshButton
            // 
            resources.ApplyResources(this.refreshButton, "refreshButton");
            this.refreshButton.Name = "refreshButton";
            this.refreshButton.UseVisualStyleBackColor = true;
            this.refreshButton.Click += new System.EventHandler(this.refreshButton_Click);
            // 
            // dbPassTextBox
            // 
            resources.ApplyResources(this.dbPassTextBox, "dbPassTextBox");
            this.dbPassTextBox.Name = "dbPassTextBox";
            this.dbPassTextBox.UseSystemPasswordChar = true;
            this.dbPassTextBox.TextChanged += new System.EventHandler(this.dbPassTextBox_TextChanged);
            // 
            // dbLoginTextBox
            // 
            resources.ApplyResources(this.dbLoginTextBox, "dbLoginTextBox");
            this.dbLoginTextBox.Name = "dbLoginTextBox";
            this.dbLoginTextBox.TextChanged += new System.EventHandler(this.dbLoginTextBox_TextChanged);
            // 
            // dbNameTextBox
            // 
            resources.ApplyResources(this.dbNameTextBox, "dbNameTextBox");
            this.dbNameTextBox.Name = "dbNameTextBox";
            this.dbNameTextBox.ReadOnly = true;
            // 
            // serverDBComboBox
            // 
            resources.ApplyResources(this.serverDBComboBox, "serverDBComboBox");
            this.serverDBComboBox.FormattingEnabled = true;
            this.serverDBComboBox.Name = "serverDBComboBox";
            this.serverDBComboBox.SelectedIndexChanged += new System.EventHandler(this.serverDBComboBox_SelectedIndexChanged);
            // 
            // label10
            // 
            resources.ApplyResources(this.label10, "label10");
            this.label10.BackColor = System.Drawing.Color.Transparent;
            this.label10.Name = "label10";
            // 
            // label7
            // 
            resources.ApplyResources(this.label7, "label7");
            this.label7.BackColor = System.Drawing.Color.Transparent;
            this.label7.Name = "label7";
            // 
            // label8
            // 
            resources.ApplyResources(this.label8, "label8");
            this.label8.BackColor = System.Drawing.Color.Transparent;
            this.label8.Name = "label8";
            // 
            // label9
            // 
            resources.ApplyResources(this.label9, "label9");
            this.label9.BackColor = System.Drawing.Color.Transparent;
            this.label9.Name = "label9";
            // 
            // syncButton
            // 
            resources.ApplyResources(this.syncButton, "syncButton");
            this.syncButton.Name = "syncButton";
            this.syncButton.UseVisualStyleBackColor = true;
            this.syncButton.Click += new System.EventHandler(this.syncButton_Click);
            // 
            // registrFileSystemRadioButton
            // 
            resources.ApplyResources(this.registrFileSystemRadioButton, "registrFileSystemRadioButton");
            this.registrFileSystemRadioButton.Name = "registrFileSystemRadioButton";
            this.registrFileSystemRadioButton.TabStop = true;
            this.registrFileSystemRadioButton.UseVisualStyleBackColor = true;
            this.registrFileSystemRadioButton.CheckedChanged += new System.EventHandler(this.registrFileSystemRadioButton_CheckedChanged_1);
            // 
            // registrSQLRadioButton
            // 
            resources.ApplyResources(this.registrSQLRadioButton, "registrSQLRadioButton");
            this.registrSQLRadioButton.Name = "registrSQLRadioButton";
            this.registrSQLRadioButton.TabStop = true;
            this.registrSQLRadioButton.UseVisualStyleBackColor = true;
            this.registrSQLRadioButton.CheckedChanged += new System.EventHandler(this.registrSQLRadioButton_CheckedChanged_1);
            // 
            // discardChangesButton
            // 
            resources.ApplyResources(this.discardChangesButton, "discardChangesButton");
            this.discardChangesButton.DialogResult = System.Windows.Forms.DialogResult.Cancel;
            this.discardChangesButton.Name = "discardChangesButton";
            this.discardChangesButton.UseVisualStyleBackColor = true;
            this.discardChangesButton.Click += new System.EventHandler(this.discardChangesButton_Click);
            // 
            // saveChangesButton
            // 
            resources.ApplyResources(this.saveChangesButton, "saveChangesButton");
            this.saveChangesButton.Name = "saveChangesButton";
            this.saveChangesButton.UseVisualStyleBackColor = true;
            this.saveChangesButton.Click += new System.EventHandler(this.saveChangesButton_Click);
            // 
            // splitContainer3
            // 
            resources.ApplyResources(this.splitContainer3, "splitContainer3");
            this.splitContainer3.Name = "splitContainer3";
            // 
            // splitContainer3.Panel1
            // 
            resources.ApplyResources(this.splitContainer3.Panel1, "splitContainer3.Panel1");
            this.splitContainer3.Panel1.Controls.Add(this.videoTreeView);
            // 
            // splitContainer3.Panel2
            // 
            resources.ApplyResources(this.splitContainer3.Panel2, "splitContainer3.Panel2");
            this.splitContainer3.Panel2.Controls.Add(this.splitContainer4);
            // 
            // videoTreeView
            // 
            resources.ApplyResources(this.videoTreeView, "videoTreeView");
            this.videoTreeView.Name = "videoTreeView";
            // 
            // splitContainer4
            // 
            resources.ApplyResources(this.splitContainer4, "splitContainer4");
            this.splitContainer4.Name = "splitContainer4";
            // 
            // splitContainer4.Panel1
            // 
            resources.ApplyResources(this.splitContainer4.Panel1, "splitContainer4.Panel1");
            // 
            // splitContainer4.Panel2
            // 
            resources.ApplyResources(this.splitContainer4.Panel2, "splitContainer4.Panel2");
            this.splitContainer4.Panel2.Controls.Add(this.textBox1);
            this.splitContainer4.Panel2.Controls.Add(this.toFileButton);
            this.splitContainer4.Panel2.Controls.Add(this.label12);
            this.splitContainer4.Panel2.Controls.Add(this.toDateTimePicker);
            this.splitContainer4.Panel2.Controls.Add(this.label11);
            this.splitContainer4.Panel2.Controls.Add(this.fromDateTimePicker);
            this.splitContainer4.Panel2.Controls.Add(this.forwardButton);
            this.splitContainer4.Panel2.Controls.Add(this.backwardButton);
            this.splitContainer4.Panel2.Controls.Add(this.stopButton);
            this.splitContainer4.Panel2.Controls.Add(this.startButton);
            // 
            // textBox1
            // 
            resources.ApplyResources(this.textBox1, "textBox1");
            this.textBox1.Name = "textBox1";
            // 
            // toFileButton
            // 
            resources.ApplyResources(this.toFileButton, "toFileButton");
            this.toFileButton.Name = "toFileButton";
            this.toFileButton.UseVisualStyleBackColor = true;
            // 
            // label12
            // 
            resources.ApplyResources(this.label12, "label12");
            this.label12.BackColor = System.Drawing.Color.Transparent;
            this.label12.Name = "label12";
            // 
            // toDateTimePicker
            // 
            resources.ApplyResources(this.toDateTimePicker, "toDateTimePicker");
            this.toDateTimePicker.Format = System.Windows.Forms.DateTimePickerFormat.Custom;
            this.toDateTimePicker.Name = "toDateTimePicker";
            // 
            // label11
            // 
            resources.ApplyResources(this.label11, "label11");
            this.label11.BackColor = System.Drawing.Color.Transparent;
            this.label11.Name = "label11";
            // 
            // fromDateTimePicker
            // 
            resources.ApplyResources(this.fromDateTimePicker, "fromDateTimePicker");
            this.fromDateTimePicker.Format = System.Windows.Forms.DateTimePickerFormat.Custom;
            this.fromDateTimePicker.Name = "fromDateTimePicker";
            // 
            // forwardButton
            // 
            resources.ApplyResources(this.forwardButton, "forwardButton");
            this.forwardButton.Name = "forwardButton";
            this.forwardButton.UseVisualStyleBackColor = true;
            // 
            // backwardButton
            // 
            resources.ApplyResources(this.backwardButton, "backwardButton");
            this.backwardButton.Name = "backwardButton";
            this.backwardButton.UseVisualStyleBackColor = true;
            // 
            // stopButton
            // 
            resources.ApplyResources(this.stopButton, "stopButton");
            this.stopButton.Name = "stopButton";
            this.stopButton.UseVisualStyleBackColor = true;
            // 
            // startButton
            // 
            resources.ApplyResources(this.startButton, "startButton");
            this.startButton.Name = "startButton";
            this.startButton.UseVisualStyleBackColor = true;
            // 
            // mainTab
            // 
            resources.ApplyResources(this.mainTab, "mainTab");
            this.mainTab.Controls.Add(this.properties);
            this.mainTab.Controls.Add(this.archive);
            this.mainTab.Name = "mainTab";
            this.mainTab.SelectedIndex = 0;
            // 
            // properties
            // 
            resources.ApplyResources(this.properties, "properties");
            this.properties.Controls.Add(this.splitContainer1);
            this.properties.Name = "properties";
            this.properties.UseVisualStyleBackColor = true;
            // 
            // archive
            // 
            resources.ApplyResources(this.archive, "archive");
            this.archive.Controls.Add(this.splitContainer3);
            this.archive.Name = "archive";
            this.archive.UseVisualStyleBackColor = true;
            // 
            // menuStrip1
            // 
            resources.ApplyResources(this.menuStrip1, "menuStrip1");
            this.menuStrip1.Items.AddRange(new System.Windows.Forms.ToolStripItem[] {
            this.fileToolStripMenuItem,
            this.exit2ToolStripMenuItem});
            this.menuStrip1.Name = "menuStrip1";
            // 
            // fileToolStripMenuItem
            // 
            resources.ApplyResources(this.fileToolStripMenuItem, "fileToolStripMenuItem");
            this.fileToolStripMenuItem.DropDownItems.AddRange(new System.Windows.Forms.ToolStripItem[] {
            this.readSettingsToolStripMenuItem,
            this.saveSettingsToolStripMenuItem,
            this.toolStripSeparator1,
            this.exitToolStripMenuItem});
            this.fileToolStripMenuItem.Name = "fileToolStripMenuItem";
            // 
            // readSettingsToolStripMenuItem
            // 
            resources.ApplyResources(this.readSettingsToolStripMenuItem, "readSettingsToolStripMenuItem");
            this.readSettingsToolStripMenuItem.Name = "readSettingsToolStripMenuItem";
            this.readSettingsToolStripMenuItem.Click += new System.EventHandler(this.readSettingsToolStripMenuItem_Click);
            // 
            // saveSettingsToolStripMenuItem
            // 
            resources.ApplyResources(this.saveSettingsToolStripMenuItem, "saveSettingsToolStripMenuItem");
            this.saveSettingsToolStripMenuItem.Name = "saveSettingsToolStripMenuItem";
            this.saveSettingsToolStripMenuItem.Click += new System.EventHandler(this.saveSettingsToolStripMenuItem_Click);
            // 
            // toolStripSeparator1
            // 
            resources.ApplyResources(this.toolStripSeparator1, "toolStripSeparator1");
            this.toolStripSeparator1.Name = "toolStripSeparator1";
            // 
            // exitToolStripMenuItem
            // 
            resources.ApplyResources(this.exitToolStripMenuItem, "exitToolStripMenuItem");
            this.exitToolStripMenuItem.Name = "exitToolStripMenuItem";
            this.exitToolStripMenuItem.Click += new System.EventHandler(this.exitToolStripMenuItem_Click);
            // 
            // exit2ToolStripMenuItem
            // 
            resources.ApplyResources(this.exit2ToolStripMenuItem, "exit2ToolStripMenuItem");
            this.exit2ToolStripMenuItem.Name = "exit2ToolStripMenuItem";
            this.exit2ToolStripMenuItem.Click += new System.EventHandler(this.exit2ToolStripMenuItem_Click);
            // 
            // RecordStorageForm
            // 
            this.AcceptButton = this.saveChangesButton;
            resources.ApplyResources(this, "$this");
            this.AutoScaleMode = System.Windows.Forms.AutoScaleMode.Font;
            this.CancelButton = this.discardChangesButton;
            this.Controls.Add(this.mainTab);
            this.Controls.Add(this.menuStrip1);
            this.FormBorderStyle = System.Windows.Forms.FormBorderStyle.Fixed3D;
            this.MainMenuStrip = this.menuStrip1;
            this.Name = "RecordStorageForm";
            this.Load += new System.EventHandler(this.RecordStorage_Load);
            this.SizeChanged += new System.EventHandler(this.RecordStorageForm_SizeChanged);
            this.splitContainer1.Panel1.ResumeLayout(false);
            this.splitContainer1.Panel2.ResumeLayout(false);
            ((System.ComponentModel.ISupportInitialize)(this.splitContainer1)).EndInit();
            this.splitContainer1.ResumeLayout(false);
            this.splitContainer2.Panel1.ResumeLayout(false);
            this.splitContainer2.Panel2.ResumeLayout(false);
            ((System.ComponentModel.ISupportInitialize)(this.splitContainer2)).EndInit();
            this.splitContainer2.ResumeLayout(false);
            this.groupBox1.ResumeLayout(false);
            this.splitContainer5.Panel1.ResumeLayout(false);
            this.splitContainer5.Panel2.ResumeLayout(false);
            ((System.ComponentModel.ISupportInitialize)(this.splitContainer5)).EndInit();
            this.splitContainer5.ResumeLayout(false);
            ((System.ComponentModel.ISupportInitialize)(this.dirsDataGridView)).EndInit();
            this.groupBox3.ResumeLayout(false);
            this.groupBox3.PerformLayout();
            ((System.ComponentModel.ISupportInitialize)(this.detailDaysNumericUpDown)).EndInit();
            ((System.ComponentModel.ISupportInitialize)(this.detailMemUsedNumericUpDown)).EndInit();
            ((System.ComponentModel.ISupportInitialize)(this.detailMemFreeNumericUpDown)).EndInit();
            this.groupBox2.ResumeLayout(false);
            this.groupBox2.PerformLayout();
            this.splitContainer3.Panel1.ResumeLayout(false);
            this.splitContainer3.Panel2.ResumeLayout(false);
            ((System.ComponentModel.ISupportInitialize)(this.splitContainer3)).EndInit();
            this.splitContainer3.ResumeLayout(false);
            this.splitContainer4.Panel2.ResumeLayout(false);
            this.splitContainer4.Panel2.PerformLayout();
            ((System.ComponentModel.ISupportInitialize)(this.splitContainer4)).EndInit();
            this.splitContainer4.ResumeLayout(false);
            this.mainTab.ResumeLayout(false);
            this.properties.ResumeLayout(false);
            this.archive.ResumeLayout(false);
            this.menuStrip1.ResumeLayout(false);
            this.menuStrip1.PerformLayout();
            this.ResumeLayout(false);
            this.PerformLayout();

        }

        #endregion

        /// <summary>
        /// Designer container for components. Dispose disposes it only when disposing is true.
        /// </summary>
        private System.ComponentModel.IContainer components = null;
        /// <summary>
        /// Two pages: properties holds the settings, and archive holds the tree, date pickers and
        /// playback buttons.
        /// </summary>
        private System.Windows.Forms.TabControl mainTab;
        private System.Windows.Forms.TabPage archive;
        private System.Windows.Forms.TabPage properties;
        private System.Windows.Forms.MenuStrip menuStrip1;
        private System.Windows.Forms.SplitContainer splitContainer3;
        private System.Windows.Forms.TreeView videoTreeView;
        private System.Windows.Forms.SplitContainer splitContainer4;
        private System.Windows.Forms.Button backwardButton;
        private System.Windows.Forms.Button stopButton;
        private System.Windows.Forms.Button startButton;
        private System.Windows.Forms.Label label11;
        private System.Windows.Forms.DateTimePicker fromDateTimePicker;
        private System.Windows.Forms.Button forwardButton;
        private System.Windows.Forms.TextBox textBox1;
        private System.Windows.Forms.Button toFileButton;
        private System.Windows.Forms.Label label12;
        private System.Windows.Forms.DateTimePicker toDateTimePicker;
        private System.Windows.Forms.SplitContainer splitContainer1;
        private System.Windows.Forms.SplitContainer splitContainer2;
        private System.Windows.Forms.GroupBox groupBox1;
        private System.Windows.Forms.SplitContainer splitContainer5;
        /// <summary>
        /// Column 0 holds a bool tick and column 1 the folder path. Row i matches dirSettings row
        /// i.
        /// </summary>
        private System.Windows.Forms.DataGridView dirsDataGridView;
        private System.Windows.Forms.Button mergeDirsButton;
        private System.Windows.Forms.Button clearDirListButton;
        private System.Windows.Forms.Button changeDirButton;
        private System.Windows.Forms.Button deleteDirButton;
        private System.Windows.Forms.Button addDirButton;
        private System.Windows.Forms.GroupBox groupBox3;
        private System.Windows.Forms.Button channelsListButton;
        /// <summary>
        /// Minimum 1 in the designer. Its value is the savingDays parameter.
        /// </summary>
        private System.Windows.Forms.NumericUpDown detailDaysNumericUpDown;
        private System.Windows.Forms.RadioButton detailDaysRadioButton;
        /// <summary>
        /// Enabled only while usedSpace is chosen. Its value is the used-space limit stored in the
        /// parameter column.
        /// </summary>
        private System.Windows.Forms.NumericUpDown detailMemUsedNumericUpDown;
        private System.Windows.Forms.RadioButton detailMemUsedRadioButton;
        /// <summary>
        /// Enabled only while freeSpace is chosen. Its value is the reserve that GetFileName
        /// subtracts from free space.
        /// </summary>
        private System.Windows.Forms.NumericUpDown detailMemFreeNumericUpDown;
        private System.Windows.Forms.RadioButton detailMemFreeRadioButton;
        /// <summary>
        /// Masked with the system password character.
        /// </summary>
        private System.Windows.Forms.TextBox detailPasswordTextBox;
        private System.Windows.Forms.TextBox detailUserNameTextBox;
        /// <summary>
        /// Read-only. Shows the channel total from GetChannels, or 0.
        /// </summary>
        private System.Windows.Forms.TextBox channelsNumTextBox;
        /// <summary>
        /// Read-only. SelectionChanged fills it in megabytes, or with N\A.
        /// </summary>
        private System.Windows.Forms.TextBox freeMemTextBox;
        /// <summary>
        /// Read-only. SelectionChanged fills it in megabytes, or with N\A.
        /// </summary>
        private System.Windows.Forms.TextBox availMemTextBox;
        private System.Windows.Forms.Label label6;
        private System.Windows.Forms.Label label5;
        private System.Windows.Forms.Label label4;
        private System.Windows.Forms.Label label3;
        private System.Windows.Forms.Label label2;
        private System.Windows.Forms.Label label1;
        private System.Windows.Forms.GroupBox groupBox2;
        private System.Windows.Forms.Button refreshButton;
        private System.Windows.Forms.TextBox dbPassTextBox;
        private System.Windows.Forms.TextBox dbLoginTextBox;
        /// <summary>
        /// Read-only in the designer. ReadSettings fills it from settings.DbName, and SaveChanges
        /// writes its text back.
        /// </summary>
        private System.Windows.Forms.TextBox dbNameTextBox;
        /// <summary>
        /// SaveChanges and the connection test read its Text, so a server name typed in counts as
        /// well as a listed one.
        /// </summary>
        private System.Windows.Forms.ComboBox serverDBComboBox;
        private System.Windows.Forms.Label label10;
        private System.Windows.Forms.Label label7;
        private System.Windows.Forms.Label label8;
        private System.Windows.Forms.Label label9;
        private System.Windows.Forms.Button syncButton;
        private System.Windows.Forms.RadioButton registrFileSystemRadioButton;
        /// <summary>
        /// Checked means MS SQL registration. It shares its CheckedChanged handler with
        /// mySqlRadioButton.
        /// </summary>
        private System.Windows.Forms.RadioButton registrSQLRadioButton;
        /// <summary>
        /// The form's accept button.
        /// </summary>
        private System.Windows.Forms.Button saveChangesButton;
        /// <summary>
        /// The form's cancel button, with DialogResult Cancel.
        /// </summary>
        private System.Windows.Forms.Button discardChangesButton;
        private System.Windows.Forms.ToolStripMenuItem fileToolStripMenuItem;
        private System.Windows.Forms.ToolStripMenuItem readSettingsToolStripMenuItem;
        private System.Windows.Forms.ToolStripMenuItem saveSettingsToolStripMenuItem;
        private System.Windows.Forms.ToolStripMenuItem exitToolStripMenuItem;
        private System.Windows.Forms.ToolStripSeparator toolStripSeparator1;
        /// <summary>
        /// Read-only column. CellContentClick toggles its ticks in code.
        /// </summary>
        private System.Windows.Forms.DataGridViewCheckBoxColumn checkBoxDir;
        private System.Windows.Forms.DataGridViewTextBoxColumn directories;
        private System.Windows.Forms.Button testSQLButton;
        private System.Windows.Forms.ToolStripMenuItem exit2ToolStripMenuItem;
        private System.Windows.Forms.RadioButton detailNoAutoCleanRadioButton;
        /// <summary>
        /// Checked means MySQL registration. It shares its CheckedChanged handler with
        /// registrSQLRadioButton.
        /// </summary>
        private System.Windows.Forms.RadioButton mySqlRadioButton;
    }
}
