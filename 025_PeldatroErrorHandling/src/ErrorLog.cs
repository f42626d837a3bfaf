/*
 * Keeps one application-wide, append-only UTF-8 error log and lets other code write to it, read a
 * snapshot of it, trim it and archive it. All members are static and share one writer, the chosen
 * file name and an AutoResetEvent that starts signaled and acts as a lock: each public operation
 * waits up to five seconds for it, gives up on timeout, and signals it again in a finally block.
 * NewRecord writes records and opens the default file on demand. GetProtocol hands out a temporary
 * copy that the ErrorLogForm display methods read. CleanUpProtocol either drops records in a date
 * range by rewriting the file, or moves the whole log into an ErrorLogArchive folder, packs it
 * with 7z.exe and prunes the oldest archives by the timestamp in their names.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Text;
using System.Windows.Forms;

using System.Threading;
using Peldatro.ApplicationLog;
using Peldatro.ApplicationEnviroment;
using System.Configuration;
using System.Globalization;

using VideoSource;

namespace Peldatro.ErrorHandling
{
    /// <summary>
    /// Класс работы с протоколом ошибок.
    /// </summary>
    public class ErrorLog
    {
        /// <summary>
        /// Объект, используемый для задания блокировки доступа. Обеспечивает потокобезопасность.
        /// </summary>
        private static AutoResetEvent logBusy = new AutoResetEvent(true);

        /// <summary>
        /// Поток чтения журнала.
        /// </summary>
        private static TemporaryFileReader returnStreamReader = null;

        /// <summary>
        /// Raised once for every form opened through the Show and ShowNotDialog methods, with that
        /// form as sender, so callers can react without holding a form reference.
        /// </summary>
        public static event EventHandler FormClosed;

        /// <summary>
        /// Текущий файл резервной копии
        /// </summary>
        private static string currentBackupFileName = "";
        
        /// <summary>
        /// Конструктор класса.
        /// </summary>
        public ErrorLog()
        {
        }

        /// <summary>
        /// Выбранный файл протокола.
        /// </summary>
        private static string protocolFileName = "";

        /// <summary>
        /// Протокол.
        /// </summary>
        static private StreamWriter protocol = null;

        /// <summary>
        /// Файл журнала ошибок по умолчанию.
        /// </summary>
        private static string DefaultFileName
        {
            get
            {
                // Read on every access, so a change to the LogFile setting takes effect the next
                // time the path is needed.
                string logFile = ConfigurationManager.AppSettings["LogFile"];

                // With no LogFile setting the log is "<ProductName>_Error.log" beside the
                // executable; otherwise environment variables in the setting are expanded, so a
                // value such as %TEMP%\x.log becomes a concrete path.
                return logFile == null ?
                    Application.StartupPath + "\\" + Application.ProductName + "_Error.log" :
                    Environment.ExpandEnvironmentVariables(logFile);
            }
        }

        /// <summary>
        /// Текущий файл резервной копии журнала ошибок (с полным путем).
        /// При наступлении условия - автоматически присваевается новое значение.
        /// </summary>
        private static string CurrentBackupFileName
        {
            get
            {
                // An empty backing field means "make a new name", so every reset to "" gives a
                // fresh timestamp on the next read while repeated reads return the same name.
                if (currentBackupFileName == "")
                {
                    // The name has the form "<ProductName>_<dd.MM.yyyy-HH.mm.ss>_Error.log";
                    // CompareFilesByNamedate depends on the timestamp being the second-to-last '_'
                    // separated piece, which holds even if the product name itself contains '_'.
                    currentBackupFileName = Application.StartupPath + "\\ErrorLogArchive\\"
                        + Application.ProductName
                        + "_"
                        + DateTime.Now.ToString("dd.MM.yyyy-HH.mm.ss") + "_Error.log";
                }
                return currentBackupFileName;
            }
            set
            {
                currentBackupFileName = value;
            }
        }

        #region Open

        /// <summary>
        /// Создать протокол по умолчанию.
        /// </summary>
        public static void Open()
        {
            Open(DefaultFileName);
        }

        /// <summary>
        /// Создать протокол.
        /// </summary>
        /// <param name="fileName">Имя файла протокола.</param>
        public static void Open(string fileName)
        {
            // The name is stored before anything can fail, so GetProtocol and later calls use this
            // path even when the file could not be opened.
            protocolFileName = fileName;

            try
            {
                DirectoryInfo di = new FileInfo(protocolFileName).Directory;
                // A newly created folder is opened to everyone so that both the folder and the
                // file in it can be written and cleared from other accounts.
                if (!di.Exists)
                {
                    di.Create();
                    AlowWriteForAll(di.FullName);
                }

                /* Если на рабочей станции Windows7
                 * Это связанно с политикой могизации доступа к файлам на диске */
                FileInfo fi = new FileInfo(protocolFileName);
                // The file is created first, only so its rights can be widened before the writer
                // opens it; an existing file keeps its current rights.
                if (!fi.Exists)
                {
                    fi.Create().Close();
                    AlowWriteForAll(fileName);
                }
                /* ---------------------------------------------------------- */

                protocol = new StreamWriter(
                    protocolFileName, true, Encoding.UTF8);

                // Every WriteLine reaches the disk at once, so a copy taken by GetProtocol or a
                // crash right after a record loses nothing that was written; any failure in Open
                // is swallowed and leaves the writer null.
                protocol.AutoFlush = true;

            }
            catch
            {
            }
        }

        /// <summary>
        /// Разрешить полный доступ к файлу для удаленных подключений.
        /// Чтобы RAS-клиент смог очистиь лог ошибок рабочей станции
        /// </summary>
        /// <param name="path">Имя файла</param>
        private static void AlowWriteForAll(string path)
        {
            // The world SID is translated to its local account name, so the rule works whatever
            // the language of the Windows install.
            System.Security.Principal.SecurityIdentifier everyoneSID =
            new System.Security.Principal.SecurityIdentifier(
                System.Security.Principal.WellKnownSidType.WorldSid, null);
            System.Security.Principal.NTAccount everyoneAccount =
              everyoneSID.Translate(typeof(System.Security.Principal.NTAccount))
                 as System.Security.Principal.NTAccount;

            System.Security.AccessControl.FileSecurity fs;
            // Mono has no file ACLs: the file keeps its folder's rights, and Open goes on.
            try { fs = File.GetAccessControl(path); }
            catch (PlatformNotSupportedException) { return; }
            // Adds an allow rule with full control on top of the existing rules; nothing already
            // granted is removed.
            fs.AddAccessRule(new System.Security.AccessControl.FileSystemAccessRule(
                everyoneAccount, System.Security.AccessControl.FileSystemRights.FullControl,
                System.Security.AccessControl.AccessControlType.Allow));
            File.SetAccessControl(path, fs);
        }
        #endregion

        /// <summary>
        /// Закрытие файла ошибок
        /// </summary>
        public static void Close()
        {
            if (protocol != null)
            {
                // The writer is set to null so that the next NewRecord reopens the default file
                // through Open.
                protocol.Close();
                protocol = null;
            }
        }

        /// <summary>
        /// Новая запись в проотколе ошибок
        /// </summary>
        /// <param name="messageText">Текст ошибки</param>
        public static void NewRecord(string messageText)
        {
            // If another operation holds the lock for more than five seconds, the record is
            // dropped silently rather than blocking the caller.
            if (!logBusy.WaitOne(5000, true)) return;

                try
                {
                    // When Open fails the writer stays null, WriteLine then throws, and the empty
                    // catch drops the record.
                    if (protocol == null) Open();

                    // Each embedded "\n" becomes "\n\t" and "\r" is removed, so "A\r\nB" is
                    // written as "<timestamp>\tA", then "\tB". Continuation lines therefore begin
                    // with a tab, which CleanUpProtocol uses to keep them with their record.
                    protocol.WriteLine(
                        DateTime.Now.ToString("dd.MM.yyyy HH:mm:ss.fff")
                        + '\t' +
                        messageText.Replace("\n", "\n\t").Replace("\r", ""));
                }
                catch
                {
                }
                finally { logBusy.Set(); }
        }

        /// <summary> Записать в лог коллекцию ошибок </summary>
        /// <param name="messages"> Коллекция ошибок, отделенных между собой разделитем "\r\n" </param>
        public static void NewRecord(List<string> messages)
        {
            // An empty list writes nothing and does not take the lock.
            if (messages.Count > 0)
            {
                if (!logBusy.WaitOne(5000, true)) return;
                try
                {
                    if (protocol == null) Open();
                    
                    // The group starts with one timestamped header holding the version label and
                    // product version. Each message follows on its own tab-indented line, and a
                    // blank line closes the group.
                    protocol.WriteLine(
                        DateTime.Now.ToString("dd.MM.yyyy HH:mm:ss.fff")
                        + '\t' +
                        "(" + Messages.SWVersion + ": " + Application.ProductVersion + ")");

                    foreach (string msg in messages)
                    {
                        protocol.WriteLine(
                            '\t' + 
                            msg.Replace("\n", "\n\t").Replace("\r", ""));
                    }
                    protocol.WriteLine("");
                }
                catch
                {
                }
                finally { logBusy.Set(); }
            }
        }

        /// <summary>
        /// Показать протокол ошибок.
        /// </summary>
        public static void Show()
        {
            Show(GetProtocol());
        }

        /// <summary>
        /// Показать протокол ошибок, MODAL
        /// </summary>
        /// <param name="protocolReader">Поток чтения файла протокола ошибок</param>
        public static void Show(TemporaryFileReader protocolReader)
        {
            // The modal form is disposed when ShowDialog returns; the reader passed in may be null
            // when GetProtocol failed, and that case is left to the form.
            using (ErrorLogForm protocolForm = new ErrorLogForm())
            {
                // The handler is attached before showing, so the static FormClosed event is raised
                // for this form too.
                protocolForm.FormClosed += protocolForm_FormClosed;
                protocolForm.ShowDialog(protocolReader);
            }
        }

        /// <summary>
        /// Обработка события FormClosed
        /// </summary>
        private static void protocolForm_FormClosed(object sender, FormClosedEventArgs e)
        {
            // Copying to a local would guard against a subscriber leaving between the check and
            // the call; as written, the event is read twice.
            if (FormClosed != null)
            {
                FormClosed(sender, e);
            }
        }

        /// <summary>
        /// Показать протокол ошибок для RAS-клиента, MODAL
        /// </summary>
        /// <param name="protocolReader">Поток чтения файла протокола ошибок</param>
        public static void Show(TemporaryFileReader protocolReader,
            ErrorLogCleanUp elCleanerParam, RefreshErrorLog elRefreshParam)
        {
            using (ErrorLogForm protocolForm = new ErrorLogForm())
            {
                // The clean-up and refresh delegates are handed to the form before it is shown, so
                // its buttons can act on a remote log rather than the local file.
                protocolForm.ELCleaner = elCleanerParam;
                protocolForm.ELRefresh = elRefreshParam;
                protocolForm.FormClosed += protocolForm_FormClosed;
                protocolForm.ShowDialog(protocolReader);
            }
        }

        /// <summary>
        /// Показать протокол ошибок, NOT MODAL, для RAS-клиента
        /// </summary>
        /// <param name="protocolReader">Поток на чтение лога</param>
        /// <param name="elCleanerParam">Делегат чистки лога</param>
        /// <param name="elRefreshParam">Делегат обновления лога</param>
        /// <returns></returns>
        public static ErrorLogForm ShowNotDialog(TemporaryFileReader protocolReader,
            ErrorLogCleanUp elCleanerParam, RefreshErrorLog elRefreshParam)
        {
            // The form is not disposed here: it stays open after return, and the caller owns the
            // returned instance.
            ErrorLogForm protocolForm = new ErrorLogForm();
            protocolForm.ELCleaner = elCleanerParam;
            protocolForm.ELRefresh = elRefreshParam;
            protocolForm.FormClosed += protocolForm_FormClosed;
            protocolForm.Show(protocolReader);
            // Activate brings the new window to the front and gives it focus after it is shown.
            protocolForm.Activate();    // После этого методаформа становится в состояние Focused = TRUE
            return protocolForm;
        }

        /// <summary>
        /// Показать протокол ошибок, NOT MODAL
        /// </summary>
        public static ErrorLogForm ShowNotDialog()
        {
            return ShowNotDialog(GetProtocol());
        }

        /// <summary>
        /// Показать протокол ошибок, NOT MODAL
        /// </summary>
        /// <param name="protocolReader">Поток на чтение файла лога.</param>
        public static ErrorLogForm ShowNotDialog(TemporaryFileReader protocolReader)
        {
            // Same as the delegate overload but without clean-up or refresh delegates, so the form
            // works only with the reader it is given.
            ErrorLogForm protocolForm = new ErrorLogForm();
            protocolForm.FormClosed += protocolForm_FormClosed;
            protocolForm.Show(protocolReader);
            return protocolForm;
        }

        /// <summary>
        /// Получить протокол ошибок.
        /// </summary>
        /// <returns>Поток cчитывания протокола ошибок.</returns>
        public static TemporaryFileReader GetProtocol()
        {
            // Returns null when the lock is busy, when no log file exists, or when copying fails;
            // callers must handle a null reader.
            if (!logBusy.WaitOne(5000, true)) return null;
            returnStreamReader = null;
            bool opened = false;

            try
            {
                // Falls back to the default path when Open has never been called, so the snapshot
                // works before any record is written.
                protocolFileName = protocolFileName.Length == 0 ? DefaultFileName : protocolFileName;
                if (protocolFileName.Trim().Length != 0 && File.Exists(protocolFileName))
                {
                    // The live writer is closed before copying and reopened afterwards only if it
                    // was open. Appending then continues in the same file, and a log that was
                    // closed stays closed.
                    opened = protocol != null;
                    if (opened) protocol.Close();

                    // The copy goes to the temp folder under a fixed name, e.g. "App_Error.log"
                    // becomes "<temp>\App_ErrorCopy.log". The reader holds the copy rather than
                    // the live log, and each call overwrites the copy.
                    string tempFileName =
                        Path.GetTempPath()
                        + Path.GetFileNameWithoutExtension(protocolFileName)
                        + "Copy.log";
                    if (returnStreamReader != null) { returnStreamReader.Close(); }
                    File.Copy(protocolFileName, tempFileName, true);
                    returnStreamReader = new TemporaryFileReader(tempFileName, Encoding.UTF8);
                    if (opened) Open(protocolFileName);
                }
            }
            catch
            {
                // On a failed copy the writer is reopened so later records are not lost.
                if (opened) Open(protocolFileName);
                return null;
            }
            finally { logBusy.Set(); }

            return returnStreamReader;
        }

        /// <summary> Удалить записи ошибок лога за определенный промежуток времени. </summary>
        /// <param name="dtBegin">Левая граница диапазона.</param>
        /// <param name="dtEnd">Правая граница диапазона.</param>
        /// <returns>Результат выполнения чистки.</returns>
        public static CleaningResult CleanUpProtocol(DateTime dtBegin, DateTime dtEnd)
        {
            // Timeout is reported separately from Fail, so callers can tell a busy log from a
            // failed clean-up.
            if (!logBusy.WaitOne(5000, true))
            {
                return CleaningResult.Timeout;
            }

            StreamWriter writer = null;
            TemporaryFileReader reader = null;

            try
            {
                // The full range MinValue..MaxValue means "everything": the default file is
                // deleted outright, and the next NewRecord creates it again.
                if (dtBegin == DateTime.MinValue && dtEnd == DateTime.MaxValue)
                {
                    if (protocol != null)
                    {
                        protocol.Close();
                    }
                    File.Delete(DefaultFileName);
                    protocol = null;
                }
                else
                {
                    // Both bounds are cut to midnight, and the end is pushed to the last
                    // millisecond of its day, so whole days are removed. Example: a begin at 14:30
                    // becomes 00:00 of that day, and an end at 09:10 becomes 23:59:59.999 of its
                    // own day.
                    DateTime begin = dtBegin.Subtract(dtBegin.TimeOfDay);
                    DateTime end = dtEnd.Subtract(dtEnd.TimeOfDay);
                    DateTime endOfDay = end.AddDays(1).AddMilliseconds(-1);

                    if (protocol != null)
                    {
                        // The writer must be closed before the file can be rewritten and replaced
                        // below.
                        Close();
                    }

                    // Создаем временный файл без лишней информации
                    // В него записываем все из настоящего файла, кроме удаляемого диапазона
                    writer = new StreamWriter(DefaultFileName + ".copy");
                    // Records are streamed from the live file into "<log>.copy", which then
                    // replaces the original, so the log is never edited in place.
                    reader = new TemporaryFileReader(DefaultFileName, Encoding.UTF8);

                    string lineFull = "";
                    string recordDateString = "";

                    char[] splitter = new char[1] { '\t' };
                    // The keep/drop choice carries over from the last dated line. Continuation
                    // lines, which start with a tab, and blank lines have an empty first field and
                    // follow their record. Lines before the first dated record are dropped,
                    // because the flag starts false.
                    bool writeLine = false;
                    while ((lineFull = reader.ReadLine()) != null)
                    {
                        string[] splitted = lineFull.Split(splitter);
                        recordDateString = splitted[0];

                        // A first field of one character or less is not parsed, so it never
                        // changes the current choice.
                        if (recordDateString.Length > 1)
                        {
                            try
                            {
                                // Uses the same format and invariant culture as NewRecord, so
                                // parsing does not depend on the thread culture.
                                DateTime recordDate = DateTime.ParseExact(recordDateString, "dd.MM.yyyy HH:mm:ss.fff", CultureInfo.InvariantCulture);
                                // The range is inclusive at both ends; a record stamped exactly at
                                // midnight of the begin day is removed.
                                if (recordDate >= begin && recordDate <= endOfDay)
                                {
                                    writeLine = false;
                                    continue;
                                }
                                else
                                {
                                    writeLine = true;
                                }
                            }
                            catch
                            {
                                // A first field that is not a timestamp counts as a kept line, so
                                // unrecognised text is never lost.
                                writeLine = true;
                            }
                        }

                        if (writeLine)
                        {
                            writer.WriteLine(lineFull);
                        }
                    }

                    // The writer and reader must both be closed before the copy overwrites the
                    // original, or the file would still be in use.
                    writer.Flush();
                    writer.Close();
                    reader.Close();
                    File.Copy(DefaultFileName + ".copy", DefaultFileName, true);
                    File.Delete(DefaultFileName + ".copy");

                    // Если лог стал пустым
                    FileInfo fi = new FileInfo(DefaultFileName);
                    // A log left with no lines is deleted, so GetProtocol and GetErrorLogSize
                    // treat it as absent.
                    if (fi.Length == 0)
                    {
                        fi.Delete();
                    }
                }

                return CleaningResult.Success;
            }
            catch (Exception)
            {
                // On failure both files are closed and the partial copy is removed; the original
                // log is left as it was, because the copy has not replaced it.
                if (writer != null) writer.Close();
                if (reader != null) reader.Close();
                File.Delete(DefaultFileName + ".copy");

                return CleaningResult.Fail;
            }
            finally
            {
                logBusy.Set();
            }
        }

        /// <summary> Очистить Лог ошибок с сохранением его в рабочую папку журнала ошибок.
        ///  Отчет о Логе ошибок хранится в папке "ErrorLogArchive"
        /// + ОГРАНИЧЕНИЕ 10-и ЛОГАМИ. </summary>
        /// <returns>Результат выполнения операции.</returns>
        public static CleaningResult CleanUpProtocol()
        {
            if (!logBusy.WaitOne(5000, true))
            {
                return CleaningResult.Timeout;
            }
            // First makes sure the archive folder exists and has room. If free space is under 600
            // KB plus twice the log size, the oldest archives are deleted, their number derived
            // from the log length doubled divided by Constants.maxLogSize. The backup name is then
            // reset so the next read gives a fresh timestamp. After that the writer is closed, the
            // log is moved under that name into the archive folder, and PackerThread packs it. A
            // packing failure is reported by PackerThread itself, so this method still returns
            // Success.
            try
            {
                // Проверяем, как там с местом на диске
                long freeSize, totalSize, totalFreeSize;
                // Если папка успела создаться,то с ней можно будет работать
                if (Directory.Exists(
                        Path.GetDirectoryName(CurrentBackupFileName)))
                {
                    // Вдруг на диске не осталось места?
                    // Узнаем сколько осталось, если меньше, то резервная копия не удастся и лог ошибок останется совсем
                    // Не даст использоваться ПО
                    ToolsClass.GetDirFreeSpace(
                        Path.GetDirectoryName(CurrentBackupFileName),
                        out freeSize, out totalSize, out totalFreeSize);
                    // CurrentBackupFileName - теперь пустая - обнулилась
                    currentBackupFileName = "";
                    // Размер текущего лога
                    FileInfo fiErrorLog = new FileInfo(DefaultFileName);
                    // Если нет запаса в 2 размера файла лога и 600 Кб для архива
                    if (freeSize < 600*1024 + fiErrorLog.Length*2)
                    {
                        // То стираем самые старые логи ошибок, т.к. размер одного лога 200Кб
                        RemoveOldestLog(Convert.ToInt32(Math.Ceiling((double)((fiErrorLog.Length * 2) /Constants.maxLogSize) ) ) );
                    }
                }
                else // пока у нас нету папки для логов ошибок
                {
                    // Тогда создаем ее
                    System.IO.Directory.CreateDirectory(
                        Path.GetDirectoryName(CurrentBackupFileName));
                    // CurrentBackupFileName - теперь пустая - обнулилась
                    currentBackupFileName = "";
                }
                // Выше мы позаботились о месте для архива, теперь используем эту переменную 
                // (+ вызвавалась только что, без этого упадёт)
                // Закрываем файл Лога, т.к. будем делать "архив ошибок"
                Close();
                // Иначе - копию ошибок сделать не удастся
                File.Move(DefaultFileName, CurrentBackupFileName);
                // Сжимаем полученный файл ошибок в 7Z-архив и удаляем его 
                PackerThread();

                // Reading the property here makes a new name, because PackerThread reset it; only
                // its folder is used, and that is always the same ErrorLogArchive folder.
                string backupFolder = Path.GetDirectoryName(CurrentBackupFileName);
                // Everything in the archive folder is counted, whatever its extension. A count
                // over Constants.maxOldLogs removes just the surplus, oldest first.
                CurrentBackupFileName = "";
                // Сколько после чистки лежит тех бекапов?
                FileInfo[] fileInfoCollection = new DirectoryInfo(backupFolder).GetFiles();
                // Необходимо ограничение на кол-во бекап-логов
                if (fileInfoCollection.Length > Constants.maxOldLogs)
                {
                    // Удаляем самые старые
                    RemoveOldestLog(fileInfoCollection.Length - Constants.maxOldLogs);
                }
                return CleaningResult.Success;
            }
            catch(Exception ex)
            {
                // Ошибку в лог ошибок
                AppEvents.OnAppEvent(new LogEvents.ErrorLogArchivationError(ex.ToString()));
                // И в протокол ошибок
                NewRecord(ex.ToString());
                // The error is reported twice: once as an application event and once as a new
                // record in the log.
                return CleaningResult.Fail;
            }
            finally
            {
                logBusy.Set();
            }
        }

        /// <summary> Удаляет n (n - fileAmount) самых старых выполненных нами логов ошибок из нашей папки логов ошибок. </summary>
        /// <returns>Bool значение успешности</returns>
        private static bool RemoveOldestLog(int fileAmount)
        {
            try
            {
                // The thread culture is set to the application culture before any work, so the
                // event texts raised below use it.
                System.Threading.Thread.CurrentThread.CurrentCulture = System.Threading.Thread.CurrentThread.CurrentUICulture = ApplicationEnviroment.ApplicationEnviroment.AppCulture;

                // Only the folder is needed; the name is reset because reading the property may
                // have just made one.
                string folder = Path.GetDirectoryName(CurrentBackupFileName);
                CurrentBackupFileName = "";
                DirectoryInfo errorLogBackupDir = new DirectoryInfo(folder);
                FileInfo[] fileInfoCollection = errorLogBackupDir.GetFiles();
                // Sorted oldest first by the timestamp in each name, so the first entries are the
                // ones removed.
                List<FileInfo> fis = new List<FileInfo>(fileInfoCollection);
                // По возрастанию
                fis.Sort(CompareFilesByNamedate);
                // Самые старые
                for (int i = 0; i < (fis.Count > fileAmount ? fileAmount : fis.Count); ++i)
                {
                    // Deletes min(fileAmount, count) files; with zero or a negative amount nothing
                    // is deleted. Each deletion is reported by its own event.
                    File.Delete(fis[i].FullName);
                    AppEvents.OnAppEvent(new LogEvents.ErrorLogArchiveCleanEvent(fis[i].FullName, true));
                }
                return true;
            }
            catch
            {
                // A failure while deleting stops the loop; earlier deletions stay done, and only a
                // single failure event is raised.
                AppEvents.OnAppEvent(new LogEvents.ErrorLogArchiveCleanErrorEvent(false));
                return false;
            }
        }

        /// <summary> Сравниает файлы по названию (а точнее - по дате в названии) </summary>
        /// <returns></returns>
        private static int CompareFilesByNamedate(FileInfo x, FileInfo y)
        {
            // Nulls sort before all files, and two nulls are equal.
            if (x == null)
            {
                return y == null ? 0 : -1; // x == null - только если её дата старее у или они равны
            }
            else
            {
                // Если x не null, то compare x и y - x гарантированно не null  
                if (y == null)
                {
                    // x не null
                    return 1;
                }
                else
                {
                    try
                    {
                        // For "App_05-style_<stamp>_Error.ela" split on '_', the piece before the
                        // last is the timestamp, so archives and raw logs compare the same way.
                        string[] words = x.Name.Split(new char[1] { '_' });
                        DateTime dtX = DateTime.ParseExact(words[words.Length - 2], "dd.MM.yyyy-HH.mm.ss", CultureInfo.InvariantCulture);
                        string[] wordsY = y.Name.Split(new char[1] { '_' });
                        DateTime dtY = DateTime.ParseExact(wordsY[wordsY.Length - 2], "dd.MM.yyyy-HH.mm.ss", CultureInfo.InvariantCulture);
                        return dtX.CompareTo(dtY);
                    }
                    catch
                    {
                        // A name that does not parse compares equal to any file, so such files
                        // have no fixed place in the oldest-first order.
                        return 0;
                    }
                }
            }
        }

        /// <summary> Возвращает размер файла логов ошибок </summary>
        /// <returns></returns>
        public static long GetErrorLogSize()
        {
            long fileSize = 0;
            // Returns 0 when the lock is busy, when the file is missing, or when reading its size
            // fails, so 0 does not prove the log is empty.
            if (!logBusy.WaitOne(5000, true)) return 0;
            try
            {
                if (File.Exists(DefaultFileName))
                {
                    fileSize = new FileInfo(DefaultFileName).Length;
                }
            }
            catch
            {
            }
            finally { logBusy.Set(); }
            return fileSize;
        }

        /// <summary>
        /// Упаковывает резервную копию журнала ошибок в архив и удаляет исходный файл.
        /// </summary>
        private static void PackerThread()
        {
            try
            {
                // The application culture is applied before building the event texts raised below.
                System.Threading.Thread.CurrentThread.CurrentCulture = System.Threading.Thread.CurrentThread.CurrentUICulture = ApplicationEnviroment.ApplicationEnviroment.AppCulture;

                // The archive name swaps ".log" for ".ela" throughout the full path; it is read
                // from the cached backup name, so it matches the file that was just moved.
                string newFileName = CurrentBackupFileName.Replace(".log", ".ela");
                string srcFileName = CurrentBackupFileName;

                // Запускаем консольный упаковщик и кладем его в ту же папку
                System.Diagnostics.Process p = new System.Diagnostics.Process();
                p.StartInfo.FileName = "7z.exe";
                p.StartInfo.WorkingDirectory = Application.StartupPath;
                p.StartInfo.WindowStyle = System.Diagnostics.ProcessWindowStyle.Hidden;
                // Если архив на том же месте уже есть - его надо убрать, создается новый. Важно чтоб в названии была дата
                if (File.Exists(newFileName))
                {
                    // An existing archive of the same name is removed first, so 7z makes a new
                    // archive instead of adding to an old one.
                    File.Delete(newFileName);
                }

                // 7-Zip "a" adds the backup file to the archive, and -y answers every prompt with
                // yes, so no hidden window waits for input.
                p.StartInfo.Arguments = "a -y -r -ssw  \"" + newFileName + "\" \"" + srcFileName + "\"";
                p.Start();
                // Packing runs synchronously: the calling thread, and with it the held log lock,
                // waits until 7z exits.
                p.WaitForExit();
                // A non-zero exit code is turned into an exception, so the source file is only
                // deleted after a successful pack.
                if (p.ExitCode != 0)
                {
                    throw new Exception("7z exit code " + p.ExitCode);
                }

                File.Delete(srcFileName);

                // The name is reset so the next backup gets a new timestamp.
                currentBackupFileName = "";
                // А теперь нам не страшно удалить или что там нужно, MES может закрыться и лог будет архивирован, уже в нашу папку
                VideoSource.AppEvents.OnAppEvent(new LogEvents.ErrorLogArchivationEvent(newFileName, true));
            }
            catch
            {
                // On failure the unpacked backup file stays in the archive folder, a failure event
                // names the archive that was meant to be made, and the name is reset.
                VideoSource.AppEvents.OnAppEvent(
                    new LogEvents.ErrorLogArchivationEvent(CurrentBackupFileName.Replace(".log", ".ela"), false));
                currentBackupFileName = "";
            }
        }
    }
}
