/*
 * Edits the per-channel sensor settings of a camera, with one tab per channel for up to four
 * channels. On Load, each channel's stored config is copied into that channel's tab: the schedule
 * table goes through FillShedule and the rest of the config through FillOtherControls. When the
 * user presses OK, each page is read back through MakeConfigFromPage and written into Config. The
 * Config and Camera properties are the shared state and must be assigned before the form is shown.
 * When Config.IsNewConfig is set, channel configs are first converted to the SENSOR_CONFIG and
 * TIME_SEGMENT shapes, so the rest of the form only ever handles those two types.
 */
using System;
using System.Collections;
using System.Collections.Specialized;
using System.Drawing;
using System.Windows.Forms;
using Peldatro.BSeries.CamSettings;
using OEMResources;
using Peldatro.Camera;


namespace b900Cam
{
    public partial class SensorForm : Form
    {
        /// <summary>
        /// Sets up the controls and the icon only; no channel data is loaded until the Load event
        /// runs.
        /// </summary>
        public SensorForm()
        {
            
            InitializeComponent();
            // Items here is the type from the OEMResources namespace imported above, not a control
            // on this form.
            Icon = Items.FormIcon;
        }

        /// <summary>
        /// Runs once when the form is first shown. By then the caller must have assigned both
        /// Config and Camera.
        /// </summary>
        private void SensorForm_Load(object sender, EventArgs e)
        {
            // Camera starts as null and Config starts as a default four-slot config, so showing
            // the form without assigning Camera always takes the else branch.
            if (Config != null && Camera != null)
            {
                InitControls(Config, Camera);
            }
            else
            {
                // The form is closed before the exception is thrown, so the caller gets a
                // SensorFormLoadException instead of a dialog with empty pages.
                Close();
                throw new SensorFormLoadException();
            }
        }

        
        /// <summary>
        /// Hides the controls a single-channel camera cannot use, removes the tabs for channels
        /// that do not exist, and then fills every remaining page from its stored config.
        /// </summary>
        private void InitControls(ChannelSensorConfig config, IAMCamera camera)
        {

            // With fewer than two channels, only the first output box stays visible, and copying
            // settings to other channels has no target.
            if (config.ChannelCount < 2)
            {
                cbCh1Out2.Visible = false;
                cbCh1Out3.Visible = false;
                cbCh1Out4.Visible = false;

                // Hiding this button also means btApplyForAllCh_Click can only run when at least
                // two channel pages exist.
                btApplyForAllCh.Visible = false;

            }


            // Pages are removed from the end only, so the tab index stays equal to the channel
            // number. btApplyForAllCh_Click depends on this when it uses SelectedIndex as a
            // channel.
            for (int i = 0; i < this.SensorMainTab.TabPages.Count; i++)
            {
                // The i-- makes the next pass look at the same index again, because RemoveAt
                // shifts the later pages down. With ChannelCount 2 and four pages: index 2 is
                // removed, i goes back to 1 and then forward to 2, the page now at index 2 is
                // removed, the count drops to 2, and the loop ends.
                if (i >= config.ChannelCount)
                    SensorMainTab.TabPages.RemoveAt(i--);

            }

            // Only channels below ChannelCount are filled. The pages that remain after the removal
            // above are exactly channels 0 to ChannelCount-1.
            for (uint i = 0; i < config.ChannelCount;i++)
            {
                // 获得当前通道的传感器状态

                if (config.IsNewConfig)
                {
                    // The new layout keeps its schedule in tSchTable1. It is converted to the
                    // TIME_SEGMENT array that FillShedule expects.
                    SENSOR_CONFIG_NEW conf1 = config.GetChannelConfigNew(i);
                    // FillShedule runs before FillOtherControls. Setting the day boxes first and
                    // the detect box last leaves the group-level Enabled state to the detect
                    // checkbox handler.
                    FillShedule(TIME_SEGMENT_NEW.ConvertToTimeSegment(conf1.tSchTable1), i);
                    
                    // The whole new-layout config is converted as well, so FillOtherControls reads
                    // the same SENSOR_CONFIG fields in both branches.
                    FillOtherControls(SENSOR_CONFIG_NEW.ConvertToSensorConfig(conf1), i);

                }
                else
                {
                    // The old layout already supplies SENSOR_CONFIG with its tSchTable, so no
                    // conversion is needed.
                    SENSOR_CONFIG conf = config.GetChannelConfig(i);

                    FillShedule(conf.tSchTable, i);
                    FillOtherControls(conf, i);
                }
            }


        }

