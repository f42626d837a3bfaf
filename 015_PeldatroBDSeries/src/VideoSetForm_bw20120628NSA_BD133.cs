/*
 * Shows a modal dialog for one camera's video options. Load reads a BDSeriesVideoOptions object
 * into sliders, radio buttons and combo boxes, and OK writes the edited values back into that same
 * object and into the camera. Each slider holds a position from 1 to N. MappingTable instances,
 * built in Load for the TV system and camera model, turn positions into camera values and display
 * labels, and the ValueChanged handlers use the same tables for the text beside each slider. Basic
 * stream and audio settings come from a BaseSettingsControl on the first tab, and washer settings
 * from a WasherOptionsGUI on the third. With the parameterless constructor, options stays null, so
 * Load and the defaults button do nothing.
 */
namespace Peldatro.BDSeries
{
    using log4net;
    using log4net.Core;
    using Microsoft.ApplicationBlocks.ExceptionManagement;
    using Peldatro.ApplicationEnviroment;
    using VideoSource;
    using System;
    using System.Collections.Generic;
    using System.ComponentModel;
    using System.Drawing;
    using System.Windows.Forms;

    using Peldatro.Camera;

    /// <summary>
    /// The exposure section uses radio buttons to pick one mode, and each mode enables its own
    /// sliders. White balance follows the same pattern, with manual mode unlocking the red and blue
    /// gain sliders.
    /// </summary>
    public class VideoSetForm_bw20120628NSA_BD133 : Form
    {
        /// <summary>
        /// Created only by the parameterised constructor and docked into the washer tab; with the
        /// parameterless constructor this property returns null.
        /// </summary>
        private WasherOptionsGUI washerOptionsGUI;
        private Button btDefaultVideoSettings;
        private Button btOk;
        private Button btCancel;
        private TabControl tcVideoSettings;
        private TabPage tpBaseVideo;
        private TabPage tpAdvanced;
        private Label label6;
        private Label label8;
        private Panel panel4;
        private RadioButton rbExposManual;
        private RadioButton rbExposShutPriority;
        private RadioButton rbExposIrisPriority;
        private TrackBar trackExposShutPriority;
        private TrackBar trackExposManualShut;
        private Panel panel3;
        private TrackBar trackRedGain;
        private RadioButton rbWhiteBalManual;
        private RadioButton rbWhiteBalAuto;
        private ComboBox cbFunctionICR;
        private Label label7;
        private ComboBox cbFunction2DNR;
        private Label label10;
        private ComboBox cbFunctionWDR;
        private Label label9;
        private Label lbBLC;
        private Label lblExposManualShut;
        private Label lblExposShutPriority;
        private CheckBox checkBoxBLC;
        private Label lbRGainVal;
        private RadioButton rbWhiteBalATW;
        private Label lbWbBlue;
        private TrackBar trackBlueGain;
        private Label lbBGainVal;
        private Label lbWbRed;
        private Label lblExposIrisPriority;
        private TrackBar trackExposIrisPriority;
        private RadioButton rbExposAuto;
        private RadioButton rbWhiteBalOutdoor;
        private RadioButton rbWhiteBalIndoor;
        private Label lblExposAutoMaxShutGain;
        private TrackBar trackExposAutoMaxShutGain;
        private Label label12;
        private Label label5;
        private Label lblExposManualGain;
        private TrackBar trackExposManualGain;
        private Label lblExposManualIris;
        private TrackBar trackExposManualIris;
        private Label label13;
        private Label label4;
        private Label lblExposPIris;
        private TrackBar trackExposPIris;
        private RadioButton rbExposPIris;
        private TabPage tpWasher;
        /// <summary>
        /// Stored as the concrete Camera type because Load and OK use members such as CamModel,
        /// IsBD75onNSA, SpecialParams and the profile properties.
        /// </summary>
        private Camera camera;
        /// <summary>
        /// The object this dialog edits in place. OK assigns its properties directly, so the caller
        /// sees the changes through the same reference.
        /// </summary>
        private BDSeriesVideoOptions options;
        private bool isInitMode;
        /// <summary>
        /// Slider position to max shutter gain. Its twenty entries use camera values 0 to 19 at
        /// positions 1 to 20, so the camera value is always the position minus one.
        /// </summary>
        private MappingTable autoMaxShutGainMappingTable;
        /// <summary>
        /// Used by the shutter priority slider. Its contents depend on the TV system and camera
        /// model, and its Count becomes that slider's Maximum.
        /// </summary>
        private MappingTable shutterMappingTable;
        /// <summary>
        /// Used by the manual shutter slider. It is rebuilt up to three times in Load, and the last
        /// matching model check decides the final table.
        /// </summary>
        private MappingTable manualShutterMappingTable;
        /// <summary>
        /// Shared by the iris priority and manual iris sliders, so both have the same range and the
        /// same labels.
        /// </summary>
        private MappingTable irisMappingTable;
        /// <summary>
        /// Used by the P-Iris slider: camera values 11 down to 3 at positions 1 to 9.
        /// </summary>
        private MappingTable pIrisMappingTable;
        private Dictionary<string, string> availibleResolutions;
        private string[] resolutions;
        private float[] fpsValues;
        /// <summary>
        /// Supplies audio, stream display, crop, RTSP, transport and profile values, which
        /// btOk_Click copies into options and the camera.
        /// </summary>
        private BaseSettingsControl baseSettingsControl;
        private IContainer components;

        public WasherOptionsGUI WasherOptionsGUI
        {
            get { return washerOptionsGUI; }
        }

        /// <summary>
        /// Called from Load after every mapping table is built, and from the defaults button. It
        /// uses each table's Count, so it must not run before Load has filled the tables. A
        /// TrackBar throws when Value is set outside Minimum..Maximum, so each slider's Maximum
        /// must already be set from its table.
        /// </summary>
        private void SetDefaults()
        {
            // Resets the first-tab controls through their own control before the advanced tab is
            // reset here.
            baseSettingsControl.SetDefaultSettings();
            // Position 9 on the max-gain slider is the entry added as (8, 9, "24dB"). The manual
            // shutter value set here is replaced on the next line but one.
            trackExposAutoMaxShutGain.Value = trackExposManualShut.Value = 9;
            // Selects the last shutter priority entry, for example position 16 ("1/50") for a PAL
            // camera other than BD137P, whose table has 17 entries.
            trackExposShutPriority.Value = shutterMappingTable.Count - 1;
            // Selects the last manual shutter entry: position 17 ("1/25") in the plain PAL table,
            // or position 22 when the table has 22 entries.
            trackExposManualShut.Value = manualShutterMappingTable.Count - 1;
            // With the 17-entry iris table, 17 - 5 = 12 gives "F11"; with the 16-entry table, 11
            // gives "F9.6". Both iris sliders get the same position.
            trackExposIrisPriority.Value =  trackExposManualIris.Value = irisMappingTable.Count - 5;
            // Position 3 of the P-Iris table is the entry added as (9, 3, "F6.8").
            trackExposPIris.Value = 3;
            rbWhiteBalAuto.Checked = true;
            // Manual gains start locked because auto white balance is selected on the line below
            // the reset gains.
            trackBlueGain.Enabled = trackRedGain.Enabled = false;
            trackBlueGain.Value = trackRedGain.Value = 0;
            rbExposAuto.Checked = true;
            checkBoxBLC.Checked = false;

            // The check matters during Load: SetDefaults runs before the 2DNR and ICR items are
            // added, and setting SelectedIndex 0 on an empty combo box throws. Once items exist,
            // the user has a selection and index 0 (Off for 2DNR, Auto for ICR) is applied.
            if (cbFunction2DNR.SelectedIndex != -1)
                cbFunction2DNR.SelectedIndex = 0;

            if (cbFunctionICR.SelectedIndex != -1) cbFunctionICR.SelectedIndex = 0;
        }

        /// <summary>
        /// Restores defaults and then re-applies the exposure slider enabling for the newly
        /// selected auto mode. Setting Checked in code does not raise the Click event that normally
        /// drives rbExposuse_CheckedChanged.
        /// </summary>
        private void btDefaultVideoSettings_Click(object sender, EventArgs e)
        {
            // Without options, Load never built the mapping tables, so SetDefaults would fail on
            // their Count.
            if (options != null)
            {
                SetDefaults();
                // Passes along the button's own sender and arguments; the handler only reads the
                // radio buttons' Checked state, so the sender does not matter.
                rbExposuse_CheckedChanged(sender, e);
            }
        }

        /// <summary>
        /// Wired to the Click event of all five exposure radio buttons despite its name. It enables
        /// only the sliders that the checked mode uses. The max-gain slider is enabled in every
        /// mode except manual, and btOk_Click saves MaxShutterGain only while that slider is
        /// enabled.
        /// </summary>
        private void rbExposuse_CheckedChanged(object sender, EventArgs e)
        {
            // The branches are checked in a fixed order, and only one of the grouped radio buttons
            // can be checked at a time, so exactly one branch applies.
            if (rbExposAuto.Checked)
            {
                trackExposAutoMaxShutGain.Enabled = true;
                trackExposShutPriority.Enabled = trackExposIrisPriority.Enabled = trackExposManualShut.Enabled = trackExposManualIris.Enabled = trackExposManualGain.Enabled = trackExposPIris.Enabled = false;
            }
            else if (rbExposShutPriority.Checked)
            {
                trackExposShutPriority.Enabled = trackExposAutoMaxShutGain.Enabled = true;
                trackExposIrisPriority.Enabled = trackExposManualShut.Enabled = trackExposManualIris.Enabled = trackExposManualGain.Enabled = trackExposPIris.Enabled = false;
            }
            else if (rbExposPIris.Checked)
            {
                trackExposPIris.Enabled = trackExposAutoMaxShutGain.Enabled = true;
                trackExposShutPriority.Enabled = trackExposManualShut.Enabled = trackExposManualIris.Enabled = trackExposManualGain.Enabled = trackExposIrisPriority.Enabled = false;
            }
            else if (rbExposIrisPriority.Checked)
            {
                trackExposIrisPriority.Enabled = trackExposAutoMaxShutGain.Enabled = true;
                trackExposShutPriority.Enabled = trackExposManualShut.Enabled = trackExposManualIris.Enabled = trackExposManualGain.Enabled = trackExposPIris.Enabled = false;
            }
            else if (rbExposManual.Checked)
            {
                // Manual mode uses fixed shutter, iris and gain values, so the max-gain limit is
                // disabled together with the priority and P-Iris sliders.
                trackExposManualShut.Enabled = trackExposManualIris.Enabled = trackExposManualGain.Enabled = true;
                trackExposAutoMaxShutGain.Enabled = trackExposShutPriority.Enabled = trackExposIrisPriority.Enabled = trackExposPIris.Enabled = false;
            }
            else
                trackExposAutoMaxShutGain.Enabled = trackExposShutPriority.Enabled = trackExposIrisPriority.Enabled = trackExposManualShut.Enabled = trackExposManualIris.Enabled = trackExposManualGain.Enabled = trackExposPIris.Enabled = false;
        }

