/*
 * Lets a user view and edit one camera's video settings. Stream settings live in a separately
 * built base control on the first tab. Exposure, white balance, rotation, WDR, 3DNR, IR, BLC and
 * ePTZ live on the advanced tab. Load reads the options object into the controls, and camera
 * model, firmware flags and TV system decide which choices and slider steps exist. OK writes the
 * control states back into the options and camera, marks the camera for reconnect and closes with
 * DialogResult.OK. Four exposure mapping tables and the gain table link slider positions to option
 * values and label text; Load builds them, and the OK, default and label handlers then read them.
 */
namespace Peldatro.BDSeries
{
    #region

    using System;
    using System.Collections.Generic;
    using System.ComponentModel;
    using System.Drawing;
    using System.Windows.Forms;
    using Microsoft.ApplicationBlocks.ExceptionManagement;
    using VideoSource;

    #endregion

    public class VideoSetForm_bw20120628NSA : Form
    {
        #region Fields

        /// <summary>
        /// Camera being edited. Load reads its model string and flags to shape the controls; OK
        /// writes profiles, special parameters, ePTZ state and the reconnect flag to it.
        /// </summary>
        private Camera camera;
        /// <summary>
        /// Settings source and target. Load copies it into the controls and OK copies the controls
        /// back; when it is null, Load leaves every control in its designer state.
        /// </summary>
        private BDSeriesVideoOptions options;
        /// <summary>
        /// True while Load fills the controls, so cbImageRotate_SelectedIndexChanged does not raise
        /// its warning for index changes made by code.
        /// </summary>
        private bool isInitMode;

        /// <summary>
        /// Each table holds rows of (option value, slider position, label text). Load builds them
        /// per TV system and model, and the slider handlers and OK convert through them in both
        /// directions.
        /// </summary>
        private MappingTable autoIrisMinSpeedMappingTable;
        private MappingTable autoShutMinSpeedMappingTable;
        private MappingTable shutPriorityMappingTable;
        private MappingTable manualShutterMappingTable;
        private MappingTable manualGainMappingTable;
        private Dictionary<string, string> availibleResolutions;
        private string[] resolutions;
        private float[] fpsValues;

        /// <summary>
        /// Built in the parameterised constructor and placed on the first tab. OK reads audio,
        /// RTSP, display, crop and profile values from it.
        /// </summary>
        private BaseSettingsControl baseSettingsControl;

        private IContainer components;
        private Button btOk;
        private Button btCancel;
        private TabControl tcVideoSettings;
        private TabPage tpAdvanced;
        private ComboBox cbImageRotate;
        private Label label5;
        private Label label6;
        private Label label8;
        private Panel panel4;
        private RadioButton rbExposManual;
        private RadioButton rbExposShutPriority;
        private RadioButton rbExposAutoIris;
        private TrackBar trackExposShutPriority;
        private TrackBar trackExposManualShut;
        private Panel panel3;
        private TrackBar trackRedGain;
        private RadioButton rbWhiteBalManual;
        private RadioButton rbWhiteBalAuto;
        private ComboBox cbFunctionIR;
        private Label label7;
        private ComboBox cbFunction3DNR;
        private Label label10;
        private ComboBox cbFunctionWDR;
        private Label label9;
        private Label label11;
        private Label lblExposManualShut;
        private Label lblExposShutPriority;
        private CheckBox checkBoxBLC;
        private Label lbRGainVal;
        private RadioButton rbWhiteBalATW;
        private Label lbWbBlue;
        private TrackBar trackBlueGain;
        private Label lbBGainVal;
        private Label lbWbRed;
        private Label lblExposAutoIrisMinSpeed;
        private Label label13;
        private Label lblExposAutoShutMinSpeed;
        private TrackBar trackExposAutoShutMinSpeed;
        private Label label4;
        private RadioButton rbExposAutoShut;
        private TrackBar trackExposAutoIrisMinSpeed;
        private TabPage tpBaseVideo;
        private Button btDefaultVideoSettings;
        private TrackBar trackExposManualGain;
        private Label lblExposManualShutTitle;
        private Label lblExposManualGain;
        private Label lblExposManualGainTitle;
        private CheckBox checkBox1;
        private Label ePTZlable;
        #endregion

        #region Constructors

        /// <summary>
        /// Designer and base constructor: builds the controls only. Without the options
        /// constructor, options stays null, so Load skips all filling.
        /// </summary>
        public VideoSetForm_bw20120628NSA()
        {
            this.InitializeComponent();
            
            this.Icon = OEMResources.Items.FormIcon;
        }

        /// <summary>
        /// The cast throws InvalidCastException for any IAMCamera that is not a BD-series Camera. The
        /// base settings control goes on TabPages[0], which is tpBaseVideo.
        /// </summary>
        public VideoSetForm_bw20120628NSA(BDSeriesVideoOptions options, Peldatro.Camera.IAMCamera camera)
            : this()
        {
            this.Icon = OEMResources.Items.FormIcon;
            this.options = options;
            this.camera = (Camera)camera;


            // Created after this() has run InitializeComponent, so tcVideoSettings and its pages
            // already exist when the control is added below.
            this.baseSettingsControl = new BaseSettingsControl(this.camera, this.options);


            this.baseSettingsControl.Location = new Point(8, 3);

            this.tcVideoSettings.TabPages[0].Controls.Add(this.baseSettingsControl);

        }

        #endregion

        #region Methods

        #region Event Handling

