/*
 * Edits a time of day through two small text boxes, one for hours and one for minutes, and keeps a
 * DateTime value inside a minimum and maximum range. Keystrokes in each box are filtered and
 * clamped as they are typed, and leaving a box commits its text to Value, then rewrites both boxes
 * in H:mm form. Apart from the constructor, only the Value setter assigns the stored time; it also
 * refreshes the boxes through Text and raises ValueChanged. Focus, arrow keys and mouse clicks are
 * routed between the two boxes so they act as one field, and the layout is recomputed whenever the
 * control's size changes.
 */
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Drawing.Design;
using System.Drawing;
using System.Windows.Forms;

namespace VisualComponents
{
    public partial class TimePicker : TextBox
    {
        /// <summary>
        /// Current time; only the constructor and the Value setter assign it.
        /// </summary>
        private DateTime dateTime;
        /// <summary>
        /// Lower and upper bounds; the Value setter ignores any value outside them, and the
        /// clamping code reads their Hour, Minute and Day parts.
        /// </summary>
        private DateTime minDateTime;
        private DateTime maxDateTime;

        /// <summary>
        /// Обработчик Value changed событий
        /// </summary>
        private EventHandler valueChanged;

        /// <summary>
        /// Событие Value changed
        /// </summary>
        [Browsable(true)]
        public event EventHandler ValueChanged
        {
            // Lock-free subscription: the combined delegate is swapped in only if the field still
            // holds the delegate read at the start of this pass, and the loop retries when another
            // thread changed it in between.
            add
            {
                EventHandler previous;
                EventHandler current = this.valueChanged;
                do
                {
                    previous = current;
                    EventHandler updated = (EventHandler)Delegate.Combine(previous, value);
                    current = System.Threading.Interlocked.CompareExchange<EventHandler>(ref this.valueChanged, updated, previous);
                }
                while ((current != previous));
            }
            // Same compare-and-retry loop as add, with the handler removed instead of combined.
            remove
            {
                EventHandler previous;
                EventHandler current = this.valueChanged;
                do
                {
                    previous = current;
                    EventHandler updated = (EventHandler)Delegate.Remove(previous, value);
                    current = System.Threading.Interlocked.CompareExchange<EventHandler>(ref this.valueChanged, updated, previous);
                }
                while ((current != previous));
            }
        }
        
        public override string Text
        {
            // Joins the two boxes, so a half-typed entry reads as, for example, "7:" or "12:5".
            get
            {
                return txtbxHours.Text + ":" + txtbxMinutes.Text;
            }
            set
            {
                // In the designer, assignments are ignored, which keeps design-time text out of
                // the boxes.
                if (!DesignMode)
                {
                    if (value != "" && value!=null)
                    {
                        // Expects hours and minutes separated by ':'; each part goes into its box
                        // unchanged, without range checks.
                        string[] tempValue = value.Split(':');
                        txtbxHours.Text = tempValue[0];
                        txtbxMinutes.Text = tempValue[1];
                    }
                    else
                    {
                        // Null or empty resets the boxes to "0" and "00".
                        txtbxHours.Text = "0";
                        txtbxMinutes.Text = "00";
                    }
                }
            }
        }
        
        public DateTime Value
        {
            get
            {
                return dateTime;
            }
            // Values outside [MinValue, MaxValue] are dropped without notice. For any accepted
            // value ValueChanged fires, even when it equals the stored time, but the text is
            // rewritten only when the time changed.
            set
            {
                if (value >= minDateTime && value <= maxDateTime)
                {
                    if (dateTime != value)
                    {
                        dateTime = value;
                        // When the value equals the maximum and its time is midnight, the boxes
                        // show "24:00" rather than "0:00", marking the end of the range's last
                        // day.
                        if (dateTime == maxDateTime)
                            if (Value.ToString("H:mm") == "0:00")
                                Text = "24:00";
                            else
                                Text = Value.ToString("H:mm");
                        else
                            Text = Value.ToString("H:mm");
                    }
                        
                    if (valueChanged != null)
                    {
                        valueChanged(this, new EventArgs());
                    }
                }
            }
        }
        
