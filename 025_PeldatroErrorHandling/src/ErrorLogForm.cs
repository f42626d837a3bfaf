/*
 * Shows an error log in a grid that a background worker fills from a TemporaryFileReader, whose
 * lines it parses into timestamped records. Show or ShowDialog start the worker. The worker sends
 * each finished record, the progress value and date picker updates to the UI thread through the
 * SynchronizationContext captured in the constructor. Refresh and clean-up call delegates the
 * owner supplies through ELRefresh and ELCleaner, and a refresh while the worker is busy cancels
 * it and restarts from RunWorkerCompleted. The shared fields dtFirstDate and dtLastDate collect
 * the earliest and latest parsed times and seed the date-range filter, while isDateProgramChange
 * keeps programmatic picker changes from re-running Filter.
 */
using System;
using System.ComponentModel;
using System.Globalization;
using System.IO;
using System.Linq;
using System.Windows.Forms;
using Peldatro.ErrorHandling.Properties;
using Microsoft.ApplicationBlocks.ExceptionManagement;
using System.Text;

namespace Peldatro.ErrorHandling
{
    public partial class ErrorLogForm : Form
    {
        /// <summary>
        /// Setting a null delegate disables the clean-up button and any other value enables it;
        /// StartWork, RefreshLog and the worker also toggle the button, and the worker re-enables
        /// it only while this property is non-null.
        /// </summary>
        public ErrorLogCleanUp ELCleaner
        {
            get { return _elCleaner; }
            set {
                if (value == null)
                    btErrorLogCleanUp.Enabled = false;
                else
                    btErrorLogCleanUp.Enabled = true;
                _elCleaner = value; }
        }

        /// <summary>
        /// Same pattern as ELCleaner, but for the refresh button; RefreshLog calls this delegate to
        /// get a new reader.
        /// </summary>
        public RefreshErrorLog ELRefresh
        {
            get { return _elRefresh; }
            set
            {
                btRefresh.Enabled = (value != null);
                _elRefresh = value;
            }
        }


        public ErrorLogForm()
        {
            InitializeComponent();
            this.Icon = OEMResources.Items.FormIcon;
            // Captured on the constructing thread; the worker and Filter send UI updates through
            // it, so the form must be built on the thread that owns its controls.
            this.syncContext = System.Threading.SynchronizationContext.Current;
        }


        protected override void Dispose(bool disposing)
        {
            if (disposing && (components != null))
            {
                components.Dispose();
            }
            base.Dispose(disposing);
        }

        #region Events and methods

        /// <summary>
        /// show report dialog
        /// if file == null nothing to send
        /// </summary>
        public new DialogResult ShowDialog(TemporaryFileReader protocolReader)
        {
            // The background read starts before the modal loop begins, so rows are added as
            // records complete while the dialog is already showing.
            StartWork(protocolReader);
            return base.ShowDialog();
        }

        public new void Show(TemporaryFileReader protocolReader)
        {
            StartWork(protocolReader);
            base.Show();
        }

        private void ErrorLogForm_FormClosing(object sender, FormClosingEventArgs e)
        {
            // This only requests cancellation; DoWork checks CancellationPending once per line and
            // then closes the reader in its finally block.
            if (bgWorker.IsBusy)
                bgWorker.CancelAsync();
        }

        private void btSaveLog_Click(object sender, EventArgs e)
        {
            // The suggested file name is built from the product's short name and replaces the
            // designer default.
            sfdExportLog.FileName = OEMResources.Items.ShortProductName + "_Errors.log";
            if (sfdExportLog.ShowDialog() == DialogResult.OK)
            {
                // Every row is written as date, tab, details, including rows hidden by the filter;
                // the date comes from DateTime.ToString with the current culture, not from the
                // grid's display format.
                StreamWriter sw = new StreamWriter(sfdExportLog.FileName);
                foreach (DataGridViewRow row in dgvMain.Rows)
                {
                    sw.WriteLine(row.Cells[colDateTime.Name].Value.ToString()+'\t'+ row.Cells[colDetails.Name].Value.ToString());
                }
                sw.Close();
            }
        }