        /// <summary>
        /// Wired to the Click of the auto, ATW and manual white balance buttons. Indoor and outdoor
        /// are not wired, so clicking them leaves the gain sliders as they were.
        /// </summary>
        private void rbWhiteBalans_Click(object sender, EventArgs e)
        {
            // btOk_Click also checks these Enabled flags before saving gains, so the lock here
            // decides whether the gains are written.
            trackBlueGain.Enabled = trackRedGain.Enabled = rbWhiteBalManual.Checked;
        }

        /// <summary>
        /// Fires on every Value change, including changes made in code by Load and SetDefaults. It
        /// turns the slider position into a label through the iris table.
        /// </summary>
        private void trackExposIrisPriority_ValueChanged(object sender, EventArgs e)
        {
            try
            {
                // The iris table also feeds the manual iris slider, so both labels show the same
                // label for the same position.
                lblExposIrisPriority.Text = this.irisMappingTable.GetRepresentation(this.trackExposIrisPriority.Value);
            }
            catch 
            {
                // Any failure of the lookup, such as a table that is still null or a position with
                // no entry, shows "??" instead of throwing out of the event.
                lblExposIrisPriority.Text = "??";
            }
        }

        private void trackExposPIris_ValueChanged(object sender, EventArgs e)
        {
            try
            {
                lblExposPIris.Text = this.pIrisMappingTable.GetRepresentation(this.trackExposPIris.Value);
            }
            catch
            {
                lblExposPIris.Text = "??";
            }
        }

        private void trackExposShutPriority_ValueChanged(object sender, EventArgs e)
        {
            try
            {
                // Reads the value from sender, so this handler only works when attached to the
                // shutter priority TrackBar.
                lblExposShutPriority.Text = shutterMappingTable.GetRepresentation(((TrackBar)sender).Value);
            }
            catch
            {
                lblExposShutPriority.Text = "??";
            }
        }

        private void trackExposAutoMaxShutGain_ValueChanged(object sender, EventArgs e)
        {
            try
            {
                // For example, position 20 shows "57dB" and position 1 shows "off".
                lblExposAutoMaxShutGain.Text = autoMaxShutGainMappingTable.GetRepresentation(((TrackBar)sender).Value);
            }
            catch
            {
                lblExposAutoMaxShutGain.Text = "??";
            }
        }

        private void trackExposManualShut_ValueChanged(object sender, EventArgs e)
        {
            try
            {
                // Uses the manual shutter table, which can hold 17 or 22 entries depending on the
                // model checks in Load.
                lblExposManualShut.Text = manualShutterMappingTable.GetRepresentation(((TrackBar)sender).Value);
            }
            catch
            {
                lblExposManualShut.Text = "??";
            }
        }

        private void trackExposManualIris_ValueChanged(object sender, EventArgs e)
        {
            try
            {
                // Manual iris shares the iris table with the iris priority slider, so both sliders
                // show the same labels for the same positions.
                lblExposManualIris.Text = irisMappingTable.GetRepresentation(((TrackBar)sender).Value);
            }
            catch
            {
                lblExposManualIris.Text = "??";
            }
        }

        private void trackExposManualGain_ValueChanged(object sender, EventArgs e)
        {
            try
            {
                // Manual gain has no mapping table: the label shows the raw position, and
                // btOk_Click saves that position unchanged as ManualPresetAGCGain.
                lblExposManualGain.Text = ((TrackBar)sender).Value.ToString();
            }
            catch
            {
                lblExposManualGain.Text = "??";
            }
        }

        private void trackWhiteBalManual_ValueChanged(object sender, EventArgs e)
        {
            try
            {
                // Attached to the red gain slider; the red and blue gains are shown and saved as
                // raw slider values.
                lbRGainVal.Text = ((TrackBar)sender).Value.ToString();
            }
            catch
            {
                lbRGainVal.Text = "??";
            }
        }

        private void trackBlueGain_ValueChanged(object sender, EventArgs e)
        {
            try
            {
                // Blue gain counterpart of the red handler; the value is cast to byte when saved.
                lbBGainVal.Text = ((TrackBar)sender).Value.ToString();
            }
            catch
            {
                lbBGainVal.Text = "??";
            }
        }

        /// <summary>
        /// Disposes the container's components along with the form.
        /// </summary>
        protected override void Dispose(bool disposing)
        {
            if (disposing && (components != null))
            {
                components.Dispose();
            }
            base.Dispose(disposing);
        }

