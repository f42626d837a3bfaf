/*
 * Lists devices that failed during bulk adding, with the exception raised for each. The
 * constructor fills the grid from a dictionary keyed by DeviceInfo, appends the error count to the
 * caption, and starts with the grid area collapsed by shrinking the form height. The detail button
 * adds or removes that same height. A button cell in a row opens a dialog showing that row's
 * exception chain.
 */
#region Using Directives
using System;
using System.Collections.Generic;
using System.Text;
using System.Threading;
using System.Windows.Forms;
using Peldatro.ApplicationEnviroment;
using Peldatro.ErrorHandling;
using log4net;
#endregion using Directives 
namespace RenveBex
{
    /// <summary>
    /// Форма отображения ошибок при массовом добавлении устройств.
    /// </summary>
    public partial class ErrorAddingForm : Form
    {
        /// <summary>
        /// True while the grid area is expanded; only detailButton_Click flips it.
        /// </summary>
        private bool isShowDetail;
        /// <summary>
        /// Pixels hidden or shown: the grid height plus the gap from the grid bottom to the client
        /// bottom. For example, a grid 150 high ending at 200 in a 210-high client area gives 160.
        /// </summary>
        private int showDetailDiff;

        /// <summary>
        /// Тип, описывающий единственное в системе устройство.
        /// </summary>
        public class DeviceInfo
        {
            public string Name { get; private set; }
            public string Model { get; private set; }
            public string Host { get; private set; }
            /// <summary>
            /// Расчитывает хэш компонент.
            /// Необходимо для хранения экземпляров типа DeviceInfo в качестве ключей словаря.
            /// </summary>
            /// <returns>Хэш объекта.</returns>
            public override int GetHashCode()
            {
                // XORs the field hashes, with null or empty fields giving 0. Equals also treats
                // null as empty, so equal keys always produce equal hashes.
                return
                    (String.IsNullOrEmpty(this.Name) ? 0 : this.Name.GetHashCode()) ^
                    (String.IsNullOrEmpty(this.Model) ? 0 : this.Model.GetHashCode()) ^
                    (String.IsNullOrEmpty(this.Host) ? 0 : this.Host.GetHashCode());
            }
            /// <summary>
            /// Проверяет на эквивалентность с другим объектом.
            /// Необходимо для хранения экземпляров типа DeviceInfo в качестве ключей словаря.
            /// </summary>
            /// <param name="obj"></param>
            /// <returns>Результат сравнения полей.</returns>
            public override bool Equals(object obj)
            {
                // Fields are compared with null and empty treated alike, matching GetHashCode.
                DeviceInfo other = obj as DeviceInfo;
                return (other != null) &&
                    String.Equals(this.Name ?? String.Empty, other.Name ?? String.Empty) &&
                    String.Equals(this.Model ?? String.Empty, other.Model ?? String.Empty) &&
                    String.Equals(this.Host ?? String.Empty, other.Host ?? String.Empty);
            }
            /// <summary>
            /// Конструктор.
            /// </summary>
            /// <param name="name">Имя устройства.</param>
            /// <param name="model">Модель устройства.</param>
            /// <param name="host">Ip-адрес устройства.</param>
            public DeviceInfo(string name, string model, string host)
            {
                this.Name = name;
                this.Model = model;
                this.Host = host;
            }
        }
        /// <summary>
        /// Конструктор.
        /// </summary>
        /// <param name="detailErrorMessages">Ошибки, возникшие в ходе добавления устройств.</param>
        public ErrorAddingForm(Dictionary<DeviceInfo, Exception> detailErrorMessages)
        {
            // Set before InitializeComponent so that ApplyResources loads the strings for the
            // application culture.
            Thread.CurrentThread.CurrentCulture = Thread.CurrentThread.CurrentUICulture = ApplicationEnviroment.AppCulture;
            this.InitializeComponent();
            this.Icon = OEMResources.Items.FormIcon;
            // The Tags keep the designer texts so the caption and button text can be rebuilt later
            // without suffixes piling up.
            this.captionLabel.Tag = this.captionLabel.Text;
            this.detailButton.Tag = this.detailButton.Text;
            this.detailButton.Text += " >>";
            this.isShowDetail = false;
            // Must be measured before the height is reduced, since it depends on the designer
            // layout.
            this.showDetailDiff = this.detailDataGridView.Height + (this.ClientSize.Height - detailDataGridView.Bottom);
            this.Height -= this.showDetailDiff; // Скрытое состояние таблицы с деталями
            foreach (var de in detailErrorMessages)
            {
                // The Exception object itself is stored in detailTextColumn; the click handler
                // later reads it back and casts it to Exception.
                this.detailDataGridView.Rows.Add(new object[]{
                    de.Key.Name,
                    de.Key.Model,
                    de.Key.Host,
                    de.Value,
                    "..."});
            }
            // Caption becomes the original text followed by the number of failed devices, e.g.
            // text + 3.
            this.captionLabel.Text = (string)this.captionLabel.Tag + detailErrorMessages.Count;
        }

        private void detailButton_Click(object sender, EventArgs e)
        {
            this.isShowDetail = !this.isShowDetail;
            if (this.isShowDetail)
            {
                // Adding and removing the same stored difference returns the form to its exact
                // previous height.
                this.Height += this.showDetailDiff;
                detailButton.Text = "<< " + this.detailButton.Tag;
            }
            else
            {
                this.Height -= this.showDetailDiff;
                detailButton.Text = this.detailButton.Tag + " >>";
            }
        }
        private void detailDataGridView_CellContentClick(object sender, DataGridViewCellEventArgs e)
        {
            DataGridView dataGridView = (DataGridView)sender;
            // RowIndex >= 0 ignores clicks on the header row, and only the button column opens the
            // dialog.
            if (dataGridView.Columns[e.ColumnIndex] is DataGridViewButtonColumn && e.RowIndex >= 0)
            {
                try
                {
                    Exception error = (Exception)dataGridView.Rows[e.RowIndex].Cells[this.detailTextColumn.Name].Value;
                    var errorForm = new UserErrorForm();
                    errorForm.IsShowReportButton = false;
                    errorForm.StartPosition = FormStartPosition.CenterParent;
                    var message = new StringBuilder();
                    // Walks the InnerException chain from the outermost exception, writing each
                    // message followed by a line of 60 '=' characters.
                    for (var ex = error; ex != null; ex = ex.InnerException)
                    {
                        message.AppendLine(ex.Message);
                        message.AppendLine(new string('=', 60));
                    }
                    // The outer message is the dialog title text, and the full chain is the
                    // detail. Any exception while building or showing the dialog is caught and
                    // ignored below.
                    errorForm.ShowDialog(error.Message, message.ToString(), this);
                }
                catch
                {
                }
            }
        }        
    }
}