        /// <summary>
        /// Runs once when the form is first shown. All control setup that depends on the camera or
        /// options happens here, with isInitMode raised so rotate-index changes made by code raise
        /// no prompt.
        /// </summary>
        private void VideoSetForm_Load(object sender, EventArgs e)
        {
            if (this.options != null)
            {
                this.isInitMode = true;

                // The switch below and nearly every later check key off CamModel, so camera info
                // is fetched first if the model string is still empty.
                if (string.IsNullOrEmpty(this.camera.CamModel))
                {
                    this.camera.FillCamInfo();
                }

                this.availibleResolutions = this.options.GetAvailibleResolution();

                // The first two model groups lose both auto-iris and shutter-priority. The third
                // group loses only the two radio buttons and the shutter-priority slider and
                // label; its auto-iris slider and label stay enabled. A model not listed keeps
                // every control.
                switch (this.camera.CamModel)
                {
                    case "BD4330DM":
                    case "BD4330DH":
                    case "BD4330D":
                    case "BD4330RH":
                    case "BD4330R":
                    case "BD4370D":
                    case "BD4690RV":
                    case "BD4690RVZ":
                        {
                            this.rbExposAutoIris.Enabled =
                                this.trackExposAutoIrisMinSpeed.Enabled = this.lblExposAutoIrisMinSpeed.Enabled =
                                this.rbExposShutPriority.Enabled = this.trackExposShutPriority.Enabled =
                                this.lblExposShutPriority.Enabled = false;
                        }

                        break;

                    case "BD4630RC":
                    case "BD4630RCV2":
                    case "BD4640RC":
                    case "BD4640RCV":
                    case "BD4680":
                    case "BD4680DRZ":
                    case "BD4680RVZ":
                    case "BD4680DVZ":
                    case "BD46C":
                    case "BD4640DR":
                        {
                            this.rbExposAutoIris.Enabled =
                                this.trackExposAutoIrisMinSpeed.Enabled = this.lblExposAutoIrisMinSpeed.Enabled =
                                this.rbExposShutPriority.Enabled = this.trackExposShutPriority.Enabled =
                                this.lblExposShutPriority.Enabled = false;
                        }

                        break;
                    case "BD3670FL":
                        {
                            this.rbExposAutoIris.Enabled =
                                
                                this.rbExposShutPriority.Enabled = this.trackExposShutPriority.Enabled =
                                this.lblExposShutPriority.Enabled = false;
                        }

                        break;
                }

                #region Экспонирование

                // Rows are added only for PAL and NTSC. The second column numbers the rows 1, 2,
                // 3…, matching the slider's Minimum of 1 and Maximum of Count set below.
                this.autoIrisMinSpeedMappingTable = new MappingTable();
                if (this.options.TVSystem == TVSystem.PAL)
                {
                    this.autoIrisMinSpeedMappingTable.Add(1.0, 1.0, "1/25");
                    this.autoIrisMinSpeedMappingTable.Add(2.0, 2.0, "1/12");
                    this.autoIrisMinSpeedMappingTable.Add(4.0, 3.0, "1/6");
                    this.autoIrisMinSpeedMappingTable.Add(8.0, 4.0, "1/3");

                    // Some listed models drop the last PAL row, so their table has 4 rows instead
                    // of 5 and the slider stops one step earlier.
                    if (this.camera.CamModel != "BD4680DV" && this.camera.CamModel != "BD4640DR" && this.camera.CamModel != "BD4680RV")
                    {
                        this.autoIrisMinSpeedMappingTable.Add(25.0, 5.0, "1/1.5");
                    }
                }
                else if (this.options.TVSystem == TVSystem.NTSC)
                {
                    this.autoIrisMinSpeedMappingTable.Add(1.0, 1.0, "1/30");
                    this.autoIrisMinSpeedMappingTable.Add(2.0, 2.0, "1/15");
                    this.autoIrisMinSpeedMappingTable.Add(4.0, 3.0, "1/8");
                    this.autoIrisMinSpeedMappingTable.Add(8.0, 4.0, "1/4");
                    this.autoIrisMinSpeedMappingTable.Add(15.0, 5.0, "1/2");

                    if (this.camera.CamModel != "BD4640RCV2" && this.camera.CamModel != "BD4680DV" && this.camera.CamModel != "BD46C")
                    {
                        this.autoIrisMinSpeedMappingTable.Add(30.0, 6.0, "1");
                    }
                }

                // Maximum equals the row count and the start position is one below it. For
                // example, full NTSC has 6 rows, so Maximum is 6 and Value is 5, which shows
                // "1/2".
                this.trackExposAutoIrisMinSpeed.Maximum = this.autoIrisMinSpeedMappingTable.Count;
                this.trackExposAutoIrisMinSpeed.Value = this.autoIrisMinSpeedMappingTable.Count - 1;

                // The first column is not sorted: it runs from 425 down to 50, then 1, 2, 4, 8,
                // 25. Slider order follows the second column, which counts 1 to 13 (or 14 for
                // NTSC).
                this.autoShutMinSpeedMappingTable = new MappingTable();
                if (this.options.TVSystem == TVSystem.PAL)
                {
                    this.autoShutMinSpeedMappingTable.Add(425.0, 1.0, "1/425");
                    this.autoShutMinSpeedMappingTable.Add(300.0, 2.0, "1/300");
                    this.autoShutMinSpeedMappingTable.Add(215.0, 3.0, "1/215");
                    this.autoShutMinSpeedMappingTable.Add(150.0, 4.0, "1/150");
                    this.autoShutMinSpeedMappingTable.Add(120.0, 5.0, "1/120");
                    this.autoShutMinSpeedMappingTable.Add(100.0, 6.0, "1/100");
                    this.autoShutMinSpeedMappingTable.Add(75.0, 7.0, "1/75");
                    this.autoShutMinSpeedMappingTable.Add(50.0, 8.0, "1/50");
                    this.autoShutMinSpeedMappingTable.Add(1.0, 9.0, "1/25");
                    this.autoShutMinSpeedMappingTable.Add(2.0, 10.0, "1/12");
                    this.autoShutMinSpeedMappingTable.Add(4.0, 11.0, "1/6");
                    this.autoShutMinSpeedMappingTable.Add(8.0, 12.0, "1/3");

                    // Models in this list lose the slowest PAL step, which leaves 12 rows. The
                    // default position is then 11, shown as "1/6".
                    if (this.camera.CamModel != "BD4690RV" && this.camera.CamModel != "BD4690RVZ" && this.camera.CamModel != "BD4680RV" && this.camera.CamModel != "BD4640RC" && this.camera.CamModel != "BD4640RCV" && this.camera.CamModel != "BD4640RCV2" && this.camera.CamModel != "BD4680DVZ" && this.camera.CamModel != "BD4680DV" && this.camera.CamModel != "BD4640DR")
                    {
                        this.autoShutMinSpeedMappingTable.Add(25.0, 13.0, "1/1.5");
                    }
                }
                else
                {
                    this.autoShutMinSpeedMappingTable.Add(500.0, 1.0, "1/500");
                    this.autoShutMinSpeedMappingTable.Add(350.0, 2.0, "1/350");
                    this.autoShutMinSpeedMappingTable.Add(250.0, 3.0, "1/250");
                    this.autoShutMinSpeedMappingTable.Add(180.0, 4.0, "1/180");
                    this.autoShutMinSpeedMappingTable.Add(120.0, 5.0, "1/120");
                    this.autoShutMinSpeedMappingTable.Add(100.0, 6.0, "1/100");
                    this.autoShutMinSpeedMappingTable.Add(90.0, 7.0, "1/90");
                    this.autoShutMinSpeedMappingTable.Add(60.0, 8.0, "1/60");
                    this.autoShutMinSpeedMappingTable.Add(1.0, 9.0, "1/30");
                    this.autoShutMinSpeedMappingTable.Add(2.0, 10.0, "1/15");
                    this.autoShutMinSpeedMappingTable.Add(4.0, 11.0, "1/8");
                    this.autoShutMinSpeedMappingTable.Add(8.0, 12.0, "1/4");
                    this.autoShutMinSpeedMappingTable.Add(15.0, 13.0, "1/2");

                    if (this.camera.CamModel != "BD4690RV" && this.camera.CamModel != "BD4690RVZ" && this.camera.CamModel != "BD46C" && this.camera.CamModel != "BD4680" && this.camera.CamModel != "BD4680DRZ" && this.camera.CamModel != "BD4680RVZ" && this.camera.CamModel != "BD4640RCV2" && this.camera.CamModel != "BD4680DV" && this.camera.CamModel != "BD4680RV")
                    {
                        this.autoShutMinSpeedMappingTable.Add(30.0, 14.0, "1");
                    }
                }

                // Same sizing rule as the auto-iris slider. Full PAL gives Maximum 13 and a start
                // position of 12, shown as "1/3".
                this.trackExposAutoShutMinSpeed.Maximum = this.autoShutMinSpeedMappingTable.Count;
                this.trackExposAutoShutMinSpeed.Value = this.autoShutMinSpeedMappingTable.Count - 1;

                // Value and position are the same in every row, and both systems have nine rows.
                // OK stores this mode as text built from the label column, not from the first
                // column.
                this.shutPriorityMappingTable = new MappingTable();
                if (this.options.TVSystem == TVSystem.PAL)
                {
                    this.shutPriorityMappingTable.Add(1.0, 1.0, "1/425");
                    this.shutPriorityMappingTable.Add(2.0, 2.0, "1/300");
                    this.shutPriorityMappingTable.Add(3.0, 3.0, "1/215");
                    this.shutPriorityMappingTable.Add(4.0, 4.0, "1/150");
                    this.shutPriorityMappingTable.Add(5.0, 5.0, "1/120");
                    this.shutPriorityMappingTable.Add(6.0, 6.0, "1/100");
                    this.shutPriorityMappingTable.Add(7.0, 7.0, "1/75");
                    this.shutPriorityMappingTable.Add(8.0, 8.0, "1/50");
                    this.shutPriorityMappingTable.Add(9.0, 9.0, "1/25");
                }
                else
                {
                    this.shutPriorityMappingTable.Add(1.0, 1.0, "1/500");
                    this.shutPriorityMappingTable.Add(2.0, 2.0, "1/350");
                    this.shutPriorityMappingTable.Add(3.0, 3.0, "1/250");
                    this.shutPriorityMappingTable.Add(4.0, 4.0, "1/180");
                    this.shutPriorityMappingTable.Add(5.0, 5.0, "1/120");
                    this.shutPriorityMappingTable.Add(6.0, 6.0, "1/100");
                    this.shutPriorityMappingTable.Add(7.0, 7.0, "1/90");
                    this.shutPriorityMappingTable.Add(8.0, 8.0, "1/60");
                    this.shutPriorityMappingTable.Add(9.0, 9.0, "1/30");
                }

                this.trackExposShutPriority.Maximum = this.shutPriorityMappingTable.Count;
                // The start position here is the last row, Count itself, not Count - 1. That is
                // "1/25" for PAL and "1/30" for NTSC.
                this.trackExposShutPriority.Value = this.shutPriorityMappingTable.Count;

                // PAL has 17 or 18 rows and NTSC has 18 or 19, depending on model. The first
                // column grows as the exposure time shown in the label grows.
                this.manualShutterMappingTable = new MappingTable();
                if (this.options.TVSystem == TVSystem.PAL)
                {
                    this.manualShutterMappingTable.Add(1.0, 1.0, "1/10000");
                    this.manualShutterMappingTable.Add(2.0, 2.0, "1/3500");
                    this.manualShutterMappingTable.Add(4.0, 3.0, "1/2500");
                    this.manualShutterMappingTable.Add(8.0, 4.0, "1/1250");
                    this.manualShutterMappingTable.Add(16.0, 5.0, "1/600");
                    this.manualShutterMappingTable.Add(23.0, 6.0, "1/425");
                    this.manualShutterMappingTable.Add(33.0, 7.0, "1/300");
                    this.manualShutterMappingTable.Add(46.0, 8.0, "1/215");
                    this.manualShutterMappingTable.Add(66.0, 9.0, "1/150");
                    this.manualShutterMappingTable.Add(83.0, 10.0, "1/120");
                    this.manualShutterMappingTable.Add(100.0, 11.0, "1/100");
                    this.manualShutterMappingTable.Add(133.0, 12.0, "1/75");
                    this.manualShutterMappingTable.Add(200.0, 13.0, "1/50");
                    this.manualShutterMappingTable.Add(400.0, 14.0, "1/25");
                    this.manualShutterMappingTable.Add(833.0, 15.0, "1/12");
                    this.manualShutterMappingTable.Add(1666.0, 16.0, "1/6");
                    this.manualShutterMappingTable.Add(3333.0, 17.0, "1/3");

                    if (this.camera.CamModel != "BD4690RV" && this.camera.CamModel != "BD4690RVZ" && this.camera.CamModel != "BD4640RC" && this.camera.CamModel != "BD4640RCV" && this.camera.CamModel != "BD4640RCV2" && this.camera.CamModel != "BD4680DVZ" && this.camera.CamModel != "BD4680DV" && this.camera.CamModel != "BD4640DR" && this.camera.CamModel != "BD4680DRZ" && this.camera.CamModel != "BD4680RV")
                    {
                        this.manualShutterMappingTable.Add(6666.0, 18.0, "1/1.5");
                    }
                }
                else
                {
                    this.manualShutterMappingTable.Add(1.0, 1.0, "1/10000");
                    this.manualShutterMappingTable.Add(3.0, 2.0, "1/3000");
                    this.manualShutterMappingTable.Add(5.0, 3.0, "1/2000");
                    this.manualShutterMappingTable.Add(10.0, 4.0, "1/1000");
                    this.manualShutterMappingTable.Add(14.0, 5.0, "1/725");
                    this.manualShutterMappingTable.Add(20.0, 6.0, "1/500");
                    this.manualShutterMappingTable.Add(28.0, 7.0, "1/350");
                    this.manualShutterMappingTable.Add(40.0, 8.0, "1/250");
                    this.manualShutterMappingTable.Add(56.0, 9.0, "1/180");
                    this.manualShutterMappingTable.Add(83.0, 10.0, "1/120");
                    this.manualShutterMappingTable.Add(100.0, 11.0, "1/100");
                    this.manualShutterMappingTable.Add(111.0, 12.0, "1/90");
                    this.manualShutterMappingTable.Add(167.0, 13.0, "1/60");
                    this.manualShutterMappingTable.Add(333.0, 14.0, "1/30");
                    this.manualShutterMappingTable.Add(667.0, 15.0, "1/15");
                    this.manualShutterMappingTable.Add(1250.0, 16.0, "1/8");
                    this.manualShutterMappingTable.Add(2500.0, 17.0, "1/4");
                    this.manualShutterMappingTable.Add(5000.0, 18.0, "1/2");

                    if (this.camera.CamModel != "BD4690RV" && this.camera.CamModel != "BD4690RVZ" && this.camera.CamModel != "BD46C" && this.camera.CamModel != "BD4680DV" && this.camera.CamModel != "BD4640DR")
                    {
                        this.manualShutterMappingTable.Add(10000.0, 19.0, "1");
                    }
                }

                // Minimum and Maximum are set before Value. The designer Maximum of 16 is replaced
                // first, so the fixed start position 9 is always inside the range. It shows
                // "1/150" on PAL and "1/180" on NTSC.
                this.trackExposManualShut.Minimum = 1;
                this.trackExposManualShut.Maximum = this.manualShutterMappingTable.Count;
                this.trackExposManualShut.Value = 9;

                this.manualGainMappingTable = new MappingTable();

                // One model uses its own ten-step gain scale, and every other model uses the
                // second scale. Both label the steps "0" to "9", and the integer first column
                // widens to double in Add.
                if (this.camera.CamModel == "BD3590Z30")
                {
                    this.manualGainMappingTable.Add(0, 1.0, "0");
                    this.manualGainMappingTable.Add(10, 2.0, "1");
                    this.manualGainMappingTable.Add(30, 3.0, "2");
                    this.manualGainMappingTable.Add(50, 4.0, "3");
                    this.manualGainMappingTable.Add(70, 5.0, "4");
                    this.manualGainMappingTable.Add(89, 6.0, "5");
                    this.manualGainMappingTable.Add(109, 7.0, "6");
                    this.manualGainMappingTable.Add(129, 8.0, "7");
                    this.manualGainMappingTable.Add(149, 9.0, "8");
                    this.manualGainMappingTable.Add(160, 10.0, "9");
                }
                else
                {
                    this.manualGainMappingTable.Add(0, 1.0, "0");
                    this.manualGainMappingTable.Add(9, 2.0, "1");
                    this.manualGainMappingTable.Add(26, 3.0, "2");
                    this.manualGainMappingTable.Add(43, 4.0, "3");
                    this.manualGainMappingTable.Add(61, 5.0, "4");
                    this.manualGainMappingTable.Add(78, 6.0, "5");
                    this.manualGainMappingTable.Add(96, 7.0, "6");
                    this.manualGainMappingTable.Add(113, 8.0, "7");
                    this.manualGainMappingTable.Add(130, 9.0, "8");
                    this.manualGainMappingTable.Add(140, 10.0, "9");
                }

                // Starts at position 1, the row labelled "0". A stored manual gain replaces it
                // below when the exposure mode is manual.
                this.trackExposManualGain.Minimum = 1;
                this.trackExposManualGain.Maximum = this.manualGainMappingTable.Count;
                this.trackExposManualGain.Value = 1;

                #endregion

                // Setting Checked from code does not raise the radio buttons' Click, so
                // rbExposuse_CheckedChanged does not run. Each case therefore enables its own
                // slider. Slider positions come back from the stored option value through the
                // matching table.
                switch (this.options.Exposure.ToLower())
                {
                    case "autoiris":
                        this.rbExposAutoIris.Checked = this.trackExposAutoIrisMinSpeed.Enabled = true;

                        this.trackExposAutoIrisMinSpeed.Value =
                            (int)
                            this.autoIrisMinSpeedMappingTable.GetInValueByExtValue(this.options.MinShutterSpeed);

                        break;

                    case "auto":
                        this.rbExposAutoShut.Checked = this.trackExposAutoShutMinSpeed.Enabled = true;

                        this.trackExposAutoShutMinSpeed.Value =
                            (int)
                            this.autoShutMinSpeedMappingTable.GetInValueByExtValue(this.options.MinShutterSpeed);

                        break;

                    case "manualpreset":
                        this.rbExposManual.Checked = this.trackExposManualShut.Enabled =
                        this.trackExposManualGain.Enabled = true;

                        this.trackExposManualShut.Value =
                            (int)this.manualShutterMappingTable.GetInValueByExtValue(this.options.ManualPresetShutter);

                        this.trackExposManualGain.Value =
                            (int)this.manualGainMappingTable.GetInValueByExtValue(this.options.ManualPresetAGCGain);

                        break;

                    // Matches any value longer than "shutterpriority" that starts with it. For
                    // example, "shutterpriority1_100" gives the suffix "1_100", which becomes
                    // "1/100" and is found by label, so the PAL slider goes to 6. A value that
                    // matches no case leaves every exposure radio unchecked.
                    case var representation when representation.Length > "shutterpriority".Length && representation.Substring(0, "shutterpriority".Length) == "shutterpriority":
                        this.rbExposShutPriority.Checked = true;

                        this.trackExposShutPriority.Value =
                            (int)
                            this.shutPriorityMappingTable.GetInValueByRepresentation(
                                representation.Substring("shutterpriority".Length).Replace("_", "/"));

                        this.trackExposShutPriority.Enabled = true;
                        break;
                }





                // Applied after the switch, so it also turns off the sliders that a "manualpreset"
                // value just enabled. This happens on cameras where IsNSA is set and the other
                // firmware-series flag is not.
                if (this.camera.IsNSA  && !this.camera.IsFirmwareSeries_bw20150429NSA)
                {
                    this.rbExposManual.Enabled = this.lblExposManualShutTitle.Enabled = this.trackExposManualShut.Enabled = this.lblExposManualShut.Enabled = this.lblExposManualGainTitle.Enabled = this.trackExposManualGain.Enabled = this.lblExposManualGain.Enabled = false;
                }


                // Combo index order must match the mapping in btOk_Click: 0 "0", 1 "flip", 2
                // "mirror", 3 "clockwise", 4 "rotate", 5 "counterclockwise". Each assignment
                // raises SelectedIndexChanged, which isInitMode keeps quiet.
                switch (this.options.Rotation)
                {
                    case "unsupported":
                        this.cbImageRotate.SelectedIndex = 0;
                        this.cbImageRotate.Enabled = false;
                        break;
                    case "0":
                        this.cbImageRotate.SelectedIndex = 0;
                        break;
                    case "flip":
                        this.cbImageRotate.SelectedIndex = 1;
                        break;
                    case "mirror":
                        this.cbImageRotate.SelectedIndex = 2;
                        break;
                    case "clockwise":
                        this.cbImageRotate.SelectedIndex = 3;
                        break;
                    case "rotate":
                        this.cbImageRotate.SelectedIndex = 4;
                        break;
                    case "counterclockwise":
                        this.cbImageRotate.SelectedIndex = 5;
                        break;
                    default:
                        this.cbImageRotate.SelectedIndex = 0;
                        this.cbImageRotate.Enabled = false;
                        break;
                }

                // The designer range of 1 to 11 is replaced by 0 to 127 before Value is set, so
                // any stored gain in that range is accepted. OK casts the value back to byte.
                this.trackRedGain.Minimum = 0;
                this.trackRedGain.Maximum = 127;
                this.trackRedGain.SmallChange = 1;
                this.trackRedGain.LargeChange = 10;
                this.trackRedGain.TickFrequency = 1;
                this.trackRedGain.Value = this.options.WBRedGain;

                this.trackBlueGain.Minimum = 0;
                this.trackBlueGain.Maximum = 127;
                this.trackBlueGain.SmallChange = 1;
                this.trackBlueGain.LargeChange = 10;
                this.trackBlueGain.TickFrequency = 1;
                this.trackBlueGain.Value = this.options.WBBlueGain;

                // Compared in lower case, so the "ATW" that OK writes is read back here as "atw".
                // Any value starting with "manual" selects manual and enables both gain sliders,
                // and OK later writes it back as plain "manual".
                switch (this.options.WhiteBalance.ToLower())
                {
                    case "auto":
                        this.rbWhiteBalAuto.Checked = true;
                        break;

                        case "atw":
                        this.rbWhiteBalATW.Checked = true;
                        break;

                    default:
                        if (this.options.WhiteBalance.ToLower().StartsWith("manual"))
                        {
                            this.rbWhiteBalManual.Checked = true;
                            this.trackRedGain.Enabled = this.trackBlueGain.Enabled = true;
                        }

                        break;
                }

                // The designer list holds four entries, indexes 0 to 3. A value of "4" or anything
                // unknown disables the box instead, and OK then leaves FunctionWDR unchanged.
                switch (this.options.FunctionWDR.ToLower())
                {
                    case "off":
                        this.cbFunctionWDR.SelectedIndex = 0;
                        break;
                    case "1":
                        this.cbFunctionWDR.SelectedIndex = 1;
                        break;
                    case "2":
                        this.cbFunctionWDR.SelectedIndex = 2;
                        break;
                    case "3":
                        this.cbFunctionWDR.SelectedIndex = 3;
                        break;
                    case "4":
                        this.cbFunctionWDR.Enabled = false;
                        break;
                    default:
                        this.cbFunctionWDR.Enabled = false;
                        break;
                }


                // Each RemoveAt(4) shifts the next item down into index 4. Four calls therefore
                // strip designer entries 4 to 7, the "spq" group, and leave only off, low, middle
                // and high.
                if (this.camera.IsFirmwareSeries_bw20141112NSA  || this.camera.CamModel == "BD4690RV" || this.camera.CamModel == "BD4690RVZ" || this.camera.IsFirmwareSeries_bw20150601NSZ || this.camera.IsFirmwareSeries_bw20151029NSP || this.camera.IsFirmwareSeries_bw20150915NSQ)
                {
                    this.cbFunction3DNR.Items.RemoveAt(4);
                    this.cbFunction3DNR.Items.RemoveAt(4);
                    this.cbFunction3DNR.Items.RemoveAt(4);
                    this.cbFunction3DNR.Items.RemoveAt(4);
                }

                // An unknown or empty value disables the box, so OK skips writing ThreeDNR.
                switch (this.options.ThreeDNR.ToLower())
                {
                    case "off":
                        this.cbFunction3DNR.SelectedIndex = 0;
                        break;
                    case "low":
                        this.cbFunction3DNR.SelectedIndex = 1;
                        break;
                    case "middle":
                        this.cbFunction3DNR.SelectedIndex = 2;
                        break;
                    case "high":
                        this.cbFunction3DNR.SelectedIndex = 3;
                        break;
                    case "spq":
                        this.cbFunction3DNR.SelectedIndex = 4;
                        break;

                    case "spq,3dnrlow":
                        this.cbFunction3DNR.SelectedIndex = 5;
                        break;

                    case "spq,3dnrmiddle":
                        this.cbFunction3DNR.SelectedIndex = 6;
                        break;

                        case "spq,3dnrhigh":
                        this.cbFunction3DNR.SelectedIndex = 7;
                        break;

                    default:
                        this.cbFunction3DNR.Enabled = false;
                        break;
                }

                // The IR list starts empty in the designer and is filled here only when the option
                // holds a value. An empty FunctionIR leaves the box disabled, and OK skips it.
                this.cbFunctionIR.Enabled = this.options.FunctionIR != "";

                if (this.cbFunctionIR.Enabled)
                    {
                        // Models taking this branch get six entries, and some also get Intelligent
                        // at the end. All other models get four entries, with Intelligent at index
                        // 3.
                        if (this.camera.CamModel.Contains("R") || (this.camera.CamModel.Contains("DV") && this.camera.CamModel != "BD4330DVH") || this.camera.CamModel == "BD46C" || this.camera.CamModel == "BD4640DR" || (this.camera.CamModel == "BD43CW" && this.camera.CamModel != "BD3590Z30"))
                        {
                            this.cbFunctionIR.Items.Add(Messages.Auto);
                            this.cbFunctionIR.Items.Add(Messages.On);
                            this.cbFunctionIR.Items.Add(Messages.Off);
                            this.cbFunctionIR.Items.Add(Messages.Lightsensor);
                            this.cbFunctionIR.Items.Add(Messages.IrOn);
                            this.cbFunctionIR.Items.Add(Messages.IrOff);

                            if (this.camera.CamModel != "BD4680" && this.camera.CamModel != "BD46C" && this.camera.CamModel != "BD4680DRZ" && this.camera.CamModel != "BD4680RVZ" && this.camera.CamModel != "BD4640RC" && this.camera.CamModel != "BD4640RCV" && this.camera.CamModel != "BD4640RCV2" && this.camera.CamModel != "BD4680DV" && this.camera.CamModel != "BD4680DVZ" && this.camera.CamModel != "BD4640DR" && this.camera.CamModel != "BD4680RV")
                            {
                                this.cbFunctionIR.Items.Add(Messages.Intelligent);
                            }
                        }
                        else
                        {
                            this.cbFunctionIR.Items.Add(Messages.Auto);
                            this.cbFunctionIR.Items.Add(Messages.On);
                            this.cbFunctionIR.Items.Add(Messages.Off);
                            this.cbFunctionIR.Items.Add(Messages.Intelligent);
                        }

                        switch (this.options.FunctionIR.ToLower())
                        {
                            case "auto":
                                this.cbFunctionIR.SelectedIndex = 0;
                                break;
                            case "manualon":
                                this.cbFunctionIR.SelectedIndex = 1;
                                break;
                            case "manualoff":
                                this.cbFunctionIR.SelectedIndex = 2;
                                break;
                            case "lightsensor":
                                this.cbFunctionIR.SelectedIndex = 3;
                                break;
                            case "lighton":
                                this.cbFunctionIR.SelectedIndex = 4;
                                break;
                            case "lightoff":
                                this.cbFunctionIR.SelectedIndex = 5;
                                break;
                            case "smart":
                                // "smart" picks the last item, which is Intelligent whenever that
                                // entry was added. In the four-item list this is index 3.
                                this.cbFunctionIR.SelectedIndex = this.cbFunctionIR.Items.Count - 1;
                                break;
                        }
                    }

                // Checked is loaded before the model test. A box disabled below still keeps the
                // stored value, and OK writes Checked back unconditionally.
                this.checkBoxBLC.Checked = this.options.BLC;

                // For one model, BLC stays enabled only when TVSystem_NSQ is ntsc_60 or pal_50;
                // every other mode of that model disables it.
                if (this.camera.CamModel == "BD4330RH" || this.camera.CamModel == "BD4640RCV2" || this.camera.CamModel == "BD4640DR" || this.camera.CamModel == "BD4680DV" || this.camera.CamModel == "BD4680DVZ" || this.camera.CamModel == "BD4680RV" || (this.camera.CamModel == "BD46C" && this.options.TVSystem_NSQ != TVSystem_NSQ.ntsc_60 && this.options.TVSystem_NSQ != TVSystem_NSQ.pal_50))
                {
                    this.checkBoxBLC.Enabled = false;
                }

                // ePTZ can be toggled only when the current profile name contains "H264-1" and the
                // camera reports ePTZ enabled. Its checked state is read from the wrapper only
                // when ePTZ is supported.
                checkBox1.Enabled = camera.CurrentProfile.Name.Contains("H264-1") && camera.IsEPTZEnabled;

                if (camera.isEPTZSupported)
                {
                    checkBox1.Checked = camera.ePTZWrapper.EPTZSwitched;
                }
                    // Cleared last, so rotate changes the user makes from now on go through the
                    // unsupported-rotation check.
                    this.isInitMode = false;
            }
        }