        public DateTime MinValue
        {
            get
            {
                return minDateTime;
            }
            // A current value below the new minimum is first raised to that minimum; the bound
            // itself is stored only when it lies below the maximum.
            set
            {
                if (Value < value)
                    Value = value;

                if (value < maxDateTime)
                    if (minDateTime != value)
                        minDateTime = value;
                    else
                        if (value == maxDateTime)
                            Value = value;
            }
        }
        
        public DateTime MaxValue
        {
            get
            {
                return maxDateTime;
            }
            // A current value above the new maximum is reset to MinValue, not to the new maximum.
            // The bound is stored only when it lies above the minimum.
            set
            {
                if (Value > value)
                    Value = MinValue;

                if (value > minDateTime)
                    if (maxDateTime != value)
                        maxDateTime = value;
                    else
                        if (value == minDateTime)
                            Value = value;
            }
        }

        public override Boolean Focused
        {
            // True when focus is on the control itself or on either box; TimePicker_LostFocus
            // relies on this to ignore focus moving between the boxes.
            get { return base.Focused || txtbxHours.Focused || txtbxMinutes.Focused; }
        }
        
        public TimePicker()
        {
            // Starts at the default DateTime, which is below the default minimum, so the
            // assignment at the end of the constructor counts as a change and fills the boxes.
            dateTime = new DateTime();
            // Default range runs from midnight on the first day of year 1001 up to
            // DateTime.MaxValue.
            minDateTime = (DateTime.MinValue).AddYears(1000);
            maxDateTime = DateTime.MaxValue;

            // Must run before the handlers below are wired and before Value is set, because both
            // use the boxes that are created here.
            InitializeComponent();

            pMain.MouseClick += new MouseEventHandler(pMain_MouseClick);
            txtbxHours.Leave += new EventHandler(Box_Leave);
            txtbxHours.GotFocus += new EventHandler(TimePicker_GotFocus);
            txtbxHours.LostFocus += new EventHandler(TimePicker_LostFocus);
            
            txtbxMinutes.Leave += new EventHandler(Box_Leave);
            txtbxMinutes.GotFocus += new EventHandler(TimePicker_GotFocus);
            txtbxMinutes.LostFocus += new EventHandler(TimePicker_LostFocus);

            // With the default range this displays "0:00".
            Value = minDateTime;
        }

        /// <summary>
        /// Returns 24 when the range covers at least one whole calendar day, and 23 otherwise. With
        /// the default range the dates differ by many years, so the result is 24.
        /// </summary>
        private Int32 GetMaxHours()
        {
            Int32 result = 23;
            if (maxDateTime.Date - minDateTime.Date >= new TimeSpan(1, 0, 0, 0))
                result = 24;
            return result;
        }

        /// <summary>
        /// Hour of the minimum's time of day, e.g. 8 for a minimum of 08:30.
        /// </summary>
        private Int32 GetMinHours()
        {
            Int32 result = 0;
                result = minDateTime.TimeOfDay.Hours;
            return result;
        }

