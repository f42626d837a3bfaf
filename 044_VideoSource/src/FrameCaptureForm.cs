/*
 * Top-most dialog that shows one captured bitmap and lets the user save it as a JPEG or print it.
 * A caller assigns Picture, which also resizes the form to the bitmap's aspect ratio, and may set
 * Title, PictureDirectory, FileName and the print and save switches before showing the form. The
 * save and print handlers read the shared picture field, and any exception they raise goes to
 * ExceptionManager.Publish instead of leaving the click handler. The form owns the bitmap: it
 * disposes the old one on reassignment and the shown one on close.
 */
using System;
using System.ComponentModel;
using System.Drawing;
using System.Drawing.Imaging;
using System.Drawing.Printing;
using System.IO;
using System.Windows.Forms;
using Microsoft.ApplicationBlocks.ExceptionManagement;

namespace VideoSource 
{
	public class FrameCaptureForm : System.Windows.Forms.Form
	{
		Bitmap picture = null;
        string title = "";
        string pictureDirectory = "";
        /// <summary>
        /// Empty means a timestamped name is generated on the first save, and that name is then
        /// kept for later saves.
        /// </summary>
        string fileName = "";
        /// <summary>
        /// When true, printing goes straight to the default printer with no print dialog.
        /// </summary>
        bool isDefaultPrinterUsed = false;

        public Bitmap Picture
        {
            get { return picture; }
            // Reassigning the same bitmap does nothing, but a new bitmap disposes the previous
            // one, so callers must not keep using a bitmap after replacing it here.
            set { if (picture != value)
                    {
                        if (picture != null) picture.Dispose();
                        picture = value;
                        // Keeps the picture box within its current size but matches the bitmap's
                        // aspect ratio. Example: a 400x300 client area and a 640x360 bitmap give
                        // width and height ratios of 0.625 and 0.833. The smaller ratio, 0.625,
                        // wins, so the image area becomes about 400x225 plus the unchanged border
                        // around it.
                        Rectangle r = pictureBox.ClientRectangle;
                        //StretchImage to 1:1 (width:height) scale
                        if (picture != null && (float)r.Width / picture.Width != (float)r.Height / picture.Height)
                        {
                            double scale = 0;
                            if ((double)r.Height / picture.Height > (double)r.Width / picture.Width)
                                scale = (double)r.Width / picture.Width;
                            else scale = (double)r.Height / picture.Height;

                            // Layout is suspended so the new size is applied in one pass.
                            // borderWidth and borderHeight are the space the form takes around the
                            // picture box, and they stay the same across the resize.
                            this.SuspendLayout();
                            int borderWidth = Width - pictureBox.Width;
                            int borderHeight = Height - pictureBox.Height;

                            this.Size = new System.Drawing.Size(
                                    (int)(scale * picture.Width) + borderWidth,
                                        (int)(scale * picture.Height) + borderHeight);
                            this.ResumeLayout(true);
                        }

                        pictureBox.Image = picture;
                        // The local named Screen hides the Screen class, which is why the call is
                        // fully qualified. MaximizedBounds is the form scaled up evenly to fill
                        // the working area and centred in it. For example, a 500x400 form on a
                        // 1280x1024 area gets factor 2.56 and bounds of 1280x1024 at offset 0,0.
                        Rectangle Screen = System.Windows.Forms.Screen.GetWorkingArea(this);
                        double xscale = Math.Min((double)Screen.Width / this.Width, (double)Screen.Height / this.Height);
                        int newW = (int)(this.Width * xscale);
                        int newH = (int)(this.Height * xscale);
                        this.MaximizedBounds = new Rectangle(
                            new Point((Screen.Width - newW) / 2, (Screen.Height - newH) / 2),
                            new Size(newW, newH));
                    }
                }
            }

        public bool IsDefaultPrinterUsed
        {
            get { return isDefaultPrinterUsed; }
            set { isDefaultPrinterUsed = value; }
        }

        public string Title
        {
            get { return title; }
            set { title = value; }
        }

        /// <summary>
        /// Reads and writes the button's Enabled flag directly; no separate field holds this
        /// setting.
        /// </summary>
        public bool IsPrintingEnabled
        {
            get { return btnPrint.Enabled; }
            set { btnPrint.Enabled = value; }
        }

        public bool IsSavingEnabled
        {
            get { return btnSave.Enabled; }
            set { btnSave.Enabled = value; }
        }

        public string PictureDirectory
        {
            get { return pictureDirectory; }
            set { pictureDirectory = value; }
        }

        public string FileName
        {
            get { return fileName; }
            set { fileName = value; }
        }

        /// <summary>
        /// Required designer variable.
        /// </summary>
		private System.ComponentModel.Container components = null;
		private System.Windows.Forms.PictureBox pictureBox;
		private System.Windows.Forms.Button btnExit;
		private System.Windows.Forms.Button btnPrint;
		private System.Windows.Forms.Button btnSave;
		private System.Windows.Forms.FolderBrowserDialog folderBrowserDialog;

