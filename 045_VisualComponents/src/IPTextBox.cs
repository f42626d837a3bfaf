/*
 * Shows a dotted four-part address as four borderless TextBoxes with three "." Labels between
 * them, all on a Panel laid over the inherited TextBox. The Text property joins the parts with '.'
 * and splits them again. Box_KeyPress filters each keystroke in a part, moves focus between parts,
 * and handles paste and copy. Per-part bounds in minValues/maxValues (0..255 by default) are
 * applied by CheckTextBox when a part or the whole control is left. Layout is recomputed on Resize
 * and ParentChanged using DPI scale factors captured in the constructor. Changes are reported
 * through the class's own TextChanged and TextEntered events, which hide or extend the base ones.
 */
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Drawing;
using System.Windows.Forms;

namespace VisualComponents
{
    public class IPTextBox : TextBox
    {
        /// <summary>
        /// Number of address parts. Several members use the literals 4 and 3 directly, so they rely
        /// on this staying 4.
        /// </summary>
        private const int boxesCount = 4;

        private System.ComponentModel.IContainer components;
        private System.Windows.Forms.Panel pMain;

        /// <summary>
        /// Backing delegates for the custom TextChanged and TextEntered events. They are invoked
        /// only through the OnTextChanged and OnTextEntered methods below.
        /// </summary>
        private EventHandler textChanged;
        private EventHandler textEntered;

        /// <summary>
        /// Each add first removes the handler, so subscribing the same handler twice still calls it
        /// once per raise. Synchronized makes add and remove lock on the instance.
        /// </summary>
        [Browsable(true)]
        public new event EventHandler TextChanged
        {
            [System.Runtime.CompilerServices.MethodImpl(System.Runtime.CompilerServices.MethodImplOptions.Synchronized)]
            add
            {
                textChanged -= value;
                textChanged += value;
            }
            [System.Runtime.CompilerServices.MethodImpl(System.Runtime.CompilerServices.MethodImplOptions.Synchronized)]
            remove
            {
                textChanged -= value;
            }
        }
        /// <summary>
        /// Raised from the Text setter, Box_KeyPress, Box_Leave and IPTextBox_Leave, so one edit
        /// can raise it several times.
        /// </summary>
        protected void OnTextChanged() 
        {
            if(textChanged != null)
                textChanged(this, EventArgs.Empty);
        }



        /// <summary>
        /// Uses the same remove-then-add pattern as TextChanged, so duplicate subscriptions
        /// collapse to one.
        /// </summary>
        [Browsable(true)]
        public event EventHandler TextEntered
        {
            [System.Runtime.CompilerServices.MethodImpl(System.Runtime.CompilerServices.MethodImplOptions.Synchronized)]
            add
            {
                textEntered -= value;
                textEntered += value;
            }
            [System.Runtime.CompilerServices.MethodImpl(System.Runtime.CompilerServices.MethodImplOptions.Synchronized)]
            remove
            {
                textEntered -= value;
            }
        }
        protected void OnTextEntered() {
            if (textEntered != null)
                textEntered(this, EventArgs.Empty);

           
        }

        /// <summary>
        /// Subscribed to every box's own TextChanged. Any change to a part, including assignments
        /// made by the Text setter, CheckTextBox or paste, therefore raises TextEntered, with this
        /// control as sender.
        /// </summary>
        protected void OnTextEntered(object sender, EventArgs e)
        {
            if (textEntered != null)
                textEntered(this, e);


        }