        /// <summary>
        /// Copies control states into options and camera in a fixed order: rotation, exposure,
        /// white balance, audio, WDR, 3DNR, IR, BLC, stream state, RTSP, ePTZ, profiles.
        /// DialogResult is set only at the end, so any exception is published and the form stays
        /// open. Values written before the failing step remain in options.
        /// </summary>
        private void btOk_Click(object sender, EventArgs e)
        {
            try
            {
                #region Rotate

                // The guard tests the stored string, not the combo's Enabled state. An
                // unrecognised rotation value that Load showed as a disabled index 0 is therefore
                // written back as "0".
                if (this.options.Rotation != "unsupported")
                {
                    switch (this.cbImageRotate.SelectedIndex)
                    {
                        case 0:
                            this.options.Rotation = "0";
                            break;
                        case 1:
                            this.options.Rotation = "flip";
                            break;
                        case 2:
                            this.options.Rotation = "mirror";
                            break;
                        case 3:
                            this.options.Rotation = "clockwise";
                            break;
                        case 4:
                            this.options.Rotation = "rotate";
                            break;
                        case 5:
                            this.options.Rotation = "counterclockwise";
                            break;
                    }
                }

                #endregion

                #region Exposure

                // Only the checked mode writes its values, and each slider is read only while
                // enabled. For example, on a camera where Load disabled the manual group, a
                // checked manual radio still writes "manualpreset" but keeps the old shutter and
                // gain values.
                if (this.rbExposAutoIris.Checked)
                {
                    this.options.Exposure = "autoiris";

                    if (this.trackExposAutoIrisMinSpeed.Enabled)
                    {
                        this.options.MinShutterSpeed =
                            (int)
                            this.autoIrisMinSpeedMappingTable.GetExtValueByInValue(
                                this.trackExposAutoIrisMinSpeed.Value);
                    }
                }
                else if (this.rbExposAutoShut.Checked)
                {
                    this.options.Exposure = "auto";

                    if (this.trackExposAutoShutMinSpeed.Enabled)
                    {
                        this.options.MinShutterSpeed =
                            (int)
                            this.autoShutMinSpeedMappingTable.GetExtValueByInValue(
                                this.trackExposAutoShutMinSpeed.Value);
                    }
                }
                else if (this.rbExposShutPriority.Checked)
                {
                    // Built from the label text so Load's pattern case can parse it back. PAL
                    // position 6 has the label "1/100", which gives "shutterpriority1_100".
                    this.options.Exposure = "shutterpriority" +
                                            this.shutPriorityMappingTable.GetRepresentation(
                                                this.trackExposShutPriority.Value).Replace("/", "_");
                }
                else if (this.rbExposManual.Checked)
                {
                    this.options.Exposure = "manualpreset";

                    if (this.trackExposManualShut.Enabled)
                    {
                        this.options.ManualPresetShutter =
                            (int)
                            this.manualShutterMappingTable.GetExtValueByInValue(this.trackExposManualShut.Value);
                    }

                    if (this.trackExposManualGain.Enabled)
                    {
                        this.options.ManualPresetAGCGain =
                            (int)this.manualGainMappingTable.GetExtValueByInValue(this.trackExposManualGain.Value);
                    }
                }

                #endregion

                #region White balance

                if (this.rbWhiteBalAuto.Checked)
                {
                    this.options.WhiteBalance = "auto";
                }
                else if (this.rbWhiteBalATW.Checked)
                {
                    this.options.WhiteBalance = "ATW";
                }
                else if (this.rbWhiteBalManual.Checked)
                {
                    // A stored value such as "manual…" with a suffix is replaced by plain
                    // "manual". Load's prefix test still accepts it on the next open.
                    this.options.WhiteBalance = "manual";

                    if (this.trackBlueGain.Enabled)
                    {
                        this.options.WBBlueGain = (byte)this.trackBlueGain.Value;
                    }

                    if (this.trackRedGain.Enabled)
                    {
                        this.options.WBRedGain = (byte)this.trackRedGain.Value;
                    }
                }

                #endregion

                #region Sound

                this.options.AudioFormat = this.baseSettingsControl.AudioFormat;
                this.options.AudioBitrate = this.baseSettingsControl.AudioBitrate;

                #endregion

                #region WDR

                // Skipped when Load disabled the box for a "4" or unknown value, so that stored
                // value survives unchanged.
                if (this.cbFunctionWDR.Enabled)
                {
                    switch (this.cbFunctionWDR.SelectedIndex)
                    {
                        case 0:
                            this.options.FunctionWDR = "off";
                            break;
                        case 1:
                            this.options.FunctionWDR = "1";
                            break;
                        case 2:
                            this.options.FunctionWDR = "2";
                            break;
                        case 3:
                            this.options.FunctionWDR = "3";
                            break;
                        case 4:
                            this.options.FunctionWDR = "4";
                            break;
                    }
                }

                #endregion

                #region 3DNR

                // Index meanings follow the full eight-item designer list. On cameras where Load
                // removed the spq entries, only indexes 0 to 3 can be selected.
                if (this.cbFunction3DNR.Enabled)
                {
                    switch (this.cbFunction3DNR.SelectedIndex)
                    {
                        case 0:
                            this.options.ThreeDNR = "off";
                            break;
                        case 1:
                            this.options.ThreeDNR = "low";
                            break;
                        case 2:
                            this.options.ThreeDNR = "middle";
                            break;
                        case 3:
                            this.options.ThreeDNR = "high";
                            break;
                        case 4:
                            this.options.ThreeDNR = "spq";
                            break;

                        case 5:
                            this.options.ThreeDNR = "spq,3dnrlow";
                            break;

                        case 6:
                            this.options.ThreeDNR = "spq,3dnrmiddle";
                            break;

                        case 7:
                            this.options.ThreeDNR = "spq,3dnrhigh";
                            break;
                    }
                }

                #endregion

                #region IR

                if (this.cbFunctionIR.Enabled)
                {
                    // The last-item test only counts when Intelligent is in the list. In the
                    // four-item list, index 3 writes "smart"; in the six-item list without
                    // Intelligent, index 5 falls through to the switch and writes "lightoff".
                    if (this.cbFunctionIR.SelectedIndex == this.cbFunctionIR.Items.Count - 1
                        && this.cbFunctionIR.Items.Contains(Messages.Intelligent))
                    {
                        this.options.FunctionIR = "smart";
                    }
                    else
                    {
                        switch (this.cbFunctionIR.SelectedIndex)
                        {
                            case 0:
                                this.options.FunctionIR = "auto";
                                break;
                            case 1:
                                this.options.FunctionIR = "manualon";
                                break;
                            case 2:
                                this.options.FunctionIR = "manualoff";
                                break;
                            case 3:
                                this.options.FunctionIR = "lightsensor";
                                break;
                            case 4:
                                this.options.FunctionIR = "lighton";
                                break;
                            case 5:
                                this.options.FunctionIR = "lightoff";
                                break;
                        }
                    }
                }

                #endregion

                this.options.BLC = this.checkBoxBLC.Checked;

                this.camera.SpecialParams.StreamDisplayState = this.baseSettingsControl.VideoStreamDisplayState;
                this.camera.SpecialParams.IsImageCropEnabled = this.baseSettingsControl.ImageCropType;
                this.options.RtspEnabled = this.baseSettingsControl.RtspEnabled;
                // The transport protocol is copied only when RTSP is on, so turning RTSP off keeps
                // the last protocol in options.
                if (this.options.RtspEnabled)
                {
                    this.options.TransportProtocolType = this.baseSettingsControl.TransportProtocolType;
                }
                // The camera is notified only on an actual change. EPTZSUserSwitched is set before
                // ePTZEnabledChanged runs, so the flag is already set during that call.
                if (camera.ePTZWrapper != null)
                {
                    if (camera.ePTZWrapper.EPTZSwitched != checkBox1.Checked )
                    {
                        this.camera.ePTZWrapper.EPTZSUserSwitched = true;
                        this.camera.ePTZEnabledChanged(checkBox1.Checked);
                    }
                }
                #region Profiles

                this.camera.CurrentProfile = this.baseSettingsControl.NewCurrentProfile;
                this.camera.AvailableProfiles = this.baseSettingsControl.NewAvailableProfiles;
          
                #endregion
                
                // Setting DialogResult on a modal form closes it. The OK button has no
                // DialogResult of its own, so this line decides whether the dialog closes.
                this.camera.NeedReconnect = true;
                this.DialogResult = DialogResult.OK;
            }
            catch (Exception ex)
            {
                ExceptionManager.Publish(ex);
            }
        }

