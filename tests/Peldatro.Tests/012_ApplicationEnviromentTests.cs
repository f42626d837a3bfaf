using System;
using System.Collections;
using System.Globalization;
using System.IO;
using Xunit;
using Env = Peldatro.ApplicationEnviroment.ApplicationEnviroment;

namespace Peldatro.Tests
{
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
            Env.WriteAppSettings("beepUserNotify", "0");

            Assert.Equal("0", Env.ReadAppSettings("beepUserNotify"));
            Assert.Null(Env.ReadAppSettings("messageUserNotify"));
            Assert.Single(Directory.GetFiles(Path.Combine(dir, "DB"), "*.fdb"));
        }

        [Fact]
        public void TableReadFillsOnlyTheKeysAsked()
        {
            Env.WriteAppSettings(new Hashtable { { "dbServer", "srv" }, { "dbLogin", "sa" } });

            Hashtable ht = new Hashtable { { "dbLogin", "?" }, { "dbPass", "keep" } };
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
                Assert.Equal("pl-PL", Env.AppCulture.Name);
                Assert.Equal("pl-PL", Env.ReadAppSettings("languageName"));

                Env.SetAppCulture(new CultureInfo("en-US"), true);
                Assert.Equal("en-US", Env.AppCulture.Name);
                Assert.Equal("en-US", Env.ReadAppSettings("languageName"));
            }
            finally
            {
                Env.SetAppCulture(Env.defaultLanguage, false);
            }
        }
    }
}