        /// <summary>
        /// Back Color
        /// </summary>
        public new Color BackColor { 
            // Reads the panel's color rather than the base TextBox's, because the panel is what
            // covers the control.
            get { return pMain.BackColor; }
            // Pushes the color to the panel and each box. The labels are not touched here;
            // label_EnabledChanged sets their background instead.
            set { 
                pMain.BackColor = value;
                foreach (TextBox box in boxes)
                {
                    box.BackColor = value;
                }
            }
        }
        /// <summary>
        /// Fore Color
        /// </summary>
        public new Color ForeColor {
            get { return pMain.ForeColor; }
            set { 
                // Unlike BackColor, the foreground color also goes to the dot labels, so the dots
                // match the digits.
                pMain.ForeColor = value;
                foreach (TextBox box in boxes)
                {
                    box.ForeColor = value;
                }
                foreach(Label label in labels)
                {
                    label.ForeColor = value;
                }
            }
        }
        /// <summary>
        /// Text
        /// </summary>
        public override string Text {
            // Always returns exactly four parts joined by dots, so empty boxes still yield
            // separators. For example, boxes "10", "", "0", "1" give "10..0.1", and all-empty
            // boxes give "...".
            get {
                string value = boxes[0].Text;
                for (int i = 1; i < boxesCount; i++)
                    value = value + "." + boxes[i].Text;
                    return value;

            }
            set {
                // Assigning the value the getter already returns does nothing and raises no event.
                if (value == Text)
                    return;
                string myVal = ("");
                bool error = false;
                try
                {
                    // Empty, whitespace or "..." clears every box, because the finally block sees
                    // error set and writes the empty myVal. TextChanged is not raised in this
                    // case.
                    if (string.IsNullOrWhiteSpace(value) || value == "...")
                    {
                        error = true;
                        return;
                    }


                    string[] sValues = value.ToString().Split('.');
                    if (sValues.Length != boxesCount)
                        throw new IPFormatException(value);

                    int iVal = 0;
                    for (int i = 0; i < boxesCount; i++)
                        if (int.TryParse(sValues[i], out iVal))
                            boxes[i].Text = sValues[i];
                        else
                        {
                            throw new IPFormatException(value);
                        }
                    // Raised only after all four parts were written.
                    OnTextChanged();


                }
                catch (Exception exc)
                {
                    // Outside design mode the exception propagates to the caller after the finally
                    // has emptied the boxes. In the designer it is swallowed, leaving the boxes
                    // empty.
                    error = true;
                    if (!DesignMode)
                        throw exc;
                }
                finally
                {
                    if (error)
                        foreach (TextBox tb in boxes)
                            tb.Text = myVal;

                }
            
            }
        }
        /// <summary>
        /// ReadOnly
        /// </summary>
        public new bool ReadOnly {
            get { return base.ReadOnly; }
            // Keeps the base flag and all boxes in step. Disabling the labels makes
            // label_EnabledChanged give them the Control background, matching the panel's
            // read-only color.
            set { base.ReadOnly = value;
                  foreach (TextBox box in boxes)
                      box.ReadOnly = value;
                  foreach (Label label in labels)
                      label.Enabled = !value;
                  pMain.BackColor = value ? SystemColors.Control : BackColor;
            }
        }

        /// <summary>
        /// Inclusive per-part bounds, indexed like boxes. They are used by CheckTextBox and by
        /// paste, but not by IsValid, which always checks 0..255 while typing.
        /// </summary>
        int[] maxValues, minValues;
        /// <summary>
        /// Ratio of 96 to the control's DPI, for example 96/120 = 0.8. Used only by the layout
        /// code.
        /// </summary>
        float scaleX, scaleY;
        
        /// <summary>
        /// Returns the live array, so callers can change a single bound in place without going
        /// through Maximum.
        /// </summary>
        public int[] MaxValues { 
            get { return maxValues; } 
        }

        public int[] MinValues { 
            get { return minValues; } 
        }
        
        /// <summary>
        /// Maximum
        /// </summary>
        public string Maximum { 
            get {
                string myVal = "";
                for (int i = 0; i < 4; i++) { 
                    myVal += maxValues[i];
                    if (i < 3)  
                        myVal += ".";
                }
                return myVal;
            } 
            // Ignored unless the value has exactly four int-parsable parts. The new array replaces
            // maxValues only after all four parse, so "10.0.0.x" leaves the old bounds intact.
            set {
                if (string.IsNullOrEmpty(value))
                    return;
                string[] res = value.ToString().Split('.');
                if (res.Length == 4)
                {
                    int result = 0;
                    int[] vals = new int[4];
                    for (int i = 0; i < 4; i++)
                    {
                        if (int.TryParse(res[i], out result))
                        {
                            vals[i] = result;
                        }
                        else
                        {
                            return;
                        }
                    }
                    maxValues = vals;
                }

            } 
        }