		public FrameCaptureForm()
		{
			InitializeComponent();

            Icon = OEMResources.Items.FormIcon;
        }

		/// <summary>
		/// Disposes the bitmap shown in the picture box, which is the same object as picture when
		/// it was set through Picture.
		/// </summary>
		private void FrameCaptureForm_FormClosed(object sender, FormClosedEventArgs e)
		{
			if (pictureBox.Image != null) pictureBox.Image.Dispose();
		}

		private void btnExit_Click(object sender, System.EventArgs e)
		{
			Close();
		}

		private void btnSave_Click(object sender, System.EventArgs e)
		{
            try
            {
                if (picture != null)
                {
                    // A configured PictureDirectory must already exist, or
                    // CapturedDirectoryNotFoundException is thrown and then published. An empty
                    // one makes the user pick a folder, and cancelling that dialog leaves it
                    // empty, so nothing is saved.
                    if (pictureDirectory.Trim().Length > 0)
                    {
                        DirectoryInfo di = new DirectoryInfo(pictureDirectory);
                        if (!di.Exists)
                        {
                            throw new CapturedDirectoryNotFoundException(pictureDirectory);
                        }
                    }
                    else
                    {
                        folderBrowserDialog.Description = Messages.DataStoredFolderDescription;
                        if (folderBrowserDialog.ShowDialog(this) == DialogResult.OK)
                            pictureDirectory = folderBrowserDialog.SelectedPath;
                    }

                    if (pictureDirectory.Trim().Length > 0)
                    {
                        // The generated name has the form yyyy-MM-dd_HH-mm-ss.jpg and is stored in
                        // fileName.
                        if (fileName.Trim().Length == 0)
                            fileName = DateTime.Now.ToString("yyyy-MM-dd") + "_" + DateTime.Now.ToString("HH-mm-ss") + ".jpg";
                        try
                        {
                            string fullFileName = Path.Combine(pictureDirectory, fileName);

                            // A bitmap whose PixelFormat name contains 32 after its first
                            // character, such as Format32bppArgb, is encoded directly. Any other
                            // format is first redrawn into a new bitmap of the same size, and that
                            // copy is encoded and then disposed.
                            if (picture.PixelFormat.ToString().IndexOf("32") > 0) picture.Save(fullFileName, ImageFormat.Jpeg);
                            else
                            {
                                using (Bitmap bmp = new Bitmap(picture, picture.Width, picture.Height))
                                {
                                    bmp.Save(fullFileName, ImageFormat.Jpeg);
                                }
                            }
                            MessageBox.Show(string.Format(Messages.MSG_PictureSaved, fileName, pictureDirectory),
                                Messages.Notification, MessageBoxButtons.OK, MessageBoxIcon.Information);
                        }
                        catch (Exception exSave)
                        {
                            // Any save failure is wrapped with the target path and rethrown to the
                            // outer catch, which publishes it.
                            throw new FileSavingException(pictureDirectory + @"\" + fileName, exSave);
                        }
                    }
                }
            }
            catch (Exception exception)
            {
                ExceptionManager.Publish(exception);
            }
		}

		private void btnPrint_Click(object sender, System.EventArgs e)
		{
            try
            {
                if (picture != null)
                {
                    PrintDialog printDialog1 = new PrintDialog();
                    printDialog1.AllowCurrentPage = true;
                    printDialog1.AllowPrintToFile = true;
                    printDialog1.ShowHelp = true;

                    PrintDocument doc = new PrintDocument();
                    doc.PrintPage += new PrintPageEventHandler(printFrame_PrintPage);
                    try
                    {
                        // With isDefaultPrinterUsed set, the dialog is skipped. Otherwise printing
                        // happens only after the user confirms the classic dialog (UseEXDialog
                        // false). The PrintDocument is disposed whether or not printing succeeds.
                        if (!isDefaultPrinterUsed)
                        {
                            printDialog1.Document = doc;
                            printDialog1.UseEXDialog = false;

                            if (printDialog1.ShowDialog() == DialogResult.OK)
                            {
                                doc.Print();
                            }
                        }
                        else
                        {
                            doc.Print();
                        }
                    }
                    finally
                    {
                        doc.Dispose(); 
                    }
                }
            }
            catch (Exception exception)
            {
                ExceptionManager.Publish(exception);
            }
		}

		/// <summary>
		/// Draws the optional title and the picture inside the page margins, and always reports a
		/// single page.
		/// </summary>
		private void printFrame_PrintPage(object sender, PrintPageEventArgs e)
		{
            if (picture != null)
            {
                float fontSize = 8;
                Font printFont = new Font("Arial", fontSize, FontStyle.Regular, GraphicsUnit.Point);
                // dx is the font's line height in the page's units, and a title pushes the image
                // down by two line heights.
                float dx = printFont.GetHeight(e.Graphics);
                float picTop = 0;

                if (title.Length > 0)
                {
                    e.Graphics.DrawString(title, printFont, Brushes.Black, e.MarginBounds.Left, e.MarginBounds.Top, StringFormat.GenericTypographic);
                    picTop += (dx * 2);
                }

                // The DPI factors cancel, leaving scaleX = margin width / picture width and scaleY
                // = (margin height - title space) / picture height; the smaller of the two keeps
                // the aspect ratio. Example: 650x900 margins, a 640x480 picture and no title give
                // 1.016 and 1.875, so the image prints at about 650x488.
                float scaleX = e.Graphics.DpiX / picture.Width;
                float scaleY = e.Graphics.DpiY / picture.Height;

                scaleX *= e.MarginBounds.Width / e.Graphics.DpiX;
                scaleY *= (e.MarginBounds.Height - picTop) / e.Graphics.DpiY;

                float scale = Math.Min(scaleX, scaleY);

                e.Graphics.DrawImage(picture, e.MarginBounds.Left, e.MarginBounds.Top + picTop, picture.Width * scale, picture.Height * scale);
            }
            e.HasMorePages = false;
		}

		/// <summary>
		/// Releases the designer components, then lets the Form base class dispose its controls.
		/// </summary>
		protected override void Dispose( bool disposing )
		{
			if( disposing )
			{
				if(components != null)
				{
					components.Dispose();
				}
			}
			base.Dispose( disposing );
		}

		#region Windows Form Designer generated code
		/// <summary>
		/// Required method for Designer support - do not modify
		/// the contents of this method with the code editor.
		/// </summary>
		private void InitializeComponent()
		{
            System.ComponentModel.ComponentResourceManager resources = new System.ComponentModel.ComponentResourceManager(typeof(FrameCaptureForm));
            this.pictureBox = new System.Windows.Forms.PictureBox();
            this.btnExit = new System.Windows.Forms.Button();
            this.btnPrint = new System.Windows.Forms.Button();
            this.btnSave = new System.Windows.Forms.Button();
            this.folderBrowserDialog = new System.Windows.Forms.FolderBrowserDialog();
            ((System.ComponentModel.ISupportInitialize)(this.pictureBox)).BeginInit();
            this.SuspendLayout();
            // 
            // pictureBox
            // 
            resources.ApplyResources(this.pictureBox, "pictureBox");
            this.pictureBox.BackColor = System.Drawing.SystemColors.Control;
            this.pictureBox.BorderStyle = System.Windows.Forms.BorderStyle.Fixed3D;
            this.pictureBox.Name = "pictureBox";
            this.pictureBox.TabStop = false;
            // 
            // btnExit
            // 
            resources.ApplyResources(this.btnExit, "btnExit");
            this.btnExit.DialogResult = System.Windows.Forms.DialogResult.Cancel;
            this.btnExit.ForeColor = System.Drawing.SystemColors.ControlText;
            this.btnExit.Name = "btnExit";
            this.btnExit.UseVisualStyleBackColor = true;
            this.btnExit.Click += new System.EventHandler(this.btnExit_Click);
            // 
            // btnPrint
            // 
            resources.ApplyResources(this.btnPrint, "btnPrint");
            this.btnPrint.ForeColor = System.Drawing.SystemColors.ControlText;
            this.btnPrint.Name = "btnPrint";
            this.btnPrint.UseVisualStyleBackColor = true;
            this.btnPrint.Click += new System.EventHandler(this.btnPrint_Click);
            // 
            // btnSave
            // 
            resources.ApplyResources(this.btnSave, "btnSave");
            this.btnSave.ForeColor = System.Drawing.SystemColors.ControlText;
            this.btnSave.Name = "btnSave";
            this.btnSave.UseVisualStyleBackColor = true;
            this.btnSave.Click += new System.EventHandler(this.btnSave_Click);
            // 
            // FrameCaptureForm
            // 
            this.AcceptButton = this.btnSave;
            resources.ApplyResources(this, "$this");
            this.AutoScaleMode = System.Windows.Forms.AutoScaleMode.Font;
            this.BackColor = System.Drawing.SystemColors.Control;
            this.CancelButton = this.btnExit;
            this.Controls.Add(this.pictureBox);
            this.Controls.Add(this.btnSave);
            this.Controls.Add(this.btnPrint);
            this.Controls.Add(this.btnExit);
            this.FormBorderStyle = System.Windows.Forms.FormBorderStyle.FixedDialog;
            this.MinimizeBox = false;
            this.Name = "FrameCaptureForm";
            this.TopMost = true;
            this.FormClosed += new System.Windows.Forms.FormClosedEventHandler(this.FrameCaptureForm_FormClosed);
            ((System.ComponentModel.ISupportInitialize)(this.pictureBox)).EndInit();
            this.ResumeLayout(false);

		}
		#endregion
	}
}