        /// <summary>
        /// Resets a subset of settings. Resolutions, H.264 bitrate and MJPEG quality go straight
        /// into options, so they stay changed even if the user then presses Cancel. The other
        /// defaults change only controls and reach options only through OK.
        /// </summary>
        private void btDefaultVideoSettings_Click(object sender, EventArgs e)
        {
            // A resolution is reset only when it is already defined, so a stream without a defined
            // resolution stays undefined.
            if (this.options.ResolutionRepresentation_H264 != VideoResolution.UndefinedRepresentation)
            {
                this.options.ResolutionRepresentation_H264 = "1280x720";
            }

            if (this.options.ResolutionRepresentation_MJPEG != VideoResolution.UndefinedRepresentation)
            {
                this.options.ResolutionRepresentation_MJPEG = "1280x720";
            }

            this.baseSettingsControl.SetDefaultSettings();

            this.options.Bitrate_H264 = 2048;
            this.options.MjpegQFactor = 35;
            this.cbImageRotate.SelectedIndex = 0;

            // Same start positions as Load uses: one below the last row for both auto sliders, the
            // last row for shutter priority, and 9 for manual shutter.
            this.trackExposAutoIrisMinSpeed.Value = this.autoIrisMinSpeedMappingTable.Count - 1;
            this.trackExposAutoShutMinSpeed.Value = this.autoShutMinSpeedMappingTable.Count - 1;
            this.trackExposShutPriority.Value = this.shutPriorityMappingTable.Count;
         	this.trackExposManualShut.Value = 9;
            // Setting Checked from code does not raise Click, so rbExposuse_CheckedChanged does
            // not run. Slider Enabled states stay as they were, and OK writes the auto-shutter
            // minimum only if that slider is already enabled.
            this.rbExposAutoShut.Checked = true;

            this.rbWhiteBalAuto.Checked = true;
            this.trackBlueGain.Enabled = this.trackRedGain.Enabled = false;
            // Both gains go to 0, the bottom of the 0 to 127 range that Load set. They are
            // disabled because auto white balance is now checked.
            this.trackBlueGain.Value = this.trackRedGain.Value = 0;
        }

