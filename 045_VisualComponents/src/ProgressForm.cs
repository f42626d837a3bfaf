/*
 * A progress dialog with a message label, a progress bar and a Cancel button. Pressing Cancel or
 * closing the window disables the button and raises CancelButtonClick at most once. While
 * IsOnlyProgramClose is set, closing is refused until the caller sets ProgramCloseFlag.
 */
using System;
using System.Windows.Forms;
namespace VisualComponents
{
	public class ProgressForm : System.Windows.Forms.Form
	{
        private EventHandler cancelButtonClick;
		private bool isOnlyProgramClose = false;
		private bool programCloseFlag = false;

		private System.Windows.Forms.Button btCancel;
		private System.Windows.Forms.ProgressBar processProgress;
		private System.Windows.Forms.Label lbMessage;
		private System.ComponentModel.IContainer components;

		private string formCaption = "";
		private string formMessage = "";

		public event System.EventHandler CancelButtonClick
		{
			[System.Runtime.CompilerServices.MethodImpl(System.Runtime.CompilerServices.MethodImplOptions.Synchronized)]
			add
			{
				// Removing before adding keeps a handler from being subscribed twice; Synchronized
				// serialises the accessors.
				cancelButtonClick-=value;
				cancelButtonClick+=value;
			}
			[System.Runtime.CompilerServices.MethodImpl(System.Runtime.CompilerServices.MethodImplOptions.Synchronized)]
			remove
			{
				cancelButtonClick-=value;
			}
		}

		public bool IsOnlyProgramClose
		{
			get{return isOnlyProgramClose;}
			set{isOnlyProgramClose=value;}
		}

		public bool ProgramCloseFlag
		{
			get{return programCloseFlag;}
			set{programCloseFlag=value;}
		}

		public string FormCaption
		{
			get{return formCaption;}
			set
			{
				if(formCaption!=value)
				{
					formCaption=value;
					this.Text=value;
				}
			}
		}
		
        public System.Windows.Forms.ProgressBarStyle ProgressStyle
		{
            get { return this.processProgress.Style; }
            set { this.processProgress.Style = value; }
		}
		
		public string FormMessage
		{
			get{return formMessage;}
			set
			{
				if(formMessage!=value)
				{
					formMessage=value;
					lbMessage.Text=value;
				}
			}
		}
		public bool CancelButtonVisible
		{
			get{return btCancel.Visible;}
			// Hiding Cancel also hides the title-bar control box.
			set{this.ControlBox=btCancel.Visible=value;}
		}
		
		public ProgressForm()
		{
			InitializeComponent();
            this.Icon = OEMResources.Items.FormIcon;
			// Caches the designer text so the setters compare against what is shown.
			formCaption=this.Text;
			formMessage=lbMessage.Text;
		}

		private void btCancel_Click(object sender, System.EventArgs e)
		{
			btCancel.Enabled=false;
			OnCancelButtonClick(sender, e);
		}

		private void ProgressForm_FormClosing(object sender, System.Windows.Forms.FormClosingEventArgs e)
		{
			if(btCancel.Enabled)
			{
				btCancel.Enabled=false;
				// Null EventArgs are passed here, so handlers must cope with e being null.
				OnCancelButtonClick(btCancel, null);
			}
			// The close is refused until the program sets ProgramCloseFlag, even after the cancel
			// event has fired.
			if(isOnlyProgramClose && !programCloseFlag)
			{
				e.Cancel=true;
			}
		}
		
		private void OnCancelButtonClick(object sender, EventArgs e)
		{
			if(cancelButtonClick!=null)
                cancelButtonClick.Invoke(sender, e);
		}
		#region Windows Form Designer generated code
		protected override void Dispose( bool disposing )
		{
			if (disposing && (components != null))
			{
				components.Dispose();
			}
			base.Dispose( disposing );
		}
		private void InitializeComponent() {
            System.ComponentModel.ComponentResourceManager resources = new System.ComponentModel.ComponentResourceManager(typeof(ProgressForm));
			this.btCancel = new System.Windows.Forms.Button();
			this.processProgress = new System.Windows.Forms.ProgressBar();
			this.lbMessage = new System.Windows.Forms.Label();
			this.SuspendLayout();
			// 
			// btCancel
			// 
			this.btCancel.DialogResult = System.Windows.Forms.DialogResult.Cancel;
			resources.ApplyResources(this.btCancel, "btCancel");
			this.btCancel.Name = "btCancel";
			this.btCancel.UseVisualStyleBackColor = true;
			this.btCancel.Click += new System.EventHandler(this.btCancel_Click);
			// 
			// processProgress
			// 
			resources.ApplyResources(this.processProgress, "processProgress");
			this.processProgress.Name = "processProgress";
			// 
			// lbMessage
			// 
			resources.ApplyResources(this.lbMessage, "lbMessage");
			this.lbMessage.Name = "lbMessage";
			// 
			// ProgressForm
			// 
			this.AcceptButton = this.btCancel;
            resources.ApplyResources(this, "$this");
            this.AutoScaleMode = System.Windows.Forms.AutoScaleMode.Font;
			this.CancelButton = this.btCancel;
			this.Controls.Add(this.lbMessage);
			this.Controls.Add(this.processProgress);
			this.Controls.Add(this.btCancel);
            this.FormBorderStyle = System.Windows.Forms.FormBorderStyle.Fixed3D;
			this.MaximizeBox = false;
			this.MinimizeBox = false;
			this.Name = "ProgressForm";
			this.ShowInTaskbar = false;
			this.FormClosing += new System.Windows.Forms.FormClosingEventHandler(this.ProgressForm_FormClosing);
			this.ResumeLayout(false);
			this.PerformLayout();

		}
		#endregion
	}
}
