/*
 * Extends NumericUpDown in two ways: it repaints the built-in up/down button control, Controls[0],
 * according to ViewTypeUpDownButtons, and it clamps typed text to Minimum and Maximum on text
 * change, on Enter and when focus leaves. The constructor hooks that control's Paint event, looks
 * up its non-public "pushed" and "mouseOver" fields by reflection for the pressed and hover state,
 * and turns on user painting through the protected SetStyle, also by reflection.
 * upDownButtons_Paint then draws with visual styles when they are active, or with ControlPaint
 * scroll buttons otherwise.
 */
using System;
using System.Windows.Forms;
using System.Windows.Forms.VisualStyles;
using System.Drawing;
using System.Globalization;
using System.Reflection;

namespace VisualComponents
{
    public class NumericUpDownFixedView : NumericUpDown
    {

        #region Properties


        [System.ComponentModel.DefaultValue(NumericUpDownFixedType.WideAndTall)]
        public NumericUpDownFixedType ViewTypeUpDownButtons
        {
            get { return type; }
            // Refresh makes the buttons repaint at once in the new style.
            set { type = value; Refresh(); }
        }
        NumericUpDownFixedType type = NumericUpDownFixedType.WideAndTall;
        #endregion


        public NumericUpDownFixedView()
        {
            Controls[0].Paint += new PaintEventHandler(upDownButtons_Paint);

            // The pushed and hover properties below read these fields, so the button control's
            // type must have them.
            buttonPushedState = Controls[0].GetType().GetField("pushed", BindingFlags.NonPublic | BindingFlags.Instance);
            buttonMouseOverState = Controls[0].GetType().GetField("mouseOver", BindingFlags.NonPublic | BindingFlags.Instance);

            // With UserPaint and AllPaintingInWmPaint set, the Paint handler alone draws the
            // buttons, double-buffered.
            NumericUpDownFixedView.SetStyleReflected(Controls[0], ControlStyles.AllPaintingInWmPaint | ControlStyles.OptimizedDoubleBuffer | ControlStyles.UserPaint);


            this.KeyPress += new KeyPressEventHandler(this_KeyPress);
            this.TextChanged += new EventHandler(NumericUpDownShadowed_TextChanged);

            this.Leave += new EventHandler(this_Leave);
            this.KeyUp += new KeyEventHandler(this_KeyUp);         
        }

        void this_KeyUp(object sender, KeyEventArgs e)
        {
            if(e.KeyCode == Keys.Return)
                this.CheckValue();

        }

        void this_Leave(object sender, EventArgs e)
        {

            this.CheckValue();
        }


        /// <summary>
        /// Unparseable text resets both Value and Text to Minimum, and text above Maximum is set to
        /// Maximum. Only values strictly above Minimum are copied into Value, so with bounds
        /// 0..100, "150" becomes 100, "abc" becomes 0, and "0" or "-5" are left as they are.
        /// </summary>
        void CheckValue()
        {
            decimal result = 0;
            string strValue = Text;
            if(decimal.TryParse(strValue, out result) == true)
            {
               
                if(result > this.Maximum)
                {
               
                    this.Value = this.Maximum;
                    this.Text = this.Maximum.ToString();
                    return;
                }
                else if(result > this.Minimum)
                {
                 
                    this.Value = System.Convert.ToDecimal(this.Text);

                }

            }
            else
            {
                this.Value = this.Minimum;
                this.Text = this.Minimum.ToString();
            }




        }



        void NumericUpDownShadowed_TextChanged(object sender, EventArgs e)
        {
     

            int result = 0;
            // Acts only once the text is at least as long as Minimum's text; with Minimum 10, one
            // typed character does nothing yet.
            if(this.Text.Length >= this.Minimum.ToString().Length)
            {
                string strValue = this.Value.ToString();

                if (strValue.Length > 1)
                {
                    // Leading zeros are stripped from Value's string unless a decimal separator
                    // follows, so "007" becomes "7". An all-zero string becomes "0", and a
                    // separator left in front gets a "0" prefix.
                    if (strValue.IndexOf("0") == 0 && strValue.Substring(1, 1) != CultureInfo.CurrentCulture.NumberFormat.NumberDecimalSeparator)
                    {
                        strValue = strValue.TrimStart(new char[] { '0' });
                        if (strValue == "")
                            strValue = "0";
                        else if (strValue.Substring(0, 1) == CultureInfo.CurrentCulture.NumberFormat.NumberDecimalSeparator)
                            strValue = strValue.Insert(0, "0");
                        this.Text = strValue;

                    }
                }

                // Text with a decimal part fails int.TryParse and leaves result at 0, so only the
                // later branches see it.
                int.TryParse(strValue, out result);
                
                if(result > this.Maximum)
                {

                    this.Value = this.Maximum;
                    this.Text = this.Maximum.ToString();
                    return;
                }

                else if (result > this.Minimum)
                {

                    // The text, not the rounded integer, is converted and then clamped into
                    // Minimum..Maximum before becoming Value.
                    decimal manualvalue = System.Convert.ToDecimal(this.Text);

                    if(manualvalue > this.Maximum)
                        this.Value = this.Maximum;
                    else if(manualvalue < this.Minimum)
                        this.Value = this.Minimum;
                    else
                        this.Value = manualvalue;
                }

            }


        }