        /// <summary>
        /// Handles Click for all four exposure radios. It enables only the sliders of the checked
        /// mode, and OK reads only enabled sliders. With no radio checked, every exposure slider is
        /// disabled.
        /// </summary>
        private void rbExposuse_CheckedChanged(object sender, EventArgs e)
        {
            if (this.rbExposAutoIris.Checked)
            {
                this.trackExposAutoIrisMinSpeed.Enabled = true;
                this.trackExposAutoShutMinSpeed.Enabled =
                this.trackExposShutPriority.Enabled =
                this.trackExposManualShut.Enabled = this.trackExposManualGain.Enabled = false;
            }
            else if (this.rbExposAutoShut.Checked)
            {
                this.trackExposAutoShutMinSpeed.Enabled = true;

                this.trackExposAutoIrisMinSpeed.Enabled =
                this.trackExposShutPriority.Enabled =
                this.trackExposManualShut.Enabled = this.trackExposManualGain.Enabled = false;
            }
            else if (this.rbExposShutPriority.Checked)
            {
                this.trackExposShutPriority.Enabled = true;

                this.trackExposAutoIrisMinSpeed.Enabled =
                this.trackExposAutoShutMinSpeed.Enabled =
                this.trackExposManualShut.Enabled = this.trackExposManualGain.Enabled = false;
            }
            else if (this.rbExposManual.Checked)
            {
                this.trackExposManualShut.Enabled = this.trackExposManualGain.Enabled = true;

                this.trackExposAutoIrisMinSpeed.Enabled =
                this.trackExposAutoShutMinSpeed.Enabled = this.trackExposShutPriority.Enabled = false;
            }
            else
            {
                this.trackExposAutoIrisMinSpeed.Enabled =
                this.trackExposAutoShutMinSpeed.Enabled = this.trackExposShutPriority.Enabled = this.trackExposManualGain.Enabled = this.trackExposManualShut.Enabled = false;
            }
        }