        /// <summary>
        /// Minimum
        /// </summary>
        public string Minimum {
            get {
                string myVal = ("");
                for (int i = 0; i < 4; i++)
                {
                    myVal += minValues[i];
                    if (i < 3)
                        myVal += ".";
                }
                return myVal;
            }
            // Same all-or-nothing parse as the Maximum setter. A failed part returns before
            // minValues is replaced.
            set {
                if (string.IsNullOrEmpty(value))
                    return;
                string[] res = value.ToString().Split('.');
                if (res.Length == 4)
                {
                    int result = 0;
                    int[] vals = new int[4]; 
                    for (int i = 0; i < 4; i++)
                    {
                        if (int.TryParse(res[i], out result))
                        {
                            vals[i] = result;
                        }
                        else
                        {
                            return;
                        }
                    }
                    minValues = vals;
                }

            }
        }

        /// <summary>
        /// Reports focus for the control as a whole: true if the base TextBox or any part box has
        /// or contains focus. OnLostFocus relies on this.
        /// </summary>
        public override bool Focused
        {
            get {
                bool res = base.Focused;
                if (res == false)
                {
                    foreach(TextBox box in boxes)
                    {
                        if (box.Focused || box.ContainsFocus)
                        {
                            res = true;
                            break;
                        }
                    }
                }

                return res;
            }
        }

        /// <summary>
        /// Created in InitializeBoxes in part order. labels[i] sits between boxes[i] and boxes[i +
        /// 1].
        /// </summary>
        List<TextBox> boxes = new List<TextBox>();
        List<Label> labels = new List<Label>();

        /// <summary>
        /// Text as of the last time focus left the control, compared in IPTextBox_Leave. Because it
        /// starts as "", the first leave with all boxes empty ("...") already counts as a change.
        /// </summary>
        string lastTextValue = "";
        
        public IPTextBox()
        {
            // Builds boxes, labels and panel before the bounds arrays exist, so nothing called
            // during InitializeComponent may use minValues or maxValues.
            InitializeComponent();

            minValues = new int[boxesCount];
            maxValues = new int[boxesCount];

            for (int i = 0; i < 4; i++)
            {
                minValues[i] = 0;
                maxValues[i] = 255;
            }


            // DPI is read once from a Graphics for this control. For example, 144 DPI gives a
            // scale of about 0.667 on both axes.
            Graphics g = this.CreateGraphics();
            float dpiX = g.DpiX;
            float dpiY = g.DpiY;
            scaleX = 96 / dpiX;
            scaleY = 96 / dpiY;



        }

