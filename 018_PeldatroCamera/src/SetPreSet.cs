/*
 * Edits a PTZ camera's presets and tours, kept in presetDataSet. Setting the Camera property fills
 * the Preset, Tour and PresetTour tables through camera.PtzController.GetData, and each edit
 * changes rows and then sends the whole set back with SetData, followed by AcceptChanges.
 * PresetTour links a tour to its presets with a play order and wait time. PresetTourView is a copy
 * of one tour's PresetTour rows plus preset names, which the tour grid shows; SelectToursPreset
 * rebuilds it, or AddPresetToTour extends it directly. Buttons, context menus and dialogs feed a
 * few shared helpers, and ControlsEnabledUpdate then works out which controls are usable. Two
 * NumericUpDown editors are placed over grid cells on click, and hiding the button-number editor
 * is what saves its value.
 */
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Data;
using System.Drawing;
using System.Windows.Forms;
using Microsoft.ApplicationBlocks.ExceptionManagement;
using OEMResources;
using VisualComponents;

namespace Peldatro.Camera
{
    /// <summary>
    /// Форма настройки туров и пресетов.
    /// </summary>
    public class SetPreSet : IPVForm
    {
        /// <summary>
        /// Wraps one Tour table row so it can sit in cmbTour. Its setters write straight into that
        /// row, so a change made through a Tour is already in presetDataSet when SetData is called.
        /// </summary>
        class Tour
        {
            /// <summary>
            /// A reference to the live row in presetDataSet's Tour table; DelTour deletes the tour
            /// through it.
            /// </summary>
            private DataRow tour;

            public Tour(DataRow tour)
            {
                this.tour = tour;
            }

            public DataRow Content { get { return tour; } }

            /// <summary>
            /// Tour number, the Tour table's primary key and the filter used to pick this tour's
            /// rows out of PresetTour.
            /// </summary>
            public int NUMT { get { return (int)tour["NUMT"]; } }

            /// <summary>
            /// Maps to the byDefault column; cmbTour_DrawItem paints such tours red.
            /// </summary>
            public bool IsDefault
            {
                get { return (bool)tour["byDefault"]; }
                set { tour["byDefault"] = value; }
            }

            /// <summary>
            /// Maps to the autoRun column; cbTourAutorun_CheckedChanged keeps it set on at most one
            /// tour when it turns it on.
            /// </summary>
            public bool IsAutorun
            {
                get { return (bool)tour["autoRun"]; }
                set { tour["autoRun"] = value; }
            }

            public string TourName
            {
                get { return (string)tour["TourName"]; }
                set { tour["TourName"] = value; }
            }

            /// <summary>
            /// Gives the same text as TourName, which ComboBox uses as the item's text.
            /// </summary>
            public override string ToString() { return (string)tour["TourName"]; }
        }

        /// <summary>
        /// The camera being edited. It is null before a camera is set and after the form closes;
        /// the tour event handlers test it before acting.
        /// </summary>
        private IAMCamera camera;
        /// <summary>
        /// True while the Camera setter reloads data, so the checkbox CheckedChanged handlers
        /// ignore Checked values set by code. It starts true, which covers events raised during
        /// InitializeComponent before any camera is set.
        /// </summary>
        private bool isInitMode = true;

        /// <summary>
        /// Design-time position of waitTimeUpDown, captured in the constructor before the
        /// cell-click handler moves it over a cell.
        /// </summary>
        private Point initLocationWaitTimeUpDown;
        /// <summary>
        /// Design-time position of buttonNumUpDown, captured in the same way.
        /// </summary>
        private Point initLocationButtonNumUpDown;
        // значение по умолчанию для ожидания пресета при добавлении в тур
        private int defaultWaitTime = 7;

        // нумер строки редактируемого тура в таблице presetTourListView
        private int editTourPresetRowNum = -1;
        // нумер строки редактируемого пресета в таблице presetPatternListView
        private int editPresetRowNum = -1;

        /// <summary>
        /// Конструктор.
        /// </summary>
        public SetPreSet()
        {
            // Must run first: the lines below use controls that it creates.
            InitializeComponent();
            Icon = OEMResources.Items.FormIcon;
            // Messages.EditTourNameToolTip goes on the tour list, where a right click opens the
            // rename dialog in cmbTour_MouseDown.
            tourNameToolTip.SetToolTip(cmbTour, Messages.EditTourNameToolTip);

            // Read here, before any cell click repositions the editors.
            initLocationWaitTimeUpDown = waitTimeUpDown.Location;
            initLocationButtonNumUpDown = buttonNumUpDown.Location;
        }

        /// <summary>
        /// Камера.
        /// </summary>
        public IAMCamera Camera
        {
            // Returns the camera whose data is loaded, or null.
            get { return camera; }
            // Replaces the camera: releases the old one, clears every list, then loads presets and
            // tours from the new one. The same value twice causes no reload.
            set
            {
                if (camera == value)
                    return;

                // Passes whenever the value differs, since equal nulls returned above.
                if (camera != null || value != null)
                {
                    // Blocks the checkbox handlers while the checkboxes are reset and reloaded
                    // below.
                    isInitMode = true;

                    // Detach from the old camera so its tour events stop refreshing this form, and
                    // release its PresetConfig before switching.
                    if (camera != null)
                    {
                        camera.TourStartedHandlers -= OnCameraTourStarted;
                        camera.TourStopedHandlers -= OnCameraTourStoped;

                        // освобождение pc
                        if (camera.PresetConfig != null)
                        {
                            camera.PresetConfig.Dispose();
                            camera.PresetConfig = null;
                        }
                    }

                    camera = value;
                    Text = (camera == null ? Messages.SetPresetCaption : camera.ChannelName + " (" + (camera.conString.ip != null ? camera.conString.ip : "") + ")");

                    // Clears the previous camera's rows and tours so nothing from it is left if
                    // loading fails or the camera has no ptzCtrl.
                    presetDataSet.Clear();
                    cmbTour.Items.Clear();
                    cmbTour.Text = "";
                    // Runs while isInitMode is true, so the CheckedChanged handlers do not send
                    // this reset to the camera.
                    cbTourDefault.Checked = cbTourAutorun.Checked = false;

                    // Data is loaded only for a camera with a ptzCtrl; otherwise the form stays
                    // empty and ControlsEnabledUpdate disables editing.
                    if (camera != null && camera.ptzCtrl != null)
                    {
                        try
                        {
                            // получение настроек пресетов
                            camera.PtzController.GetData(presetDataSet, camera);

                            // Fills the display-only ButtonNumView column: ButtonNum 3 shows "3",
                            // and 0, meaning no button, shows an empty cell.
                            foreach (DataRow dr in presetDataSet.Tables["Preset"].Rows)
                                dr["ButtonNumView"] = (int)dr["ButtonNum"] == 0 ? "" : dr["ButtonNum"].ToString();

                            // Selects the first tour, then moves the selection to the first one
                            // flagged byDefault if there is one.
                            if (presetDataSet.Tables["Tour"].Rows.Count > 0)
                            {
                                foreach (DataRow dr in presetDataSet.Tables["Tour"].Rows)
                                {
                                    cmbTour.Items.Add(new Tour(dr));
                                }

                                cmbTour.SelectedItem = cmbTour.Items[0];
                                foreach (Tour tour in cmbTour.Items)
                                    if (tour.IsDefault)
                                    {
                                        cmbTour.SelectedItem = tour;
                                        break;
                                    }

                                // Called by hand because WinForms raises SelectionChangeCommitted
                                // only on a user's choice, not when SelectedItem is set in code;
                                // this loads the tour's presets and checkboxes.
                                cmbTour_SelectionChangeCommitted(cmbTour, null);
                            }
                        }

                        catch (Exception ex)
                        {
                            // Load errors are published, not rethrown, so the form still opens
                            // with whatever was loaded, and the subscriptions below still happen.
                            ExceptionManager.Publish(new PresetConfigException(camera.conString, ex));
                        }

                        // Tour start and stop events keep the Start/Stop buttons in step with
                        // tours started elsewhere.
                        camera.TourStartedHandlers += OnCameraTourStarted;
                        camera.TourStopedHandlers += OnCameraTourStoped;
                    }

                    // Buttons are set up while still in init mode; isInitMode is cleared last so
                    // later user changes to the checkboxes are saved.
                    ControlsEnabledUpdate();
                    isInitMode = false;
                }
            }
        }

        /// <summary>
        /// Events are matched by IP, not by object, so an event for the same camera refreshes the
        /// buttons even if it comes from another IAMCamera instance.
        /// </summary>
        private void OnCameraTourStarted(IAMCamera sender, int tourNum)
        {
            if (camera != null && camera.conString.ip == sender.conString.ip)
                ControlsEnabledUpdate();
        }

        /// <summary>
        /// Same IP match as OnCameraTourStarted, for tour stops.
        /// </summary>
        private void OnCameraTourStoped(IAMCamera sender)
        {
            if (camera != null && camera.conString.ip == sender.conString.ip)
                ControlsEnabledUpdate();
        }

        #region Обработчики событий элементов формы

        /// <summary>
        /// Shares AddTour with the context menu item.
        /// </summary>
        private void btnTourAdd_Click(object sender, EventArgs e)
        {
            AddTour();
        }

        /// <summary>
        /// Shares DelTour with the context menu item.
        /// </summary>
        private void btnTourDel_Click(object sender, EventArgs e)
        {
            DelTour();
        }

        /// <summary>
        /// Moves the selected tour entry one place later by swapping its PresetOrder with the next
        /// row's. Any open wait-time editor is hidden first, because the rows are rebuilt below.
        /// </summary>
        private void btnPresetTourDown_Click(object sender, EventArgs e)
        {
            if (waitTimeUpDown.Visible)
                waitTimeUpDown.Visible = false;

            DataGridView dgrid = dataGridViewTourPreset;
            // Does nothing for the last row, which has no next row to swap with.
            if (dgrid.CurrentRow != null && dgrid.CurrentRow.Index != dgrid.RowCount - 1)
            {
                // The next row is assumed to hold curOrder + 1, which holds while orders run 1..n
                // without gaps as the renumbering code keeps them.
                int curOrder = (int)dgrid.CurrentRow.Cells["PresetOrder"].Value;
                object[] curValue = new object[4] 
                {
                    dgrid.CurrentRow.Cells["PresetTourNUMT"].Value,
                    dgrid.CurrentRow.Cells["PresetTourNUMP"].Value,
                    dgrid.CurrentRow.Cells["PresetOrder"].Value,
                    dgrid.CurrentRow.Cells["WaitTime"].Value
                };
                // Grid index of the next row; after the rebuild the moved entry sits there, so
                // selecting that index below keeps the focus on it.
                int curRow = dgrid.Rows.IndexOf(dgrid.CurrentRow) + 1;
                object[] nextValue = new object[4]
                {
                    dgrid.Rows[curRow].Cells["PresetTourNUMT"].Value,
                    dgrid.Rows[curRow].Cells["PresetTourNUMP"].Value,
                    dgrid.Rows[curRow].Cells["PresetOrder"].Value,
                    dgrid.Rows[curRow].Cells["WaitTime"].Value
                };

                // Three-step swap through the temporary order -1. Example: current P5 at order 2,
                // next P7 at order 3: P5 2 -> -1, P7 3 -> 2, P5 -1 -> 3. The temporary value keeps
                // the (NUMT, NUMP, PresetOrder) triple unique and keeps the two rows apart even
                // when both entries are the same preset.
                UpdatePresetTourTable((int)curValue[0], (int)curValue[1], (int)curValue[2], -1, (int)curValue[3]);
                UpdatePresetTourTable((int)nextValue[0], (int)nextValue[1], (int)nextValue[2], curOrder, (int)nextValue[3]);
                UpdatePresetTourTable((int)curValue[0], (int)curValue[1], -1, curOrder + 1, (int)curValue[3]);
                // Send the new order to the camera, then accept so the table holds only current
                // rows.
                camera.PtzController.SetData(presetDataSet, camera);
                presetDataSet.AcceptChanges();
                // Rebuilds PresetTourView from PresetTour in the new order before reselecting a
                // row.
                SelectToursPreset((Tour)cmbTour.SelectedItem);
                dgrid.CurrentCell = dgrid.Rows[curRow].Cells[0];

                ControlsEnabledUpdate();
            }
        }

        /// <summary>
        /// Mirror of btnPresetTourDown_Click: swaps the selected entry with the one before it.
        /// </summary>
        private void btnPresetTourUp_Click(object sender, EventArgs e)
        {
            if (waitTimeUpDown.Visible)
                waitTimeUpDown.Visible = false;

            // Does nothing for the first row.
            if (dataGridViewTourPreset.CurrentRow != null && dataGridViewTourPreset.CurrentRow.Index != 0)
            {
                int curOrder = (int)dataGridViewTourPreset.CurrentRow.Cells["PresetOrder"].Value;
                object[] curValue = new object[4] 
                {
                    dataGridViewTourPreset.CurrentRow.Cells["PresetTourNUMT"].Value,
                    dataGridViewTourPreset.CurrentRow.Cells["PresetTourNUMP"].Value,
                    dataGridViewTourPreset.CurrentRow.Cells["PresetOrder"].Value,
                    dataGridViewTourPreset.CurrentRow.Cells["WaitTime"].Value
                };
                // Grid index of the previous row, where the moved entry ends up after the rebuild.
                int curRow = dataGridViewTourPreset.Rows.IndexOf(dataGridViewTourPreset.CurrentRow) - 1;
                object[] nextValue = new object[4]
                {
                    dataGridViewTourPreset.Rows[curRow].Cells["PresetTourNUMT"].Value,
                    dataGridViewTourPreset.Rows[curRow].Cells["PresetTourNUMP"].Value,
                    dataGridViewTourPreset.Rows[curRow].Cells["PresetOrder"].Value,
                    dataGridViewTourPreset.Rows[curRow].Cells["WaitTime"].Value
                };

                // Same three-step swap through -1. Example: current at order 3, previous at 2:
                // current 3 -> -1, previous 2 -> 3, current -1 -> 2.
                UpdatePresetTourTable((int)curValue[0], (int)curValue[1], (int)curValue[2], -1, (int)curValue[3]);
                UpdatePresetTourTable((int)nextValue[0], (int)nextValue[1], (int)nextValue[2], curOrder, (int)nextValue[3]);
                UpdatePresetTourTable((int)curValue[0], (int)curValue[1], -1, curOrder - 1, (int)curValue[3]);
                camera.PtzController.SetData(presetDataSet, camera);
                presetDataSet.AcceptChanges();
                SelectToursPreset((Tour)cmbTour.SelectedItem);
                dataGridViewTourPreset.CurrentCell = dataGridViewTourPreset.Rows[curRow].Cells[0];

                ControlsEnabledUpdate();
            }
        }

        /// <summary>
        /// Finds the first PresetTour row with the given tour, preset and current order, and gives
        /// it newPresetOrder and waitTime. If no row matches, nothing changes. It changes
        /// PresetTour only and does not call SetData; the PresetTourView foreign key cascades
        /// updates, and callers either push the data or rebuild the view.
        /// </summary>
        private void UpdatePresetTourTable(int numT, int numP, int curPresetOrder, int newPresetOrder, int waitTime)
        {
            foreach (DataRow dr in presetDataSet.Tables["PresetTour"].Rows)
            {
                if ((int)dr["NUMT"] == numT && (int)dr["NUMP"] == numP && (int)dr["PresetOrder"] == curPresetOrder)
                {
                    dr["PresetOrder"] = newPresetOrder;
                    dr["WaitTime"] = waitTime;
                    // Stops at the first match, so a repeated (NUMT, NUMP, PresetOrder) triple
                    // changes only one row.
                    break;
                }
            }
        }