        /// <summary>
        /// Builds the three tabs, the exposure and white balance panels and the buttons, applying
        /// localised text and layout from the form's resources. The slider ranges set here are
        /// placeholders: Load replaces each mapped slider's Maximum with its table's Count.
        /// Exposure radio buttons are wired through Click, not CheckedChanged. btOk is the
        /// AcceptButton, and btCancel both is the CancelButton and carries DialogResult.Cancel, so
        /// Escape or Cancel closes the dialog without touching options.
        /// </summary>
        private void InitializeComponent()
        {
            System.ComponentModel.ComponentResourceManager resources = new System.ComponentModel.ComponentResourceManager(typeof(VideoSetForm_bw20120628NSA_BD133));
            this.btDefaultVideoSettings = new System.Windows.Forms.Button();
            this.btOk = new System.Windows.Forms.Button();
            this.btCancel = new System.Windows.Forms.Button();
            this.tcVideoSettings = new System.Windows.Forms.TabControl();
            this.tpBaseVideo = new System.Windows.Forms.TabPage();
            this.tpAdvanced = new System.Windows.Forms.TabPage();
            this.checkBoxBLC = new System.Windows.Forms.CheckBox();
            this.lbBLC = new System.Windows.Forms.Label();
            this.cbFunction2DNR = new System.Windows.Forms.ComboBox();
            this.label10 = new System.Windows.Forms.Label();
            this.cbFunctionWDR = new System.Windows.Forms.ComboBox();
            this.label9 = new System.Windows.Forms.Label();
            this.cbFunctionICR = new System.Windows.Forms.ComboBox();
            this.label7 = new System.Windows.Forms.Label();
            this.panel3 = new System.Windows.Forms.Panel();
            this.rbWhiteBalOutdoor = new System.Windows.Forms.RadioButton();
            this.rbWhiteBalIndoor = new System.Windows.Forms.RadioButton();
            this.lbWbRed = new System.Windows.Forms.Label();
            this.lbBGainVal = new System.Windows.Forms.Label();
            this.trackBlueGain = new System.Windows.Forms.TrackBar();
            this.lbWbBlue = new System.Windows.Forms.Label();
            this.rbWhiteBalATW = new System.Windows.Forms.RadioButton();
            this.lbRGainVal = new System.Windows.Forms.Label();
            this.trackRedGain = new System.Windows.Forms.TrackBar();
            this.rbWhiteBalManual = new System.Windows.Forms.RadioButton();
            this.rbWhiteBalAuto = new System.Windows.Forms.RadioButton();
            this.panel4 = new System.Windows.Forms.Panel();
            this.lblExposPIris = new System.Windows.Forms.Label();
            this.trackExposPIris = new System.Windows.Forms.TrackBar();
            this.rbExposPIris = new System.Windows.Forms.RadioButton();
            this.label13 = new System.Windows.Forms.Label();
            this.label4 = new System.Windows.Forms.Label();
            this.label5 = new System.Windows.Forms.Label();
            this.lblExposManualGain = new System.Windows.Forms.Label();
            this.trackExposManualGain = new System.Windows.Forms.TrackBar();
            this.lblExposManualIris = new System.Windows.Forms.Label();
            this.trackExposManualIris = new System.Windows.Forms.TrackBar();
            this.lblExposAutoMaxShutGain = new System.Windows.Forms.Label();
            this.trackExposAutoMaxShutGain = new System.Windows.Forms.TrackBar();
            this.label12 = new System.Windows.Forms.Label();
            this.lblExposIrisPriority = new System.Windows.Forms.Label();
            this.trackExposIrisPriority = new System.Windows.Forms.TrackBar();
            this.rbExposAuto = new System.Windows.Forms.RadioButton();
            this.lblExposManualShut = new System.Windows.Forms.Label();
            this.lblExposShutPriority = new System.Windows.Forms.Label();
            this.trackExposManualShut = new System.Windows.Forms.TrackBar();
            this.trackExposShutPriority = new System.Windows.Forms.TrackBar();
            this.rbExposManual = new System.Windows.Forms.RadioButton();
            this.rbExposShutPriority = new System.Windows.Forms.RadioButton();
            this.rbExposIrisPriority = new System.Windows.Forms.RadioButton();
            this.label8 = new System.Windows.Forms.Label();
            this.label6 = new System.Windows.Forms.Label();
            this.tpWasher = new System.Windows.Forms.TabPage();
            this.tcVideoSettings.SuspendLayout();
            this.tpAdvanced.SuspendLayout();
            this.panel3.SuspendLayout();
            ((System.ComponentModel.ISupportInitialize)(this.trackBlueGain)).BeginInit();
            ((System.ComponentModel.ISupportInitialize)(this.trackRedGain)).BeginInit();
            this.panel4.SuspendLayout();
            ((System.ComponentModel.ISupportInitialize)(this.trackExposPIris)).BeginInit();
            ((System.ComponentModel.ISupportInitialize)(this.trackExposManualGain)).BeginInit();
            ((System.ComponentModel.ISupportInitialize)(this.trackExposManualIris)).BeginInit();
            ((System.ComponentModel.ISupportInitialize)(this.trackExposAutoMaxShutGain)).BeginInit();
            ((System.ComponentModel.ISupportInitialize)(this.trackExposIrisPriority)).BeginInit();
            ((System.ComponentModel.ISupportInitialize)(this.trackExposManualShut)).BeginInit();
            ((System.ComponentModel.ISupportInitialize)(this.trackExposShutPriority)).BeginInit();
            this.SuspendLayout();
            // 
            // btDefaultVideoSettings
            // 
            resources.ApplyResources(this.btDefaultVideoSettings, "btDefaultVideoSettings");
            this.btDefaultVideoSettings.Name = "btDefaultVideoSettings";
            this.btDefaultVideoSettings.UseVisualStyleBackColor = true;
            this.btDefaultVideoSettings.Click += new System.EventHandler(this.btDefaultVideoSettings_Click);
            // 
            // btOk
            // 
            resources.ApplyResources(this.btOk, "btOk");
            this.btOk.Name = "btOk";
            this.btOk.UseVisualStyleBackColor = true;
            this.btOk.Click += new System.EventHandler(this.btOk_Click);
            // 
            // btCancel
            // 
            resources.ApplyResources(this.btCancel, "btCancel");
            this.btCancel.DialogResult = System.Windows.Forms.DialogResult.Cancel;
            this.btCancel.Name = "btCancel";
            this.btCancel.UseVisualStyleBackColor = true;
            // 
            // tcVideoSettings
            // 
            resources.ApplyResources(this.tcVideoSettings, "tcVideoSettings");
            this.tcVideoSettings.Controls.Add(this.tpBaseVideo);
            this.tcVideoSettings.Controls.Add(this.tpAdvanced);
            this.tcVideoSettings.Controls.Add(this.tpWasher);
            this.tcVideoSettings.Name = "tcVideoSettings";
            this.tcVideoSettings.SelectedIndex = 0;
            // 
            // tpBaseVideo
            // 
            resources.ApplyResources(this.tpBaseVideo, "tpBaseVideo");
            this.tpBaseVideo.BackColor = System.Drawing.SystemColors.Control;
            this.tpBaseVideo.Name = "tpBaseVideo";
            // 
            // tpAdvanced
            // 
            resources.ApplyResources(this.tpAdvanced, "tpAdvanced");
            this.tpAdvanced.BackColor = System.Drawing.SystemColors.Control;
            this.tpAdvanced.Controls.Add(this.checkBoxBLC);
            this.tpAdvanced.Controls.Add(this.lbBLC);
            this.tpAdvanced.Controls.Add(this.cbFunction2DNR);
            this.tpAdvanced.Controls.Add(this.label10);
            this.tpAdvanced.Controls.Add(this.cbFunctionWDR);
            this.tpAdvanced.Controls.Add(this.label9);
            this.tpAdvanced.Controls.Add(this.cbFunctionICR);
            this.tpAdvanced.Controls.Add(this.label7);
            this.tpAdvanced.Controls.Add(this.panel3);
            this.tpAdvanced.Controls.Add(this.panel4);
            this.tpAdvanced.Controls.Add(this.label8);
            this.tpAdvanced.Controls.Add(this.label6);
            this.tpAdvanced.Name = "tpAdvanced";
            // 
            // checkBoxBLC
            // 
            resources.ApplyResources(this.checkBoxBLC, "checkBoxBLC");
            this.checkBoxBLC.Name = "checkBoxBLC";
            this.checkBoxBLC.UseVisualStyleBackColor = true;
            // 
            // lbBLC
            // 
            resources.ApplyResources(this.lbBLC, "lbBLC");
            this.lbBLC.Name = "lbBLC";
            // 
            // cbFunction2DNR
            // 
            resources.ApplyResources(this.cbFunction2DNR, "cbFunction2DNR");
            this.cbFunction2DNR.DropDownStyle = System.Windows.Forms.ComboBoxStyle.DropDownList;
            this.cbFunction2DNR.FormattingEnabled = true;
            this.cbFunction2DNR.Name = "cbFunction2DNR";
            // 
            // label10
            // 
            resources.ApplyResources(this.label10, "label10");
            this.label10.Name = "label10";
            // 
            // cbFunctionWDR
            // 
            resources.ApplyResources(this.cbFunctionWDR, "cbFunctionWDR");
            this.cbFunctionWDR.DropDownStyle = System.Windows.Forms.ComboBoxStyle.DropDownList;
            this.cbFunctionWDR.FormattingEnabled = true;
            this.cbFunctionWDR.Name = "cbFunctionWDR";
            // 
            // label9
            // 
            resources.ApplyResources(this.label9, "label9");
            this.label9.Name = "label9";
            // 
            // cbFunctionICR
            // 
            resources.ApplyResources(this.cbFunctionICR, "cbFunctionICR");
            this.cbFunctionICR.DropDownStyle = System.Windows.Forms.ComboBoxStyle.DropDownList;
            this.cbFunctionICR.FormattingEnabled = true;
            this.cbFunctionICR.Name = "cbFunctionICR";
            // 
            // label7
            // 
            resources.ApplyResources(this.label7, "label7");
            this.label7.Name = "label7";
            // 
            // panel3
            // 
            resources.ApplyResources(this.panel3, "panel3");
            this.panel3.Controls.Add(this.rbWhiteBalOutdoor);
            this.panel3.Controls.Add(this.rbWhiteBalIndoor);
            this.panel3.Controls.Add(this.lbWbRed);
            this.panel3.Controls.Add(this.lbBGainVal);
            this.panel3.Controls.Add(this.trackBlueGain);
            this.panel3.Controls.Add(this.lbWbBlue);
            this.panel3.Controls.Add(this.rbWhiteBalATW);
            this.panel3.Controls.Add(this.lbRGainVal);
            this.panel3.Controls.Add(this.trackRedGain);
            this.panel3.Controls.Add(this.rbWhiteBalManual);
            this.panel3.Controls.Add(this.rbWhiteBalAuto);
            this.panel3.Name = "panel3";
            // 
            // rbWhiteBalOutdoor
            // 
            resources.ApplyResources(this.rbWhiteBalOutdoor, "rbWhiteBalOutdoor");
            this.rbWhiteBalOutdoor.Name = "rbWhiteBalOutdoor";
            this.rbWhiteBalOutdoor.TabStop = true;
            this.rbWhiteBalOutdoor.UseVisualStyleBackColor = true;
            // 
            // rbWhiteBalIndoor
            // 
            resources.ApplyResources(this.rbWhiteBalIndoor, "rbWhiteBalIndoor");
            this.rbWhiteBalIndoor.Name = "rbWhiteBalIndoor";
            this.rbWhiteBalIndoor.TabStop = true;
            this.rbWhiteBalIndoor.UseVisualStyleBackColor = true;
            // 
            // lbWbRed
            // 
            resources.ApplyResources(this.lbWbRed, "lbWbRed");
            this.lbWbRed.Name = "lbWbRed";
            // 
            // lbBGainVal
            // 
            resources.ApplyResources(this.lbBGainVal, "lbBGainVal");
            this.lbBGainVal.Name = "lbBGainVal";
            // 
            // trackBlueGain
            // 
            resources.ApplyResources(this.trackBlueGain, "trackBlueGain");
            this.trackBlueGain.LargeChange = 10;
            this.trackBlueGain.Maximum = 127;
            this.trackBlueGain.Name = "trackBlueGain";
            this.trackBlueGain.TabStop = false;
            this.trackBlueGain.TickStyle = System.Windows.Forms.TickStyle.TopLeft;
            this.trackBlueGain.ValueChanged += new System.EventHandler(this.trackBlueGain_ValueChanged);
            // 
            // lbWbBlue
            // 
            resources.ApplyResources(this.lbWbBlue, "lbWbBlue");
            this.lbWbBlue.Name = "lbWbBlue";
            // 
            // rbWhiteBalATW
            // 
            resources.ApplyResources(this.rbWhiteBalATW, "rbWhiteBalATW");
            this.rbWhiteBalATW.Name = "rbWhiteBalATW";
            this.rbWhiteBalATW.TabStop = true;
            this.rbWhiteBalATW.UseVisualStyleBackColor = true;
            this.rbWhiteBalATW.Click += new System.EventHandler(this.rbWhiteBalans_Click);
            // 
            // lbRGainVal
            // 
            resources.ApplyResources(this.lbRGainVal, "lbRGainVal");
            this.lbRGainVal.Name = "lbRGainVal";
            // 
            // trackRedGain
            // 
            resources.ApplyResources(this.trackRedGain, "trackRedGain");
            this.trackRedGain.BackColor = System.Drawing.SystemColors.Control;
            this.trackRedGain.LargeChange = 10;
            this.trackRedGain.Maximum = 127;
            this.trackRedGain.Name = "trackRedGain";
            this.trackRedGain.TabStop = false;
            this.trackRedGain.TickStyle = System.Windows.Forms.TickStyle.TopLeft;
            this.trackRedGain.Value = 1;
            this.trackRedGain.ValueChanged += new System.EventHandler(this.trackWhiteBalManual_ValueChanged);
            // 
            // rbWhiteBalManual
            // 
            resources.ApplyResources(this.rbWhiteBalManual, "rbWhiteBalManual");
            this.rbWhiteBalManual.Name = "rbWhiteBalManual";
            this.rbWhiteBalManual.TabStop = true;
            this.rbWhiteBalManual.UseVisualStyleBackColor = true;
            this.rbWhiteBalManual.Click += new System.EventHandler(this.rbWhiteBalans_Click);
            // 
            // rbWhiteBalAuto
            // 
            resources.ApplyResources(this.rbWhiteBalAuto, "rbWhiteBalAuto");
            this.rbWhiteBalAuto.Name = "rbWhiteBalAuto";
            this.rbWhiteBalAuto.TabStop = true;
            this.rbWhiteBalAuto.UseVisualStyleBackColor = true;
            this.rbWhiteBalAuto.Click += new System.EventHandler(this.rbWhiteBalans_Click);
            // 
            // panel4
            // 
            resources.ApplyResources(this.panel4, "panel4");
            this.panel4.Controls.Add(this.lblExposPIris);
            this.panel4.Controls.Add(this.trackExposPIris);
            this.panel4.Controls.Add(this.rbExposPIris);
            this.panel4.Controls.Add(this.label13);
            this.panel4.Controls.Add(this.label4);
            this.panel4.Controls.Add(this.label5);
            this.panel4.Controls.Add(this.lblExposManualGain);
            this.panel4.Controls.Add(this.trackExposManualGain);
            this.panel4.Controls.Add(this.lblExposManualIris);
            this.panel4.Controls.Add(this.trackExposManualIris);
            this.panel4.Controls.Add(this.lblExposAutoMaxShutGain);
            this.panel4.Controls.Add(this.trackExposAutoMaxShutGain);
            this.panel4.Controls.Add(this.label12);
            this.panel4.Controls.Add(this.lblExposIrisPriority);
            this.panel4.Controls.Add(this.trackExposIrisPriority);
            this.panel4.Controls.Add(this.rbExposAuto);
            this.panel4.Controls.Add(this.lblExposManualShut);
            this.panel4.Controls.Add(this.lblExposShutPriority);
            this.panel4.Controls.Add(this.trackExposManualShut);
            this.panel4.Controls.Add(this.trackExposShutPriority);
            this.panel4.Controls.Add(this.rbExposManual);
            this.panel4.Controls.Add(this.rbExposShutPriority);
            this.panel4.Controls.Add(this.rbExposIrisPriority);
            this.panel4.Name = "panel4";
            // 
            // lblExposPIris
            // 
            resources.ApplyResources(this.lblExposPIris, "lblExposPIris");
            this.lblExposPIris.Name = "lblExposPIris";
            // 
            // trackExposPIris
            // 
            resources.ApplyResources(this.trackExposPIris, "trackExposPIris");
            this.trackExposPIris.BackColor = System.Drawing.SystemColors.Control;
            this.trackExposPIris.LargeChange = 1;
            this.trackExposPIris.Maximum = 15;
            this.trackExposPIris.Minimum = 1;
            this.trackExposPIris.Name = "trackExposPIris";
            this.trackExposPIris.TabStop = false;
            this.trackExposPIris.TickStyle = System.Windows.Forms.TickStyle.TopLeft;
            this.trackExposPIris.Value = 1;
            this.trackExposPIris.ValueChanged += new System.EventHandler(this.trackExposPIris_ValueChanged);
            // 
            // rbExposPIris
            // 
            resources.ApplyResources(this.rbExposPIris, "rbExposPIris");
            this.rbExposPIris.Name = "rbExposPIris";
            this.rbExposPIris.TabStop = true;
            this.rbExposPIris.UseVisualStyleBackColor = true;
            this.rbExposPIris.Click += new System.EventHandler(this.rbExposuse_CheckedChanged);
            // 
            // label13
            // 
            resources.ApplyResources(this.label13, "label13");
            this.label13.Name = "label13";
            // 
            // label4
            // 
            resources.ApplyResources(this.label4, "label4");
            this.label4.Name = "label4";
            // 
            // label5
            // 
            resources.ApplyResources(this.label5, "label5");
            this.label5.Name = "label5";
            // 
            // lblExposManualGain
            // 
            resources.ApplyResources(this.lblExposManualGain, "lblExposManualGain");
            this.lblExposManualGain.Name = "lblExposManualGain";
            // 
            // trackExposManualGain
            // 
            resources.ApplyResources(this.trackExposManualGain, "trackExposManualGain");
            this.trackExposManualGain.BackColor = System.Drawing.SystemColors.Control;
            this.trackExposManualGain.LargeChange = 1;
            this.trackExposManualGain.Maximum = 15;
            this.trackExposManualGain.Minimum = 1;
            this.trackExposManualGain.Name = "trackExposManualGain";
            this.trackExposManualGain.TabStop = false;
            this.trackExposManualGain.TickStyle = System.Windows.Forms.TickStyle.TopLeft;
            this.trackExposManualGain.Value = 1;
            this.trackExposManualGain.ValueChanged += new System.EventHandler(this.trackExposManualGain_ValueChanged);
            // 
            // lblExposManualIris
            // 
            resources.ApplyResources(this.lblExposManualIris, "lblExposManualIris");
            this.lblExposManualIris.Name = "lblExposManualIris";
            // 
            // trackExposManualIris
            // 
            resources.ApplyResources(this.trackExposManualIris, "trackExposManualIris");
            this.trackExposManualIris.BackColor = System.Drawing.SystemColors.Control;
            this.trackExposManualIris.LargeChange = 1;
            this.trackExposManualIris.Maximum = 16;
            this.trackExposManualIris.Minimum = 1;
            this.trackExposManualIris.Name = "trackExposManualIris";
            this.trackExposManualIris.TabStop = false;
            this.trackExposManualIris.TickStyle = System.Windows.Forms.TickStyle.TopLeft;
            this.trackExposManualIris.Value = 1;
            this.trackExposManualIris.ValueChanged += new System.EventHandler(this.trackExposManualIris_ValueChanged);
            // 
            // lblExposAutoMaxShutGain
            // 
            resources.ApplyResources(this.lblExposAutoMaxShutGain, "lblExposAutoMaxShutGain");
            this.lblExposAutoMaxShutGain.Name = "lblExposAutoMaxShutGain";
            // 
            // trackExposAutoMaxShutGain
            // 
            resources.ApplyResources(this.trackExposAutoMaxShutGain, "trackExposAutoMaxShutGain");
            this.trackExposAutoMaxShutGain.BackColor = System.Drawing.SystemColors.Control;
            this.trackExposAutoMaxShutGain.LargeChange = 1;
            this.trackExposAutoMaxShutGain.Maximum = 16;
            this.trackExposAutoMaxShutGain.Minimum = 1;
            this.trackExposAutoMaxShutGain.Name = "trackExposAutoMaxShutGain";
            this.trackExposAutoMaxShutGain.TabStop = false;
            this.trackExposAutoMaxShutGain.TickStyle = System.Windows.Forms.TickStyle.TopLeft;
            this.trackExposAutoMaxShutGain.Value = 1;
            this.trackExposAutoMaxShutGain.ValueChanged += new System.EventHandler(this.trackExposAutoMaxShutGain_ValueChanged);
            // 
            // label12
            // 
            resources.ApplyResources(this.label12, "label12");
            this.label12.Name = "label12";
            // 
            // lblExposIrisPriority
            // 
            resources.ApplyResources(this.lblExposIrisPriority, "lblExposIrisPriority");
            this.lblExposIrisPriority.Name = "lblExposIrisPriority";
            // 
            // trackExposIrisPriority
            // 
            resources.ApplyResources(this.trackExposIrisPriority, "trackExposIrisPriority");
            this.trackExposIrisPriority.BackColor = System.Drawing.SystemColors.Control;
            this.trackExposIrisPriority.LargeChange = 1;
            this.trackExposIrisPriority.Maximum = 6;
            this.trackExposIrisPriority.Minimum = 1;
            this.trackExposIrisPriority.Name = "trackExposIrisPriority";
            this.trackExposIrisPriority.TabStop = false;
            this.trackExposIrisPriority.TickStyle = System.Windows.Forms.TickStyle.TopLeft;
            this.trackExposIrisPriority.Value = 1;
            this.trackExposIrisPriority.ValueChanged += new System.EventHandler(this.trackExposIrisPriority_ValueChanged);
            // 
            // rbExposAuto
            // 
            resources.ApplyResources(this.rbExposAuto, "rbExposAuto");
            this.rbExposAuto.Name = "rbExposAuto";
            this.rbExposAuto.TabStop = true;
            this.rbExposAuto.UseVisualStyleBackColor = true;
            this.rbExposAuto.Click += new System.EventHandler(this.rbExposuse_CheckedChanged);
            // 
            // lblExposManualShut
            // 
            resources.ApplyResources(this.lblExposManualShut, "lblExposManualShut");
            this.lblExposManualShut.Name = "lblExposManualShut";
            // 
            // lblExposShutPriority
            // 
            resources.ApplyResources(this.lblExposShutPriority, "lblExposShutPriority");
            this.lblExposShutPriority.Name = "lblExposShutPriority";
            // 
            // trackExposManualShut
            // 
            resources.ApplyResources(this.trackExposManualShut, "trackExposManualShut");
            this.trackExposManualShut.BackColor = System.Drawing.SystemColors.Control;
            this.trackExposManualShut.LargeChange = 1;
            this.trackExposManualShut.Maximum = 16;
            this.trackExposManualShut.Minimum = 1;
            this.trackExposManualShut.Name = "trackExposManualShut";
            this.trackExposManualShut.TabStop = false;
            this.trackExposManualShut.TickStyle = System.Windows.Forms.TickStyle.TopLeft;
            this.trackExposManualShut.Value = 1;
            this.trackExposManualShut.ValueChanged += new System.EventHandler(this.trackExposManualShut_ValueChanged);
            // 
            // trackExposShutPriority
            // 
            resources.ApplyResources(this.trackExposShutPriority, "trackExposShutPriority");
            this.trackExposShutPriority.BackColor = System.Drawing.SystemColors.Control;
            this.trackExposShutPriority.LargeChange = 1;
            this.trackExposShutPriority.Maximum = 15;
            this.trackExposShutPriority.Minimum = 1;
            this.trackExposShutPriority.Name = "trackExposShutPriority";
            this.trackExposShutPriority.TabStop = false;
            this.trackExposShutPriority.TickStyle = System.Windows.Forms.TickStyle.TopLeft;
            this.trackExposShutPriority.Value = 1;
            this.trackExposShutPriority.ValueChanged += new System.EventHandler(this.trackExposShutPriority_ValueChanged);
            // 
            // rbExposManual
            // 
            resources.ApplyResources(this.rbExposManual, "rbExposManual");
            this.rbExposManual.Name = "rbExposManual";
            this.rbExposManual.TabStop = true;
            this.rbExposManual.UseVisualStyleBackColor = true;
            this.rbExposManual.Click += new System.EventHandler(this.rbExposuse_CheckedChanged);
            // 
            // rbExposShutPriority
            // 
            resources.ApplyResources(this.rbExposShutPriority, "rbExposShutPriority");
            this.rbExposShutPriority.Name = "rbExposShutPriority";
            this.rbExposShutPriority.TabStop = true;
            this.rbExposShutPriority.UseVisualStyleBackColor = true;
            this.rbExposShutPriority.Click += new System.EventHandler(this.rbExposuse_CheckedChanged);
            // 
            // rbExposIrisPriority
            // 
            resources.ApplyResources(this.rbExposIrisPriority, "rbExposIrisPriority");
            this.rbExposIrisPriority.Name = "rbExposIrisPriority";
            this.rbExposIrisPriority.TabStop = true;
            this.rbExposIrisPriority.UseVisualStyleBackColor = true;
            this.rbExposIrisPriority.Click += new System.EventHandler(this.rbExposuse_CheckedChanged);
            // 
            // label8
            // 
            resources.ApplyResources(this.label8, "label8");
            this.label8.Name = "label8";
            // 
            // label6
            // 
            resources.ApplyResources(this.label6, "label6");
            this.label6.Name = "label6";
            // 
            // tpWasher
            // 
            resources.ApplyResources(this.tpWasher, "tpWasher");
            this.tpWasher.Name = "tpWasher";
            this.tpWasher.UseVisualStyleBackColor = true;
            //
            // VideoSetForm_bw20120628NSA_BD133
            // 
            this.AcceptButton = this.btOk;
            resources.ApplyResources(this, "$this");
            this.AutoScaleMode = System.Windows.Forms.AutoScaleMode.Font;
            this.CancelButton = this.btCancel;
            this.Controls.Add(this.tcVideoSettings);
            this.Controls.Add(this.btCancel);
            this.Controls.Add(this.btOk);
            this.Controls.Add(this.btDefaultVideoSettings);
            this.FormBorderStyle = System.Windows.Forms.FormBorderStyle.Fixed3D;
            this.MaximizeBox = false;
            this.MinimizeBox = false;
            this.Name = "VideoSetForm_bw20120628NSA_BD133";
            this.Load += new System.EventHandler(this.VideoSetForm_Load);
            this.tcVideoSettings.ResumeLayout(false);
            this.tpAdvanced.ResumeLayout(false);
            this.tpAdvanced.PerformLayout();
            this.panel3.ResumeLayout(false);
            this.panel3.PerformLayout();
            ((System.ComponentModel.ISupportInitialize)(this.trackBlueGain)).EndInit();
            ((System.ComponentModel.ISupportInitialize)(this.trackRedGain)).EndInit();
            this.panel4.ResumeLayout(false);
            this.panel4.PerformLayout();
            ((System.ComponentModel.ISupportInitialize)(this.trackExposPIris)).EndInit();
            ((System.ComponentModel.ISupportInitialize)(this.trackExposManualGain)).EndInit();
            ((System.ComponentModel.ISupportInitialize)(this.trackExposManualIris)).EndInit();
            ((System.ComponentModel.ISupportInitialize)(this.trackExposAutoMaxShutGain)).EndInit();
            ((System.ComponentModel.ISupportInitialize)(this.trackExposIrisPriority)).EndInit();
            ((System.ComponentModel.ISupportInitialize)(this.trackExposManualShut)).EndInit();
            ((System.ComponentModel.ISupportInitialize)(this.trackExposShutPriority)).EndInit();
            this.ResumeLayout(false);

        }

