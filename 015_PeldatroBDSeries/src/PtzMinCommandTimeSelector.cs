/*
 * A drop-down control for choosing a PTZ minimum command time in 50 ms steps, writing the choice
 * back to the bound PTZ object. Setting PTZ raises PTZ_Changed, whose handler (wired in the
 * constructor) refills the list, selects the entry matching the PTZ's current value, and enables
 * the control only when a PTZ is set. Choosing an entry stores its time in PTZ.MinCommandTime.
 */
using System;
using System.Windows.Forms;
using System.Collections.Generic;
using System.Linq;

namespace Peldatro.BDSeries
{
    public partial class PtzMinCommandTimeSelector : UserControl
    {
        private const UInt16 MinIncrement = 50;

        private class Item
        {
            public UInt16 MinCommandTime { get; private set; }

            public Item(UInt16 timeout)
            {
                MinCommandTime = timeout;
            }

            public override String ToString()
            {
                return "{0} {1}".Set(MinCommandTime, Messages.ShortMillisecond);
            }

			public override Int32 GetHashCode()
			{
				return MinCommandTime.GetHashCode();
			}

			public override bool Equals(object obj)
			{
				// Delegating to == makes a freshly built Item equal to the list entry with the
				// same time, which lets ComboBox.SelectedItem find it.
				return obj.IsNotNull() && obj.Is<Item>() && obj.To<Item>() == this;
			}

			public static Boolean operator ==(Item o1, Item o2)
			{
                if (o1.IsNull() && o2.IsNull()) return true;
                if (o1.IsNull() || o2.IsNull()) return false;

				return o1.MinCommandTime == o2.MinCommandTime;
			}

			public static Boolean operator !=(Item o1, Item o2)
			{
				return (o1 == o2).Not();
			}
        }

		public PtzMinCommandTimeSelector()
		{
			InitializeComponent();

			// PTZ is still null here, so this clears the selection and disables the control.
			InitalizeComboBox();
			PTZ_Changed += new EventHandler(PtzMinCommandTimeSelector_PTZ_Changed);
        }

		private PTZ _PTZ = null;

		public event EventHandler PTZ_Changed;
		public PTZ PTZ 
		{
			get
			{
				return _PTZ;
			}
			set
			{
				_PTZ = value;                
				OnPTZ_Changed(value);
			}
		}

		private void OnPTZ_Changed(PTZ value)
		{
			if (PTZ_Changed.IsNotNull()) PTZ_Changed(this, null);
		}

        protected override void OnLoad(EventArgs e)
        {
            base.OnLoad(e);
        }

		private void InitalizeComboBox()
		{
			var hasPTZ = this.PTZ.IsNotNull();
			if (hasPTZ)
			{
				FillComboBox();
                ComboBox.SelectedItem = new Item(PTZ.MinCommandTime);
            }
			else
			{
                ComboBox.SelectedIndex = -1;
            }

			Enabled = hasPTZ;
		}

		private void FillComboBox()
		{
			ComboBox.Items.Clear();
            var items = GetItems();
			items.ForEach(i => ComboBox.Items.Add(i));
		}

		private void PtzMinCommandTimeSelector_PTZ_Changed(object sender, EventArgs e)
		{
			InitalizeComboBox();
		}

        private static List<Item> GetItems()
        {
            // Integer division and the exclusive Range end mean a span of 100 to 1000 gives 18
            // items, 100 through 950.
            Int32 itemCount = (PTZ.MinCommandTime_MaxValue - PTZ.MinCommandTime_MinValue) / MinIncrement;
            var items = new List<Item>();
            foreach (Int32 incrementMi in Enumerable.Range(0, itemCount))
            {
                UInt16 time = ((object)(PTZ.MinCommandTime_MinValue + MinIncrement * incrementMi)).To<UInt16>();
                items.Add(new Item(time));
            }

            return items;
        }

		private void ComboBox_SelectedValueChanged(object sender, EventArgs e)
		{
			// The null check skips a cleared selection; programmatic selection also lands here and
			// writes the same value back.
			if (ComboBox.SelectedItem.IsNotNull()) PTZ.MinCommandTime = ComboBox.SelectedItem.To<Item>().MinCommandTime;
		}
	}
}
