/*
 * Runs the service against an in-process WebServiceStub on a free port and checks its timer jobs.
 * They cover uploads of data and exception files, downloads of config and bin files, calls through
 * an authenticating proxy, the generated client's async calls, and logged failures. The
 * constructor starts the stub over a temporary data folder and points ServiceURL and RAMSID at it
 * before any test calls Start. Paths under data follow the stub's layout:
 * <operation>/<appID>/<docName> for uploads, <appID>/config or <appID>/bin for downloads.
 */
using System;
using System.IO;
using System.Net;
using System.Threading;
using System.Xml;
using RAMSClientService.localhost;
using Xunit;

namespace RAMSClientService.Tests
{
    /// <summary>The service's timer jobs against the web service stand-in in stubs/.</summary>
    public class TransferTests : IDisposable
    {
        /// <summary>
        /// The trailing '/' lets tests append stub paths by concatenation.
        /// </summary>
        readonly string data = Path.Combine(Path.GetTempPath(), "rams-data-" + Guid.NewGuid().ToString("N")) + "/";
        readonly int stubPort = ServiceRun.FreePort();
        readonly HttpListener stub;
        readonly ServiceRun run = new ServiceRun();

        public TransferTests()
        {
            Directory.CreateDirectory(data);
            // Dispose closes this listener, which ends the stub's accept thread.
            stub = Stubs.WebServiceStub.Start(stubPort, data);
            // Set before Start so the service picks up the stub's URL.
            run.Set("ServiceURL", "http://localhost:" + stubPort + "/Service.asmx");
            run.Set("RAMSID", "R-1");
        }

        public void Dispose()
        {
            run.Dispose();
            stub.Close();
            Directory.Delete(data, true);
        }

        static bool Eventually(Func<bool> condition)
        {
            // Polls up to 30 seconds for conditions that are not read from the log.
            return SpinWait.SpinUntil(condition, 30000);
        }

        [Fact]
        public void UploadsDataFilesAndKeepsThemInOld()
        {
            // "Missing" has no Extensions folder, so the job must pass over it and still upload
            // RAMSBackup's file.
            run.Programs("Missing", "RAMSBackup");
            string xmls = run.Folder("RAMSBackup", "XMLs");
            File.WriteAllText(xmls + "d1.xml", "<data n=\"1\"/>");
            run.Start();
            Assert.True(run.WaitFor("1 File(s) Uploaded."), run.Log);
            // The stub stores under UploadXmlDoc/<appID>/<docName>, so appID must be the program
            // name and docName the file name.
            Assert.Contains("<data n=\"1\"", File.ReadAllText(data + "UploadXmlDoc/RAMSBackup/d1.xml"));
            // After upload the file is moved into XMLs/old, not deleted.
            Assert.True(File.Exists(xmls + "old/d1.xml"));
            Assert.False(File.Exists(xmls + "d1.xml"));
        }

        [Fact]
        public void UploadsExceptionsByProgram()
        {
            // Both RAMSBackup and Other get an exception file; the expected paths below show
            // RAMSBackup's goes through UploadExceptionXml and Other's through
            // UploadFullExceptionDoc.
            run.Programs("Missing", "RAMSBackup", "Other");
            foreach (string program in new[] { "RAMSBackup", "Other" })
            {
                run.Folder(program, "XMLs");
                File.WriteAllText(run.Folder(program, "Exceptions") + "e.xml", "<ex>" + program + "</ex>");
            }
            run.Start();
            Assert.True(run.WaitFor("2 Exception File(s) Uploaded."), run.Log);
            Assert.Contains(">RAMSBackup</ex>", File.ReadAllText(data + "UploadExceptionXml/RAMSBackup/e.xml"));
            Assert.Contains(">Other</ex>", File.ReadAllText(data + "UploadFullExceptionDoc/Other/e.xml"));
            // Uploaded exception files are removed from their folder.
            Assert.False(File.Exists(run.Dir + "Extensions/Other/Exceptions/e.xml"));
        }

        [Fact]
        public void DownloadsConfigFiles()
        {
            // No Programs call here, so this relies on the shipped InstalledPrograms holding
            // RAMSBackup.
            File.WriteAllText(Directory.CreateDirectory(data + "RAMSBackup/config").FullName + "/app.cfg", "setting=1");
            string config = run.Folder("RAMSBackup", "config");
            run.Start();
            // Existence and content are awaited separately, since the file can appear before it is
            // fully written.
            Assert.True(Eventually(() => File.Exists(config + "app.cfg")), run.Log);
            Assert.True(Eventually(() => File.ReadAllText(config + "app.cfg") == "setting=1"));
        }

        [Fact]
        public void DownloadsBinFilesIntoNewFolder()
        {
            // Bytes 0 and 255 check that binary content survives the base64 round trip unchanged.
            File.WriteAllBytes(Directory.CreateDirectory(data + "RAMSBackup/bin").FullName + "/tool.dll", new byte[] { 0, 1, 2, 255 });
            run.Start();
            // The test never creates this bin folder, so the service must create it.
            string bin = run.Dir + "Extensions/RAMSBackup/bin/tool.dll";
            Assert.True(Eventually(() => File.Exists(bin) && new FileInfo(bin).Length == 4), run.Log);
            Assert.Equal(new byte[] { 0, 1, 2, 255 }, File.ReadAllBytes(bin));
        }

