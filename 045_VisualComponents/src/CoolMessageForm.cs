/*
 * Builds a message dialog from its designer controls: a label for the text, OK and Cancel buttons
 * that close the form with their DialogResult, and picture boxes for icons. The four-argument
 * constructor runs the designer setup first, then passes caption, text, buttons and icon through
 * write-only properties that only change control state.
 */
using System.Windows.Forms;

namespace VisualComponents
{
    /// <summary>
    /// Форма вывода информации 
    /// </summary>
    public partial class CoolMessageForm : Form
    {
        public CoolMessageForm()
        {
            InitializeComponent();
        }

        /// <summary>
        /// Конструктор формы
        /// </summary>
        /// <param name="caption">Заголовок формы</param>
        /// <param name="messageText">Текст сообщения</param>
        /// <param name="butons">Кнопки отображаемые на форме</param>
        /// <param name="icon">Значок сообщения</param>
        public CoolMessageForm(string caption, string messageText, MessageBoxButtons butons, MessageBoxIcon icon) : this()
        {
            // Icon here hides Form.Icon, so this assignment picks a picture box rather than
            // setting the window icon.
            Caption = caption;
            MessageText = messageText;
            Buttons = butons;
            Icon = icon;
        }
        /// <summary>
        /// Заголовок формы
        /// </summary>
        public string Caption
        {
            set
            {
                Text = value;
            }
        }

        /// <summary>
        /// Иконка сообщения
        /// </summary>
        public new MessageBoxIcon Icon
        {
            set
            {
                // Each of the four handled values makes one picture box visible, and any other
                // value, such as None, changes nothing. Error and Stop share Hand's value,
                // Information shares Asterisk's and Warning shares Exclamation's, so those aliases
                // land here too.
                if (value == MessageBoxIcon.Hand)
                {
                    errorPictureBox.Visible = true;
                }
                else if (value == MessageBoxIcon.Asterisk)
                {
                    infoPictureBox.Visible = true;
                }
                else if (value == MessageBoxIcon.Exclamation)
                {
                    alertPictureBox.Visible = true;
                }
                else if (value == MessageBoxIcon.Question)
                {
                    questionPictureBox.Visible = true;
                }
            }
        }

        /// <summary>
        /// Кнопки формы
        /// </summary>
        public MessageBoxButtons Buttons
        {
            set
            {
                // Only OK and YesNo are handled; other MessageBoxButtons values keep the designer
                // layout.
                if (value == MessageBoxButtons.OK)
                {
                    // Только кнопка OK
                    btnOK.Location = new System.Drawing.Point(156, 73);
                }
                else if (value == MessageBoxButtons.YesNo)
                {
                    // Swapping the locations puts the No button where OK was designed and Yes
                    // where Cancel was.
                    System.Drawing.Point _location = this.btCancel.Location;
                    this.btCancel.Location = this.btnOK.Location;
                    this.btnOK.Location = _location;

                    this.btCancel.Visible = true;

                    // AcceptButton and CancelButton still point at these buttons, so Enter returns
                    // Yes and Escape returns No.
                    this.btCancel.DialogResult = DialogResult.No;
                    this.btnOK.DialogResult = DialogResult.Yes;

                    this.btnOK.Text = Messages.Yes;
                    this.btCancel.Text = Messages.No;
                }
            }
        }

        /// <summary>
        /// Текст сообщения
        /// </summary>
        public string MessageText
        {
            set
            {
                lblMessage.Text = value;
            }
        }
    }
}
