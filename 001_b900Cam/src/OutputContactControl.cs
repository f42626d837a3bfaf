/*
 * A WinForms user control for one output contact: a title text box, an enabled check box, a
 * confirm-closure check box, and a type selector that shows a picture between up and down arrow
 * buttons. The check box and text box properties pass straight through to the child controls, and
 * each child's change event is relayed as one of this control's events. The current type is held
 * in typeContact together with curIndexTypeContact, an index into the distinct enum values
 * collected in the constructor. The arrows step that index with wrap-around, while the TypeContact
 * property finds the index from a value. Each type change raises TypeContactChanged, swaps the
 * picture, and overwrites the title with the type's title.
 */
using System;
using System.ComponentModel;
using System.Drawing;
using System.Data;
using System.Linq;
using System.Windows.Forms;
using Peldatro.Camera;
using VisualComponents;


namespace b900Cam
{
    /// <summary> Элемент управления обеспечивает отображение и задание информации о выходных контактах. </summary>
    public class OutputContactControl : UserControl
    {
        #region Методы и элементы класса

        #region События класса
        /// <summary> Событие происходит при изменении типа контакта. </summary>
        [Browsable(true)]
        public event EventHandler<System.EventArgs> TypeContactChanged;
        /// <summary> Метод излучения события</summary>
        /// <remarks> Этот метод вызывается, когда нужно информировать другие классы о наступлении
        /// события. </remarks>
        protected void OnTypeContactChanged()
        {
            // The delegate is copied to a local first, so a subscriber removed on another thread
            // between the null check and the call cannot cause a null reference.
            EventHandler<System.EventArgs> handler = TypeContactChanged;
            if (handler != null)
            {
                handler(this, new EventArgs());
            }
        }

        /// <summary> Событие происходит при изменении признака включательности контакта. </summary>
        [Browsable(true)]
        public event EventHandler<System.EventArgs> EnabledContactChanged;
        /// <summary> Метод излучения события</summary>
        /// <remarks> Этот метод вызывается, когда нужно информировать другие классы о наступлении
        /// события. </remarks>
        protected void OnEnabledContactChanged()
        {
            EventHandler<System.EventArgs> handler = EnabledContactChanged;
            if (handler != null)
            {
                handler(this, new EventArgs());
            }
        }

        /// <summary> Событие происходит при изменении признака потверждения замыкания контакта. </summary>
        [Browsable(true)]
        public event EventHandler<System.EventArgs> ConfirmClosureContactChanged;
        /// <summary> Метод излучения события</summary>
        /// <remarks> Этот метод вызывается, когда нужно информировать другие классы о наступлении
        /// события. </remarks>
        protected void OnConfirmClosureContactChanged()
        {
            EventHandler<System.EventArgs> handler = ConfirmClosureContactChanged;
            if (handler != null)
            {
                handler(this, new EventArgs());
            }
        }

        /// <summary> Событие происходит при изменении имени контакта. </summary>
        [Browsable(true)]
        public event EventHandler<System.EventArgs> TitleContactChanged;
        /// <summary> Метод излучения события</summary>
        /// <remarks> Этот метод вызывается, когда нужно информировать другие классы о наступлении
        /// события. </remarks>
        protected void OnTitleContactChanged()
        {
            // This is also raised when a type change rewrites the title, because the title box's
            // TextChanged handler calls this method.
            EventHandler<System.EventArgs> handler = TitleContactChanged;
            if (handler != null)
            {
                handler(this, new EventArgs());
            }
        }
        #endregion

        #region Свойства класса
        #region Общие
        /// <summary> Получает или задает число контакта.</summary>
        [Browsable(true), DefaultValue(1)]
        public int NumberContact { get; set; }
        #endregion

        #region Включатель
        #region Свойства
        /// <summary> Получает или задает признак включательности контакта.</summary>
        [Browsable(true), DefaultValue(true)]
        public bool EnabledContact
        {
            get
            {
                // The value is read straight from the check box. Setting a different value fires
                // CheckedChanged and, through it, EnabledContactChanged.
                return enabledCheckBox.Checked;
            }
            set
            {
                enabledCheckBox.Checked = value;
            }
        }

        /// <summary> Получает или задает признак доступности элемента со признаком включательности контакта.</summary>
        [Browsable(true), DefaultValue(true)]
        public bool EnabledContactEnabled
        {
            get
            {
                // This only controls whether the user can edit the check box; EnabledContact keeps
                // its value either way.
                return enabledCheckBox.Enabled;
            }
            set
            {
                enabledCheckBox.Enabled = value;
            }
        }
        #endregion
        #endregion

