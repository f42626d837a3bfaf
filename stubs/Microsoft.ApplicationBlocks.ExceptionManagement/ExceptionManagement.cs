// Stand-in for the Exception Management Application Block (not served by any registry):
// only the members this product calls. Publish turns an exception into XML (one <Exception>
// element per exception, inner exceptions nested, one attribute per public property) and hands
// it to each publisher named in the program's <exceptionManagement> config section.
using System;
using System.Collections.Specialized;
using System.Configuration;
using System.Reflection;
using System.Runtime.Serialization;
using System.Xml;

namespace Microsoft.ApplicationBlocks.ExceptionManagement
{
    /// <summary>
    /// Unlike the real block, nothing ever falls back to its default event log publisher: a missing
    /// section publishes nothing, and a failing publisher is only reported on standard error. Every
    /// publisher is loaded as an XML publisher, whatever its exceptionFormat. The section handler
    /// returns the raw XmlNode, and no additional information, such as machine name or time, is
    /// added to the XML.
    /// </summary>
    [Serializable]
    public class BaseApplicationException : ApplicationException
    {
        public BaseApplicationException(string message) : base(message) { }
        public BaseApplicationException(string message, Exception inner) : base(message, inner) { }
        protected BaseApplicationException(SerializationInfo info, StreamingContext context) : base(info, context) { }
    }

    public interface IExceptionXmlPublisher
    {
        void Publish(XmlDocument exceptionInfo, NameValueCollection configSettings);
    }

    /// <summary>Reads &lt;exceptionManagement mode="on|off"&gt;&lt;publisher assembly="" type="" .../&gt;&lt;/exceptionManagement&gt;.</summary>
    public class ExceptionManagerSectionHandler : IConfigurationSectionHandler
    {
        public object Create(object parent, object configContext, XmlNode section) { return section; }
    }

    public static class ExceptionManager
    {
        public const string SectionName = "exceptionManagement";

        public static void Publish(Exception exception)
        {
            if (exception == null) throw new ArgumentNullException("exception");
            XmlNode section;
            try { section = ConfigurationManager.GetSection(SectionName) as XmlNode; }
            catch (ConfigurationException) { section = null; }
            if (section == null || string.Equals(Attr(section, "mode"), "off", StringComparison.OrdinalIgnoreCase))
                return;
            XmlDocument document = ToXml(exception);
            foreach (XmlNode node in section.SelectNodes("publisher"))
            {
                if (string.Equals(Attr(node, "mode"), "off", StringComparison.OrdinalIgnoreCase))
                    continue;
                NameValueCollection settings = new NameValueCollection();
                foreach (XmlAttribute a in node.Attributes)
                    settings[a.Name] = a.Value;
                try
                {
                    Type type = Assembly.Load(settings["assembly"]).GetType(settings["type"], true);
                    ((IExceptionXmlPublisher)Activator.CreateInstance(type)).Publish(document, settings);
                }
                catch (Exception e)
                {
                    Console.Error.WriteLine("Exception publisher " + settings["type"] + " failed: " + e.Message);
                }
            }
        }

        /// <summary>Root &lt;ExceptionInformation&gt;, then one nested &lt;Exception&gt; per exception in the chain.</summary>
        private static XmlDocument ToXml(Exception exception)
        {
            XmlDocument document = new XmlDocument();
            XmlNode parent = document.AppendChild(document.CreateElement("ExceptionInformation"));
            for (Exception e = exception; e != null; e = e.InnerException)
            {
                XmlElement element = document.CreateElement("Exception");
                element.SetAttribute("ExceptionType", e.GetType().FullName);
                foreach (PropertyInfo property in e.GetType().GetProperties(BindingFlags.Public | BindingFlags.Instance))
                {
                    if (property.GetIndexParameters().Length > 0 || property.Name == "InnerException" || property.Name == "Data")
                        continue;
                    object value;
                    try { value = property.GetValue(e, null); }
                    catch { continue; }
                    element.SetAttribute(property.Name, value == null ? "NULL" : value.ToString());
                }
                parent.AppendChild(element);
                parent = element;
            }
            return document;
        }

        private static string Attr(XmlNode node, string name)
        {
            XmlAttribute a = node.Attributes == null ? null : node.Attributes[name];
            return a == null ? null : a.Value;
        }
    }
}
