/*
 * Reads a device's /sysconfig.xml through Device.GetResponseXML and turns it into typed settings:
 * remote-access ports, DDNS values, a list of channels with their main and dual streams, and
 * per-channel recording schedules. The constructor connects the device if needed and loads at
 * once, and Refresh loads again. Load walks the XML and hands each rtsp child element to
 * ChannelItem, which builds StreamItem objects and ScheduleInterval lists. ConnectedChannels is
 * derived from Channels on every read.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Xml;
using System.Xml.Linq;
using System.Net.Sockets;
using log4net;
using VideoSource;
using Peldatro.MotionDetection;
using Peldatro.NVR;
using System.Collections;

namespace Peldatro.BDRSeries
{
    internal class DeviceConfiguration
    {
        public List<ChannelItem> Channels { get; private set; }
        public int RtspPort { get; private set; }
        public int HttpPort { get; private set; }
        public bool IsDDNSUsed { get; private set; }
        public int DDNSPort { get; private set; }
        public string DDNSUserName { get; private set; }
        public string DDNSPassword { get; private set; }
        public string DDNSHostName { get; private set; }
        /// <summary>
        /// Built anew on each read and empty when Channels is null. A channel counts when either
        /// stream has connect equal to 1. Its name prefers the main stream: a connected main stream
        /// named Lobby on host cam1 gives "NVR, Lobby (cam1)". Otherwise the dual stream's name and
        /// host are used.
        /// </summary>
        public List<ChannelInfo> ConnectedChannels
        {
            get
            {
                List<ChannelInfo> result = new List<ChannelInfo>();
                if (Channels != null)
                {
                    foreach (ChannelItem channelItem in Channels)
                    {
                        // A channel may have no stream of type 0 or type 1, since ChannelItem
                        // leaves that property null.
                        if ((channelItem.MainStream != null && channelItem.MainStream.connect == 1) || (channelItem.DualStream != null && channelItem.DualStream.connect == 1))
                            result.Add(new ChannelInfo() { SequenceNumber = channelItem.number, ChannelName = "NVR, " + (channelItem.MainStream != null && channelItem.MainStream.connect == 1 ? string.Format("{0} ({1})", channelItem.MainStream.name, channelItem.MainStream.host) : string.Format("{0} ({1})", channelItem.DualStream.name, channelItem.DualStream.host)) });
                    }
                }
                return result;
            }
        }
        private Device device;
        private XDocument configuration;
        /// <summary>
        /// MinValue marks that Refresh has not completed yet.
        /// </summary>
        private DateTime lastRefreshTime = DateTime.MinValue;
 
        /// <summary>
        /// Connects first when the status is anything but ok, then parses immediately, so a new
        /// object already holds loaded values.
        /// </summary>
        public DeviceConfiguration(Device device)
        {
            this.device = device;
            if (this.device.status != VideoSource.ConStatus.ok)
                this.device.Connect();

            Load();
        }
        /// <summary>
        /// Channels is cleared, Load runs and lastRefreshTime is stamped on every call.
        /// refreshInterval only decides whether the cached XDocument is set to null before Load
        /// replaces it.
        /// </summary>
        public void Refresh(TimeSpan? refreshInterval = null)
        {
            if (!refreshInterval.HasValue || lastRefreshTime == DateTime.MinValue || DateTime.Now - lastRefreshTime < refreshInterval)
                configuration = null;

            Channels = null;
            Load();
            lastRefreshTime = DateTime.Now;
        }
           
        private void Load()
        {
            // The document is fetched again on every load. The scalar properties below are only
            // overwritten when their elements are present, so values from an earlier load survive
            // if an element is missing.
            configuration = device.GetResponseXML("/sysconfig.xml", "GET");

            XElement root;

            #region Получение настроек подключения

            // Only the first remote element anywhere in the document is used. Child names are
            // lowercased before matching, so HTTP and http both count, and unknown children are
            // skipped. Every child node is cast to XElement, so a text or comment node there
            // throws InvalidCastException. Non-numeric port text makes Convert.ToInt32 throw
            // FormatException, and Convert.ToBoolean accepts only true or false text, not 1 or 0.
            root = configuration.DescendantNodes().Where(node => node.NodeType == System.Xml.XmlNodeType.Element && ((XElement)node).Name == "remote").Cast<XElement>().FirstOrDefault();
            if (root != null)
            {
                for (XNode xNode = root.FirstNode; xNode != null; xNode = xNode.NextNode)
                {
                    switch (((XElement)xNode).Name.ToString().ToLower())
                    {
                        case "http":
                            HttpPort = Convert.ToInt32(((XElement)xNode).Value);
                            break;
                        case "rtspport":
                            RtspPort = Convert.ToInt32(((XElement)xNode).Value);
                            break;
                        case "useddns":
                            IsDDNSUsed = Convert.ToBoolean(((XElement)xNode).Value);
                            break;
                        case "ddnsport":
                            DDNSPort = Convert.ToInt32(((XElement)xNode).Value);
                            break;
                        case "ddnsusername":
                            DDNSUserName = ((XElement)xNode).Value;
                            break;
                        case "ddnspw":
                            DDNSPassword = ((XElement)xNode).Value;
                            break;
                        case "ddnshostname":
                            DDNSHostName = ((XElement)xNode).Value;
                            break;
                    }
                }
            }
            #endregion

            // Collected once and shared by every ChannelItem, and each picks out its own schedule
            // by the ch attribute.
            var recordScheduleElements = configuration.DescendantNodes().Where(node => node.NodeType == System.Xml.XmlNodeType.Element && ((XElement)node).Name == "recSched").Cast<XElement>().ToList();

            #region Получение списка каналов
            // Channels stays null when there is no rtsp element. Otherwise each child of the first
            // rtsp element becomes one channel, in document order.
            root = configuration.DescendantNodes().Where(node => node.NodeType == System.Xml.XmlNodeType.Element && ((XElement)node).Name == "rtsp").Cast<XElement>().FirstOrDefault();
            if (root != null)
            {
                Channels = new List<ChannelItem>();
                for (XNode xNode = root.FirstNode; xNode != null; xNode = xNode.NextNode)
                    Channels.Add(new ChannelItem((XElement)xNode, recordScheduleElements));
            }
            #endregion
            
        }

        internal class ChannelItem
        {
            public StreamItem MainStream { get; private set; }
            public StreamItem DualStream { get; private set; }
            public List<ScheduleInterval> recordSchedule { get; private set; }
            /// <summary>
            /// Set from the ch attribute before anything else is parsed; a missing attribute throws
            /// NullReferenceException.
            /// </summary>
            public int number = -1;

            public ChannelItem(XElement root, IEnumerable<XElement> recordScheduleElements)
            {
                number = Convert.ToInt32(root.Attribute("ch").Value);

                // Only stream children are read. Type 0 fills MainStream and type 1 fills
                // DualStream. Other types are ignored, and a repeated type replaces the earlier
                // stream.
                for (XNode xNode = root.FirstNode; xNode != null; xNode = xNode.NextNode)
                {
                    switch (((XElement)xNode).Name.ToString().ToLower())
                    {
                        case "stream":
                            switch (((XElement)xNode).Attribute("type").Value)
                            {
                                case "0":
                                    MainStream = new StreamItem((XElement)xNode);
                                    break;
                                case "1":
                                    DualStream = new StreamItem((XElement)xNode);
                                    break;
                            }
                            break;
                    }
                }

                recordSchedule = new List<ScheduleInterval>();
                XNode schedElement = recordScheduleElements.FirstOrDefault();
                // The walk starts at the first recSched element but moves by XML siblings, so it
                // covers the elements that follow it under the same parent. When ch matches
                // number, the first week element below it is taken and its siblings are walked as
                // days. The break then ends the search, so only the first matching recSched is
                // used.
                while (schedElement != null)
                {
                    if (Convert.ToInt32(((XElement)schedElement).Attribute("ch").Value) == number)
                    {
                        schedElement = ((XElement)schedElement).DescendantNodes().Where(node => node.NodeType == System.Xml.XmlNodeType.Element && ((XElement)node).Name == "week").Cast<XElement>().FirstOrDefault();
                        char[] charsForSplit = new char[] { ' ' };
                        while (schedElement != null)
                        {
                            // Cast straight to DayOfWeek, where 0 is Sunday and 6 is Saturday.
                            int day = Convert.ToInt32(((XElement)schedElement).Attribute("day").Value);
                            XElement hr = ((XElement)schedElement).DescendantNodes().Where(node => node.NodeType == System.Xml.XmlNodeType.Element && ((XElement)node).Name == "hr").Cast<XElement>().FirstOrDefault();
                            if (hr != null)
                            {
                                // Each space-separated token is one hour, and its index gives the
                                // hour of day. A run of 1 tokens becomes one interval on today's
                                // date. For "0 1 1 0", index 1 opens 01:00–02:00, index 2 extends
                                // the end to 03:00, and index 3 closes the run, adding
                                // 01:00–03:00.
                                string[] charsForRec = hr.Value.Split(charsForSplit);
                                DateTime? startTime = null;
                                DateTime? endTime = null;
                                for (int i = 0; i < charsForRec.Length; i++)
                                {
                                    if (charsForRec[i] == "0")
                                    {
                                        // A 0 closes any open run. Tokens other than 0 and 1 are
                                        // skipped without closing it.
                                        if (startTime != null)
                                            recordSchedule.Add(new ScheduleInterval(new DayOfWeek[] { (DayOfWeek)day }, (DateTime)startTime, (DateTime)endTime));

                                        startTime = endTime = null;
                                    }
                                    else if (charsForRec[i] == "1")
                                    {
                                        if (startTime == null)
                                        {
                                            startTime = new DateTime(DateTime.Now.Year, DateTime.Now.Month, DateTime.Now.Day, i, 0, 0);
                                            endTime = ((DateTime)startTime).AddHours(1);
                                        }
                                        else
                                            endTime = ((DateTime)endTime).AddHours(1);
                                    }
                                }

                                // Closes a run that lasts to the final token, so a 1 at index 23
                                // yields an interval ending at the next day's 00:00.
                                if (startTime != null)
                                    recordSchedule.Add(new ScheduleInterval(new DayOfWeek[] { (DayOfWeek)day }, (DateTime)startTime, (DateTime)endTime));
                            }
                            schedElement = ((XElement)schedElement).NextNode;
                        }

                        break;
                    }

                    schedElement = ((XElement)schedElement).NextNode;
                }
            }
        }

        internal class StreamItem
        {
            public string name = "";
            public int connect;
            public string host = "";
            public int port;
            public string account = "";
            public string passwd = "";
            public int method;
            public int model;
            public int nvrCh;
            public int managementPort;

            /// <summary>
            /// Strings default to empty and numbers to 0, so fields whose elements are absent keep
            /// those values. Names are matched lowercased, and unknown elements are ignored.
            /// </summary>
            public StreamItem(XElement root)
            {
                for (XNode xNode = root.FirstNode; xNode != null; xNode = xNode.NextNode)
                {
                    switch (((XElement)xNode).Name.ToString().ToLower())
                    {
                        case "connect":
                            connect = Convert.ToInt32(((XElement)xNode).Value);
                            break;
                        case "name":
                            name = ((XElement)xNode).Value;
                            break;
                        case "host":
                            host = ((XElement)xNode).Value;
                            break;
                        case "account":
                            account = ((XElement)xNode).Value;
                            break;
                        case "passwd":
                            passwd = ((XElement)xNode).Value;
                            break;
                        case "port":
                            port = Convert.ToInt32(((XElement)xNode).Value);
                            break;
                        case "method":
                            method = Convert.ToInt32(((XElement)xNode).Value);
                            break;
                        case "model":
                            model = Convert.ToInt32(((XElement)xNode).Value);
                            break;
                        case "nvrch":
                            nvrCh = Convert.ToInt32(((XElement)xNode).Value);
                            break;
                        case "managementport":
                            managementPort = Convert.ToInt32(((XElement)xNode).Value);
                            break;
                    }
                }
            }
        }

    }
}