        #region Потверждение замыкания контакта
        #region Свойства
        /// <summary> Получает или задает признак потверждения замыкания контакта.</summary>
        [Browsable(true), DefaultValue(true)]
        public bool ConfirmClosureContact
        {
            get
            {
                return confirmClosureCheckBox.Checked;
            }
            set
            {
                // Assigning a different value raises ConfirmClosureContactChanged through the
                // check box's CheckedChanged handler.
                confirmClosureCheckBox.Checked = value;
            }
        }

        /// <summary> Получает или задает признак доступности элемента признака потверждения замыкания контакта.</summary>
        [Browsable(true), DefaultValue(true)]
        public bool ConfirmClosureContactEnabled
        {
            get
            {
                return confirmClosureCheckBox.Enabled;
            }
            set
            {
                confirmClosureCheckBox.Enabled = value;
            }
        }
        #endregion
        #endregion

        #region Тип контакта
        #region Свойства
        /// <summary> Получает или задает тип контакта.</summary>
        [Browsable(true), DefaultValue(TypeContact.Key)]
        public TypeContact TypeContact
        {
            get
            {
                return typeContact;
            }
            set
            {
                // Enum.IsDefined rejects integers cast to TypeContact that match no member, such
                // as (TypeContact)99, and it does so before any state changes.
                if (!Enum.IsDefined(typeof(TypeContact), value))
                {
                    throw new ArgumentException("TypeContact");
                }

                // Assigning the current type again does nothing: no event is raised and a
                // user-edited title is not replaced by the type's title.
                if (typeContact != value)
                {
                    UpdateTypeContact(value);
                }
            }
        }


        /// <summary> Получает или задает признак доступности элемента типа контакта.</summary>
        /// <remarks> В случае недоступности элемента типа контакта оный можно только отобразить. Изменять тип контакта
        /// при этом невозможно.</remarks>
        [Browsable(true), DefaultValue(true)]
        public bool TypeContactEnabled
        {
            get
            {
                return typeContactTLP.Enabled;
            }
            set
            {
                // Disabling the panel blocks input, and hiding the arrows leaves only the picture.
                // The Enabled setter writes the same Visible flags, so whichever setter runs last
                // decides whether the arrows show.
                typeContactTLP.Enabled = value;
                arrowUpBitmapButton.Visible = value;
                arrowDownBitmapButton.Visible = value;
            }
        }
        #endregion
        #endregion

        #region Название контакта
        #region Свойства
        /// <summary> Получает или задает название контакта.</summary>
        [Browsable(true)]
        public string TitleContact
        {
            get
            {
                return titleTextBox.Text;
            }
            set
            {
                // Assigning text that differs from the current text raises TitleContactChanged
                // through TextChanged.
                titleTextBox.Text = value;
            }
        }

        /// <summary> Получает или задает признак доступности элемента имени контакта.</summary>
        [Browsable(true), DefaultValue(true)]
        public bool TitleContactEnabled
        {
            get
            {
                return titleTextBox.Enabled;
            }
            set
            {
                titleTextBox.Enabled = value;
            }
        }
        #endregion
        #endregion

        /// <summary>Возвращает или задает состояние, показывающее включен ли элемент управления. </summary>
        [Browsable(true), DefaultValue(true)]
        public new bool Enabled
        {
            get
            {
                return base.Enabled;
            }
            set
            {
                // Because this hides the base Enabled with new, only calls made through an
                // OutputContactControl reference also toggle the arrows. A call through a Control
                // reference changes only base.Enabled.
                base.Enabled = value;
                arrowUpBitmapButton.Visible = value;
                arrowDownBitmapButton.Visible = value;
            }
        }
        #endregion

        /// <summary> Инициализирует новый экземпляр класса OutputContactControl. </summary>
        public OutputContactControl()
        {
            InitializeComponent();

            // Enum.GetValues returns the values sorted by their underlying numbers, an alias's value
            // once more; the arrows step through the distinct values in that order, and
            // curIndexTypeContact indexes this array.
            this.typeContactValues = Enum.GetValues(typeof(TypeContact)).Cast<TypeContact>().Distinct().ToArray();

            this.NumberContact = 1;
            this.typeContact = TypeContact.Key;
            // The private overload is called instead of the property so that the first picture and
            // title are shown even though typeContact already equals Key. The events it raises
            // have no subscribers yet.
            UpdateTypeContact(this.typeContact);
        }

