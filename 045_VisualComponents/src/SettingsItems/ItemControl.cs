/*
 * Builds one row of a settings editor: a name label followed by an input control picked by the
 * SettingItem's Type (checkbox, combo box, numeric, text, IP address or date). The constructor
 * creates and places the input and hooks its change and Leave events to control_ValueChanged. That
 * handler reads the input back into the item's Value and then raises ValueChanged. Clicks on the
 * label or input are re-raised as this control's MouseClick. GetWidths reports the row's column
 * widths, and SetWidths applies shared widths by moving and stretching the input and resizing the
 * row.
 */
using System.Drawing;
using System.Windows.Forms;
using System;
using VisualComponents.ShadowedComponents;
using Microsoft.ApplicationBlocks.ExceptionManagement;
namespace VisualComponents.SettingsItems
{
	internal class ItemControl : UserControl
	{
		System.Windows.Forms.Label lbItemName;
		SettingItem item;
		Control inputControl;
		int[] partSizeArray;
		private GroupControl parent;
		private EventHandler valueChanged;
		private Color shadowColor = Color.Gold;
		
		public SettingItem Item
		{
			get { return this.item; }
		}

		
		public Control InputControl 
		{
			get { return this.inputControl; }
		}
		
		/// <summary>
		/// Hides Control.Parent, so setting it only stores the owning group and does not move the
		/// control in the WinForms tree.
		/// </summary>
		public GroupControl Parent 
		{
			get { return this.parent; }
			set { this.parent = value; }
		}
		
		public string Name 
		{
			get
			{
				if (item == null)
					return "";
				else
					return item.Name;
			}
		}
		
		public Color ShadowColor
		{
			get { return shadowColor; }
			set { 
				shadowColor = value; 
				if (inputControl != null && inputControl is ShadowedContainer)
				{
					((ShadowedContainer)inputControl).ShadowColor = value;
				}
			}
		}

		public event EventHandler ValueChanged
		{
			add
			{
				// Removing before adding keeps a handler from being attached twice.
				valueChanged -= value;
				valueChanged += value;
			}
			remove { valueChanged -= value; }
		}

		protected void OnValueChanged()
		{
			if (valueChanged != null)
				valueChanged(this, EventArgs.Empty);
		}

		
		public ItemControl()
		{
			InitializeComponent();
		}
		