        /// <summary>
        /// Copies one channel's schedule table into that channel's day checkboxes and start/finish
        /// time pickers. Channels outside 0 to 3 fall through the switch and change nothing.
        /// </summary>
        void FillShedule(TIME_SEGMENT[] time, uint channel)
        {

            // Each case reads the array by GUARD_TIME index. The table must therefore hold an
            // entry for every GUARD_TIME value used, or the indexer throws
            // IndexOutOfRangeException.
            switch (channel)
            {
                // Setting Checked raises CheckedChanged only when the value actually changes. In
                // that case cbCh1Monday_CheckedChanged enables or disables the matching pair of
                // pickers.
                case 0:
                {
                    // bDetectOpen is a byte, and Convert.ToBoolean turns any nonzero value into
                    // true. So 0 leaves the box unchecked, while 1 or 255 checks it.
                    cbCh1Everyday.Checked = Convert.ToBoolean(time[(int)GUARD_TIME.SUN_TO_SAT].bDetectOpen);
                    cbCh1Sunday.Checked = Convert.ToBoolean(time[(int)GUARD_TIME.SUN].bDetectOpen);
                    cbCh1Monday.Checked = Convert.ToBoolean(time[(int)GUARD_TIME.MON].bDetectOpen);
                    cbCh1Tuesday.Checked = Convert.ToBoolean(time[(int)GUARD_TIME.TUR].bDetectOpen);
                    cbCh1Wednesday.Checked = Convert.ToBoolean(time[(int)GUARD_TIME.WED].bDetectOpen);
                    cbCh1Thursday.Checked = Convert.ToBoolean(time[(int)GUARD_TIME.THU].bDetectOpen);
                    cbCh1Friday.Checked = Convert.ToBoolean(time[(int)GUARD_TIME.FRI].bDetectOpen);
                    cbCh1Saturday.Checked = Convert.ToBoolean(time[(int)GUARD_TIME.SAT].bDetectOpen);

	                // 时间
                    dtpCh1EverydayS.Value = new DateTime(2009, 1, 1,
                        Convert.ToInt32(time[(int)GUARD_TIME.SUN_TO_SAT].nBgnHour),
                        Convert.ToInt32(time[(int)GUARD_TIME.SUN_TO_SAT].nBgnMinute), 0, 0);

                    // The DateTime constructor throws ArgumentOutOfRangeException for an hour
                    // above 23 or a minute above 59, so a malformed segment stops the whole fill.
                    // For example, an end of 18:30 becomes 2009-01-01 18:30:00.
                    dtpCh1EverydayF.Value = new DateTime(2009, 1, 1,
                        Convert.ToInt32(time[(int)GUARD_TIME.SUN_TO_SAT].nEndHour),
                        Convert.ToInt32(time[(int)GUARD_TIME.SUN_TO_SAT].nEndMinute), 0, 0);

		            // Only Hour and Minute of these picker values are read back by
		            // MakeDayScheduleFromPage, so the date part never reaches the saved schedule.
		            dtpCh1SundayS.Value = new DateTime (2009, 1, 1, 
                        Convert.ToInt32(time[(int)GUARD_TIME.SUN ].nBgnHour), 
                        Convert.ToInt32(time[(int)GUARD_TIME.SUN ].nBgnMinute), 0, 0);

		            dtpCh1SundayF.Value = new DateTime (2009, 1, 1,
                        Convert.ToInt32(time[(int)GUARD_TIME.SUN ].nEndHour), 
                        Convert.ToInt32(time[(int)GUARD_TIME.SUN ].nEndMinute), 0, 0);

		            dtpCh1MondayS.Value = new DateTime (2009, 1, 1,
                        Convert.ToInt32(time[(int)GUARD_TIME.MON ].nBgnHour),
                        Convert.ToInt32(time[(int)GUARD_TIME.MON ].nBgnMinute), 0, 0);
		            
                    dtpCh1MondayF.Value = new DateTime (2009, 1, 1,
                        Convert.ToInt32(time[(int)GUARD_TIME.MON ].nEndHour), 
                        Convert.ToInt32(time[(int)GUARD_TIME.MON ].nEndMinute), 0, 0);

		            dtpCh1TuesdayS.Value = new DateTime (2009, 1, 1,
                        Convert.ToInt32(time[(int)GUARD_TIME.TUR ].nBgnHour), 
                        Convert.ToInt32(time[(int)GUARD_TIME.TUR ].nBgnMinute), 0, 0);
		            
                    dtpCh1TuesdayF.Value = new DateTime (2009, 1, 1,	
                        Convert.ToInt32(time[(int)GUARD_TIME.TUR ].nEndHour), 
                        Convert.ToInt32(time[(int)GUARD_TIME.TUR ].nEndMinute), 0, 0);

		            dtpCh1WednesdayS.Value = new DateTime (2009, 1, 1,
                        Convert.ToInt32(time[(int)GUARD_TIME.WED ].nBgnHour), 
                        Convert.ToInt32(time[(int)GUARD_TIME.WED ].nBgnMinute), 0, 0);
		            
                    dtpCh1WednesdayF.Value = new DateTime (2009, 1, 1, 
                        Convert.ToInt32(time[(int)GUARD_TIME.WED ].nEndHour), 
                        Convert.ToInt32(time[(int)GUARD_TIME.WED ].nEndMinute), 0, 0);

		            dtpCh1ThursdayS.Value = new DateTime (2009, 1, 1,
                        Convert.ToInt32(time[(int)GUARD_TIME.THU ].nBgnHour), 
                        Convert.ToInt32(time[(int)GUARD_TIME.THU ].nBgnMinute), 0, 0);
		            
                    dtpCh1ThursdayF.Value = new DateTime (2009, 1, 1,
                        Convert.ToInt32(time[(int)GUARD_TIME.THU ].nEndHour), 
                        Convert.ToInt32(time[(int)GUARD_TIME.THU ].nEndMinute), 0, 0);

		            dtpCh1FridayS.Value = new DateTime (2009, 1, 1,
                        Convert.ToInt32(time[(int)GUARD_TIME.FRI ].nBgnHour), 
                        Convert.ToInt32(time[(int)GUARD_TIME.FRI ].nBgnMinute), 0, 0);
		            
                    dtpCh1FridayF.Value = new DateTime (2009, 1, 1,
                        Convert.ToInt32(time[(int)GUARD_TIME.FRI ].nEndHour), 
                        Convert.ToInt32(time[(int)GUARD_TIME.FRI ].nEndMinute), 0, 0);

		            dtpCh1SaturdayS.Value = new DateTime (2009, 1, 1,
                        Convert.ToInt32(time[(int)GUARD_TIME.SAT ].nBgnHour), 
                        Convert.ToInt32(time[(int)GUARD_TIME.SAT ].nBgnMinute), 0, 0);
		            
                    dtpCh1SaturdayF.Value = new DateTime (2009, 1, 1,
                        Convert.ToInt32(time[(int)GUARD_TIME.SAT].nEndHour), 
                        Convert.ToInt32(time[(int)GUARD_TIME.SAT].nEndMinute), 0, 0);
                    // The break ends channel 0. Without it, C# would refuse to compile the
                    // fall-through into case 1.
                    break;
                }
            // Channel 1 repeats channel 0's mapping on the Ch2 controls. Each GUARD_TIME entry
            // drives one checkbox and one S/F picker pair.
            case 1://2

                // As for channel 0, these assignments raise CheckedChanged only on an actual
                // change, and the handler then toggles the pickers for that day.
                cbCh2Everyday.Checked = Convert.ToBoolean(time[(int)GUARD_TIME.SUN_TO_SAT].bDetectOpen); 
			    cbCh2Sunday.Checked = Convert.ToBoolean(time[(int)GUARD_TIME.SUN].bDetectOpen); 
			    cbCh2Monday.Checked = Convert.ToBoolean(time[(int)GUARD_TIME.MON].bDetectOpen); 
                cbCh2Tuesday.Checked = Convert.ToBoolean(time[(int)GUARD_TIME.TUR].bDetectOpen);
                cbCh2Wednesday.Checked = Convert.ToBoolean(time[(int)GUARD_TIME.WED].bDetectOpen); 
			    cbCh2Thursday.Checked = Convert.ToBoolean(time[(int)GUARD_TIME.THU].bDetectOpen); 
			    cbCh2Friday.Checked = Convert.ToBoolean(time[(int)GUARD_TIME.FRI].bDetectOpen); 
			    cbCh2Saturday.Checked = Convert.ToBoolean(time[(int)GUARD_TIME.SAT].bDetectOpen);

			    // 时间

                dtpCh2EverydayS.Value = new DateTime (2009, 1, 1, 
                    Convert.ToInt32(time[(int)GUARD_TIME.SUN_TO_SAT].nBgnHour),
                    Convert.ToInt32(time[(int)GUARD_TIME.SUN_TO_SAT].nBgnMinute), 0, 0);
		        // Start (S) and finish (F) come from nBgn* and nEnd* of the same entry. No check
		        // is made that finish is later than start.
		        dtpCh2EverydayF.Value = new DateTime (2009, 1, 1, 
                    Convert.ToInt32( time[(int)GUARD_TIME.SUN_TO_SAT  ].nEndHour), 
                    Convert.ToInt32( time[(int)GUARD_TIME.SUN_TO_SAT  ].nEndMinute), 0, 0);

                dtpCh2SundayS.Value = new DateTime (2009, 1, 1, 
                    Convert.ToInt32( time[(int)GUARD_TIME.SUN  ].nBgnHour), 
                    Convert.ToInt32( time[(int)GUARD_TIME.SUN  ].nBgnMinute), 0, 0);
                dtpCh2SundayF.Value = new DateTime (2009, 1, 1, 
                    Convert.ToInt32( time[(int)GUARD_TIME.SUN  ].nEndHour), 
                    Convert.ToInt32( time[(int)GUARD_TIME.SUN  ].nEndMinute), 0, 0);

		        dtpCh2MondayS.Value = new DateTime (2009, 1, 1, 
                    Convert.ToInt32( time[(int)GUARD_TIME.MON  ].nBgnHour), 
                    Convert.ToInt32( time[(int)GUARD_TIME.MON  ].nBgnMinute), 0, 0);
		        dtpCh2MondayF.Value = new DateTime (2009, 1, 1,
                    Convert.ToInt32( time[(int)GUARD_TIME.MON  ].nEndHour),
                    Convert.ToInt32( time[(int)GUARD_TIME.MON  ].nEndMinute), 0, 0);

                dtpCh2TuesdayS.Value = new DateTime (2009, 1, 1, 
                    Convert.ToInt32( time[(int)GUARD_TIME.TUR  ].nBgnHour), 
                    Convert.ToInt32( time[(int)GUARD_TIME.TUR  ].nBgnMinute), 0, 0);
                dtpCh2TuesdayF.Value = new DateTime (2009, 1, 1,	
                    Convert.ToInt32( time[(int)GUARD_TIME.TUR  ].nEndHour),
                    Convert.ToInt32( time[(int)GUARD_TIME.TUR  ].nEndMinute), 0, 0);

		        dtpCh2WednesdayS.Value = new DateTime (2009, 1, 1, 
                    Convert.ToInt32( time[(int)GUARD_TIME.WED  ].nBgnHour), 
                    Convert.ToInt32( time[(int)GUARD_TIME.WED  ].nBgnMinute), 0, 0);
		        dtpCh2WednesdayF.Value = new DateTime (2009, 1, 1, 
                    Convert.ToInt32( time[(int)GUARD_TIME.WED  ].nEndHour), 
                    Convert.ToInt32( time[(int)GUARD_TIME.WED  ].nEndMinute), 0, 0);

		        dtpCh2ThursdayS.Value = new DateTime (2009, 1, 1, 
                    Convert.ToInt32( time[(int)GUARD_TIME.THU  ].nBgnHour), 
                    Convert.ToInt32( time[(int)GUARD_TIME.THU  ].nBgnMinute), 0, 0);
		        dtpCh2ThursdayF.Value = new DateTime (2009, 1, 1
                    ,Convert.ToInt32( time[(int)GUARD_TIME.THU  ].nEndHour), 
                    Convert.ToInt32( time[(int)GUARD_TIME.THU  ].nEndMinute), 0, 0);

		        dtpCh2FridayS.Value = new DateTime (2009, 1, 1, 
                    Convert.ToInt32( time[(int)GUARD_TIME.FRI  ].nBgnHour), 
                    Convert.ToInt32( time[(int)GUARD_TIME.FRI  ].nBgnMinute), 0, 0);
		        dtpCh2FridayF.Value = new DateTime (2009, 1, 1, 
                    Convert.ToInt32( time[(int)GUARD_TIME.FRI  ].nEndHour), 
                    Convert.ToInt32( time[(int)GUARD_TIME.FRI  ].nEndMinute), 0, 0);

		        dtpCh2SaturdayS.Value = new DateTime (2009, 1, 1, 
                    Convert.ToInt32( time[(int)GUARD_TIME.SAT  ].nBgnHour), 
                    Convert.ToInt32( time[(int)GUARD_TIME.SAT  ].nBgnMinute), 0, 0);
		        dtpCh2SaturdayF.Value = new DateTime (2009, 1, 1,
                    Convert.ToInt32( time[(int)GUARD_TIME.SAT  ].nEndHour), 
                    Convert.ToInt32( time[(int)GUARD_TIME.SAT  ].nEndMinute), 0, 0);
                break;

            // Channel 2 uses the same mapping onto the Ch3 controls.
            case 2://3

                cbCh3Everyday.Checked = Convert.ToBoolean(time[(int)GUARD_TIME.SUN_TO_SAT].bDetectOpen); 
			    cbCh3Sunday.Checked = Convert.ToBoolean(time[(int)GUARD_TIME.SUN].bDetectOpen); 
			    cbCh3Monday.Checked = Convert.ToBoolean(time[(int)GUARD_TIME.MON].bDetectOpen); 
                cbCh3Tuesday.Checked = Convert.ToBoolean(time[(int)GUARD_TIME.TUR].bDetectOpen);
                cbCh3Wednesday.Checked = Convert.ToBoolean(time[(int)GUARD_TIME.WED].bDetectOpen); 
			    cbCh3Thursday.Checked = Convert.ToBoolean(time[(int)GUARD_TIME.THU].bDetectOpen); 
			    cbCh3Friday.Checked = Convert.ToBoolean(time[(int)GUARD_TIME.FRI].bDetectOpen); 
			    cbCh3Saturday.Checked = Convert.ToBoolean(time[(int)GUARD_TIME.SAT].bDetectOpen);

			    // 时间

                dtpCh3EverydayS.Value = new DateTime (2009, 1, 1, 
                    Convert.ToInt32(time[(int)GUARD_TIME.SUN_TO_SAT].nBgnHour),
                    Convert.ToInt32(time[(int)GUARD_TIME.SUN_TO_SAT].nBgnMinute), 0, 0);
		        dtpCh3EverydayF.Value = new DateTime (2009, 1, 1, 
                    Convert.ToInt32( time[(int)GUARD_TIME.SUN_TO_SAT  ].nEndHour), 
                    Convert.ToInt32( time[(int)GUARD_TIME.SUN_TO_SAT  ].nEndMinute), 0, 0);

                dtpCh3SundayS.Value = new DateTime (2009, 1, 1, 
                    Convert.ToInt32( time[(int)GUARD_TIME.SUN  ].nBgnHour), 
                    Convert.ToInt32( time[(int)GUARD_TIME.SUN  ].nBgnMinute), 0, 0);
                dtpCh3SundayF.Value = new DateTime (2009, 1, 1, 
                    Convert.ToInt32( time[(int)GUARD_TIME.SUN  ].nEndHour), 
                    Convert.ToInt32( time[(int)GUARD_TIME.SUN  ].nEndMinute), 0, 0);

		        dtpCh3MondayS.Value = new DateTime (2009, 1, 1, 
                    Convert.ToInt32( time[(int)GUARD_TIME.MON  ].nBgnHour), 
                    Convert.ToInt32( time[(int)GUARD_TIME.MON  ].nBgnMinute), 0, 0);
		        dtpCh3MondayF.Value = new DateTime (2009, 1, 1,
                    Convert.ToInt32( time[(int)GUARD_TIME.MON  ].nEndHour),
                    Convert.ToInt32( time[(int)GUARD_TIME.MON  ].nEndMinute), 0, 0);

                dtpCh3TuesdayS.Value = new DateTime (2009, 1, 1, 
                    Convert.ToInt32( time[(int)GUARD_TIME.TUR  ].nBgnHour), 
                    Convert.ToInt32( time[(int)GUARD_TIME.TUR  ].nBgnMinute), 0, 0);
                dtpCh3TuesdayF.Value = new DateTime (2009, 1, 1,	
                    Convert.ToInt32( time[(int)GUARD_TIME.TUR  ].nEndHour),
                    Convert.ToInt32( time[(int)GUARD_TIME.TUR  ].nEndMinute), 0, 0);

		        dtpCh3WednesdayS.Value = new DateTime (2009, 1, 1, 
                    Convert.ToInt32( time[(int)GUARD_TIME.WED  ].nBgnHour), 
                    Convert.ToInt32( time[(int)GUARD_TIME.WED  ].nBgnMinute), 0, 0);
		        dtpCh3WednesdayF.Value = new DateTime (2009, 1, 1, 
                    Convert.ToInt32( time[(int)GUARD_TIME.WED  ].nEndHour), 
                    Convert.ToInt32( time[(int)GUARD_TIME.WED  ].nEndMinute), 0, 0);

		        dtpCh3ThursdayS.Value = new DateTime (2009, 1, 1, 
                    Convert.ToInt32( time[(int)GUARD_TIME.THU  ].nBgnHour), 
                    Convert.ToInt32( time[(int)GUARD_TIME.THU  ].nBgnMinute), 0, 0);
		        dtpCh3ThursdayF.Value = new DateTime (2009, 1, 1
                    ,Convert.ToInt32( time[(int)GUARD_TIME.THU  ].nEndHour), 
                    Convert.ToInt32( time[(int)GUARD_TIME.THU  ].nEndMinute), 0, 0);

		        dtpCh3FridayS.Value = new DateTime (2009, 1, 1, 
                    Convert.ToInt32( time[(int)GUARD_TIME.FRI  ].nBgnHour), 
                    Convert.ToInt32( time[(int)GUARD_TIME.FRI  ].nBgnMinute), 0, 0);
		        dtpCh3FridayF.Value = new DateTime (2009, 1, 1, 
                    Convert.ToInt32( time[(int)GUARD_TIME.FRI  ].nEndHour), 
                    Convert.ToInt32( time[(int)GUARD_TIME.FRI  ].nEndMinute), 0, 0);

		        dtpCh3SaturdayS.Value = new DateTime (2009, 1, 1, 
                    Convert.ToInt32( time[(int)GUARD_TIME.SAT  ].nBgnHour), 
                    Convert.ToInt32( time[(int)GUARD_TIME.SAT  ].nBgnMinute), 0, 0);
		        dtpCh3SaturdayF.Value = new DateTime (2009, 1, 1,
                    Convert.ToInt32( time[(int)GUARD_TIME.SAT  ].nEndHour), 
                    Convert.ToInt32( time[(int)GUARD_TIME.SAT  ].nEndMinute), 0, 0);
                break;

            // Channel 3 uses the same mapping onto the Ch4 controls. Its page only exists when
            // ChannelCount is 4.
            case 3://4
                cbCh4Everyday.Checked = Convert.ToBoolean(time[(int)GUARD_TIME.SUN_TO_SAT].bDetectOpen); 
			    cbCh4Sunday.Checked = Convert.ToBoolean(time[(int)GUARD_TIME.SUN].bDetectOpen); 
			    cbCh4Monday.Checked = Convert.ToBoolean(time[(int)GUARD_TIME.MON].bDetectOpen); 
                cbCh4Tuesday.Checked = Convert.ToBoolean(time[(int)GUARD_TIME.TUR].bDetectOpen);
                cbCh4Wednesday.Checked = Convert.ToBoolean(time[(int)GUARD_TIME.WED].bDetectOpen); 
			    cbCh4Thursday.Checked = Convert.ToBoolean(time[(int)GUARD_TIME.THU].bDetectOpen); 
			    cbCh4Friday.Checked = Convert.ToBoolean(time[(int)GUARD_TIME.FRI].bDetectOpen); 
			    cbCh4Saturday.Checked = Convert.ToBoolean(time[(int)GUARD_TIME.SAT].bDetectOpen);

			    // 时间

                dtpCh4EverydayS.Value = new DateTime (2009, 1, 1, 
                    Convert.ToInt32(time[(int)GUARD_TIME.SUN_TO_SAT].nBgnHour),
                    Convert.ToInt32(time[(int)GUARD_TIME.SUN_TO_SAT].nBgnMinute), 0, 0);
		        dtpCh4EverydayF.Value = new DateTime (2009, 1, 1, 
                    Convert.ToInt32( time[(int)GUARD_TIME.SUN_TO_SAT  ].nEndHour), 
                    Convert.ToInt32( time[(int)GUARD_TIME.SUN_TO_SAT  ].nEndMinute), 0, 0);

                dtpCh4SundayS.Value = new DateTime (2009, 1, 1, 
                    Convert.ToInt32( time[(int)GUARD_TIME.SUN  ].nBgnHour), 
                    Convert.ToInt32( time[(int)GUARD_TIME.SUN  ].nBgnMinute), 0, 0);
                dtpCh4SundayF.Value = new DateTime (2009, 1, 1, 
                    Convert.ToInt32( time[(int)GUARD_TIME.SUN  ].nEndHour), 
                    Convert.ToInt32( time[(int)GUARD_TIME.SUN  ].nEndMinute), 0, 0);

		        dtpCh4MondayS.Value = new DateTime (2009, 1, 1, 
                    Convert.ToInt32( time[(int)GUARD_TIME.MON  ].nBgnHour), 
                    Convert.ToInt32( time[(int)GUARD_TIME.MON  ].nBgnMinute), 0, 0);
		        dtpCh4MondayF.Value = new DateTime (2009, 1, 1,
                    Convert.ToInt32( time[(int)GUARD_TIME.MON  ].nEndHour),
                    Convert.ToInt32( time[(int)GUARD_TIME.MON  ].nEndMinute), 0, 0);

                dtpCh4TuesdayS.Value = new DateTime (2009, 1, 1, 
                    Convert.ToInt32( time[(int)GUARD_TIME.TUR  ].nBgnHour), 
                    Convert.ToInt32( time[(int)GUARD_TIME.TUR  ].nBgnMinute), 0, 0);
                dtpCh4TuesdayF.Value = new DateTime (2009, 1, 1,	
                    Convert.ToInt32( time[(int)GUARD_TIME.TUR  ].nEndHour),
                    Convert.ToInt32( time[(int)GUARD_TIME.TUR  ].nEndMinute), 0, 0);

		        dtpCh4WednesdayS.Value = new DateTime (2009, 1, 1, 
                    Convert.ToInt32( time[(int)GUARD_TIME.WED  ].nBgnHour), 
                    Convert.ToInt32( time[(int)GUARD_TIME.WED  ].nBgnMinute), 0, 0);
		        dtpCh4WednesdayF.Value = new DateTime (2009, 1, 1, 
                    Convert.ToInt32( time[(int)GUARD_TIME.WED  ].nEndHour), 
                    Convert.ToInt32( time[(int)GUARD_TIME.WED  ].nEndMinute), 0, 0);

		        dtpCh4ThursdayS.Value = new DateTime (2009, 1, 1, 
                    Convert.ToInt32( time[(int)GUARD_TIME.THU  ].nBgnHour), 
                    Convert.ToInt32( time[(int)GUARD_TIME.THU  ].nBgnMinute), 0, 0);
		        dtpCh4ThursdayF.Value = new DateTime (2009, 1, 1
                    ,Convert.ToInt32( time[(int)GUARD_TIME.THU  ].nEndHour), 
                    Convert.ToInt32( time[(int)GUARD_TIME.THU  ].nEndMinute), 0, 0);

		        dtpCh4FridayS.Value = new DateTime (2009, 1, 1, 
                    Convert.ToInt32( time[(int)GUARD_TIME.FRI  ].nBgnHour), 
                    Convert.ToInt32( time[(int)GUARD_TIME.FRI  ].nBgnMinute), 0, 0);
		        dtpCh4FridayF.Value = new DateTime (2009, 1, 1, 
                    Convert.ToInt32( time[(int)GUARD_TIME.FRI  ].nEndHour), 
                    Convert.ToInt32( time[(int)GUARD_TIME.FRI  ].nEndMinute), 0, 0);

		        dtpCh4SaturdayS.Value = new DateTime (2009, 1, 1, 
                    Convert.ToInt32( time[(int)GUARD_TIME.SAT  ].nBgnHour), 
                    Convert.ToInt32( time[(int)GUARD_TIME.SAT  ].nBgnMinute), 0, 0);
		        dtpCh4SaturdayF.Value = new DateTime (2009, 1, 1,
                    Convert.ToInt32( time[(int)GUARD_TIME.SAT  ].nEndHour), 
                    Convert.ToInt32( time[(int)GUARD_TIME.SAT  ].nEndMinute), 0, 0);
                break;

            }
        }

