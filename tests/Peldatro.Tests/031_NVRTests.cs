/*
 * Checks the NVR provider in four ways: which recorder models it finds by scanning the program
 * folder, starting a search, sharing one device component among the channels of one recorder, and
 * spreading new credentials to those channels. The model scan runs in a second application domain
 * built on the test folder; results come back as strings through a proxy. The channel registry is
 * held by the static provider across tests, so each registration test uses its own ports and
 * unregisters every channel it added before it ends.
 */
using System;
using System.Collections.Generic;
using Peldatro.BDRSeries;
using Peldatro.NVR;
using VideoSource;
using Xunit;

namespace Peldatro.Tests
{
    public class NVRTests
    {
        /// <summary>
        /// Channels built with the same port count as one recorder in the registry tests, since
        /// only the channel number differs between them.
        /// </summary>
        private static Device Channel(ushort port, uint channel, string password = "123456")
        {
            return new Device { conString = new ConString { ip = "127.0.0.1", port = port, channel = channel, login = "Admin", password = password } };
        }

        /// <summary>
        /// Runs in a domain of the test folder without shadow copies: Peldatro.NVR.dll lies beside
        /// Peldatro.BDRSeries.dll there, as in a program's folder.
        /// </summary>
        public class ProgramFolderScan : MarshalByRefObject
        {
            /// <summary>
            /// Runs inside the second domain and returns only strings, which cross the domain
            /// boundary by value. The third entry stays empty unless the lookup of the second model
            /// throws ModelAssemblyNotFoundException, so a model that is found shows up as a
            /// mismatch in the assert.
            /// </summary>
            public string[] Run()
            {
                using (IAMNVR nvr = NVRProvider.CreateNvr("bdr16v"))
                {
                    string unknown = "";
                    try { NVRProvider.CreateNvr("bs1232"); }
                    catch (ModelAssemblyNotFoundException) { unknown = "not found"; }
                    return new[] { nvr.GetType().FullName, NVRProvider.IsNVRModel("BDR16VP").ToString(), NVRProvider.IsNVRModel("bs1112").ToString(), unknown };
                }
            }
        }

        [Fact]
        public void ScanOfTheProgramFolderFindsTheBdrDriverForItsModels()
        {
            // The new domain's base directory is the test folder, so its assembly probing sees the
            // driver assemblies that lie there.
            AppDomain domain = AppDomain.CreateDomain("scan", null, new AppDomainSetup { ApplicationBase = AppDomain.CurrentDomain.BaseDirectory });
            try
            {
                // The test assembly is loaded into the new domain and only a proxy comes back, so
                // Run executes there and not in the test's own domain.
                var scan = (ProgramFolderScan)domain.CreateInstanceAndUnwrap(typeof(ProgramFolderScan).Assembly.FullName, typeof(ProgramFolderScan).FullName);
                // The BSVK driver is not in this product: its models stay unknown.
                Assert.Equal(new[] { "Peldatro.BDRSeries.Device", "True", "False", "not found" }, scan.Run());
            }
            finally
            {
                // Unloading in finally frees the new domain and the assemblies it loaded, even
                // when the assert fails.
                AppDomain.Unload(domain);
            }
        }

        [Fact]
        public void ASearchStartedWithoutListenerFailsAndTheNextSearchReportsItsEnd()
        {
            // With no subscriber to the search events, AsyncFind throws at once instead of
            // starting.
            Assert.Throws<MissingSearchEventSubcriberException>(() => NVRProvider.AsyncFind(200));

            var ended = new System.Threading.ManualResetEvent(false);
            // The last delegate is the end callback; setting the event from it proves the search
            // reported its end, and the wait is capped at ten seconds.
            NVRProvider.SearchAllCam(200, (camera, param) => null, null, () => ended.Set());
            Assert.True(ended.WaitOne(10000));
        }

        [Fact]
        public void ChannelsOfOneRecorderShareOneComponentUntilTheLastLeaves()
        {
            // first and second differ only by channel, so they belong to one recorder; other has a
            // different port and so is another recorder.
            Device first = Channel(31001, 1), second = Channel(31001, 2), other = Channel(31002, 1);

            CommonDeviceComponent component = NVRProvider.RegisterChannel(first);
            Assert.Same(component, NVRProvider.RegisterChannel(second));
            Assert.NotSame(component, NVRProvider.RegisterChannel(other));

            // UnregisterChannel returns the channels left on the component: 1, then 0, and -1 for
            // a channel that is no longer registered.
            Assert.Equal(1, NVRProvider.UnregisterChannel(first));
            Assert.Equal(0, NVRProvider.UnregisterChannel(second));
            Assert.Equal(-1, NVRProvider.UnregisterChannel(second));
            // The component dropped at zero channels is not reused; the next registration gets a
            // new one.
            Assert.NotSame(component, NVRProvider.RegisterChannel(first));
            NVRProvider.UnregisterChannel(first);
            NVRProvider.UnregisterChannel(other);
        }

        [Fact]
        public void NewCredentialsReachEveryChannelAndDropTheSession()
        {
            Device first = Channel(31003, 1), second = Channel(31003, 2);
            CommonDeviceComponent component = NVRProvider.RegisterChannel(first);
            NVRProvider.RegisterChannel(second);
            // Puts the component in the state of an open session so the test can see Reset clear
            // it.
            component.ConnectionStatus = ConStatus.CONNECTED;
            component.AuthParams = new Dictionary<string, string> { { "nonce", "1" } };

            // Credentials equal to the current ones make Reset return false and keep the session;
            // the clone keeps first.conString itself unchanged.
            Assert.False(component.Reset((ConString)first.conString.Clone()));
            Assert.NotNull(component.AuthParams);

            ConString changed = (ConString)first.conString.Clone();
            changed.password = "654321";
            // A changed password makes Reset return true, drop the auth parameters and reopen the
            // connection, and the second channel gets the new password but keeps its own channel
            // number.
            Assert.True(component.Reset(changed));
            Assert.Null(component.AuthParams);
            Assert.Equal(ConStatus.CON_ST_OPENING, component.ConnectionStatus);
            Assert.Equal("654321", second.conString.password);
            Assert.Equal(2u, second.conString.channel);

            NVRProvider.UnregisterChannel(first);
            NVRProvider.UnregisterChannel(second);
        }
    }
}
