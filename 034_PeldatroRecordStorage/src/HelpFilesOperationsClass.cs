/*
 * Copies or moves a folder tree file by file while keeping the UI responsive, and records every
 * source and destination path so the transfer can be undone. RecursiveCopy fills the two path
 * lists in step and reports progress and completion through events. An outside caller stops it by
 * setting IsStopCopy, which is polled between files and folders. CancelCopyOperations walks the
 * same lists to put files back and clears them only after every pair is handled. The static
 * helpers measure folders and drives, some under other credentials, and share no state with an
 * instance.
 */
using System;
using System.Collections.Generic;
using System.Windows.Forms;
using System.IO;
using VideoSource;

namespace Peldatro.RecordStorage
{
    /// <summary>
    /// Класс хранится большинство вспомогательных методов, которые используются в алгоритмах RecordStorage.
    /// </summary>
    class HelpFilesOperationsClass
    {
        #region Fields

        /// <summary>
        /// Polled by RecursiveCopy; since Application.DoEvents runs pending UI messages during the
        /// copy, a UI handler can set it mid-transfer.
        /// </summary>
        private bool isStopCopy;

        // the folder level that RecursiveCopy works in, 0 for the call made from outside
        private int level;

        /// <summary>
        /// Происходит после одной итерации при копировании.
        /// </summary>
        public event Action<string[]> onOneIterationRecursiveCopy;

        /// <summary>
        /// Происходит после одной итерации при копировании в исходный диск.
        /// </summary>
        public event Action<int> onOneIterationCancelCopy;

        /// <summary>
        /// Происходит после завершения рекурсивного копирования.
        /// </summary>
        public event Action<bool> onFinishRecursiveCopy;

        /// <summary>
        /// Source paths in copy order; entry i pairs with filesCopiedTo[i]. RecursiveCopy only
        /// appends, so the lists span every call until CancelCopyOperations clears them.
        /// </summary>
        private List<string> filesCopiedFrom;

        private List<string> filesCopiedTo;

        #endregion

        #region Properties

        public bool IsStopCopy
        {
            get { return isStopCopy; }
            set { isStopCopy = value; }
        }

        public List<string> FilesCopiedFrom
        {
            get { return filesCopiedFrom; }
        }

        public List<string> FilesCopiedTo
        {
            get { return filesCopiedTo; }
        }

        #endregion

        #region Constructors

        public HelpFilesOperationsClass()
        {
            filesCopiedFrom = new List<string>();
            filesCopiedTo = new List<string>();
        }

        #endregion

        #region Methods

        #region Public methods