        /// <summary>
        /// Creates the parts and dots first so they can be added to the panel, then places the
        /// panel over the control at 128x20. Resize and ParentChanged are hooked after Size is
        /// assigned, so the first real layout happens when the control gets a parent or is resized;
        /// until then every label sits at (57,1).
        /// </summary>
        private void InitializeComponent()
        {
            this.components = new System.ComponentModel.Container();
            this.pMain = new System.Windows.Forms.Panel();
            this.InitializeBoxes();
            this.InitializeLabels();
            
            this.pMain.SuspendLayout();
            this.SuspendLayout();
            // 
            // panel
            // 
            
            this.pMain.BackColor = System.Drawing.SystemColors.Window;
            this.pMain.Controls.AddRange(this.boxes.ToArray());
            this.pMain.Controls.AddRange(this.labels.ToArray());
            this.pMain.Location = new System.Drawing.Point(0, 0);
            this.pMain.Name = "panel";
            
            this.pMain.TabIndex = 333;
            this.pMain.TabStop = false;
            this.pMain.Size = new System.Drawing.Size(128, 20);
            this.pMain.EnabledChanged += new System.EventHandler(this.panel_EnabledChanged);
            this.pMain.GotFocus += new System.EventHandler(this.IPTextBox_GotFocus);
            this.pMain.MouseClick += new System.Windows.Forms.MouseEventHandler(this.panel_MouseClick);
            
            // 
            // IPTextBox
            // 
            this.Controls.Add(pMain);
            this.MinimumSize = new System.Drawing.Size(128, 20);
            this.Size = new System.Drawing.Size(128, 20);
            this.Leave += new System.EventHandler(this.IPTextBox_Leave);
            this.Resize += new System.EventHandler(this.IPTextBox_Resize);
            this.ParentChanged += new System.EventHandler(this.IPTextBox_ParentChanged);
           
           
            this.pMain.ResumeLayout(false);
            this.pMain.PerformLayout();
            this.ResumeLayout(false);

        }
        /// <summary>
        /// Part 0 is anchored left, part 3 right and the middle ones bottom only. Each box allows
        /// three characters, has tab index 1..4, and is wired for key filtering, leave clamping,
        /// focus forwarding and TextEntered.
        /// </summary>
        private void InitializeBoxes()
        {
            for (int i = 0; i < boxesCount; i++)
            {
                TextBox tb = new TextBox();
                tb.Anchor = i == 3? AnchorStyles.Right | AnchorStyles.Bottom :
                   ( i == 0 ? AnchorStyles.Left | AnchorStyles.Bottom : AnchorStyles.Bottom);

                tb.BorderStyle = System.Windows.Forms.BorderStyle.None;
                tb.Location = new System.Drawing.Point(1 + i*32, 1);
                tb.MaxLength = 3;
                tb.Name = "box" + i;
                tb.Size = new System.Drawing.Size(20, 13);
                tb.TabIndex = i + 1;
                tb.TabStop = true;
                tb.TextAlign = System.Windows.Forms.HorizontalAlignment.Center;
                tb.Leave += new System.EventHandler(this.Box_Leave);
                tb.KeyPress += new System.Windows.Forms.KeyPressEventHandler(this.Box_KeyPress);
                tb.GotFocus += new System.EventHandler(this.IPTextBox_GotFocus);
                tb.LostFocus += new System.EventHandler(this.IPTextBox_LostFocus);
                tb.TextChanged += OnTextEntered;
                boxes.Add(tb);
            }
        }

        /// <summary>
        /// Dots are not tab stops, and their tab indexes of 100, 200 and 300 sort them after the
        /// boxes. Clicking a dot hands focus to a neighbouring part via label_MouseClick.
        /// </summary>
        private void InitializeLabels()
        {
            
               

            for (int i = 0; i < boxesCount - 1; i++)
            {
                Label lb = new Label();
                lb.Anchor = AnchorStyles.Bottom;
                lb.AutoSize = true;
                lb.Location = new System.Drawing.Point(57, 1);
                lb.Name = "label" + i;
                lb.Size = new System.Drawing.Size(10, 13);
                lb.Text = ".";
                lb.TabIndex = 100*(i+1);
                lb.TabStop = false;
                lb.EnabledChanged += new System.EventHandler(this.label_EnabledChanged);
                lb.MouseClick += new System.Windows.Forms.MouseEventHandler(this.label_MouseClick);
                labels.Add(lb);
            }
        }

        /// <summary>
        /// When the outer TextBox itself receives focus, it is passed on to the first part. Focus
        /// notifications forwarded from boxes or the panel, while base.Focused is false, raise the
        /// normal GotFocus event instead.
        /// </summary>
        protected override void OnGotFocus(EventArgs e)
        {
            if (base.Focused == true)
            {
                boxes[0].Focus();

            }
            else
            {

                base.OnGotFocus(e);
            }

        }