		/// <summary>
		/// parItem must not be null, and its Value must be boxed as the type its Type expects
		/// (bool, int, a number convertible to decimal, or DateTime), since it is cast or converted
		/// without checks.
		/// </summary>
		public ItemControl(SettingItem parItem, GroupControl parent) : this()
		{
			this.Parent = parent;
			this.item = parItem;
			lbItemName.Text = this.item.Name;
			switch (this.item.Type) 
			{
				case SettingType.Boolean :
				case SettingType.CheckBox :
					this.lbItemName.Location = new System.Drawing.Point(5, 3);
					CheckBox checkBox = new System.Windows.Forms.CheckBox();
					checkBox.Checked = (bool)this.item.Value;
					checkBox.CheckedChanged += new EventHandler(control_ValueChanged);
					checkBox.Location = new System.Drawing.Point(this.lbItemName.Location.X + this.lbItemName.Width + 5,0);
					checkBox.Width = 13;
					checkBox.Height = 21;
					this.inputControl = checkBox;
					break;
				case SettingType.Enumeration :
					ComboBox comboBox = new System.Windows.Forms.ComboBox();
					for (int i = 0;i<item.EnumValues.Length;i++)
					{
						comboBox.Items.Add(item.EnumValues[i]);
					}
					// The default enumeration value -1 leaves no selection; any other value must
					// be a valid index into EnumValues.
					comboBox.SelectedIndex = (int)item.Value;
					comboBox.SelectedIndexChanged += new EventHandler(control_ValueChanged);
					comboBox.DropDownStyle = System.Windows.Forms.ComboBoxStyle.DropDownList;
					comboBox.Location = new System.Drawing.Point(this.lbItemName.Location.X + this.lbItemName.Width + 5,0);
					this.inputControl = comboBox;
					break;
				case SettingType.Numeric :
					NumericUpDownShadowed nu = new NumericUpDownShadowed();
					if (item.DecimalPlaces > 0)
						nu.DecimalPlaces = item.DecimalPlaces;
					decimal min = new decimal(0);
					if (item.Minimum != null)
						min = Convert.ToDecimal(item.Minimum);
					nu.Minimum = min;
					// With all three 32-bit parts set to -1 and scale 0, every bit of the 96-bit
					// integer is set, so the bound is the largest decimal when Maximum is missing.
					decimal max = new decimal(-1,-1,-1,false,0);
					if (item.Maximum != null)
						max = Convert.ToDecimal(item.Maximum);
					nu.Maximum = max;
					nu.Value = Convert.ToDecimal(item.Value);
					nu.ValueChanged += new EventHandler(control_ValueChanged);
					// Both ValueChanged and Leave write back, so the item is updated on each edit
					// and again when focus leaves.
					nu.Leave += new EventHandler(control_ValueChanged);
					nu.ShadowColor = shadowColor;
					this.inputControl = nu;
					this.inputControl.Location = new System.Drawing.Point(this.lbItemName.Location.X + this.lbItemName.Width + 5,0);
					// The extra 4 pixels are the shadow margin of a ShadowedContainer, 2 on each
					// side with its default ShadowSize.
					inputControl.Width += 4;
					break;
				case SettingType.String :
					TextBoxShadowed tb = new TextBoxShadowed();
					tb.Text = item.Value.ToString();
					tb.TextChanged += new EventHandler(control_ValueChanged);
					tb.Leave += new EventHandler(control_ValueChanged);
					int value = Int32.MaxValue;
					if (item.Maximum != null)
						value = (int)item.Maximum;
					tb.MaxLength = value;
					tb.ShadowColor = shadowColor;
					this.inputControl = tb;
					this.inputControl.Location = new System.Drawing.Point(this.lbItemName.Location.X + this.lbItemName.Width + 5,0);
					inputControl.Width += 4;
					break;
				case SettingType.IPAddress :
					IPTextBoxShadowed tbp = new IPTextBoxShadowed();
					tbp.Text = item.Value.ToString();
					tbp.TextChanged += new EventHandler(control_ValueChanged);
					tbp.Leave += new EventHandler(control_ValueChanged);
					tbp.ShadowColor = shadowColor;
					if (item.Minimum != null)
						tbp.Minimum = item.Minimum.ToString();
					if (item.Maximum != null)
						tbp.Maximum = item.Maximum.ToString();
					this.inputControl = tbp;
					this.inputControl.Location = new System.Drawing.Point(this.lbItemName.Location.X + this.lbItemName.Width + 5,0);
					inputControl.Width += 4;
					break;
				case SettingType.DateTime :
					DateTimePickerShadowed dtp = new DateTimePickerShadowed();
					dtp.Format = DateTimePickerFormat.Long;
					dtp.Value = (DateTime)item.Value;
					dtp.ValueChanged += new EventHandler(control_ValueChanged);
					dtp.Leave += new EventHandler(control_ValueChanged);
					dtp.ShadowColor = shadowColor;
					if (item.Minimum != null)
						dtp.MinDate = (DateTime)item.Minimum;
					if (item.Maximum != null)
						dtp.MaxDate = (DateTime)item.Maximum;
					this.inputControl = dtp;
					this.inputControl.Location = new System.Drawing.Point(this.lbItemName.Location.X + this.lbItemName.Width + 5,0);
					inputControl.Width += 4;
					break;
			}
			this.Controls.Add(inputControl);
			// Holds the label width, the input width and a fixed 15-pixel third part; SetWidths
			// adds all three into the row width.
			partSizeArray = new int[] {this.lbItemName.Width, this.inputControl.Width, 15};
			foreach (Control cont in this.Controls)
			{
				// Each child forwards its clicks, so a click anywhere in the row raises this
				// control's MouseClick.
				cont.MouseClick += new MouseEventHandler(InvokeMouseClick);
			}
			if (inputControl != null)
				this.MinimumSize = new Size(inputControl.Width, this.inputControl.Height);
			// Turned off so that the width set later by SetWidths stays as given.
			this.AutoSize = false;
		}
		
