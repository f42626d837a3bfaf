/*
 * User control listing a camera's profiles in a grid, with a checkbox marking the current one, and
 * letting the user enable, disable or edit them. DrawProfileSettings copies the given profiles and
 * fills the grid; from then on grid row i stands for NewAvailableProfiles[i]. Selecting an enabled
 * row makes it the current profile, and the buttons enable or disable profiles under a count limit
 * and, when NeedPriviosProfileActivate is set, an in-order rule. Changes are made on the copies
 * and reported through AvailableProfileChanged for the owner to apply.
 */
using System;
using System.Collections.Generic;
using System.Data;
using System.Drawing;
using System.Windows.Forms;
using System.Linq;

namespace Peldatro.Camera
{
    public partial class ProfileSettings : UserControl
    {
        //Событие при изменении доступных профилей
        public event AvailableProfileChanged AvailableProfileChanged=(sender, operation)=>{};
        /// <summary>
        /// A clone of the profile given to DrawProfileSettings, later replaced by the list entry of
        /// the selected enabled row.
        /// </summary>
        public ProfileInfo NewCurrentProfile { get; set; }
        //максимально кол-во активных профилей
        public int MaxActiveProfileCount { get; set; }
        /// <summary>
        /// When true, the messages that block out-of-order enabling and disabling the first profile
        /// are skipped; the cascade in btDel_Click does not look at it.
        /// </summary>
        public bool NonStandartProfileCombination { get; set; }
        public bool NeedPriviosProfileActivate { get; set; }
        public List<ProfileInfo> NewAvailableProfiles = new List<ProfileInfo>();

        /// <summary>
        /// These three flags only narrow what SetButtonState allows; they never enable a button on
        /// their own.
        /// </summary>
        private bool isAddButtonEnable = true;
        public bool IsAddButtonEnable
        {
            get { return isAddButtonEnable; }
            set { isAddButtonEnable = value; }
        }

        private bool isDelButtonEnable = true;
        public bool IsDelButtonEnable
        {
            get { return isDelButtonEnable; }
            set { isDelButtonEnable = value; }
        }

        private bool isEditEnable = true;
        public bool IsEditEnable
        {
            get { return isEditEnable; }
            set { isEditEnable = value; }
        }


        public ProfileSettings()
        {
            InitializeComponent();
            btAdd.Enabled = isAddButtonEnable;
            btDel.Enabled = isDelButtonEnable;
        }

        /// <summary>
        /// Must run before the buttons are used: it fills NewAvailableProfiles, and it attaches the
        /// selection handler only after the rows are filled, so building the grid does not change
        /// the current profile.
        /// </summary>
        public void DrawProfileSettings(List<ProfileInfo> availableProfiles, ProfileInfo currentProfile)
        {
            NewCurrentProfile = (ProfileInfo)currentProfile.Clone();
            NewAvailableProfiles.Clear();
            foreach (var profile in availableProfiles)
            {
                NewAvailableProfiles.Add((ProfileInfo)profile.Clone());
            }              
            dgProfiles.Rows.Add(NewAvailableProfiles.Count);
            for (int i = 0; i < NewAvailableProfiles.Count; i++)
            {
                ProfileInfo profile = NewAvailableProfiles[i];
                dgProfiles[0, i].Value = profile.Name;
                // Profiles are matched by key, not by reference, since the current profile and the
                // list hold separate clones.
                if (profile.ProfileKey == NewCurrentProfile.ProfileKey)
                {
                    dgProfiles[1, i].Value = true;
                    dgProfiles.Rows[i].Selected = true;
                }
                else
                {
                    dgProfiles[1, i].Value = false;
                    dgProfiles.Rows[i].Selected = false;
                }
                UpdateDataRowStyle(dgProfiles.Rows[i], profile);
            }
            SetButtonState(NewCurrentProfile);
            dgProfiles.SelectionChanged += new EventHandler(dgProfiles_SelectionChanged);
        }
        

        private void UpdateDataRowStyle(DataGridViewRow row, ProfileInfo profile)
        {
            if (profile.IsEnable)
            {
                row.DefaultCellStyle.ForeColor = Color.Black;
            }
            else
            {
                row.DefaultCellStyle.ForeColor = Color.Gray;
            }
        }

        void dgProfiles_SelectionChanged(object sender, EventArgs e)
        {
            SetCurrentProfile();
        }

        /// <summary>
        /// Only an enabled selected profile moves the checkmark and NewCurrentProfile; selecting a
        /// disabled row leaves both as they are but still updates the buttons for that row.
        /// </summary>
        private void SetCurrentProfile()
        {
            foreach (DataGridViewRow row in dgProfiles.Rows)
            {
                if ((dgProfiles.SelectedRows.Count > 0) && (NewAvailableProfiles[dgProfiles.SelectedRows[0].Index].IsEnable))
                {
                    if (row.Index == dgProfiles.SelectedRows[0].Index)
                    {
                        dgProfiles[1, row.Index].Value = true;
                        NewCurrentProfile = NewAvailableProfiles[row.Index];
                    }
                    else 
                    {
                        dgProfiles[1, row.Index].Value = false;
                    }
                }
            }
            if (dgProfiles.SelectedRows.Count > 0)
            {
                SetButtonState(NewAvailableProfiles[dgProfiles.SelectedRows[0].Index]);
            }
        }

