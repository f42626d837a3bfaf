using System;
using System.Collections;
using System.Collections.Generic;
using System.Windows.Forms;

namespace EvbeVex
{
    public partial class MainController
    {
        #region Nested type: SetAppSettingsCompleatArgs

        /// <summary>
        /// Holds the names of the cameras, and the folders, for which recording folders could not
        /// be created. The lists are stored as passed.
        /// </summary>
        private class SetAppSettingsCompleatArgs : EventArgs
        {
            public List<string> FailedCams { get; set; }
            public List<string> FailedFolders { get; set; }

            /// <summary>
            ///     конструктор
            /// </summary>
            /// <param name="failedCams">список имен камер для которых не были созданы папки для записи</param>
            /// <param name="failedFolders">список папок, которые нельзя было создать</param>
            public SetAppSettingsCompleatArgs(List<string> failedCams, List<string> failedFolders)
            {
                FailedCams = failedCams;
                FailedFolders = failedFolders;
            }
        }

        #endregion

        #region Nested type: TaskListNodeSorter

        /// <summary>
        ///     This class is an implementation of the 'IComparer' interface.
        /// </summary>
        private class TaskListNodeSorter : IComparer
        {
            #region IComparer Members

            /// <summary>
            ///     This method is inherited from the IComparer interface.  It compares the two objects passed.
            /// </summary>
            /// <param name="x">First object to be compared</param>
            /// <param name="y">Second object to be compared</param>
            /// <returns>The result of the comparison. "0" if equal, negative if 'x' is less than 'y' and positive if 'x' is greater than 'y'</returns>
            public int Compare(object x, object y)
            {
                // Nodes are ordered by Tag: configuration nodes by address, date nodes by date,
                // and all others by text.
                var tx = x as TreeNode;
                var ty = y as TreeNode;
                if (tx.Tag is ControlInterface.Configuration)
                {
                    string xText = tx.Text;
                    string yText = ty.Text;
                    string eachPart;
                    string xPostfix = "";
                    string yPostfix = "";

                    // The check is > 0, so a ':' or '-' at the very start of the text is not
                    // treated as a separator.
                    if (xText.IndexOf(":") > 0) xText = xText.Substring(0, xText.IndexOf(":"));
                    if (xText.IndexOf("-") > 0)
                    {
                        xPostfix = xText.Substring(xText.IndexOf("-"));
                        xText = xText.Substring(0, xText.IndexOf("-"));
                    }
                    if (yText.IndexOf(":") > 0) yText = yText.Substring(0, yText.IndexOf(":"));
                    if (yText.IndexOf("-") > 0)
                    {
                        yPostfix = yText.Substring(yText.IndexOf("-"));
                        yText = yText.Substring(0, yText.IndexOf("-"));
                    }

                    string[] xbunch = xText.Split('.');
                    string[] ybunch = yText.Split('.');
                    xText = yText = "";

                    // Parts longer than three characters are not cut, so their key no longer lines
                    // up by position with other keys.
                    foreach (string t in xbunch)
                    {
                        eachPart = t;
                        while (eachPart.Length < 3) eachPart = "0" + eachPart;
                        xText += eachPart;
                    }
                    foreach (string t in ybunch)
                    {
                        eachPart = t;
                        while (eachPart.Length < 3) eachPart = "0" + eachPart;
                        yText += eachPart;
                    }
                    return string.Compare(xText + xPostfix, yText + yPostfix);
                }
                // Both Tags must be DateTime. Mixed Tags fall through to plain text order.
                if (tx.Tag is DateTime && ty.Tag is DateTime) return DateTime.Compare((DateTime)tx.Tag, (DateTime)ty.Tag);

                return string.Compare(tx.Text, ty.Text);
            }

            #endregion
        }

        #endregion
    }
}