        /// <summary>
        /// Transfers the files.
        /// </summary>
        public void RecursiveCopy(string curDir, string destinationDir, bool isDeleteFilesAndFolders)
        {
            if (isStopCopy)
            {
                if (onFinishRecursiveCopy != null)
                    onFinishRecursiveCopy(false);
                return;
            }

            string[] curDirFiles = Directory.GetFiles(curDir);
            string curFullPath = curDir;
            curFullPath = Path.GetFullPath(curFullPath);

            // The display path is shortened to drive, first folder, an ellipsis and the last
            // folder. For "D:\Archive\Camera01\Day05\Hour12" the first separator is at 2 and the
            // next is 7 characters later, so Substring(0, 2 + 7 + 1) gives "D:\Archive" and the
            // result is "D:\Archive\...\Hour12". The length test uses curDir, not the full path.
            if (curDir.Length > 46)
            {
                string newFullPath = curFullPath.Substring(0, curFullPath.IndexOf('\\') +
                    curFullPath.Substring(curFullPath.IndexOf('\\') + 1, curFullPath.Length - curFullPath.IndexOf('\\') - 1).IndexOf('\\') + 1)
                    + "\\...\\" + Path.GetFileName(curFullPath);

                curFullPath = newFullPath;
            }

            int i = 0;
            foreach (string sourceFilePath in curDirFiles)
            {
                Application.DoEvents();

                if (isStopCopy)
                {
                    if (onFinishRecursiveCopy != null)
                        onFinishRecursiveCopy(false);

                    return;
                }

                // The destination keeps the file's path relative to curDir: with curDir "D:\src",
                // file "D:\src\a.avi" and destinationDir "E:\dst", Replace leaves "\a.avi" and the
                // result is "E:\dst\a.avi", so destinationDir is expected without a trailing
                // separator.
                string destFilePath = destinationDir + sourceFilePath.Replace(curDir, "");

                filesCopiedFrom.Add(sourceFilePath);
                filesCopiedTo.Add(destFilePath);

                // An existing destination file is overwritten; with isDeleteFilesAndFolders the
                // source is deleted only after its copy succeeds, which turns the copy into a
                // move.
                File.Copy(sourceFilePath, destFilePath, true);
                if (isDeleteFilesAndFolders)
                    File.Delete(sourceFilePath);
                i++;

                if (onOneIterationRecursiveCopy != null)
                {
                    // Arguments are the shortened display path, the number of files in this
                    // folder, the folder itself and the count copied in it so far.
                    onOneIterationRecursiveCopy(new string[] { curFullPath, curDirFiles.Length.ToString(), curDir, i.ToString() });
                    Application.DoEvents();
                }
            }

            string[] directories = Directory.GetDirectories(curDir);
            if (directories.Length > 0)
            {
                foreach (string subDir in directories)
                {
                    Application.DoEvents();

                    if (isStopCopy)
                    {
                        if (onFinishRecursiveCopy != null)
                            onFinishRecursiveCopy(false);
                        return;
                    }

                    // Subfolders are mapped the same way as files and created before recursing, so
                    // File.Copy in the nested call has a target folder.
                    string dirPath = destinationDir + subDir.Replace(curDir, "");
                    if (!Directory.Exists(dirPath))
                        Directory.CreateDirectory(dirPath);

                    // level is raised around the nested call so that only the outermost call
                    // counts as level 0 and reports success; finally restores it even if the copy
                    // throws.
                    level++;
                    try
                    {
                        RecursiveCopy(subDir, dirPath, isDeleteFilesAndFolders);
                    }
                    finally
                    {
                        level--;
                    }

                    // A nested call that stopped has already raised onFinishRecursiveCopy(false),
                    // so this level returns without raising it again.
                    if (isStopCopy)
                        return;

                    // Directory.Delete without the recursive flag removes only an empty folder, so
                    // it relies on the nested call having moved everything out.
                    if (isDeleteFilesAndFolders)
                        Directory.Delete(subDir);
                }
            }

            // onFinishRecursiveCopy(true) fires once, when the top call completes; a stop that
            // came after the last check of a level is reported there, as false.
            if (onFinishRecursiveCopy != null && (level == 0 || isStopCopy))
                onFinishRecursiveCopy(!isStopCopy);
        }

        /// <summary>
        /// Cancel all copy operations (move files to original path).
        /// </summary>
        public void CancelCopyOperations(bool isDeleteEmptyFolders)
        {
            // Any failure is rethrown wrapped; the lists are then left intact, and a retry can
            // rerun the earlier pairs because a pair whose source already exists only has its
            // leftover copy deleted.
            try
            {
                // Nothing happens when no files were recorded or the two lists differ in length.
                if (filesCopiedFrom.Count > 0 && filesCopiedFrom.Count == filesCopiedTo.Count)
                {
                    int countFiles = filesCopiedFrom.Count;
                    for (int i = 0; i < filesCopiedFrom.Count; i++)
                    {
                        string filePathSource = filesCopiedFrom[i];
                        Application.DoEvents();

                        string filePathAtCopy = filesCopiedTo[i];
                        // нужна из-за перемещения директории (+ нужно при переносе диска обратно)
                        string curDir = filePathSource.Substring(0, filePathSource.LastIndexOf('\\'));
                        if (!Directory.Exists(curDir))
                            Directory.CreateDirectory(curDir);

                        // устраняем ошибку повторного перемещения файла (если файл уже перемещен, то нед)
                        if (!File.Exists(filePathSource))
                            File.Move(filePathAtCopy, filePathSource);
                        else
                        {
                            if (File.Exists(filePathAtCopy))
                                File.Delete(filePathAtCopy);
                        }

                        // Only the copy's immediate folder is removed, and only once it holds no
                        // files or folders; higher empty folders are kept.
                        if (isDeleteEmptyFolders)
                        {
                            string destFolderPath = filePathAtCopy.Substring(0, filePathAtCopy.LastIndexOf('\\'));
                            string[] curDirNotEmpty = Directory.GetFileSystemEntries(destFolderPath);
                            if (curDirNotEmpty.Length == 0)
                                Directory.Delete(destFolderPath);
                        }

                        // Reports how many files remain, counting down from the recorded total to
                        // 0.
                        countFiles--;
                        if (onOneIterationCancelCopy != null)
                        {
                            onOneIterationCancelCopy(countFiles);
                            Application.DoEvents();
                        }
                    }

                    filesCopiedFrom.Clear();
                    filesCopiedTo.Clear();
                }
            }
            catch (Exception e)
            {
                throw new Exception(Messages.UnableToRollback, e);
            }
        }
        #endregion