        /// <summary>
        /// Uses the Focused override, so LostFocus is raised only when neither the control nor any
        /// part holds focus at that moment.
        /// </summary>
        protected override void OnLostFocus(EventArgs e)
        {

            if (Focused == false)
            {

                base.OnLostFocus(e);

            }
        }

        /// <summary>
        /// Sees key messages for the child boxes before they do. Returning true consumes the
        /// message; anything unhandled, or arriving while no box is focused, goes to the base.
        /// </summary>
        protected override bool  ProcessKeyPreview(ref Message m)
        {
            TextBox tb;
          

            switch (m.WParam.ToInt32())
            {
                case (0x25): // Left arrow
                    {
                        // The key-up message is swallowed so the caret moves once per key-down.
                        if (m.Msg == 0x101)
                            return true;

                        for (int i = 0; i < 4; i++)
                        {
                            tb = boxes[i];
                            
                            if (tb.Focused)
                            {

                                // Inside a part the caret steps left. At position 0 it jumps to
                                // the end of the previous part; in the first part it stays put but
                                // the key is still consumed.
                                if (tb.SelectionStart > 0)
                                    tb.SelectionStart--;
                                else
                                {
                                    if (i > 0)
                                    {
                                        tb = boxes[i - 1];
                                        tb.Focus();

                                        tb.SelectionStart = tb.Text.Length;
                                    }
                                }
                                return true;
                            }

                        }
                        break;
                    }
                case (0x27): // Right arrow
                    {
                        if (m.Msg == 0x101)
                            return true;

                        for (int i = 0; i < 4; i++)
                        {
                            tb = boxes[i];
                            if (tb.Focused)
                            {
                                // Mirrors Left: the caret steps right, and past the last character
                                // it moves to the start of the next part. In the last part the key
                                // is only consumed.
                                if (tb.SelectionStart < tb.Text.Length)
                                    tb.SelectionStart++;
                                else
                                {

                                    if (i < 3)
                                    {
                                        tb = boxes[i + 1];
                                        tb.Focus();
                                        tb.Select(0, 0);

                                        tb.SelectionStart = 0;
                                    }

                                }


                                return true;
                            }
                          


                        }

                        break;
                    }
                // Virtual key 67 is the C key; with Ctrl held it copies the whole dotted address
                // on key down.
                case (67): // C key
                    {
                        if (m.Msg == 0x100 && (ModifierKeys & Keys.Control) == Keys.Control)
                            Clipboard.SetText(this.Text);

                        break;
                    }


            }





            return base.ProcessKeyPreview(ref m);
        }
        /// <summary>
        /// Clamps all four parts before base.OnLeave raises Leave, so IPTextBox_Leave compares
        /// already-clamped text.
        /// </summary>
        protected override void OnLeave(EventArgs e)
        {
            if (!ReadOnly)
            {
                foreach (TextBox tb in boxes)
                    CheckTextBox(tb);
            }
            base.OnLeave(e);
        }
        protected override void Dispose(bool disposing)
        {
            if (disposing && (components != null))
            {
                components.Dispose();
            }
            base.Dispose(disposing);
        }

