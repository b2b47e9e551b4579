/*
 * Connects to the running service through .NET Remoting and drives its RAMSServiceSettings object.
 * The tests check that getters return the shipped defaults and that setters and UpdateSettings are
 * saved to config.xml and logged. They also check that RAMSID and FriendlyName come from the
 * registry, that ClientID survives a restart, and that a failed UpdateSettings does not keep a
 * later one from finishing.
 */
using System;
using System.IO;
using System.Linq;
using System.Threading.Tasks;
using Microsoft.Win32;
using Xunit;

namespace RAMSClientService.Tests
{
    /// <summary>A settings client over .NET Remoting against the started service.</summary>
    public class SettingsTests : IDisposable
    {
        /// <summary>
        /// xUnit makes a new instance per test, so each test gets its own folder and port, and
        /// Dispose removes them.
        /// </summary>
        readonly ServiceRun run = new ServiceRun();

        public void Dispose()
        {
            run.Dispose();
        }

        RAMSServiceSettings Connect()
        {
            run.Start();
            Assert.True(run.Listening());
            // Activator.GetObject only builds a proxy and contacts nothing, which is why Listening
            // must succeed first.
            return (RAMSServiceSettings)Activator.GetObject(typeof(RAMSServiceSettings), "tcp://localhost:" + run.Port + "/RAMSServiceSettings");
        }

        [Fact]
        public void ClientReadsSetsAndUpdatesSettings()
        {
            RAMSServiceSettings settings = Connect();
            // Defaults taken from the shipped config.xml.
            Assert.Equal("http://localhost:2975/Service.asmx", settings.ServiceURL);
            Assert.Equal(900000L, settings.UploadInterval);
            Assert.Equal(new[] { "RAMSBackup" }, settings.InstalledPrograms);
            Assert.Equal(80, settings.ProxyPort);
            Assert.False(settings.UseProxyServer);

            settings.RAMSID = "R-7";
            settings.FriendlyName = "Front desk";
            settings.UseProxyServer = true;
            settings.ProxyHost = "proxy.local";
            settings.ProxyPort = 3128;
            settings.ProxyUserName = "user";
            settings.ProxyPassword = "secret";
            settings.ProxyDomain = "office";
            // run.Get reads config.xml from disk, so each property set through the proxy must be
            // saved by the time the setter returns.
            Assert.Equal("R-7 Front desk True proxy.local 3128 user secret office",
                string.Join(" ", new[] { "RAMSID", "FriendlyName", "UseProxyServer", "ProxyHost", "ProxyPort", "ProxyUserName", "ProxyPassword", "ProxyDomain" }.Select(run.Get)));

            settings.UpdateSettings("http://localhost:1/Service.asmx", 3000);
            Assert.Contains("Web Service URL changed to http://localhost:1/Service.asmx.", run.Log);
            // The interval is logged in minutes: 3000 ms / 60000 = 0.05.
            Assert.Contains("Upload Interval changed to 0.05 minutes.", run.Log);
            Assert.Equal("http://localhost:1/Service.asmx", run.Get("ServiceURL"));
            Assert.Equal("3000", run.Get("UploadTimer"));
            // The download runs later on the service's timer, so this polls for a log line showing
            // it used the new URL.
            Assert.True(run.WaitFor("DownloadBinFiles.URL=http://localhost:1/Service.asmx", 10), run.Log);

            settings.ServiceURL = "http://localhost:2/Service.asmx";
            // Unlike UpdateSettings, the plain setters are checked only in config.xml, not in the
            // log.
            settings.UploadInterval = 60000;
            Assert.Equal("http://localhost:2/Service.asmx", run.Get("ServiceURL"));
            Assert.Equal("60000", run.Get("UploadTimer"));
        }

        [Fact]
        public void ClientIdStaysAndIdentityComesFromRegistry()
        {
            using (RegistryKey key = Registry.LocalMachine.CreateSubKey(@"SOFTWARE\RAMS Client"))
            {
                key.SetValue("RAMSID", "R-reg");
                key.SetValue("FriendlyName", "Registry name");
            }
            try
            {
                RAMSServiceSettings settings = Connect();
                // The registry values must reach config.xml once the service has started.
                Assert.Equal("R-reg", run.Get("RAMSID"));
                Assert.Equal("Registry name", run.Get("FriendlyName"));
                string id = settings.ClientID;
                // ClientID must be a GUID and stay the same across reads and, below, across a
                // restart.
                Assert.True(Guid.TryParse(id, out _), id);
                Assert.Equal(id, settings.ClientID);
                // Empty values must not replace those taken from the registry.
                settings.RAMSID = "";
                settings.FriendlyName = "";
                Assert.Equal("R-reg", settings.RAMSID);
                Assert.Equal("Registry name", settings.FriendlyName);
                run.Stop();
                Assert.Equal(id, Connect().ClientID);
            }
            finally
            {
                // Removes the key even on failure so later tests do not read these values.
                Registry.LocalMachine.DeleteSubKeyTree(@"SOFTWARE\RAMS Client");
            }
        }

        [Fact]
        public async Task FailedUpdateReleasesTheTimersSemaphore()
        {
            RAMSServiceSettings settings = Connect();
            string config = File.ReadAllText(run.Dir + "config.xml");
            // Renaming the ServiceURL element makes the next UpdateSettings throw.
            File.WriteAllText(run.Dir + "config.xml", config.Replace("<ServiceURL ", "<OldServiceURL "));
            Assert.ThrowsAny<Exception>(() => settings.UpdateSettings("http://localhost:1/Service.asmx", 900000));
            File.WriteAllText(run.Dir + "config.xml", config);
            Task update = Task.Run(() => settings.UpdateSettings("http://localhost:1/Service.asmx", 900000));
            // After the config is restored a second update must finish within 10 seconds; if the
            // failed call had left the timers' semaphore taken, it would block and the delay would
            // win.
            Assert.Same(update, await Task.WhenAny(update, Task.Delay(10000)));
        }

        [Fact]
        public void UpdateLogsFractionalMinutes()
        {
            Connect().UpdateSettings("http://localhost:2975/Service.asmx", 90000);
            // 90000 ms / 60000 = 1.5 minutes, logged with its fraction.
            Assert.Contains("Upload Interval changed to 1.5 minutes.", run.Log);
        }
    }
}
