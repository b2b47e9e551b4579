/*
 * Runs a copy of the built service as a separate mono-service process in a fresh temporary folder,
 * so each test has its own config.xml, EventLog.txt and lock file. The constructor copies the
 * executable and the shipped config and writes a free loopback port into RemotingPort. Set,
 * Programs and Get edit or read that config.xml on disk, so tests can prepare settings before
 * Start. Start launches the service and waits for its startup line in the log. Stop kills the pid
 * from the lock file and waits for the process to go, and Dispose also deletes the folder.
 */
using System;
using System.Diagnostics;
using System.IO;
using System.Net;
using System.Net.Sockets;
using System.Threading;
using System.Xml;
using Xunit;

[assembly: CollectionBehavior(DisableTestParallelization = true)]

namespace RAMSClientService.Tests
{
    /// <summary>
    /// The built service in a folder of its own with the shipped config.xml, started and stopped
    /// with mono-service as the README does.
    /// </summary>
    sealed class ServiceRun : IDisposable
    {
        /// <summary>
        /// The trailing '/' lets the other members build paths by plain concatenation, as in Dir +
        /// "config.xml".
        /// </summary>
        public readonly string Dir = Path.Combine(Path.GetTempPath(), "rams-" + Guid.NewGuid().ToString("N")) + "/";
        /// <summary>
        /// Written into config.xml as RemotingPort by the constructor and probed by Listening.
        /// </summary>
        public readonly int Port = FreePort();

        /// <summary>
        /// Only prepares the folder; no process runs until Start.
        /// </summary>
        public ServiceRun()
        {
            // File.Copy throws if RAMSClientService.exe or config.xml is not in the test
            // assembly's base directory.
            string bin = AppDomain.CurrentDomain.BaseDirectory;
            Directory.CreateDirectory(Dir);
            File.Copy(Path.Combine(bin, "RAMSClientService.exe"), Dir + "RAMSClientService.exe");
            File.Copy(Path.Combine(bin, "config.xml"), Dir + "config.xml");
            Set("RemotingPort", Port.ToString());
        }

        public static int FreePort()
        {
            // Port 0 makes the OS choose an unused port; the listener is stopped at once, so the
            // number is returned but not held.
            var l = new TcpListener(IPAddress.Loopback, 0);
            l.Start();
            int port = ((IPEndPoint)l.LocalEndpoint).Port;
            l.Stop();
            return port;
        }

        /// <summary>
        /// key is an XPath relative to the root element, such as "RemotingPort"; if no such element
        /// with a value attribute exists, the lookup yields null and a NullReferenceException
        /// follows.
        /// </summary>
        public void Set(string key, string value)
        {
            var doc = new XmlDocument();
            doc.Load(Dir + "config.xml");
            doc.DocumentElement.SelectSingleNode(key).Attributes["value"].Value = value;
            doc.Save(Dir + "config.xml");
        }

        public void Programs(params string[] names)
        {
            var doc = new XmlDocument();
            doc.Load(Dir + "config.xml");
            XmlNode programs = doc.DocumentElement.SelectSingleNode("InstalledPrograms");
            // RemoveAll clears the attributes of InstalledPrograms as well as every child, so with
            // no names the list ends up empty.
            programs.RemoveAll();
            foreach (string name in names)
                programs.AppendChild(doc.CreateElement("Program")).Attributes.Append(doc.CreateAttribute("value")).Value = name;
            doc.Save(Dir + "config.xml");
        }

        /// <summary>Makes Extensions/program/sub beside the exe and returns it with a trailing '/'.</summary>
        public string Folder(string program, string sub)
        {
            return Directory.CreateDirectory(Path.Combine(Dir, "Extensions", program, sub)).FullName + "/";
        }

        /// <summary>
        /// Reads the file again on each call, so it sees values the running service has saved.
        /// </summary>
        public string Get(string key)
        {
            var doc = new XmlDocument();
            doc.Load(Dir + "config.xml");
            return doc.DocumentElement.SelectSingleNode(key).Attributes["value"].Value;
        }

        public string Log
        {
            // Empty before the service first writes, so WaitFor can poll before the file exists.
            get { return File.Exists(Dir + "EventLog.txt") ? File.ReadAllText(Dir + "EventLog.txt") : ""; }
        }

        public bool WaitFor(string text, int seconds = 30)
        {
            // Rereads the whole log on each spin; returns false on timeout instead of throwing, so
            // callers can assert with the log as message.
            return SpinWait.SpinUntil(() => Log.Contains(text), seconds * 1000);
        }

        public void Start()
        {
            // -d sets the service's working folder and -l the lock file, whose content Stop reads
            // as the process id.
            Run("mono-service", "-d:" + Dir + " -l:" + Dir + "service.lock RAMSClientService.exe");
            Assert.True(WaitFor("RAMS service started"), Log);
        }

        public bool Listening()
        {
            // Up to 100 connect attempts 100 ms apart, about 10 seconds, returning true on the
            // first that succeeds.
            for (int i = 0; i < 100; i++, Thread.Sleep(100))
                try { new TcpClient("127.0.0.1", Port).Close(); return true; } catch (SocketException) { }
            return false;
        }

        public void Stop()
        {
            // No lock file means there is no process to kill, so Dispose works for tests that
            // never called Start.
            if (!File.Exists(Dir + "service.lock"))
                return;
            string pid = File.ReadAllText(Dir + "service.lock").Trim();
            Run("kill", pid);
            // Waits up to about 10 seconds for the process's /proc entry to disappear, so the
            // folder can be deleted afterwards.
            for (int i = 0; i < 100 && Directory.Exists("/proc/" + pid); i++)
                Thread.Sleep(100);
        }

        static void Run(string file, string args)
        {
            var info = new ProcessStartInfo(file, args) { UseShellExecute = false };
            // MONO_IOMAP=all lets Mono resolve Windows-style backslashes and letter case in file
            // paths.
            info.EnvironmentVariables["MONO_IOMAP"] = "all";
            Process.Start(info).WaitForExit();
        }

        public void Dispose()
        {
            // Stop comes first because the running service still writes into Dir.
            Stop();
            Directory.Delete(Dir, true);
        }
    }
}