        /// <summary>
        /// Filters characters typed into a part. Except for backspace, which the box still handles
        /// itself, every path ends with e.Handled = true, so part text changes only through the
        /// assignments made here.
        /// </summary>
        private void Box_KeyPress(object sender, KeyPressEventArgs e)
        {
            if (ReadOnly)
                return;

            TextBox nextBox = null, previousBox = null;

            

            TextBox thisBox = sender as TextBox;
            // sender is expected to be one of boxes. previousBox is null for part 0 and nextBox is
            // null for part 3.
            int index = boxes.IndexOf(thisBox);
            if (index > 0)
                previousBox = boxes[index - 1];
            if (index < 3)
                nextBox = boxes[index + 1];

            
            
            if (e.KeyChar.ToString() == "." || char.IsDigit(e.KeyChar) || 
                (e.KeyChar == 8) || e.KeyChar == ' ')
            {
                #region Escape Characters

                // '.' or space moves on only when the current part is non-empty and within 0..255
                // and a next part exists; otherwise the part is selected so the next digit
                // replaces it. An empty part just swallows the key.
                if (e.KeyChar.ToString() == "." || e.KeyChar.ToString() == " ")
                {
                    if(thisBox.Text != "")
                    {
                        if ( IsValid(thisBox.Text) && nextBox != null)
                        
                        {
                            nextBox.Focus();
                            nextBox.SelectAll();
                        }
                        else
                        {
                            thisBox.SelectAll();
                        }
                    }
                    e.Handled = true;
                }
                #endregion
                else if (char.IsDigit(e.KeyChar)) 
                {
                    // A caret at 3 sits after a full part, so the digit starts the next part and
                    // replaces its text. For example, typing 1 after "192" sets the next box to
                    // "1".
                    if (thisBox.SelectionStart == 3 && nextBox != null)
                    {
                        nextBox.Focus();
                        nextBox.Text = e.KeyChar.ToString();
                        nextBox.SelectionStart = nextBox.Text.Length;
                        e.Handled = true;
                    }
                    else
                    {
                        #region Logic
                        // Builds the text as it would be after the key: any selection is removed,
                        // then the digit is inserted at the caret. For example, "25" with the
                        // caret at 2 and '5' gives "255", which is valid, while '6' gives "256".
                        int tmpselectionstart = thisBox.SelectionStart;
                        string s = thisBox.Text;
                        bool selected = false;
                        if (thisBox.SelectionLength > 0)
                        {
                            s = thisBox.Text.Remove(thisBox.SelectionStart, thisBox.SelectionLength);
                            selected = true;
                        }

                        s = s.Insert(tmpselectionstart, e.KeyChar.ToString());

                        if (!IsValid(s))
                        {
                            // An invalid result typed at the end of an unselected part carries the
                            // digit into the next part, so "25" plus '6' leaves "25" and puts "6"
                            // in the next box. Otherwise it beeps and selects the part.
                            if (!selected)
                            {
                                if (thisBox.SelectionStart == thisBox.Text.Length && nextBox != null)
                                {
                                    nextBox.Focus();
                                    nextBox.Text = e.KeyChar.ToString();
                                    nextBox.SelectionStart = nextBox.Text.Length;
                                }
                                else
                                {
                                    System.Media.SystemSounds.Beep.Play();
                                    thisBox.SelectAll();
                                }

                            }
                            else
                            {
                                System.Media.SystemSounds.Beep.Play();
                                thisBox.SelectAll();

                            }
                            e.Handled = true;
                        }
                        else
                        {
                            // Round-tripping through int drops leading zeros, so "0" followed by
                            // '7' becomes "7".
                            int i = int.Parse(s);
                            thisBox.Text = i.ToString();
                            thisBox.SelectionStart = tmpselectionstart + 1;
                            e.Handled = true;
                        }
                        #endregion

                        // After a third digit is accepted, focus advances with the next part fully
                        // selected, ready to be overwritten.
                        if (thisBox.SelectionStart == 3 && nextBox != null)
                        {
                            nextBox.Focus();
                            nextBox.SelectAll();
                            e.Handled = true;
                        }

                    }

                  
                }

                // Backspace at the very start of a part, with nothing selected, moves into the
                // previous part and deletes that part's last character.
                if (thisBox.SelectionStart == 0 && thisBox.SelectionLength == 0 && e.KeyChar == (char)8 && previousBox != null)
                {
                    previousBox.Focus();
                    previousBox.SelectionStart = previousBox.Text.Length;

                    if (previousBox.Text.Length > 0)
                    {
                        previousBox.Text = previousBox.Text.Remove(previousBox.Text.Length - 1);
                    }
                    previousBox.SelectionStart = previousBox.Text.Length;
                  
                }

                // Raised for every key in this group, whether or not the text actually changed.
                OnTextEntered();
                OnTextChanged();
                return;

            }
            else if (e.KeyChar == '\r')
            {
                // Enter only re-raises TextChanged, leaving the parts as they are.
                OnTextChanged();
            }
            else if (e.KeyChar == (char)22)
            {
                // Ctrl + V
                string clipboarText = System.Windows.Forms.Clipboard.GetText();
                if (!string.IsNullOrWhiteSpace(clipboarText))
                {
                    int result = 0;
                    clipboarText = clipboarText.Replace("http://", "").Replace("/", "");
                    string[] ps = clipboarText.ToString().Split('.');


                    if (ps.Length == 4)
                    {
                        for (int i = 0; i < 4; i++)
                        {
                            if (!int.TryParse(ps[i], out result))
                                break;
                            if (result < minValues[i] || result > maxValues[i])
                                break;

                            boxes[i].Text = result.ToString();

                        }
                    
                    }
                    else if(int.TryParse(clipboarText, out result))
                    {
                            thisBox.Text = result.ToString();
                    }
                }


            }
            else if (e.KeyChar == (char)3)
            {
                // Character 3 is Ctrl+C. It copies the whole dotted address rather than the part's
                // selection.
                Clipboard.SetText(this.Text);

            }


          
            e.Handled = true;
        }

