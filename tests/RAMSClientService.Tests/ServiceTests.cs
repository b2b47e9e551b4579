/*
 * Checks the service process end to end: it starts, accepts its remoting port only on loopback,
 * trims an oversized event log and logs its stop; and, in-process, concurrent log writes are all
 * kept.
 */
using System.IO;
using System.Linq;
using System.Net.NetworkInformation;
using System.Net.Sockets;
using System.Reflection;
using System.Threading.Tasks;
using Xunit;

namespace RAMSClientService.Tests
{
    public class ServiceTests
    {
        [Fact]
        public void StartsListensOnRemotingPortAndStops()
        {
            using (var run = new ServiceRun())
            {
                File.WriteAllLines(run.Dir + "EventLog.txt", Enumerable.Range(0, 150).Select(i => "old line " + i));
                run.Start();
                Assert.True(run.Listening());
                // Each non-loopback IPv4 address must refuse the connection.
                foreach (var address in NetworkInterface.GetAllNetworkInterfaces().SelectMany(n => n.GetIPProperties().UnicastAddresses).Select(a => a.Address))
                    if (address.AddressFamily == AddressFamily.InterNetwork && !System.Net.IPAddress.IsLoopback(address))
                        Assert.Throws<SocketException>(() => new TcpClient(address.ToString(), run.Port).Close());
                run.Stop();
                Assert.True(run.WaitFor("RAMS service stopped"), run.Log);
                string[] log = File.ReadAllLines(run.Dir + "EventLog.txt");
                Assert.True(log.Length <= 100, log.Length + " lines");
                Assert.DoesNotContain("old line 50", log);
            }
        }

        [Fact]
        public void LogKeepsEntriesWrittenAtOnce()
        {
            var settings = new RAMSServiceSettings();
            // Sets the private static _settings by reflection so WriteLogEntry runs in this
            // process without the service; AppPath decides where the log goes.
            typeof(RAMSClientService).GetField("_settings", BindingFlags.NonPublic | BindingFlags.Static).SetValue(null, settings);
            string log = settings.AppPath + "EventLog.txt";
            File.Delete(log);
            // 40 concurrent writes must give exactly 40 lines, none lost or merged.
            Parallel.For(0, 40, i => RAMSClientService.WriteLogEntry("entry " + i));
            string[] lines = File.ReadAllLines(log);
            File.Delete(log);
            Assert.Equal(40, lines.Length);
        }
    }
}
