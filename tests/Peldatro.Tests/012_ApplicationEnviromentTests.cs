/*
 * Tests the static settings store of ApplicationEnviroment: single keys and hash tables written to
 * and read from a settings database under SettingsPath, the stored language with its fallback, and
 * the message filter that turns key presses into shortcut events. SettingsPath is static, so the
 * class sits in the SettingsPath collection, whose tests xUnit does not run in parallel with each
 * other. The constructor points SettingsPath at a new folder for each test.
 */
using System;
using System.Collections;
using System.Globalization;
using System.IO;
using Xunit;
using Env = Peldatro.ApplicationEnviroment.ApplicationEnviroment;

namespace Peldatro.Tests
{
    [Collection("SettingsPath")]
    public class ApplicationEnviromentTests : IDisposable
    {
        private readonly string dir = Path.Combine(Path.GetTempPath(), "peldatro-env-" + Guid.NewGuid().ToString("N"));

        public ApplicationEnviromentTests()
        {
            // <SettingsPath>/DB/<exe name>.fdb instead of the program folder
            Env.SettingsPath = dir;
        }

        public void Dispose()
        {
            try { Directory.Delete(dir, true); } catch { }
        }

        [Fact]
        public void WrittenSettingIsReadBackFromTheSettingsFile()
        {
            Env.WriteAppSettings("beepUserNotify", "1");
            // The second write replaces the first value.
            Env.WriteAppSettings("beepUserNotify", "0");

            Assert.Equal("0", Env.ReadAppSettings("beepUserNotify"));
            // A key that was never written reads as null.
            Assert.Null(Env.ReadAppSettings("messageUserNotify"));
            // Both writes land in one .fdb file under DB.
            Assert.Single(Directory.GetFiles(Path.Combine(dir, "DB"), "*.fdb"));
        }

        [Fact]
        public void TableReadFillsOnlyTheKeysAsked()
        {
            Env.WriteAppSettings(new Hashtable { { "dbServer", "srv" }, { "dbLogin", "sa" } });

            Hashtable ht = new Hashtable { { "dbLogin", "?" }, { "dbPass", "keep" } };
            // Only keys already in ht are filled: dbLogin is overwritten, dbPass, never stored,
            // keeps its value, and dbServer, though stored, is not added.
            Env.ReadAppSettings(ref ht);

            Assert.Equal("sa", ht["dbLogin"]);
            Assert.Equal("keep", ht["dbPass"]);
            Assert.False(ht.ContainsKey("dbServer"));
        }

        [Fact]
        public void LanguageIsStoredAndAnUnsupportedOneFallsBackToTheDefault()
        {
            try
            {
                Env.SetAppCulture(new CultureInfo("de-DE"), true);
                // de-DE is not supported, so the culture falls back to pl-PL, and that name is
                // what gets stored.
                Assert.Equal("pl-PL", Env.AppCulture.Name);
                Assert.Equal("pl-PL", Env.ReadAppSettings("languageName"));

                // as the client's choice reaches the service: a culture that crossed remoting
                var formatter = new System.Runtime.Serialization.Formatters.Binary.BinaryFormatter();
                var stream = new MemoryStream();
                formatter.Serialize(stream, new CultureInfo("en-US"));
                stream.Position = 0;
                // The culture arrives through BinaryFormatter, as it does from the client.
                Env.SetAppCulture((CultureInfo)formatter.Deserialize(stream), true);
                Assert.Equal("en-US", Env.AppCulture.Name);
                // The culture must still work for text operations after the round trip: "en"
                // upper-cased under it gives "EN".
                Assert.Equal("EN", "en".ToUpper(Env.AppCulture));
                Assert.Equal("en-US", Env.ReadAppSettings("languageName"));
            }
            finally
            {
                // Puts back the default culture so later tests start from it.
                Env.SetAppCulture(Env.defaultLanguage, false);
            }
        }
        [Fact]
        public void KeyPressReachesTheFirstSubscriberThatUsesIt()
        {
            var seen = new System.Collections.Generic.List<Peldatro.ApplicationEnviroment.ShorticutKeys>();
            // The handler records each key it sees and claims F1 as used by returning true.
            Peldatro.ApplicationEnviroment.ShorticutPressed handler = k => { seen.Add(k); return k == Peldatro.ApplicationEnviroment.ShorticutKeys.F1; };
            Peldatro.ApplicationEnviroment.MessageFilter.ShorticutPressedEvent += handler;
            try
            {
                // 0x100 and 0x101 are the Windows key-down and key-up messages, here carrying
                // Keys.F1.
                var down = System.Windows.Forms.Message.Create(IntPtr.Zero, 0x100, (IntPtr)(int)System.Windows.Forms.Keys.F1, IntPtr.Zero);
                var up = System.Windows.Forms.Message.Create(IntPtr.Zero, 0x101, (IntPtr)(int)System.Windows.Forms.Keys.F1, IntPtr.Zero);
                Assert.True(Peldatro.ApplicationEnviroment.MessageFilter.instance.PreFilterMessage(ref down));
                // The key-up is not handled and does not raise the event, so the handler saw F1
                // exactly once.
                Assert.False(Peldatro.ApplicationEnviroment.MessageFilter.instance.PreFilterMessage(ref up));
                Assert.Equal(new[] { Peldatro.ApplicationEnviroment.ShorticutKeys.F1 }, seen.ToArray());
            }
            finally
            {
                // The event is static, so removing the handler keeps it from seeing keys from
                // other tests.
                Peldatro.ApplicationEnviroment.MessageFilter.ShorticutPressedEvent -= handler;
            }
        }
    }
}