        /// <summary>
        /// Used on its own, this leaves options and camera null, so Load skips all population.
        /// </summary>
        public VideoSetForm_bw20120628NSA_BD133()
        {
            this.InitializeComponent();
            Icon = OEMResources.Items.FormIcon;
        }

        /// <summary>
        /// The camera argument must be a Camera instance, because the casts below throw
        /// InvalidCastException otherwise. The washer and base settings controls are created here,
        /// before Load, so they are on their tabs when the form first shows.
        /// </summary>
        public VideoSetForm_bw20120628NSA_BD133(BDSeriesVideoOptions options, Peldatro.Camera.IAMCamera camera, WasherConfiguration WasherConfiguration, Peldatro.Camera.WasherConfigurationOptions WasherConfigurationOptions, ICollection<PresetDescription> PresetNameList)
            : this()
        {
            Icon = OEMResources.Items.FormIcon;
            // The washer editor gets the washer configuration, its options and the preset list,
            // and fills the washer tab.
            this.washerOptionsGUI = new WasherOptionsGUI(WasherConfiguration, WasherConfigurationOptions, PresetNameList);
            tpWasher.Controls.Add(this.washerOptionsGUI);
            this.washerOptionsGUI.Dock = DockStyle.Fill;
            this.options = options;
            // The second cast in the check below repeats this one on the same argument.
            this.camera = (Camera)camera;
            // For models that pass this check, both white balance gain sliders run 0 to 255
            // instead of 0 to 127; btOk_Click's byte cast holds values in either range.
            if(((Camera)camera).CamModel.ContainsIn(Camera.B89x32xx))
            {
                this.trackBlueGain.Minimum = 0;
                this.trackBlueGain.Maximum = 255;
                this.trackRedGain.Minimum = 0;
                this.trackRedGain.Maximum = 255;
            }
            // The control receives the same camera and options objects that this form edits.
            baseSettingsControl = new BaseSettingsControl(this.camera, this.options);
			baseSettingsControl.Location = new Point(8, 3);
            tcVideoSettings.TabPages[0].Controls.Add(baseSettingsControl);
        }

