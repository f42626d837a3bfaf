/*
 * Shows exception reports to the user in a read-only text window. ErrorShowPublisher walks the
 * exception tree of an XML report breadth-first and appends each EXCEPTION node's target site and
 * message to one text. It then starts a new thread, set to the application culture, that builds
 * ErrorProtocolForm and shows it modally with that text. The thread ends once the form is closed.
 */
using System;
using System.Windows.Forms;

namespace Peldatro.ErrorHandling
{
    public class ErrorProtocolForm : Form
    {
        private System.Windows.Forms.TextBox textBox;
        private System.Windows.Forms.Button buttonClose;
        private System.ComponentModel.Container components = null;

        public ErrorProtocolForm()
        {
            // The culture is set before InitializeComponent so that ApplyResources loads texts for
            // the application culture. If this fails, the thread keeps its current culture.
            try 
            {
                System.Threading.Thread.CurrentThread.CurrentUICulture = Peldatro.ApplicationEnviroment.ApplicationEnviroment.AppCulture;
                System.Threading.Thread.CurrentThread.CurrentCulture = Peldatro.ApplicationEnviroment.ApplicationEnviroment.AppCulture;
            }
            catch { }

            InitializeComponent();
        }

        /// <summary>
        /// The text is placed in the box before the modal loop starts.
        /// </summary>
        public new DialogResult ShowDialog(string messageText)
        {
            textBox.Text = messageText;
            return ShowDialog();
        }

        protected override void Dispose(bool disposing)
        {
            if (disposing)
            {
                if (components != null)
                {
                    components.Dispose();
                }
            }
            base.Dispose(disposing);
        }

        private void InitializeComponent()
        {
            System.ComponentModel.ComponentResourceManager resources = new System.ComponentModel.ComponentResourceManager(typeof(ErrorProtocolForm));
            this.textBox = new System.Windows.Forms.TextBox();
            this.buttonClose = new System.Windows.Forms.Button();
            this.SuspendLayout();
            // 
            // textBox
            // 
            resources.ApplyResources(this.textBox, "textBox");
            this.textBox.Name = "textBox";
            this.textBox.ReadOnly = true;
            // 
            // buttonClose
            // 
            resources.ApplyResources(this.buttonClose, "buttonClose");
            this.buttonClose.DialogResult = System.Windows.Forms.DialogResult.Cancel;
            this.buttonClose.Name = "buttonClose";
            // 
            // ErrorProtocolForm
            // 
            resources.ApplyResources(this, "$this");
            this.CancelButton = this.buttonClose;
            this.Controls.Add(this.buttonClose);
            this.Controls.Add(this.textBox);
            this.Name = "ErrorProtocolForm";
            this.TopMost = true;
            this.ResumeLayout(false);
            this.PerformLayout();
        }
    }

    public class ErrorShowPublisher : Microsoft.ApplicationBlocks.ExceptionManagement.IExceptionXmlPublisher
    {
        #region IExceptionBasePublisher Members

        public void Publish(System.Xml.XmlDocument exceptionInfo, System.Collections.Specialized.NameValueCollection configSettings)
        {
            System.Xml.XmlNode node = exceptionInfo.DocumentElement;
            System.Collections.ArrayList nodeList = new System.Collections.ArrayList();
            int i = 0;

            string messageText = "";

            // There is no PublishVariant check here, so every EXCEPTION node in the tree is
            // listed. The queue in nodeList drives the walk the same way as in ErrorLogPublisher.
            while (node != null)
            {
                System.Xml.XmlAttribute attr;

                foreach (System.Xml.XmlNode childNode in node.ChildNodes)
                {
                    if (childNode.Name.ToUpper() == "EXCEPTION")
                    {
                        attr = (System.Xml.XmlAttribute)childNode.Attributes.GetNamedItem("Message");
                        System.Xml.XmlAttribute attrTitle = (System.Xml.XmlAttribute)childNode.Attributes.GetNamedItem("TargetSite");
                        messageText += " \r\n- " + Messages.Method + " "
                             + (attrTitle != null ? attrTitle.Value : Messages.NotDefined) + ":\r\n     "
                             + (attr != null ? attr.Value : Messages.MessageMissing) + "\r\n";
                        nodeList.Add(childNode);
                    }
                }

                node = i > nodeList.Count - 1 ? null : (System.Xml.XmlNode)nodeList[i];
                i++;
            }

            // Publish returns at once, and the modal form runs on its own thread instead of the
            // caller's.
            System.Threading.Thread t = new System.Threading.Thread(new System.Threading.ParameterizedThreadStart(Show));
            // The chained assignment gives the new thread the application culture for both
            // formatting and UI texts.
            t.CurrentUICulture = t.CurrentCulture = Peldatro.ApplicationEnviroment.ApplicationEnviroment.AppCulture;
            t.Start(messageText);
        }

        /// <summary>
        /// Blocks the worker thread until the user closes the form.
        /// </summary>
        private void Show(Object param)
        {
            string s = (string)param;
            ErrorProtocolForm frmErrorProtocol = new ErrorProtocolForm();
            frmErrorProtocol.ShowDialog(s);
        }

        #endregion
    }

   
}