        /// <summary>
        /// Double-click on a preset row opens PresetForm to rename it. The number is shown but
        /// locked because NUMP is the key that tours refer to.
        /// </summary>
        private void dataGridViewPreset_CellDoubleClick(object sender, DataGridViewCellEventArgs e)
        {
            // A double-click on the column header gives a negative row index.
            if (e.RowIndex < 0)
                return;

            PresetForm presetForm = new PresetForm();
            DataGridView dgrid = (DataGridView)sender;

            // SelectedRows[0] is the clicked row, since the grid selects full rows and MultiSelect
            // is off.
            DataRow presetRow = ((DataRowView)dgrid.SelectedRows[0].DataBoundItem).Row;
            presetForm.PresetName = (string)presetRow["PresetName"];
            presetForm.PresetNumber = (int)presetRow["NUMP"];
            presetForm.PresetNumberEnabled = false;

            if (presetForm.ShowDialog(this) == DialogResult.OK)
            {
                // Only the name is written back; NUMP and the button stay as they are.
                presetRow["PresetName"] = presetForm.PresetName;
                camera.PtzController.SetData(presetDataSet, camera);
                presetDataSet.AcceptChanges();
            }
        }

        /// <summary>
        /// Moves the camera to the preset in the current row, found by its NUMP.
        /// </summary>
        private void btnGoToPreset_Click(object sender, EventArgs e)
        {
            if (dataGridViewPreset.CurrentRow != null)
            {
                camera.ptzCtrl.GoToPreset((int)dataGridViewPreset.CurrentRow.Cells["PresetNUMP"].Value);
            }
        }

        private void btnPresetAdd_Click(object sender, EventArgs e)
        {
            AddPreset();
        }

        private void btnPresetDel_Click(object sender, EventArgs e)
        {
            DelPreset();
        }

        /// <summary>
        /// Hides the wait-time editor before presets are added to the tour and rows shift.
        /// </summary>
        private void btnPresetTourAdd_Click(object sender, EventArgs e)
        {
            if (waitTimeUpDown.Visible)
                waitTimeUpDown.Visible = false;

            AddPresetToTour();
        }

        /// <summary>
        /// Hides the wait-time editor before the row under it can be removed.
        /// </summary>
        private void btnPresetTourDel_Click(object sender, EventArgs e)
        {
            if (waitTimeUpDown.Visible)
                waitTimeUpDown.Visible = false;

            DelPresetFromTour();
        }

        /// <summary>
        /// Deletes the first PresetTour row matching the triple and sends the change to the camera
        /// right away. The delete cascades through the PresetTourView foreign key, so the entry
        /// also leaves the tour grid.
        /// </summary>
        private void DeleteFromPresetTourTable(int numT, int numP, int presetOrder)
        {
            foreach (DataRow dr in presetDataSet.Tables["PresetTour"].Rows)
            {
                if ((int)dr["NUMT"] == numT && (int)dr["NUMP"] == numP && (int)dr["PresetOrder"] == presetOrder)
                {
                    dr.Delete();
                    camera.PtzController.SetData(presetDataSet, camera);
                    presetDataSet.AcceptChanges();
                    // The break is needed: AcceptChanges removes the deleted row from Rows, which
                    // would break the foreach if the loop went on.
                    break;
                }
            }
        }

        /// <summary>
        /// Double-clicking a tour entry opens PresetTourForm to change its wait time and its place
        /// in the tour (1..row count). The rows in between are shifted one step so the orders stay
        /// 1..n.
        /// </summary>
        private void dataGridViewTourPreset_DoubleClick(object sender, EventArgs e)
        {
            DataGridView dgrid = (DataGridView)sender;
            if (dgrid.CurrentRow != null)
            {
                int presetOrder = (int)dgrid.CurrentRow.Cells["PresetOrder"].Value;
                PresetTourForm presetTourForm = new PresetTourForm();

                presetTourForm.PresetWaitTime = (int)dgrid.CurrentRow.Cells["WaitTime"].Value;
                presetTourForm.PresetOrder = presetOrder;
                presetTourForm.PresetOrderMaximum = dgrid.Rows.Count;

                if (presetTourForm.ShowDialog(this) == DialogResult.OK)
                {
                    // A changed wait time alone is enough to save; a change of order below also
                    // sets this flag.
                    bool updated = !((int)dgrid.CurrentRow.Cells["WaitTime"].Value == presetTourForm.PresetWaitTime);
                    // The moved entry's keys are read before the shifting loop so the final update
                    // can still find it by its old order.
                    object[] curValue = new object[3] 
                    {
                        dgrid.CurrentRow.Cells["PresetTourNUMT"].Value,
                        dgrid.CurrentRow.Cells["PresetTourNUMP"].Value,
                        dgrid.CurrentRow.Cells["PresetOrder"].Value
                    };

                    // Moving later: grid indices p..q-1 hold orders p+1..q and each drops by 1.
                    // Example: order 2 -> 4: indices 2 and 3 (orders 3, 4) become 2 and 3, and the
                    // entry becomes 4. This relies on grid index = order - 1.
                    if (presetTourForm.PresetOrder > presetOrder)
                    {
                        for (int i = presetOrder; i < presetTourForm.PresetOrder; i++)
                            UpdatePresetTourTable((int)dgrid.Rows[i].Cells["PresetTourNUMT"].Value,
                                                  (int)dgrid.Rows[i].Cells["PresetTourNUMP"].Value,
                                                  (int)dgrid.Rows[i].Cells["PresetOrder"].Value,
                                                  (int)dgrid.Rows[i].Cells["PresetOrder"].Value - 1,
                                                  (int)dgrid.Rows[i].Cells["WaitTime"].Value);
                        updated = true;
                    }
                        
                    else
                        if (presetTourForm.PresetOrder < presetOrder)
                        {
                            // Moving earlier: indices p-2 down to q-1 hold orders p-1..q and each
                            // rises by 1. Example: order 4 -> 2: indices 2 and 1 (orders 3, 2)
                            // become 4 and 3, and the entry becomes 2.
                            for (int i = presetOrder - 2; i > presetTourForm.PresetOrder - 2; i--)
                                UpdatePresetTourTable((int)dgrid.Rows[i].Cells["PresetTourNUMT"].Value,
                                                      (int)dgrid.Rows[i].Cells["PresetTourNUMP"].Value,
                                                      (int)dgrid.Rows[i].Cells["PresetOrder"].Value,
                                                      (int)dgrid.Rows[i].Cells["PresetOrder"].Value + 1,
                                                      (int)dgrid.Rows[i].Cells["WaitTime"].Value);
                            updated = true;
                        }

                    if (updated)
                    {
                        // Gives the moved entry its new order and wait time; by now its target
                        // place has been vacated by the shifts above.
                        UpdatePresetTourTable((int)curValue[0], (int)curValue[1], (int)curValue[2], presetTourForm.PresetOrder, presetTourForm.PresetWaitTime);
                        camera.PtzController.SetData(presetDataSet, camera);
                        presetDataSet.AcceptChanges();
                        SelectToursPreset((Tour)cmbTour.SelectedItem);
                        // Selects the moved entry at its new place, index = order - 1.
                        dataGridViewTourPreset.CurrentCell = dataGridViewTourPreset.Rows[presetTourForm.PresetOrder - 1].Cells[0];
                    }
                }
            }
        }

        private void btnClose_Click(object sender, EventArgs e)
        {
            Close();
        }

        /// <summary>
        /// Reloads the tour grid and checkboxes for the tour chosen in cmbTour. The Camera setter,
        /// AddTour and DelTour also call it directly with a null EventArgs, because setting
        /// SelectedItem in code does not raise this event.
        /// </summary>
        private void cmbTour_SelectionChangeCommitted(object sender, EventArgs e)
        {
            ComboBox atb = (ComboBox)sender;
            if (atb.SelectedItem != null)
            {
                Tour tour = (Tour)cmbTour.SelectedItem;
                SelectToursPreset(tour);
                // Outside init mode, a checkbox whose value changes here raises its CheckedChanged
                // handler, which writes the same value back and sends the data to the camera.
                cbTourDefault.Checked = tour.IsDefault;
                cbTourAutorun.Checked = tour.IsAutorun;
                // Hides the wait-time editor and updates the buttons for the newly loaded rows.
                dataGridViewTourPreset_SelectionChanged(dataGridViewTourPreset, null);
            }
            else
            {
                SelectToursPreset(null);
                cbTourDefault.Checked = cbTourAutorun.Checked = false;
            }
        }

        /// <summary>
        /// Rebuilds PresetTourView for one tour, or leaves it empty for null. It copies that tour's
        /// PresetTour rows sorted by PresetOrder, so grid index i shows order i + 1, then fills in
        /// each preset's name.
        /// </summary>
        private void SelectToursPreset(Tour tour)
        {
            presetDataSet.Tables["PresetTourView"].Rows.Clear();
            if (tour != null)
            {
                // The filter is built from the integer NUMT, e.g. "NUMT=3".
                foreach (DataRow dRow in presetDataSet.Tables["PresetTour"].Select("NUMT=" + tour.NUMT, "PresetOrder ASC"))
                    presetDataSet.Tables["PresetTourView"].ImportRow(dRow);
                // The [0] lookup expects the preset to exist; the PresetToPresetTour constraint
                // makes sure each PresetTour NUMP has a Preset row.
                foreach (DataRow dRow in presetDataSet.Tables["PresetTourView"].Rows)
                    dRow["PresetName"] = presetDataSet.Tables["Preset"].Select("NUMP=" + dRow["NUMP"])[0]["PresetName"];
            }
        }

        /// <summary>
        /// Saves the "default tour" checkbox for the selected tour. Turning it on clears the flag
        /// on every other tour, so at most one tour is the default; turning it off can leave none.
        /// </summary>
        private void cbTourDefault_CheckedChanged(object sender, EventArgs e)
        {
            if (isInitMode)
                return;

            if (cmbTour.SelectedItem != null)
            {
                bool value = ((CheckBox)sender).Checked;
                Tour tour = (Tour)cmbTour.SelectedItem;
                // tour.Content and Rows[j] are the same row, so both this write and the one below
                // set the same field.
                tour.IsDefault = value;
                int j = presetDataSet.Tables["Tour"].Rows.IndexOf(tour.Content);
                presetDataSet.Tables["Tour"].Rows[j]["byDefault"] = value;

                // для остальных туров выставляем значение false и обновляем записи в DataSet, иначе могут быть проблемы с Merge
                if (value)
                    foreach (DataRow dRow in presetDataSet.Tables["Tour"].Rows)
                        if ((int)dRow["NUMT"] != tour.NUMT)
                            dRow["byDefault"] = false;

                camera.PtzController.SetData(presetDataSet, camera);
                presetDataSet.AcceptChanges();
            }
        }

        /// <summary>
        /// Same pattern as cbTourDefault_CheckedChanged for autoRun: turning it on clears it on
        /// every other tour.
        /// </summary>
        private void cbTourAutorun_CheckedChanged(object sender, EventArgs e)
        {
            if (isInitMode)
                return;

            if (cmbTour.SelectedItem != null)
            {
                bool value = ((CheckBox)sender).Checked;
                Tour tour = (Tour)cmbTour.SelectedItem;
                tour.IsAutorun = value;
                int j = presetDataSet.Tables["Tour"].Rows.IndexOf(tour.Content);
                presetDataSet.Tables["Tour"].Rows[j]["autoRun"] = value;

                // для остальных туров выставляем значение false и обновляем записи в DataSet, иначе могут быть проблемы с Merge
                if (value)
                    foreach (DataRow dRow in presetDataSet.Tables["Tour"].Rows)
                        if ((int)dRow["NUMT"] != tour.NUMT)
                            dRow["autoRun"] = false;

                camera.PtzController.SetData(presetDataSet, camera);
                presetDataSet.AcceptChanges();
            }
        }

        /// <summary>
        /// A click on a WaitTime cell places waitTimeUpDown exactly over that cell and shows it. A
        /// click on any other cell hides the editor if one was opened earlier.
        /// </summary>
        private void dataGridViewTourPreset_CellClick(object sender, DataGridViewCellEventArgs e)
        {
            DataGridView dgrid = (DataGridView)sender;

            // если не выбрали строку или нажали на заголовок, то завершается выполнение
            if (e.RowIndex < 0)
                return;

            // если щелкнули по ячейке "Задержка", то выводится UpDown контрол со значением из ячейки
            if (dgrid.CurrentCell.OwningColumn.DataPropertyName == "WaitTime")
            {
                // Records which grid row the wait-time editor belongs to.
                editTourPresetRowNum = dgrid.Rows.IndexOf(dgrid.CurrentRow);

                // The cell rectangle is relative to the grid; adding the grid's Location gives
                // coordinates on the tab page, which also holds waitTimeUpDown.
                Rectangle rect = dgrid.GetCellDisplayRectangle(e.ColumnIndex, e.RowIndex, true);
                waitTimeUpDown.Location = new Point(rect.X + dgrid.Location.X, rect.Y + dgrid.Location.Y);
                waitTimeUpDown.Size = rect.Size;
                // Stored values below the editor's Minimum (3) are shown as 3, e.g. a stored 0
                // appears as 3.
                waitTimeUpDown.Value = Convert.ToDecimal(dgrid.CurrentRow.Cells["WaitTime"].Value) < waitTimeUpDown.Minimum ? waitTimeUpDown.Minimum : Convert.ToDecimal(dgrid.CurrentRow.Cells["WaitTime"].Value);
                waitTimeUpDown.Visible = true;
                return;
            }

            if (editTourPresetRowNum != -1)
                waitTimeUpDown.Visible = false;
        }

        /// <summary>
        /// Draws cmbTour's items by hand (OwnerDrawFixed). e.Index is -1 when there is no item to
        /// draw.
        /// </summary>
        private void cmbTour_DrawItem(object sender, DrawItemEventArgs e)
        {
            // рисуем текст красным для тура в котором используется по умолчанию
            if (e.Index > -1)
            {
                ComboBox combo = (ComboBox)sender;
                Tour tour = (Tour)combo.Items[e.Index];

                e.DrawBackground();

                // The default tour is red even when selected; other tours are white on the
                // selection highlight and black otherwise.
                Brush brush = tour.IsDefault ? Brushes.Red
                                             : (e.State & DrawItemState.Selected) == DrawItemState.Selected ? Brushes.White
                                                                                              : Brushes.Black;

                e.Graphics.DrawString(tour.TourName, e.Font, brush, e.Bounds, StringFormat.GenericDefault);
                e.DrawFocusRectangle();
            }
        }

        /// <summary>
        /// Swaps Start for Stop at once, before the camera reports anything; later tour events call
        /// ControlsEnabledUpdate, which sets the buttons from camera.TourStarted.
        /// </summary>
        private void btnTourStart_Click(object sender, EventArgs e)
        {
            if (cmbTour.SelectedItem != null)
            {
                btnTourStart.Visible = false;
                btnTourStart.Enabled = false;

                btnTourStop.Visible = true;
                btnTourStop.Enabled = true;

                // Starts the selected tour by its NUMT.
                camera.PtzController.StartTour(camera, ((Tour)cmbTour.SelectedItem).NUMT);
            }
        }

        /// <summary>
        /// Swaps Stop back for Start and tells the camera to stop its tour.
        /// </summary>
        private void btnTourStop_Click(object sender, EventArgs e)
        {
            btnTourStart.Visible = true;
            btnTourStart.Enabled = true;

            btnTourStop.Visible = false;
            btnTourStop.Enabled = false;

            camera.PtzController.StopTour(camera);
        }

        private void dataGridViewPreset_CellContentClick(object sender, DataGridViewCellEventArgs e)
        {
        }