        /// <summary>
        /// Parses the hours text, clamps it to 0..24, and writes a corrected hour back into the
        /// hours box without touching Value. A result above the range shows the maximum's hour, or
        /// "24" when the maximum falls at midnight. A result below the range shows the minimum's
        /// hour. Returns false, with the box reset to the minimum's hour, when the text is not a
        /// number.
        /// </summary>
        private Boolean IsValidHours(String inString)
        {
            Int32 hours = 0;
            if (Int32.TryParse(inString, out hours))
            {
                if (hours < 0)
                    hours = 0;

                if (hours > 24)
                    hours = 24;

                DateTime newValue;
                // Hour 24 stands for midnight at the end of a day and clears the minutes box to
                // "00".
                if (hours == 24)
                {
                    // Compares day-of-month numbers only. When the current day matches the
                    // minimum's day, midnight of the following day is used; otherwise midnight of
                    // the current day is used.
                    if (dateTime.Day - minDateTime.Day == 0)
                    {
                        // Year, month and day all come from the next day, so a month's last day
                        // rolls over into the following month.
                        DateTime nextDay = dateTime.AddDays(1.0);
                        newValue = new DateTime(nextDay.Year, nextDay.Month, nextDay.Day, 0, 0, maxDateTime.Second);
                    }
                    else
                    {
                        newValue = new DateTime(dateTime.Year, dateTime.Month, dateTime.Day, 0, 0, maxDateTime.Second);
                    }

                    txtbxMinutes.Text = "00";
                }
                else
                {
                    // The candidate takes the day of month from the minimum, not from the current
                    // value.
                    newValue = new DateTime(dateTime.Year, dateTime.Month, minDateTime.Day, hours, dateTime.Minute, dateTime.Second);
                }

                // Example with the default range and current value 1001-01-01 00:00: the text "30"
                // clamps to 24, which becomes midnight on 1001-01-02. That lies inside the range,
                // so the box shows "24".
                if (newValue < minDateTime)
                {
                    txtbxHours.Text = minDateTime.Hour.ToString();
                }
                else
                {
                    if (newValue > maxDateTime)
                        if (maxDateTime.Hour == 0)
                            txtbxHours.Text = "24";
                        else
                            txtbxHours.Text = maxDateTime.Hour.ToString();
                    else
                        txtbxHours.Text = hours.ToString();
                }
                return true;
            }
            txtbxHours.Text = minDateTime.Hour.ToString();
            return false;
        }
        
        /// <summary>
        /// When focus lands on the outer text box itself, it is handed on to the hours box. Focus
        /// that arrives from the boxes, through TimePicker_GotFocus, is not redirected.
        /// </summary>
        protected override void OnGotFocus(EventArgs e)
        {
            if (base.Focused)
                txtbxHours.Focus();

            base.OnGotFocus(e);
        }

