/*
 * Checks what the event journal writes: events raised through AppEvents.OnAppEvent while a Logger
 * is open end up as LOG rows, and disposing the Logger adds an AppExit row. The Logger keeps its
 * queue, closing flag and cleaner in static fields, so every run happens in a new AppDomain
 * through JournalRun, a MarshalByRefObject whose Raise call is proxied into that domain. Journal
 * then opens the same database file from the test's domain and returns each row as strings, in ID
 * order.
 */
using System;
using System.Data;
using System.Globalization;
using System.IO;
using System.Linq;
using EventLogger;
using Peldatro.ApplicationLog;
using Peldatro.Camera;
using VideoSource;
using Xunit;

namespace Peldatro.Tests
{
    // Runs one Logger in an AppDomain of its own: its queue, its closing flag and the LogCleaner
    // singleton it disposes are static, one journal a process as in the service.
    public class JournalRun : MarshalByRefObject
    {
        /// <summary>
        /// Raises one event per message with the matching type; when withCamera is set each event
        /// gets a CamInfoForEvent parameter, and leaving the using block disposes the Logger, which
        /// writes the exit row.
        /// </summary>
        public void Raise(string db, string[] messages, EventType[] types, bool withCamera, bool restarted = false)
        {
            // the writer thread takes the program's culture: set, so that no settings file is read
            Peldatro.ApplicationEnviroment.ApplicationEnviroment.SetAppCulture(new CultureInfo("en-US"), false);
            // as the service's self-check makes a new journal after the first one is gone
            if (restarted)
                new Logger(db).Dispose();
            using (new Logger(db))
            {
                if (restarted)
                    System.Threading.Thread.Sleep(300); // the writer has polled its empty queue
                for (int i = 0; i < messages.Length; i++)
                {
                    Event ev = new Event(messages[i], types[i], "Test");
                    if (withCamera)
                        ev.Param = new CamInfoForEvent("127.0.0.1", new byte[] { 0, 0x1A, 2, 3, 4, 5 }, "Gate");
                    AppEvents.OnAppEvent(ev);
                }
            }
        }
    }

    public class EventLoggerTests : IDisposable
    {
        private readonly string dir = Path.Combine(Path.GetTempPath(), "peldatro-journal-" + Guid.NewGuid().ToString("N"));

        public void Dispose()
        {
            try { Directory.Delete(dir, true); } catch { }
        }

        private string[][] Journal(string[] messages, EventType[] types, bool withCamera, bool restarted = false)
        {
            string db = Path.Combine(dir, "DB", "SYSLOG.FDB");
            // Copies the base folder and config file so the new domain loads the same assemblies
            // and settings.
            AppDomainSetup setup = new AppDomainSetup
            {
                ApplicationBase = AppDomain.CurrentDomain.BaseDirectory,
                ConfigurationFile = AppDomain.CurrentDomain.SetupInformation.ConfigurationFile
            };
            // A new domain per call gives each test fresh static logger state.
            AppDomain domain = AppDomain.CreateDomain("journal", null, setup);
            ((JournalRun)domain.CreateInstanceAndUnwrap(typeof(JournalRun).Assembly.FullName, typeof(JournalRun).FullName))
                .Raise(db, messages, types, withCamera, restarted);

            using (DBManager.DBManager read = new DBManager.DBManager(db))
            {
                read.Connect();
                DataSet ds = (DataSet)read.QuerryExecuteSellect("select EVNAME, EVTYPE, EVDISCRIPTION, EVIP, EVCAMNAME from LOG order by ID", null, 15);
                // Every cell is turned into a string, so a DBNull cell reads as an empty string.
                return ds.Tables[0].Rows.Cast<DataRow>().Select(r => r.ItemArray.Select(c => c.ToString()).ToArray()).ToArray();
            }
        }

        [Fact]
        public void AnEventRaisedThroughAppEventsIsJournalledWithItsCameraThenTheExit()
        {
            string[][] rows = Journal(new[] { "Camera connected" }, new[] { EventType.Device_Network_Connection }, true);

            Assert.Equal(2, rows.Length);
            // The camera column joins the name with the MAC bytes as hyphenated hex, so Gate with
            // bytes 0,0x1A,2,3,4,5 gives "Gate (00-1A-02-03-04-05)"; EVTYPE holds the readable
            // type name with spaces.
            Assert.Equal(new[] { "Device_Network_Connection", "Device Network Connection", "Camera connected", "127.0.0.1", "Gate (00-1A-02-03-04-05)" }, rows[0]);
            Assert.Equal(new[] { "AppExit", "AppExit", EventMessage.AppExit, "", "" }, rows[1]);
        }

        [Fact]
        public void InfoWithoutACameraIsDroppedAndLongTextsAreCut()
        {
            string[][] rows = Journal(new[] { "no camera", new string('x', 450) }, new[] { EventType.Info, EventType.Warning }, false);

            // The Info event without a camera never reaches the table, and the 450-character
            // Warning text is stored cut to its first 300 characters.
            Assert.Equal(new[] { "Warning", "AppExit" }, rows.Select(r => r[0]));
            Assert.Equal(new string('x', 300), rows[0][2]);
        }

        [Fact]
        public void AJournalMadeAfterAnEarlierOneWasDisposedWritesItsEventsOnce()
        {
            string[][] rows = Journal(new[] { "Camera connected" }, new[] { EventType.Device_Network_Connection }, true, true);

            // The first Logger, disposed at once, leaves only its AppExit; the second writes the
            // event once, then its own AppExit.
            Assert.Equal(new[] { "AppExit", "Device_Network_Connection", "AppExit" }, rows.Select(r => r[0]));
        }
    }
}
