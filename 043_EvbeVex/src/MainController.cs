/*
 * Event handlers of the settings window that edit the in-memory camera list RSConfig, the selected
 * record directory CurrentDir, the selected camera CurrentCam and the service options in
 * currentServiceSettings, while keeping TaskTree in step with them. The tree has three levels:
 * group nodes (text is the group name), camera nodes (Name is the ConfigurationID) and
 * record-directory nodes (text is recDir). Handlers that change camera or directory data set
 * isConfigChanged, and handlers that change service options set isConfOptionsChanged. CheckDir
 * runs before the tree selection or the tab changes, and it cancels the move until an edited
 * directory path is confirmed and passes the service folder check. The database restore stops the
 * service, runs the external dbsync tool with the tree's directories and a SQL connection string,
 * and then starts the service again.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using System.Diagnostics;
using System.Drawing;
using System.IO;
using System.Linq;
using System.ServiceProcess;
using System.Text;
using System.Text.RegularExpressions;
using System.Windows.Forms;
using Peldatro.ApplicationEnviroment;
using Peldatro.Camera;
using ControlInterface;
using Microsoft.ApplicationBlocks.ExceptionManagement;
using SharedEnv;
using Peldatro;
using VideoSource;

namespace EvbeVex
{
    partial class MainController
    {
        #region TaskList Procedures

        /// <summary>
        /// Removes the selected tree node and the configuration data behind it after a yes/no
        /// confirmation. The node level decides what is removed: 0 is a group, 1 is a camera and 2
        /// is a record directory. Answering no leaves both the tree and the data untouched.
        /// </summary>
        void TaskListNodeDelete()
        {
            #region Delete Node

            // There is nothing to delete when the tree is empty or no node is selected.
            if (TaskTree.Nodes.Count == 0 || TaskTree.SelectedNode == null)
                return;

            switch (TaskTree.SelectedNode.Level)
            {
                case 0:
                    {
                        if (MessageBox.Show(Messages.RemoveOneGroupQuestion, Messages.GroupRemoveConfirmation, 
                            MessageBoxButtons.YesNo, MessageBoxIcon.Question) == DialogResult.Yes)
                        {
                            // Removes every configuration whose Group equals the group node's
                            // text, which is every camera of that group.
                            for (int i = 0; i < RSConfig.Count; i++)
                            {
                                if (RSConfig[i].Group == TaskTree.SelectedNode.Text)
                                {
                                    RSConfig.Remove(RSConfig[i]);
                                    // After a removal the next element slides into index i, so i
                                    // steps back to check it again. For example, with groups [A,
                                    // A, B] and A deleted, index 0 is checked twice and both A
                                    // entries are removed.
                                    i--;
                                }
                            }
                            // Removing the group node also takes its camera and directory child
                            // nodes out of the tree.
                            TaskTree.Nodes.Remove(TaskTree.SelectedNode);

                            isConfigChanged = true;
                        }
                    }
                    break;

                case 1:
                    {
                        if (MessageBox.Show(Messages.RemoveOneCameraQuestion, Messages.CameraRemoveConfirmation
                                            , MessageBoxButtons.YesNo, MessageBoxIcon.Question) == DialogResult.Yes)
                        {
                            foreach (Configuration c in RSConfig)
                            {
                                // Camera nodes carry the ConfigurationID in Name, and only the
                                // first match is removed.
                                if (c.ConfigurationID == TaskTree.SelectedNode.Name)
                                {
                                    RSConfig.Remove(c);
                                    // Leaving the foreach right after Remove means the enumeration
                                    // never continues over the changed collection.
                                    break;
                                }
                            }
                            TaskTree.SelectedNode.Remove();

                            isConfigChanged = true;
                        }
                    }
                    break;

                case 2: //Delete record directory
                    {
                        if (MessageBox.Show(Messages.RemoveOneDirectoryQuestion,
                            Messages.DirectoryRemoveConfirmation, MessageBoxButtons.YesNo, MessageBoxIcon.Question) == DialogResult.Yes)
                        {
                            foreach (Configuration c in RSConfig)
                            {
                                // The directory node's parent is the camera node, so the parent's
                                // Name picks the owning configuration.
                                if (c.ConfigurationID == TaskTree.SelectedNode.Parent.Name)
                                {
                                    foreach (RecordDirectory d in c.targets)
                                    {
                                        // Directory nodes show recDir as their text, and only the
                                        // first target of that camera with this path is removed.
                                        if (d.recDir == TaskTree.SelectedNode.Text)
                                        {
                                            c.targets.Remove(d);
                                            break;
                                        }
                                    }
                                }
                            }
                            TaskTree.SelectedNode.Remove();

                            isConfigChanged = true;
                        }
                    }
                    break;

                default:
                    // Nodes deeper than level 2 only get a notice, and nothing is removed.
                    MessageBox.Show(Messages.NodeLevelOver2Message, Messages.NodeLevelOver2Header);
                    break;
            }

            // Gives focus back to the tree after the dialogs close.
            TaskTree.Select();

            #endregion
        }

        #endregion

        #region TaskSettings Tab

        #region Record Dir Groupbox
        private void tbDirPath_Validated(object sender, EventArgs e)
        {
        }

        /// <summary>
        /// Writes the login text back into the selected record directory when the field loses
        /// focus. The change flag is raised only when the value actually differs.
        /// </summary>
        private void tbDirLogin_Validated(object sender, EventArgs e)
        {
            if (CurrentDir == null) return;

            try
            {
                if (CurrentDir.dirLogin != tbDirLogin.Text) isConfigChanged = true;
                CurrentDir.dirLogin = tbDirLogin.Text;
            }
            catch (Exception)
            {
                MessageBox.Show(Messages.IncorrectInputData, Messages.CommonError, MessageBoxButtons.OK, MessageBoxIcon.Warning);
            }
        }

        /// <summary>
        /// Works like the login handler, but for the directory password.
        /// </summary>
        private void tbDirPass_Validated(object sender, EventArgs e)
        {
            if (CurrentDir == null) return;

            try
            {
                if (CurrentDir.dirPass != tbDirPass.Text) isConfigChanged = true;
                CurrentDir.dirPass = tbDirPass.Text;
            }
            catch (Exception)
            {
                MessageBox.Show(Messages.IncorrectInputData, Messages.CommonError, MessageBoxButtons.OK, MessageBoxIcon.Warning);
            }
        }

        /// <summary>
        /// Lets the user pick a record directory. On a directory node (level 2), it renames the
        /// existing entry after confirmation. On any other node, it only fills the path box and
        /// leaves the configuration unchanged.
        /// </summary>
        private void btBrowseDir_Click(object sender, EventArgs e)
        {
            // Clearing the path first means an empty SelectedPath after the dialog shows that the
            // user cancelled.
            fbRecordDir.SelectedPath = "";

            fbRecordDir.ShowDialog(this);
            if (fbRecordDir.SelectedPath == "") return;
            if (TaskTree.SelectedNode == null) return;

            if (TaskTree.SelectedNode.Level == 2)
            {
                // Задается вопрос - переименовывать каталог или оставить старое имя?
                if (MessageBox.Show(this, Messages.PathChangeMessage, Messages.PathChangeHeader,
                    MessageBoxButtons.YesNo, MessageBoxIcon.Question) == DialogResult.No)
                {
                    // Declining puts the stored path back in the box, so the box does not show a
                    // choice that was not applied.
                    tbDirPath.Text = CurrentDir.recDir;
                    return;
                }

                // если изменяется текущий каталог записи, меняется его название в дереве задач
                foreach (TreeNode node in TaskTree.SelectedNode.Parent.Nodes)
                {
                    if (node.Text == CurrentDir.recDir)
                    {
                        // One chained assignment keeps the tree text, the model's recDir and the
                        // path box equal.
                        node.Text = CurrentDir.recDir = tbDirPath.Text = fbRecordDir.SelectedPath;
                        lDirName.Text = tbDirPath.Text;
                        isConfigChanged = true;
                    }
                }
            }
            else
            {
                // Новый путь
                tbDirPath.Text = fbRecordDir.SelectedPath;
            }
        }
        /// <summary>
        /// Shows a UserMessageForm that is topmost, non-modal and has IsBoundaryMessage set. If
        /// this throws, the exception's message is shown to the user as it is.
        /// </summary>
        private void button1_Click(object sender, EventArgs e)
        {
            try
            {
                new UserMessageForm {TopMost = true, IsBoundaryMessage = true}.Show();
            }
            catch(Exception ex)
            {
                MessageBox.Show(ex.Message);
            }
        }
        #endregion

        #region nUDFileLengthLimit_Validated
        /// <summary>
        /// Copies the file length limit from the numeric control into the selected directory when
        /// the control loses focus.
        /// </summary>
        private void nUDFileLengthLimit_Validated(object sender, EventArgs e)
        {
            if (CurrentDir == null) return;

            try
            {
                // Convert.ToInt32 rounds a decimal to the nearest integer and sends halves to the
                // even number, so 2.5 becomes 2. It throws OverflowException outside the Int32
                // range, and the catch below handles that.
                var res = Convert.ToInt32(nUDFileLengthLimit.Value);

                if (res != CurrentDir.fileLenght)
                {
                    CurrentDir.fileLenght = res;
                    isConfigChanged = true;
                }
            }
            catch (Exception)
            {
                MessageBox.Show(Messages.IncorrectInputData, Messages.CommonError, MessageBoxButtons.OK, MessageBoxIcon.Warning);
                // Puts the stored value back into the control, so the field and the model agree
                // after bad input.
                nUDFileLengthLimit.Value = CurrentDir.fileLenght;
            }
        }
        #endregion

        #region cbNSound_CheckedChanged
        /// <summary>
        /// Applies the sound checkbox to the configuration data. Nothing happens when no node is
        /// selected or while bSoundShowOnly is set.
        /// </summary>
        private void cbNSound_CheckedChanged(object sender, EventArgs e)
        {
            if (TaskTree.SelectedNode == null) return;
            if (bSoundShowOnly) return;

            // On a group node the checkbox stands for all cameras of the group, so every
            // configuration in that group gets the value.
            if (TaskTree.SelectedNode.Level == 0)
            { // due to group shows the only one of all cameras
                foreach (Configuration config in RSConfig)
                {
                    if (config.Group == TaskTree.SelectedNode.Text)
                    {
                        if (config.bEnableSound != cbSound.Checked) isConfigChanged = true;
                        config.bEnableSound = cbSound.Checked;
                    }
                }
            }
            else
            {
                // On channel 1 only the current camera is updated. On any other channel number,
                // every configuration with the same device IP is updated, whatever its own
                // channel. For example, toggling channel 3 of a device switches sound for all
                // configurations that share its IP.
                if (CurrentCam.Device.conString.channel == 1)
                {
                    if (CurrentCam.bEnableSound != cbSound.Checked) isConfigChanged = true;
                    CurrentCam.bEnableSound = cbSound.Checked;
                }
                else
                {
                    foreach (Configuration config in RSConfig)
                    {
                        if (config.Device.conString.ip == CurrentCam.Device.conString.ip)
                        {
                            if (config.bEnableSound != cbSound.Checked) isConfigChanged = true;
                            config.bEnableSound = cbSound.Checked;
                        }
                    }
                }
            }
        }
        #endregion

        #region tbGroupName_TextChanged
        /// <summary>
        /// Keeps the add-group button enabled only when the name is not empty and contains no
        /// fragment listed in grpNameFilter.
        /// </summary>
        void tbGroupName_TextChanged(object sender, EventArgs e)
        {
            bool input = false;
            foreach (string s in grpNameFilter)
            {
                // The name is lowercased before the test, so a lowercase filter entry matches
                // whatever case was typed.
                if (tbGroupName.Text.ToLower().Contains(s)) input = true;
            }
            if (!input)
            {
                if (tbGroupName.Text == "")
                    AddGroupButton.Enabled = false;
                else
                    AddGroupButton.Enabled = true;
            }
            else
            {
                AddGroupButton.Enabled = false;

                // A forbidden fragment, whether typed or pasted, clears the whole name rather than
                // only the fragment.
                tbGroupName.Text = "";
                MessageBox.Show(Messages.ForbiddenGroupNameInput);
            }
        }
        #endregion

        #region tbDirPath_TextChanged
        /// <summary>
        /// Both add-directory buttons follow the path box and are enabled only while it holds text.
        /// </summary>
        void tbDirPath_TextChanged(object sender, EventArgs e)
        {
            if (tbDirPath.Text == "")
            {
                btAddDir.Enabled = false;
                btAddDirToAll.Enabled = false;
            }
            else
            {
                btAddDir.Enabled = true;
                btAddDirToAll.Enabled = true;
            }
        }

        #endregion

        #endregion

        #region Files Tab

        #region tvArchiveFiles_DrawNode

        /// <summary>
        /// Owner-draws the archive file tree so that leaf nodes whose file is missing on disk
        /// appear in gray. Nodes with children use the default drawing, as does every node while
        /// isTaskTreeModify is set. So does the node being drawn when an exception occurs.
        /// </summary>
        private void tvArchiveFiles_DrawNode(object sender, DrawTreeNodeEventArgs e)
        {
            // ловим прорисовку, чтобы покраситать ноду в случае, если файл не существует

            if (isTaskTreeModify == true)
            {
                e.DrawDefault = true;
                return;
            }

            try
            {
                if (e.Node != null)
                {
                    if (e.Node.Nodes == null || e.Node.Nodes.Count == 0) // хватайсь только ноды без чайлдов
                    {
                        // draw the background
                        Color backColor = (e.State & TreeNodeStates.Focused) == 0 ? e.Node.BackColor : SystemColors.Highlight;

                        using (SolidBrush backBrush = new SolidBrush(backColor))
                        {
                            // Inflating by -1 vertically trims one pixel at the top and one at the
                            // bottom. For example, a 16-pixel-high bound is filled 14 pixels high.
                            e.Graphics.FillRectangle(backBrush, Rectangle.Inflate(e.Node.Bounds, 0, -1));
                        }
                        // Let the default painter draw the text
                        TreeView tv = (TreeView)sender;
                        Font nodeFont = e.Node.NodeFont;
                        if (nodeFont == null) nodeFont = tv.Font;

                        string folder;
                        // A parent node whose Tag is a string supplies the folder. Files at root
                        // level fall back to the selected record directory's path.
                        if (e.Node.Parent != null && e.Node.Parent.Tag is string)
                        {
                            folder = (string)e.Node.Parent.Tag;
                        }
                        else
                        {
                            folder = (CurrentDir != null) ? CurrentDir.recDir : "";
                        }

                        if (folder != "")
                        {
                            // The path is the folder, a backslash and the node text; for example,
                            // folder D:\Rec and node a.avi give D:\Rec\a.avi. Exists is checked
                            // each time the node is painted.
                            FileInfo fi = new FileInfo(folder + "\\" + e.Node.Text);
                            // A focused node uses highlight text whatever the file state.
                            // Otherwise an existing file uses the tree's fore color, and a missing
                            // one uses gray.
                            Color textColor = (e.State & TreeNodeStates.Focused) == 0
                                                  ? (fi.Exists
                                                         ? tv.ForeColor
                                                         : SystemColors.GrayText)
                                                  : SystemColors.HighlightText;

                            using (SolidBrush textBrush = new SolidBrush(textColor))
                            {
                                e.Graphics.DrawString(e.Node.Text, nodeFont, textBrush, e.Node.Bounds.Left, e.Node.Bounds.Top);
                            }
                        }

                        // Leaf nodes end here in both branches, so the default painter never runs
                        // for them.
                        return;
                    }
                }
                e.DrawDefault = true;
            }
            catch
            {
                e.DrawDefault = true;
            }
        }

        #endregion

        #endregion

        #region Options Tab

        #region RulesGroupBox
        private void cbRMD_CheckedChanged(object sender, EventArgs e)
        {
            // Stores the RMD option of the selected directory. Turning it on clears DAO and audio
            // detection. RMD and RAI can be on together, but DAO excludes both.
            if (CurrentDir.bRMD != cbRMD.Checked)
                isConfigChanged = true;

            CurrentDir.bRMD = cbRMD.Checked;
            if (CurrentDir.bRMD == true)
            {
                cbDAO.Checked = cbAudioDetection.Checked = false;
            }
        }

        private void cbRMD_MouseClick(object sender, MouseEventArgs e)
        {
            // Warns when the box has just become checked, then calls the CheckedChanged handler
            // directly. Passing null works because that handler reads cbRMD itself instead of the
            // sender.
            if (cbRMD.Checked == true)
            {
                MessageBox.Show(Messages.OnDetection, Messages.Warning,
                    MessageBoxButtons.OK, MessageBoxIcon.Warning);
            }
            cbRMD_CheckedChanged(null, null);
        }

        private void cbRAI_CheckedChanged(object sender, EventArgs e)
        {
            // Works the same way as RMD: it stores RAI and clears DAO and audio detection when RAI
            // is switched on.
            if (CurrentDir.bRAI != cbRAI.Checked)
                isConfigChanged = true;

            CurrentDir.bRAI = cbRAI.Checked;
            if (CurrentDir.bRAI == true)
            {
                cbDAO.Checked = cbAudioDetection.Checked = false;
            }
        }

        private void cbDAO_CheckedChanged(object sender, EventArgs e)
        {
            // Unlike the two handlers above, this one reads the sender. It must therefore be
            // raised by a checkbox and never called with a null sender.
            if (CurrentDir.bDAO != ((CheckBox)sender).Checked)
                isConfigChanged = true;

            CurrentDir.bDAO = ((CheckBox)sender).Checked;
            if (CurrentDir.bDAO == true)
            {
                // Turning DAO on clears RMD, RAI and audio detection.
                cbRMD.Checked = cbRAI.Checked = cbAudioDetection.Checked = false;
            }
        }
        #endregion

        #region BufferGroupBox
        void cbPreBuffer_SelectedIndexChanged(object sender, EventArgs e)
        {
            if (CurrentDir == null) return;

            // The pre-buffer length belongs to the selected directory. The combo text is parsed as
            // Int16, so text that is not a number throws FormatException.
            if (CurrentDir.bufferLength != Convert.ToInt16(cbPreBuffer.Text))
                isConfigChanged = true;

            CurrentDir.bufferLength = Convert.ToInt16(cbPreBuffer.Text);
        }

        void cbPostBuffer_SelectedIndexChanged(object sender, EventArgs e)
        {
            if (CurrentCam == null) return;

            // The post-buffer is kept on the camera device as CommonProgramDelay rather than on
            // the directory. The text is parsed as UInt16, so a negative value or text that is not
            // a number throws.
            ushort uCurCamPostBufferVal = Convert.ToUInt16(cbPostBuffer.Text);

            if (CurrentCam.Device.CommonProgramDelay != uCurCamPostBufferVal)
                isConfigChanged = true;

            CurrentCam.Device.CommonProgramDelay = uCurCamPostBufferVal;
        }
        #endregion

        #endregion

        #region Restart Schedule

        private void cbRestartSchedule_CheckedChanged(object sender, EventArgs e)
        {
            // Enables or disables one restart-schedule entry together with its time picker. Index
            // 0 belongs to cbEvr, and indexes 1 to 7 belong to Monday through Sunday. A checkbox
            // with any other name changes no schedule data.
            if (isRestartScheduleInitMode) return;

            CheckBox s = (CheckBox)sender;
            int dayOfWeek = -1;
            switch(s.Name)
            {
                case "cbEvr": dayOfWeek = 0; dtpEvr.Enabled = s.Checked; break;
                case "cbMon": dayOfWeek = 1; dtpMon.Enabled = s.Checked; break;
                case "cbTue": dayOfWeek = 2; dtpTue.Enabled = s.Checked; break;
                case "cbWed": dayOfWeek = 3; dtpWed.Enabled = s.Checked; break;
                case "cbThu": dayOfWeek = 4; dtpThu.Enabled = s.Checked; break;
                case "cbFri": dayOfWeek = 5; dtpFri.Enabled = s.Checked; break;
                case "cbSat": dayOfWeek = 6; dtpSat.Enabled = s.Checked; break;
                case "cbSun": dayOfWeek = 7; dtpSun.Enabled = s.Checked; break;
            }

            // Without loaded service settings, only the picker's enabled state changes.
            if (dayOfWeek != -1 && currentServiceSettings != null)
            {
                currentServiceSettings.restartSchedule.SetEnabling(dayOfWeek, s.Checked);
                isConfigChanged = true;
            }
        }

        private void dtpRestartSchedule_ValueChanged(object sender, EventArgs e)
        {
            // Stores a picker's time as the restart time of its entry, using the same index
            // mapping as the checkbox handler.
            if (isRestartScheduleInitMode) return;

            DateTimePicker cb = (DateTimePicker)sender;
            int dayOfWeek = -1;
            switch (cb.Name)
            {
                case "dtpEvr": dayOfWeek = 0; break;
                case "dtpMon": dayOfWeek = 1; break;
                case "dtpTue": dayOfWeek = 2; break;
                case "dtpWed": dayOfWeek = 3; break;
                case "dtpThu": dayOfWeek = 4; break;
                case "dtpFri": dayOfWeek = 5; break;
                case "dtpSat": dayOfWeek = 6; break;
                case "dtpSun": dayOfWeek = 7; break;
            }

            if (dayOfWeek != -1 && currentServiceSettings != null)
            {
                // Subtracting the seconds removes the seconds part of the time of day; for
                // example, 14:35:27 is stored as 14:35.
                currentServiceSettings.restartSchedule[dayOfWeek] = cb.Value.TimeOfDay.Add(
                    new TimeSpan(0, 0, -cb.Value.Second));
                isConfigChanged = true;
            }
        }

        private void groupBoxFolderSchedule_EnabledChanged(object sender, EventArgs e)
        {
            // Mirrors the group box's enabled state onto scheduleGrid when the grid exists.
            if (scheduleGrid != null)
            {
                scheduleGrid.Enabled =  ((GroupBox)sender).Enabled;
            }
        }

        #endregion

        #region -== Misc ==-

        #region LanguageChangeMessageApply_CSharp

        /// <summary>
        /// Вывод сообщения об изменении языка (нужно применить изменения языка то программа перезагрузится
        /// </summary>
        private void LanguageChangeApply()
        {
            try
            {
                // Messages.Culture is switched to the new culture only to read the prompt in the
                // new language. It is then set back, so the other copy comes in the current
                // language. The box shows both copies, current language first. AppCulture changes
                // only when the two cultures differ, and any failure is published as
                // ConfigurationSavingException.
                if (!proxyAppCulture.Equals(ApplicationEnviroment.AppCulture))
                {
                    Messages.Culture = proxyAppCulture;
                    string message = Messages.LanguageChangeMessage;

                    Messages.Culture = ApplicationEnviroment.AppCulture;
                    MessageBox.Show(Messages.LanguageChangeMessage + "\n\n" + message, Messages.Attention);

                    ApplicationEnviroment.AppCulture = proxyAppCulture;
                }
            }
            catch (Exception ex)
            {
                ExceptionManager.Publish(new ConfigurationSavingException(ex));
            }
        }

        #endregion

        #region tbGroupName_KeyPress

        private void tbGroupName_KeyPress(object sender, KeyPressEventArgs e)
        {
            // Swallows a keystroke whose character equals a filter entry. Only one-character
            // entries can block typing this way; longer entries are caught by
            // tbGroupName_TextChanged.
            foreach (string s in grpNameFilter)
            {
                if (s == e.KeyChar.ToString())
                {
                    e.Handled = true;
                }
            }
        }
        #endregion

        #region CheckDir

        /// <summary>
        /// Checks an edited record-directory path before the selection or the tab changes. It
        /// returns true when there is nothing to check, the path is unchanged, or the path already
        /// names a sibling directory. Otherwise it asks for confirmation and validates the folder
        /// through the service configuration. A false result tells the callers to cancel the move.
        /// </summary>
        bool CheckDir() // Check and change name of current record dir is necessary
        {
            if (CurrentDir == null || TaskTree.SelectedNode == null)
                return true;

            if (tbDirPath.Text == CurrentDir.recDir)
                return true;

            bool resStatus = false;

            try
            {

                // The siblings are the directories of the same camera. If the text matches one of
                // them, it points at an existing entry and nothing is renamed.
                foreach (TreeNode node in TaskTree.SelectedNode.Parent.Nodes)
                {
                    if (tbDirPath.Text == node.Text)
                    {
                        return true;
                    }
                }

                if (MessageBox.Show(this, Messages.PathChangeMessage, Messages.PathChangeHeader,
                    MessageBoxButtons.YesNo, MessageBoxIcon.Question) == DialogResult.No)
                {
                    // Declining reverts the box and blocks the move.
                    tbDirPath.Text = CurrentDir.recDir;
                    return false;
                }


                foreach (TreeNode node in TaskTree.SelectedNode.Parent.Nodes)
                {
                    if (node.Text == CurrentDir.recDir)
                    {
                        #region Check record dir

                        // recDir holds the new path only while CheckFolder runs, because
                        // CheckFolder receives the whole directory object. It is restored
                        // afterwards, so a rejected path never stays in the model.
                        string wrongDir = "";
                        wrongDir = CurrentDir.recDir;
                        CurrentDir.recDir = tbDirPath.Text;

                        try
                        {
                            resStatus = SharedEnvironment.ServiceConfig.CheckFolder(CurrentDir);
                        }
                        catch (Exception ex)
                        {
                            ExceptionManager.Publish(ex);
                        }
                        CurrentDir.recDir = wrongDir;

                        // Only an accepted folder renames the node and the model. A rejected one
                        // shows a warning and resets the box to the old path.
                        if (resStatus == true)
                        {
                            node.Text = CurrentDir.recDir = tbDirPath.Text;
                            lDirName.Text = tbDirPath.Text;
                        }
                        else
                        {
                            MessageBox.Show(this, ErrorMessages.WrongFolderMessage,
                                ErrorMessages.WrongFolderCaption, MessageBoxButtons.OK,
                                MessageBoxIcon.Warning);

                            tbDirPath.Text = CurrentDir.recDir;
                        }

                        #endregion
                    }
                    else if (tbDirPath.Text == node.Text)
                        return true;
                }

                isConfigChanged = true;
                // Lets pending window messages, such as the tree repaint after a rename, run
                // before the caller continues.
                Application.DoEvents();
            }
            catch (Exception)
            {
                // Any exception above ends in this warning, and the method then returns whatever
                // resStatus held at that point.
                MessageBox.Show(this, Messages.IncorrectInputData, Messages.CommonError,
                    MessageBoxButtons.OK, MessageBoxIcon.Warning);
            }

            // The result is true only when the folder check passed; it stays false if no sibling
            // carried the old path.
            return resStatus;
        }
        #endregion

        #region TaskTree_BeforeSelect

        void TaskTree_BeforeSelect(object sender, TreeViewCancelEventArgs e)
        {
            // Cancelling keeps the current node selected until the edited path is accepted or
            // reverted.
            if (CheckDir() == false) e.Cancel = true;
        }

        #endregion

        #region tabControl_Deselecting

        void tabControl_Deselecting(object sender, TabControlCancelEventArgs e)
        {
            // Applies the same guard when the user switches away from the current tab.
            if (CheckDir() == false) e.Cancel = true;
        }

        #endregion

        #endregion

        #region Tools Tab

        #region DB Tools

        #region tbDBName_TextChanged
        private void tbDBName_TextChanged(object sender, EventArgs e)
        {
            // The database fields only raise isConfOptionsChanged. Their text is not copied into
            // currentServiceSettings here.
            if (currentServiceSettings != null && tbDBName.Text != currentServiceSettings.dbName)
                isConfOptionsChanged = true;
        }
        #endregion

        #region tbDBLogin_TextChanged
        private void tbDBLogin_TextChanged(object sender, EventArgs e)
        {
            // Works like the database name handler, but for the login.
            if (currentServiceSettings != null && tbDBLogin.Text != currentServiceSettings.dbLogin)
                isConfOptionsChanged = true;
        }
        #endregion

        #region tbDBPass_TextChanged
        private void tbDBPass_TextChanged(object sender, EventArgs e)
        {
            // Works like the database name handler, but for the password.
            if (currentServiceSettings != null && tbDBPass.Text != currentServiceSettings.dbPass)
                isConfOptionsChanged = true;
        }
        #endregion

        #endregion

        #region Language Changing

        private void rbSelectRussian_CheckedChanged(object sender, EventArgs e)
        {
            // Raises the options flag when the proxy culture differs from the applied one. This
            // handler does not change proxyAppCulture itself.
            if (proxyAppCulture != ApplicationEnviroment.AppCulture)
                isConfOptionsChanged = true;
        }

        #endregion

        #region About

        private void lblSupportMail_LinkClicked(object sender, LinkLabelLinkClickedEventArgs e)
        {
            // Opens the default mail client with the label's text as the address.
            Peldatro.Tools.LaunchDefaultMailClient(lblSupportMail.Text);
        }

        #endregion

        #endregion


        #region v.1.43.20838

        /// <summary>
        /// Обработчик cобытия к сохраняещей камере в файл
        /// Задаю нажатую клавишу в списке камера или по имени
        /// </summary>
        public void rb_MainCamerasListVeiw_CheckedChanged(object sender, EventArgs e)
        {
            // Sets the camera title style of the main list from the menu item that raised the
            // event. Checking the sender again keeps the active item from being switched off by a
            // second click.
            if (sender == tsOnlyIp)
            {
                if (!tsOnlyIp.Checked) tsOnlyIp.Checked = true;
                TypeMainCameraVeiw = TypeCameraNameVeiw.OnlyIpCamera;
                return;
            }

            if (sender == tsOnlyName)
            {
                if (!tsOnlyName.Checked) tsOnlyName.Checked = true;
                TypeMainCameraVeiw = TypeCameraNameVeiw.OnlyNameCamera;
                return;
            }

            if (sender == tsIpAndName)
            {
                if (!tsIpAndName.Checked) tsIpAndName.Checked = true;
                TypeMainCameraVeiw = TypeCameraNameVeiw.IpAndNameCamera;
                return;
            }
            // Any other sender falls back to IP-only titles and publishes
            // DontSupportTypeVeiwException.
            TypeMainCameraVeiw = TypeCameraNameVeiw.OnlyIpCamera;
            ExceptionManager.Publish(new DontSupportTypeVeiwException());
        }

        /// <summary>
        /// Обработчик cобытия к камере на архиве
        /// Задаю нажатую клавишу в списке камера или по имени
        /// </summary>
        public void rb_onArchive_CheckedChanged(object sender, EventArgs e)
        {
            // Only a sender that is now checked sets the archive title style. Any other call,
            // including one raised by an item that is being unchecked, reaches the IP-only
            // fallback below and publishes DontSupportTypeVeiwException.
            if (tsOnlyIp_onArchive.Checked && sender == tsOnlyIp_onArchive)
            {
                TypeArchiveCameraVeiw = TypeCameraNameVeiw.OnlyIpCamera;
                return;
            }

            if (tsOnlyName_onArchive.Checked && sender == tsOnlyName_onArchive)
            {
                TypeArchiveCameraVeiw = TypeCameraNameVeiw.OnlyNameCamera;
                return;
            }

            if (tsIpAndName_onArchive.Checked && sender == tsIpAndName_onArchive)
            {
                TypeArchiveCameraVeiw = TypeCameraNameVeiw.IpAndNameCamera;
                return;
            }

            TypeArchiveCameraVeiw = TypeCameraNameVeiw.OnlyIpCamera;
            ExceptionManager.Publish(new DontSupportTypeVeiwException());
        }

        //события по открытию контекстного меню
        private void TaskTree_MouseClick(object sender, MouseEventArgs e)
        {
            //чтобы в контекстном меню, была подсверчена нода, нужно сделать действие выбора ноды
            TaskTree.SelectedNode = TaskTree.GetNodeAt(e.X, e.Y);
        }

        /// <summary>
        /// клик по меню Сменить имя
        /// создаю окно с вводом Названия камеры
        /// </summary>
        private void tsRenameDevice_Click(object sender, EventArgs e)
        {
            // The camera is looked up by the selected node's Name. Group and directory nodes find
            // no configuration, so nothing is renamed for them.
            Configuration Conf = null;
            foreach (Configuration c in RSConfig)
            {
                if (c.ConfigurationID == TaskTree.SelectedNode.Name)
                {
                    Conf = c;
                    break;
                }
            }
            //сравниваем, нашлись ли мы
            if (Conf == null) return;
            else
            {
                //только в этом случае можно создавать окно и менять
                Rename ShowName = new Rename();
                // The dialog is prefilled with the current channel name. Only OK writes the new
                // name back and refreshes every camera title.
                ShowName.ChangeName = Conf.Device.ChannelName;
                if (ShowName.ShowDialog() == DialogResult.OK)
                {
                    Conf.Device.ChannelName = ShowName.ChangeName;
                    isConfigChanged = true;
                    //Обновляем
                    UpdateTextInTaskTree();
                }
            }
        }

        /// <summary>
        /// обновление по всему списку названий
        /// </summary>
        private void UpdateTextInTaskTree()
        {
            // Walks only the second tree level, where camera nodes keep their Configuration in
            // Tag, and rebuilds each title in the main-list style.
            foreach (TreeNode n in TaskTree.Nodes)
            {
                foreach (TreeNode t in n.Nodes)
                {
                    if (t.Tag is Configuration)
                    {
                        t.Text = ((Configuration) t.Tag).GetTitle(TypeMainCameraVeiw);
                    }
                }
            }
        }

        #endregion

        private void cbAutoSwitchCamerasMotionDetector_CheckedChanged(object sender, EventArgs e)
        {
            // Unlike the database fields, this option is written into currentServiceSettings at
            // once, and only when it differs.
            bool isChecked = ((CheckBox)sender).Checked;
            if (currentServiceSettings != null && isChecked != currentServiceSettings.AutoSwitchCamerasMotionDetector)
            {
                isConfOptionsChanged = true;
                currentServiceSettings.AutoSwitchCamerasMotionDetector = isChecked;
            }
        }

        private void btRestoreDatabase_Click(object sender, EventArgs e)
        {
            // Runs the external dbsync tool with the update command after a warning. The service
            // is stopped first if its stop button is enabled, and the start button stays disabled
            // during the run. Afterwards the service is started again whether or not dbsync
            // succeeded.
            var result = MessageBox.Show(Messages.RunDbSyncWarning, Messages.Warning, MessageBoxButtons.YesNo, MessageBoxIcon.Warning);
            if (result == DialogResult.Yes)
            {
                if (stopService.Enabled)
                {
                    stopService_Click(null, null);
                }

	            startService.Enabled = false;

                try
                {
                    string[] arguments;
                    var sArguments = GetArguments(out arguments);
                    var startInfo = new ProcessStartInfo("dbsync", sArguments);
                    var process = Process.Start(startInfo);
                    // WaitForExit blocks the window's thread until dbsync ends, so the form does
                    // not respond in the meantime.
                    process.WaitForExit();
                }
                catch (Exception ex)
                {
                    ExceptionManager.Publish(ex);
                    MessageBox.Show(Messages.RunDbSyncError, Messages.Error, MessageBoxButtons.OK, MessageBoxIcon.Error);
                }

                startService.Enabled = true;
                startService_Click(null, null);
            }
        }

        private string GetArguments(out string[] array)
        {
            // Builds dbsync's command line as one string and fills the array with the same
            // arguments, unquoted. For example, directories D:\A and D:\B give an array of length
            // 2*2+4 = 8: -dir, D:\A, -dir, D:\B, -sql, the connection string, -cmd, update. The
            // string reads -dir "D:\A"  -dir "D:\B" -sql "..." -cmd update.
            var args = new StringBuilder(1000);
            var dirs = GetDirectories();
            array = new string[dirs.Count()*2 + 4];
            var arg = "";
            int i = 0;
            if (dirs.Count() > 0)
            {
                foreach (var dir in dirs)
                {
                    // Each directory takes two array slots, the -dir switch and the raw path,
                    // while the string gets the escaped path in quotes.
                    args.Append(" -dir \"{0}\" ".Set(EscapeArgument(dir)));
                    array[i] = "-dir";
                    i++;
                    array[i] = dir;
                    i++;
                }
            }

            var dbServer = currentServiceSettings.dbServer;
            var dbName = currentServiceSettings.dbName;
            var dbLogin = currentServiceSettings.dbLogin;
            var dbPass = currentServiceSettings.dbPass;

            // The connection string is built from the server, database name, login and password in
            // currentServiceSettings. Only its string form is escaped and quoted.
            arg = "Data Source={0};Initial Catalog={1};Persist Security Info=True;User ID={2};Password={3}".Set(dbServer,
                dbName, dbLogin, dbPass);
            args.Append("-sql \"" + EscapeArgument(arg) + "\"");
            array[i] = "-sql";
            i++;
            array[i] = arg;
            i++;
	        // The closing switch pair is added to the string unquoted.
	        arg = " -cmd update";
	        array[i] = "-cmd";
	        i++;
            array[i] = "update";
            i++;
	        return args + arg;
        }

        private static string EscapeArgument(string value)
        {
            // Escapes text for use inside a double-quoted Windows command-line argument.
            // Backslashes before a quote are doubled, and the quote gets its own backslash.
            // Trailing backslashes are doubled because a closing quote follows them. For example,
            // C:\Rec\ becomes C:\Rec\\, so "C:\Rec\\" still ends at its quote. Null gives an empty
            // string.
            if (string.IsNullOrEmpty(value)) return value ?? "";
            var escaped = Regex.Replace(value, @"(\\*)""", @"$1$1\""");
            return Regex.Replace(escaped, @"(\\+)$", @"$1$1");
        }

        private IEnumerable<string> GetDirectories()
        {
            // Collects record-directory paths from the third tree level across all groups and
            // cameras, keeping each path once in the order first seen.
            var recDirList = new List<string>();

            if (TaskTree.Nodes.Count > 0)
            {
                // проходим по кореневым нодам, содержащим группы
                foreach (TreeNode nodeGroup in TaskTree.Nodes)
                {
                    if (nodeGroup.Nodes.Count > 0)
                    {
                        // проходим по нодам, содержащим камеры
                        foreach (TreeNode nodeChannel in nodeGroup.Nodes)
                        {
                            if (nodeChannel.Nodes.Count > 0)
                            {
                                // проходим по нодам, которые содержат директории. Их мы берем как есть - как нужно сохранить в БД
                                foreach (TreeNode nodeDir in nodeChannel.Nodes)
                                {
                                    var recDir = nodeDir.Text;
                                    // List.Contains compares strings ordinally, so D:\Rec and
                                    // d:\rec are kept as two entries.
                                    if (!recDirList.Contains(recDir))
                                        recDirList.Add(recDir);

                                }
                            }
                        }
                    }
                }
            }

            return recDirList;

        }

        private void cbProfile_SelectionChangeCommitted(object sender, EventArgs e)
        {
            // SelectionChangeCommitted fires for choices the user makes, not for the selection set
            // in code by Init_cbProfile. Profiles are matched by display text, and the camera
            // changes only when the profile key differs.
            var cam = CurrentCam.Device;
            foreach (var p in cam.AvailableProfiles)
            {
                if (p.ToString() == cbProfile.SelectedItem.ToString() && cam.CurrentProfile.ProfileKey != p.ProfileKey)
                {
                    cam.CurrentProfile = p;
					isConfigChanged = true;
                }
            }
        }

        private void Init_cbProfile(Peldatro.Camera.IAMCamera cam)
        {
            // Fills the profile combo with the camera's enabled profiles when the camera answers
            // IsAccessible(800, false) and lists at least one profile. Otherwise, or on any
            // exception, the combo is cleared and disabled.
            try
            {
                if (cam.conString.IsAccessible(800,false) && cam.AvailableProfiles.Count() > 0)
                {
                    // The combo and the refresh button are disabled while the list is rebuilt.
                    // They are enabled again only if the combo was enabled before.
                    var IsEnabled = cbProfile.Enabled;
                    if (cbProfile.Enabled)
                    {
                        bRfreshProfileInfo.Enabled = cbProfile.Enabled = false;
                    }
                    cbProfile.Items.Clear();
                    cbProfile.Items.AddRange(cam.AvailableProfiles.Where(p => p.IsEnable).Select(item => item.ToString()).ToArray());
                    cbProfile.SelectedItem = cam.CurrentProfile.ToString();

                    // A current profile that is not among the enabled ones leaves nothing
                    // selected. The first enabled profile then becomes current, and the change
                    // flag is set. With no enabled profile, First throws, and the catch disables
                    // the combo.
                    if (cbProfile.SelectedItem == null)
                    {
                        var profileInfo = cam.AvailableProfiles.Where(p => p.IsEnable).First();
                        cbProfile.SelectedItem = profileInfo.ToString();
                        cam.CurrentProfile = profileInfo;
                        isConfigChanged = true;
                    }

                    if (IsEnabled)
                    {
                        bRfreshProfileInfo.Enabled = cbProfile.Enabled = true;
                    }
                }
                else
                {
                    Disable_cbProfile();
                }
            }
            catch (Exception ex)
            {
                Disable_cbProfile();
                // The failure is published together with the camera's connection data.
                ExceptionManager.Publish(new LoadProfileListException(ex, cam.conString));
            }

        }

        void Disable_cbProfile()
        {
            // Clears the profile list and disables it together with the refresh button.
            cbProfile.Items.Clear();
            bRfreshProfileInfo.Enabled = cbProfile.Enabled = false;
        }

		private void MediaContainerCb_SelectedIndexChanged(object sender, EventArgs e)
		{
			// Compares the camera's container format with the chosen item in string form. The
			// string is converted back and stored only when they differ.
			if (CurrentCam.MediaContainer.ContainerFormatToString() != MediaContainerCb.SelectedItem.ToString())
			{
				isConfigChanged = true;
				CurrentCam.MediaContainer = (MediaContainerCb.SelectedItem as string).StringToContainerFormat();
			}
		}

    }
}
