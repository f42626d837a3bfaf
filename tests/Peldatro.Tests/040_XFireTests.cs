using System;
using System.IO;
using System.Security.Cryptography;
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

        [Fact]
        public void AForeignKeyFileIsRefused()
        {
            // as the service writes what the client sends: 128-byte RSA blocks
            byte[] block = new byte[128];
            new Random(7).NextBytes(block);
            File.WriteAllBytes(XFire.KeyFile, block);

            Exception ex = Record.Exception(() => XFire.instance.GetCamNum());

            Assert.True(ex is CryptographicException || ex is GetAvailableCameraListException, "no licence count from a foreign key: " + ex);
        }
    }
}