        /// <summary>
        /// Copies the detect flag, delay, output bits and sensor type of one config onto a
        /// channel's page. The schedule is handled separately by FillShedule.
        /// </summary>
        void FillOtherControls(SENSOR_CONFIG config, uint channel)
        {
            // BitArray numbers the bits of a byte from the least significant one. For example, an
            // Output of 0x05 gives bit 0 and bit 2 true, with bits 1 and 3 false.
            BitArray outputs = new BitArray(new byte[]{config.Output});

            // Channels outside 0 to 3 match no case, and nothing is changed.
            switch (channel)
            {
                case 0:
                    // Checking this box raises cbCh1EnableDetect_CheckedChanged when the value
                    // changes. That handler enables or disables the schedule group, the output
                    // group and the sensor type list together.
                    cbCh1EnableDetect.Checked = Convert.ToBoolean(config.DetectOpen);

                    // NumericUpDown throws ArgumentOutOfRangeException for values outside its
                    // Minimum and Maximum. Those are 1 to 1000 for channel 1 and 1 to 99 for
                    // channels 2 to 4, so an AutoClearTime of 0 fails here.
                    numCh1Delay.Value = config.AutoClearTime;
                    // The bit index is the SENSOR_OUTPUT value. This matches MakeConfigFromPage,
                    // which writes bits 0 to 3, only if SEN_OUTPUT_1 to SEN_OUTPUT_4 are 0 to 3.
                    cbCh1Out1.Checked = outputs[(int)SENSOR_OUTPUT.SEN_OUTPUT_1];
			        cbCh1Out2.Checked = outputs[(int)SENSOR_OUTPUT.SEN_OUTPUT_2];
			        cbCh1Out3.Checked = outputs[(int)SENSOR_OUTPUT.SEN_OUTPUT_3];
                    cbCh1Out4.Checked = outputs[(int)SENSOR_OUTPUT.SEN_OUTPUT_4];

                    // The sensor type list holds two entries, so any SensorType above 1 makes
                    // SelectedIndex throw ArgumentOutOfRangeException.
                    cbCh1SensorType.SelectedIndex = config.SensorType;
                    break;
                // Channel 1 fills the Ch2 controls in the same way.
                case 1:
                    cbCh2EnableDetect.Checked = Convert.ToBoolean(config.DetectOpen);

                    numCh2Delay.Value = config.AutoClearTime;
                    cbCh2Out1.Checked = outputs[(int)SENSOR_OUTPUT.SEN_OUTPUT_1];
			        cbCh2Out2.Checked = outputs[(int)SENSOR_OUTPUT.SEN_OUTPUT_2];
			        cbCh2Out3.Checked = outputs[(int)SENSOR_OUTPUT.SEN_OUTPUT_3];
                    cbCh2Out4.Checked = outputs[(int)SENSOR_OUTPUT.SEN_OUTPUT_4];

                    cbCh2SensorType.SelectedIndex = config.SensorType;
                    break;
                // Channel 2 fills the Ch3 controls in the same way.
                case 2:
                    cbCh3EnableDetect.Checked = Convert.ToBoolean(config.DetectOpen);

                    numCh3Delay.Value = config.AutoClearTime;
                    cbCh3Out1.Checked = outputs[(int)SENSOR_OUTPUT.SEN_OUTPUT_1];
			        cbCh3Out2.Checked = outputs[(int)SENSOR_OUTPUT.SEN_OUTPUT_2];
			        cbCh3Out3.Checked = outputs[(int)SENSOR_OUTPUT.SEN_OUTPUT_3];
                    cbCh3Out4.Checked = outputs[(int)SENSOR_OUTPUT.SEN_OUTPUT_4];

                    cbCh3SensorType.SelectedIndex = config.SensorType;
                    break;
                // Channel 3 fills the Ch4 controls in the same way. btApplyForAllCh_Click caps the
                // delay so this channel's 99 maximum is not exceeded.
                case 3:
                    cbCh4EnableDetect.Checked = Convert.ToBoolean(config.DetectOpen);

                    numCh4Delay.Value = config.AutoClearTime;
                    cbCh4Out1.Checked = outputs[(int)SENSOR_OUTPUT.SEN_OUTPUT_1];
			        cbCh4Out2.Checked = outputs[(int)SENSOR_OUTPUT.SEN_OUTPUT_2];
			        cbCh4Out3.Checked = outputs[(int)SENSOR_OUTPUT.SEN_OUTPUT_3];
                    cbCh4Out4.Checked = outputs[(int)SENSOR_OUTPUT.SEN_OUTPUT_4];

                    cbCh4SensorType.SelectedIndex = config.SensorType;
                    break;
            }
        }