        /// <summary>
        /// Clamps only the part being left, collapses its selection, and reports a change. This is
        /// skipped while read-only.
        /// </summary>
        private void Box_Leave(object sender, EventArgs e)
        {
            if (ReadOnly)
                return;

            TextBox tb = sender as TextBox;
              
            CheckTextBox(tb);
            tb.SelectionStart = 0;
            tb.SelectionLength = 0;

            OnTextChanged();


        }

        /// <summary>
        /// tb must be one of boxes, since its index selects the bounds. Inverted bounds are swapped
        /// permanently in the arrays first. Then text that does not parse becomes the minimum and
        /// out-of-range values snap to the nearer bound: with 0..255, "" becomes "0" and "300"
        /// becomes "255".
        /// </summary>
        private void CheckTextBox(TextBox tb)
        {
            int i = boxes.IndexOf(tb);
            if (maxValues[i] < minValues[i])
            {
                int tmp = maxValues[i];
                maxValues[i] = minValues[i];
                minValues[i] = tmp;
            }
            int result = 0;
            if (!int.TryParse(tb.Text, out result))
            {
                tb.Text = minValues[i].ToString();
            }
            else
            {


                if (result < minValues[i])
                {
                    tb.Text = minValues[i].ToString();
                }
                else if (result > maxValues[i])
                {
                    tb.Text = maxValues[i].ToString();
                }                        
            }
        }

        

        /// <summary>
        /// Hooked to every box and to the panel. A box entered this way gets its whole text
        /// selected; the panel is not a TextBoxBase and is only forwarded to OnGotFocus.
        /// </summary>
        private void IPTextBox_GotFocus(object sender, EventArgs e)
        {

            TextBoxBase tb = sender as TextBoxBase;
            if (tb != null)
                tb.SelectAll();
            OnGotFocus(e);

        }
        private void IPTextBox_LostFocus(object sender, EventArgs e)
        {

            OnLostFocus(e);



        }
        /// <summary>
        /// Raises TextChanged only if Text differs from what it was at the previous leave, then
        /// records the new value.
        /// </summary>
        private void IPTextBox_Leave(object sender, EventArgs e)
        {
            if (lastTextValue != this.Text)
            {
                lastTextValue = this.Text;
                OnTextChanged();
            }


        }

        /// <summary>
        /// The panel is kept the same size as the control before the parts are re-laid.
        /// </summary>
        private void IPTextBox_Resize(object sender, EventArgs e)
        {
            pMain.Size = this.Size;
            this.IPTextBox_SizeChanged(sender, e);

        }