        /// <summary>
        /// Maps a type to its embedded bitmap. A value outside these five cases returns null, which
        /// leaves the picture box with no background image.
        /// </summary>
        private Bitmap GetMainFormResourcesBy(TypeContact type)
        {
            Bitmap resourceBitmap = null;
            switch (type)
            {
                case TypeContact.Alarm:
                    resourceBitmap = b900Cam.Forms.Controls.OutputContactControl.Resources.TypeContactPictuteBox_Alarm;
                    break;
                case TypeContact.Barrier:
                    resourceBitmap = b900Cam.Forms.Controls.OutputContactControl.Resources.TypeContactPictuteBox_Barrier;
                    break;
                case TypeContact.Gate:
                    resourceBitmap = b900Cam.Forms.Controls.OutputContactControl.Resources.TypeContactPictuteBox_Gate;
                    break;
                case TypeContact.Key:
                    resourceBitmap = b900Cam.Forms.Controls.OutputContactControl.Resources.TypeContactPictuteBox_Key;
                    break;
                case TypeContact.Lamp:
                    resourceBitmap = b900Cam.Forms.Controls.OutputContactControl.Resources.TypeContactPictuteBox_Lamp;
                    break;
            }
            
            return resourceBitmap;
        }
        #endregion

        #region Обработчики событий класса
        #region При событиях стрелок
        private void ArrowUpBitmapButton_Click(object sender, System.EventArgs e)
        {
            // The up arrow steps backward through the value order and the down arrow steps
            // forward.
            PreviousTypeContact();
        }

        private void ArrowDownBitmapButton_Click(object sender, System.EventArgs e)
        {
            NextTypeContact();
        }
        #endregion
        #endregion

        #region Приватные методы и поля класса
        #region Операции с типом контакта

        #region Поля класса
        /// <summary>
        /// Filled once in the constructor. curIndexTypeContact indexes this array and is kept in
        /// step with typeContact by both UpdateTypeContact overloads.
        /// </summary>
        private Array typeContactValues = null;
        private int curIndexTypeContact = 0;
        private TypeContact typeContact;
        #endregion

        #region Методы класса
        /// <summary> Переключает тип контакта на предыдущий. </summary>
        private void PreviousTypeContact()
        {
            // The index wraps around: from index 0 it moves to the last value, so with five values
            // 0 becomes 4.
            curIndexTypeContact--;
            if (curIndexTypeContact < 0)
            {
                curIndexTypeContact = (typeContactValues.Length - 1);
            }

            UpdateTypeContact(curIndexTypeContact);
        }

        /// <summary> Переключает тип контакта на следующий. </summary>
        private void NextTypeContact()
        {
            // The index wraps from the last value back to 0, so with five values 4 becomes 0.
            curIndexTypeContact++;
            if (curIndexTypeContact >= typeContactValues.Length)
            {
                curIndexTypeContact = 0;
            }

            UpdateTypeContact(curIndexTypeContact);
        }

        /// <summary> Обновляет отображение типа контакта по индексу типов контакта. </summary>
        private void UpdateTypeContact(int index)
        {
            //обновляем тип контакта
            typeContact = (TypeContact)typeContactValues.GetValue(index);
            // The event is raised before the picture and title are updated, so a handler sees the
            // new TypeContact but still the old picture and TitleContact.
            OnTypeContactChanged();

            //обновляем отображение типа контакта
            typePictuteBox.BackgroundImage = GetMainFormResourcesBy(typeContact);
            // This replaces any user-entered title with the type's title and raises
            // TitleContactChanged after TypeContactChanged.
            titleTextBox.Text = typeContact.GetTitle();
        }

        /// <summary> Обновляет отображение типа контакта. </summary>
        private void UpdateTypeContact(TypeContact type)
        {
            // A linear search finds the value's position so that later arrow clicks continue from
            // it. For a value not in the array, the loop ends with the index equal to the array
            // length.
            this.curIndexTypeContact = 0;
            foreach (TypeContact typeV in this.typeContactValues)
            {
                if (typeV == type)
                {
                    break;
                }
                this.curIndexTypeContact++;
            }

            //обновляем тип контакта
            typeContact = type;
            // The order matches the index overload: the event comes first and the display is
            // updated after it.
            OnTypeContactChanged();

            //обновляем отображение типа контакта
            typePictuteBox.BackgroundImage = GetMainFormResourcesBy(typeContact);
            titleTextBox.Text = typeContact.GetTitle();            
        }
        #endregion
        #endregion