		/// <summary>
		/// All day and Everyday checkboxes of all four channels share this handler. It finds the
		/// two time pickers for the day by name, in the same group box, and enables them only while
		/// the box is checked.
		/// </summary>
		private void cbCh1Monday_CheckedChanged(object sender, EventArgs e)
		{
            // The as-cast returns null if the handler is ever wired to something that is not a
            // CheckBox, and the method then does nothing.
            CheckBox tempControl = sender as CheckBox;
		    
            if(tempControl != null)
            {
                string nameStart = "";
                string nameFinish = "";
                // Dropping the first two characters strips the cb prefix. For example, cbCh3Friday
                // gives Ch3Friday.
                string weekDay = tempControl.Name.Substring(2);

                // The picker names are built as dtp + day + S/F. For example, Ch3Friday becomes
                // dtpCh3FridayS and dtpCh3FridayF. Renaming a checkbox or picker in the designer
                // breaks this lookup without any error.
                nameStart = "dtp" + weekDay + "S";
			    nameFinish = "dtp" + weekDay + "F";
                // The lookup uses the checkbox's own parent. The pickers must sit in the same
                // group box, as they do in every schedule group.
                if (tempControl.Parent != null)
                {
                    // The string indexer of ControlCollection returns null when no child has that
                    // name. The check below then skips the update.
                    Control edtTimeStart = tempControl.Parent.Controls[nameStart];
                    Control edtTimeFinish = tempControl.Parent.Controls[nameFinish];
                    // Both pickers must be found. If either one is missing, neither is changed.
                    if (edtTimeStart != null && edtTimeFinish != null)
                    {
                        // Disabled pickers still keep their values. MakeDayScheduleFromPage reads
                        // them regardless, so unchecked days still save their times.
                        edtTimeStart.Enabled = tempControl.Checked;
                        edtTimeFinish.Enabled = tempControl.Checked;
                    }
                }
            }
		}

