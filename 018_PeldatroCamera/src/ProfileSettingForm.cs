/*
 * Dialog that edits a clone of a profile in a property grid; NewProfile returns the edited clone,
 * so the caller's object stays untouched unless it takes the result after OK.
 */
using System.Drawing;
using System.Windows.Forms;

namespace Peldatro.Camera
{
    public partial class ProfileSettingForm : Form
    {
        public ProfileInfo NewProfile {get { return (ProfileInfo) ProfileProperty.SelectedObject;} }
          
        public ProfileSettingForm(ProfileInfo profile, bool isEditEnable = true)
        {
            InitializeComponent();
            Icon = OEMResources.Items.FormIcon;
            MaximizeBox = false;
            ProfileProperty.SelectedObject = (ProfileInfo)profile.Clone();
            ProfileProperty.PropertyValueChanged += new PropertyValueChangedEventHandler(ProfileProperty_PropertyValueChanged);
            ProfileProperty.Enabled = isEditEnable;
        }

        private void ProfileProperty_PropertyValueChanged(object s, PropertyValueChangedEventArgs e)
        {
            // Refreshing after each change makes the grid ask for properties again, so filtered
            // properties appear or hide to match the new value.
            ProfileProperty.Refresh();
        }        
    }
}