        private void IPTextBox_SizeChanged(object sender, EventArgs e)
        {
            // Splits the scaled width, minus 18 pixels, into four part widths; at 96 DPI a width
            // of 128 gives (128 - 18) / 4, truncated to 27. Each Y position centres the element
            // vertically, raised by 2 and scaled.
            int width = (int)((scaleX * this.Width-6-12) / 4);
            int padding = 0;
            int boxLocY = (int)(scaleY * ((this.Height - boxes[0].Height) / 2d - 2));

            int labelLocY = (int)(scaleY * ((this.Height - labels[0].Height) / 2d - 2));

            // Each following element is pulled left by dotOffsetX so the dots overlap the part
            // edges. With a 10-pixel label at scale 1 the offset is 3, giving part 0 at x 0, dot 0
            // at 25 and part 1 at 33.
            int dotOffsetX = (int)Math.Round((labels[0].Width - 4) / 2d / scaleX, MidpointRounding.ToEven);
            
            
            

            for (int i = 0; i < boxesCount; i++)
            {
               
                TextBox box = boxes[i];
               
                box.Width = width;
                box.Location = new Point(padding, boxLocY);
                padding = padding + box.Width + 1 - dotOffsetX;

                if (i < labels.Count)
                {
                    labels[i].Location = new Point(padding, labelLocY);
                    padding = padding + labels[i].Width + 1 - dotOffsetX;
                }


            }
            
        }

        /// <summary>
        /// Parent changes trigger the layout, which is how the initial layout happens, because
        /// Resize was hooked after the initial Size was set.
        /// </summary>
        private void IPTextBox_ParentChanged(object sender, EventArgs e)
        {
            this.IPTextBox_Resize(sender, e);
        }

        private void label_MouseClick(object sender, MouseEventArgs e)
        {

            Label label = sender as Label;
            int labelno = this.labels.IndexOf(label);
            
            Rectangle rect = label.ClientRectangle;
            // Shifting the rectangle left by half its width makes it cover only the left half of
            // the dot. A click there focuses the part to the dot's left; a click on the right half
            // focuses the part to its right.
            rect.Offset(-(label.Width/2), 0);
            
            if (rect.Contains(e.Location))
            {
                boxes[labelno].Focus();
            }
            else
            {
                boxes[labelno + 1].Focus();
            }


        }
        private void label_EnabledChanged(object sender, EventArgs e)
        {
            Label label = (Label)sender;
            if (label.Enabled)
                label.BackColor = SystemColors.Window;
            else
                label.BackColor = SystemColors.Control;
        }

        private void panel_MouseClick(object sender, MouseEventArgs e)
        {
            
            // Clicks on bare panel areas pick a part by dividing the client width into four equal
            // columns. For example, a width of 128 gives 32-pixel columns, so a click at x 70
            // focuses part 2.
            Size boxSize = new Size(pMain.ClientRectangle.Width / boxesCount, pMain.ClientRectangle.Height);
            
            Point boxLocation = pMain.ClientRectangle.Location;

            for(int i = 0; i < boxesCount; i++)
            {
                if(new Rectangle(boxLocation.X + i * boxSize.Width, boxLocation.Y, 
                    boxSize.Width, boxSize.Height).Contains(e.Location))
                    {
                        boxes[i].Focus();
                        break;
                    }
                
            }
        }

        private void panel_EnabledChanged(object sender, EventArgs e)
        {
            Panel panel = (Panel)sender;
            if (panel.Enabled)
                panel.BackColor = SystemColors.Window;
            else
                panel.BackColor = SystemColors.Control;
        }

        /// <summary>
        /// Accepts only integer text from 0 to 255, whatever Minimum and Maximum say. Empty text,
        /// non-numeric text and int.Parse failures such as overflow all return false.
        /// </summary>
        private bool IsValid(string inString)
        {

            // check for empty string
            if (string.IsNullOrEmpty(inString))
            {
                return false;
            } 
            try
            {
                int nVal = int.Parse(inString);

                if ((nVal >= 0) && (nVal <= 255))
                    return true;
                else
                    return false;
            }
            catch
            {

                return false;
            }
        }


    }
}