        /// <summary>
        /// All four enable-detect checkboxes share this handler. The channel comes from the
        /// character after cbCh in the control name.
        /// </summary>
        private void cbCh1EnableDetect_CheckedChanged(object sender, EventArgs e)
        {
            CheckBox tempControl = sender as CheckBox;
            if (tempControl != null)
            {
                // The character at index 4 is the channel digit. For example, in cbCh2EnableDetect
                // the characters c, b, C and h occupy 0 to 3, and index 4 is 2.
                switch (tempControl.Name[4])
                {
                    // Any character other than 1 to 4 matches no case, so nothing is enabled or
                    // disabled.
                    case '1':
                        // The detect checkbox itself stays enabled, so the user can always turn
                        // the channel back on.
                        gbCh1Schedule.Enabled = tempControl.Checked;
                        gbCh1Output.Enabled = tempControl.Checked;
                        cbCh1SensorType.Enabled = tempControl.Checked;
                        break;
                    case '2':
                        gbCh2Schedule.Enabled = tempControl.Checked;
                        gbCh2Output.Enabled = tempControl.Checked;
                        cbCh2SensorType.Enabled = tempControl.Checked;
                        break;
                    case '3':
                        gbCh3Schedule.Enabled = tempControl.Checked;
                        gbCh3Output.Enabled = tempControl.Checked;
                        cbCh3SensorType.Enabled = tempControl.Checked;
                        break;
                    case '4':
                        gbCh4Schedule.Enabled = tempControl.Checked;
                        gbCh4Output.Enabled = tempControl.Checked;
                        cbCh4SensorType.Enabled = tempControl.Checked;
                        break;
                }
            }
        }

        /// <summary>
        /// Builds the config to save for one channel. It starts from that channel's stored config
        /// and overwrites only the fields this page edits: schedule, sensor type, detect flag,
        /// delay and output bits 0 to 3. All other fields and bits keep their stored values.
        /// </summary>
        SENSOR_CONFIG MakeConfigFromPage(uint channel)
        {
            SENSOR_CONFIG config;

            // New-layout configs are converted the same way as in InitControls, so the returned
            // value is always a SENSOR_CONFIG.
            if (Config.IsNewConfig)
                config = SENSOR_CONFIG_NEW.ConvertToSensorConfig(Config.GetChannelConfigNew(channel));
            else
                config = Config.GetChannelConfig(channel);

            // Starting from the stored Output keeps bits 4 to 7 unchanged. For example, a stored
            // 0xF0 with outputs 1 and 3 checked gives 0xF5.
            BitVector32 outputs = new BitVector32(config.Output);
            // CreateMask returns 1, and each chained call doubles the previous mask: 1, 2, 4, 8,
            // 16 and 32. Using mask1 to mask4 as indexers sets or clears bits 0 to 3.
            int mask1 = BitVector32.CreateMask();
            int mask2 = BitVector32.CreateMask(mask1);
            int mask3 = BitVector32.CreateMask(mask2);
            int mask4 = BitVector32.CreateMask(mask3);
            int mask5 = BitVector32.CreateMask(mask4);
            int mask6 = BitVector32.CreateMask(mask5);


            // Channels outside 0 to 3 skip every case and return the stored config with its Output
            // unchanged.
            switch (channel)
            {
                case 0:
                    // The schedule is rebuilt in full from the page's eight day rows, each with
                    // its checkbox and picker pair.
                    config.tSchTable = MakeScheduleFromPage(channel);

                    // The list's selected position is stored directly as the sensor type. This is
                    // the inverse of FillOtherControls.
                    config.SensorType = (byte)cbCh1SensorType.SelectedIndex;
                    config.DetectOpen = Convert.ToByte(cbCh1EnableDetect.Checked);
                    // The picker's range, at most 1000, fits in a short, so this conversion cannot
                    // overflow.
                    config.AutoClearTime = Convert.ToInt16(numCh1Delay.Value);
                    // Assigning true to the indexer ORs the mask in, and assigning false clears
                    // it. An unchecked box therefore clears its bit even if that bit was set
                    // before.
                    outputs[mask1] = cbCh1Out1.Checked;

                    outputs[mask2] = cbCh1Out2.Checked; 
                    outputs[mask3] = cbCh1Out3.Checked;
                    outputs[mask4] = cbCh1Out4.Checked;
                    break;

                case 1:
                    config.tSchTable = MakeScheduleFromPage(channel);

                    config.SensorType = (byte)cbCh2SensorType.SelectedIndex;
                    config.DetectOpen = Convert.ToByte(cbCh2EnableDetect.Checked);
                    config.AutoClearTime = Convert.ToInt16(numCh2Delay.Value);
                    outputs[mask1] = cbCh2Out1.Checked;
                    outputs[mask2] = cbCh2Out2.Checked;
                    outputs[mask3] = cbCh2Out3.Checked;
                    outputs[mask4] = cbCh2Out4.Checked;
                    break;
                case 2:
                    config.tSchTable = MakeScheduleFromPage(channel);

                    config.SensorType = (byte)cbCh3SensorType.SelectedIndex;
                    config.DetectOpen = Convert.ToByte(cbCh3EnableDetect.Checked);
                    config.AutoClearTime = Convert.ToInt16(numCh3Delay.Value);
                    outputs[mask1] = cbCh3Out1.Checked;
                    outputs[mask2] = cbCh3Out2.Checked;
                    outputs[mask3] = cbCh3Out3.Checked;
                    outputs[mask4] = cbCh3Out4.Checked;
                    break;
                case 3:
                    config.tSchTable = MakeScheduleFromPage(channel);

                    config.SensorType = (byte)cbCh4SensorType.SelectedIndex;
                    config.DetectOpen = Convert.ToByte(cbCh4EnableDetect.Checked);
                    config.AutoClearTime = Convert.ToInt16(numCh4Delay.Value);
                    outputs[mask1] = cbCh4Out1.Checked;
                    outputs[mask2] = cbCh4Out2.Checked;
                    outputs[mask3] = cbCh4Out3.Checked;
                    outputs[mask4] = cbCh4Out4.Checked;
                    break;
            }
            // Data is an int, but only bits 0 to 7 can be set because the vector started from a
            // byte and only bits 0 to 3 were touched. The result always fits in a byte.
            config.Output = Convert.ToByte(outputs.Data);

            return config;
        }

