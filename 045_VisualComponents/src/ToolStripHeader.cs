/*
 * Puts a text label into a ToolStrip, such as a heading inside a context menu. Colour, text, width
 * limit and ellipsis settings are all passed through to the hosted Label; this item keeps none of
 * them itself.
 */
using System.ComponentModel;
using System.Drawing;
using System.Windows.Forms;
using System.Windows.Forms.Design;

namespace VisualComponents
{
    /// <summary>
    /// Заголовок внутри ToolStrip-а.
    /// </summary>
    [ToolStripItemDesignerAvailability(ToolStripItemDesignerAvailability.ContextMenuStrip)]
    [DesignerCategory("code")]
    public class ToolStripHeader : ToolStripControlHost
    {
        /// <summary>
        /// Конструктор.
        /// </summary>
        public ToolStripHeader()
            : base(new Label())
        {
            // A transparent background lets the strip behind the item show through.
            LabelControl.BackColor = Color.Transparent;
            // Set before AutoSize, and it also fixes the label's maximum height (see
            // AutoEllipsis).
            AutoEllipsis = true;
            LabelControl.AutoSize = true;
        }

        [Browsable(false)]
        [NotifyParentProperty(true)]
        [DesignerSerializationVisibility(DesignerSerializationVisibility.Content)]
        public Label LabelControl
        {
            get
            {
                // When the hosted control is not a Label, a new detached Label is returned, so
                // writes made through it do not reach the label that is shown.
                if ((Control != null) && (Control is Label))
                    return Control as Label;

                return new Label();
            }
        }

        /// <summary>
        /// Определяет цвет переднего плана для элемента.
        /// </summary>
        public override Color ForeColor
        {
            get { return LabelControl.ForeColor; }
            set { LabelControl.ForeColor = value; }
        }

        /// <summary>
        /// Определяет фоновый цвет для элемента.
        /// </summary>
        public override Color BackColor
        {
            get { return LabelControl.BackColor; }
            set { LabelControl.BackColor = value; }
        }

        /// <summary>
        /// Получение или установка строки.
        /// </summary>
        public override string Text
        {
            get { return LabelControl.Text; }
            set { LabelControl.Text = value; }
        }

        [Category("Custom Information")]
        [DefaultValue(0)]
        [Browsable(true)]
        [Description("Minimum width")]
        [Localizable(true)]
        [NotifyParentProperty(true)]
        public int MaximumWidth
        {
            get { return LabelControl.MaximumSize.Width; }
            set
            {
                // Keeps the height limit that matches the current AutoEllipsis setting; a height
                // of 0 means the height is not limited.
                LabelControl.MaximumSize = new Size(value, AutoEllipsis ? 12 : 0);
            }
        }

        [NotifyParentProperty(true)]
        [Browsable(true)]
        [Localizable(true)]
        [Description("Auto ellipsis")]
        [DefaultValue(true)]
        [Category("Custom Information")]
        public bool AutoEllipsis
        {
            get { return LabelControl.AutoEllipsis; }
            set
            {
                LabelControl.AutoEllipsis = value;
                // Keeps the width limit and switches only the height limit along with the ellipsis
                // setting.
                LabelControl.MaximumSize = new Size(LabelControl.MaximumSize.Width, value ? 12 : 0);
            }
        }
    }
}
