/*
 * An exception publisher that shows errors to the end user in a UserErrorForm on its own thread.
 * When the skipMessages setting is on, any report arriving within one second of the previous one
 * is dropped; the check uses a static time shared by all instances under a lock. The exception
 * tree is walked breadth-first, as in the other publishers. Each message is added to a long text
 * with separator lines, and a short corner text is chosen. A PublishVariant of "Print" stops the
 * walk, and any failure is swallowed.
 */
using System;
using System.Collections;
using System.Xml;
using System.Collections.Specialized;
using System.Threading;
using Microsoft.ApplicationBlocks.ExceptionManagement;
using Peldatro.ApplicationEnviroment;

namespace Peldatro.ErrorHandling
{
    public class UserShowPublisher : IExceptionXmlPublisher
    {
        /// <summary>
        /// The field is static, so throttling covers every publisher instance, and the same object
        /// serves as the lock.
        /// </summary>
        private static LastPublishTime lastPublishTime = new LastPublishTime();
        private const int limSec = 1;
                
        #region IExceptionBasePublisher Members

        public void Publish(XmlDocument exceptionInfo, NameValueCollection configSettings)
        {
            try
            {
                // The time is read and written under the lock, so two threads cannot both pass the
                // check.
                lock (lastPublishTime)
                {
                    // The setting is compared case-insensitively, so "On" and "ON" also turn
                    // throttling on.
                    if (   configSettings["skipMessages"] != null
                        && configSettings["skipMessages"].ToLower() == "on" 
                    )
                        if ((DateTime.Now - lastPublishTime.lastPublishTime).TotalSeconds < limSec)
                            return;
                    // The time is updated for every report that passes, even when skipping is off.
                    // Turning skipping on therefore compares against the last report that reached
                    // this point.
                    lastPublishTime.lastPublishTime = DateTime.Now;
                }

                XmlNode node = exceptionInfo.DocumentElement;
                ArrayList nodeList = new ArrayList();
                int i = 0;
                
                string errorMessageText = "";
                string cornerMessageText = "";

                bool isPrint = false;

                XmlAttribute attr;

                bool bFirstTime = true;
                // The walk stops at the first exception marked Print, and messages collected
                // before it are kept.
                while (node != null && !isPrint)
                {
                    foreach (XmlNode childNode in node.ChildNodes)
                        if (childNode.Name.ToUpper() == "EXCEPTION")
                        {
                            attr = (XmlAttribute)childNode.Attributes.GetNamedItem("PublishVariant");                            
                            if (attr != null && attr.Value == "Print")
                            {
                                isPrint = true;
                                break;
                            }
                            else
                            {
                                if (bFirstTime)
                                {
                                    // This runs only for the first non-Print exception. If its
                                    // ExceptionType contains "System.", the corner text becomes
                                    // the NotScaryUserMessageText format filled with
                                    // OEMResources.Items.SupportMail.
                                    if (((XmlAttribute)childNode.Attributes.GetNamedItem("ExceptionType")).Value.Contains("System."))
                                        cornerMessageText = String.Format(Messages.NotScaryUserMessageText, OEMResources.Items.SupportMail);

                                    bFirstTime = false;
                                }
                            }
                            // Only non-Print exceptions reach this point, because the Print case
                            // breaks out first.
                            attr = (XmlAttribute)childNode.Attributes.GetNamedItem("Message");
                            errorMessageText += " \r\n" + 
                                                (attr != null ? attr.Value : "Сообщение отсутствует...")
                                                 + "\r\n";
                            // Each message is followed by a line of 60 '=' characters.
                            errorMessageText += new string('=', 60);
                            
                            nodeList.Add(childNode);

                            // The corner text keeps its first non-empty value. For example, if the
                            // first exception's type is not a System one and its message is "Disk
                            // full", the corner text becomes "Disk full", or a fixed fallback text
                            // when the message is missing.
                            cornerMessageText = cornerMessageText.Length > 0 ? cornerMessageText
                                                                             : (attr != null ? attr.Value : "Ошибка!");
                        }

                    // Moves to the next queued exception, and node becomes null once every queued
                    // node has been visited.
                    node = i > nodeList.Count - 1 ? null : (XmlNode)nodeList[i];
                    i++;
                }
             
                // Nothing is shown when no message was collected, such as when the first exception
                // is marked Print.
                if (errorMessageText != "")
                {
                    Hashtable param = new Hashtable();
                    param["cornerMessageText"] = cornerMessageText;
                    param["messageText"] = errorMessageText;

                    // The thread copies the caller's cultures, so the form is localized like the
                    // calling thread.
                    Thread t = new Thread(new ParameterizedThreadStart(Show));
                    t.CurrentCulture = System.Threading.Thread.CurrentThread.CurrentCulture;
                    t.CurrentUICulture = System.Threading.Thread.CurrentThread.CurrentUICulture;
                    t.Start(param);
                }
            }
            catch
            { }
        }

        /// <summary>
        /// Unpacks both texts and blocks this thread until the user closes the form.
        /// </summary>
        private void Show(Object param)
        {
            Hashtable h = (Hashtable)param;

            UserErrorForm frmUserError = new UserErrorForm();

            frmUserError.ShowDialog((string) h["cornerMessageText"], (string) h["messageText"], null);
        }
            
        #endregion
    }

    
}