        /// <summary>
        /// Builds the eight-entry schedule for a channel. Index 0 is Everyday, followed by Sunday
        /// through Saturday at 1 to 7, the same order MakeDayScheduleFromPage switches on.
        /// </summary>
        TIME_SEGMENT[] MakeScheduleFromPage(uint channel)
        {
            // The array length is fixed at eight, one entry per day code handled below.
            TIME_SEGMENT[] schedule = new TIME_SEGMENT[8];
            for (uint i = 0; i < 8; i++)
            {
                schedule[i] = MakeDayScheduleFromPage(i, channel);
            }
            return schedule;
        }

        /// <summary>
        /// Reads one day row of one channel's page into a TIME_SEGMENT. The flag comes from the
        /// checkbox, and the start and end come from the S and F pickers. Seconds are dropped.
        /// </summary>
        TIME_SEGMENT MakeDayScheduleFromPage(uint day, uint channel)
        {
            // For a channel or day outside the cases below, this segment is returned exactly as
            // constructed here.
            TIME_SEGMENT daySchedule = new TIME_SEGMENT();

            // Channel selects the Ch1 to Ch4 controls, and the inner switch selects the day row.
            switch (channel)
            {
                case 0:
                {
                    switch (day)
                    {
                        // Day 0 is the Everyday row. FillShedule fills it from
                        // GUARD_TIME.SUN_TO_SAT, so the two agree only if that enum value is 0.
                        case 0: // 每天
                            daySchedule.bDetectOpen = Convert.ToByte(cbCh1Everyday.Checked);
                            // Hour and Minute range over 0 to 23 and 0 to 59, so the byte casts
                            // cannot lose data. A picker showing 07:45 gives 7 and 45.
                            daySchedule.nBgnHour = (byte) dtpCh1EverydayS.Value.Hour;
                            daySchedule.nBgnMinute = (byte) dtpCh1EverydayS.Value.Minute;
                            daySchedule.nEndHour = (byte) dtpCh1EverydayF.Value.Hour;
                            daySchedule.nEndMinute = (byte) dtpCh1EverydayF.Value.Minute;
                            break;
                        case 1: // 周日
                            daySchedule.bDetectOpen = Convert.ToByte(cbCh1Sunday.Checked);
                            daySchedule.nBgnHour = (byte) dtpCh1SundayS.Value.Hour;
                            daySchedule.nBgnMinute = (byte) dtpCh1SundayS.Value.Minute;
                            daySchedule.nEndHour = (byte) dtpCh1SundayF.Value.Hour;
                            daySchedule.nEndMinute = (byte) dtpCh1SundayF.Value.Minute;
                            break;
                        case 2: // 周一
                            daySchedule.bDetectOpen = Convert.ToByte(cbCh1Monday.Checked);
                            daySchedule.nBgnHour = (byte) dtpCh1MondayS.Value.Hour;
                            daySchedule.nBgnMinute = (byte) dtpCh1MondayS.Value.Minute;
                            daySchedule.nEndHour = (byte) dtpCh1MondayF.Value.Hour;
                            daySchedule.nEndMinute = (byte) dtpCh1MondayF.Value.Minute;
                            break;
                        case 3: // 周二
                            daySchedule.bDetectOpen = Convert.ToByte(cbCh1Tuesday.Checked);
                            daySchedule.nBgnHour = (byte) dtpCh1TuesdayS.Value.Hour;
                            daySchedule.nBgnMinute = (byte) dtpCh1TuesdayS.Value.Minute;
                            daySchedule.nEndHour = (byte) dtpCh1TuesdayF.Value.Hour;
                            daySchedule.nEndMinute = (byte) dtpCh1TuesdayF.Value.Minute;
                            break;
                        case 4:// 周三
                            daySchedule.bDetectOpen = Convert.ToByte(cbCh1Wednesday.Checked);
                            daySchedule.nBgnHour = (byte) dtpCh1WednesdayS.Value.Hour;
                            daySchedule.nBgnMinute = (byte) dtpCh1WednesdayS.Value.Minute;
                            daySchedule.nEndHour = (byte) dtpCh1WednesdayF.Value.Hour;
                            daySchedule.nEndMinute = (byte) dtpCh1WednesdayF.Value.Minute;
                            break;
                        case 5:// 周四
                            daySchedule.bDetectOpen = Convert.ToByte(cbCh1Thursday.Checked);
                            daySchedule.nBgnHour = (byte) dtpCh1ThursdayS.Value.Hour;
                            daySchedule.nBgnMinute = (byte) dtpCh1ThursdayS.Value.Minute;
                            daySchedule.nEndHour = (byte) dtpCh1ThursdayF.Value.Hour;
                            daySchedule.nEndMinute = (byte) dtpCh1ThursdayF.Value.Minute;
                            break;
                        case 6:// 周五
                            daySchedule.bDetectOpen = Convert.ToByte(cbCh1Friday.Checked);
                            daySchedule.nBgnHour = (byte) dtpCh1FridayS.Value.Hour;
                            daySchedule.nBgnMinute = (byte) dtpCh1FridayS.Value.Minute;
                            daySchedule.nEndHour = (byte) dtpCh1FridayF.Value.Hour;
                            daySchedule.nEndMinute = (byte) dtpCh1FridayF.Value.Minute;
                            break;
                        case 7: // 周六
                            daySchedule.bDetectOpen = Convert.ToByte(cbCh1Saturday.Checked);
                            daySchedule.nBgnHour = (byte) dtpCh1SaturdayS.Value.Hour;
                            daySchedule.nBgnMinute = (byte) dtpCh1SaturdayS.Value.Minute;
                            daySchedule.nEndHour = (byte) dtpCh1SaturdayF.Value.Hour;
                            daySchedule.nEndMinute = (byte) dtpCh1SaturdayF.Value.Minute;
                            break;
                    }
                break;
                }
                // Channel 1 reads the Ch2 controls, using the same day numbering as channel 0.
                case 1:
                {
				    switch(day)
				    {
					    case 0: // 每天		
						    daySchedule.bDetectOpen = Convert.ToByte(cbCh2Everyday.Checked);
						    daySchedule.nBgnHour = (byte) dtpCh2EverydayS.Value.Hour;
                            daySchedule.nBgnMinute = (byte) dtpCh2EverydayS.Value.Minute;
                            daySchedule.nEndHour = (byte) dtpCh2EverydayF.Value.Hour;
                            daySchedule.nEndMinute = (byte) dtpCh2EverydayF.Value.Minute;
					    break; 
					    case 1: // 周日		
						    daySchedule.bDetectOpen = Convert.ToByte(cbCh2Sunday.Checked);
						    daySchedule.nBgnHour = (byte) dtpCh2SundayS.Value.Hour;
                            daySchedule.nBgnMinute = (byte) dtpCh2SundayS.Value.Minute;
                            daySchedule.nEndHour = (byte) dtpCh2SundayF.Value.Hour;
                            daySchedule.nEndMinute = (byte) dtpCh2SundayF.Value.Minute;
					    break;
					    case 2: // 周一		
						    daySchedule.bDetectOpen = Convert.ToByte(cbCh2Monday.Checked);
						    daySchedule.nBgnHour = (byte) dtpCh2MondayS.Value.Hour;
                            daySchedule.nBgnMinute = (byte) dtpCh2MondayS.Value.Minute;
                            daySchedule.nEndHour = (byte) dtpCh2MondayF.Value.Hour;
                            daySchedule.nEndMinute = (byte) dtpCh2MondayF.Value.Minute;
					    break;
					    case 3: // 周二			
						    daySchedule.bDetectOpen = Convert.ToByte(cbCh2Tuesday.Checked);
						    daySchedule.nBgnHour = (byte) dtpCh2TuesdayS.Value.Hour;
                            daySchedule.nBgnMinute = (byte) dtpCh2TuesdayS.Value.Minute;
                            daySchedule.nEndHour = (byte) dtpCh2TuesdayF.Value.Hour;
                            daySchedule.nEndMinute = (byte) dtpCh2TuesdayF.Value.Minute;
					    break;
					    case 4:// 周三		
						    daySchedule.bDetectOpen = Convert.ToByte(cbCh2Wednesday.Checked);
						    daySchedule.nBgnHour = (byte) dtpCh2WednesdayS.Value.Hour;
                            daySchedule.nBgnMinute = (byte) dtpCh2WednesdayS.Value.Minute;
                            daySchedule.nEndHour = (byte) dtpCh2WednesdayF.Value.Hour;
                            daySchedule.nEndMinute = (byte) dtpCh2WednesdayF.Value.Minute;
					    break;
					    case 5:// 周四			
						    daySchedule.bDetectOpen = Convert.ToByte(cbCh2Thursday.Checked);
						    daySchedule.nBgnHour = (byte) dtpCh2ThursdayS.Value.Hour;
                            daySchedule.nBgnMinute = (byte) dtpCh2ThursdayS.Value.Minute;
                            daySchedule.nEndHour = (byte) dtpCh2ThursdayF.Value.Hour;
                            daySchedule.nEndMinute = (byte) dtpCh2ThursdayF.Value.Minute;
					    break;
					    case 6:// 周五		
						    daySchedule.bDetectOpen = Convert.ToByte(cbCh2Friday.Checked);
                            daySchedule.nBgnHour = (byte)dtpCh2FridayS.Value.Hour;
                            daySchedule.nBgnMinute = (byte)dtpCh2FridayS.Value.Minute;
                            daySchedule.nEndHour = (byte)dtpCh2FridayF.Value.Hour;
                            daySchedule.nEndMinute = (byte)dtpCh2FridayF.Value.Minute;
					    break;
					    case 7: // 周六		
						    daySchedule.bDetectOpen = Convert.ToByte(cbCh2Saturday.Checked);
                            daySchedule.nBgnHour = (byte)dtpCh2SaturdayS.Value.Hour;
                            daySchedule.nBgnMinute = (byte)dtpCh2SaturdayS.Value.Minute;
                            daySchedule.nEndHour = (byte)dtpCh2SaturdayF.Value.Hour;
                            daySchedule.nEndMinute = (byte)dtpCh2SaturdayF.Value.Minute;
					    break;
				    }
                    break;
                }
                // Channel 2 reads the Ch3 controls, using the same day numbering.
                case 2:
                {
                    switch(day)
				    {
					    case 0: // 每天		
						    daySchedule.bDetectOpen = Convert.ToByte(cbCh3Everyday.Checked);
						    daySchedule.nBgnHour = (byte)dtpCh3EverydayS.Value.Hour;
						    daySchedule.nBgnMinute = (byte)dtpCh3EverydayS.Value.Minute;
						    daySchedule.nEndHour = (byte)dtpCh3EverydayF.Value.Hour;
						    daySchedule.nEndMinute = (byte)dtpCh3EverydayF.Value.Minute;
					    break; 
					    case 1: // 周日		
						    daySchedule.bDetectOpen = Convert.ToByte(cbCh3Sunday.Checked);
						    daySchedule.nBgnHour = (byte)dtpCh3SundayS.Value.Hour;
						    daySchedule.nBgnMinute = (byte)dtpCh3SundayS.Value.Minute;
						    daySchedule.nEndHour = (byte)dtpCh3SundayF.Value.Hour;
						    daySchedule.nEndMinute = (byte)dtpCh3SundayF.Value.Minute;
					    break;
					    case 2: // 周一		
						    daySchedule.bDetectOpen = Convert.ToByte(cbCh3Monday.Checked);
						    daySchedule.nBgnHour = (byte)dtpCh3MondayS.Value.Hour;
						    daySchedule.nBgnMinute = (byte)dtpCh3MondayS.Value.Minute;
						    daySchedule.nEndHour = (byte)dtpCh3MondayF.Value.Hour;
						    daySchedule.nEndMinute = (byte)dtpCh3MondayF.Value.Minute;
					    break;
					    case 3: // 周二			
						    daySchedule.bDetectOpen = Convert.ToByte(cbCh3Tuesday.Checked);
						    daySchedule.nBgnHour = (byte)dtpCh3TuesdayS.Value.Hour;
						    daySchedule.nBgnMinute = (byte)dtpCh3TuesdayS.Value.Minute;
						    daySchedule.nEndHour = (byte)dtpCh3TuesdayF.Value.Hour;
						    daySchedule.nEndMinute = (byte)dtpCh3TuesdayF.Value.Minute;
					    break;
					    case 4:// 周三		
						    daySchedule.bDetectOpen = Convert.ToByte(cbCh3Wednesday.Checked);
						    daySchedule.nBgnHour = (byte)dtpCh3WednesdayS.Value.Hour;
						    daySchedule.nBgnMinute = (byte)dtpCh3WednesdayS.Value.Minute;
						    daySchedule.nEndHour = (byte)dtpCh3WednesdayF.Value.Hour;
						    daySchedule.nEndMinute = (byte)dtpCh3WednesdayF.Value.Minute;
					    break;
					    case 5:// 周四			
						    daySchedule.bDetectOpen = Convert.ToByte(cbCh3Thursday.Checked);
						    daySchedule.nBgnHour = (byte)dtpCh3ThursdayS.Value.Hour;
						    daySchedule.nBgnMinute = (byte)dtpCh3ThursdayS.Value.Minute;
						    daySchedule.nEndHour = (byte)dtpCh3ThursdayF.Value.Hour;
						    daySchedule.nEndMinute = (byte)dtpCh3ThursdayF.Value.Minute;
					    break;
					    case 6:// 周五		
						    daySchedule.bDetectOpen = Convert.ToByte(cbCh3Friday.Checked);
						    daySchedule.nBgnHour = (byte)dtpCh3FridayS.Value.Hour;
						    daySchedule.nBgnMinute = (byte)dtpCh3FridayS.Value.Minute;
						    daySchedule.nEndHour = (byte)dtpCh3FridayF.Value.Hour;
						    daySchedule.nEndMinute = (byte)dtpCh3FridayF.Value.Minute;
					    break;
					    case 7: // 周六		
						    daySchedule.bDetectOpen = Convert.ToByte(cbCh3Saturday.Checked);
						    daySchedule.nBgnHour = (byte)dtpCh3SaturdayS.Value.Hour;
						    daySchedule.nBgnMinute = (byte)dtpCh3SaturdayS.Value.Minute;
						    daySchedule.nEndHour = (byte)dtpCh3SaturdayF.Value.Hour;
						    daySchedule.nEndMinute = (byte)dtpCh3SaturdayF.Value.Minute;
					    break;
				    }
                    break;
                }
                // Channel 3 reads the Ch4 controls, using the same day numbering.
                case 3:
                {
				    switch(day)
				    {
					    case 0: // 每天		
						    daySchedule.bDetectOpen = Convert.ToByte(cbCh4Everyday.Checked);
						    daySchedule.nBgnHour = (byte)dtpCh4EverydayS.Value.Hour;
						    daySchedule.nBgnMinute = (byte)dtpCh4EverydayS.Value.Minute;
						    daySchedule.nEndHour = (byte)dtpCh4EverydayF.Value.Hour;
						    daySchedule.nEndMinute = (byte)dtpCh4EverydayF.Value.Minute;
					    break; 
					    case 1: // 周日		
						    daySchedule.bDetectOpen = Convert.ToByte(cbCh4Sunday.Checked);
						    daySchedule.nBgnHour = (byte)dtpCh4SundayS.Value.Hour;
						    daySchedule.nBgnMinute = (byte)dtpCh4SundayS.Value.Minute;
						    daySchedule.nEndHour = (byte)dtpCh4SundayF.Value.Hour;
						    daySchedule.nEndMinute = (byte)dtpCh4SundayF.Value.Minute;
					    break;
					    case 2: // 周一		
						    daySchedule.bDetectOpen = Convert.ToByte(cbCh4Monday.Checked);
						    daySchedule.nBgnHour = (byte)dtpCh4MondayS.Value.Hour;
						    daySchedule.nBgnMinute = (byte)dtpCh4MondayS.Value.Minute;
						    daySchedule.nEndHour = (byte)dtpCh4MondayF.Value.Hour;
						    daySchedule.nEndMinute = (byte)dtpCh4MondayF.Value.Minute;
					    break;
					    case 3: // 周二			
						    daySchedule.bDetectOpen = Convert.ToByte(cbCh4Tuesday.Checked);
						    daySchedule.nBgnHour = (byte)dtpCh4TuesdayS.Value.Hour;
						    daySchedule.nBgnMinute = (byte)dtpCh4TuesdayS.Value.Minute;
						    daySchedule.nEndHour = (byte)dtpCh4TuesdayF.Value.Hour;
						    daySchedule.nEndMinute = (byte)dtpCh4TuesdayF.Value.Minute;
					    break;
					    case 4:// 周三		
						    daySchedule.bDetectOpen = Convert.ToByte(cbCh4Wednesday.Checked);
						    daySchedule.nBgnHour = (byte)dtpCh4WednesdayS.Value.Hour;
						    daySchedule.nBgnMinute = (byte)dtpCh4WednesdayS.Value.Minute;
						    daySchedule.nEndHour = (byte)dtpCh4WednesdayF.Value.Hour;
						    daySchedule.nEndMinute = (byte)dtpCh4WednesdayF.Value.Minute;
					    break;
					    case 5:// 周四			
						    daySchedule.bDetectOpen = Convert.ToByte(cbCh4Thursday.Checked);
						    daySchedule.nBgnHour = (byte)dtpCh4ThursdayS.Value.Hour;
						    daySchedule.nBgnMinute = (byte)dtpCh4ThursdayS.Value.Minute;
						    daySchedule.nEndHour = (byte)dtpCh4ThursdayF.Value.Hour;
						    daySchedule.nEndMinute = (byte)dtpCh4ThursdayF.Value.Minute;
					    break;
					    case 6:// 周五		
						    daySchedule.bDetectOpen = Convert.ToByte(cbCh4Friday.Checked);
						    daySchedule.nBgnHour = (byte)dtpCh4FridayS.Value.Hour;
						    daySchedule.nBgnMinute = (byte)dtpCh4FridayS.Value.Minute;
						    daySchedule.nEndHour = (byte)dtpCh4FridayF.Value.Hour;
						    daySchedule.nEndMinute = (byte)dtpCh4FridayF.Value.Minute;
					    break;
					    case 7: // 周六		
						    daySchedule.bDetectOpen = Convert.ToByte(cbCh4Saturday.Checked);
						    daySchedule.nBgnHour = (byte)dtpCh4SaturdayS.Value.Hour;
						    daySchedule.nBgnMinute = (byte)dtpCh4SaturdayS.Value.Minute;
						    daySchedule.nEndHour = (byte)dtpCh4SaturdayF.Value.Hour;
						    daySchedule.nEndMinute = (byte)dtpCh4SaturdayF.Value.Minute;
					    break;
				    }
			    break;
                }
            }

            // The segment is returned even when no case matched, which happens for channels above
            // 3 or days above 7.
            return daySchedule;
        }