        /// <summary>
        /// Handles Click for the three white-balance radios. Both gain sliders follow the manual
        /// radio, so OK writes gains only in manual mode.
        /// </summary>
        private void rbWhiteBalans_Click(object sender, EventArgs e)
        {
            this.trackBlueGain.Enabled = this.trackRedGain.Enabled = this.rbWhiteBalManual.Checked;
        }

        /// <summary>
        /// Shows the label text for the current position. If the table is not built yet or has no
        /// row for the position, the catch shows "??" instead of throwing.
        /// </summary>
        private void trackExposAutoIrisMinSpeed_ValueChanged(object sender, EventArgs e)
        {
            try
            {
                this.lblExposAutoIrisMinSpeed.Text = this.autoIrisMinSpeedMappingTable.GetRepresentation(this.trackExposAutoIrisMinSpeed.Value);
            }
            catch
            {
                this.lblExposAutoIrisMinSpeed.Text = "??";
            }
        }

        private void trackExposAutoShutMinSpeed_ValueChanged(object sender, EventArgs e)
        {
            try
            {
                this.lblExposAutoShutMinSpeed.Text = this.autoShutMinSpeedMappingTable.GetRepresentation(this.trackExposAutoShutMinSpeed.Value);
            }
            catch
            {
                this.lblExposAutoShutMinSpeed.Text = "??";
            }
        }

        private void trackExposShutPriority_ValueChanged(object sender, EventArgs e)
        {
            try
            {
                // Uses the sender as the slider. A null from the cast or a missing row ends in the
                // catch, which shows "??".
                this.lblExposShutPriority.Text = this.shutPriorityMappingTable.GetRepresentation((sender as TrackBar).Value);
            }
            catch
            {
                this.lblExposShutPriority.Text = "??";
            }
        }

        private void trackExposManualShut_ValueChanged(object sender, EventArgs e)
        {
            try
            {
                this.lblExposManualShut.Text = this.manualShutterMappingTable.GetRepresentation((sender as TrackBar).Value);
            }
            catch
            {
                this.lblExposManualShut.Text = "??";
            }
        }

        private void trackExposManualGain_ValueChanged(object sender, EventArgs e)
        {
            try
            {
                this.lblExposManualGain.Text = this.manualGainMappingTable.GetRepresentation((sender as TrackBar).Value);
            }
            catch
            {
                this.lblExposManualGain.Text = "??";
            }
        }

        /// <summary>
        /// Shows the raw slider value, because white-balance gains have no mapping table.
        /// </summary>
        private void trackRedGain_ValueChanged(object sender, EventArgs e)
        {
            try
            {
                this.lbRGainVal.Text = (sender as TrackBar).Value.ToString();
            }
            catch
            {
                this.lbRGainVal.Text = "??";
            }
        }

        private void trackBlueGain_ValueChanged(object sender, EventArgs e)
        {
            try
            {
                this.lbBGainVal.Text = (sender as TrackBar).Value.ToString();
            }
            catch
            {
                this.lbBGainVal.Text = "??";
            }
        }

        /// <summary>
        /// Applies only after Load has finished. For the three listed models, while MJPEG is
        /// enabled in the base control, indexes 3 and 5 ("clockwise" and "counterclockwise" in OK's
        /// mapping) show a warning and revert to 0. The revert raises this handler again with index
        /// 0, which passes.
        /// </summary>
        private void cbImageRotate_SelectedIndexChanged(object sender, EventArgs e)
        {
            if (!this.isInitMode)
            {
                int selectedIndex = (sender as ComboBox).SelectedIndex;
                if (this.camera.CamModel == "BD3570DVZ" || this.camera.CamModel == "BD4370DV" || this.camera.CamModel == "BD4330DV")
                {
                    if (this.baseSettingsControl.IsMjpegEnabled)
                    {
                        if (selectedIndex == 3 || selectedIndex == 5)
                        {
                            MessageBox.Show(Messages.MSG_RotateNotSupported, Messages.Warning,
                            MessageBoxButtons.OK);
                            (sender as ComboBox).SelectedIndex = 0;
                        }
                    }
                }
            }
        }

        #endregion

        #region Visuals

        /// <summary>
        /// Disposes the designer component container along with the form.
        /// </summary>
        protected override void Dispose(bool disposing) {
			if( disposing && (components != null) ) {
				components.Dispose();
			}
			base.Dispose( disposing );
		}