        #region Private methods

        #region TotalFilesCountFind
        /// <summary>
        /// Adds the number of files in the whole tree to the caller's running total, so the caller
        /// sets its starting value, usually 0.
        /// </summary>
        public static void TotalFilesCountFind(string directoryPath, ref int totalFilesCount)
        {
            string[] files = Directory.GetFiles(directoryPath);
            totalFilesCount += files.Length;

            string[] directories = Directory.GetDirectories(directoryPath);
            if (directories.Length > 0)
            {
                foreach (string subDir in directories)
                    TotalFilesCountFind(subDir, ref totalFilesCount);
            }
        }
        #endregion

        #region GetFolderUsedSpace
        /// <summary>
        /// Sums file lengths over the whole tree into the caller's total; files or folders that
        /// vanish between listing and reading are skipped.
        /// </summary>
        public static void GetFolderUsedSpace(string directoryPath, ref long sizeInBytes)
        {
            string[] files = Directory.GetFiles(directoryPath);
            FileInfo file_info;
            foreach (string file_path in files)
            {
                file_info = new FileInfo(file_path);
                if (file_info.Exists)
                {
                    sizeInBytes += file_info.Length;
                }
            }

            string[] directories = Directory.GetDirectories(directoryPath);
            if (directories.Length > 0)
                foreach (string subDir in directories)
                    if (Directory.Exists(subDir))
                        GetFolderUsedSpace(subDir, ref sizeInBytes);
        }
        #endregion

        #region GetFreeSpace

        public static void GetFreeSpace(string dirName, string userName, string password,
            out long freeSpace, out long totalSpace)
        {
            long usedSpace;
            string domainName = Environment.UserDomainName;
            // For a UNC path such as "\\server\share\rec", Substring(2) is "server\share\rec", its
            // first separator is at 6, and the domain becomes "server".
            if (dirName.IndexOf(@"\\") != -1)
                domainName = dirName.Substring(2, dirName.Substring(2, dirName.Length - 2).IndexOf("\\"));

            // Impersonation is used only when the given user or domain differs from the current
            // one and a password is given; otherwise the query runs as the current user.
            if (Environment.UserName != userName || Environment.UserDomainName != domainName)
            {
                if (password != "")
                {
                    using (Impersonator imp = new Impersonator(userName, domainName, password))
                    {
                        if (!Directory.Exists(dirName))
                            throw new DirectoryNotFoundException();

                        // The used-space value from ToolsClass is discarded here; the caller gets
                        // only free and total space.
                        ToolsClass.GetDirFreeSpace(dirName, out freeSpace, out totalSpace, out usedSpace);
                    }

                    return;
                }
            }

            if (!Directory.Exists(dirName))
                throw new DirectoryNotFoundException();

            ToolsClass.GetDirFreeSpace(dirName, out freeSpace, out totalSpace, out usedSpace);
        }

        #endregion