        /// <summary>
        /// Copies the settings shown on the selected page onto every other channel's page. It only
        /// changes controls; Config is written only when OK is pressed.
        /// </summary>
        private void btApplyForAllCh_Click(object sender, EventArgs e)
        {
            // The selected tab index is treated as the channel number. InitControls only removes
            // tabs from the end, so this holds.
            uint currentCh = (uint)SensorMainTab.SelectedIndex;

            // The current page is read back into a config so that the same fill methods can copy
            // it to the other pages. A channel 1 delay above 99 is lowered to the limit of
            // channels 2 to 4, whose pickers stop at 99.
            SENSOR_CONFIG currentChConfig = MakeConfigFromPage(currentCh);
            if (currentChConfig.AutoClearTime > numCh2Delay.Maximum)
                currentChConfig.AutoClearTime = Convert.ToInt16(numCh2Delay.Maximum);

            // The loop bound comes from Camera.ChannelNum, while InitControls removed pages based
            // on Config.ChannelCount.
            for (uint i = 0; i < Camera.ChannelNum; i++)
            {
                if (i != currentCh)
                {
                    // Filling through the same methods used at load time also raises the checkbox
                    // handlers, so the target pages' enabled states follow the copied values.
                    FillShedule(currentChConfig.tSchTable, i);
                    FillOtherControls(currentChConfig, i);
                }
            }
        }

