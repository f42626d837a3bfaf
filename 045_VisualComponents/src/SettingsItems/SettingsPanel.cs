/*
 * Hosts a GroupControl built from a list of SettingItem and re-raises the group's value changes as
 * ControlValueChanged, first recording the group's validity. InitializePanel must be called to
 * create the group. It replaces any earlier content and shows a message label when the list is
 * null or empty.
 */
using System.Collections.Generic;
using System.ComponentModel;
using System.Drawing;
using System.Windows.Forms;
using System;
using System.Threading;

namespace VisualComponents.SettingsItems
{
    public class SettingsPanel : Panel
    {
        IContainer components;
        List<SettingItem> settings;
        private Color shadowColor = Color.Gold;
		private GroupControl group;
		private bool isValidValues = true;
		public List<SettingItem> Settings
		{
			get { return settings; }
		}
		
		[DefaultValue(typeof(Color),"Gold")]
		public Color ShadowColor 
		{
			get  {return shadowColor;}
			set {shadowColor = value;}
		}


        public bool IsValidValues
		{
			get { return isValidValues; }
		}
		
		private EventHandler ControlValueChangedEH;
		
		public event EventHandler ControlValueChanged
		{
			// Lock-free add: combine with the current delegate and swap it in only if no other
			// thread changed it meanwhile; otherwise retry with the newer value.
			add
			{
				EventHandler preveh;
				EventHandler currenteh = this.ControlValueChangedEH;
				do
				{
					preveh = currenteh;
					EventHandler neweh = (EventHandler)Delegate.Combine(preveh, value);
					currenteh = Interlocked.CompareExchange(ref this.ControlValueChangedEH,
															neweh,
															preveh);
				} while (currenteh != preveh);
			}
			remove
			{
				EventHandler preveh;
				EventHandler currenteh = this.ControlValueChangedEH;
				do
				{
					preveh = currenteh;
					EventHandler neweh = (EventHandler)Delegate.Remove(preveh, value);
					currenteh = Interlocked.CompareExchange(ref this.ControlValueChangedEH,
															neweh,
															preveh);
				} while (currenteh != preveh);
			}

		}


        public SettingsPanel()
        {
			InitializeComponent();
        }
		
		void InitializeComponent()
        {
            this.SuspendLayout();
            this.Name = "SettingsPanel";
            this.Size = new System.Drawing.Size(531, 378);
            this.ResumeLayout(false);
        }
		
		public void InitializePanel(string headerText, List<SettingItem> items)
		{
			isValidValues = true;
			this.Controls.Clear();
			// Keeps the caller's list itself, not a copy.
			this.settings = items;
			group = new GroupControl(headerText, items);
			if (items == null || items.Count == 0)
			{
				Label lb_noSettings = new Label();
				lb_noSettings.Text = Messages.NoSettings;
				// Centers the label vertically. With the default height of 378 and a 23-pixel
				// label, Top is 189 − 11.5 = 177.5, truncated to 177.
				lb_noSettings.Top = (int)(this.Height/2.0 - lb_noSettings.Height/2.0);
				lb_noSettings.Left = 5;
				lb_noSettings.AutoSize = true;
				this.Controls.Add(lb_noSettings);
				this.Dock = System.Windows.Forms.DockStyle.Fill;
				this.AutoSize = false;
			}
			else
			{
				group.Dock = System.Windows.Forms.DockStyle.Fill;
				group.ShadowColor = shadowColor;
			}
			// The group is added and subscribed in both branches.
			this.Controls.Add(group);
			group.ItemValueChanged += new EventHandler(group_ItemValueChanged);
		}
		
		void group_ItemValueChanged(object sender, EventArgs e)
		{
			// Validity is copied before the event is raised so handlers read the current
			// IsValidValues.
			this.isValidValues = group.IsValidValues;
			if (this.ControlValueChangedEH != null)
				this.ControlValueChangedEH(this,EventArgs.Empty);
				
		}

		protected override void Dispose(bool disposing)
        {
            if (disposing && (components != null))
            {
                components.Dispose();
            }
            base.Dispose(disposing);
        }
    }
}
