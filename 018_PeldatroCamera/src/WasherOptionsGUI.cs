/*
 * Builds a control for editing a washer and wiper configuration. The constructor first sets each
 * numeric box's range, step, default and enabled state from the options object, turning
 * millisecond values into seconds by dividing by 1000. It then loads the stored configuration's
 * values and preset over those defaults when the checks on the configuration and the preset list
 * pass. The read-only properties turn the edited seconds back into whole milliseconds for the
 * caller. The checkbox handler keeps the option panel enabled only while the washer is active, and
 * makes sure a preset is selected when it is.
 */
using System;
using System.Collections.Generic;
using System.Windows.Forms;

using Peldatro.CameraStream;

namespace Peldatro.Camera
{
    public partial class WasherOptionsGUI : UserControl
    {
        public WasherOptionsGUI(WasherConfiguration washerConfiguration, WasherConfigurationOptions washerConfigurationOptions,
                                ICollection<PresetDescription> PresetNameList)
        {
            InitializeComponent();

            //----Настройка макимумов и минимумов
            wiperDelay_NumericUpDown.Minimum = washerConfigurationOptions.BrushDelayMin / (decimal)1000;
            wiperDelay_NumericUpDown.Maximum = washerConfigurationOptions.BrushDelayMax / (decimal)1000;
            wiperDelay_NumericUpDown.Increment = washerConfigurationOptions.BrushDelayIncrement / (decimal)1000;
            wiperDelay_NumericUpDown.Value = washerConfigurationOptions.BrushDelayDefault / (decimal)1000;
            // When the option is not specified, the box stays disabled and keeps the default, and
            // the matching configuration value below is not loaded.
            wiperDelay_NumericUpDown.Enabled = washerConfigurationOptions.BrushDelaySpecified;

            washerDelay_NumericUpDown.Minimum = washerConfigurationOptions.WasherDelayMin / (decimal)1000;
            washerDelay_NumericUpDown.Maximum = washerConfigurationOptions.WasherDelayMax / (decimal)1000;
            washerDelay_NumericUpDown.Increment = washerConfigurationOptions.WasherDelayIncrement / (decimal)1000;
            washerDelay_NumericUpDown.Value = washerConfigurationOptions.WasherDelayDefault / (decimal)1000;
            washerDelay_NumericUpDown.Enabled = washerConfigurationOptions.WasherDelaySpecified;

            washerDuration_NumericUpDown.Minimum = washerConfigurationOptions.WasherDurationMin / (decimal)1000;
            washerDuration_NumericUpDown.Maximum = washerConfigurationOptions.WasherDurationMax / (decimal)1000;
            washerDuration_NumericUpDown.Increment = washerConfigurationOptions.WasherDurationIncrement / (decimal)1000;
            washerDuration_NumericUpDown.Value = washerConfigurationOptions.WasherDurationDefault / (decimal)1000;
            washerDuration_NumericUpDown.Enabled = washerConfigurationOptions.WasherDurationSpecified;

            // The wash count is a plain number, so it is not divided by 1000.
            washerNumber_NumericUpDown.Minimum = washerConfigurationOptions.WasherQuantoMin;
            washerNumber_NumericUpDown.Maximum = washerConfigurationOptions.WasherQuantoMax;
            washerNumber_NumericUpDown.Increment = washerConfigurationOptions.WasherQuantoIncrement;
            washerNumber_NumericUpDown.Value = washerConfigurationOptions.WasherQuantoDefault;
            washerNumber_NumericUpDown.Enabled = washerConfigurationOptions.WasherQuantoSpecified;

            washerInterval_NumericUpDown.Minimum = washerConfigurationOptions.WasherIntervalMin / (decimal)1000;
            washerInterval_NumericUpDown.Maximum = washerConfigurationOptions.WasherIntervalMax / (decimal)1000;
            washerInterval_NumericUpDown.Increment = washerConfigurationOptions.WasherIntervalIncrement / (decimal)1000;
            washerInterval_NumericUpDown.Value = washerConfigurationOptions.WasherIntervalDefault / (decimal)1000;
            washerInterval_NumericUpDown.Enabled = washerConfigurationOptions.WasherIntervalSpecified;

            wiperDuration_NumericUpDown.Minimum = washerConfigurationOptions.BrushDurationMin / (decimal)1000;
            wiperDuration_NumericUpDown.Maximum = washerConfigurationOptions.BrushDurationMax / (decimal)1000;
            wiperDuration_NumericUpDown.Increment = washerConfigurationOptions.BrushDurationIncrement / (decimal)1000;
            wiperDuration_NumericUpDown.Value = washerConfigurationOptions.BrushDurationDefault / (decimal)1000;
            wiperDuration_NumericUpDown.Enabled = washerConfigurationOptions.BrushDurationSpecified;

            // The combo box holds the PresetDescription objects themselves, so the selected item
            // can later be cast back to read its NumP.
            foreach (PresetDescription item in PresetNameList)
            {
                this.preset_comboBox.Items.Add(item);
            }

            if (washerConfiguration.IsNotNull() && PresetNameList.IsNotEmpty())
            {
                // Setting Checked to true raises cbWasherActive_CheckedChanged. With presets
                // present, that handler selects the first preset and enables the option panel
                // before the stored values are loaded.
                this.cbWasherActive.Checked = true;

                // Each stored value is copied only for a specified option. It must fit the range
                // set above, or the Value setter throws.
                if (washerConfigurationOptions.WasherDelaySpecified)
                    washerDelay_NumericUpDown.Value = washerConfiguration.WasherDelay / (decimal)1000;

                if (washerConfigurationOptions.WasherDurationSpecified)
                    washerDuration_NumericUpDown.Value = washerConfiguration.WasherDuration / (decimal)1000;

                if (washerConfigurationOptions.WasherQuantoSpecified)
                    washerNumber_NumericUpDown.Value = washerConfiguration.WasherQuanto;

                if (washerConfigurationOptions.WasherIntervalSpecified)
                    washerInterval_NumericUpDown.Value = washerConfiguration.WasherInterval / (decimal)1000;

                if (washerConfigurationOptions.BrushDelaySpecified)
                    wiperDelay_NumericUpDown.Value = washerConfiguration.BrushDelay / (decimal)1000;

                if (washerConfigurationOptions.BrushDurationSpecified)
                    wiperDuration_NumericUpDown.Value = washerConfiguration.BrushDuration / (decimal)1000;


                // The last preset whose NumP matches wins. If none matches, the first preset
                // chosen by the checkbox handler stays selected.
                foreach (object item in preset_comboBox.Items)
                {
                    if ((item as PresetDescription).NumP == washerConfiguration.NumP)
                        preset_comboBox.SelectedItem = item;
                }
            }
        }

