/*
 * Shows a message in a small borderless, always-on-top yellow window that closes when its label is
 * clicked or double-clicked, and can be moved or closed from another thread through Invoke. While
 * loaded it listens for MessageFilter hotkeys, and a form marked as a boundary message closes on
 * the magnification plus or minus shortcut. When shown, it gives focus back to the window that was
 * in the foreground when it was built.
 */
using System;
using System.Drawing;
using System.Windows.Forms;

using Microsoft.ApplicationBlocks.ExceptionManagement;

using VisualComponents;
using Peldatro.ApplicationEnviroment;

namespace EvbeVex
{
    public partial class UserMessageForm : Form
    {
        private bool isBoundaryMessage = false;
        public string MessageText
        {
            set
            {
                textLabel.Text = value;
            }
        }

        public Color MessageColor
        {
            set
            {
                textLabel.BackColor = value;
            }
        }

            public bool IsBoundaryMessage
        {
            get 
            { 
                return isBoundaryMessage; 
            }
            set
            {
                isBoundaryMessage = value;
            }
        }





        IntPtr foregroundWindowHwnd = IntPtr.Zero;

        public UserMessageForm()
        {
            System.Threading.Thread.CurrentThread.CurrentCulture = ApplicationEnviroment.AppCulture;
            System.Threading.Thread.CurrentThread.CurrentUICulture = ApplicationEnviroment.AppCulture;
            // Captured before InitializeComponent, so this form cannot yet be the foreground
            // window.
            foregroundWindowHwnd = VideoSource.ToolsClass.GetForegroundWindow();
            InitializeComponent();

            this.Icon = OEMResources.Items.FormIcon;
            // Reading Handle creates the window handle now, which Invoke in SetLocation and
            // CloseForm needs before the form is shown.
            IntPtr handle = this.Handle;
        }

        private void UserMessageForm_Load(object sender, EventArgs e)
        {
            // Paired with the removal in FormClosing, so the event stops calling this form once it
            // closes.
            MessageFilter.ShorticutPressedEvent += new ShorticutPressed(MessageFilter_ShorticutPressedEvent);
        }

        private void UserMessageForm_Shown(object sender, EventArgs e)
        {
            // Skips when no window was captured or when the captured window is this form.
            if (foregroundWindowHwnd != IntPtr.Zero && foregroundWindowHwnd != this.Handle)
            {
            VideoSource.ToolsClass.SetForegroundWindow(foregroundWindowHwnd);
            }
        }

        private void UserMessageForm_FormClosing(object sender, FormClosingEventArgs e)
        {
            MessageFilter.ShorticutPressedEvent -= new ShorticutPressed(MessageFilter_ShorticutPressedEvent);
        }

        public void SetLocation(int top, int left)
        {
            // Runs the move on the form's UI thread; Invoke waits until it has finished.
            this.Invoke(new SetBoundsDelegate(InternalSetLocation), new object[] { top, left });
        }

        private delegate void SetBoundsDelegate(int top, int left);

        private void InternalSetLocation(int top, int left)
        {
            Top = top;
            Left = left;
        }


        private delegate void CloseFormDelegate();

        public void CloseForm()
        {
            Invoke(new CloseFormDelegate(this.Close));
        }

        private void textLabel_Click(object sender, EventArgs e)
        {
            Close();
        }

        private void textLabel_DoubleClick(object sender, EventArgs e)
        {
            Close();
        }

        private bool MessageFilter_ShorticutPressedEvent(ShorticutKeys hotKey)
        {
            // Forms that are not boundary messages return false for every hotkey.
            if (!isBoundaryMessage)
            {
                return false;
            }

            try
            {
                switch (hotKey)
                {
                    case ShorticutKeys.MagScalePlus:
                    case ShorticutKeys.MagScaleMinus:
                        Close();
                        return true;
                }
            }
            catch (Exception ex)
            {
                // If closing throws, the error is published and true is still returned.
                ExceptionManager.Publish(new ShorticutEventProcessingException(hotKey, ex));
                return true;
            }

            return false;
        }
    }
}
