/*
 * A dialog that asks whether to remove every log record or only those in a chosen day range, and
 * hands the choice back through static fields. ShowDialog fills the two date pickers from the
 * given bounds, and the radio buttons turn the pickers on or off and set bAllLog. On OK, the range
 * is widened to whole days, its order is checked, and the user must confirm. Only after that are
 * dtBegin and dtEnd stored and the result set to OK, so callers should read the static fields only
 * after an OK result.
 */
using System;
using System.Windows.Forms;

namespace Peldatro.ErrorHandling
{
    public partial class ErrorLogCleaner : Form
    {
        public ErrorLogCleaner()
        {
            InitializeComponent();
            this.Icon = OEMResources.Items.FormIcon;
        }
 
        public static bool bAllLog = false;
        public static DateTime dtBegin;
        public static DateTime dtEnd;

        /// <summary>
        /// Hides Form.ShowDialog so the pickers are filled before the modal loop starts.
        /// DateTime.MinValue and DateTime.MaxValue mean there is no bound, and each is replaced by
        /// the current time.
        /// </summary>
        public new DialogResult ShowDialog(DateTime dtFirstDate,DateTime dtLastDate)
        {
            if (dtFirstDate == DateTime.MinValue)
            {
                dtpBegin.Value = DateTime.Now;
            }
            else
            {
                dtpBegin.Value = dtFirstDate;
            }

            if (dtLastDate == DateTime.MaxValue)
            {
                dtpEnd.Value = DateTime.Now;
            }
            else
            {
                DateTime dtCurDate = DateTime.Now;
                DateTime dtDateWithoutTime = dtCurDate.Subtract(dtCurDate.TimeOfDay);
                // If the range starts before today and reaches into today, the end moves to the
                // last millisecond before dtLastDate's date. For example, a last date of today at
                // 14:00 gives yesterday at 23:59:59.999.
                if (dtFirstDate < dtDateWithoutTime && dtLastDate >= dtDateWithoutTime)
                {
                    dtpEnd.Value = dtLastDate.Subtract(dtLastDate.TimeOfDay).AddMilliseconds(-1);
                }
                else
                {
                    dtpEnd.Value = dtLastDate;
                }
            }

            return base.ShowDialog();
        }

        void ShowExtendedProperties(bool bShow)
        {
            dtpBegin.Enabled = bShow;
            dtpEnd.Enabled = bShow;
            label1.Enabled = bShow;
            label2.Enabled = bShow;
            // bAllLog is static, so it keeps the last radio choice across dialog instances.
            bAllLog = !bShow;
        }

        private void rbDeleteAll_CheckedChanged(object sender, EventArgs e)
        {
            ShowExtendedProperties(false);
        }

        private void rbDeletePeriod_CheckedChanged(object sender, EventArgs e)
        {
            ShowExtendedProperties(true);
        }

        private void btOK_Click(object sender, EventArgs e)
        {
            // Begin is cut to midnight and end is moved to 23:59:59.999 of its own day, so whole
            // days are covered. For example, an end of 5 March at 10:00 becomes 5 March at
            // 23:59:59.999.
            dtpBegin.Value = dtpBegin.Value.Subtract(dtpBegin.Value.TimeOfDay);
            dtpEnd.Value = dtpEnd.Value.Subtract(dtpEnd.Value.TimeOfDay).AddDays(1).AddMilliseconds(-1);

            if (dtpBegin.Value > dtpEnd.Value) 
            {
                MessageBox.Show(Messages.InvalidInterval, Messages.HeaderError, MessageBoxButtons.OK, MessageBoxIcon.Error);
                return;
            }

            if (bAllLog)
            {
                if (MessageBox.Show(Messages.CleanupConfirmationAll, Messages.CleanupConfirmationHeader, MessageBoxButtons.YesNo, MessageBoxIcon.Question) == DialogResult.No)
                    return;
            }
            else
            {
                if (MessageBox.Show(Messages.CleanupConfirmationPeriod, Messages.CleanupConfirmationHeader, MessageBoxButtons.YesNo, MessageBoxIcon.Question) == DialogResult.No)
                    return;
            }

            // These are reached only after the range check and a Yes answer. Returning earlier
            // leaves DialogResult unset, so the dialog stays open.
            dtBegin = dtpBegin.Value;
            dtEnd = dtpEnd.Value;
            DialogResult = DialogResult.OK;
        }

        private void ErrorLogCleaner_Load(object sender, EventArgs e)
        {
            // Checking rbDeletePeriod fires its handler, which enables the pickers and clears
            // bAllLog. This replaces the designer's initial rbDeleteAll selection.
            rbDeletePeriod.Checked = true;
        }

    }
}