        private void btErrorLogCleanUp_Click(object sender, EventArgs e)
        {
            CleaningResult cr;
            // The cleaner dialog receives the loaded date range; afterwards its chosen range and
            // whole-log flag are read from static members of ErrorLogCleaner.
            using (ErrorLogCleaner elcForm = new ErrorLogCleaner{ StartPosition = FormStartPosition.CenterParent })
            if (elcForm.ShowDialog(dtFirstDate, dtLastDate) == DialogResult.OK)
            {
                try
                {
                    // Clearing the whole log is passed as the widest possible range,
                    // DateTime.MinValue to DateTime.MaxValue.
                    if (ErrorLogCleaner.bAllLog)
                        cr = ELCleaner.Invoke(DateTime.MinValue, DateTime.MaxValue);
                    else
                        cr = ELCleaner.Invoke(ErrorLogCleaner.dtBegin, ErrorLogCleaner.dtEnd);
                    switch (cr)
                    {
                        case CleaningResult.Success:
                            {
                                MessageBox.Show(Messages.Success, Messages.HeaderNotification, 
                                    MessageBoxButtons.OK, MessageBoxIcon.Information);
                                break;
                            }
                        case CleaningResult.Fail:
                            {
                                MessageBox.Show(Messages.Error, Messages.HeaderError, 
                                    MessageBoxButtons.OK, MessageBoxIcon.Error);
                                break;
                            }
                        case CleaningResult.Timeout:
                            {
                                MessageBox.Show(Messages.FunctionTimeout, Messages.HeaderError,
                                    MessageBoxButtons.OK, MessageBoxIcon.Error);
                                break;
                            }
                    }
                    // The grid is reloaded after every returned outcome, including Fail and
                    // Timeout; an exception from the delegate skips the reload.
                    RefreshProcedure();
                }
                catch (Exception ex)
                {
                    MessageBox.Show(Messages.Error + ":\n" + ex.Message, Messages.HeaderError, 
                        MessageBoxButtons.OK, MessageBoxIcon.Error);
                }
            }
        }

        private void btRefresh_Click(object sender, EventArgs e)
        {
            RefreshProcedure();
        }

        private void RefreshProcedure()
        {
            // RunWorkerAsync cannot start while the worker runs, so a busy worker is cancelled and
            // isNeedRefresh makes bgWorker_RunWorkerCompleted call RefreshLog once the worker has
            // stopped.
            if (bgWorker.IsBusy)
            {
                isNeedRefresh = true;
                bgWorker.CancelAsync();
                return;
            }
            RefreshLog();
        }

        private void RefreshLog()
        {
            // The flag is cleared first so that RunWorkerCompleted of the new run does not loop
            // back here.
            isNeedRefresh = false;
            btErrorLogCleanUp.Enabled = btSaveLog.Enabled = false;
            // These are sentinels: any real time compares below MaxValue and above MinValue, so
            // the first parsed time replaces both.
            dtFirstDate = DateTime.MaxValue;
            dtLastDate = DateTime.MinValue;
            try
            {
                dgvMain.Rows.Clear();
                // A null reader leaves the grid empty, the worker idle, and the save and clean-up
                // buttons disabled.
                TemporaryFileReader tfr = ELRefresh.Invoke();
                if (tfr != null)
                    StartWork(tfr);
            }
            catch (Exception saveex)
            {
                MessageBox.Show(Messages.RefreshError + ":\n" + saveex.Message, 
                    Messages.HeaderError, MessageBoxButtons.OK, MessageBoxIcon.Error);
            }
        }

        private void cancelButton_Click(object sender, EventArgs e)
        {
            Close();
        }

        private void StartWork(TemporaryFileReader protocolReader)
        {
            // Clean-up stays disabled until the worker adds a row, and the date sentinels are
            // reset so the range covers only this reader, which the worker closes when it
            // finishes.
            btErrorLogCleanUp.Enabled = false;
            dtFirstDate = DateTime.MaxValue;
            dtLastDate = DateTime.MinValue;
            bgWorker.RunWorkerAsync(protocolReader);
        }

        private void bgWorker_ProgressChanged(object sender, ProgressChangedEventArgs e)
        {
            // DoWork reports whole percentages here.
            tspbMain.Value = e.ProgressPercentage;
        }

