/*
 * Shows a fixed dialog that loads the camera's current image options once, at construction, into
 * three numeric boxes and three check boxes. On OK it writes the edited values back into that same
 * options object and sends it to the camera; Cancel sends nothing.
 */
using System;
using System.Windows.Forms;

namespace b900Cam
{
    /// <summary>
    /// Image settings of the B130: white balance gains, BLC level and the BLC, WDR and AWB switches.
    /// </summary>
    public class B130ImageSettingsForm : Form
    {
        private readonly B900Cam camera;
        /// <summary>
        /// Kept from construction so the OK handler changes only the shown fields and sends every
        /// other field back as it was read.
        /// </summary>
        private B130ImageOptions options;
        private readonly NumericUpDown numRed = new NumericUpDown(), numBlue = new NumericUpDown(), numBLC = new NumericUpDown();
        private readonly CheckBox chkBLC = new CheckBox(), chkWDR = new CheckBox(), chkAWB = new CheckBox();

        public B130ImageSettingsForm(B900Cam camera)
        {
            this.camera = camera;
            Text = camera.DeviceName;
            Icon = global::OEMResources.Items.FormIcon;
            FormBorderStyle = FormBorderStyle.FixedDialog;
            MaximizeBox = MinimizeBox = false;
            AutoSize = true;
            AutoSizeMode = AutoSizeMode.GrowAndShrink;

            var table = new TableLayoutPanel { ColumnCount = 2, AutoSize = true, Dock = DockStyle.Fill };
            AddRow(table, "Red", numRed);
            AddRow(table, "Blue", numBlue);
            AddRow(table, "BLC", numBLC);
            chkBLC.Text = "BLC";
            chkWDR.Text = "WDR";
            chkAWB.Text = "AWB";
            table.Controls.Add(chkBLC);
            table.Controls.Add(chkWDR);
            table.Controls.Add(chkAWB);
            var btOk = new Button { Text = "OK", DialogResult = DialogResult.OK };
            var btCancel = new Button { Text = "Cancel", DialogResult = DialogResult.Cancel };
            // Because the OK button also has a DialogResult, the form closes only after this
            // handler runs, so the values are sent before the dialog returns OK.
            btOk.Click += btOk_Click;
            table.Controls.Add(btOk);
            table.Controls.Add(btCancel);
            Controls.Add(table);
            AcceptButton = btOk;
            CancelButton = btCancel;

            // The cast assumes the camera returns B130ImageOptions; any other type throws
            // InvalidCastException here and the form is not built.
            options = (B130ImageOptions)camera.GetImageOptions();
            numRed.Value = options.Red;
            numBlue.Value = options.Blue;
            numBLC.Value = options.BLC;
            chkBLC.Checked = options.BLCFlag;
            chkWDR.Checked = options.WDRFlag;
            chkAWB.Checked = options.AWBFlag;
        }

        private static void AddRow(TableLayoutPanel table, string caption, NumericUpDown num)
        {
            // Minimum stays at the default 0, so every value is in 0..100 and the byte casts in
            // btOk_Click cannot overflow.
            num.Maximum = 100;
            table.Controls.Add(new Label { Text = caption, AutoSize = true });
            table.Controls.Add(num);
        }

        private void btOk_Click(object sender, EventArgs e)
        {
            options.Red = (byte)numRed.Value;
            options.Blue = (byte)numBlue.Value;
            options.BLC = (byte)numBLC.Value;
            options.BLCFlag = chkBLC.Checked;
            options.WDRFlag = chkWDR.Checked;
            options.AWBFlag = chkAWB.Checked;
            camera.SetImageOptions(options);
        }
    }
}