        /// <summary>
        /// Commits the box being left to Value. The constructor wires this handler to both boxes.
        /// </summary>
        private void Box_Leave(object sender, EventArgs e)
        {
            TextBox tb = (TextBox)sender;
            DateTime newValue = DateTime.Now;
            if (tb == txtbxHours)
            {
                int hours;
                if (int.TryParse(txtbxHours.Text, out hours))
                {
                    // "24" is taken as midnight of the current day, keeping the current minutes.
                    if (txtbxHours.Text != "24")
                    {
                        // Called for its side effect of clamping the box text; the hours used next
                        // are read back from the clamped text, which may now be 24.
                        IsValidHours(txtbxHours.Text);
                        hours = int.Parse(txtbxHours.Text);
                        if (hours == 24)
                            newValue = new DateTime(dateTime.Year, dateTime.Month, dateTime.Day, 0, dateTime.Minute, dateTime.Second);
                        else
                            newValue = new DateTime(dateTime.Year, dateTime.Month, minDateTime.Day, hours, dateTime.Minute, dateTime.Second);
                    }
                    else
                        newValue = new DateTime(dateTime.Year, dateTime.Month, dateTime.Day, 0, dateTime.Minute, dateTime.Second);
                }
                else
                    newValue = minDateTime;
            }
            else
                if (tb == txtbxMinutes)
                {
                    int mins;
                    if (int.TryParse(txtbxMinutes.Text, out mins))
                        newValue = new DateTime(dateTime.Year, dateTime.Month, dateTime.Day, dateTime.Hour, mins, dateTime.Second);
                    else
                        newValue = minDateTime;
                }

            // Clamps into the range before assigning, since the Value setter would otherwise drop
            // an out-of-range time and leave the boxes stale.
            if (newValue > maxDateTime)
                Value = maxDateTime;
            else
                if (newValue < minDateTime)
                    Value = minDateTime;
                else
                    Value = newValue;

            // Rewrites both boxes from the stored time, e.g. minute 5 is shown as "05".
            if (dateTime == maxDateTime)
                if (Value.ToString("H:mm") == "0:00")
                    Text = "24:00";
                else
                    txtbxHours.Text = dateTime.Hour.ToString();
            else
                txtbxHours.Text = dateTime.Hour.ToString();
            if (dateTime.Minute < 10)
                txtbxMinutes.Text = "0" + dateTime.Minute.ToString();
            else
                txtbxMinutes.Text = dateTime.Minute.ToString();    
        }
        /// <summary>
        /// Left and Right move the caret inside a box and jump to the other box at its edge.
        /// Returning true marks the key as handled here. Left in the hours box is always consumed,
        /// even at position 0, while Right in the minutes box goes to the base handling.
        /// </summary>
        protected override bool ProcessKeyPreview(ref Message m)
        {
            switch (m.WParam.ToInt32())
            {
                case 37:    // Left: переключение с минут на часы
                    if (m.Msg == 0x101) // Key up event, чтобы кнопка не была обработана в Parent контертах
                        return true;

                    if (txtbxHours.Focused)
                    {
                        if (txtbxHours.SelectionStart > 0)
                        {
                            txtbxHours.SelectionStart -= 1;
                        }
                       return true;
                    }

                    if (txtbxMinutes.Focused)
                    {
                        if (txtbxMinutes.SelectionStart > 0)
                            txtbxMinutes.SelectionStart -= 1;
                        else
                        {
                            txtbxHours.Focus();
                            txtbxHours.SelectionStart = txtbxHours.Text.Length;
                        }
                        return true;
                    }
                    break;

                case 39:    // Right: переключение с часов на минуты
                    if (m.Msg == 0x101) // Key up event, чтобы кнопка не была обработана в Parent контертах
                        return true;

                    if (txtbxHours.Focused)
                    {
                        if (txtbxHours.SelectionStart < txtbxHours.Text.Length)
                            txtbxHours.SelectionStart += 1;
                        else
                        {
                            txtbxMinutes.Focus();
                            txtbxMinutes.Select(0, 0);
                            txtbxMinutes.SelectionStart = 0;
                        }
                        return true;
                    }
                    break;
            }
            return base.ProcessKeyPreview(ref m);
        }
        /// <summary>
        /// Accepts ':', character 32, digits and backspace, and blocks every other character. The
        /// first two commit the hours and move to the minutes box. Digits build the text the box
        /// would hold after the key, then apply it by hand with e.Handled set, so the box's own
        /// insertion never runs.
        /// </summary>
        private void txtbxHours_KeyPress(object sender, KeyPressEventArgs e)
        {
            if (e.KeyChar.ToString() == ":" || Char.IsDigit(e.KeyChar) || e.KeyChar == 8 || e.KeyChar == 32)
            {
                if (e.KeyChar.ToString() == ":" || e.KeyChar == 32)
                {
                    // A box that is empty or fully selected stays put, so an unfinished hour is
                    // not committed.
                    if (txtbxHours.Text != "" && txtbxHours.Text.Length != txtbxHours.SelectionLength)
                    {
                        IsValidHours(txtbxHours.Text);
                        txtbxMinutes.Focus();
                    }
                    e.Handled = true;
                }
                else
                {
                    string hoursText;
                    if (txtbxHours.SelectionLength == 0)
                    {
                        // Backspace without a selection is left to the box's own deletion.
                        if (e.KeyChar == 8)
                            return;
                        hoursText = txtbxHours.Text.Insert(txtbxHours.SelectionStart, e.KeyChar.ToString());
                    }
                    else
                    {
                        int selStart = txtbxHours.SelectionStart;//если есть выделение, то заменяем выделение на нажатую клавишу
                        // The selection is cut from the box right away; the new character is added
                        // only to the candidate text.
                        txtbxHours.Text = txtbxHours.Text.Remove(txtbxHours.SelectionStart, txtbxHours.SelectionLength);
                        hoursText = txtbxHours.Text.Insert(selStart, e.KeyChar.ToString());
                    }

                    #region "Набор на левое поле и вывод"
                    // A single digit stays in the box with the caret after it, waiting for a
                    // second digit.
                    if (hoursText.Length == 1)//для редактирования 10го значения
                    {
                        int tempHours = 0;
                        if (int.TryParse(hoursText, out tempHours))
                        {
                            if (tempHours > GetMaxHours())
                            {
                                txtbxHours.Text = GetMaxHours().ToString();
                                txtbxMinutes.Focus();
                                e.Handled = true;
                                return;
                                    //т.к. нажатая кнопка подобрала максимальную цифру, необходимо убить обработку  этого нажатия
                            }
                            else
                            {
                                txtbxHours.Text = hoursText;
                                txtbxHours.SelectionStart = 1;
                            }
                        }
                    }
                    else
                    {
                        // Two digits are clamped into the box first, and Value is then built from
                        // the clamped text. For example, "27" becomes "24", which becomes midnight
                        // of the next or the current day.
                        IsValidHours(hoursText);
                        if (txtbxHours.Text == "24")
                        {
                            // Same next-day rule as IsValidHours.
                            if (dateTime.Day - minDateTime.Day == 0)
                            {
                                DateTime nextDay = dateTime.AddDays(1.0);
                                Value = new DateTime(nextDay.Year, nextDay.Month, nextDay.Day, 0, 0, dateTime.Second);
                            }
                            else
                            {
                                Value = new DateTime(dateTime.Year, dateTime.Month, dateTime.Day, 0, 0, dateTime.Second);
                            }
                        }
                        else
                        {
                            Value = new DateTime(dateTime.Year, dateTime.Month, minDateTime.Day, int.Parse(txtbxHours.Text), dateTime.Minute, dateTime.Second);
                        }
                    }
                    e.Handled = true;
                    #endregion

                    // A full two-digit hour moves focus on to the minutes.
                    if (txtbxHours.Text.Length == 2)
                        txtbxMinutes.Focus();
                }
            }
            else
            {
                e.Handled = true;
            }
        }