        /// <summary>
        /// Fills every control from options when the form first loads. It builds the mapping tables
        /// and sets each slider's Maximum, then applies defaults, then overwrites them with stored
        /// values. Each Maximum must be set before any Value assignment, because a TrackBar rejects
        /// values outside its range.
        /// </summary>
        private void VideoSetForm_Load(object sender, EventArgs e)
        {
            if (options != null)
            {
                isInitMode = true;
                // Loads camera information when the model string is empty, so the model
                // comparisons below have a value to test.
                if(string.IsNullOrEmpty(camera.CamModel))
                {
                    camera.FillCamInfo();
                }
              
                // Each Add passes a camera value, a slider position and a label. Positions run
                // from 1 to Count, which is why each slider's Maximum is set to the table's Count.
                autoMaxShutGainMappingTable = new MappingTable();
                autoMaxShutGainMappingTable.Add(0, 1, "off");
                autoMaxShutGainMappingTable.Add(1, 2, "3dB");
                autoMaxShutGainMappingTable.Add(2, 3, "6dB");
                autoMaxShutGainMappingTable.Add(3, 4, "9dB");
                autoMaxShutGainMappingTable.Add(4, 5, "12dB");
                autoMaxShutGainMappingTable.Add(5, 6, "15dB");
                autoMaxShutGainMappingTable.Add(6, 7, "18dB");
                autoMaxShutGainMappingTable.Add(7, 8, "21dB");
                autoMaxShutGainMappingTable.Add(8, 9, "24dB");
                autoMaxShutGainMappingTable.Add(9, 10, "27dB");
                autoMaxShutGainMappingTable.Add(10, 11, "30dB");
                autoMaxShutGainMappingTable.Add(11, 12, "33dB");
                autoMaxShutGainMappingTable.Add(12, 13, "36dB");
                autoMaxShutGainMappingTable.Add(13, 14, "39dB");
                autoMaxShutGainMappingTable.Add(14, 15, "42dB");
                autoMaxShutGainMappingTable.Add(15, 16, "45dB");
                autoMaxShutGainMappingTable.Add(16, 17, "48dB");
                autoMaxShutGainMappingTable.Add(17, 18, "51dB");
                autoMaxShutGainMappingTable.Add(18, 19, "54dB");
                autoMaxShutGainMappingTable.Add(19, 20, "57dB");

                // 20 entries, so the max-gain slider runs from 1 to 20.
                this.trackExposAutoMaxShutGain.Maximum = this.autoMaxShutGainMappingTable.Count;

                // P-Iris camera values fall as positions rise: position 1 is camera value 11
                // ("F4.8") and position 9 is value 3 ("F19").
                pIrisMappingTable = new MappingTable();
                pIrisMappingTable.Add(11, 1, "F4.8");
                pIrisMappingTable.Add(10, 2, "F5.6");
                pIrisMappingTable.Add(9, 3, "F6.8");
                pIrisMappingTable.Add(8, 4, "F8.0");
                pIrisMappingTable.Add(7, 5, "F9.6");
                pIrisMappingTable.Add(6, 6, "F11");
                pIrisMappingTable.Add(5, 7, "F14");
                pIrisMappingTable.Add(4, 8, "F16");
                pIrisMappingTable.Add(3, 9, "F19");

                // Nine entries, so the P-Iris slider runs from 1 to 9.
                this.trackExposPIris.Maximum = this.pIrisMappingTable.Count;

                // Camera values 21 down to 6 always map to positions 1 to 16. Camera value 5 is
                // added as position 17 only for models other than BD137P. The labels differ
                // between PAL and the other TV system.
                this.shutterMappingTable = new MappingTable();

                #region Shutter tables

                // Any TVSystem value other than PAL takes the else branch with the 1/60-based
                // labels.
                if (options.TVSystem == TVSystem.PAL)
                {
                    //1 - 1/10000
                    shutterMappingTable.Add(21, 1, "1/10000");
                    //2 - 1/6000
                    shutterMappingTable.Add(20, 2, "1/6000");
                    //3 - 1/3500
                    shutterMappingTable.Add(19, 3, "1/3500");
                    //4 - 1/2500
                    shutterMappingTable.Add(18, 4, "1/2500");
                    //5 - 1/1750
                    shutterMappingTable.Add(17, 5, "1/1750");
                    //6 - 1/1250
                    shutterMappingTable.Add(16, 6, "1/1250");
                    //7 - 1/1000
                    shutterMappingTable.Add(15, 7, "1/1000");
                    //8 - 1/600
                    shutterMappingTable.Add(14, 8, "1/600");
                    //9 - 1/425
                    shutterMappingTable.Add(13, 9, "1/425");
                    //10 - 1/300
                    shutterMappingTable.Add(12, 10, "1/300");
                    //11 - 1/215
                    shutterMappingTable.Add(11, 11, "1/215");
                    //12 - 1/150
                    shutterMappingTable.Add(10, 12, "1/150");
                    //13 - 1/120
                    shutterMappingTable.Add(9, 13, "1/120");
                    //14 - 1/100
                    shutterMappingTable.Add(8, 14, "1/100");
                    //15 - 1/75
                    shutterMappingTable.Add(7, 15, "1/75");
                    //16 - 1/50
                    shutterMappingTable.Add(6, 16, "1/50");
                    // BD137P does not get the 17th entry, so its shutter priority slider stops at
                    // position 16 ("1/50").
                    if(camera.CamModel != "BD137P")
                       shutterMappingTable.Add(5, 17, "1/25");


                    // For IsBD75onNSA cameras the table is rebuilt with the same 16 entries and
                    // never gets position 17, whatever the model.
                    if (camera.IsBD75onNSA)
                    {
                        this.shutterMappingTable = new MappingTable();

                        //1 - 1/10000
                        shutterMappingTable.Add(21, 1, "1/10000");
                        //2 - 1/6000
                        shutterMappingTable.Add(20, 2, "1/6000");
                        //3 - 1/3500
                        shutterMappingTable.Add(19, 3, "1/3500");
                        //4 - 1/2500
                        shutterMappingTable.Add(18, 4, "1/2500");
                        //5 - 1/1750
                        shutterMappingTable.Add(17, 5, "1/1750");
                        //6 - 1/1250
                        shutterMappingTable.Add(16, 6, "1/1250");
                        //7 - 1/1000
                        shutterMappingTable.Add(15, 7, "1/1000");
                        //8 - 1/600
                        shutterMappingTable.Add(14, 8, "1/600");
                        //9 - 1/425
                        shutterMappingTable.Add(13, 9, "1/425");
                        //10 - 1/300
                        shutterMappingTable.Add(12, 10, "1/300");
                        //11 - 1/215
                        shutterMappingTable.Add(11, 11, "1/215");
                        //12 - 1/150
                        shutterMappingTable.Add(10, 12, "1/150");
                        //13 - 1/120
                        shutterMappingTable.Add(9, 13, "1/120");
                        //14 - 1/100
                        shutterMappingTable.Add(8, 14, "1/100");
                        //15 - 1/75
                        shutterMappingTable.Add(7, 15, "1/75");
                        //16 - 1/50
                        shutterMappingTable.Add(6, 16, "1/50");

                    }
                }
                else
                {
                    //1 - 1/10000
                    shutterMappingTable.Add(21, 1, "1/10000");
                    //2 - 1/6000
                    shutterMappingTable.Add(20, 2, "1/6000");
                    //3 - 1/4000
                    shutterMappingTable.Add(19, 3, "1/4000");
                    //4 - 1/3000
                    shutterMappingTable.Add(18, 4, "1/3000");
                    //5 - 1/2000
                    shutterMappingTable.Add(17, 5, "1/2000");
                    //6 - 1/1500
                    shutterMappingTable.Add(16, 6, "1/1500");
                    //7 - 1/1000
                    shutterMappingTable.Add(15, 7, "1/1000");
                    //8 - 1/725
                    shutterMappingTable.Add(14, 8, "1/725");
                    //9 - 1/500
                    shutterMappingTable.Add(13, 9, "1/500");
                    //10 - 1/350
                    shutterMappingTable.Add(12, 10, "1/350");
                    //11 - 1/250
                    shutterMappingTable.Add(11, 11, "1/250");
                    //12 - 1/180
                    shutterMappingTable.Add(10, 12, "1/180");
                    //13 - 1/125
                    shutterMappingTable.Add(9, 13, "1/125");
                    //14 - 1/100
                    shutterMappingTable.Add(8, 14, "1/100");
                    //15 - 1/90
                    shutterMappingTable.Add(7, 15, "1/90");
                    //16 - 1/60
                    shutterMappingTable.Add(6, 16, "1/60");
                    // Same model rule as the PAL branch: the 17th entry ("1/30") is left out for
                    // BD137P.
                    if(camera.CamModel != "BD137P")
                        shutterMappingTable.Add(5, 17, "1/30");
                    

                    // As in PAL, IsBD75onNSA cameras end with only the 16 entries.
                    if (camera.IsBD75onNSA)
                    {
                        this.shutterMappingTable = new MappingTable();

                        //1 - 1/10000
                        shutterMappingTable.Add(21, 1, "1/10000");
                        //2 - 1/6000
                        shutterMappingTable.Add(20, 2, "1/6000");
                        //3 - 1/4000
                        shutterMappingTable.Add(19, 3, "1/4000");
                        //4 - 1/3000
                        shutterMappingTable.Add(18, 4, "1/3000");
                        //5 - 1/2000
                        shutterMappingTable.Add(17, 5, "1/2000");
                        //6 - 1/1500
                        shutterMappingTable.Add(16, 6, "1/1500");
                        //7 - 1/1000
                        shutterMappingTable.Add(15, 7, "1/1000");
                        //8 - 1/725
                        shutterMappingTable.Add(14, 8, "1/725");
                        //9 - 1/500
                        shutterMappingTable.Add(13, 9, "1/500");
                        //10 - 1/350
                        shutterMappingTable.Add(12, 10, "1/350");
                        //11 - 1/250
                        shutterMappingTable.Add(11, 11, "1/250");
                        //12 - 1/180
                        shutterMappingTable.Add(10, 12, "1/180");
                        //13 - 1/125
                        shutterMappingTable.Add(9, 13, "1/125");
                        //14 - 1/100
                        shutterMappingTable.Add(8, 14, "1/100");
                        //15 - 1/90
                        shutterMappingTable.Add(7, 15, "1/90");
                        //16 - 1/60
                        shutterMappingTable.Add(6, 16, "1/60");
                    }
                }
                // Either 16 or 17, depending on the model checks above.
                this.trackExposShutPriority.Maximum = this.shutterMappingTable.Count;
                #endregion


                #region Iris table
                // Seventeen entries: camera values 17 down to 1 at positions 1 to 17. For example,
                // camera value 8 is position 10, labelled "F8".
                this.irisMappingTable = new MappingTable();

                irisMappingTable.Add(17, 1, "F1.6");
                irisMappingTable.Add(16, 2, "F2");
                irisMappingTable.Add(15, 3, "F2.4");
                irisMappingTable.Add(14, 4, "F2.8");
                irisMappingTable.Add(13, 5, "F3.4");
                irisMappingTable.Add(12, 6, "F4");
                irisMappingTable.Add(11, 7, "F4.8");
                irisMappingTable.Add(10, 8, "F5.6");
                irisMappingTable.Add(9, 9, "F6.8");
                irisMappingTable.Add(8, 10, "F8");
                irisMappingTable.Add(7, 11, "F9.6");
                irisMappingTable.Add(6, 12, "F11");
                irisMappingTable.Add(5, 13, "F14");
                irisMappingTable.Add(4, 14, "F16");
                irisMappingTable.Add(3, 15, "F19");
                irisMappingTable.Add(2, 16, "F22");
                irisMappingTable.Add(1, 17, "F28");

                // IsBD75onNSA cameras use a 16-entry table that ends at "F22" and has camera
                // values shifted down by one for the same label. Here camera value 8 is position
                // 9, labelled "F6.8".
                if (camera.IsBD75onNSA)
                {
                    this.irisMappingTable = new MappingTable();

                    irisMappingTable.Add(16, 1, "F1.6");
                    irisMappingTable.Add(15, 2, "F2");
                    irisMappingTable.Add(14, 3, "F2.4");
                    irisMappingTable.Add(13, 4, "F2.8");
                    irisMappingTable.Add(12, 5, "F3.4");
                    irisMappingTable.Add(11, 6, "F4");
                    irisMappingTable.Add(10, 7, "F4.8");
                    irisMappingTable.Add(9, 8, "F5.6");
                    irisMappingTable.Add(8, 9, "F6.8");
                    irisMappingTable.Add(7, 10, "F8");
                    irisMappingTable.Add(6, 11, "F9.6");
                    irisMappingTable.Add(5, 12, "F11");
                    irisMappingTable.Add(4, 13, "F14");
                    irisMappingTable.Add(3, 14, "F16");
                    irisMappingTable.Add(2, 15, "F19");
                    irisMappingTable.Add(1, 16, "F22");
                }

                // Both iris sliders take the same range because they share this table.
                this.trackExposIrisPriority.Maximum = this.trackExposManualIris.Maximum  = this.irisMappingTable.Count;
                #endregion

                #region Manual shutter tables

                // Each of the three model checks below can replace the table, and later checks
                // win. The IsBD137Support3m check runs last, so whenever it applies it decides the
                // final table, even for IsBD75onNSA or BD137P cameras.
                this.manualShutterMappingTable = new MappingTable();

                // The base PAL table has 17 entries: camera values 21 down to 5, ending at "1/25".
                if (options.TVSystem == TVSystem.PAL)
                {
                    manualShutterMappingTable.Add(21, 1, "1/10000");
                    manualShutterMappingTable.Add(20, 2, "1/6000");
                    manualShutterMappingTable.Add(19, 3, "1/3500");
                    manualShutterMappingTable.Add(18, 4, "1/2500");
                    manualShutterMappingTable.Add(17, 5, "1/1750");
                    manualShutterMappingTable.Add(16, 6, "1/1250");
                    manualShutterMappingTable.Add(15, 7, "1/1000");
                    manualShutterMappingTable.Add(14, 8, "1/600");
                    manualShutterMappingTable.Add(13, 9, "1/425");
                    manualShutterMappingTable.Add(12, 10, "1/300");
                    manualShutterMappingTable.Add(11, 11, "1/215");
                    manualShutterMappingTable.Add(10, 12, "1/150");
                    manualShutterMappingTable.Add(9, 13, "1/120");
                    manualShutterMappingTable.Add(8, 14, "1/100");
                    manualShutterMappingTable.Add(7, 15, "1/75");
                    manualShutterMappingTable.Add(6, 16, "1/50");
                    manualShutterMappingTable.Add(5, 17, "1/25");

                    // BD137P extends the table with camera values 4 to 0 at positions 18 to 22,
                    // the slowest being "1".
                    if(camera.CamModel == "BD137P")
                    {
                        manualShutterMappingTable.Add(4, 18, "1/12");
                        manualShutterMappingTable.Add(3, 19, "1/6");
                        manualShutterMappingTable.Add(2, 20, "1/3");
                        manualShutterMappingTable.Add(1, 21, "1/2");
                        manualShutterMappingTable.Add(0, 22, "1");
                    }

                    // Here the 22 entries use camera values 22 down to 1, so the same label maps
                    // to a camera value one higher than in the table above.
                    if(camera.IsBD75onNSA)
                    {
                        this.manualShutterMappingTable = new MappingTable();

                        manualShutterMappingTable.Add(22, 1, "1/10000");
                        manualShutterMappingTable.Add(21, 2, "1/6000");
                        manualShutterMappingTable.Add(20, 3, "1/3500");
                        manualShutterMappingTable.Add(19, 4, "1/2500");
                        manualShutterMappingTable.Add(18, 5, "1/1750");
                        manualShutterMappingTable.Add(17, 6, "1/1250");
                        manualShutterMappingTable.Add(16, 7, "1/1000");
                        manualShutterMappingTable.Add(15, 8, "1/600");
                        manualShutterMappingTable.Add(14, 9, "1/425");
                        manualShutterMappingTable.Add(13, 10, "1/300");
                        manualShutterMappingTable.Add(12, 11, "1/215");
                        manualShutterMappingTable.Add(11, 12, "1/150");
                        manualShutterMappingTable.Add(10, 13, "1/120");
                        manualShutterMappingTable.Add(9, 14, "1/100");
                        manualShutterMappingTable.Add(8, 15, "1/75");
                        manualShutterMappingTable.Add(7, 16, "1/50");
                        manualShutterMappingTable.Add(6, 17, "1/25");
                        manualShutterMappingTable.Add(5, 18, "1/12");
                        manualShutterMappingTable.Add(4, 19, "1/6");
                        manualShutterMappingTable.Add(3, 20, "1/3");
                        manualShutterMappingTable.Add(2, 21, "1/2");
                        manualShutterMappingTable.Add(1, 22, "1");
                    }

                    // Reads the video configuration from the camera, not from options. When the
                    // flag is false, this replacement applies to every model. It uses camera
                    // values 22 to 1, and position 21 is labelled "1/1.5".
                    if(!((BDSeriesVideoOptions)camera.GetVideoConfig()).IsBD137Support3m)
                    {
                        this.manualShutterMappingTable = new MappingTable();


                        manualShutterMappingTable.Add(22, 1, "1/10000");
                        manualShutterMappingTable.Add(21, 2, "1/6000");
                        manualShutterMappingTable.Add(20, 3, "1/3500");
                        manualShutterMappingTable.Add(19, 4, "1/2500");
                        manualShutterMappingTable.Add(18, 5, "1/1750");
                        manualShutterMappingTable.Add(17, 6, "1/1250");
                        manualShutterMappingTable.Add(16, 7, "1/1000");
                        manualShutterMappingTable.Add(15, 8, "1/600");
                        manualShutterMappingTable.Add(14, 9, "1/425");
                        manualShutterMappingTable.Add(13, 10, "1/300");
                        manualShutterMappingTable.Add(12, 11, "1/215");
                        manualShutterMappingTable.Add(11, 12, "1/150");
                        manualShutterMappingTable.Add(10, 13, "1/120");
                        manualShutterMappingTable.Add(9, 14, "1/100");
                        manualShutterMappingTable.Add(8, 15, "1/75");
                        manualShutterMappingTable.Add(7, 16, "1/50");
                        manualShutterMappingTable.Add(6, 17, "1/25");
                        manualShutterMappingTable.Add(5, 18, "1/12");
                        manualShutterMappingTable.Add(4, 19, "1/6");
                        manualShutterMappingTable.Add(3, 20, "1/3");
                        manualShutterMappingTable.Add(2, 21, "1/1.5");
                        manualShutterMappingTable.Add(1, 22, "1");
                    }
                }
                else
                {
                    manualShutterMappingTable.Add(21, 1, "1/10000");
                    manualShutterMappingTable.Add(20, 2, "1/6000");
                    manualShutterMappingTable.Add(19, 3, "1/4000");
                    manualShutterMappingTable.Add(18, 4, "1/3000");
                   
                    manualShutterMappingTable.Add(17, 5, "1/2000");
                   
                    manualShutterMappingTable.Add(16, 6, "1/1500");
                   
                    manualShutterMappingTable.Add(15, 7, "1/1000");
                  
                    manualShutterMappingTable.Add(14, 8, "1/725");
                   
                    manualShutterMappingTable.Add(13, 9, "1/500");
                  
                    manualShutterMappingTable.Add(12, 10, "1/350");
                   
                    manualShutterMappingTable.Add(11, 11, "1/250");
                 
                    manualShutterMappingTable.Add(10, 12, "1/180");
                
                    manualShutterMappingTable.Add(9, 13, "1/125");
                   
                    manualShutterMappingTable.Add(8, 14, "1/100");
                    
                    manualShutterMappingTable.Add(7, 15, "1/90");
                   
                    manualShutterMappingTable.Add(6, 16, "1/60");
                   
                    manualShutterMappingTable.Add(5, 17, "1/30");
                    

					// Same extension as in PAL, with labels for the other TV system, from "1/15"
					// down to "1".
					if(camera.CamModel == "BD137P")
                    {
                        manualShutterMappingTable.Add(4, 18, "1/15");
                        
                        manualShutterMappingTable.Add(3, 19, "1/7");
                      
                        manualShutterMappingTable.Add(2, 20, "1/3");
                  
                        manualShutterMappingTable.Add(1, 21, "1/2");
                      
                        manualShutterMappingTable.Add(0, 22, "1");
                    }

                    // IsBD75onNSA table for the other TV system, with camera values 22 to 1 at
                    // positions 1 to 22.
                    if(camera.IsBD75onNSA)
                {                                                  
                    this.manualShutterMappingTable = new MappingTable();

                    manualShutterMappingTable.Add(22, 1, "1/10000");
                    manualShutterMappingTable.Add(21, 2, "1/6000");
                    manualShutterMappingTable.Add(20, 3, "1/4000");
                    manualShutterMappingTable.Add(19, 4, "1/3000");
                    manualShutterMappingTable.Add(18, 5, "1/2000");
                    manualShutterMappingTable.Add(17, 6, "1/1500");
                    manualShutterMappingTable.Add(16, 7, "1/1000");
                    manualShutterMappingTable.Add(15, 8, "1/725");
                    manualShutterMappingTable.Add(14, 9, "1/500");
                    manualShutterMappingTable.Add(13, 10, "1/350");
                    manualShutterMappingTable.Add(12, 11, "1/250");
                    manualShutterMappingTable.Add(11, 12, "1/180");
                    manualShutterMappingTable.Add(10, 13, "1/125");
                    manualShutterMappingTable.Add(9, 14, "1/100");
                    manualShutterMappingTable.Add(8, 15, "1/90");
                    manualShutterMappingTable.Add(7, 16, "1/60");
                    manualShutterMappingTable.Add(6, 17, "1/30");
                    manualShutterMappingTable.Add(5, 18, "1/15");
                    manualShutterMappingTable.Add(4, 19, "1/7");
                    manualShutterMappingTable.Add(3, 20, "1/3");
                    manualShutterMappingTable.Add(2, 21, "1/2");
                    manualShutterMappingTable.Add(1, 22, "1");
                }
                    // This final replacement differs from the IsBD75onNSA table only in the labels
                    // at positions 19 and 20 ("1/8", "1/4").
                    if(!((BDSeriesVideoOptions)camera.GetVideoConfig()).IsBD137Support3m)
                    {
                        this.manualShutterMappingTable = new MappingTable();

                        manualShutterMappingTable.Add(22, 1, "1/10000");
                        manualShutterMappingTable.Add(21, 2, "1/6000");
                        manualShutterMappingTable.Add(20, 3, "1/4000");
                        manualShutterMappingTable.Add(19, 4, "1/3000");
                        manualShutterMappingTable.Add(18, 5, "1/2000");
                        manualShutterMappingTable.Add(17, 6, "1/1500");
                        manualShutterMappingTable.Add(16, 7, "1/1000");
                        manualShutterMappingTable.Add(15, 8, "1/725");
                        manualShutterMappingTable.Add(14, 9, "1/500");
                        manualShutterMappingTable.Add(13, 10, "1/350");
                        manualShutterMappingTable.Add(12, 11, "1/250");
                        manualShutterMappingTable.Add(11, 12, "1/180");
                        manualShutterMappingTable.Add(10, 13, "1/125");
                        manualShutterMappingTable.Add(9, 14, "1/100");
                        manualShutterMappingTable.Add(8, 15, "1/90");
                        manualShutterMappingTable.Add(7, 16, "1/60");
                        manualShutterMappingTable.Add(6, 17, "1/30");
                        manualShutterMappingTable.Add(5, 18, "1/15");
                        manualShutterMappingTable.Add(4, 19, "1/8");
                        manualShutterMappingTable.Add(3, 20, "1/4");
                        manualShutterMappingTable.Add(2, 21, "1/2");
                        manualShutterMappingTable.Add(1, 22, "1");
                    }
                }

                // Either 17 or 22, depending on which table survived the checks above.
                this.trackExposManualShut.Maximum = this.manualShutterMappingTable.Count;
                #endregion

                // Defaults go in first, so any stored value that fails to load below leaves a
                // valid default in place.
                this.SetDefaults();
                // One try covers all four assignments. If one throws, for a value with no table
                // entry or a position outside the slider's range, the assignments after it are
                // skipped and those sliders keep their defaults. For example, ManualPresetShutter
                // 0 is position 22 in the BD137P PAL table.
                try
                {
                    this.trackExposAutoMaxShutGain.Value = (int)autoMaxShutGainMappingTable.GetInValueByExtValue(options.MaxShutterGain);
                    this.trackExposManualShut.Value = (int)manualShutterMappingTable.GetInValueByExtValue(options.ManualPresetShutter);
                    this.trackExposManualIris.Value = (int)irisMappingTable.GetInValueByExtValue(options.ManualPresetIris);
                    // The stored gain goes straight into the slider, which runs from 1 to 15, so a
                    // stored 0 or 16 throws and is swallowed here.
                    this.trackExposManualGain.Value = options.ManualPresetAGCGain;
                }
                catch
                { }

                // IsBD75onNSA cameras cannot select P-Iris mode.
                if (camera.IsBD75onNSA)
                {
                    this.rbExposPIris.Enabled = false;
                }

                // Any model string containing "BD135" cannot choose auto or shutter priority
                // exposure, and BLC is locked too.
                if(camera.CamModel.Contains("BD135"))
                {
                    rbExposAuto.Enabled=false;
                    rbExposShutPriority.Enabled=false;
                    trackExposShutPriority.Enabled=false;
                    lbBLC.Enabled=false;
                    checkBoxBLC.Enabled=false;
                }


                // Exposure is stored as a mode name, optionally followed by a camera value; the
                // comparison is case-insensitive because of ToLower.
                string exp = this.options.Exposure.ToLower();
                switch (exp)
                {
                    case "auto":
                        this.rbExposAuto.Checked = true;
                        break;
                    default:
                        string exposure = this.options.Exposure.ToLower();
                        // The prefix checks run in order: 5 characters, then 12, then 15. For
                        // "shutterpriority13", the first 5 characters are "shutt" and the first 12
                        // are "shutterprior", so only the 15-character test matches and "13" is
                        // parsed.
                        if (exposure.Substring(0, 5) == "piris")
                        {
                            rbExposPIris.Checked = true;
                            int pIrisValue = 0;
                            if (int.TryParse(exposure.Substring(5), out pIrisValue))
                            {
                                trackExposPIris.Value = (int)pIrisMappingTable.GetInValueByExtValue(pIrisValue);
                                trackExposPIris.Enabled = true;
                            }
                        }


                        else if (exposure.Substring(0, 12) == "manualpreset")
                        {
                            // Manual mode keeps its values in the separate ManualPreset options
                            // loaded above, so nothing follows the name here.
                            this.rbExposManual.Checked = true;
                            this.trackExposManualShut.Enabled = this.trackExposManualIris.Enabled = this.trackExposManualGain.Enabled = true;
                        }
                        else if (exposure.Substring(0, 12) == "irispriority")
                        {
                            // For example, "irispriority8" parses 8, giving position 10 ("F8")
                            // with the standard iris table, or position 9 ("F6.8") with the
                            // IsBD75onNSA table.
                            this.rbExposIrisPriority.Checked = true;
                            int irisVal = 0;
                            // If the text after the prefix is not an integer, the radio button is
                            // still checked, but the slider keeps its default position.
                            if (int.TryParse(exposure.Substring(12), out irisVal))
                            {
                                this.trackExposIrisPriority.Value = (int)this.irisMappingTable.GetInValueByExtValue(irisVal);
                                this.trackExposIrisPriority.Enabled = true;
                            }
                        }
                        else if (exposure.Substring(0, 15) == "shutterpriority")
                        {
                            // Using the earlier example, camera value 13 is position 9: "1/425" on
                            // PAL or "1/500" otherwise.
                            this.rbExposShutPriority.Checked = true;
                            int shutterVal;
                            // shutterVal needs no initial value because TryParse always assigns
                            // its out argument.
                            if (int.TryParse(exposure.Substring(15), out shutterVal))
                            {
                                this.trackExposShutPriority.Value = (int)this.shutterMappingTable.GetInValueByExtValue(shutterVal);
                                this.trackExposShutPriority.Enabled = true;
                            }
                        }
                        break;
                }

                // Gains load whatever the white balance mode, but stay locked unless manual mode
                // is found below. A stored gain outside the slider's range throws here, outside
                // any try.
                this.trackRedGain.Value = this.options.WBRedGain;
                this.trackBlueGain.Value = this.options.WBBlueGain;
                // btOk_Click writes "ATW" in upper case, and ToLower here lets it match "atw" when
                // it is read back.
                string wb = this.options.WhiteBalance.ToLower();
                switch (wb)
                {
                    case "auto":
                        this.rbWhiteBalAuto.Checked = true;
                        break;
                    case "fixed_indoor":
                        this.rbWhiteBalIndoor.Checked = true;
                        break;
                    case "fixed_outdoor":
                        this.rbWhiteBalOutdoor.Checked = true;
                        break;
                    case "atw":
                        this.rbWhiteBalATW.Checked = true;
                        break;
                    default:
                        // Any value starting with "manual" selects manual mode and unlocks the
                        // gain sliders that SetDefaults had locked.
                        if(wb.Substring(0,6)=="manual")
                        {
                            this.rbWhiteBalManual.Checked = true;
                            this.trackRedGain.Enabled = this.trackBlueGain.Enabled = true;
                        }
                        break;
                }
                // Items are added in Load rather than in InitializeComponent, so index 0 is Off
                // and index 1 is On, matching the switch in btOk_Click.
                this.cbFunctionWDR.Items.Add(Messages.Off);
                this.cbFunctionWDR.Items.Add(Messages.On);
                string func_wdr = this.options.FunctionWDR.ToLower();
                switch (func_wdr)
                {
                    case "off":
                        cbFunctionWDR.SelectedIndex = 0;
                        break;
                    case "on":
                        cbFunctionWDR.SelectedIndex = 1;
                        break;
                    default:
                        // An unknown WDR value disables the combo, and btOk_Click then leaves
                        // FunctionWDR untouched, so the unknown value is kept.
                        cbFunctionWDR.Enabled = false;
                        break;
                }
                // 2DNR is always editable; index 1 means on, and btOk_Click stores the bool from
                // that index.
                this.cbFunction2DNR.Items.Add(Messages.Off);
                this.cbFunction2DNR.Items.Add(Messages.On);
                this.cbFunction2DNR.SelectedIndex = this.options.TwoDNR ? 1 : 0;
                // The ICR item order (Auto, On, Off) differs from WDR and must match the index
                // switch in btOk_Click.
                cbFunctionICR.Items.Add(Messages.Auto);
                cbFunctionICR.Items.Add(Messages.On);
                cbFunctionICR.Items.Add(Messages.Off);
                // An empty or null stored ICR value disables the combo, and btOk_Click then leaves
                // FunctionICR untouched.
                cbFunctionICR.Enabled = !String.IsNullOrEmpty(options.FunctionICR);
                if (cbFunctionICR.Enabled)
                {
                    string func_icr = this.options.FunctionICR.ToLower();
                    switch (func_icr)
                    {
                        case "auto":
                            cbFunctionICR.SelectedIndex = 0;
                            break;
                        case "on":
                            cbFunctionICR.SelectedIndex = 1;
                            break;
                        case "off":
                            cbFunctionICR.SelectedIndex = 2;
                            break;
                        default:
                            cbFunctionICR.Enabled = false;
                            break;
                    }
                }
                this.checkBoxBLC.Checked = this.options.BLC;
              
                isInitMode = false;
            }
        }