        /// <summary>
        /// A click on the button-number cell places buttonNumUpDown over it and gives it a starting
        /// value. A click on any other cell hides the editor, which saves its value through
        /// buttonNumUpDown_VisibleChanged.
        /// </summary>
        private void dataGridViewPreset_CellClick(object sender, DataGridViewCellEventArgs e)
        {
            DataGridView dgrid = (DataGridView)sender;

            // если не выбрали строку или нажали на заголовок, то завершается выполнение
            if (e.RowIndex < 0)
                return;

            // если щелкнули по ячейке "Кнопка", то выводится UpDown контрол со списком доступных значений
            if (dgrid.CurrentCell.OwningColumn.DataPropertyName == "ButtonNumView")
            {
                // Grid row whose ButtonNum the editor will write when it is hidden.
                editPresetRowNum = dgrid.Rows.IndexOf(dgrid.CurrentRow);

                Rectangle rect = dgrid.GetCellDisplayRectangle(e.ColumnIndex, e.RowIndex, true);
                buttonNumUpDown.Location = new Point(rect.Location.X + dgrid.Location.X, rect.Location.Y + dgrid.Location.Y);
                buttonNumUpDown.Size = rect.Size;

                // A preset that already has a button starts from that number.
                if ((int)dgrid.CurrentRow.Cells["ButtonNum"].Value > 0)
                    buttonNumUpDown.Value = Convert.ToDecimal(dgrid.CurrentRow.Cells["ButtonNum"].Value);

                else
                {
                    // A preset without a button starts from the lowest button in 1..9 that no row
                    // uses, e.g. buttons 1, 2 and 4 in use give 3. If all nine are taken it starts
                    // at 1.
                    List<int> freeButtonNums = new List<int> { 1, 2, 3, 4, 5, 6, 7, 8, 9 };
                    foreach (DataGridViewRow dRow in dgrid.Rows)
                        if ((int)dRow.Cells["ButtonNum"].Value > 0)
                            freeButtonNums.Remove((int)dRow.Cells["ButtonNum"].Value);

                    buttonNumUpDown.Value = freeButtonNums.Count > 0 ? freeButtonNums[0] : 1;
                }

                buttonNumUpDown.Visible = true;
                return;
            }

            if (editPresetRowNum != -1)
                buttonNumUpDown.Visible = false;
        }

        /// <summary>
        /// Selecting another preset hides the editor, which saves its value to the row it was
        /// opened for.
        /// </summary>
        private void dataGridViewPreset_SelectionChanged(object sender, EventArgs e)
        {
            if (buttonNumUpDown.Visible)
                buttonNumUpDown.Visible = false;
        }

        /// <summary>
        /// Hiding buttonNumUpDown is the save step for a button number. The editPresetRowNum check
        /// skips hides that did not follow a cell click, and the row count check skips an empty
        /// grid.
        /// </summary>
        private void buttonNumUpDown_VisibleChanged(object sender, EventArgs e)
        {
            NumericUpDown upDown = (NumericUpDown)sender;

            // если контрол отображения был закрыт
            if (!upDown.Visible && editPresetRowNum != -1 && dataGridViewPreset.Rows.Count > 0)
            {
                // запись из таблицы Preset которая была отредактирована
                DataRow dataRow = ((DataRowView)dataGridViewPreset.Rows[editPresetRowNum].DataBoundItem).Row;

                // 0 means "no button" and is never removed from other presets; 1..9 can belong to
                // only one preset.
                int newButtomNum = Convert.ToInt32(upDown.Value);
                // If another preset holds the new number, it loses it. Example: A has 3 and B is
                // given 3, so A becomes 0 with an empty view cell.
                if (newButtomNum != 0)
                    foreach (DataRow dRow in presetDataSet.Tables["Preset"].Rows)
                        if (dRow != dataRow && (int)dRow["ButtonNum"] == newButtomNum)
                        {
                            dRow["ButtonNum"] = 0;
                            dRow["ButtonNumView"] = "";
                            break;
                        }

                // ButtonNum and its display copy ButtonNumView are kept in step, as in the Camera
                // setter.
                dataRow["ButtonNum"] = newButtomNum;
                dataRow["ButtonNumView"] = (newButtomNum != 0) ? newButtomNum.ToString() : "";

                // Sent even when the value did not change, because any hide with a recorded row
                // saves.
                camera.PtzController.SetData(presetDataSet, camera);
                presetDataSet.AcceptChanges();
                // Resetting the row stops the next hide from saving again.
                editPresetRowNum = -1;
            }
        }

        /// <summary>
        /// Hides the wait-time editor and refreshes the buttons; Start and the delete button depend
        /// on the tour grid's row count.
        /// </summary>
        private void dataGridViewTourPreset_SelectionChanged(object sender, EventArgs e)
        {
            if (waitTimeUpDown.Visible)
                waitTimeUpDown.Visible = false;

            ControlsEnabledUpdate();
        }

        /// <summary>
        /// Rows are added by SelectToursPreset and AddPresetToTour, so the buttons are updated
        /// after each.
        /// </summary>
        private void dataGridViewTourPreset_RowsAdded(object sender, DataGridViewRowsAddedEventArgs e)
        {
            ControlsEnabledUpdate();
        }

        /// <summary>
        /// Rows leave when the view is cleared or cascade-deleted, so the buttons are updated here
        /// too.
        /// </summary>
        private void dataGridViewTourPreset_RowsRemoved(object sender, DataGridViewRowsRemovedEventArgs e)
        {
            ControlsEnabledUpdate();
        }

        #region Обработчики контекстных меню

        private void toolStripMenuAddTour_Click(object sender, EventArgs e)
        {
            AddTour();
        }

        private void toolStripMenuDelTour_Click(object sender, EventArgs e)
        {
            DelTour();
        }

        private void toolStripMenuAddPreset_Click(object sender, EventArgs e)
        {
            AddPreset();
        }

        private void toolStripMenuDelPreset_Click(object sender, EventArgs e)
        {
            DelPreset();
        }

        /// <summary>
        /// Adds the preset selected in the preset grid to the selected tour straight away, without
        /// the MissingPresetForm dialog.
        /// </summary>
        private void toolStripMenuAddToTour_Click(object sender, EventArgs e)
        {
            if (dataGridViewPreset.SelectedRows.Count > 0 && cmbTour.SelectedItem != null)
                AddPresetToTour((int)dataGridViewPreset.SelectedRows[0].Cells["PresetNUMP"].Value,
                                (int)((Tour)cmbTour.SelectedItem).Content["NUMT"]);
        }

        /// <summary>
        /// Renames the selected tour through TourForm; the data is sent to the camera only if the
        /// name changed.
        /// </summary>
        private void toolStripMenuEditTour_Click(object sender, EventArgs e)
        {
            if (cmbTour.SelectedItem != null)
            {
                Tour tour = (Tour)cmbTour.SelectedItem;
                TourForm tourForm = new TourForm();
                tourForm.TourName = tour.TourName;

                if (tourForm.ShowDialog(this) == DialogResult.OK && tour.TourName != tourForm.TourName)
                {
                    // Goes straight into the Tour row through the wrapper, so SetData picks it up.
                    tour.TourName = tourForm.TourName;
                    camera.PtzController.SetData(presetDataSet, camera);
                    presetDataSet.AcceptChanges();
                }
            }
        }

        /// <summary>
        /// Enables the preset menu items each time the menu opens, from the current data and
        /// camera.
        /// </summary>
        private void contextMenuStripPreset_Opening(object sender, CancelEventArgs e)
        {
            ContextMenuStrip contextMenuStrip = (ContextMenuStrip)sender;
            // Looks up "tour" in lower case; DataTableCollection falls back to a case-insensitive
            // name match, so this finds the Tour table.
            if (presetDataSet != null)
                if (presetDataSet.Tables["tour"].Rows.Count > 0)
                    contextMenuStrip.Items["toolStripMenuAddToTour"].Enabled = true;
                else
                    contextMenuStrip.Items["toolStripMenuAddToTour"].Enabled = false;

            // Removal needs a camera and at least one preset; adding needs the camera's ptzCtrl.
            contextMenuStrip.Items["toolStripMenuDelPreset"].Enabled = camera != null && dataGridViewPreset.Rows.Count > 0;
            contextMenuStrip.Items["toolStripMenuAddPreset"].Enabled = camera != null && camera.ptzCtrl != null;
        }

        /// <summary>
        /// Enables the tour menu items each time the menu opens.
        /// </summary>
        private void contextMenuStripTour_Opening(object sender, CancelEventArgs e)
        {
            ContextMenuStrip contextMenuStrip = (ContextMenuStrip)sender;
            contextMenuStrip.Items["toolStripMenuDelTour"].Enabled = camera != null && cmbTour.SelectedItem != null;
            // Rename is allowed exactly when delete is.
            contextMenuStrip.Items["toolStripMenuEditTour"].Enabled = contextMenuStrip.Items["toolStripMenuDelTour"].Enabled;
            contextMenuStrip.Items["toolStripMenuRemovePresetFromTour"].Enabled = camera != null && dataGridViewTourPreset.Rows.Count > 0;
            // Tables[0] is Preset, the first table added in InitializeComponent.
            contextMenuStrip.Items["toolStripMenuAddPresetToTour"].Enabled = presetDataSet.Tables[0].Rows.Count > 0 && cmbTour.SelectedItem != null;
            contextMenuStrip.Items["toolStripMenuAddTour"].Enabled = camera != null && camera.ptzCtrl != null;
        }

        private void toolStripMenuAddPresetToTour_Click(object sender, EventArgs e)
        {
            AddPresetToTour();
        }

        private void toolStripMenuRemovePresetFromTour_Click(object sender, EventArgs e)
        {
            DelPresetFromTour();
        }

        #endregion

        #endregion

        #region Обработчики событий контекстного меню

        /// <summary>
        /// Добавление пресета.
        /// </summary>

        private void AddPreset()
        {
            // список занятых номеров пресетов
            List<int> usedPresetNums = new List<int>();

            // список имен пресетов
            List<string> presetNames = new List<string>();

            // Collects the numbers and names already in use, to pick a free number and a unique
            // default name.
            foreach (DataRow dr in presetDataSet.Tables["Preset"].Rows)
            {
                usedPresetNums.Add((int)dr["NUMP"]);
                presetNames.Add((string)dr["PresetName"]);
            }
            // Sorting lets the loop below stop at the first gap.
            usedPresetNums.Sort();

            // поиск незанятого значения пресета
            int presetNum = 1;
            // Walks the sorted numbers from 1 and stops at the first gap. {1,2,4} gives 3, {2,3}
            // gives 1, {1,2,3} gives 4. NUMP is the Preset primary key, so the numbers are
            // distinct.
            foreach (int i in usedPresetNums)
            {
                if (presetNum != i)
                    break;
                presetNum++;
            }

            // поиск уникального имени для пресета
            int nameNumber;
            // Builds "Messages.NewPresetDefaultName № n" with the lowest n not already used as a
            // name, starting at 1.
            string newPresetName = "";
            nameNumber = 0;
            do
            {
                nameNumber++;
                newPresetName = string.Format(Messages.NewPresetDefaultName + " № {0}", nameNumber);
            }
            while (presetNames.Contains(newPresetName));

            PresetForm presetForm = new PresetForm();
            presetForm.PresetName = newPresetName;
            presetForm.PresetNumber = presetNum;
            // PresetForm gets the used numbers so it can check the number the user picks.
            presetForm.usedNumbers = usedPresetNums;

            if (presetForm.ShowDialog(this) == DialogResult.OK)
            {
                DataRow dr = presetDataSet.Tables["Preset"].NewRow();
                dr["NUMP"] = presetForm.PresetNumber;
                dr["PresetName"] = presetForm.PresetName;
                // The first preset added to an empty table is marked presetByDefault.
                dr["presetByDefault"] = presetDataSet.Tables["Preset"].Rows.Count == 0;
                presetDataSet.Tables["Preset"].Rows.Add(dr);
                // The camera's ptzCtrl is told about the new preset number before the data set is
                // sent with SetData.
                camera.ptzCtrl.FixedPreset((int)dr["NUMP"]);
                camera.PtzController.SetData(presetDataSet, camera);
                presetDataSet.AcceptChanges();
                ControlsEnabledUpdate();
            }
        }

        /// <summary>
        /// Удаление пресета.
        /// </summary>
        private void DelPreset()
        {
            // Asks for confirmation, then removes the current preset from the camera and from the
            // data.
            if (dataGridViewPreset.CurrentRow != null && MessageBox.Show(this, Messages.OnDeletePreset, Messages.UserRequestTitle, MessageBoxButtons.YesNo) == DialogResult.Yes)
            {
                // Deleting the Preset row cascades through the PresetToPresetTour constraint to
                // every tour entry of this preset, and from there to PresetTourView, which can
                // leave gaps in tour orders.
                if (dataGridViewPreset.CurrentRow != null)
                    camera.ptzCtrl.RemovePreset((int)dataGridViewPreset.CurrentRow.Cells["PresetNUMP"].Value);
                ((DataRowView)dataGridViewPreset.CurrentRow.DataBoundItem).Row.Delete();
                // The remaining presets of each tour are renumbered 1..n in their current order.
                foreach (DataRow tourRow in presetDataSet.Tables["Tour"].Rows)
                {
                    // Select skips the rows just deleted, so only remaining entries are counted.
                    int order = 0;
                    foreach (DataRow ptRow in presetDataSet.Tables["PresetTour"].Select("NUMT=" + tourRow["NUMT"], "PresetOrder ASC"))
                        ptRow["PresetOrder"] = ++order;
                }
                camera.PtzController.SetData(presetDataSet, camera);
                presetDataSet.AcceptChanges();
                ControlsEnabledUpdate();
                // Redraws the tour grid after the cascading deletes.
                dataGridViewTourPreset.Refresh();
            }
        }

        /// <summary>
        /// Добавление тура.
        /// </summary>
        private void AddTour()
        {
            // The new tour number is the NUMT of the last row in table order plus 1, or 1 for an
            // empty table. Example: rows numbered 1, 2, 5 give 6.
            int newNUMT = presetDataSet.Tables["Tour"].Rows.Count == 0 ? 0 : (int)presetDataSet.Tables["Tour"].Rows[presetDataSet.Tables["Tour"].Rows.Count - 1]["NUMT"];
            newNUMT++;

            TourForm tourForm = new TourForm();
            tourForm.TourName = Messages.NewTourDefaultName + " №" + newNUMT.ToString();

            if (tourForm.ShowDialog(this) == DialogResult.OK)
            {
                DataRow newRow = presetDataSet.Tables["Tour"].NewRow();
                newRow["NUMT"] = newNUMT;
                newRow["TourName"] = tourForm.TourName;
                // The first tour created becomes the default one.
                if (presetDataSet.Tables["Tour"].Rows.Count == 0) newRow["byDefault"] = true;

                presetDataSet.Tables["Tour"].Rows.Add(newRow);
                camera.PtzController.SetData(presetDataSet, camera);
                presetDataSet.AcceptChanges();

                // The wrapper points at the row just added, so later edits through it reach the
                // data set.
                cmbTour.Items.Add(new Tour(newRow));
                // Selects the new tour and loads it by hand, since setting SelectedItem in code
                // raises no SelectionChangeCommitted.
                cmbTour.SelectedItem = cmbTour.Items[cmbTour.Items.Count - 1];
                cmbTour_SelectionChangeCommitted(cmbTour, null);
                ControlsEnabledUpdate();
            }
        }