        public int WasherDelay
        {
            // Seconds are converted back to milliseconds and the int cast truncates the result.
            // For example, 2.5 s gives 2500 ms.
            get { return (int)(washerDelay_NumericUpDown.Value * (decimal)1000); }
        }

        public int WasherDuration
        {
            get { return (int)(washerDuration_NumericUpDown.Value * (decimal)1000); }
        }

        public int WasherQuanto
        {
            get { return (int)washerNumber_NumericUpDown.Value; }
        }

        public int WasherInterval
        {
            get { return (int)(washerInterval_NumericUpDown.Value * (decimal)1000); }
        }

        public int BrushDelay
        {
            get { return (int)(wiperDelay_NumericUpDown.Value * (decimal)1000); }
        }

        public int BrushDuration
        {
            get { return (int)(wiperDuration_NumericUpDown.Value * (decimal)1000); }
        }

        public int WasherNumP
        {
            // A preset must be selected before this is read, since the cast result is dereferenced
            // directly.
            get { return (preset_comboBox.SelectedItem as PresetDescription).NumP; }
        }

        public bool WasherIsActive
        {
            get { return cbWasherActive.Checked; }
        }

        #region Ивенты формы

        private void cbWasherActive_CheckedChanged(object sender, EventArgs e)
        {
            // Turning the washer on requires a preset. An empty list is refused and the box is
            // unchecked; otherwise the first preset is selected if none is.
            if(cbWasherActive.Checked)
            {
                if(preset_comboBox.Items.IsEmpty())
                {
                    MessageBox.Show(Messages.WasherWarring);
                    // Unchecking here raises this handler again, and that nested call disables the
                    // panel.
                    cbWasherActive.Checked = false;
                }
                else if(preset_comboBox.SelectedIndex == -1)
                    preset_comboBox.SelectedIndex = 0;
            }

            // The whole group of washer and wiper settings follows the checkbox, so the settings
            // can only be edited while the washer is active.
            panelWasherOptions.Enabled = cbWasherActive.Checked;
        }

        #endregion



    }
}