        /// <summary>
        /// Accepts digits and backspace only. Every digit is applied by hand: the result is clamped
        /// to 0..59 and to the range, then stored in Value, and e.Handled stops the box's own
        /// insertion.
        /// </summary>
        private void txtbxMinutes_KeyPress(object sender, KeyPressEventArgs e)
        {
            if (Char.IsDigit(e.KeyChar) || e.KeyChar == 8)
            {
                String minutesText;
                if (txtbxMinutes.SelectionLength == 0)
                {
                    // Backspace without a selection is left to the box's own deletion.
                    if (e.KeyChar == 8)
                        return;

                    // A full box without a selection takes no more digits; selecting text is the
                    // way to overwrite it.
                    if (txtbxMinutes.Text.Length == txtbxMinutes.MaxLength)
                    {
                        e.Handled = true;
                        return; 
                    }
                    
                    minutesText = txtbxMinutes.Text.Insert(txtbxMinutes.SelectionStart, e.KeyChar.ToString());
                }
                else
                {
                    Int32 selStart = txtbxMinutes.SelectionStart;//если есть выделение, то заменяем выделение на нажатую клавишу
                    txtbxMinutes.Text = txtbxMinutes.Text.Remove(txtbxMinutes.SelectionStart, txtbxMinutes.SelectionLength);
                    minutesText = txtbxMinutes.Text.Insert(selStart, e.KeyChar.ToString());
                }

                Int32 min;
                if (Int32.TryParse(minutesText, out min))
                {
                    if (min < 0)
                        min = 0;

                    if (min > 59)
                        min = 59;
        
                    // A single digit is checked only against the maximum, and the caret is left
                    // after it for a second digit.
                    if (minutesText.Length == 1)//для редактирования 10го значения
                    {
                        DateTime newValue = new DateTime(dateTime.Year, dateTime.Month, dateTime.Day, dateTime.Hour, min, dateTime.Second);
                        if (newValue > maxDateTime)
                            min = maxDateTime.Minute;
                        Value = new DateTime(dateTime.Year, dateTime.Month, dateTime.Day, dateTime.Hour, min, dateTime.Second);
                        txtbxMinutes.Text = min.ToString();
                        txtbxMinutes.SelectionStart = 1;
                    }
                    else
                    {
                        // Example: with "7" in the box, typing 5 gives "75", which clamps to 59;
                        // Value gets minute 59, the box shows "59" and all of it is selected, so
                        // the next digit starts over.
                        DateTime newValue = new DateTime(dateTime.Year, dateTime.Month, dateTime.Day, dateTime.Hour, min, dateTime.Second);
                        if (newValue < minDateTime)
                            min = minDateTime.Minute;
                        else
                        {
                            if (newValue > maxDateTime)
                                min = maxDateTime.Minute;
                        }
                        Value = new DateTime(dateTime.Year, dateTime.Month, dateTime.Day, dateTime.Hour, min, dateTime.Second);
                        if (min < 10)
                            txtbxMinutes.Text = "0" + min.ToString();
                        else
                            txtbxMinutes.Text = min.ToString();
                        txtbxMinutes.SelectAll();
                    }
                }
                e.Handled = true;
            }
            else
            {
                e.Handled = true;
            }
        }