        /// <summary>
        /// For example, a disabled profile allows only Add, and an enabled one only Delete and
        /// Edit.
        /// </summary>
        private void SetButtonState(ProfileInfo profile)
        {
            btAdd.Enabled = !profile.IsEnable && isAddButtonEnable;
            btDel.Enabled = profile.IsEnable && isDelButtonEnable;
            btEdit.Enabled = profile.IsEnable && isEditEnable;
        }

        private void btEdit_Click(object sender, EventArgs e)
        {
            int dgProfIndex = dgProfiles.SelectedRows[0].Index;
            if (NewAvailableProfiles[dgProfIndex].IsEnable)
            {
                ProfileSettingForm formProfileSetting = new ProfileSettingForm(NewAvailableProfiles[dgProfIndex], isEditEnable);
                if (formProfileSetting.ShowDialog() == DialogResult.OK)
                {
                    // The edited clone replaces the list entry, and the owner receives it with
                    // ResolutionChanged.
                    NewAvailableProfiles[dgProfIndex] = formProfileSetting.NewProfile;
                    if (AvailableProfileChanged != null)
                    {
                        AvailableProfileChanged(formProfileSetting.NewProfile, AvailableProfileOperation.ResolutionChanged);
                    }
                }
            }
        }

        private void btAdd_Click(object sender, EventArgs e)
        {
            //Не добавляем профиль, если превышено кол-во активных профилей и подсказку об этом пользователю         
            if (NewAvailableProfiles.Where(p => p.IsEnable).Count() >= MaxActiveProfileCount)
            {
                // The limit counts enabled profiles, so with MaxActiveProfileCount 2 and two
                // enabled, nothing more can be added.
                MessageBox.Show(Messages.MaxProfileCount);
                return;    
            }
            //профиль необходимо активировать с последовательным включением, в противном случае выводим подсказку
            int dgProfIndex = dgProfiles.SelectedRows[0].Index;
            // Example with four profiles: selecting index 2 while index 1 is disabled is refused;
            // index 0 and the last index, 3, are never refused by this check.
            if (NeedPriviosProfileActivate && dgProfIndex - 1 >= 0 && dgProfIndex < NewAvailableProfiles.Count() - 1 &&
                !NewAvailableProfiles[dgProfIndex - 1].IsEnable && !NonStandartProfileCombination)
            {
                MessageBox.Show(Messages.NeedPreviousProfile);
                return;
            }
            NewAvailableProfiles[dgProfIndex].IsEnable = true;
            // Enabling first lets SetCurrentProfile accept the selected row, so the new profile
            // becomes current and is what the event reports.
            SetCurrentProfile();
            UpdateDataRowStyle(dgProfiles.SelectedRows[0], NewAvailableProfiles[dgProfIndex]);
            if (AvailableProfileChanged != null)
            {
                AvailableProfileChanged(NewCurrentProfile, AvailableProfileOperation.ProfileAdded);
            }
        }

        private void btDel_Click(object sender, EventArgs e)
        {
            //отключение профиля разрешается, если это не последний доступный профиль
            if (NewAvailableProfiles.Where(p => p.IsEnable).Count() > 1)
            {
                //удаление текущего профиля
                int dgProfIndex = dgProfiles.SelectedRows[0].Index;
                bool currentSelected = false;
                bool isProfileDeleted = false;
                // Disabling the first profile is refused while the last profile is disabled;
                // nothing is changed then.
                if (NeedPriviosProfileActivate && dgProfIndex == 0 && !NewAvailableProfiles[NewAvailableProfiles.Count - 1].IsEnable && !NonStandartProfileCombination)
                    MessageBox.Show(Messages.ImpossibleDisableAllProfiles);
                else
                {
                    NewAvailableProfiles[dgProfIndex].IsEnable = false;
                    // Changing Selected raises SelectionChanged, so SetCurrentProfile runs again
                    // as rows are deselected here and selected below.
                    dgProfiles.Rows[dgProfIndex].Selected = false;
                    isProfileDeleted = true;
                }
                //в случае многопрофильного режима отключаются последующие профили, кроме последнего
                for (int i = 0; i < NewAvailableProfiles.Count; i++)
                {
                    // Example: four profiles all enabled, delete index 1: index 2 is disabled here
                    // too, index 3, the last, is kept, and row 0, the first enabled one, is
                    // selected.
                    if (isProfileDeleted && NeedPriviosProfileActivate && i > dgProfIndex && i < NewAvailableProfiles.Count - 1 && NewAvailableProfiles[i].IsEnable)
                        NewAvailableProfiles[i].IsEnable = false;
                    if (NewAvailableProfiles[i].IsEnable && !currentSelected)
                    {
                        dgProfiles.Rows[i].Selected = true;
                        currentSelected = true;
                    }
                    UpdateDataRowStyle(dgProfiles.Rows[i], NewAvailableProfiles[i]);
                }
                // No event is raised when the deletion was refused.
                if (isProfileDeleted && AvailableProfileChanged != null)
                {
                    AvailableProfileChanged(NewCurrentProfile, AvailableProfileOperation.ProfileDeleted);
                }
            }
            else
                MessageBox.Show(Messages.ImpossibleDisableAllProfiles, Messages.WarningTitle, MessageBoxButtons.OK, MessageBoxIcon.Warning);
        }

    }
}