        /// <summary>
        /// Удаление тура.
        /// </summary>
        private void DelTour()
        {
            // Asks for confirmation, deletes the selected tour, and selects a neighbouring one.
            if (cmbTour.SelectedItem != null && MessageBox.Show(this, Messages.OnDeleteTour, Messages.UserRequestTitle, MessageBoxButtons.YesNo) == DialogResult.Yes)
            {
                Tour tour = (Tour)cmbTour.SelectedItem;
                // The delete cascades through TourToPresetTour to the tour's PresetTour rows and
                // from there to PresetTourView.
                tour.Content.Delete();
                int i = cmbTour.Items.IndexOf(tour);
                // Chosen before Remove shifts indices: the item before the deleted one, or the
                // second item when the first is deleted, or null when it was the only tour.
                object nextSelItem = cmbTour.Items.Count == 1 ? null : cmbTour.Items[i == 0 ? 1 : i - 1];
                cmbTour.Items.Remove(tour);
                camera.PtzController.SetData(presetDataSet, camera);
                presetDataSet.AcceptChanges();
                ControlsEnabledUpdate();
                cmbTour.SelectedItem = nextSelItem;
                // With no tours left, the list's text is cleared.
                if (nextSelItem == null) cmbTour.Text = "";
                // Reloads the grid and checkboxes for the new selection, or empties them for null.
                cmbTour_SelectionChangeCommitted(cmbTour, null);
            }
        }

        /// <summary>
        /// Добавление пресета в тур.
        /// </summary>
        private void AddPresetToTour()
        {
            // Offers the presets not yet in the selected tour in MissingPresetForm and adds each
            // one the user marks.
            if (cmbTour.SelectedItem != null)
            {
                // Works on a copy so removing rows from the offer does not touch the real Preset
                // table; PresetNum carries the number for the dialog.
                DataTable allPreset = presetDataSet.Tables["Preset"].Copy();
                allPreset.Columns.Add("PresetNum");
                string predicate = "NUMT=" + ((Tour)cmbTour.SelectedItem).NUMT;
                foreach (DataRow dr in allPreset.Rows)
                {
                    // Rows copied from an accepted table are only marked by Delete, so the loop
                    // can go on; AcceptChanges below then drops them.
                    if (presetDataSet.Tables["PresetTour"].Select(predicate + " and NUMP=" + dr["NUMP"]).Length != 0)
                        dr.Delete();
                    else
                        dr["PresetNum"] = dr["NUMP"];
                }
                allPreset.AcceptChanges();

                // Gets both the filtered list and the full Preset table.
                MissingPresetForm presetTourAddForm = new MissingPresetForm(allPreset, presetDataSet.Tables["Preset"]);
                // Each marked preset is added by a separate call, and each call sends the data to
                // the camera.
                if (presetTourAddForm.ShowDialog(this) == DialogResult.OK)
                    foreach (int i in presetTourAddForm.MarkPreset)
                        AddPresetToTour(i);
            }
        }

        /// <summary>
        /// Добавление пресета в выбранный тур.
        /// </summary>
        /// <param name="presetNum">Номер пресета</param>
        private void AddPresetToTour(int presetNum)
        {
            // Adds to the tour selected in cmbTour; does nothing when none is selected.
            if (cmbTour.SelectedItem != null)
                AddPresetToTour(presetNum, (int)((Tour)cmbTour.SelectedItem).Content["NUMT"]);
        }

        /// <summary>
        /// Добавление пресета в выбранный тур.
        /// </summary>
        /// <param name="presetNum">Номер пресета</param>
        /// <param name="tourNum">Номер тура</param>
        private void AddPresetToTour(int presetNum, int tourNum)
        {
            // новая запись
            DataRow newRow = presetDataSet.Tables["PresetTour"].NewRow();
            // New tour entries get defaultWaitTime (7).
            newRow["NUMT"] = tourNum;
            newRow["NUMP"] = presetNum;
            newRow["WaitTime"] = defaultWaitTime;

            // последовательный номер будет присвоен в зависимости от того сколько пресетов уже находятся в туре
            DataRow[] dRows = presetDataSet.Tables["PresetTour"].Select("NUMT=" + tourNum, "PresetOrder ASC");
            // The entry goes after the tour's last one: orders 1, 2, 3 give 4, and an empty tour
            // gives 1.
            newRow["PresetOrder"] = (dRows.Length == 0) ? 1 : (int)dRows[dRows.Length - 1]["PresetOrder"] + 1;
            // Added to PresetTour before the view row below, because the PresetTourView foreign
            // key needs the matching PresetTour row to exist.
            presetDataSet.Tables["PresetTour"].Rows.Add(newRow);

            // новая запись для обновления представления PresetView
            DataRow newViewRow = presetDataSet.Tables["PresetTourView"].NewRow();
            newViewRow["NUMT"] = newRow["NUMT"];
            newViewRow["NUMP"] = newRow["NUMP"];
            newViewRow["WaitTime"] = newRow["WaitTime"];
            newViewRow["PresetOrder"] = newRow["PresetOrder"];

            // имя пресета
            foreach (DataRow dRow in presetDataSet.Tables["Preset"].Rows)
                if ((int)dRow["NUMP"] == presetNum)
                {
                    newViewRow["PresetName"] = dRow["PresetName"];
                    break;
                }

            presetDataSet.Tables["PresetTourView"].Rows.Add(newViewRow);
            // Sends the data to the camera and accepts it, so new rows no longer count as Added.
            camera.PtzController.SetData(presetDataSet, camera);
            presetDataSet.AcceptChanges();
        }

        /// <summary>
        /// Удаление пресета из выбранного тура.
        /// </summary>
        private void DelPresetFromTour()
        {
            // если строка выбрана в списке пресетов тура
            if (dataGridViewTourPreset.CurrentRow != null 
                && MessageBox.Show(Messages.OnDeletePresetFromTour, Messages.UserRequestTitle, MessageBoxButtons.YesNo) == DialogResult.Yes)
            {
                // Deletes the selected entry (the cascade removes its view row too), then numbers
                // the remaining entries 1..n in grid order. Example: orders 1, 2, 3, 4 with 2
                // deleted become 1, 2, 3.
                DeleteFromPresetTourTable((int)dataGridViewTourPreset.CurrentRow.Cells["PresetTourNUMT"].Value,
                                          (int)dataGridViewTourPreset.CurrentRow.Cells["PresetTourNUMP"].Value,
                                          (int)dataGridViewTourPreset.CurrentRow.Cells["PresetOrder"].Value);

                // обновление последовательного номера
                if (cmbTour.Items.Count == 0)
                    btnPresetTourDel.Enabled = false;
                else
                {
                    // Renumbers through PresetTour; the update rule cascades each new order to the
                    // matching view row.
                    int i = 0;
                    foreach (DataGridViewRow dRow in dataGridViewTourPreset.Rows)
                        UpdatePresetTourTable((int)dRow.Cells["PresetTourNUMT"].Value,
                                              (int)dRow.Cells["PresetTourNUMP"].Value,
                                              (int)dRow.Cells["PresetOrder"].Value, ++i,
                                              (int)dRow.Cells["WaitTime"].Value);
                }

                // DeleteFromPresetTourTable has already sent the delete; this sends the
                // renumbering.
                camera.PtzController.SetData(presetDataSet, camera);
                presetDataSet.AcceptChanges();
            }
        }

        #endregion

        /// <summary>
        /// Проверка доступности кнопок управления.
        /// </summary>
        private void ControlsEnabledUpdate()
        {
            // Sets which controls can be used from the camera, tour state, tour list and preset
            // table. It is called after almost every change.
            if (camera == null || camera.ptzCtrl == null)
            {
                btnPresetAdd.Enabled = false;
                btnPresetTourDel.Enabled = false;

                btnTourAdd.Enabled = false;

                btnTourStop.Enabled = false;
                btnTourStop.Visible = false;

                btnTourStart.Enabled = false;
                btnTourStart.Visible = true;
            }
            else
            {
                btnPresetAdd.Enabled = true;
                btnTourAdd.Enabled = true;

                // Any value other than -1 is treated as a running tour, and only Stop is offered.
                if (camera.TourStarted != -1)
                {
                    btnTourStop.Enabled = true;
                    btnTourStop.Visible = true;

                    btnTourStart.Enabled = false;
                    btnTourStart.Visible = false;
                }
                else
                {
                    btnTourStop.Enabled = false;
                    btnTourStop.Visible = false;

                    // A tour can be started only if the shown tour has entries.
                    btnTourStart.Enabled = dataGridViewTourPreset.Rows.Count > 0;
                    btnTourStart.Visible = true;
                }
            }
            
            // Tour controls depend on there being at least one tour.
            if (cmbTour.Items.Count == 0)
            {
                btnTourDel.Enabled = false;
                btnPresetTourAdd.Enabled = false;
                btnPresetTourDel.Enabled = false;
                cmbTour.Enabled = false;
                cbTourDefault.Enabled = cbTourAutorun.Enabled = false;
            }
            else
            {
                btnTourDel.Enabled = true;
                btnPresetTourAdd.Enabled = true;
                btnPresetTourDel.Enabled = true;
                cmbTour.Enabled = true;
                cbTourDefault.Enabled = cbTourAutorun.Enabled = true;
            }

            // Preset controls depend on there being presets; adding a preset to a tour needs both
            // a preset and a tour.
            if (presetDataSet.Tables["Preset"].Rows.Count == 0)
            {
                btnPresetDel.Enabled = false;
                btnGoToPreset.Enabled = false;
                btnPresetTourAdd.Enabled = false;
            }
            else
            {
                btnPresetDel.Enabled = true;
                btnGoToPreset.Enabled = true;
                btnPresetTourAdd.Enabled = cmbTour.Items.Count != 0;
            }

            // Set last, so it overrides the two settings above: delete from tour is enabled
            // exactly when the tour grid has rows.
            btnPresetTourDel.Enabled = dataGridViewTourPreset.Rows.Count > 0;
        }




        #region Вспомогательные обработчики событий

        private void waitTimeUpDown_VisibleChanged(object sender, EventArgs e)
        {
        }

        /// <summary>
        /// A click anywhere on the preset grid hides the button editor, which saves its value.
        /// </summary>
        private void dataGridViewPreset_Click(object sender, EventArgs e)
        {
            if (buttonNumUpDown.Visible)
                buttonNumUpDown.Visible = false;
        }

        /// <summary>
        /// Same for double-clicks, before the rename dialog may open.
        /// </summary>
        private void dataGridViewPreset_DoubleClick(object sender, EventArgs e)
        {
            if (buttonNumUpDown.Visible)
                buttonNumUpDown.Visible = false;
        }

        /// <summary>
        /// Hides both editors first so a pending button number is saved while camera is still set,
        /// then releases PresetConfig and drops the camera.
        /// </summary>
        private void SetPreSet_FormClosing(object sender, FormClosingEventArgs e)
        {
            if (waitTimeUpDown.Visible)
                waitTimeUpDown.Visible = false;

            if (buttonNumUpDown.Visible)
                buttonNumUpDown.Visible = false;

            // освобождение pc
            if (camera != null && camera.PresetConfig != null)
            {
                camera.PresetConfig.Dispose();
                camera.PresetConfig = null;
            }

            // With camera null, tour events from the camera no longer refresh this form.
            camera = null;
        }

        /// <summary>
        /// Отображение формы редактирования тура при работе с ним.
        /// </summary>
        /// <param name="sender">Объект вызывающий событие.</param>
        /// <param name="e">Аргументы события.</param>
        private void cmbTour_MouseDown(object sender, MouseEventArgs e)
        {
            // Only a right click opens the rename dialog for the selected tour; other clicks open
            // the list normally.
            if (e.Button != MouseButtons.Right)
                return;

            Tour tour = (Tour)cmbTour.Items[cmbTour.SelectedIndex];
            TourForm tourForm = new TourForm();
            tourForm.TourName = tour.TourName;
            tourForm.StartPosition = FormStartPosition.CenterParent;

            DialogResult dialogResult = tourForm.ShowDialog(this);

            // Sent to the camera only if the name changed.
            if (dialogResult == DialogResult.OK && tour.TourName != tourForm.TourName)
            {
                tour.TourName = tourForm.TourName;
                camera.PtzController.SetData(presetDataSet, camera);
                presetDataSet.AcceptChanges();
            }
        }

        /// <summary>
        /// Прокручивание таблицы пресет-тура.
        /// </summary>
        private void dataGridViewTourPreset_Scroll(object sender, ScrollEventArgs e)
        {
            // Scrolling moves the cell away from the editor, so the editor is hidden.
            if (waitTimeUpDown.Visible)
                waitTimeUpDown.Visible = false;
        }

        /// <summary>
        /// Прокручивание таблицы.
        /// </summary>
        private void dataGridViewPreset_Scroll(object sender, ScrollEventArgs e)
        {
            // Hiding the button editor on scroll also saves its value.
            if (buttonNumUpDown.Visible)
                buttonNumUpDown.Visible = false;
        }

        /// <summary>
        /// Событие завершения редактирования ячейки Кнопка.
        /// Запрещает ввод пустой строки при завершении редактирования ячейки.
        /// Если очистить ячейку Кнопка и выйти из редактирования,
        /// то генерируется исключение.
        /// </summary>
        private void buttonNumUpDown_Validating(object sender, CancelEventArgs e)
        {
            // Empty text becomes 0, which the save step stores as "no button".
            if (((Control)sender).Text == "")
                buttonNumUpDown.Value = 0;
        }

        /// <summary>
        /// Refreshes the buttons whenever the user switches between the preset and tour tabs.
        /// </summary>
        private void presetTourTabCntrl_SelectedIndexChanged(object sender, EventArgs e)
        {
            ControlsEnabledUpdate();
        }

        /// <summary>
        /// Turns the grid's DataError context flags into readable text and publishes it with the
        /// exception. Example: Formatting | Display builds "Formatting, Display, ", and the
        /// Substring drops the last character, giving "Formatting, Display,".
        /// </summary>
        private void dataGridViewTourPreset_DataError(object sender, DataGridViewDataErrorEventArgs e)
        {
            String context = String.Empty;

            if ((e.Context & DataGridViewDataErrorContexts.Formatting) == DataGridViewDataErrorContexts.Formatting)
                context += DataGridViewDataErrorContexts.Formatting + ", ";
            if ((e.Context & DataGridViewDataErrorContexts.Display) == DataGridViewDataErrorContexts.Display)
                context += DataGridViewDataErrorContexts.Display + ", ";
            if ((e.Context & DataGridViewDataErrorContexts.PreferredSize) == DataGridViewDataErrorContexts.PreferredSize)
                context += DataGridViewDataErrorContexts.PreferredSize + ", ";
            if ((e.Context & DataGridViewDataErrorContexts.RowDeletion) == DataGridViewDataErrorContexts.RowDeletion)
                context += DataGridViewDataErrorContexts.RowDeletion + ", ";
            if ((e.Context & DataGridViewDataErrorContexts.Parsing) == DataGridViewDataErrorContexts.Parsing)
                context += DataGridViewDataErrorContexts.Parsing + ", ";
            if ((e.Context & DataGridViewDataErrorContexts.Commit) == DataGridViewDataErrorContexts.Commit)
                context += DataGridViewDataErrorContexts.Commit + ", ";
            if ((e.Context & DataGridViewDataErrorContexts.InitialValueRestoration) == DataGridViewDataErrorContexts.InitialValueRestoration)
                context += DataGridViewDataErrorContexts.InitialValueRestoration + ", ";
            if ((e.Context & DataGridViewDataErrorContexts.LeaveControl) == DataGridViewDataErrorContexts.LeaveControl)
                context += DataGridViewDataErrorContexts.LeaveControl + ", ";
            if ((e.Context & DataGridViewDataErrorContexts.CurrentCellChange) == DataGridViewDataErrorContexts.CurrentCellChange)
                context += DataGridViewDataErrorContexts.CurrentCellChange + ", ";
            if ((e.Context & DataGridViewDataErrorContexts.Scroll) == DataGridViewDataErrorContexts.Scroll)
                context += DataGridViewDataErrorContexts.Scroll + ", ";
            if ((e.Context & DataGridViewDataErrorContexts.ClipboardContent) == DataGridViewDataErrorContexts.ClipboardContent)
                context += DataGridViewDataErrorContexts.ClipboardContent + ", ";

            // Drops only the final character of the list.
            context = context.Substring(0, context.Length - 1);

            ExceptionManager.Publish(new DataGridViewDataError(context, e.Exception));
        }