        private void TimePicker_Resize(object sender, EventArgs e)
        {
            // Keeps the inner panel covering the whole control.
            pMain.Size = this.Size;
        }

        private void TimePicker_GotFocus(object sender, EventArgs e)
        {
            // Raises the picker's own GotFocus when either box gains focus.
            OnGotFocus(e);
        }

        private void TimePicker_LostFocus(object sender, EventArgs e)
        {
            // Uses the overridden Focused, so LostFocus is raised only when neither the control
            // nor either box holds focus.
            if (!Focused)
               OnLostFocus(e);
        }
        
        /// <summary>
        /// Splits the width left over after the margins and divider space into halves, and gives
        /// only the hours box the new width. Example: width 60 with an 8-pixel divider gives (60 -
        /// 4 - 24) / 2 = 16; the divider moves to 4 + 16 + 1 = 21 and the minutes box to 21 + 8 + 1
        /// = 30.
        /// </summary>
        private void TimePicker_SizeChanged(object sender, EventArgs e)
        {
            int divWidth = (int)((Width - 4 - 3 * lbDivider.Width) / 2.0);
            txtbxHours.Width = divWidth;
            Int32 lx;
            lx = txtbxHours.Location.X + txtbxHours.Width + 1;
            lbDivider.Location = new Point(lx, lbDivider.Location.Y);
            lx = lbDivider.Location.X + lbDivider.Width + 1;
            txtbxMinutes.Location = new Point(lx, txtbxMinutes.Location.Y);
            lx = txtbxMinutes.Location.X + txtbxMinutes.Width + 1;
        }

        private void pMain_EnabledChanged(object sender, EventArgs e)
        {
            // Disabled panels use the control colour, enabled ones the window colour.
            pMain.BackColor = pMain.Enabled ? SystemColors.Window : SystemColors.Control;
        }

        /// <summary>
        /// Обработчик нажатия кнопки мыши на контроле
        /// </summary>
        private void pMain_MouseClick(object sender, MouseEventArgs e)
        {
            // A click on the left half of the panel focuses hours and one on the right half
            // focuses minutes. With an odd width such as 61, both halves are 30 wide, so x = 60
            // falls in neither half.
            var rectSize = new Size((int)(pMain.ClientRectangle.Width / 2.0), pMain.ClientRectangle.Height);
            var leftRect = new Rectangle(pMain.ClientRectangle.Location, rectSize);
            var rightRect = new Rectangle(leftRect.Location.X + rectSize.Width, leftRect.Location.Y, rectSize.Width, rectSize.Height);
           
            if (leftRect.Contains(e.Location))
                txtbxHours.Focus();
            else
                if (rightRect.Contains(e.Location))
                    txtbxMinutes.Focus();
        }

        private void lbDivider_EnabledChanged(object sender, EventArgs e)
        {
            lbDivider.BackColor = lbDivider.Enabled ? SystemColors.Window : SystemColors.Control;
        }
        
        /// <summary>
        /// Обработчик нажатия кнопки мыши на контроле
        /// </summary>
        private void lbDivider_MouseClick(object sender, MouseEventArgs e)
        {
            // Shifting the rectangle left by half the label's width makes it cover only the left
            // half of the label. With width 8, clicks at x 0..3 go to hours and clicks at 4..7 go
            // to minutes.
            var dividerRect = lbDivider.ClientRectangle;
            dividerRect.Offset(-lbDivider.Width/2,0);
            if (dividerRect.Contains(e.Location))
                txtbxHours.Focus();
            else
                txtbxMinutes.Focus();

        }
    }
}