        [Fact]
        public void CallsGoThroughProxyWithCredentials()
        {
            // A .invalid host never resolves, so the upload can only succeed through the proxy;
            // the stub answers 407 to proxied requests without Proxy-Authorization, so the
            // configured credentials must be sent.
            run.Set("ServiceURL", "http://rams.invalid/Service.asmx");
            run.Set("UseProxyServer", "True");
            run.Set("ProxyHost", "localhost");
            run.Set("ProxyPort", stubPort.ToString());
            run.Set("ProxyUserName", "user");
            run.Set("ProxyPassword", "secret");
            File.WriteAllText(run.Folder("RAMSBackup", "XMLs") + "d1.xml", "<data/>");
            run.Start();
            Assert.True(run.WaitFor("1 File(s) Uploaded."), run.Log);
            Assert.True(File.Exists(data + "UploadXmlDoc/RAMSBackup/d1.xml"));
        }

        [Fact]
        public void AsyncCallsRaiseCompletedWithResult()
        {
            File.WriteAllText(Directory.CreateDirectory(data + "A/bin").FullName + "/b.txt", "b");
            File.WriteAllText(Directory.CreateDirectory(data + "A/config").FullName + "/c.txt", "cc");
            // Uses the generated client directly; no service process is started here.
            var service = new Service { Url = "http://localhost:" + stubPort + "/Service.asmx" };
            var doc = new XmlDocument();
            doc.LoadXml("<d/>");
            var done = new AutoResetEvent(false);
            DownloadFile[] bin = null, config = null;
            // Starts non-null so the final check shows each upload's Completed handler stored a
            // null result from the empty response.
            string[] uploads = { "x", "x", "x" };
            service.DownloadBinCompleted += (s, e) => { bin = e.Result; done.Set(); };
            service.DownloadConfigCompleted += (s, e) => { config = e.Result; done.Set(); };
            service.UploadXmlDocCompleted += (s, e) => { uploads[0] = e.Result; done.Set(); };
            service.UploadFullExceptionDocCompleted += (s, e) => { uploads[1] = e.Result; done.Set(); };
            service.UploadExceptionXmlCompleted += (s, e) => { uploads[2] = e.Result; done.Set(); };
            service.DownloadBinAsync("A");
            // done is a shared AutoResetEvent, so each call waits for its own Completed before the
            // next starts.
            Assert.True(done.WaitOne(30000));
            service.DownloadConfigAsync("A", "R-1");
            Assert.True(done.WaitOne(30000));
            service.UploadXmlDocAsync(doc, "A", "c", "R-1", "1.xml");
            Assert.True(done.WaitOne(30000));
            service.UploadFullExceptionDocAsync(doc, "A", "c", "R-1", "2.xml");
            Assert.True(done.WaitOne(30000));
            service.UploadExceptionXmlAsync(doc, "A", "c", "R-1", "3.xml");
            Assert.True(done.WaitOne(30000));
            Assert.Equal("b.txt", bin[0].FileName);
            // "cc" is two bytes, so Length is 2.
            Assert.Equal(2, config[0].Length);
            Assert.Equal(new string[3], uploads);
            Assert.True(File.Exists(data + "UploadExceptionXml/A/3.xml"));
        }

        [Fact]
        public void UploadsNothingWithoutRamsId()
        {
            run.Set("RAMSID", "");
            string xmls = run.Folder("RAMSBackup", "XMLs");
            File.WriteAllText(xmls + "d1.xml", "<data/>");
            run.Start();
            // With an empty RAMSID the service logs this error instead of uploading.
            Assert.True(run.WaitFor("Invalid Rams ID Error."), run.Log);
            Assert.True(File.Exists(xmls + "d1.xml"));
            // The file stays in XMLs and the stub never received an upload.
            Assert.False(Directory.Exists(data + "UploadXmlDoc"));
        }

        [Fact]
        public void LogsServerFaultMissingFolderAndEscapingFileName()
        {
            run.Programs("RAMSBackup", "Missing");
            // A plain file where the stub creates its UploadXmlDoc folder makes
            // Directory.CreateDirectory fail, so the upload gets a soap:Fault and the data file
            // must stay in place.
            File.WriteAllText(data + "UploadXmlDoc", "a file where the stand-in stores uploads");
            string xmls = run.Folder("RAMSBackup", "XMLs");
            File.WriteAllText(xmls + "d1.xml", "<data/>");
            run.Folder("RAMSBackup", "Exceptions");
            // On Linux "..\evil.txt" is one file name with a backslash; the stub sends it whole,
            // and the service must refuse it rather than write a level up.
            File.WriteAllText(Directory.CreateDirectory(data + "RAMSBackup/config").FullName + "/..\\evil.txt", "x");
            run.Folder("RAMSBackup", "config");
            run.Start();
            Assert.True(run.WaitFor("File could not be uploaded."), run.Log);
            Assert.True(File.Exists(xmls + "d1.xml"));
            // Missing's Exceptions folder does not exist; the logged path uses backslash
            // separators.
            Assert.True(run.WaitFor("Invalid Path Setting: " + run.Dir + "Extensions\\Missing\\Exceptions"), run.Log);
            Assert.True(run.WaitFor("Invalid file name: ..\\evil.txt"), run.Log);
            // Nothing may be written outside the config folder.
            Assert.False(File.Exists(run.Dir + "Extensions/RAMSBackup/evil.txt"));
        }
    }
}