        /// <summary>
        /// Leaves Config unchanged, because no page is read back. The designer also marks this
        /// button as the form's CancelButton.
        /// </summary>
        private void btCancel_Click(object sender, EventArgs e)
        {
            this.DialogResult = DialogResult.Cancel;
            Close();
        }

        /// <summary>
        /// Writes every channel page back into Config and then closes the dialog with OK. The
        /// caller reads the edited settings from Config afterwards.
        /// </summary>
        private void btOk_Click(object sender, EventArgs e)
        {
            // Only channels below ChannelCount have pages after InitControls, so no removed page
            // is read.
            for (uint i = 0; i < Config.ChannelCount; i++)
            {
                // If MakeConfigFromPage throws, the loop stops before DialogResult is set. The
                // dialog then stays open, and earlier channels may already have been written.
                Config.SetChannelConfig(i, MakeConfigFromPage(i));
            }
            // Setting DialogResult on a modal form is what ShowDialog returns to the caller.
            this.DialogResult = DialogResult.OK;
            Close();
        }

        /// <summary>
        /// The default holds four empty channel slots. A caller still has to assign the camera's
        /// actual config before showing the form.
        /// </summary>
        ChannelSensorConfig _config = new ChannelSensorConfig(new SENSOR_CONFIG[4]);
        /// <summary>
        /// Read by Load to fill the pages and written channel by channel by the OK button, so the
        /// caller's object ends up holding the edits.
        /// </summary>
        public ChannelSensorConfig Config
        {
            get { return _config; }
            set { _config = value; }
        }
        /// <summary>
        /// Starts as null, which makes Load close the form and throw unless a camera is assigned
        /// first.
        /// </summary>
        IAMCamera _camera = null;
        /// <summary>
        /// Used only for its channel count when settings are copied to all channels.
        /// </summary>
        public IAMCamera Camera
        {
            get { return _camera; }
            set { _camera = value; }
        }
     }
}