        /// <summary>
        /// Same context formatting and publishing for the preset grid.
        /// </summary>
        private void dataGridViewPreset_DataError(object sender, DataGridViewDataErrorEventArgs e)
        {
            String context = String.Empty;

            if ((e.Context & DataGridViewDataErrorContexts.Formatting) == DataGridViewDataErrorContexts.Formatting)
                context += DataGridViewDataErrorContexts.Formatting + ", ";
            if ((e.Context & DataGridViewDataErrorContexts.Display) == DataGridViewDataErrorContexts.Display)
                context += DataGridViewDataErrorContexts.Display + ", ";
            if ((e.Context & DataGridViewDataErrorContexts.PreferredSize) == DataGridViewDataErrorContexts.PreferredSize)
                context += DataGridViewDataErrorContexts.PreferredSize + ", ";
            if ((e.Context & DataGridViewDataErrorContexts.RowDeletion) == DataGridViewDataErrorContexts.RowDeletion)
                context += DataGridViewDataErrorContexts.RowDeletion + ", ";
            if ((e.Context & DataGridViewDataErrorContexts.Parsing) == DataGridViewDataErrorContexts.Parsing)
                context += DataGridViewDataErrorContexts.Parsing + ", ";
            if ((e.Context & DataGridViewDataErrorContexts.Commit) == DataGridViewDataErrorContexts.Commit)
                context += DataGridViewDataErrorContexts.Commit + ", ";
            if ((e.Context & DataGridViewDataErrorContexts.InitialValueRestoration) == DataGridViewDataErrorContexts.InitialValueRestoration)
                context += DataGridViewDataErrorContexts.InitialValueRestoration + ", ";
            if ((e.Context & DataGridViewDataErrorContexts.LeaveControl) == DataGridViewDataErrorContexts.LeaveControl)
                context += DataGridViewDataErrorContexts.LeaveControl + ", ";
            if ((e.Context & DataGridViewDataErrorContexts.CurrentCellChange) == DataGridViewDataErrorContexts.CurrentCellChange)
                context += DataGridViewDataErrorContexts.CurrentCellChange + ", ";
            if ((e.Context & DataGridViewDataErrorContexts.Scroll) == DataGridViewDataErrorContexts.Scroll)
                context += DataGridViewDataErrorContexts.Scroll + ", ";
            if ((e.Context & DataGridViewDataErrorContexts.ClipboardContent) == DataGridViewDataErrorContexts.ClipboardContent)
                context += DataGridViewDataErrorContexts.ClipboardContent + ", ";

            context = context.Substring(0, context.Length -1);

            ExceptionManager.Publish(new DataGridViewDataError(context, e.Exception));
        }

        #endregion

        #region Windows Form Designer generated code

        /// <summary>
        /// Clean up any resources being used.
        /// </summary>
        /// <param name="disposing">true if managed resources should be disposed; otherwise, false.</param>
        protected override void Dispose(bool disposing)
        {
            // Releases the designer components, including the context menus and the tooltip.
            if (disposing && (components != null))
            {
                components.Dispose();
            }
            base.Dispose(disposing);
        }