        void this_KeyPress(object sender, KeyPressEventArgs e)
        {
            
            // A second minus sign is rejected while the value is already negative.
            if(e.KeyChar == '-' && this.Value < 0)
            {
                e.Handled = true;
            }

        }

        /// <summary>
        /// Calls the protected SetStyle on any control and switches the given flags on.
        /// </summary>
        static public void SetStyleReflected(Control control, ControlStyles flag)
        {
            // trick to set protected method
            control.GetType().GetMethod("SetStyle", BindingFlags.Instance | BindingFlags.NonPublic)
                .Invoke(control, new object[] { flag, true });

        }

        #region UpDown drawings

        /// <summary>
        /// In the reflected state fields, 1 means the up button and 2 the down button.
        /// </summary>
        protected bool DownButtonPushed { get { return ((int)buttonPushedState.GetValue(Controls[0]) == 2 ? true : false); } }
        protected bool UpButtonPushed { get { return ((int)buttonPushedState.GetValue(Controls[0]) == 1 ? true : false); } }



        protected bool DownButtonMouseOver { get { return ((int)buttonMouseOverState.GetValue(Controls[0]) == 2 ? true : false); } }
        protected bool UpButtonMouseOver { get { return ((int)buttonMouseOverState.GetValue(Controls[0]) == 1 ? true : false); } }

        /// <summary>
        /// Pixel width used for every button rectangle drawn below.
        /// </summary>
        const int DefaultButtonsWidth = 16;
        FieldInfo buttonPushedState, buttonMouseOverState;



        private void upDownButtons_Paint(object sender, PaintEventArgs e)
        {
            // LikeWindows leaves the default drawing, and FixedUpButton under visual styles draws
            // only a grey line along the top.
            if (type == NumericUpDownFixedType.LikeWindows)
                return; // Do nothing as windows standard graph

            int halfHeight = this.ClientSize.Height / 2;

            if (Application.RenderWithVisualStyles)
            {
                #region Visual styles painting

                VisualStyleRenderer renderer = new VisualStyleRenderer(
                    UpButtonMouseOver? VisualStyleElement.Spin.Up.Hot : VisualStyleElement.Spin.Up.Normal);
                if (type == NumericUpDownFixedType.FixedUpButton)
                {
                    e.Graphics.DrawLine(Pens.DarkGray, 1, 1, e.ClipRectangle.Width - 2, 1);
                    return;
                }
                if (this.Enabled == false)
                    renderer.SetParameters(VisualStyleElement.Spin.Up.Disabled);
                else if (UpButtonPushed)
                    renderer.SetParameters(VisualStyleElement.Spin.Up.Pressed);
                // Each half uses half of this control's client height. The rectangles start at -1
                // and are 3 pixels wider than the buttons so the themed borders run past the
                // painted area.
                renderer.DrawBackground(e.Graphics, new Rectangle(-1, -2, DefaultButtonsWidth + 3, halfHeight + 1));

                if (this.Enabled == false)
                    renderer.SetParameters(VisualStyleElement.Spin.Down.Disabled);
                else if (DownButtonPushed)
                    renderer.SetParameters(VisualStyleElement.Spin.Down.Pressed);
                else
                    renderer.SetParameters(DownButtonMouseOver? VisualStyleElement.Spin.Down.Hot : VisualStyleElement.Spin.Down.Normal);
                renderer.DrawBackground(e.Graphics, new Rectangle(-1, halfHeight-1, DefaultButtonsWidth + 3, halfHeight + 1));

                #endregion
            }
            else
            {
                #region Windows computer legacy painting

                // A FixedSingle border gives flat buttons. Pressed overrides disabled, and
                // disabled shows Inactive.
                ButtonState normalState = (BorderStyle == BorderStyle.FixedSingle) ? ButtonState.Flat : ButtonState.Normal;
                ControlPaint.DrawScrollButton(e.Graphics, new Rectangle(-1, -1, DefaultButtonsWidth + 2, halfHeight + 1),
                    ScrollButton.Up, UpButtonPushed ? ButtonState.Pushed : (this.Enabled ? normalState : ButtonState.Inactive));

                ControlPaint.DrawScrollButton(e.Graphics, new Rectangle(-1, halfHeight, DefaultButtonsWidth + 2, halfHeight+1),
                    ScrollButton.Down, DownButtonPushed? ButtonState.Pushed : (this.Enabled? normalState : ButtonState.Inactive));
                #endregion
            }
        }


        #endregion
    }
}