		/// <summary>
		/// The value written depends on the input: bool for checkboxes, the selected index for
		/// enumerations, decimal for numeric, the text for strings and IP addresses, and DateTime
		/// for dates.
		/// </summary>
		private void control_ValueChanged(object sender, EventArgs e)
		{
			try
			{
				object value = null;
				if (item != null)
				{
					switch (item.Type)
					{
						case SettingType.Boolean :
						case SettingType.CheckBox :
							value = (inputControl as CheckBox).Checked;
							break;
						case SettingType.Enumeration:
							value = (inputControl as ComboBox).SelectedIndex;
							break;
						case SettingType.Numeric :
							value = (inputControl as NumericUpDownShadowed).Value;
							break;
						case SettingType.String:
							value = (inputControl as TextBoxShadowed).Text;
							break;
						case SettingType.IPAddress:
							value = (inputControl as IPTextBoxShadowed).Text;
							break;
						case SettingType.DateTime:
							value = (inputControl as DateTimePickerShadowed).Value;
							break;
					}
				}
				item.Value = value;
				OnValueChanged();
			}
			catch(Exception exp)
			{
				// Exceptions are published through ExceptionManager instead of escaping into event
				// dispatch, and when reading or storing fails ValueChanged is not raised.
				ExceptionManager.Publish(exp);
			}
		}
			
		void InitializeComponent()
		{
			this.SuspendLayout();
			lbItemName = new System.Windows.Forms.Label();
			lbItemName.AutoSize = true;
			lbItemName.Location = new System.Drawing.Point(5,5);
			this.Controls.Add(lbItemName);
			this.AutoScaleMode = AutoScaleMode.Font;
			this.AutoSize = true;
			this.AutoSizeMode = System.Windows.Forms.AutoSizeMode.GrowAndShrink;
			this.Size = new Size(0,0);
			this.ResumeLayout(false);
		}

		protected override void Dispose(bool disposing)
		{
			base.Dispose(disposing);
		}

		private void InvokeMouseClick(object sender, MouseEventArgs e)
		{
			this.OnMouseClick(e);
		}


		/// <summary>
		/// Returns the stored array itself, not a copy.
		/// </summary>
		public int[] GetWidths()
		{
			return partSizeArray;
		}
		
		public void SetWidths(int[] widths)
		{
			// Plain controls sit at widths[0]+12 and shadowed inputs at widths[0]+10. The shadowed
			// input's inner control is inset 2 pixels, so every inner edge lines up at
			// widths[0]+12.
			if (this.inputControl is CheckBox || this.inputControl is ComboBox)
			{
				this.inputControl.Location = new System.Drawing.Point(widths[0]+12,0);
			}
			else
			{
				inputControl.Location = new Point(widths[0]+10,0);
			}
			inputControl.Width = widths[1];
			if (this.inputControl is ShadowedContainer)
				inputControl.Width += 4;
			int total = 0;
			foreach (int part in widths)
			{
				total += part;
			}
			// Each part also adds 6 pixels: widths {80, 120, 15} give 215 + 3 × 6 = 233.
			this.Width = total + widths.Length*6;
		}

		internal void ToggleControl(bool enable)
		{
			if (enable)
				this.inputControl.Enabled = true;
			else
				this.inputControl.Enabled = false;
		}
	}
}