        /// <summary>
        /// Copies every control back into options and the camera, then closes the dialog with OK.
        /// Settings that are disabled or unrecognised are left unchanged in options. If any step
        /// throws, the exception is published, DialogResult is not set and the form stays open, but
        /// properties assigned before the failure keep their new values.
        /// </summary>
        private void btOk_Click(object sender, EventArgs e)
        {
            try
            {
                // The max-gain slider is disabled only in manual exposure mode, so in that mode
                // MaxShutterGain is not written. For example, position 9 saves camera value 8.
                if (trackExposAutoMaxShutGain.Enabled)
                {
                    options.MaxShutterGain = (int)this.autoMaxShutGainMappingTable.GetExtValueByInValue(trackExposAutoMaxShutGain.Value);
                }

                // Each priority mode saves its name followed by the camera value from the matching
                // table, in the same format Load parses.
                if (this.rbExposAuto.Checked)
                {
                    this.options.Exposure = "auto";
                }
                else if (this.rbExposShutPriority.Checked)
                {
                    // For example, position 9 formats as "shutterpriority13", which Load parses
                    // back to position 9.
                    this.options.Exposure = string.Format("shutterpriority{0}", this.shutterMappingTable.GetExtValueByInValue(this.trackExposShutPriority.Value));
                }
                else if (this.rbExposPIris.Checked)
                {
                    // For example, position 5 formats as "piris7".
                    this.options.Exposure = string.Format("piris{0}", this.pIrisMappingTable.GetExtValueByInValue(this.trackExposPIris.Value));
                }
                else if (this.rbExposIrisPriority.Checked)
                {
                    this.options.Exposure = string.Format("irispriority{0}", this.irisMappingTable.GetExtValueByInValue(this.trackExposIrisPriority.Value));
                }
                else if (this.rbExposManual.Checked)
                {
                    // Manual mode saves shutter and iris as camera values and gain as the raw
                    // slider position.
                    this.options.Exposure = "manualpreset";
                    this.options.ManualPresetShutter = (int)manualShutterMappingTable.GetExtValueByInValue(this.trackExposManualShut.Value);
                    this.options.ManualPresetIris = (int)irisMappingTable.GetExtValueByInValue(this.trackExposManualIris.Value);
                    this.options.ManualPresetAGCGain = trackExposManualGain.Value;
                }



                // Indoor, outdoor and ATW save only the mode name; the gains are written only in
                // manual mode.
                if (this.rbWhiteBalAuto.Checked)
                {
                    options.WhiteBalance = "auto";
                }
                else if (this.rbWhiteBalIndoor.Checked)
                {
                    options.WhiteBalance = "fixed_indoor";
                }
                else if (this.rbWhiteBalOutdoor.Checked)
                {
                    options.WhiteBalance = "fixed_outdoor";
                }
                else if (this.rbWhiteBalATW.Checked)
                {
                    // Saved in upper case; Load lower-cases before comparing, so the value
                    // round-trips.
                    options.WhiteBalance = "ATW";
                }
                else if (this.rbWhiteBalManual.Checked)
                {
                    options.WhiteBalance = "manual";
                    // These checks respect the lock from rbWhiteBalans_Click and Load. The byte
                    // cast holds both the 0..127 and 0..255 slider ranges.
                    if (this.trackBlueGain.Enabled == true)
                    {
                        options.WBBlueGain = (byte)this.trackBlueGain.Value;
                    }
                    if (this.trackRedGain.Enabled == true)
                    {
                        options.WBRedGain = (byte)this.trackRedGain.Value;
                    }
                }
                // Audio settings are copied from the base settings control; the other values that
                // control supplies are applied further below.
                options.AudioFormat = baseSettingsControl.AudioFormat;
                options.AudioBitrate = baseSettingsControl.AudioBitrate;
                // Only a combo that Load enabled gets written; index -1 matches no case and writes
                // nothing.
                if (cbFunctionWDR.Enabled)
                {
                    switch (cbFunctionWDR.SelectedIndex)
                    {
                        case 0: options.FunctionWDR = "off"; break;
                        case 1: options.FunctionWDR = "on"; break;
                    }
                }
                // 2DNR is saved from the selected index every time, with no Enabled check.
                options.TwoDNR = this.cbFunction2DNR.SelectedIndex == 1;
                // Indexes 0, 1 and 2 map to the Auto, On and Off items in the order Load added
                // them.
                if (cbFunctionICR.Enabled)
                {
                    switch (cbFunctionICR.SelectedIndex)
                    {
                        case 0: options.FunctionICR = "auto"; break;
                        case 1: options.FunctionICR = "on"; break;
                        case 2: options.FunctionICR = "off"; break;
                    }
                }
                // BLC is saved even when the checkbox is disabled for BD135 models, so the loaded
                // value is written back unchanged.
                options.BLC = checkBoxBLC.Checked;


                // These two settings go to the camera's SpecialParams, not to options.
                camera.SpecialParams.StreamDisplayState = baseSettingsControl.VideoStreamDisplayState;
                camera.SpecialParams.IsImageCropEnabled = baseSettingsControl.ImageCropType;
                options.RtspEnabled = baseSettingsControl.RtspEnabled;

                // The transport protocol is only updated while RTSP is enabled; otherwise the
                // previous value stays in options.
                if (options.RtspEnabled)
                    options.TransportProtocolType = baseSettingsControl.TransportProtocolType;

                camera.CurrentProfile = baseSettingsControl.NewCurrentProfile;
                camera.AvailableProfiles = baseSettingsControl.NewAvailableProfiles;
                // Flags the camera to reconnect so the new profiles and options take effect.
                camera.NeedReconnect = true;

                // Setting DialogResult on a modal form closes it; this line is reached only when
                // every step above succeeded.
                DialogResult = DialogResult.OK;
            }
            catch (Exception ee)
            { ExceptionManager.Publish(ee); }
        }
    }
}