        #region GetUsedSpace

        /// <summary>
        /// Reports the space the folder tree uses, capped by what the drive shows as used.
        /// </summary>
        public static void GetUsedSpace(string dirName, string userName, string password, out long usedSpace)
        {
            usedSpace = 0;

            long freeSpace = 0, totalSpace = 0;
            long DirUsedSpace = 0;
            bool isImpersonated = false;

            string domainName = Environment.UserDomainName;
            if (dirName.IndexOf(@"\\") != -1)
                domainName = dirName.Substring(2, dirName.Substring(2, dirName.Length - 2).IndexOf("\\"));

            if (Environment.UserName != userName || Environment.UserDomainName != domainName)
            {
                if (password != "")
                {
                    using (Impersonator imp = new Impersonator(userName, domainName, password))
                    {
                        if (!Directory.Exists(dirName))
                            throw new DirectoryNotFoundException();

                        GetFolderUsedSpace(dirName, ref DirUsedSpace);
                        // GetFreeSpace repeats the same credential test and may impersonate again
                        // inside this block.
                        GetFreeSpace(dirName, userName, password, out freeSpace, out totalSpace);
                    }

                    isImpersonated = true;
                }
            }

            if (!isImpersonated)
            {
                if (!Directory.Exists(dirName))
                    throw new DirectoryNotFoundException();

                GetFolderUsedSpace(dirName, ref DirUsedSpace);
                GetFreeSpace(dirName, userName, password, out freeSpace, out totalSpace);
            }

            // The smaller of drive usage and folder size wins: with total 500 GB and free 200 GB
            // the drive shows 300 GB, so a folder of 120 GB gives 120 GB.
            usedSpace = totalSpace - freeSpace;
            if (DirUsedSpace < usedSpace)
                usedSpace = DirUsedSpace;
        }
        #endregion

        #region GetFileSize
        /// <summary>
        /// Gets the largest file size.
        /// </summary>
        /// <param name="directoryPath">The directoryPath.</param>
        /// <param name="sizeInBytes">The sizeInBytes.</param>
        private static void GetFileSize(string directoryPath, ref long sizeInBytes)
        {
            string[] files = Directory.GetFiles(directoryPath);
            FileInfo file_info;
            foreach (string file_path in files)
            {
                // A file counts when its path contains ".avi", ".mp6" or ".264" anywhere, matched
                // case-sensitively; if none match the running maximum stays as passed in.
                if (file_path.IndexOf(".avi") != -1 ||
                    file_path.IndexOf(".mp6") != -1 || file_path.IndexOf(".264") != -1)
                {
                    file_info = new FileInfo(file_path);
                    if (sizeInBytes < file_info.Length)
                        sizeInBytes = file_info.Length;
                }
            }

            string[] directories = Directory.GetDirectories(directoryPath);
            if (directories.Length > 0)
            {
                foreach (string subDir in directories)
                    GetFileSize(subDir, ref sizeInBytes);
            }
        }

        /// <summary>
        /// Gets the largest file size.
        /// </summary>
        /// <param name="dirName">Name of the dir.</param>
        /// <param name="fileSize">Size of the file.</param>
        public static void GetLargestFileSize(string dirName, string userName, string password, out long fileSize)
        {
            // 0 is returned when no matching file exists in the tree.
            fileSize = 0;

            string domainName = Environment.UserDomainName;
            if (dirName.IndexOf(@"\\") != -1)
                domainName = dirName.Substring(2, dirName.Substring(2, dirName.Length - 2).IndexOf("\\"));

            if (Environment.UserName != userName || Environment.UserDomainName != domainName)
            {
                if (password != "")
                {
                    using (Impersonator imp = new Impersonator(userName, domainName, password))
                    {
                        // No existence check is made here, so a missing folder surfaces as the
                        // exception thrown by Directory.GetFiles.
                        GetFileSize(dirName, ref fileSize);
                    }
                    return;
                }
            }

            GetFileSize(dirName, ref fileSize);
        }
        #endregion

        #endregion

        #endregion
    }
}