        /// <summary>
        /// Required method for Designer support - do not modify
        /// the contents of this method with the code editor.
        /// </summary>
        private void InitializeComponent()
        {
            this.components = new System.ComponentModel.Container();
            System.ComponentModel.ComponentResourceManager resources = new System.ComponentModel.ComponentResourceManager(typeof(SetPreSet));
            this.contextMenuStripPreset = new System.Windows.Forms.ContextMenuStrip(this.components);
            this.toolStripMenuAddToTour = new System.Windows.Forms.ToolStripMenuItem();
            this.toolStripMenuAddPreset = new System.Windows.Forms.ToolStripMenuItem();
            this.toolStripMenuDelPreset = new System.Windows.Forms.ToolStripMenuItem();
            this.presetDataSet = new System.Data.DataSet();
            this.dataTablePreset = new System.Data.DataTable();
            this.dataColumnPresetWaitTime = new System.Data.DataColumn();
            this.dataColumnPresetMacAddress = new System.Data.DataColumn();
            this.dataColumnPresetPID = new System.Data.DataColumn();
            this.dataColumnPresetNUMP = new System.Data.DataColumn();
            this.dataColumn6 = new System.Data.DataColumn();
            this.dataColumn1 = new System.Data.DataColumn();
            this.dataColumnPresetButtonNum = new System.Data.DataColumn();
            this.dataColumnButtonNumView = new System.Data.DataColumn();
            this.dataTableTour = new System.Data.DataTable();
            this.dataColumnTourTID = new System.Data.DataColumn();
            this.dataColumnByDefault = new System.Data.DataColumn();
            this.dataColumnTourMacAddress = new System.Data.DataColumn();
            this.dataColumnTourNUMT = new System.Data.DataColumn();
            this.dataColumn7 = new System.Data.DataColumn();
            this.dataColumn2 = new System.Data.DataColumn();
            this.dataTablePresetTour = new System.Data.DataTable();
            this.dataColumnPresetTourWaitTime = new System.Data.DataColumn();
            this.dataColumnPresetTourNUMP = new System.Data.DataColumn();
            this.dataColumnPresetTourNUMT = new System.Data.DataColumn();
            this.dataColumnPresetOrder = new System.Data.DataColumn();
            this.dataColumn8 = new System.Data.DataColumn();
            this.dataTablePresetTourView = new System.Data.DataTable();
            this.NUMP = new System.Data.DataColumn();
            this.NUMT = new System.Data.DataColumn();
            this.dataColumn4 = new System.Data.DataColumn();
            this.dataColumn5 = new System.Data.DataColumn();
            this.dataColumn3 = new System.Data.DataColumn();
            this.dataColumnPresetNameView = new System.Data.DataColumn();
            this.dataColumnPresetTWaitTimeView = new System.Data.DataColumn();
            this.dataColumnPresetOrderView = new System.Data.DataColumn();
            this.btnClose = new System.Windows.Forms.Button();
            this.dataColumnPresetTourNUMPView = new System.Data.DataColumn();
            this.dataColumnPresetTourNUMTView = new System.Data.DataColumn();
            this.btnPresetTourAdd = new System.Windows.Forms.Button();
            this.btnPresetTourUp = new System.Windows.Forms.Button();
            this.btnPresetTourDown = new System.Windows.Forms.Button();
            this.btnPresetTourDel = new System.Windows.Forms.Button();
            this.dataGridViewTourPreset = new System.Windows.Forms.DataGridView();
            this.PresetOrder = new System.Windows.Forms.DataGridViewTextBoxColumn();
            this.PresetName = new System.Windows.Forms.DataGridViewTextBoxColumn();
            this.WaitTime = new System.Windows.Forms.DataGridViewTextBoxColumn();
            this.PresetTourNUMP = new System.Windows.Forms.DataGridViewTextBoxColumn();
            this.PresetTourNUMT = new System.Windows.Forms.DataGridViewTextBoxColumn();
            this.contextMenuStripTour = new System.Windows.Forms.ContextMenuStrip(this.components);
            this.toolStripMenuAddPresetToTour = new System.Windows.Forms.ToolStripMenuItem();
            this.toolStripMenuAddTour = new System.Windows.Forms.ToolStripMenuItem();
            this.toolStripMenuRemovePresetFromTour = new System.Windows.Forms.ToolStripMenuItem();
            this.toolStripMenuEditTour = new System.Windows.Forms.ToolStripMenuItem();
            this.toolStripMenuDelTour = new System.Windows.Forms.ToolStripMenuItem();
            this.presetTourTabCntrl = new System.Windows.Forms.TabControl();
            this.presetTabPage = new System.Windows.Forms.TabPage();
            this.buttonNumUpDown = new System.Windows.Forms.NumericUpDown();
            this.dataGridViewPreset = new System.Windows.Forms.DataGridView();
            this.PresetNUMP = new System.Windows.Forms.DataGridViewTextBoxColumn();
            this.PresetNamePreset = new System.Windows.Forms.DataGridViewTextBoxColumn();
            this.ButtonNumView = new System.Windows.Forms.DataGridViewTextBoxColumn();
            this.waitTimeDataGridViewTextBoxColumn = new System.Windows.Forms.DataGridViewTextBoxColumn();
            this.macAddressDataGridViewTextBoxColumn = new System.Windows.Forms.DataGridViewTextBoxColumn();
            this.pIDDataGridViewTextBoxColumn = new System.Windows.Forms.DataGridViewTextBoxColumn();
            this.presetByDefault = new System.Windows.Forms.DataGridViewCheckBoxColumn();
            this.ButtonNum = new System.Windows.Forms.DataGridViewTextBoxColumn();
            this.btnGoToPreset = new System.Windows.Forms.Button();
            this.btnPresetDel = new System.Windows.Forms.Button();
            this.btnPresetAdd = new System.Windows.Forms.Button();
            this.tourTabPage = new System.Windows.Forms.TabPage();
            this.cbTourAutorun = new System.Windows.Forms.CheckBox();
            this.waitTimeUpDown = new System.Windows.Forms.NumericUpDown();
            this.btnTourStop = new System.Windows.Forms.Button();
            this.btnTourStart = new System.Windows.Forms.Button();
            this.cbTourDefault = new System.Windows.Forms.CheckBox();
            this.cmbTour = new System.Windows.Forms.ComboBox();
            this.btnTourAdd = new System.Windows.Forms.Button();
            this.btnTourDel = new System.Windows.Forms.Button();
            this.tourNameToolTip = new System.Windows.Forms.ToolTip(this.components);
            this.contextMenuStripPreset.SuspendLayout();
            ((System.ComponentModel.ISupportInitialize)(this.presetDataSet)).BeginInit();
            ((System.ComponentModel.ISupportInitialize)(this.dataTablePreset)).BeginInit();
            ((System.ComponentModel.ISupportInitialize)(this.dataTableTour)).BeginInit();
            ((System.ComponentModel.ISupportInitialize)(this.dataTablePresetTour)).BeginInit();
            ((System.ComponentModel.ISupportInitialize)(this.dataTablePresetTourView)).BeginInit();
            ((System.ComponentModel.ISupportInitialize)(this.dataGridViewTourPreset)).BeginInit();
            this.contextMenuStripTour.SuspendLayout();
            this.presetTourTabCntrl.SuspendLayout();
            this.presetTabPage.SuspendLayout();
            ((System.ComponentModel.ISupportInitialize)(this.buttonNumUpDown)).BeginInit();
            ((System.ComponentModel.ISupportInitialize)(this.dataGridViewPreset)).BeginInit();
            this.tourTabPage.SuspendLayout();
            ((System.ComponentModel.ISupportInitialize)(this.waitTimeUpDown)).BeginInit();
            this.SuspendLayout();
            // 
            // contextMenuStripPreset
            // 
            resources.ApplyResources(this.contextMenuStripPreset, "contextMenuStripPreset");
            this.contextMenuStripPreset.Items.AddRange(new System.Windows.Forms.ToolStripItem[] {
            this.toolStripMenuAddToTour,
            this.toolStripMenuAddPreset,
            this.toolStripMenuDelPreset});
            this.contextMenuStripPreset.Name = "contextMenuStripPreset";
            this.tourNameToolTip.SetToolTip(this.contextMenuStripPreset, resources.GetString("contextMenuStripPreset.ToolTip"));
            this.contextMenuStripPreset.Opening += new System.ComponentModel.CancelEventHandler(this.contextMenuStripPreset_Opening);
            // 
            // toolStripMenuAddToTour
            // 
            resources.ApplyResources(this.toolStripMenuAddToTour, "toolStripMenuAddToTour");
            this.toolStripMenuAddToTour.Name = "toolStripMenuAddToTour";
            this.toolStripMenuAddToTour.Click += new System.EventHandler(this.toolStripMenuAddToTour_Click);
            // 
            // toolStripMenuAddPreset
            // 
            resources.ApplyResources(this.toolStripMenuAddPreset, "toolStripMenuAddPreset");
            this.toolStripMenuAddPreset.Name = "toolStripMenuAddPreset";
            this.toolStripMenuAddPreset.Click += new System.EventHandler(this.toolStripMenuAddPreset_Click);
            // 
            // toolStripMenuDelPreset
            // 
            resources.ApplyResources(this.toolStripMenuDelPreset, "toolStripMenuDelPreset");
            this.toolStripMenuDelPreset.Name = "toolStripMenuDelPreset";
            this.toolStripMenuDelPreset.Click += new System.EventHandler(this.toolStripMenuDelPreset_Click);
            // 
            // presetDataSet
            // 
            this.presetDataSet.DataSetName = "PresetDataSet";
            this.presetDataSet.Namespace = "Peldatro.Camera";
            this.presetDataSet.Relations.AddRange(new System.Data.DataRelation[] {
            new System.Data.DataRelation("PresetTourToPresetTourView", "PresetTour", "Peldatro.Camera", "PresetTourView", "Peldatro.Camera", new string[] {
                        "NUMT",
                        "NUMP",
                        "PresetOrder"}, new string[] {
                        "NUMT",
                        "NUMP",
                        "PresetOrder"}, false),
            new System.Data.DataRelation("PresetToPresetTour", "Preset", "Peldatro.Camera", "PresetTour", "Peldatro.Camera", new string[] {
                        "NUMP"}, new string[] {
                        "NUMP"}, false),
            new System.Data.DataRelation("TourToPresetTour", "Tour", "Peldatro.Camera", "PresetTour", "Peldatro.Camera", new string[] {
                        "NUMT"}, new string[] {
                        "NUMT"}, false)});
            this.presetDataSet.Tables.AddRange(new System.Data.DataTable[] {
            this.dataTablePreset,
            this.dataTableTour,
            this.dataTablePresetTour,
            this.dataTablePresetTourView});
            // 
            // dataTablePreset
            // 
            this.dataTablePreset.Columns.AddRange(new System.Data.DataColumn[] {
            this.dataColumnPresetWaitTime,
            this.dataColumnPresetMacAddress,
            this.dataColumnPresetPID,
            this.dataColumnPresetNUMP,
            this.dataColumn6,
            this.dataColumn1,
            this.dataColumnPresetButtonNum,
            this.dataColumnButtonNumView});
            this.dataTablePreset.Constraints.AddRange(new System.Data.Constraint[] {
            new System.Data.UniqueConstraint("Constraint1", new string[] {
                        "NUMP"}, true)});
            this.dataTablePreset.PrimaryKey = new System.Data.DataColumn[] {
        this.dataColumnPresetNUMP};
            this.dataTablePreset.TableName = "Preset";
            // 
            // dataColumnPresetWaitTime
            // 
            this.dataColumnPresetWaitTime.AllowDBNull = false;
            this.dataColumnPresetWaitTime.Caption = "WaitTime";
            this.dataColumnPresetWaitTime.ColumnName = "WaitTime";
            this.dataColumnPresetWaitTime.DataType = typeof(int);
            this.dataColumnPresetWaitTime.DefaultValue = 0;
            // 
            // dataColumnPresetMacAddress
            // 
            this.dataColumnPresetMacAddress.AllowDBNull = false;
            this.dataColumnPresetMacAddress.Caption = "MacAddress";
            this.dataColumnPresetMacAddress.ColumnName = "MacAddress";
            this.dataColumnPresetMacAddress.DefaultValue = "";
            // 
            // dataColumnPresetPID
            // 
            this.dataColumnPresetPID.AllowDBNull = false;
            this.dataColumnPresetPID.Caption = "PID";
            this.dataColumnPresetPID.ColumnName = "PID";
            this.dataColumnPresetPID.DataType = typeof(long);
            this.dataColumnPresetPID.DefaultValue = ((long)(0));
            // 
            // dataColumnPresetNUMP
            // 
            this.dataColumnPresetNUMP.AllowDBNull = false;
            this.dataColumnPresetNUMP.Caption = "NUM";
            this.dataColumnPresetNUMP.ColumnName = "NUMP";
            this.dataColumnPresetNUMP.DataType = typeof(int);
            this.dataColumnPresetNUMP.DefaultValue = 0;
            // 
            // dataColumn6
            // 
            this.dataColumn6.AllowDBNull = false;
            this.dataColumn6.Caption = "PresetName";
            this.dataColumn6.ColumnName = "PresetName";
            this.dataColumn6.DefaultValue = "";
            // 
            // dataColumn1
            // 
            this.dataColumn1.AllowDBNull = false;
            this.dataColumn1.Caption = "byDefault";
            this.dataColumn1.ColumnName = "presetByDefault";
            this.dataColumn1.DataType = typeof(bool);
            this.dataColumn1.DefaultValue = false;
            // 
            // dataColumnPresetButtonNum
            // 
            this.dataColumnPresetButtonNum.AllowDBNull = false;
            this.dataColumnPresetButtonNum.Caption = "ButtonNum";
            this.dataColumnPresetButtonNum.ColumnName = "ButtonNum";
            this.dataColumnPresetButtonNum.DataType = typeof(int);
            this.dataColumnPresetButtonNum.DefaultValue = 0;
            // 
            // dataColumnButtonNumView
            // 
            this.dataColumnButtonNumView.AllowDBNull = false;
            this.dataColumnButtonNumView.Caption = "ButtonNumView";
            this.dataColumnButtonNumView.ColumnName = "ButtonNumView";
            this.dataColumnButtonNumView.DefaultValue = "";
            // 
            // dataTableTour
            // 
            this.dataTableTour.Columns.AddRange(new System.Data.DataColumn[] {
            this.dataColumnTourTID,
            this.dataColumnByDefault,
            this.dataColumnTourMacAddress,
            this.dataColumnTourNUMT,
            this.dataColumn7,
            this.dataColumn2});
            this.dataTableTour.Constraints.AddRange(new System.Data.Constraint[] {
            new System.Data.UniqueConstraint("Constraint1", new string[] {
                        "NUMT"}, true)});
            this.dataTableTour.PrimaryKey = new System.Data.DataColumn[] {
        this.dataColumnTourNUMT};
            this.dataTableTour.TableName = "Tour";
            // 
            // dataColumnTourTID
            // 
            this.dataColumnTourTID.AllowDBNull = false;
            this.dataColumnTourTID.Caption = "TID";
            this.dataColumnTourTID.ColumnName = "TID";
            this.dataColumnTourTID.DataType = typeof(long);
            this.dataColumnTourTID.DefaultValue = ((long)(0));
            // 
            // dataColumnByDefault
            // 
            this.dataColumnByDefault.AllowDBNull = false;
            this.dataColumnByDefault.Caption = "byDefault";
            this.dataColumnByDefault.ColumnName = "byDefault";
            this.dataColumnByDefault.DataType = typeof(bool);
            this.dataColumnByDefault.DefaultValue = false;
            // 
            // dataColumnTourMacAddress
            // 
            this.dataColumnTourMacAddress.AllowDBNull = false;
            this.dataColumnTourMacAddress.Caption = "MacAddress";
            this.dataColumnTourMacAddress.ColumnName = "MacAddress";
            this.dataColumnTourMacAddress.DefaultValue = "";
            // 
            // dataColumnTourNUMT
            // 
            this.dataColumnTourNUMT.AllowDBNull = false;
            this.dataColumnTourNUMT.Caption = "NUMT";
            this.dataColumnTourNUMT.ColumnName = "NUMT";
            this.dataColumnTourNUMT.DataType = typeof(int);
            this.dataColumnTourNUMT.DefaultValue = 0;
            // 
            // dataColumn7
            // 
            this.dataColumn7.AllowDBNull = false;
            this.dataColumn7.Caption = "TourName";
            this.dataColumn7.ColumnName = "TourName";
            this.dataColumn7.DefaultValue = "";
            // 
            // dataColumn2
            // 
            this.dataColumn2.AllowDBNull = false;
            this.dataColumn2.Caption = "autoRun";
            this.dataColumn2.ColumnName = "autoRun";
            this.dataColumn2.DataType = typeof(bool);
            this.dataColumn2.DefaultValue = false;
            // 
            // dataTablePresetTour
            // 
            this.dataTablePresetTour.Columns.AddRange(new System.Data.DataColumn[] {
            this.dataColumnPresetTourWaitTime,
            this.dataColumnPresetTourNUMP,
            this.dataColumnPresetTourNUMT,
            this.dataColumnPresetOrder,
            this.dataColumn8});
            this.dataTablePresetTour.Constraints.AddRange(new System.Data.Constraint[] {
            new System.Data.UniqueConstraint("Constraint1", new string[] {
                        "NUMT",
                        "NUMP",
                        "PresetOrder"}, false),
            new System.Data.ForeignKeyConstraint("PresetToPresetTour", "Preset", new string[] {
                        "NUMP"}, new string[] {
                        "NUMP"}, System.Data.AcceptRejectRule.None, System.Data.Rule.Cascade, System.Data.Rule.None),
            new System.Data.ForeignKeyConstraint("TourToPresetTour", "Tour", new string[] {
                        "NUMT"}, new string[] {
                        "NUMT"}, System.Data.AcceptRejectRule.None, System.Data.Rule.Cascade, System.Data.Rule.None)});
            this.dataTablePresetTour.TableName = "PresetTour";
            // 
            // dataColumnPresetTourWaitTime
            // 
            this.dataColumnPresetTourWaitTime.AllowDBNull = false;
            this.dataColumnPresetTourWaitTime.Caption = "WaitTime";
            this.dataColumnPresetTourWaitTime.ColumnName = "WaitTime";
            this.dataColumnPresetTourWaitTime.DataType = typeof(int);
            this.dataColumnPresetTourWaitTime.DefaultValue = 0;
            // 
            // dataColumnPresetTourNUMP
            // 
            this.dataColumnPresetTourNUMP.AllowDBNull = false;
            this.dataColumnPresetTourNUMP.Caption = "NUMP";
            this.dataColumnPresetTourNUMP.ColumnName = "NUMP";
            this.dataColumnPresetTourNUMP.DataType = typeof(int);
            this.dataColumnPresetTourNUMP.DefaultValue = 0;
            // 
            // dataColumnPresetTourNUMT
            // 
            this.dataColumnPresetTourNUMT.AllowDBNull = false;
            this.dataColumnPresetTourNUMT.Caption = "NUMT";
            this.dataColumnPresetTourNUMT.ColumnName = "NUMT";
            this.dataColumnPresetTourNUMT.DataType = typeof(int);
            this.dataColumnPresetTourNUMT.DefaultValue = 0;
            // 
            // dataColumnPresetOrder
            // 
            this.dataColumnPresetOrder.AllowDBNull = false;
            this.dataColumnPresetOrder.Caption = "PresetOrder";
            this.dataColumnPresetOrder.ColumnName = "PresetOrder";
            this.dataColumnPresetOrder.DataType = typeof(int);
            this.dataColumnPresetOrder.DefaultValue = 0;
            // 
            // dataColumn8
            // 
            this.dataColumn8.AllowDBNull = false;
            this.dataColumn8.Caption = "MacAddress";
            this.dataColumn8.ColumnName = "MacAddress";
            this.dataColumn8.DefaultValue = "";
            // 
            // dataTablePresetTourView
            // 
            this.dataTablePresetTourView.Columns.AddRange(new System.Data.DataColumn[] {
            this.NUMP,
            this.NUMT,
            this.dataColumn4,
            this.dataColumn5,
            this.dataColumn3});
            this.dataTablePresetTourView.Constraints.AddRange(new System.Data.Constraint[] {
            new System.Data.ForeignKeyConstraint("ForeignKey", "PresetTour", new string[] {
                        "NUMT",
                        "NUMP",
                        "PresetOrder"}, new string[] {
                        "NUMT",
                        "NUMP",
                        "PresetOrder"}, System.Data.AcceptRejectRule.None, System.Data.Rule.Cascade, System.Data.Rule.Cascade)});
            this.dataTablePresetTourView.TableName = "PresetTourView";
            // 
            // NUMP
            // 
            this.NUMP.AllowDBNull = false;
            this.NUMP.Caption = "NUMP";
            this.NUMP.ColumnName = "NUMP";
            this.NUMP.DataType = typeof(int);
            this.NUMP.DefaultValue = 0;
            // 
            // NUMT
            // 
            this.NUMT.AllowDBNull = false;
            this.NUMT.Caption = "NUMT";
            this.NUMT.ColumnName = "NUMT";
            this.NUMT.DataType = typeof(int);
            this.NUMT.DefaultValue = 0;
            // 
            // dataColumn4
            // 
            this.dataColumn4.AllowDBNull = false;
            this.dataColumn4.Caption = "PresetOrder";
            this.dataColumn4.ColumnName = "PresetOrder";
            this.dataColumn4.DataType = typeof(int);
            this.dataColumn4.DefaultValue = 0;
            // 
            // dataColumn5
            // 
            this.dataColumn5.AllowDBNull = false;
            this.dataColumn5.Caption = "WaitTime";
            this.dataColumn5.ColumnName = "WaitTime";
            this.dataColumn5.DataType = typeof(int);
            this.dataColumn5.DefaultValue = 0;
            // 
            // dataColumn3
            // 
            this.dataColumn3.AllowDBNull = false;
            this.dataColumn3.Caption = "PresetName";
            this.dataColumn3.ColumnName = "PresetName";
            this.dataColumn3.DefaultValue = "";
            // 
            // dataColumnPresetNameView
            // 
            this.dataColumnPresetNameView.AllowDBNull = false;
            this.dataColumnPresetNameView.Caption = "PresetName";
            this.dataColumnPresetNameView.ColumnName = "PresetName";
            // 
            // dataColumnPresetTWaitTimeView
            // 
            this.dataColumnPresetTWaitTimeView.AllowDBNull = false;
            this.dataColumnPresetTWaitTimeView.Caption = "WaitTime";
            this.dataColumnPresetTWaitTimeView.ColumnName = "WaitTime";
            this.dataColumnPresetTWaitTimeView.DataType = typeof(int);
            this.dataColumnPresetTWaitTimeView.DefaultValue = 0;
            // 
            // dataColumnPresetOrderView
            // 
            this.dataColumnPresetOrderView.AllowDBNull = false;
            this.dataColumnPresetOrderView.Caption = "PresetOrder";
            this.dataColumnPresetOrderView.ColumnName = "PresetOrder";
            this.dataColumnPresetOrderView.DataType = typeof(int);
            this.dataColumnPresetOrderView.DefaultValue = 0;
            // 
            // btnClose
            // 
            resources.ApplyResources(this.btnClose, "btnClose");
            this.btnClose.DialogResult = System.Windows.Forms.DialogResult.Cancel;
            this.btnClose.Name = "btnClose";
            this.tourNameToolTip.SetToolTip(this.btnClose, resources.GetString("btnClose.ToolTip"));
            this.btnClose.UseVisualStyleBackColor = true;
            this.btnClose.Click += new System.EventHandler(this.btnClose_Click);
            // 
            // dataColumnPresetTourNUMPView
            // 
            this.dataColumnPresetTourNUMPView.AllowDBNull = false;
            this.dataColumnPresetTourNUMPView.Caption = "NUMP";
            this.dataColumnPresetTourNUMPView.ColumnName = "NUMP";
            this.dataColumnPresetTourNUMPView.DataType = typeof(int);
            this.dataColumnPresetTourNUMPView.DefaultValue = 0;
            // 
            // dataColumnPresetTourNUMTView
            // 
            this.dataColumnPresetTourNUMTView.AllowDBNull = false;
            this.dataColumnPresetTourNUMTView.Caption = "NUMT";
            this.dataColumnPresetTourNUMTView.ColumnName = "NUMT";
            this.dataColumnPresetTourNUMTView.DataType = typeof(int);
            this.dataColumnPresetTourNUMTView.DefaultValue = 0;
            // 
            // btnPresetTourAdd
            // 
            resources.ApplyResources(this.btnPresetTourAdd, "btnPresetTourAdd");
            this.btnPresetTourAdd.Name = "btnPresetTourAdd";
            this.tourNameToolTip.SetToolTip(this.btnPresetTourAdd, resources.GetString("btnPresetTourAdd.ToolTip"));
            this.btnPresetTourAdd.UseVisualStyleBackColor = true;
            this.btnPresetTourAdd.Click += new System.EventHandler(this.btnPresetTourAdd_Click);
            // 
            // btnPresetTourUp
            // 
            resources.ApplyResources(this.btnPresetTourUp, "btnPresetTourUp");
            this.btnPresetTourUp.Name = "btnPresetTourUp";
            this.tourNameToolTip.SetToolTip(this.btnPresetTourUp, resources.GetString("btnPresetTourUp.ToolTip"));
            this.btnPresetTourUp.UseVisualStyleBackColor = true;
            this.btnPresetTourUp.Click += new System.EventHandler(this.btnPresetTourUp_Click);
            // 
            // btnPresetTourDown
            // 
            resources.ApplyResources(this.btnPresetTourDown, "btnPresetTourDown");
            this.btnPresetTourDown.Name = "btnPresetTourDown";
            this.tourNameToolTip.SetToolTip(this.btnPresetTourDown, resources.GetString("btnPresetTourDown.ToolTip"));
            this.btnPresetTourDown.UseVisualStyleBackColor = true;
            this.btnPresetTourDown.Click += new System.EventHandler(this.btnPresetTourDown_Click);
            // 
            // btnPresetTourDel
            // 
            resources.ApplyResources(this.btnPresetTourDel, "btnPresetTourDel");
            this.btnPresetTourDel.Name = "btnPresetTourDel";
            this.tourNameToolTip.SetToolTip(this.btnPresetTourDel, resources.GetString("btnPresetTourDel.ToolTip"));
            this.btnPresetTourDel.UseVisualStyleBackColor = true;
            this.btnPresetTourDel.Click += new System.EventHandler(this.btnPresetTourDel_Click);
            // 
            // dataGridViewTourPreset
            // 
            resources.ApplyResources(this.dataGridViewTourPreset, "dataGridViewTourPreset");
            this.dataGridViewTourPreset.AllowUserToAddRows = false;
            this.dataGridViewTourPreset.AllowUserToDeleteRows = false;
            this.dataGridViewTourPreset.AllowUserToResizeColumns = false;
            this.dataGridViewTourPreset.AllowUserToResizeRows = false;
            this.dataGridViewTourPreset.AutoGenerateColumns = false;
            this.dataGridViewTourPreset.BackgroundColor = System.Drawing.Color.White;
            this.dataGridViewTourPreset.BorderStyle = System.Windows.Forms.BorderStyle.Fixed3D;
            this.dataGridViewTourPreset.ColumnHeadersHeightSizeMode = System.Windows.Forms.DataGridViewColumnHeadersHeightSizeMode.DisableResizing;
            this.dataGridViewTourPreset.Columns.AddRange(new System.Windows.Forms.DataGridViewColumn[] {
            this.PresetOrder,
            this.PresetName,
            this.WaitTime,
            this.PresetTourNUMP,
            this.PresetTourNUMT});
            this.dataGridViewTourPreset.ContextMenuStrip = this.contextMenuStripTour;
            this.dataGridViewTourPreset.DataMember = "PresetTourView";
            this.dataGridViewTourPreset.DataSource = this.presetDataSet;
            this.dataGridViewTourPreset.EnableHeadersVisualStyles = false;
            this.dataGridViewTourPreset.Name = "dataGridViewTourPreset";
            this.dataGridViewTourPreset.ReadOnly = true;
            this.dataGridViewTourPreset.RowHeadersVisible = false;
            this.dataGridViewTourPreset.SelectionMode = System.Windows.Forms.DataGridViewSelectionMode.FullRowSelect;
            this.tourNameToolTip.SetToolTip(this.dataGridViewTourPreset, resources.GetString("dataGridViewTourPreset.ToolTip"));
            this.dataGridViewTourPreset.CellClick += new System.Windows.Forms.DataGridViewCellEventHandler(this.dataGridViewTourPreset_CellClick);
            this.dataGridViewTourPreset.DataError += new System.Windows.Forms.DataGridViewDataErrorEventHandler(this.dataGridViewTourPreset_DataError);
            this.dataGridViewTourPreset.RowsAdded += new System.Windows.Forms.DataGridViewRowsAddedEventHandler(this.dataGridViewTourPreset_RowsAdded);
            this.dataGridViewTourPreset.RowsRemoved += new System.Windows.Forms.DataGridViewRowsRemovedEventHandler(this.dataGridViewTourPreset_RowsRemoved);
            this.dataGridViewTourPreset.Scroll += new System.Windows.Forms.ScrollEventHandler(this.dataGridViewTourPreset_Scroll);
            this.dataGridViewTourPreset.SelectionChanged += new System.EventHandler(this.dataGridViewTourPreset_SelectionChanged);
            this.dataGridViewTourPreset.DoubleClick += new System.EventHandler(this.dataGridViewTourPreset_DoubleClick);
            // 
            // PresetOrder
            // 
            this.PresetOrder.AutoSizeMode = System.Windows.Forms.DataGridViewAutoSizeColumnMode.Fill;
            this.PresetOrder.DataPropertyName = "PresetOrder";
            this.PresetOrder.FillWeight = 12F;
            resources.ApplyResources(this.PresetOrder, "PresetOrder");
            this.PresetOrder.Name = "PresetOrder";
            this.PresetOrder.ReadOnly = true;
            // 
            // PresetName
            // 
            this.PresetName.AutoSizeMode = System.Windows.Forms.DataGridViewAutoSizeColumnMode.Fill;
            this.PresetName.DataPropertyName = "PresetName";
            this.PresetName.FillWeight = 55F;
            resources.ApplyResources(this.PresetName, "PresetName");
            this.PresetName.Name = "PresetName";
            this.PresetName.ReadOnly = true;
            // 
            // WaitTime
            // 
            this.WaitTime.AutoSizeMode = System.Windows.Forms.DataGridViewAutoSizeColumnMode.Fill;
            this.WaitTime.DataPropertyName = "WaitTime";
            this.WaitTime.FillWeight = 35F;
            resources.ApplyResources(this.WaitTime, "WaitTime");
            this.WaitTime.Name = "WaitTime";
            this.WaitTime.ReadOnly = true;
            // 
            // PresetTourNUMP
            // 
            this.PresetTourNUMP.AutoSizeMode = System.Windows.Forms.DataGridViewAutoSizeColumnMode.Fill;
            this.PresetTourNUMP.DataPropertyName = "NUMP";
            this.PresetTourNUMP.FillWeight = 30F;
            resources.ApplyResources(this.PresetTourNUMP, "PresetTourNUMP");
            this.PresetTourNUMP.Name = "PresetTourNUMP";
            this.PresetTourNUMP.ReadOnly = true;
            // 
            // PresetTourNUMT
            // 
            this.PresetTourNUMT.DataPropertyName = "NUMT";
            resources.ApplyResources(this.PresetTourNUMT, "PresetTourNUMT");
            this.PresetTourNUMT.Name = "PresetTourNUMT";
            this.PresetTourNUMT.ReadOnly = true;
            // 
            // contextMenuStripTour
            // 
            resources.ApplyResources(this.contextMenuStripTour, "contextMenuStripTour");
            this.contextMenuStripTour.Items.AddRange(new System.Windows.Forms.ToolStripItem[] {
            this.toolStripMenuAddPresetToTour,
            this.toolStripMenuAddTour,
            this.toolStripMenuRemovePresetFromTour,
            this.toolStripMenuEditTour,
            this.toolStripMenuDelTour});
            this.contextMenuStripTour.Name = "contextMenuStripTour";
            this.tourNameToolTip.SetToolTip(this.contextMenuStripTour, resources.GetString("contextMenuStripTour.ToolTip"));
            this.contextMenuStripTour.Opening += new System.ComponentModel.CancelEventHandler(this.contextMenuStripTour_Opening);
            // 
            // toolStripMenuAddPresetToTour
            // 
            resources.ApplyResources(this.toolStripMenuAddPresetToTour, "toolStripMenuAddPresetToTour");
            this.toolStripMenuAddPresetToTour.Name = "toolStripMenuAddPresetToTour";
            this.toolStripMenuAddPresetToTour.Click += new System.EventHandler(this.toolStripMenuAddPresetToTour_Click);
            // 
            // toolStripMenuAddTour
            // 
            resources.ApplyResources(this.toolStripMenuAddTour, "toolStripMenuAddTour");
            this.toolStripMenuAddTour.Name = "toolStripMenuAddTour";
            this.toolStripMenuAddTour.Click += new System.EventHandler(this.toolStripMenuAddTour_Click);
            // 
            // toolStripMenuRemovePresetFromTour
            // 
            resources.ApplyResources(this.toolStripMenuRemovePresetFromTour, "toolStripMenuRemovePresetFromTour");
            this.toolStripMenuRemovePresetFromTour.Name = "toolStripMenuRemovePresetFromTour";
            this.toolStripMenuRemovePresetFromTour.Click += new System.EventHandler(this.toolStripMenuRemovePresetFromTour_Click);
            // 
            // toolStripMenuEditTour
            // 
            resources.ApplyResources(this.toolStripMenuEditTour, "toolStripMenuEditTour");
            this.toolStripMenuEditTour.Name = "toolStripMenuEditTour";
            this.toolStripMenuEditTour.Click += new System.EventHandler(this.toolStripMenuEditTour_Click);
            // 
            // toolStripMenuDelTour
            // 
            resources.ApplyResources(this.toolStripMenuDelTour, "toolStripMenuDelTour");
            this.toolStripMenuDelTour.Name = "toolStripMenuDelTour";
            this.toolStripMenuDelTour.Click += new System.EventHandler(this.toolStripMenuDelTour_Click);
            // 
            // presetTourTabCntrl
            // 
            resources.ApplyResources(this.presetTourTabCntrl, "presetTourTabCntrl");
            this.presetTourTabCntrl.Controls.Add(this.presetTabPage);
            this.presetTourTabCntrl.Controls.Add(this.tourTabPage);
            this.presetTourTabCntrl.Name = "presetTourTabCntrl";
            this.presetTourTabCntrl.SelectedIndex = 0;
            this.tourNameToolTip.SetToolTip(this.presetTourTabCntrl, resources.GetString("presetTourTabCntrl.ToolTip"));
            this.presetTourTabCntrl.SelectedIndexChanged += new System.EventHandler(this.presetTourTabCntrl_SelectedIndexChanged);
            // 
            // presetTabPage
            // 
            resources.ApplyResources(this.presetTabPage, "presetTabPage");
            this.presetTabPage.Controls.Add(this.buttonNumUpDown);
            this.presetTabPage.Controls.Add(this.dataGridViewPreset);
            this.presetTabPage.Controls.Add(this.btnGoToPreset);
            this.presetTabPage.Controls.Add(this.btnPresetDel);
            this.presetTabPage.Controls.Add(this.btnPresetAdd);
            this.presetTabPage.Name = "presetTabPage";
            this.tourNameToolTip.SetToolTip(this.presetTabPage, resources.GetString("presetTabPage.ToolTip"));
            this.presetTabPage.UseVisualStyleBackColor = true;
            // 
            // buttonNumUpDown
            // 
            resources.ApplyResources(this.buttonNumUpDown, "buttonNumUpDown");
            this.buttonNumUpDown.Maximum = new decimal(new int[] {
            9,
            0,
            0,
            0});
            this.buttonNumUpDown.Name = "buttonNumUpDown";
            this.tourNameToolTip.SetToolTip(this.buttonNumUpDown, resources.GetString("buttonNumUpDown.ToolTip"));
            this.buttonNumUpDown.Value = new decimal(new int[] {
            2,
            0,
            0,
            0});
            this.buttonNumUpDown.VisibleChanged += new System.EventHandler(this.buttonNumUpDown_VisibleChanged);
            this.buttonNumUpDown.Validating += new System.ComponentModel.CancelEventHandler(this.buttonNumUpDown_Validating);
            // 
            // dataGridViewPreset
            // 
            resources.ApplyResources(this.dataGridViewPreset, "dataGridViewPreset");
            this.dataGridViewPreset.AllowUserToAddRows = false;
            this.dataGridViewPreset.AllowUserToDeleteRows = false;
            this.dataGridViewPreset.AllowUserToResizeColumns = false;
            this.dataGridViewPreset.AllowUserToResizeRows = false;
            this.dataGridViewPreset.AutoGenerateColumns = false;
            this.dataGridViewPreset.BackgroundColor = System.Drawing.Color.White;
            this.dataGridViewPreset.BorderStyle = System.Windows.Forms.BorderStyle.Fixed3D;
            this.dataGridViewPreset.ColumnHeadersHeightSizeMode = System.Windows.Forms.DataGridViewColumnHeadersHeightSizeMode.DisableResizing;
            this.dataGridViewPreset.Columns.AddRange(new System.Windows.Forms.DataGridViewColumn[] {
            this.PresetNUMP,
            this.PresetNamePreset,
            this.ButtonNumView,
            this.waitTimeDataGridViewTextBoxColumn,
            this.macAddressDataGridViewTextBoxColumn,
            this.pIDDataGridViewTextBoxColumn,
            this.presetByDefault,
            this.ButtonNum});
            this.dataGridViewPreset.ContextMenuStrip = this.contextMenuStripPreset;
            this.dataGridViewPreset.DataMember = "Preset";
            this.dataGridViewPreset.DataSource = this.presetDataSet;
            this.dataGridViewPreset.MultiSelect = false;
            this.dataGridViewPreset.Name = "dataGridViewPreset";
            this.dataGridViewPreset.ReadOnly = true;
            this.dataGridViewPreset.RowHeadersVisible = false;
            this.dataGridViewPreset.SelectionMode = System.Windows.Forms.DataGridViewSelectionMode.FullRowSelect;
            this.tourNameToolTip.SetToolTip(this.dataGridViewPreset, resources.GetString("dataGridViewPreset.ToolTip"));
            this.dataGridViewPreset.CellClick += new System.Windows.Forms.DataGridViewCellEventHandler(this.dataGridViewPreset_CellClick);
            this.dataGridViewPreset.CellContentClick += new System.Windows.Forms.DataGridViewCellEventHandler(this.dataGridViewPreset_CellContentClick);
            this.dataGridViewPreset.CellDoubleClick += new System.Windows.Forms.DataGridViewCellEventHandler(this.dataGridViewPreset_CellDoubleClick);
            this.dataGridViewPreset.DataError += new System.Windows.Forms.DataGridViewDataErrorEventHandler(this.dataGridViewPreset_DataError);
            this.dataGridViewPreset.Scroll += new System.Windows.Forms.ScrollEventHandler(this.dataGridViewPreset_Scroll);
            this.dataGridViewPreset.SelectionChanged += new System.EventHandler(this.dataGridViewPreset_SelectionChanged);
            this.dataGridViewPreset.Click += new System.EventHandler(this.dataGridViewPreset_Click);
            this.dataGridViewPreset.DoubleClick += new System.EventHandler(this.dataGridViewPreset_DoubleClick);
            // 
            // PresetNUMP
            // 
            this.PresetNUMP.AutoSizeMode = System.Windows.Forms.DataGridViewAutoSizeColumnMode.Fill;
            this.PresetNUMP.DataPropertyName = "NUMP";
            this.PresetNUMP.FillWeight = 13F;
            resources.ApplyResources(this.PresetNUMP, "PresetNUMP");
            this.PresetNUMP.Name = "PresetNUMP";
            this.PresetNUMP.ReadOnly = true;
            // 
            // PresetNamePreset
            // 
            this.PresetNamePreset.AutoSizeMode = System.Windows.Forms.DataGridViewAutoSizeColumnMode.Fill;
            this.PresetNamePreset.DataPropertyName = "PresetName";
            this.PresetNamePreset.FillWeight = 65F;
            resources.ApplyResources(this.PresetNamePreset, "PresetNamePreset");
            this.PresetNamePreset.Name = "PresetNamePreset";
            this.PresetNamePreset.ReadOnly = true;
            // 
            // ButtonNumView
            // 
            this.ButtonNumView.AutoSizeMode = System.Windows.Forms.DataGridViewAutoSizeColumnMode.Fill;
            this.ButtonNumView.DataPropertyName = "ButtonNumView";
            this.ButtonNumView.FillWeight = 25F;
            resources.ApplyResources(this.ButtonNumView, "ButtonNumView");
            this.ButtonNumView.Name = "ButtonNumView";
            this.ButtonNumView.ReadOnly = true;
            // 
            // waitTimeDataGridViewTextBoxColumn
            // 
            this.waitTimeDataGridViewTextBoxColumn.DataPropertyName = "WaitTime";
            resources.ApplyResources(this.waitTimeDataGridViewTextBoxColumn, "waitTimeDataGridViewTextBoxColumn");
            this.waitTimeDataGridViewTextBoxColumn.Name = "waitTimeDataGridViewTextBoxColumn";
            this.waitTimeDataGridViewTextBoxColumn.ReadOnly = true;
            // 
            // macAddressDataGridViewTextBoxColumn
            // 
            this.macAddressDataGridViewTextBoxColumn.DataPropertyName = "MacAddress";
            resources.ApplyResources(this.macAddressDataGridViewTextBoxColumn, "macAddressDataGridViewTextBoxColumn");
            this.macAddressDataGridViewTextBoxColumn.Name = "macAddressDataGridViewTextBoxColumn";
            this.macAddressDataGridViewTextBoxColumn.ReadOnly = true;
            // 
            // pIDDataGridViewTextBoxColumn
            // 
            this.pIDDataGridViewTextBoxColumn.DataPropertyName = "PID";
            resources.ApplyResources(this.pIDDataGridViewTextBoxColumn, "pIDDataGridViewTextBoxColumn");
            this.pIDDataGridViewTextBoxColumn.Name = "pIDDataGridViewTextBoxColumn";
            this.pIDDataGridViewTextBoxColumn.ReadOnly = true;
            // 
            // presetByDefault
            // 
            this.presetByDefault.AutoSizeMode = System.Windows.Forms.DataGridViewAutoSizeColumnMode.Fill;
            this.presetByDefault.DataPropertyName = "presetByDefault";
            this.presetByDefault.FillWeight = 40F;
            resources.ApplyResources(this.presetByDefault, "presetByDefault");
            this.presetByDefault.Name = "presetByDefault";
            this.presetByDefault.ReadOnly = true;
            // 
            // ButtonNum
            // 
            this.ButtonNum.AutoSizeMode = System.Windows.Forms.DataGridViewAutoSizeColumnMode.Fill;
            this.ButtonNum.DataPropertyName = "ButtonNum";
            this.ButtonNum.FillWeight = 30F;
            resources.ApplyResources(this.ButtonNum, "ButtonNum");
            this.ButtonNum.Name = "ButtonNum";
            this.ButtonNum.ReadOnly = true;
            // 
            // btnGoToPreset
            // 
            resources.ApplyResources(this.btnGoToPreset, "btnGoToPreset");
            this.btnGoToPreset.Name = "btnGoToPreset";
            this.tourNameToolTip.SetToolTip(this.btnGoToPreset, resources.GetString("btnGoToPreset.ToolTip"));
            this.btnGoToPreset.UseVisualStyleBackColor = true;
            this.btnGoToPreset.Click += new System.EventHandler(this.btnGoToPreset_Click);
            // 
            // btnPresetDel
            // 
            resources.ApplyResources(this.btnPresetDel, "btnPresetDel");
            this.btnPresetDel.Name = "btnPresetDel";
            this.tourNameToolTip.SetToolTip(this.btnPresetDel, resources.GetString("btnPresetDel.ToolTip"));
            this.btnPresetDel.UseVisualStyleBackColor = true;
            this.btnPresetDel.Click += new System.EventHandler(this.btnPresetDel_Click);
            // 
            // btnPresetAdd
            // 
            resources.ApplyResources(this.btnPresetAdd, "btnPresetAdd");
            this.btnPresetAdd.Name = "btnPresetAdd";
            this.tourNameToolTip.SetToolTip(this.btnPresetAdd, resources.GetString("btnPresetAdd.ToolTip"));
            this.btnPresetAdd.UseVisualStyleBackColor = true;
            this.btnPresetAdd.Click += new System.EventHandler(this.btnPresetAdd_Click);
            // 
            // tourTabPage
            // 
            resources.ApplyResources(this.tourTabPage, "tourTabPage");
            this.tourTabPage.Controls.Add(this.dataGridViewTourPreset);
            this.tourTabPage.Controls.Add(this.cbTourAutorun);
            this.tourTabPage.Controls.Add(this.waitTimeUpDown);
            this.tourTabPage.Controls.Add(this.btnTourStop);
            this.tourTabPage.Controls.Add(this.btnTourStart);
            this.tourTabPage.Controls.Add(this.cbTourDefault);
            this.tourTabPage.Controls.Add(this.cmbTour);
            this.tourTabPage.Controls.Add(this.btnPresetTourUp);
            this.tourTabPage.Controls.Add(this.btnPresetTourAdd);
            this.tourTabPage.Controls.Add(this.btnTourAdd);
            this.tourTabPage.Controls.Add(this.btnPresetTourDown);
            this.tourTabPage.Controls.Add(this.btnTourDel);
            this.tourTabPage.Controls.Add(this.btnPresetTourDel);
            this.tourTabPage.Name = "tourTabPage";
            this.tourNameToolTip.SetToolTip(this.tourTabPage, resources.GetString("tourTabPage.ToolTip"));
            this.tourTabPage.UseVisualStyleBackColor = true;
            // 
            // cbTourAutorun
            // 
            resources.ApplyResources(this.cbTourAutorun, "cbTourAutorun");
            this.cbTourAutorun.Name = "cbTourAutorun";
            this.tourNameToolTip.SetToolTip(this.cbTourAutorun, resources.GetString("cbTourAutorun.ToolTip"));
            this.cbTourAutorun.UseVisualStyleBackColor = true;
            this.cbTourAutorun.CheckedChanged += new System.EventHandler(this.cbTourAutorun_CheckedChanged);
            // 
            // waitTimeUpDown
            // 
            resources.ApplyResources(this.waitTimeUpDown, "waitTimeUpDown");
            this.waitTimeUpDown.Maximum = new decimal(new int[] {
            300,
            0,
            0,
            0});
            this.waitTimeUpDown.Minimum = new decimal(new int[] {
            3,
            0,
            0,
            0});
            this.waitTimeUpDown.Name = "waitTimeUpDown";
            this.tourNameToolTip.SetToolTip(this.waitTimeUpDown, resources.GetString("waitTimeUpDown.ToolTip"));
            this.waitTimeUpDown.Value = new decimal(new int[] {
            3,
            0,
            0,
            0});
            this.waitTimeUpDown.VisibleChanged += new System.EventHandler(this.waitTimeUpDown_VisibleChanged);
            // 
            // btnTourStop
            // 
            resources.ApplyResources(this.btnTourStop, "btnTourStop");
            this.btnTourStop.Name = "btnTourStop";
            this.tourNameToolTip.SetToolTip(this.btnTourStop, resources.GetString("btnTourStop.ToolTip"));
            this.btnTourStop.UseVisualStyleBackColor = true;
            this.btnTourStop.Click += new System.EventHandler(this.btnTourStop_Click);
            // 
            // btnTourStart
            // 
            resources.ApplyResources(this.btnTourStart, "btnTourStart");
            this.btnTourStart.Name = "btnTourStart";
            this.tourNameToolTip.SetToolTip(this.btnTourStart, resources.GetString("btnTourStart.ToolTip"));
            this.btnTourStart.UseVisualStyleBackColor = true;
            this.btnTourStart.Click += new System.EventHandler(this.btnTourStart_Click);
            // 
            // cbTourDefault
            // 
            resources.ApplyResources(this.cbTourDefault, "cbTourDefault");
            this.cbTourDefault.Name = "cbTourDefault";
            this.tourNameToolTip.SetToolTip(this.cbTourDefault, resources.GetString("cbTourDefault.ToolTip"));
            this.cbTourDefault.UseVisualStyleBackColor = true;
            this.cbTourDefault.CheckedChanged += new System.EventHandler(this.cbTourDefault_CheckedChanged);
            // 
            // cmbTour
            // 
            resources.ApplyResources(this.cmbTour, "cmbTour");
            this.cmbTour.DrawMode = System.Windows.Forms.DrawMode.OwnerDrawFixed;
            this.cmbTour.DropDownStyle = System.Windows.Forms.ComboBoxStyle.DropDownList;
            this.cmbTour.Name = "cmbTour";
            this.tourNameToolTip.SetToolTip(this.cmbTour, resources.GetString("cmbTour.ToolTip"));
            this.cmbTour.DrawItem += new System.Windows.Forms.DrawItemEventHandler(this.cmbTour_DrawItem);
            this.cmbTour.SelectionChangeCommitted += new System.EventHandler(this.cmbTour_SelectionChangeCommitted);
            this.cmbTour.MouseDown += new System.Windows.Forms.MouseEventHandler(this.cmbTour_MouseDown);
            // 
            // btnTourAdd
            // 
            resources.ApplyResources(this.btnTourAdd, "btnTourAdd");
            this.btnTourAdd.Name = "btnTourAdd";
            this.tourNameToolTip.SetToolTip(this.btnTourAdd, resources.GetString("btnTourAdd.ToolTip"));
            this.btnTourAdd.UseVisualStyleBackColor = true;
            this.btnTourAdd.Click += new System.EventHandler(this.btnTourAdd_Click);
            // 
            // btnTourDel
            // 
            resources.ApplyResources(this.btnTourDel, "btnTourDel");
            this.btnTourDel.Name = "btnTourDel";
            this.tourNameToolTip.SetToolTip(this.btnTourDel, resources.GetString("btnTourDel.ToolTip"));
            this.btnTourDel.UseVisualStyleBackColor = true;
            this.btnTourDel.Click += new System.EventHandler(this.btnTourDel_Click);
            // 
            // SetPreSet
            // 
            resources.ApplyResources(this, "$this");
            this.AutoScaleMode = System.Windows.Forms.AutoScaleMode.Font;
            this.CancelButton = this.btnClose;
            this.Controls.Add(this.presetTourTabCntrl);
            this.Controls.Add(this.btnClose);
            this.FormBorderStyle = System.Windows.Forms.FormBorderStyle.FixedToolWindow;
            this.MaximizeBox = false;
            this.MinimizeBox = false;
            this.Name = "SetPreSet";
            this.SizeGripStyle = System.Windows.Forms.SizeGripStyle.Hide;
            this.tourNameToolTip.SetToolTip(this, resources.GetString("$this.ToolTip"));
            this.TopMost = true;
            this.FormClosing += new System.Windows.Forms.FormClosingEventHandler(this.SetPreSet_FormClosing);
            this.contextMenuStripPreset.ResumeLayout(false);
            ((System.ComponentModel.ISupportInitialize)(this.presetDataSet)).EndInit();
            ((System.ComponentModel.ISupportInitialize)(this.dataTablePreset)).EndInit();
            ((System.ComponentModel.ISupportInitialize)(this.dataTableTour)).EndInit();
            ((System.ComponentModel.ISupportInitialize)(this.dataTablePresetTour)).EndInit();
            ((System.ComponentModel.ISupportInitialize)(this.dataTablePresetTourView)).EndInit();
            ((System.ComponentModel.ISupportInitialize)(this.dataGridViewTourPreset)).EndInit();
            this.contextMenuStripTour.ResumeLayout(false);
            this.presetTourTabCntrl.ResumeLayout(false);
            this.presetTabPage.ResumeLayout(false);
            ((System.ComponentModel.ISupportInitialize)(this.buttonNumUpDown)).EndInit();
            ((System.ComponentModel.ISupportInitialize)(this.dataGridViewPreset)).EndInit();
            this.tourTabPage.ResumeLayout(false);
            this.tourTabPage.PerformLayout();
            ((System.ComponentModel.ISupportInitialize)(this.waitTimeUpDown)).EndInit();
            this.ResumeLayout(false);

        }

