/*
 * Lists the recorded files of a source stream that overlap a time range and lets the user open
 * statistics for a playable one. ShowDialog fills the list from the stream's file rows and asks
 * the stream for a FrameStream for each row. A null result marks the file unplayable, and the
 * row's Tag records that as false. The full path is kept in the fifth sub-item's Tag, since the
 * visible text may be shortened to fit the column. The draw handler greys out unplayable rows, and
 * a double click reopens a playable file by its path and shows FileStatisticForm.
 */
using System;
using System.Data;
using System.Drawing;
using System.Windows.Forms;

using VideoSource;

using Microsoft.ApplicationBlocks.ExceptionManagement;

namespace Peldatro.RecordFileStream
{
    public partial class SourceStreamForm : Form
    {
        public SourceStreamForm()
        {
            InitializeComponent();
            Icon = OEMResources.Items.FormIcon;
        }

        /// <summary>
        /// Set by ShowDialog(SourceStream, TimeSpanBound); the double-click handler relies on
        /// sourceStream, so the form has to be shown through that overload.
        /// </summary>
        private SourceStream sourceStream = null;
        private TimeSpanBound timeBounds;

        public DialogResult ShowDialog(SourceStream sourceStream, TimeSpanBound timeBounds)
        {
            this.sourceStream = sourceStream;
            this.timeBounds = timeBounds;

            lblTimeBounds.Text = timeBounds.lowBound.ToString("dd.MM.yyyy HH:mm:ss.fff") + " - " + timeBounds.highBound.ToString("dd.MM.yyyy HH:mm:ss.fff");

            FrameStream fs;
            DateTime begDateTime, endDateTime;
            Graphics gr = listViewFiles.CreateGraphics();

            foreach (DataRow fileRow in sourceStream.Files.Rows)
            {
                begDateTime = Convert.ToDateTime(fileRow["timetag"]);
                endDateTime = Convert.ToDateTime(fileRow["close_timetag"]);

                // A row is listed when it ends at or after lowBound and starts at or before
                // highBound. Rows ending before lowBound are skipped, and the first row starting
                // after highBound ends the scan, so no later row is examined.
                if (DateTime.Compare(endDateTime, timeBounds.lowBound) >= 0)
                {
                    if (DateTime.Compare(timeBounds.highBound, begDateTime) < 0)
                    {
                        break;
                    }

                    string begTime = begDateTime.ToString("HH:mm:ss"),
                           endTime = endDateTime.ToString("HH:mm:ss"), firstFrameTime, lastFrameTime, fileFullName;

                    // A null FrameStream means the file cannot be played: its frame times stay
                    // blank, and its path is built from the row's destination and filename.
                    fs = sourceStream.GetFrameStream(fileRow);
                    if (fs != null)
                    {
                        firstFrameTime = fs.FirstFrameTime.ToString("HH:mm:ss");
                        lastFrameTime = fs.LastFrameTime.ToString("HH:mm:ss");
                        fileFullName = fs.FileFullName;
                    }
                    else
                    {
                        firstFrameTime = lastFrameTime = "";
                        fileFullName = (string)fileRow["destination"] + "\\" + (string)fileRow["filename"];
                    }

                    // Выделяем в списке невоспроизводимые файлы
                    //
                    ListViewItem lvi;

                    // Преформатируем название файла, если не уменьшать форматировать средствами
                    // ColumnHeader то начинает проявляться глюк: выделенная строка частично показывается за границами
                    // реального размера окна листвью
                    //
                    string preformattedFileName = fileFullName;
                    // The path is shortened only when it is wider than the fifth column less 20
                    // pixels, and only if it holds at least one backslash. Example:
                    // D:\rec\day1\file.avi loses its file name and then three more characters,
                    // giving D:\rec\da...\file.avi. The directory part then loses one character at
                    // a time until the text fits or 3 characters remain.
                    if (DataGridViewCell.MeasureTextWidth(gr, preformattedFileName, this.listViewFiles.Font, this.listViewFiles.Font.Height, TextFormatFlags.Default) > this.listViewFiles.Columns[4].Width - 20)
                    {
                        string[] path = preformattedFileName.Split(new string[] { "\\" }, StringSplitOptions.RemoveEmptyEntries);
                        if (path.Length > 1 && preformattedFileName.Length > 3)
                        {
                            preformattedFileName = preformattedFileName.Replace(path[path.Length - 1], "");

                            string tmpString = preformattedFileName.Substring(0, preformattedFileName.Length - 3);
                            preformattedFileName = tmpString + "...\\" + path[path.Length - 1];

                            while (DataGridViewCell.MeasureTextWidth(gr, preformattedFileName, this.listViewFiles.Font, this.listViewFiles.Font.Height, TextFormatFlags.Default) > this.listViewFiles.Columns[4].Width - 20 && tmpString.Length > 3)
                            {
                                tmpString = tmpString.Substring(0, tmpString.Length - 1);
                                preformattedFileName = tmpString + "...\\" + path[path.Length - 1];
                            }
                        }
                    }

                    lvi = new ListViewItem(new string[] { begTime, firstFrameTime, endTime, lastFrameTime, preformattedFileName });
                    // The row Tag holds whether a FrameStream was obtained, and the draw and
                    // double-click handlers cast it to bool; the sub-item Tag keeps the
                    // untruncated path.
                    lvi.Tag = (fs != null);
                    lvi.SubItems[4].Tag = fileFullName;

                    listViewFiles.Items.Add(lvi);
                }
                
            }

            if (listViewFiles.Items.Count > 0)
            {
                listViewFiles.Items[0].Selected = true;
            }

            listViewFiles.Focus();
            
            // Runs the base modal loop; Escape and btnExit close it with the Cancel result set for
            // btnExit.
            return base.ShowDialog();
        }