        #region Обработчики событий класса
        /// <summary>
        /// Relays the check box change, whether it came from a click or from the EnabledContact
        /// setter.
        /// </summary>
        private void EnabledCheckBox_CheckedChanged(object sender, System.EventArgs e)
        {
            OnEnabledContactChanged();
        }

        private void TitleTextBox_TextChanged(object sender, System.EventArgs e)
        {
            OnTitleContactChanged();
        }

        private void ConfirmClosureCheckBox_CheckedChanged(object sender, System.EventArgs e)
        {
            OnConfirmClosureContactChanged();
        }
        #endregion
        #endregion

        #region Component Designer generated code
        /// <summary>
        /// InitializeComponent never assigns this container, so Dispose skips it while it is null.
        /// </summary>
        private System.ComponentModel.IContainer components = null;
        private VisualComponents.BitmapButtonEx arrowDownBitmapButton;
        private System.Windows.Forms.PictureBox typePictuteBox;
        private System.Windows.Forms.TableLayoutPanel typeContactTLP;
        private System.Windows.Forms.TextBox titleTextBox;
        private System.Windows.Forms.CheckBox enabledCheckBox;
        private VisualComponents.BitmapButtonEx arrowUpBitmapButton;
        private System.Windows.Forms.Panel typeContactPanel;
        private System.Windows.Forms.TableLayoutPanel mainTLP;
        private System.Windows.Forms.TableLayoutPanel regulateTLP;
        private System.Windows.Forms.CheckBox confirmClosureCheckBox;
        private System.Windows.Forms.TableLayoutPanel titleAndEnabledTLP;

        /// <summary> Освобождает все используемые ресурсы.</summary>
        /// <param name="disposing">true, если управляемые ресурсы должны быть удалены.</param>
        protected override void Dispose(bool disposing)
        {
            if (disposing && (components != null))
            {
                components.Dispose();
            }
            // The base class disposes the child controls held in Controls, including the bitmap
            // buttons and the picture box.
            base.Dispose(disposing);
        }

