/*
 * Builds a settings group: a header label above a top-down list of ItemControl rows, one row per
 * distinct SettingItem. Initialize rebuilds the rows, and AddControl adds one row. AddControl also
 * keeps one per-column maximum-width array and pushes it to every row, so the columns line up.
 * When a row's value changes, String and IPAddress rows are checked with a shared ErrorProvider,
 * dependent rows of a master checkbox are enabled or disabled, and ItemValueChanged is raised.
 * itemList is created only in Initialize, so Initialize must run before AddControl or
 * ToggleControls.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Drawing;
using System.Windows.Forms;
using VisualComponents.SettingsItems;

namespace VisualComponents.SettingsItems
{
    public class GroupControl : UserControl
    {        

        /// <summary>
        /// Items already in the group; AddControl checks this list with Contains, so an equal item
        /// is never given a second row.
        /// </summary>
        private List<SettingItem> settings = new List<SettingItem>();

        private FlowLayoutPanel layoutPanel;

        private Label header;
        /// <summary>
        /// Default shadow color handed to each new row; the ShadowColor setter also pushes later
        /// changes to the existing rows.
        /// </summary>
        private Color shadowColor = Color.Gold;

        /// <summary>
        /// Raised by paramControl_ValueChanged after validation and dependency updates, with this
        /// group as sender and EventArgs.Empty.
        /// </summary>
        public event EventHandler ItemValueChanged;

        /// <summary>
        /// True when no row's input control has error text in errProvider. Only SetError writes
        /// that text, so only String and IPAddress rows can make this false. Before Initialize,
        /// itemList is null and the result is true.
        /// </summary>
        public bool IsValidValues
        {
            get
            {
                if (itemList != null)
                {
                    foreach (ItemControl item in itemList)
                    {
                        if (!string.IsNullOrEmpty(errProvider.GetError(item.InputControl)))
                            return false;
                    }
                }
                return true;
            }
        }

        public string Name
        {
            get
            {
                return this.header.Text;
            }
            set
            {
                this.header.Text = value;
            }
        }

        public Color ShadowColor
        {
            get
            {
                return shadowColor;
            }
            set
            {
                shadowColor = value;
                if (itemList != null)
                {
                    foreach (ItemControl item in itemList)
                    {
                        item.ShadowColor = value;                        
                    }
                }
            }
        }


        private ErrorProvider errProvider = new ErrorProvider();

        /// <summary>
        /// Widest width seen so far for each column, across all rows. It is null until the first
        /// AddControl and is not reset by Initialize, so widths from an earlier list still apply to
        /// the rows of a new one.
        /// </summary>
        private int[] MaxPartSizeArray;        
        /// <summary>
        /// Rows in display order, parallel to settings; created in Initialize.
        /// </summary>
        private List<ItemControl> itemList;

        public string HeaderText
        {
            get { return header.Text; }
            set { header.Text = value; }
        }       

        #region Constructors
        public GroupControl()
        {
            InitializeComponent();
        }
        /// <summary>
        /// Reads the header's auto-sized width and height after the text is set, then turns
        /// AutoSize off and fixes them. For example, an auto height of 17 becomes a fixed 22.
        /// </summary>
        public GroupControl(string headerText)
            : this()
        {
            HeaderText = headerText;
            int headerControlWidth = header.Width;
            int headerControlHeight = header.Height + 5;
            header.AutoSize = false;
            header.Width = headerControlWidth;
            header.Height = headerControlHeight;
        }

        /// <summary>
        /// Runs the chain InitializeComponent, then header sizing, then builds the rows from
        /// paramList.
        /// </summary>
        public GroupControl(string headerText, List<SettingItem> paramList)
            : this(headerText)
        {
            Initialize(paramList);
        }
        #endregion Constructors

        private void InitializeComponent()
        {
            this.layoutPanel = new System.Windows.Forms.FlowLayoutPanel();
            this.header = new System.Windows.Forms.Label();
            this.SuspendLayout();
            // 
            // header
            // 
            this.header.Font = new System.Drawing.Font("Tahoma", 10F, System.Drawing.FontStyle.Regular);
            this.header.AutoSize = true;
            // 
            // layoutPanel
            // 
            this.layoutPanel.AutoSize = true;
            this.layoutPanel.Dock = System.Windows.Forms.DockStyle.Fill;
            this.layoutPanel.FlowDirection = System.Windows.Forms.FlowDirection.TopDown;
            this.layoutPanel.WrapContents = false;
            this.layoutPanel.Location = new System.Drawing.Point(0, 0);
            this.layoutPanel.Name = "layoutPanel";
            this.layoutPanel.Size = new System.Drawing.Size(0, 0);
            this.layoutPanel.TabIndex = 0;
            this.layoutPanel.Padding = new System.Windows.Forms.Padding(0);
            // 
            // GroupControl
            // 
            this.AutoScaleMode = System.Windows.Forms.AutoScaleMode.Font;
            this.AutoSize = true;
            this.AutoSizeMode = System.Windows.Forms.AutoSizeMode.GrowAndShrink;
            this.AutoValidate = System.Windows.Forms.AutoValidate.EnablePreventFocusChange;
            this.layoutPanel.Controls.Add(this.header);
            this.Controls.Add(this.layoutPanel);
            this.Margin = new System.Windows.Forms.Padding(3, 3, 3, 3);
            this.Size = new System.Drawing.Size(0, 0);
            this.ResumeLayout(false);
            this.PerformLayout();
        }

        public void Initialize(List<SettingItem> paramList)
        {
            // Clearing the panel also removes the header, so it is added back first to stay at the
            // top of the top-down flow.
            layoutPanel.Controls.Clear();            
            layoutPanel.Controls.Add(header);
            itemList = new List<ItemControl>();
            settings.Clear();

            // A null or empty list leaves only the header and no rows.
            if (paramList != null && paramList.Count > 0)
            {
                this.SuspendLayout();
                foreach (SettingItem item in paramList)
                {
                    // проверяем, чтобы одинаковые элементы не добавлялись повторно
                    if (!settings.Contains(item))
                    {
                        this.AddControl(item);
                    }
                }
                this.ResumeLayout();
            }

            // после добавления всех элементов выполняем состояние отображения для зависимых полей
            foreach (ItemControl control in itemList)
            {
                // Each Checked assignment changes the value and so raises CheckedChanged. The two
                // flips end at the original state but let the handlers run now that every
                // dependent row exists.
                if (control.InputControl is CheckBox && control.Item.DependableItems != null && control.Item.DependableItems.Count > 0)
                {
                    CheckBox checkBox = control.InputControl as CheckBox;
                    checkBox.Checked = !checkBox.Checked;
                    checkBox.Checked = !checkBox.Checked;
                }
            }            
        }

        protected override void OnVisibleChanged(EventArgs e)
        {
            base.OnVisibleChanged(e);
            
        }

        /// <summary>
        /// Метод добавления в группу нового элемента
        /// </summary>
        /// <param name="param">Элемент</param>
        public void AddControl(SettingItem param)
        {
            // Guards direct callers too, since the loop in Initialize checks the same list.
            if (!settings.Contains(param))
            {
                settings.Add(param);
                // The row gets a reference to this group as its owner.
                ItemControl itemControl = new ItemControl(param, this);         
       
                itemControl.ShadowColor = this.shadowColor;
                
                itemControl.Margin = new Padding(1);
                itemControl.ValueChanged += paramControl_ValueChanged;                
                layoutPanel.Controls.Add(itemControl);

                itemList.Add(itemControl);

                // Example: the first row's widths [100,50] are copied in. A second row with
                // [80,70] raises the array to [100,70], and all rows receive [100,70].
                int[] itemWidths = itemControl.GetWidths();
                // проверим были ли в массиве всех ширин столбцов уже инициализированы значения
                //    в случае, если это первый в группе элемент - инициализируем массив
                if (MaxPartSizeArray == null)
                {
                    MaxPartSizeArray = new int[itemWidths.Length];
                    itemWidths.CopyTo(MaxPartSizeArray, 0);
                }               

                // проверим, нет ли у добавляемого элемента большей ширины для какого-то из остальных столбцов
                if (MaxPartSizeArray.Length < itemWidths.Length)
                {
                    MaxPartSizeArray = new int[itemWidths.Length];
                    for (int i = 0; i < itemWidths.Length; i++)
                        MaxPartSizeArray[i] = itemWidths[i];

                    foreach (ItemControl item in itemList)
                        item.SetWidths(itemWidths);

                }
                else
                {
                    // Only the new row's column count is compared; if it has fewer columns, the
                    // rest keep their earlier maxima.
                    for (int i = 0; i < itemWidths.Length; i++)
                    {
                        if ((itemWidths[i]) > MaxPartSizeArray[i])
                            MaxPartSizeArray[i] = (itemWidths[i]);
                    }

                    // Existing rows are resized too, so every column stays aligned with the widest
                    // entry.
                    foreach (ItemControl item in itemList)
                        item.SetWidths(MaxPartSizeArray);
                }
            }
        }

        private void paramControl_ValueChanged(object sender, EventArgs e)
        {
            ItemControl paramControl = sender as ItemControl;
            // Validation and dependency handling run only for items with IsCheckValidValue, but
            // ItemValueChanged below is raised for every change.
            if (paramControl != null && paramControl.Item.IsCheckValidValue)
            {
                SetError(paramControl);

                // проверяем не является ли элемент главным
                if (paramControl.InputControl is CheckBox && paramControl.Item.DependableItems != null &&
                    paramControl.Item.DependableItems.Count > 0)
                {
                    foreach (ItemControl item in itemList)
                    {
                        if (paramControl.Item.DependableItems.Contains(item.Name))
                        {
                            // A dependent row's input is enabled when the master's value converts
                            // to true. Its error is re-evaluated afterwards because SetError
                            // clears errors on disabled inputs.
                            item.InputControl.Enabled = Convert.ToBoolean(paramControl.Item.Value);
                            SetError(item);
                        }
                    }
                }
            }
            if (ItemValueChanged != null)
                ItemValueChanged(this, EventArgs.Empty);
        }

        /// <summary>
        /// Sets or clears the ErrorProvider text for one row. An input that is disabled never gets
        /// an error, so disabled dependents cannot make IsValidValues false. Types other than
        /// IPAddress and String leave any existing error text unchanged.
        /// </summary>
        private void SetError(ItemControl item)
        {
            if (item.Item.Type == SettingType.IPAddress)
            {
                // An IP value whose text is exactly "..." counts as invalid.
                if (item.Item.Value.ToString() == "..." && item.InputControl.Enabled)
                    errProvider.SetError(item.InputControl, Messages.InvalidValue);
                else
                    errProvider.SetError(item.InputControl, "");
            }
            else if (item.Item.Type == SettingType.String)
            {
                if (string.IsNullOrEmpty(item.Item.Value.ToString()) && item.InputControl.Enabled)
                    errProvider.SetError(item.InputControl, Messages.InvalidValue);
                else
                    errProvider.SetError(item.InputControl, "");
            }
        }



        /// <summary>
        /// Passes the flag to every row's ToggleControl; needs itemList, so Initialize must have
        /// run.
        /// </summary>
        internal void ToggleControls(bool enable)
        {
            foreach (ItemControl control in itemList)
            {
                control.ToggleControl(enable);
            }
        }

    
    }
}
