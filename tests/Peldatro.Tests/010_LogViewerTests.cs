/*
 * Drives the journal viewer form against a journal copy it builds itself, running searches by
 * calling the private button handler and reading the form's private controls and DataSet through
 * reflection. The constructor writes four LOG rows, shows the form so Load fills the type and
 * camera lists, and sets the period pickers to a two-day window holding rows 1 to 3. Each row's
 * description is "event" plus its ID, which Search parses back, so results compare as ID lists.
 * Dispose closes the form and removes the folder.
 */
using System;
using System.Data;
using System.IO;
using System.Linq;
using System.Reflection;
using System.Windows.Forms;
using Peldatro.ApplicationLog;
using VideoSource;
using Xunit;

namespace Peldatro.Tests
{
    // the viewer is a form: under Mono it needs a display (Xvfb)
    public class LogViewerTests : IDisposable
    {
        private readonly string dir = Path.Combine(Path.GetTempPath(), "peldatro-lv-" + Guid.NewGuid().ToString("N"));
        private readonly string journal;
        private readonly LogViewer.LogViewer viewer;

        public LogViewerTests()
        {
            journal = Path.Combine(dir, "SYSLOG_copy.FDB");
            using (DBManager.DBManager db = new DBManager.DBManager(journal))
            {
                db.Connect();
                db.QuerryExecuteVoid("create table LOG(ID INTEGER NOT NULL PRIMARY KEY, EVDATE TIMESTAMP, EVNAME VARCHAR(50), EVTYPE VARCHAR(50), EVDISCRIPTION VARCHAR(200), EVIP VARCHAR(30), EVCAMNAME VARCHAR(100))", null, -1);
                Add(db, 1, new DateTime(2024, 5, 14, 10, 0, 0), EventType.Camera_Motion_Detection, "10.0.0.1", "Hall (west)");
                Add(db, 2, new DateTime(2024, 5, 14, 11, 0, 0), EventType.Camera_Motion_Detection, "10.0.0.2", "Yard");
                Add(db, 3, new DateTime(2024, 5, 14, 12, 0, 0), EventType.Device_Network_Connection, "10.0.0.1", "Hall (west)");
                // Same camera and type as row 1, but four days before the window, so no search
                // here can return it.
                Add(db, 4, new DateTime(2024, 5, 10, 10, 0, 0), EventType.Camera_Motion_Detection, "10.0.0.1", "Hall (west)");
            }
            viewer = new LogViewer.LogViewer(journal);
            viewer.Show();   // Load reads the event types, the cameras and the storage time
            Field<DateTimePicker>("dateTimeBefore").Value = new DateTime(2024, 5, 13);
            Field<DateTimePicker>("dateTimeAfter").Value = new DateTime(2024, 5, 15);
        }

        public void Dispose()
        {
            viewer.Close();
            viewer.Dispose();
            try { Directory.Delete(dir, true); } catch { }
        }

        private static void Add(DBManager.DBManager db, int id, DateTime date, EventType type, string ip, string camera)
        {
            // EVNAME gets the enum name and EVTYPE the readable text from EnumToStr.
            db.QuerryExecuteVoid("insert into LOG values(?, ?, ?, ?, ?, ?, ?)",
                new object[] { id, date, type.ToString(), EnumToStr.TypeToString(type), "event " + id, ip, camera }, -1);
        }

        private T Field<T>(string name)
        {
            // A renamed field makes GetField return null, and this call then throws.
            return (T)typeof(LogViewer.LogViewer).GetField(name, BindingFlags.NonPublic | BindingFlags.Instance).GetValue(viewer);
        }

        private int[] Search()
        {
            typeof(LogViewer.LogViewer).GetMethod("btSearch_Click", BindingFlags.NonPublic | BindingFlags.Instance).Invoke(viewer, new object[] { null, EventArgs.Empty });
            // Every description starts with the six characters "event ", so Substring(6) leaves
            // the ID: "event 3" gives 3.
            return Field<DataSet>("mainData").Tables[0].Rows.Cast<DataRow>()
                .Select(r => int.Parse(((string)r["EVDISCRIPTION"]).Substring(6))).ToArray();
        }

        [Fact]
        public void SearchFindsTheEventsOfTheChosenTypeAndCameraInThePeriod()
        {
            Field<ComboBox>("cbEVTYPE").SelectedItem = EnumToStr.TypeToString(EventType.Camera_Motion_Detection);
            // List items join name and address without a space, while the grid shows them with
            // one, as the assertion below expects.
            Field<ComboBox>("cbCamSellect").SelectedItem = "Hall (west)(10.0.0.1)";

            // Row 2 belongs to another camera, row 3 has another type and row 4 lies outside the
            // period, which leaves row 1.
            Assert.Equal(new[] { 1 }, Search());
            DataGridViewRow row = Field<DataGridView>("LogView").Rows[0];
            Assert.Equal(new object[] { new DateTime(2024, 5, 14, 10, 0, 0), "Hall (west) (10.0.0.1)", EnumToStr.TypeToString(EventType.Camera_Motion_Detection), "event 1" },
                new[] { "colEVDate", "colEVIPEVName", "colEVTYPE", "colEVDiscription" }.Select(c => row.Cells[c].Value));
        }

        [Fact]
        public void TypedCameraTextIsLookedForInTheNamesAndAddresses()
        {
            // what typing into the box leaves: no item chosen
            ComboBox cameras = Field<ComboBox>("cbCamSellect");
            // SelectedIndex -1 clears the choice, so the search falls back to the typed text.
            cameras.SelectedIndex = -1;
            cameras.Text = "10.0.0.2";

            // The text matches only the Yard row's address; the type list keeps its default, all
            // events, so type does not filter.
            Assert.Equal(new[] { 2 }, Search());
        }

        [Fact]
        public void OnlyTheEventTypesInTheJournalAreOffered()
        {
            ComboBox types = Field<ComboBox>("cbEVTYPE");

            Assert.Contains(EnumToStr.TypeToString(EventType.Device_Network_Connection), types.Items.Cast<string>());
            // The types come from the journal's rows, and no Camera_Reboot row was written.
            Assert.DoesNotContain(EnumToStr.TypeToString(EventType.Camera_Reboot), types.Items.Cast<string>());
            Assert.Equal(types.Items[types.Items.Count - 1], types.SelectedItem);   // all events
        }
    }
}