        /// <summary>
        /// Creates the child controls, applies their layout and properties from the control's
        /// resource file through ApplyResources, and wires the click, CheckedChanged and
        /// TextChanged handlers. Both check boxes are set to checked before their CheckedChanged
        /// handlers are attached, so no change events fire here. Layout stays suspended on every
        /// panel until the end, so the table layouts are calculated once.
        /// </summary>
        private void InitializeComponent()
        {
            System.ComponentModel.ComponentResourceManager resources = new System.ComponentModel.ComponentResourceManager(typeof(OutputContactControl));
            this.typeContactTLP = new System.Windows.Forms.TableLayoutPanel();
            this.arrowUpBitmapButton = new VisualComponents.BitmapButtonEx();
            this.arrowDownBitmapButton = new VisualComponents.BitmapButtonEx();
            this.typePictuteBox = new System.Windows.Forms.PictureBox();
            this.titleTextBox = new System.Windows.Forms.TextBox();
            this.enabledCheckBox = new System.Windows.Forms.CheckBox();
            this.typeContactPanel = new System.Windows.Forms.Panel();
            this.mainTLP = new System.Windows.Forms.TableLayoutPanel();
            this.regulateTLP = new System.Windows.Forms.TableLayoutPanel();
            this.confirmClosureCheckBox = new System.Windows.Forms.CheckBox();
            this.titleAndEnabledTLP = new System.Windows.Forms.TableLayoutPanel();
            this.typeContactTLP.SuspendLayout();
            ((System.ComponentModel.ISupportInitialize)(this.typePictuteBox)).BeginInit();
            this.typeContactPanel.SuspendLayout();
            this.mainTLP.SuspendLayout();
            this.regulateTLP.SuspendLayout();
            this.titleAndEnabledTLP.SuspendLayout();
            this.SuspendLayout();
            // 
            // typeContactTLP
            // 
            resources.ApplyResources(this.typeContactTLP, "typeContactTLP");
            this.typeContactTLP.Controls.Add(this.arrowUpBitmapButton, 1, 0);
            this.typeContactTLP.Controls.Add(this.arrowDownBitmapButton, 1, 4);
            this.typeContactTLP.Controls.Add(this.typePictuteBox, 1, 2);
            this.typeContactTLP.Name = "typeContactTLP";
            // 
            // arrowUpBitmapButton
            // 
            resources.ApplyResources(this.arrowUpBitmapButton, "arrowUpBitmapButton");
            this.arrowUpBitmapButton.BackColor = System.Drawing.Color.FromArgb(44, 44, 44);
            this.arrowUpBitmapButton.BackgroundDisplayed = false;
            this.arrowUpBitmapButton.BorderColor = System.Drawing.Color.FromArgb(44, 44, 44);
            this.arrowUpBitmapButton.BorderDisplayed = false;
            this.arrowUpBitmapButton.ClampDelay = 0;
            this.arrowUpBitmapButton.ClampEnabled = true;
            this.arrowUpBitmapButton.FocusRectangleEnabled = false;
            this.arrowUpBitmapButton.ImageBorderColor = System.Drawing.Color.Transparent;
            this.arrowUpBitmapButton.ImageBorderEnabled = false;
            this.arrowUpBitmapButton.ImageClampedMouseOver = null;
            this.arrowUpBitmapButton.ImageDropShadow = true;
            this.arrowUpBitmapButton.ImageFocused = null;
            this.arrowUpBitmapButton.ImageInactive = null;
            this.arrowUpBitmapButton.ImageMouseOver = ((System.Drawing.Image)(resources.GetObject("arrowUpBitmapButton.ImageMouseOver")));
            this.arrowUpBitmapButton.ImageNormal = ((System.Drawing.Image)(resources.GetObject("arrowUpBitmapButton.ImageNormal")));
            this.arrowUpBitmapButton.ImagePressed = ((System.Drawing.Image)(resources.GetObject("arrowUpBitmapButton.ImagePressed")));
            this.arrowUpBitmapButton.InnerBorderColor = System.Drawing.Color.LightGray;
            this.arrowUpBitmapButton.InnerBorderColor_Focus = System.Drawing.Color.LightBlue;
            this.arrowUpBitmapButton.InnerBorderColor_MouseOver = System.Drawing.Color.Gold;
            this.arrowUpBitmapButton.InnerBorderEnabled = false;
            this.arrowUpBitmapButton.Name = "arrowUpBitmapButton";
            this.arrowUpBitmapButton.OffsetPressedContent = true;
            this.arrowUpBitmapButton.StretchImage = true;
            this.arrowUpBitmapButton.TextDropShadow = true;
            this.arrowUpBitmapButton.UseVisualStyleBackColor = false;
            this.arrowUpBitmapButton.Click += new System.EventHandler(this.ArrowUpBitmapButton_Click);
            // 
            // arrowDownBitmapButton
            // 
            resources.ApplyResources(this.arrowDownBitmapButton, "arrowDownBitmapButton");
            this.arrowDownBitmapButton.BackColor = System.Drawing.Color.FromArgb(44, 44, 44);
            this.arrowDownBitmapButton.BackgroundDisplayed = false;
            this.arrowDownBitmapButton.BorderColor = System.Drawing.Color.FromArgb(44, 44, 44);
            this.arrowDownBitmapButton.BorderDisplayed = false;
            this.arrowDownBitmapButton.ClampDelay = 0;
            this.arrowDownBitmapButton.ClampEnabled = true;
            this.arrowDownBitmapButton.FocusRectangleEnabled = false;
            this.arrowDownBitmapButton.ImageBorderColor = System.Drawing.Color.Transparent;
            this.arrowDownBitmapButton.ImageBorderEnabled = false;
            this.arrowDownBitmapButton.ImageClampedMouseOver = null;
            this.arrowDownBitmapButton.ImageDropShadow = true;
            this.arrowDownBitmapButton.ImageFocused = null;
            this.arrowDownBitmapButton.ImageInactive = null;
            this.arrowDownBitmapButton.ImageMouseOver = ((System.Drawing.Image)(resources.GetObject("arrowDownBitmapButton.ImageMouseOver")));
            this.arrowDownBitmapButton.ImageNormal = ((System.Drawing.Image)(resources.GetObject("arrowDownBitmapButton.ImageNormal")));
            this.arrowDownBitmapButton.ImagePressed = ((System.Drawing.Image)(resources.GetObject("arrowDownBitmapButton.ImagePressed")));
            this.arrowDownBitmapButton.InnerBorderColor = System.Drawing.Color.LightGray;
            this.arrowDownBitmapButton.InnerBorderColor_Focus = System.Drawing.Color.LightBlue;
            this.arrowDownBitmapButton.InnerBorderColor_MouseOver = System.Drawing.Color.Gold;
            this.arrowDownBitmapButton.InnerBorderEnabled = false;
            this.arrowDownBitmapButton.Name = "arrowDownBitmapButton";
            this.arrowDownBitmapButton.OffsetPressedContent = true;
            this.arrowDownBitmapButton.StretchImage = true;
            this.arrowDownBitmapButton.TextDropShadow = true;
            this.arrowDownBitmapButton.UseVisualStyleBackColor = false;
            this.arrowDownBitmapButton.Click += new System.EventHandler(this.ArrowDownBitmapButton_Click);
            // 
            // typePictuteBox
            // 
            resources.ApplyResources(this.typePictuteBox, "typePictuteBox");
            this.typePictuteBox.Name = "typePictuteBox";
            this.typePictuteBox.TabStop = false;
            // 
            // titleTextBox
            // 
            resources.ApplyResources(this.titleTextBox, "titleTextBox");
            this.titleTextBox.Name = "titleTextBox";
            this.titleTextBox.TextChanged += new System.EventHandler(this.TitleTextBox_TextChanged);
            // 
            // enabledCheckBox
            // 
            resources.ApplyResources(this.enabledCheckBox, "enabledCheckBox");
            this.enabledCheckBox.Checked = true;
            this.enabledCheckBox.CheckState = System.Windows.Forms.CheckState.Checked;
            this.enabledCheckBox.Name = "enabledCheckBox";
            this.enabledCheckBox.UseVisualStyleBackColor = true;
            this.enabledCheckBox.CheckedChanged += new System.EventHandler(this.EnabledCheckBox_CheckedChanged);
            // 
            // typeContactPanel
            // 
            resources.ApplyResources(this.typeContactPanel, "typeContactPanel");
            this.typeContactPanel.BackColor = System.Drawing.Color.FromArgb(44, 44, 44);
            this.typeContactPanel.Controls.Add(this.typeContactTLP);
            this.typeContactPanel.Name = "typeContactPanel";
            // 
            // mainTLP
            // 
            resources.ApplyResources(this.mainTLP, "mainTLP");
            this.mainTLP.Controls.Add(this.typeContactPanel, 0, 0);
            this.mainTLP.Controls.Add(this.regulateTLP, 1, 0);
            this.mainTLP.Name = "mainTLP";
            // 
            // regulateTLP
            // 
            resources.ApplyResources(this.regulateTLP, "regulateTLP");
            this.regulateTLP.Controls.Add(this.confirmClosureCheckBox, 0, 1);
            this.regulateTLP.Controls.Add(this.titleAndEnabledTLP, 0, 0);
            this.regulateTLP.Name = "regulateTLP";
            // 
            // confirmClosureCheckBox
            // 
            resources.ApplyResources(this.confirmClosureCheckBox, "confirmClosureCheckBox");
            this.confirmClosureCheckBox.Checked = true;
            this.confirmClosureCheckBox.CheckState = System.Windows.Forms.CheckState.Checked;
            this.confirmClosureCheckBox.Name = "confirmClosureCheckBox";
            this.confirmClosureCheckBox.UseVisualStyleBackColor = true;
            this.confirmClosureCheckBox.CheckedChanged += new System.EventHandler(this.ConfirmClosureCheckBox_CheckedChanged);
            // 
            // titleAndEnabledTLP
            // 
            resources.ApplyResources(this.titleAndEnabledTLP, "titleAndEnabledTLP");
            this.titleAndEnabledTLP.Controls.Add(this.enabledCheckBox, 1, 0);
            this.titleAndEnabledTLP.Controls.Add(this.titleTextBox, 0, 0);
            this.titleAndEnabledTLP.Name = "titleAndEnabledTLP";
            // 
            // OutputContactControl
            // 
            resources.ApplyResources(this, "$this");
            this.Controls.Add(this.mainTLP);
            this.MinimumSize = new System.Drawing.Size(150, 80);
            this.Name = "OutputContactControl";
            this.typeContactTLP.ResumeLayout(false);
            ((System.ComponentModel.ISupportInitialize)(this.typePictuteBox)).EndInit();
            this.typeContactPanel.ResumeLayout(false);
            this.mainTLP.ResumeLayout(false);
            this.regulateTLP.ResumeLayout(false);
            this.titleAndEnabledTLP.ResumeLayout(false);
            this.titleAndEnabledTLP.PerformLayout();
            this.ResumeLayout(false);
        }
        #endregion
    }
}
