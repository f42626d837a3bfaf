/*
 * An exception publisher that turns the exception tree of an XML report into one line per
 * exception and passes the lines to ErrorLog.NewRecord. The tree is walked breadth-first: the
 * EXCEPTION children of the current node are read and queued in nodeList, and the queued nodes are
 * then visited in turn through index i. Each line holds a dash prefix, the message and the target
 * site, with resource texts used when an attribute is missing. An exception marked
 * PublishVariant="Show" stops the walk, but lines gathered before it are still logged. Any failure
 * is swallowed.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using System.Xml;
using Microsoft.ApplicationBlocks.ExceptionManagement;
using System.Collections.Specialized;


namespace Peldatro.ErrorHandling
{
    public class ErrorLogPublisher : IExceptionXmlPublisher
    {
        #region IExceptionXmlPublisher Members

        public void Publish(XmlDocument exceptionInfo, NameValueCollection configSettings)
        {
            try
            {
                XmlNode node = exceptionInfo.DocumentElement;
                ArrayList nodeList = new ArrayList();
                int i = 0;
                string errorTitle = @"-";
                
                XmlAttribute attrMessage;
                XmlAttribute attrTitle;
                XmlAttribute attrPublishVariant;

                List<string> errors = new List<string>();

                bool isShow = false;

                while (node != null && !isShow)
                {
                    foreach (XmlNode childNode in node.ChildNodes)
                        if (childNode.Name.ToUpper() == "EXCEPTION")
                        {
                            attrPublishVariant = (XmlAttribute)childNode.Attributes.GetNamedItem("PublishVariant");
                            if (attrPublishVariant!=null && attrPublishVariant.Value== "Show")
                            {
                                isShow = true;
                                break;
                            }
                            else
                            {
                                attrMessage = (XmlAttribute)childNode.Attributes.GetNamedItem("Message");
                                attrTitle = (XmlAttribute)childNode.Attributes.GetNamedItem("TargetSite");

                                string strAdd = "";
                                errors.Add(errorTitle + (attrMessage != null ? attrMessage.Value : Messages.MessageMissing) + 
                                                 " (" + Messages.Method + " " + 
                                                        (attrTitle != null ? attrTitle.Value : Messages.NotDefined) +
                                                 ")" +
                                                 strAdd); 
                                // The prefix grows by one dash per exception in the order found,
                                // so the first line starts with "-", the second with "--", and so
                                // on.
                                errorTitle += "-";
                                nodeList.Add(childNode);
                            }
                        }

                    // The next node is the i-th queued exception. For example, a root with child
                    // A, where A has child B, queues [A] and then [A,B]; after B is visited, i is
                    // 2, which is past the last index 1, so node becomes null.
                    node = i > nodeList.Count - 1 ? null : (XmlNode)nodeList[i];
                    i++;
                }

                // Nothing is logged when the first exception found is marked Show or when the
                // report holds no EXCEPTION node.
                if (errors.Count > 0)
                {
                  ErrorLog.NewRecord(errors);
                }
            }
            catch { }
        }
        #endregion                                       
    }
}
