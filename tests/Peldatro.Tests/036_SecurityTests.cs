/*
 * Checks the static SecuritySettings store against a settings file kept in a fresh temporary
 * folder for each test. Saved rights are read back, and unset rights are denied. Shell mode
 * overrides the minimize rights, and an empty operator password lets Authentication switch to the
 * operator role. Restore blanks the passwords, and ForMonoWork round-trips its flag. SettingsPath
 * and the SecuritySettings members are static, so the constructor points SettingsPath at the
 * test's own folder and Dispose puts the static state back.
 */
using System;
using System.Collections;
using System.IO;
using Peldatro.Security;
using Xunit;
using Env = Peldatro.ApplicationEnviroment.ApplicationEnviroment;

namespace Peldatro.Tests
{
    // the security settings live in the application settings file (ApplicationEnviroment.SettingsPath)
    [Collection("SettingsPath")]
    public class SecurityTests : IDisposable
    {
        /// <summary>
        /// xUnit builds a new class instance for every test, so each test gets its own folder name.
        /// </summary>
        private readonly string dir = Path.Combine(Path.GetTempPath(), "peldatro-sec-" + Guid.NewGuid().ToString("N"));

        public SecurityTests()
        {
            Env.SettingsPath = dir;
        }

        public void Dispose()
        {
            // These are static, so a test that left shell mode, security or cached rights switched
            // on would change the result of the next test.
            SecuritySettings.IsShellMode = false;
            SecuritySettings.IsEnable = false;
            SecuritySettings.CurrentRole = UserRole.Administrator;
            SecuritySettings.settingsHashtable.Clear();
            // Errors are swallowed, for instance when a test never wrote settings and the folder
            // does not exist.
            try { Directory.Delete(dir, true); } catch { }
        }

        private static string Stored(string key)
        {
            // The table holds only the requested key and goes to ReadAppSettings by ref; whatever
            // value it holds afterwards is what the file gave for that key.
            Hashtable ht = new Hashtable { { key, null } };
            Env.ReadAppSettings(ref ht);
            return (string)ht[key];
        }

        [Fact]
        public void SavedRightsAreReadBackFromTheSettingsFile()
        {
            SecuritySettings.SetRight(UserFunctions.IsEnablePTZControl, true);
            SecuritySettings.SetRight(UserFunctions.IsEnableOSDMenu, false);
            SecuritySettings.Save();
            // With the in-memory table emptied, the rights checked below can only come from the
            // file.
            SecuritySettings.settingsHashtable.Clear();

            // security is off: no dialog, the settings are read again
            Assert.True(SecuritySettings.Authentication(false));

            Assert.True(SecuritySettings.GetRight(UserFunctions.IsEnablePTZControl));
            Assert.False(SecuritySettings.GetRight(UserFunctions.IsEnableOSDMenu));
            Assert.Equal("True", Stored(UserFunctions.IsEnablePTZControl.ToString()));
        }

        [Fact]
        public void ARightNeverSetIsDenied()
        {
            SecuritySettings.settingsHashtable.Clear();

            Assert.False(SecuritySettings.GetRight(UserFunctions.IsEnbleJoystick));
            // Reading an unset right also records it in the table as "False".
            Assert.Equal("False", SecuritySettings.settingsHashtable[UserFunctions.IsEnbleJoystick.ToString()]);
        }

        [Fact]
        public void ShellModeDeniesMinimizingWhateverTheSettings()
        {
            SecuritySettings.SetRight(UserFunctions.IsEnableMinMainForm, true);
            SecuritySettings.SetRight(UserFunctions.IsEnableMinPlayer, true);
            SecuritySettings.SetRight(UserFunctions.IsEnablePTZSetup, true);

            SecuritySettings.IsShellMode = true;

            Assert.False(SecuritySettings.GetRight(UserFunctions.IsEnableMinMainForm));
            Assert.False(SecuritySettings.GetRight(UserFunctions.IsEnableMinPlayer));
            // Shell mode only forces the two minimize rights off; an unrelated right set to true
            // stays true.
            Assert.True(SecuritySettings.GetRight(UserFunctions.IsEnablePTZSetup));
        }

        [Fact]
        public void WithoutAnOperatorPasswordTheOperatorGetsInWithoutADialog()
        {
            Env.WriteAppSettings(new Hashtable { { "SecureEnable", "True" }, { "Administrator", "adm" }, { "Operator", "" } });
            bool roleChanged = false;
            EventHandler onRoleChanged = delegate { roleChanged = true; };
            SecuritySettings.OnRoleChanged += onRoleChanged;
            try
            {
                Assert.True(SecuritySettings.Authentication(false));
            }
            finally
            {
                // OnRoleChanged is a static event, so the handler is removed even when the assert
                // fails; otherwise it would stay attached for later tests.
                SecuritySettings.OnRoleChanged -= onRoleChanged;
            }

            Assert.True(SecuritySettings.IsEnable);
            Assert.Equal(UserRole.Operator, SecuritySettings.CurrentRole);
            Assert.True(roleChanged);
        }

        [Fact]
        public void RestoreClearsThePasswords()
        {
            Env.WriteAppSettings(new Hashtable { { "SecureEnable", "True" }, { "Administrator", "adm" }, { "Operator", "op" } });

            SecuritySettings.IsEnable = false;
            SecuritySettings.Restore();

            // Restore writes to the file itself: both passwords blank and SecureEnable "False".
            Assert.Equal("", Stored("Administrator"));
            Assert.Equal("", Stored("Operator"));
            Assert.Equal("False", Stored("SecureEnable"));
        }

        [Fact]
        public void ExclusiveModeIsStoredAndOffWhenNeverSet()
        {
            // In a fresh settings folder the flag has never been written, so Get reports false.
            Assert.False(ForMonoWork.Get());

            ForMonoWork.Save(true);
            Assert.True(ForMonoWork.Get());

            ForMonoWork.Save(false);
            Assert.False(ForMonoWork.Get());
        }
    }
}