        /// <summary>
        /// Builds the controls and wires the handlers; text and layout come from resources. The
        /// slider ranges set here are replaced in Load. Cancel carries DialogResult.Cancel, so it
        /// closes the dialog without writing anything, while OK relies on btOk_Click to set the
        /// result.
        /// </summary>
        private void InitializeComponent()
        {
            System.ComponentModel.ComponentResourceManager resources = new System.ComponentModel.ComponentResourceManager(typeof(VideoSetForm_bw20120628NSA));
            this.btOk = new System.Windows.Forms.Button();
            this.btCancel = new System.Windows.Forms.Button();
            this.tcVideoSettings = new System.Windows.Forms.TabControl();
            this.tpBaseVideo = new System.Windows.Forms.TabPage();
            this.tpAdvanced = new System.Windows.Forms.TabPage();
            this.checkBoxBLC = new System.Windows.Forms.CheckBox();
            this.label11 = new System.Windows.Forms.Label();
            this.cbFunction3DNR = new System.Windows.Forms.ComboBox();
            this.label10 = new System.Windows.Forms.Label();
            this.cbFunctionWDR = new System.Windows.Forms.ComboBox();
            this.label9 = new System.Windows.Forms.Label();
            this.cbFunctionIR = new System.Windows.Forms.ComboBox();
            this.label7 = new System.Windows.Forms.Label();
            this.panel3 = new System.Windows.Forms.Panel();
            this.lbWbRed = new System.Windows.Forms.Label();
            this.lbBGainVal = new System.Windows.Forms.Label();
            this.lbWbBlue = new System.Windows.Forms.Label();
            this.rbWhiteBalATW = new System.Windows.Forms.RadioButton();
            this.lbRGainVal = new System.Windows.Forms.Label();
            this.trackRedGain = new System.Windows.Forms.TrackBar();
            this.rbWhiteBalManual = new System.Windows.Forms.RadioButton();
            this.rbWhiteBalAuto = new System.Windows.Forms.RadioButton();
            this.trackBlueGain = new System.Windows.Forms.TrackBar();
            this.panel4 = new System.Windows.Forms.Panel();
            this.lblExposManualGain = new System.Windows.Forms.Label();
            this.lblExposManualGainTitle = new System.Windows.Forms.Label();
            this.lblExposManualShutTitle = new System.Windows.Forms.Label();
            this.trackExposAutoIrisMinSpeed = new System.Windows.Forms.TrackBar();
            this.label13 = new System.Windows.Forms.Label();
            this.trackExposManualGain = new System.Windows.Forms.TrackBar();
            this.lblExposAutoShutMinSpeed = new System.Windows.Forms.Label();
            this.label4 = new System.Windows.Forms.Label();
            this.rbExposAutoShut = new System.Windows.Forms.RadioButton();
            this.lblExposAutoIrisMinSpeed = new System.Windows.Forms.Label();
            this.lblExposManualShut = new System.Windows.Forms.Label();
            this.lblExposShutPriority = new System.Windows.Forms.Label();
            this.trackExposManualShut = new System.Windows.Forms.TrackBar();
            this.trackExposShutPriority = new System.Windows.Forms.TrackBar();
            this.rbExposManual = new System.Windows.Forms.RadioButton();
            this.rbExposShutPriority = new System.Windows.Forms.RadioButton();
            this.rbExposAutoIris = new System.Windows.Forms.RadioButton();
            this.trackExposAutoShutMinSpeed = new System.Windows.Forms.TrackBar();
            this.label8 = new System.Windows.Forms.Label();
            this.label6 = new System.Windows.Forms.Label();
            this.cbImageRotate = new System.Windows.Forms.ComboBox();
            this.label5 = new System.Windows.Forms.Label();
            this.btDefaultVideoSettings = new System.Windows.Forms.Button();
            this.checkBox1 = new System.Windows.Forms.CheckBox();
            this.ePTZlable = new System.Windows.Forms.Label();
            this.tcVideoSettings.SuspendLayout();
            this.tpAdvanced.SuspendLayout();
            this.panel3.SuspendLayout();
            ((System.ComponentModel.ISupportInitialize)(this.trackRedGain)).BeginInit();
            ((System.ComponentModel.ISupportInitialize)(this.trackBlueGain)).BeginInit();
            this.panel4.SuspendLayout();
            ((System.ComponentModel.ISupportInitialize)(this.trackExposAutoIrisMinSpeed)).BeginInit();
            ((System.ComponentModel.ISupportInitialize)(this.trackExposManualGain)).BeginInit();
            ((System.ComponentModel.ISupportInitialize)(this.trackExposManualShut)).BeginInit();
            ((System.ComponentModel.ISupportInitialize)(this.trackExposShutPriority)).BeginInit();
            ((System.ComponentModel.ISupportInitialize)(this.trackExposAutoShutMinSpeed)).BeginInit();
            this.SuspendLayout();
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
            this.tcVideoSettings.Name = "tcVideoSettings";
            this.tcVideoSettings.SelectedIndex = 0;
            // 
            // tpBaseVideo
            // 
            this.tpBaseVideo.BackColor = System.Drawing.SystemColors.Control;
            resources.ApplyResources(this.tpBaseVideo, "tpBaseVideo");
            this.tpBaseVideo.Name = "tpBaseVideo";
            // 
            // tpAdvanced
            // 
            this.tpAdvanced.BackColor = System.Drawing.SystemColors.Control;
            this.tpAdvanced.Controls.Add(this.ePTZlable);
            this.tpAdvanced.Controls.Add(this.checkBox1);
            this.tpAdvanced.Controls.Add(this.checkBoxBLC);
            this.tpAdvanced.Controls.Add(this.label11);
            this.tpAdvanced.Controls.Add(this.cbFunction3DNR);
            this.tpAdvanced.Controls.Add(this.label10);
            this.tpAdvanced.Controls.Add(this.cbFunctionWDR);
            this.tpAdvanced.Controls.Add(this.label9);
            this.tpAdvanced.Controls.Add(this.cbFunctionIR);
            this.tpAdvanced.Controls.Add(this.label7);
            this.tpAdvanced.Controls.Add(this.panel3);
            this.tpAdvanced.Controls.Add(this.panel4);
            this.tpAdvanced.Controls.Add(this.label8);
            this.tpAdvanced.Controls.Add(this.label6);
            this.tpAdvanced.Controls.Add(this.cbImageRotate);
            this.tpAdvanced.Controls.Add(this.label5);
            resources.ApplyResources(this.tpAdvanced, "tpAdvanced");
            this.tpAdvanced.Name = "tpAdvanced";
            // 
            // checkBoxBLC
            // 
            resources.ApplyResources(this.checkBoxBLC, "checkBoxBLC");
            this.checkBoxBLC.Name = "checkBoxBLC";
            this.checkBoxBLC.UseVisualStyleBackColor = true;
            // 
            // label11
            // 
            resources.ApplyResources(this.label11, "label11");
            this.label11.Name = "label11";
            // 
            // cbFunction3DNR
            // 
            this.cbFunction3DNR.DropDownStyle = System.Windows.Forms.ComboBoxStyle.DropDownList;
            this.cbFunction3DNR.FormattingEnabled = true;
            this.cbFunction3DNR.Items.AddRange(new object[] {
            resources.GetString("cbFunction3DNR.Items"),
            resources.GetString("cbFunction3DNR.Items1"),
            resources.GetString("cbFunction3DNR.Items2"),
            resources.GetString("cbFunction3DNR.Items3"),
            resources.GetString("cbFunction3DNR.Items4"),
            resources.GetString("cbFunction3DNR.Items5"),
            resources.GetString("cbFunction3DNR.Items6"),
            resources.GetString("cbFunction3DNR.Items7")});
            resources.ApplyResources(this.cbFunction3DNR, "cbFunction3DNR");
            this.cbFunction3DNR.Name = "cbFunction3DNR";
            // 
            // label10
            // 
            resources.ApplyResources(this.label10, "label10");
            this.label10.Name = "label10";
            // 
            // cbFunctionWDR
            // 
            this.cbFunctionWDR.DropDownStyle = System.Windows.Forms.ComboBoxStyle.DropDownList;
            this.cbFunctionWDR.FormattingEnabled = true;
            this.cbFunctionWDR.Items.AddRange(new object[] {
            resources.GetString("cbFunctionWDR.Items"),
            resources.GetString("cbFunctionWDR.Items1"),
            resources.GetString("cbFunctionWDR.Items2"),
            resources.GetString("cbFunctionWDR.Items3")});
            resources.ApplyResources(this.cbFunctionWDR, "cbFunctionWDR");
            this.cbFunctionWDR.Name = "cbFunctionWDR";
            // 
            // label9
            // 
            resources.ApplyResources(this.label9, "label9");
            this.label9.Name = "label9";
            // 
            // cbFunctionIR
            // 
            this.cbFunctionIR.DropDownStyle = System.Windows.Forms.ComboBoxStyle.DropDownList;
            this.cbFunctionIR.FormattingEnabled = true;
            resources.ApplyResources(this.cbFunctionIR, "cbFunctionIR");
            this.cbFunctionIR.Name = "cbFunctionIR";
            // 
            // label7
            // 
            resources.ApplyResources(this.label7, "label7");
            this.label7.Name = "label7";
            // 
            // panel3
            // 
            resources.ApplyResources(this.panel3, "panel3");
            this.panel3.Controls.Add(this.lbWbRed);
            this.panel3.Controls.Add(this.lbBGainVal);
            this.panel3.Controls.Add(this.lbWbBlue);
            this.panel3.Controls.Add(this.rbWhiteBalATW);
            this.panel3.Controls.Add(this.lbRGainVal);
            this.panel3.Controls.Add(this.trackRedGain);
            this.panel3.Controls.Add(this.rbWhiteBalManual);
            this.panel3.Controls.Add(this.rbWhiteBalAuto);
            this.panel3.Controls.Add(this.trackBlueGain);
            this.panel3.Name = "panel3";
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
            this.trackRedGain.Maximum = 11;
            this.trackRedGain.Minimum = 1;
            this.trackRedGain.Name = "trackRedGain";
            this.trackRedGain.TabStop = false;
            this.trackRedGain.TickStyle = System.Windows.Forms.TickStyle.TopLeft;
            this.trackRedGain.Value = 1;
            this.trackRedGain.ValueChanged += new System.EventHandler(this.trackRedGain_ValueChanged);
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
            // trackBlueGain
            // 
            resources.ApplyResources(this.trackBlueGain, "trackBlueGain");
            this.trackBlueGain.Name = "trackBlueGain";
            this.trackBlueGain.TabStop = false;
            this.trackBlueGain.TickStyle = System.Windows.Forms.TickStyle.TopLeft;
            this.trackBlueGain.ValueChanged += new System.EventHandler(this.trackBlueGain_ValueChanged);
            // 
            // panel4
            // 
            resources.ApplyResources(this.panel4, "panel4");
            this.panel4.Controls.Add(this.lblExposManualGain);
            this.panel4.Controls.Add(this.lblExposManualGainTitle);
            this.panel4.Controls.Add(this.lblExposManualShutTitle);
            this.panel4.Controls.Add(this.trackExposAutoIrisMinSpeed);
            this.panel4.Controls.Add(this.label13);
            this.panel4.Controls.Add(this.trackExposManualGain);
            this.panel4.Controls.Add(this.lblExposAutoShutMinSpeed);
            this.panel4.Controls.Add(this.label4);
            this.panel4.Controls.Add(this.rbExposAutoShut);
            this.panel4.Controls.Add(this.lblExposAutoIrisMinSpeed);
            this.panel4.Controls.Add(this.lblExposManualShut);
            this.panel4.Controls.Add(this.lblExposShutPriority);
            this.panel4.Controls.Add(this.trackExposManualShut);
            this.panel4.Controls.Add(this.trackExposShutPriority);
            this.panel4.Controls.Add(this.rbExposManual);
            this.panel4.Controls.Add(this.rbExposShutPriority);
            this.panel4.Controls.Add(this.rbExposAutoIris);
            this.panel4.Controls.Add(this.trackExposAutoShutMinSpeed);
            this.panel4.Name = "panel4";
            // 
            // lblExposManualGain
            // 
            resources.ApplyResources(this.lblExposManualGain, "lblExposManualGain");
            this.lblExposManualGain.Name = "lblExposManualGain";
            // 
            // lblExposManualGainTitle
            // 
            resources.ApplyResources(this.lblExposManualGainTitle, "lblExposManualGainTitle");
            this.lblExposManualGainTitle.Name = "lblExposManualGainTitle";
            // 
            // lblExposManualShutTitle
            // 
            resources.ApplyResources(this.lblExposManualShutTitle, "lblExposManualShutTitle");
            this.lblExposManualShutTitle.Name = "lblExposManualShutTitle";
            // 
            // trackExposAutoIrisMinSpeed
            // 
            resources.ApplyResources(this.trackExposAutoIrisMinSpeed, "trackExposAutoIrisMinSpeed");
            this.trackExposAutoIrisMinSpeed.BackColor = System.Drawing.SystemColors.Control;
            this.trackExposAutoIrisMinSpeed.LargeChange = 1;
            this.trackExposAutoIrisMinSpeed.Maximum = 6;
            this.trackExposAutoIrisMinSpeed.Minimum = 1;
            this.trackExposAutoIrisMinSpeed.Name = "trackExposAutoIrisMinSpeed";
            this.trackExposAutoIrisMinSpeed.TabStop = false;
            this.trackExposAutoIrisMinSpeed.TickStyle = System.Windows.Forms.TickStyle.TopLeft;
            this.trackExposAutoIrisMinSpeed.Value = 1;
            this.trackExposAutoIrisMinSpeed.ValueChanged += new System.EventHandler(this.trackExposAutoIrisMinSpeed_ValueChanged);
            // 
            // label13
            // 
            resources.ApplyResources(this.label13, "label13");
            this.label13.Name = "label13";
            // 
            // trackExposManualGain
            // 
            resources.ApplyResources(this.trackExposManualGain, "trackExposManualGain");
            this.trackExposManualGain.BackColor = System.Drawing.SystemColors.Control;
            this.trackExposManualGain.LargeChange = 1;
            this.trackExposManualGain.Maximum = 16;
            this.trackExposManualGain.Minimum = 1;
            this.trackExposManualGain.Name = "trackExposManualGain";
            this.trackExposManualGain.TabStop = false;
            this.trackExposManualGain.TickStyle = System.Windows.Forms.TickStyle.TopLeft;
            this.trackExposManualGain.Value = 1;
            this.trackExposManualGain.ValueChanged += new System.EventHandler(this.trackExposManualGain_ValueChanged);
            // 
            // lblExposAutoShutMinSpeed
            // 
            resources.ApplyResources(this.lblExposAutoShutMinSpeed, "lblExposAutoShutMinSpeed");
            this.lblExposAutoShutMinSpeed.Name = "lblExposAutoShutMinSpeed";
            // 
            // label4
            // 
            resources.ApplyResources(this.label4, "label4");
            this.label4.Name = "label4";
            // 
            // rbExposAutoShut
            // 
            resources.ApplyResources(this.rbExposAutoShut, "rbExposAutoShut");
            this.rbExposAutoShut.Name = "rbExposAutoShut";
            this.rbExposAutoShut.TabStop = true;
            this.rbExposAutoShut.UseVisualStyleBackColor = true;
            this.rbExposAutoShut.Click += new System.EventHandler(this.rbExposuse_CheckedChanged);
            // 
            // lblExposAutoIrisMinSpeed
            // 
            resources.ApplyResources(this.lblExposAutoIrisMinSpeed, "lblExposAutoIrisMinSpeed");
            this.lblExposAutoIrisMinSpeed.Name = "lblExposAutoIrisMinSpeed";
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
            // rbExposAutoIris
            // 
            resources.ApplyResources(this.rbExposAutoIris, "rbExposAutoIris");
            this.rbExposAutoIris.Name = "rbExposAutoIris";
            this.rbExposAutoIris.TabStop = true;
            this.rbExposAutoIris.UseVisualStyleBackColor = true;
            this.rbExposAutoIris.Click += new System.EventHandler(this.rbExposuse_CheckedChanged);
            // 
            // trackExposAutoShutMinSpeed
            // 
            resources.ApplyResources(this.trackExposAutoShutMinSpeed, "trackExposAutoShutMinSpeed");
            this.trackExposAutoShutMinSpeed.BackColor = System.Drawing.SystemColors.Control;
            this.trackExposAutoShutMinSpeed.LargeChange = 1;
            this.trackExposAutoShutMinSpeed.Maximum = 6;
            this.trackExposAutoShutMinSpeed.Minimum = 1;
            this.trackExposAutoShutMinSpeed.Name = "trackExposAutoShutMinSpeed";
            this.trackExposAutoShutMinSpeed.TabStop = false;
            this.trackExposAutoShutMinSpeed.TickStyle = System.Windows.Forms.TickStyle.TopLeft;
            this.trackExposAutoShutMinSpeed.Value = 1;
            this.trackExposAutoShutMinSpeed.ValueChanged += new System.EventHandler(this.trackExposAutoShutMinSpeed_ValueChanged);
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
            // cbImageRotate
            // 
            this.cbImageRotate.DropDownStyle = System.Windows.Forms.ComboBoxStyle.DropDownList;
            this.cbImageRotate.FormattingEnabled = true;
            this.cbImageRotate.Items.AddRange(new object[] {
            resources.GetString("cbImageRotate.Items"),
            resources.GetString("cbImageRotate.Items1"),
            resources.GetString("cbImageRotate.Items2"),
            resources.GetString("cbImageRotate.Items3"),
            resources.GetString("cbImageRotate.Items4"),
            resources.GetString("cbImageRotate.Items5")});
            resources.ApplyResources(this.cbImageRotate, "cbImageRotate");
            this.cbImageRotate.Name = "cbImageRotate";
            this.cbImageRotate.SelectedIndexChanged += new System.EventHandler(this.cbImageRotate_SelectedIndexChanged);
            // 
            // label5
            // 
            resources.ApplyResources(this.label5, "label5");
            this.label5.Name = "label5";
            // 
            // btDefaultVideoSettings
            // 
            resources.ApplyResources(this.btDefaultVideoSettings, "btDefaultVideoSettings");
            this.btDefaultVideoSettings.Name = "btDefaultVideoSettings";
            this.btDefaultVideoSettings.UseVisualStyleBackColor = true;
            this.btDefaultVideoSettings.Click += new System.EventHandler(this.btDefaultVideoSettings_Click);
            // 
            // checkBox1
            // 
            resources.ApplyResources(this.checkBox1, "checkBox1");
            this.checkBox1.Name = "checkBox1";
            this.checkBox1.UseVisualStyleBackColor = true;
            // 
            // ePTZlable
            // 
            resources.ApplyResources(this.ePTZlable, "ePTZlable");
            this.ePTZlable.Name = "ePTZlable";
            // 
            // VideoSetForm_bw20120628NSA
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
            this.Name = "VideoSetForm_bw20120628NSA";
            this.Load += new System.EventHandler(this.VideoSetForm_Load);
            this.tcVideoSettings.ResumeLayout(false);
            this.tpAdvanced.ResumeLayout(false);
            this.tpAdvanced.PerformLayout();
            this.panel3.ResumeLayout(false);
            this.panel3.PerformLayout();
            ((System.ComponentModel.ISupportInitialize)(this.trackRedGain)).EndInit();
            ((System.ComponentModel.ISupportInitialize)(this.trackBlueGain)).EndInit();
            this.panel4.ResumeLayout(false);
            this.panel4.PerformLayout();
            ((System.ComponentModel.ISupportInitialize)(this.trackExposAutoIrisMinSpeed)).EndInit();
            ((System.ComponentModel.ISupportInitialize)(this.trackExposManualGain)).EndInit();
            ((System.ComponentModel.ISupportInitialize)(this.trackExposManualShut)).EndInit();
            ((System.ComponentModel.ISupportInitialize)(this.trackExposShutPriority)).EndInit();
            ((System.ComponentModel.ISupportInitialize)(this.trackExposAutoShutMinSpeed)).EndInit();
            this.ResumeLayout(false);
        }

        #endregion

        #endregion
    }
}
