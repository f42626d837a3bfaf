/*
 * Checks that asking XFire for the camera count throws KeyFileNotFoundException when no key file
 * exists. Each test points the static XFire.KeyFile at a fresh, empty temp folder. Dispose puts
 * the old path back and deletes the folder.
 */
using System;
using System.IO;
using Peldatro.XFire;
using Xunit;

namespace Peldatro.Tests
{
    using XFire = Peldatro.XFire.XFire;

    public class XFireTests : IDisposable
    {
        private readonly string keyFile = XFire.KeyFile;
        private readonly string dir = Path.Combine(Path.GetTempPath(), "peldatro-key-" + Guid.NewGuid().ToString("N"));

        public XFireTests()
        {
            Directory.CreateDirectory(dir);
            XFire.KeyFile = Path.Combine(dir, "Peldatro.key");
        }

        public void Dispose()
        {
            XFire.KeyFile = keyFile;
            try { Directory.Delete(dir, true); } catch { }
        }

        [Fact]
        public void AMissingKeyFileIsRefused()
        {
            Assert.Throws<KeyFileNotFoundException>(() => XFire.instance.GetCamNum());
        }
    }
}