        private void btnExit_Click(object sender, EventArgs e)
        {
            this.Close();
        }

        private void listViewFiles_MouseDoubleClick(object sender, MouseEventArgs e)
        {
            ListView lv = (ListView)sender;
            // Hit-testing makes only a double click on a row act. That row is selected, and for a
            // playable row the stream is asked again for a FrameStream using the full path in the
            // sub-item Tag. Failures are published through ExceptionManager rather than escaping
            // the handler.
            ListViewHitTestInfo info = lv.HitTest(e.X, e.Y);

            if (info.Item != null)
            {
                if (!info.Item.Selected)
                {
                    info.Item.Selected = true;
                }

                try
                {
                    if ((bool)info.Item.Tag)
                    {
                        FrameStream fs = sourceStream.GetFrameStream((string)info.Item.SubItems[4].Tag);
                        if (fs != null)
                        {
                            FileStatisticForm form = new FileStatisticForm();
                            form.ShowDialog(fs);
                        }
                    }
                }
                catch (Exception x)
                {
                    ExceptionManager.Publish(x);
                }
            }
        }

        private void listViewFiles_DrawSubItem(object sender, DrawListViewSubItemEventArgs e)
        {
            try
            {
                // Unplayable rows that are not selected are drawn in GrayText, 4 pixels in from
                // the cell's left edge. Every other case, and any exception from the cast or the
                // drawing, falls back to default drawing.
                if (!(bool)e.Item.Tag && ((e.ItemState & ListViewItemStates.Selected) == 0))
                {
                    ListView lv = (ListView) sender;
                    using (SolidBrush foreBrush = new SolidBrush(SystemColors.GrayText))
                    {
                        e.Graphics.DrawString(e.SubItem.Text, lv.Font, foreBrush, e.Bounds.Left + 4, e.Bounds.Top);
                    }
                }
                else
                {
                    e.DrawDefault = true;
                }
            }
            catch
            {
                e.DrawDefault = true;
            }
        }
    }
}