        private void bgWorker_RunWorkerCompleted(object sender, RunWorkerCompletedEventArgs e)
        {
            // A refresh requested during the run takes priority: the status strip stays in
            // progress mode and a new load starts.
            if(isNeedRefresh)
            { RefreshLog(); return; }
            tspbMain.Visible = false;
            tsslResult.Visible = true;
            tsslCount.Visible = true;
            tsslCount.Text = dgvMain.Rows.Count.ToString();
            // With the filter off, the pickers are set to the loaded range under the guard flag,
            // so their ValueChanged handlers do not call Filter; if nothing was parsed,
            // dtFirstDate is still MaxValue and the pickers keep their values.
            if (!chkbxFilter.Checked)
            {
                isDateProgramChange = true;
                if(dtFirstDate!=DateTime.MaxValue)
                {
                    dtpFrom.Value = dtFirstDate;
                    dtpTo.Value = dtLastDate;
                }
                isDateProgramChange = false;
            }
            // Rows added during loading are not sorted, so an existing sort is applied again;
            // SortOrder Ascending (1) and Descending (2) minus one give ListSortDirection
            // Ascending (0) and Descending (1).
            if (dgvMain.SortedColumn != null)
                dgvMain.Sort(dgvMain.SortedColumn, ((System.ComponentModel.ListSortDirection)(dgvMain.SortOrder - 1)));
        }


        /// <summary>
        /// A line with exactly two tab-separated fields is a date plus a details fragment, and any
        /// other line closes the pending record, adding it as a row if a date was parsed for it.
        /// Example: a dated line with "A", then a line with an empty date and "B", then a blank
        /// line give one row whose details are "A" and "B" on separate lines.
        /// </summary>
        private void bgWorker_DoWork(object sender, System.ComponentModel.DoWorkEventArgs e)
        {
            TemporaryFileReader sr = e.Argument as TemporaryFileReader;
            if (sr != null)
            {
                try
                {
                    // Send blocks until the UI thread runs the delegate, so the status strip is in
                    // progress mode before any row appears.
                    syncContext.Send((x) =>
                    {
                        tspbMain.Visible = true;
                        tsslResult.Visible = false;
                        tsslCount.Visible = false;
                    }, null);
                    string line, strDateTime, strDetails;
                    string[] fields;
                    char[] separator = { '\t' };

                    int progress = -1;
                    int progressOld = -1;
                    DateTime dt = DateTime.MinValue;
                    StringBuilder sb = new StringBuilder();

                    while ((line = sr.ReadLine()) != null)
                    {
                        // The percentage is Position divided by Length, so 512 of 2048 gives 25;
                        // it is reported only when that whole number changes.
                        progress = (int)(sr.Position /(double) sr.Length*100);
                        if (progressOld != progress)
                        {
                            bgWorker.ReportProgress(progress);
                            progressOld = progress;
                        }
                        // This is checked before each line is parsed, so a record still being
                        // collected at cancellation is dropped.
                        if (bgWorker.CancellationPending)
                        {
                            e.Cancel = true;
                            break;
                        }
                        fields = line.Split(separator);
                        if (fields.Length == 2)
                        {
                            strDateTime = fields[0];
                            strDetails = fields[1];
                            // TryParseExact sets dt to DateTime.MinValue on failure, so a record
                            // whose date does not parse is not added when it closes, unless a
                            // later line of the same record parses.
                            if (!string.IsNullOrEmpty(strDateTime) && DateTime.TryParseExact(strDateTime, "dd.MM.yyyy HH:mm:ss.fff", CultureInfo.InvariantCulture, DateTimeStyles.None, out dt))
                            {
                                if (dt > dtLastDate)
                                    dtLastDate = dt;
                                // During loading the start picker follows each new earliest time
                                // unless the filter is on; dtLastDate reaches the end picker only
                                // in RunWorkerCompleted.
                                if (dt < dtFirstDate)
                                {
                                    dtFirstDate = dt;
                                    syncContext.Send((x) =>
                                    {
                                        isDateProgramChange = true;
                                        if (!chkbxFilter.Checked)
                                            dtpFrom.Value = dtFirstDate;
                                        isDateProgramChange = false;
                                    }, null);
                                }
                            }
                            sb.AppendLine(strDetails);
                        }
                        else
                            if (dt != DateTime.MinValue)
                            {
                                // Because Send waits for the UI thread, dt and sb are reset only
                                // after the row has been built from them.
                                syncContext.Send((x) =>
                                {
                                    int iIndex = dgvMain.Rows.Add(new object[] { dt, sb.ToString() });
                                    // The row height is the wrapped text height at the details
                                    // column's width, plus the template's padding beyond one font
                                    // line.
                                    dgvMain.Rows[iIndex].Height = TextRenderer.MeasureText(sb.ToString(), dgvMain.DefaultCellStyle.Font,
                                        new System.Drawing.Size(colDetails.Width, 0), TextFormatFlags.WordBreak).Height + dgvMain.RowTemplate.Height - dgvMain.DefaultCellStyle.Font.Height;
                                    // While the filter is on, new rows outside the picker range
                                    // start hidden, using the same inclusive bounds as Filter.
                                    if (chkbxFilter.Checked)
                                    {
                                        if (dt < dtpFrom.Value || dt > dtpTo.Value)
                                            dgvMain.Rows[iIndex].Visible = false;
                                    }
                                    if (!btErrorLogCleanUp.Enabled && ELCleaner != null)
                                        btErrorLogCleanUp.Enabled = true;
                                    if (!btSaveLog.Enabled)
                                        btSaveLog.Enabled = true;
                                }, null);
                                // Resetting dt to MinValue marks that no record is pending, so
                                // consecutive closing lines add nothing.
                                dt = DateTime.MinValue;
                                sb.Length = 0;
                            }
                    }
                }
                catch (Exception ex)
                {
                    // Reading errors are published and not rethrown, so RunWorkerCompleted still
                    // runs and shows the rows added so far.
                    ExceptionManager.Publish(ex);
                }
                finally
                {
                    if (sr != null)
                    {
                        // Disposing a TemporaryFileReader also deletes its file, so a reader
                        // serves only one run.
                        sr.Close();
                        sr.Dispose();
                        sr = null;
                    }
                }
            }
        }