        private System.ComponentModel.IContainer components;
        private System.Windows.Forms.Button btnClose;
        /// <summary>
        /// Holds four tables. Preset is keyed by NUMP and Tour by NUMT. PresetTour is unique on
        /// (NUMT, NUMP, PresetOrder) and cascades deletes from both Preset and Tour.
        /// PresetTourView's foreign key to PresetTour cascades both deletes and updates.
        /// </summary>
        private System.Data.DataSet presetDataSet;
        private System.Data.DataTable dataTablePreset;
        private System.Data.DataTable dataTableTour;
        private System.Data.DataTable dataTablePresetTour;
        private System.Data.DataColumn dataColumnPresetWaitTime;
        private System.Data.DataColumn dataColumnPresetMacAddress;
        private System.Data.DataColumn dataColumnPresetPID;
        private System.Data.DataColumn dataColumnTourTID;
        private System.Data.DataColumn dataColumnByDefault;
        private System.Data.DataColumn dataColumnTourMacAddress;
        private System.Data.DataColumn dataColumnPresetTourWaitTime;
        private System.Data.DataColumn dataColumnPresetNUMP;
        private System.Data.DataColumn dataColumnTourNUMT;
        private System.Data.DataColumn dataColumnPresetTourNUMP;
        private System.Data.DataColumn dataColumnPresetTourNUMT;
        private System.Windows.Forms.ContextMenuStrip contextMenuStripPreset;
        private System.Windows.Forms.ToolStripMenuItem toolStripMenuAddToTour;
        private System.Data.DataColumn dataColumnPresetOrder;
        /// <summary>
        /// The display table behind dataGridViewTourPreset. Its rows must match a PresetTour row,
        /// so PresetTour rows are always added first.
        /// </summary>
        private System.Data.DataTable dataTablePresetTourView;
        private System.Data.DataColumn dataColumnPresetNameView;
        private System.Data.DataColumn dataColumnPresetTWaitTimeView;
        private System.Data.DataColumn dataColumnPresetOrderView;
        private System.Data.DataColumn dataColumnPresetTourNUMPView;
        private System.Data.DataColumn dataColumnPresetTourNUMTView;
        private System.Data.DataColumn NUMP;
        private System.Data.DataColumn NUMT;
        private System.Data.DataColumn dataColumn4;
        private System.Data.DataColumn dataColumn5;
        private System.Data.DataColumn dataColumn6;
        private System.Data.DataColumn dataColumn7;
        private System.Data.DataColumn dataColumn3;
        private System.Windows.Forms.ToolStripMenuItem toolStripMenuAddPreset;
        private System.Windows.Forms.ToolStripMenuItem toolStripMenuDelPreset;
        private System.Windows.Forms.Button btnPresetTourUp;
        private System.Windows.Forms.Button btnPresetTourDown;
        private System.Windows.Forms.Button btnPresetTourDel;
        /// <summary>
        /// Read-only and bound to PresetTourView; wait times and order are changed only through the
        /// floating editor, the dialog and the up/down buttons.
        /// </summary>
        private System.Windows.Forms.DataGridView dataGridViewTourPreset;
        private System.Windows.Forms.Button btnPresetTourAdd;
        private System.Data.DataColumn dataColumn8;
        private System.Windows.Forms.TabControl presetTourTabCntrl;
        private System.Windows.Forms.TabPage presetTabPage;
        private System.Windows.Forms.TabPage tourTabPage;
        private System.Windows.Forms.Button btnGoToPreset;
        private System.Windows.Forms.Button btnPresetDel;
        /// <summary>
        /// Read-only and bound to Preset, with single full-row selection; CellDoubleClick relies on
        /// this when it reads SelectedRows[0].
        /// </summary>
        private System.Windows.Forms.DataGridView dataGridViewPreset;
        private System.Windows.Forms.Button btnPresetAdd;
        private System.Windows.Forms.Button btnTourDel;
        private System.Windows.Forms.Button btnTourAdd;
        private System.Windows.Forms.ContextMenuStrip contextMenuStripTour;
        private System.Windows.Forms.ToolStripMenuItem toolStripMenuAddTour;
        private System.Windows.Forms.ToolStripMenuItem toolStripMenuDelTour;
        private System.Windows.Forms.CheckBox cbTourDefault;
        private System.Windows.Forms.Button btnTourStart;
        private System.Windows.Forms.Button btnTourStop;
        private System.Data.DataColumn dataColumn1;
        private System.Windows.Forms.ToolStripMenuItem toolStripMenuAddPresetToTour;
        private System.Windows.Forms.ToolStripMenuItem toolStripMenuRemovePresetFromTour;
        private System.Windows.Forms.ToolStripMenuItem toolStripMenuEditTour;
        /// <summary>
        /// Floating wait-time editor for the tour grid, limited to 3..300.
        /// </summary>
        private System.Windows.Forms.NumericUpDown waitTimeUpDown;
        private System.Data.DataColumn dataColumnPresetButtonNum;
        /// <summary>
        /// Floating button-number editor for the preset grid, limited to 0..9, where 0 means no
        /// button.
        /// </summary>
        private System.Windows.Forms.NumericUpDown buttonNumUpDown;
        private System.Data.DataColumn dataColumnButtonNumView;
        private System.Windows.Forms.CheckBox cbTourAutorun;
        private System.Data.DataColumn dataColumn2;
        private System.Windows.Forms.DataGridViewTextBoxColumn PresetNUMP;
        private System.Windows.Forms.DataGridViewTextBoxColumn PresetNamePreset;
        private System.Windows.Forms.DataGridViewTextBoxColumn ButtonNumView;
        private System.Windows.Forms.DataGridViewTextBoxColumn waitTimeDataGridViewTextBoxColumn;
        private System.Windows.Forms.DataGridViewTextBoxColumn macAddressDataGridViewTextBoxColumn;
        private System.Windows.Forms.DataGridViewTextBoxColumn pIDDataGridViewTextBoxColumn;
        private System.Windows.Forms.DataGridViewCheckBoxColumn presetByDefault;
        private System.Windows.Forms.DataGridViewTextBoxColumn ButtonNum;
        #endregion

        private System.Windows.Forms.ToolTip tourNameToolTip;
        /// <summary>
        /// Owner-drawn drop-down list of Tour wrappers; cmbTour_DrawItem draws each item's text.
        /// </summary>
        private ComboBox cmbTour;
        private DataGridViewTextBoxColumn PresetOrder;
        private DataGridViewTextBoxColumn PresetName;
        private DataGridViewTextBoxColumn WaitTime;
        private DataGridViewTextBoxColumn PresetTourNUMP;
        private DataGridViewTextBoxColumn PresetTourNUMT;
    }
}