        private void chkbxFilter_CheckedChanged(object sender, EventArgs e)
        {
            // The pickers can be edited only while the filter is on.
            pTimeFilter.Enabled = chkbxFilter.Checked;
            Filter();
        }

        /// <summary>
        /// Rows are selected in parallel, and each visibility change is posted to the UI thread and
        /// applied later. Cells[0] is the date column; the bounds are inclusive, so a row exactly
        /// at dtpTo.Value stays visible.
        /// </summary>
        private void Filter()
        {
            var q = dgvMain.Rows.Cast<DataGridViewRow>();
            if (chkbxFilter.Checked)
            {
                q.Where(x => x.Visible && ((DateTime)x.Cells[0].Value < dtpFrom.Value ||
                    (DateTime)x.Cells[0].Value > dtpTo.Value)).AsParallel().ForAll(x =>
                    {
                        syncContext.Post((y) => { x.Visible = false; }, null);
                    });
                q.Where(x => !x.Visible && ((DateTime)x.Cells[0].Value >= dtpFrom.Value && 
                    (DateTime)x.Cells[0].Value <= dtpTo.Value)).AsParallel().ForAll(x =>
                    {
                        syncContext.Post((y) => { x.Visible = true; }, null);
                    });
            }
            else
            {
                // With the filter off, every hidden row is made visible again.
                q.Where(x => !x.Visible).AsParallel().ForAll(x =>
                {
                    syncContext.Post((y) => { x.Visible = true; }, null);
                });
            }
        }

        private void dtpFrom_ValueChanged(object sender, EventArgs e)
        {
            // Skipped while isDateProgramChange is set, which the loading code sets around its own
            // picker assignments.
            if(!isDateProgramChange)
                Filter();
        }

        private void dtpTo_ValueChanged(object sender, EventArgs e)
        {
            if (!isDateProgramChange)
                Filter();
        }

        #endregion

    }

    /// <summary>
    /// Double buffering reduces flicker while rows are added and resized during loading.
    /// </summary>
    public class DataGridViewDrawFast : DataGridView
    {
        public DataGridViewDrawFast()
        {
            DoubleBuffered = true;
        }
    }
}
