/*
 * A Windows service that keeps each installed program's Extensions folder in step with a SOAP web
 * service. It uploads XML data and exception files, then downloads config and bin files. The
 * constructor loads settings and registry IDs, then starts a timer that runs Refresh at once and
 * again every UploadInterval. A semaphore keeps these cycles from overlapping. OnStart publishes
 * the settings type on a loopback TCP remoting channel. Every step reports through WriteLogEntry,
 * which needs the static _settings to be set before it can write.
 */
using System;
using System.ComponentModel;
using System.Diagnostics;
using System.IO;
using System.ServiceProcess;
using RAMSClientService.localhost;
using System.Configuration.Install;
using System.Security.Policy;
using System.Security.Principal;
using System.Threading;
using Microsoft.Win32;
using System.Xml;
using System.Collections;
using System.Net;
using System.Collections.Generic;
using System.Timers;
using System.Runtime.Remoting.Channels.Tcp;
using System.Runtime.Remoting.Channels;
using System.Runtime.Remoting;
using System.Runtime.Remoting.Channels.Http;
using System.Runtime.Remoting.Channels.Ipc;

namespace RAMSClientService
{
    public class RAMSClientService: ServiceBase
    {
        /// <summary>
        /// Callback given to every timer that UpdateTimer creates. The constructor points it at
        /// Refresh before the first UpdateTimer call, and it must be set before any such call.
        /// </summary>
        public static System.Threading.TimerCallback timerDelegate;
        /// <summary>
        /// The single live timer. UpdateTimer disposes the previous one before replacing it, so
        /// ticks never come from two timers at once.
        /// </summary>
        private static System.Threading.Timer timer;
        /// <summary>
        /// Settings shared by every static and instance method, WriteLogEntry included. The
        /// constructor creates them.
        /// </summary>
        private static RAMSServiceSettings _settings;
        private System.ComponentModel.IContainer components = null;


        protected override void OnStart(string[] args)
        {
            RAMSClientService.WriteLogEntry("RAMS service started");
            try
            {
                // Bound to loopback: only the local settings client may reach the settings object.
                Hashtable channelProperties = new Hashtable();
                // The port comes from settings. If binding fails, for example because the port is
                // in use, the catch below only logs the error, and the upload timer started in the
                // constructor keeps running.
                channelProperties["port"] = RAMSClientService._settings.RemotingPort;
                channelProperties["bindTo"] = "127.0.0.1";
                System.Runtime.Remoting.Channels.Tcp.TcpChannel tcpChannel = new System.Runtime.Remoting.Channels.Tcp.TcpChannel(channelProperties, null, null);
                System.Runtime.Remoting.Channels.ChannelServices.RegisterChannel(tcpChannel, false);
                // In SingleCall mode each remote call is served by a newly created
                // RAMSServiceSettings, not by the _settings instance held here.
                System.Runtime.Remoting.RemotingConfiguration.RegisterWellKnownServiceType(typeof(RAMSServiceSettings), "RAMSServiceSettings", WellKnownObjectMode.SingleCall);
            }
            catch (Exception ex)
            {
                RAMSClientService.WriteLogEntry(ex.ToString());
            }
        }

        protected override void OnStop()
        {
            RAMSClientService.WriteLogEntry("RAMS service stopped");
        }

        /// <summary>
        /// Created with a single slot. Refresh holds it for a whole cycle, so a tick that arrives
        /// while a cycle is still running waits instead of running alongside it.
        /// </summary>
        public static System.Threading.Semaphore semaphore;

        public RAMSClientService()
        {
            InitializeComponent();
            try
            {
                _settings = new RAMSServiceSettings();
                try
                {
                    // The registry IDs are optional. If the key is missing, OpenSubKey returns
                    // null and GetValue throws; the empty catch swallows that, and the settings
                    // keep their own values.
                    Microsoft.Win32.RegistryKey myreg = Microsoft.Win32.Registry.LocalMachine.OpenSubKey("SOFTWARE\\RAMS Client");
                    _settings.RAMSID = (string)(myreg.GetValue("RAMSID"));
                    _settings.FriendlyName = (string)(myreg.GetValue("FriendlyName"));
                    string key = _settings.ClientID;
                }
                catch
                {
                }

                // The callback and the semaphore must both exist before UpdateTimer(0L). A due
                // time of zero fires Refresh straight away on a thread-pool thread, even before
                // OnStart runs.
                timerDelegate = new System.Threading.TimerCallback(Refresh);
                semaphore = new System.Threading.Semaphore(1, 1);
                UpdateTimer(0L);
            }
            catch (Exception ex)
            { WriteLogEntry(ex.Message); }
        }

        /// <summary>
        /// Restarts the schedule: the first tick comes after WaitTime milliseconds, then one every
        /// UploadInterval. For example, UpdateTimer(0) starts a cycle at once and then one per
        /// interval.
        /// </summary>
        public static void UpdateTimer(long WaitTime)
        {
            if (timer != null)
                timer.Dispose();

            timer = new System.Threading.Timer(timerDelegate, null, WaitTime, _settings.UploadInterval);
        }

        /// <summary>
        /// One sync cycle in a fixed order: uploads first, then downloads. Each step has its own
        /// try, so a failure is logged with the step name and the later steps still run. This also
        /// ensures Release below is reached.
        /// </summary>
        private void Refresh(Object obj)
        {
            semaphore.WaitOne();
            try
            {
                UploadFiles();
            }
            catch (Exception ex)
            {
                WriteLogEntry("UploadFiles." + ex.Message);
            }
            try
            {
                UploadExceptions();
            }
            catch (Exception ex)
            {
                WriteLogEntry("UploadExceptions." + ex.Message);
            }
            try
            {
                DownloadConfigFiles();
            }
            catch (Exception ex)
            {
                WriteLogEntry("DownloadConfigFiles." + ex.Message);
            }
            try
            {
                DownloadBinFiles();
            }
            catch (Exception ex)
            {
                WriteLogEntry("DownloadBinFiles." + ex.Message);
            }
            semaphore.Release();
        }

        /// <summary>
        /// Synchronized on a static method locks the type, so calls from timer threads and OnStart
        /// cannot interleave their read and rewrite of the same file.
        /// </summary>
        [System.Runtime.CompilerServices.MethodImpl(System.Runtime.CompilerServices.MethodImplOptions.Synchronized)]
        public static void WriteLogEntry(string entry)
        {
            // AppPath is joined without adding a separator, so it must end in a backslash. The
            // Extensions paths built elsewhere rely on this too.
            string log = _settings.AppPath;
            log += "EventLog.txt";
            if (!File.Exists(log))
                File.CreateText(log).Close();
            Queue<string> q = new Queue<string>(100);
            TextReader tr = new StreamReader(log);
            string line = null;

            while ((line = tr.ReadLine()) != null)
            {
                q.Enqueue(line);
                if (q.Count == 100)
                    q.Dequeue();
            }
            q.Enqueue(DateTime.Now.ToString() + " " + entry);
            tr.Close();

            // Passing false overwrites the whole file with the trimmed queue rather than appending
            // to it.
            StreamWriter sw = new StreamWriter(log, false);
            foreach (var s in q)
            {
                sw.WriteLine(s);
            }
            sw.Close();
        }

        /// <summary>
        /// Both IDs must be non-blank after trimming, and the log names whichever one failed. Both
        /// upload methods skip all work when this returns false; the download methods do not call
        /// it.
        /// </summary>
        private bool ValidateClient(string ClientID, string RAMSID)
        {
            ClientID=ClientID.Trim();
            RAMSID=RAMSID.Trim();
            if (ClientID.Length == 0)
            {
                WriteLogEntry("Invalid Client ID Error.");
                return false;                
            }
            if (RAMSID.Length == 0)
            {
                WriteLogEntry("Invalid Rams ID Error.");
                return false;
            }
            return true;
        }

        /// <summary>
        /// For every installed program, sends each XML file in Extensions\&lt;app&gt;\XMLs to the
        /// web service. Accepted files are moved into an old subfolder; rejected ones stay in place
        /// and are retried on the next cycle.
        /// </summary>
        private void UploadFiles()
        {
            DirectoryInfo xmlPath = null;
            string result = null;
            string[] AppName = _settings.InstalledPrograms;
            string sPath = "";
            int count = 0;
            global::RAMSClientService.localhost.Service XmlService = new global::RAMSClientService.localhost.Service();
            SetProxySettings(XmlService);
            if (ValidateClient(_settings.ClientID, _settings.RAMSID))
            {
                try
                {
                    XmlService.Url = _settings.ServiceURL;
                }
                catch (Exception ex)
                {
                    WriteLogEntry("Service URL is Incorrect." + ex.Message);
                    return;
                }
                XmlDocument XmlDoc = new XmlDocument();
                for (int i = 0; i < AppName.Length; i++)
                {
                    // A missing folder for one program is logged and skipped, and the remaining
                    // programs are still processed.
                    sPath = _settings.AppPath + "Extensions\\" + AppName[i] + "\\XMLs";
                    if (Directory.Exists(sPath))
                        xmlPath = new DirectoryInfo(sPath);
                    else
                    {
                        WriteLogEntry("Invalid Path Setting: " + sPath);
                        continue;
                    }
                    FileInfo[] xmlSubFile = xmlPath.GetFiles("*.xml");
                    for (int rr = 0; rr < xmlSubFile.Length; rr++)
                    {
                        // A three-letter pattern such as *.xml can also match longer extensions
                        // like .xmlx. This exact, case-sensitive suffix check keeps only names
                        // ending in lowercase .xml.
                        if (xmlSubFile[rr].Name.EndsWith(".xml"))
                        {
                            try
                            {
                                XmlDoc.Load(xmlSubFile[rr].FullName);
                                // A null reply means the server accepted the file. Any other
                                // string is the server's error text: it is logged and the file is
                                // left for the next cycle.
                                result = XmlService.UploadXmlDoc(XmlDoc, AppName[i], _settings.ClientID, _settings.RAMSID, xmlSubFile[rr].Name);
                                if (!Directory.Exists(xmlPath.FullName + "\\old"))
                                {
                                    xmlPath.CreateSubdirectory("old");
                                }
                                if (result == null)
                                {
                                    // An accepted file is archived by saving the loaded document
                                    // into old under the same name, and the original is then
                                    // deleted.
                                    XmlDoc.Save(xmlPath.FullName + "\\old\\" + xmlSubFile[rr].Name);
                                    xmlSubFile[rr].Delete();
                                    count = count + 1;
                                }
                                else
                                {
                                    WriteLogEntry(result);
                                }
                            }
                            catch (Exception ex)
                            {
                                WriteLogEntry("File could not be uploaded." + ex.Message);
                                // Any exception ends the whole method. The remaining files and
                                // programs wait for the next cycle, and the summary below is
                                // skipped.
                                return;
                            }
                        }
                    }
                }
                // result holds only the last reply, so the summary is written only when the last
                // file was accepted or nothing was sent. Example: three files with the last one
                // rejected log no count.
                if (result == null)
                {
                    if (count == 0)
                        WriteLogEntry("No files to upload.");
                    else
                        WriteLogEntry(count.ToString() + " File(s) Uploaded.");
                }
            
            }
        }

        /// <summary>
        /// Sets a proxy only when UseProxyServer is on. Any failure while building it is swallowed,
        /// and the client is left without this proxy.
        /// </summary>
        private void SetProxySettings(global::RAMSClientService.localhost.Service s)
        {

            try
            {
                if (_settings.UseProxyServer)
                {
                    System.Net.NetworkCredential credentials = new System.Net.NetworkCredential(_settings.ProxyUserName, _settings.ProxyPassword, _settings.ProxyDomain);
                    System.Net.WebProxy proxy = new System.Net.WebProxy(_settings.ProxyHost, _settings.ProxyPort);
                    proxy.Credentials = credentials;
                    s.Proxy = proxy;
                }
            }
            catch { }
        }

        /// <summary>
        /// Works like UploadFiles but reads each program's Exceptions folder. Accepted files are
        /// deleted without an archive copy.
        /// </summary>
        private void UploadExceptions()
        {
            DirectoryInfo xmlPath = null;
            string result = null;
            string[] AppName = _settings.InstalledPrograms;
            string sPath = "";
            int count = 0;
            global::RAMSClientService.localhost.Service XmlService = new global::RAMSClientService.localhost.Service();
            SetProxySettings(XmlService);
            if (ValidateClient(_settings.ClientID, _settings.RAMSID))
            {
                try
                {
                    XmlService.Url = _settings.ServiceURL;
                }
                catch
                {
                    WriteLogEntry("Service URL is Incorrect.");
                    return;
                }
                XmlDocument XmlDoc = new XmlDocument();
                for (int i = 0; i < AppName.Length; i++)
                {
                    sPath = _settings.AppPath + "Extensions\\" + AppName[i] + "\\Exceptions";
                    if (Directory.Exists(sPath))
                        xmlPath = new DirectoryInfo(sPath);
                    else
                    {
                        WriteLogEntry("Invalid Path Setting: " + sPath);
                        continue;
                    }
                    FileInfo[] xmlSubFile = xmlPath.GetFiles("*.xml");
                    for (int rr = 0; rr < xmlSubFile.Length; rr++)
                    {
                        if (xmlSubFile[rr].Name.EndsWith(".xml"))
                        {
                            try
                            {
                                XmlDoc.Load(xmlSubFile[rr].FullName);
                                // RAMSBackup is sent through UploadExceptionXml; every other
                                // program goes through UploadFullExceptionDoc.
                                if (AppName[i] == "RAMSBackup")//This is the temporary solution to get the exceptions displayed on backup server.
                                {
                                    result = XmlService.UploadExceptionXml(XmlDoc, AppName[i], _settings.ClientID, _settings.RAMSID, xmlSubFile[rr].Name);
                                }
                                else
                                {
                                    result = XmlService.UploadFullExceptionDoc(XmlDoc, AppName[i], _settings.ClientID, _settings.RAMSID, xmlSubFile[rr].Name);
                                }

                                if (result == null)
                                {
                                    xmlSubFile[rr].Delete();
                                    count = count + 1;
                                }
                                else
                                {
                                    WriteLogEntry(result);
                                }
                            }
                            catch (Exception ex)
                            {
                                WriteLogEntry("Exception File could not be uploaded." + ex.Message);
                                return;
                            }
                        }
                    }
                }

                if (result == null)
                {
                    if (count == 0)
                        WriteLogEntry("No Exception Files to upload.");
                    else
                        WriteLogEntry(count.ToString() + " Exception File(s) Uploaded.");
                }
            }
        }

        /// <summary>
        /// Fills each program's existing config folder with files returned by DownloadConfig for
        /// that program and RAMSID. A folder that does not exist is logged and never created.
        /// </summary>
        private void DownloadConfigFiles()
        {
            DirectoryInfo configPath = null;
            string[] AppName = _settings.InstalledPrograms;
            string sPath = "";
            global::RAMSClientService.localhost.Service ConfigService = new global::RAMSClientService.localhost.Service();
            SetProxySettings(ConfigService);
            try
            {
                ConfigService.Url = _settings.ServiceURL;
            }
            catch (Exception ex)
            {
                WriteLogEntry("Service URL is Incorrect." + ex.Message);
                return;
            }
            for (int i = 0; i < AppName.Length; i++)
            {
                sPath = _settings.AppPath + "Extensions\\" + AppName[i] + "\\config";
                if (Directory.Exists(sPath))
                {
                    configPath = new DirectoryInfo(sPath);
                    try
                    {
                        int fileno = configPath.GetFiles().Length;
                        // Config counts as up to date once the folder holds any file. The
                        // exception is ramsbackup, compared case-insensitively, which is
                        // downloaded again on every cycle and overwrites its files.
                        if (fileno > 0 && AppName[i].ToLower() != "ramsbackup")
                        {
                            WriteLogEntry(AppName[i] + " config file(s) are up to date.");
                        }
                        else
                        {
                            try
                            {
                                DownloadFile[] downloaddoc = ConfigService.DownloadConfig(AppName[i], _settings.RAMSID);
                                for (int j = 0; j < downloaddoc.Length; j++)
                                {
                                    // CombineInside keeps every server-supplied name inside this
                                    // folder. A name it rejects is logged and skipped, and the
                                    // other files are still written.
                                    string target = CombineInside(sPath, downloaddoc[j].FileName);
                                    if (target == null)
                                    {
                                        WriteLogEntry("Invalid file name: " + downloaddoc[j].FileName);
                                        continue;
                                    }
                                    using (System.IO.FileStream fileWriter = new System.IO.FileStream(target, System.IO.FileMode.Create))
                                    {
                                        // Writes the first Length bytes of FileBinary.
                                        // FileMode.Create replaces any existing file with the same
                                        // name.
                                        fileWriter.Write(downloaddoc[j].FileBinary, 0, downloaddoc[j].Length);
                                        fileWriter.Close();
                                    }
                                }
                            }
                            catch (Exception ex)
                            {
                                // A failed download or write is logged, and the loop moves on to
                                // the next program.
                                WriteLogEntry("Error saving " + AppName[i] + " config file(s)." + ex.Message);
                            }
                        }
                    }
                    catch (Exception ex)
                    {
                        WriteLogEntry(AppName[i] + " config file(s) could not be downloaded." + ex.Message);
                        // Any error outside the download, such as failing to list the folder,
                        // stops the loop, so later programs wait for the next cycle.
                        break;
                    }
                }
                else
                {
                    WriteLogEntry("Invalid Path Setting: " + sPath);
                }
            }
        }

        /// <summary>
        /// Like DownloadConfigFiles but for each program's bin folder. Here the folder is created
        /// if it is missing, the download is requested by program name alone, and it happens only
        /// while the folder is empty.
        /// </summary>
        private void DownloadBinFiles()
        {
            DirectoryInfo binPath = null;
            string[] AppName = _settings.InstalledPrograms;
            string sPath = "";
            global::RAMSClientService.localhost.Service BinService = new global::RAMSClientService.localhost.Service();
            SetProxySettings(BinService);
            try
            {
                BinService.Url = _settings.ServiceURL;
                WriteLogEntry("DownloadBinFiles.URL=" + BinService.Url);
            }
            catch (Exception ex)
            {
                WriteLogEntry("Service URL is Incorrect." + ex.Message);
                return;
            }
            for (int i = 0; i < AppName.Length; i++)
            {
                sPath = _settings.AppPath + "Extensions\\" + AppName[i] + "\\bin";
                if (!Directory.Exists(sPath))
                {
                     System.IO.Directory.CreateDirectory(sPath);
                }
                // CreateDirectory normally makes this true. The else branch is reached only if the
                // folder still does not exist afterwards.
                if (Directory.Exists(sPath))
                {
                    binPath = new DirectoryInfo(sPath);
                    try
                    {
                        int fileno = binPath.GetFiles().Length;
                        if (fileno > 0)
                        {
                            WriteLogEntry(AppName[i] + " bin file(s) are up to date.");
                        }
                        else
                        {
                            WriteLogEntry(AppName[i] + " downloading bin directory.");
                            // If this call fails, the outer catch logs the error and the loop
                            // continues with the next program.
                            DownloadFile[] downloaddoc = BinService.DownloadBin(AppName[i]);
                            try
                            {
                                for (int j = 0; j < downloaddoc.Length; j++)
                                {
                                    WriteLogEntry(AppName[i] + " bin file download:" + downloaddoc[j].FileName);
                                    string target = CombineInside(sPath, downloaddoc[j].FileName);
                                    if (target == null)
                                    {
                                        WriteLogEntry("Invalid file name: " + downloaddoc[j].FileName);
                                        continue;
                                    }
                                    using (System.IO.FileStream fileWriter = new System.IO.FileStream(target, System.IO.FileMode.Create))
                                    {
                                        fileWriter.Write(downloaddoc[j].FileBinary, 0, downloaddoc[j].Length);
                                        fileWriter.Close();
                                    }
                                }
                                // This runs only right after an empty bin folder has been filled,
                                // so the batch file starts once per fresh download. It runs with
                                // bin as its working directory, and the cycle does not wait for it
                                // to finish.
                                if(File.Exists(sPath + "\\" + "runonce.bat"))
                                {
                                    System.Diagnostics.Process p = new System.Diagnostics.Process();
                                    p.StartInfo.WorkingDirectory = sPath;
                                    p.StartInfo.FileName = "runonce.bat";
                                    p.Start();
                                }
                            }
                            catch (Exception ex)
                            {
                                WriteLogEntry("Error saving "+AppName[i]+" bin file(s)."+ex.Message);
                            }
                        }
                    }
                    catch (Exception ex)
                    {
                        WriteLogEntry(AppName[i]+" bin file(s) could not be downloaded."+ex.Message);
                    }
                }
                else
                {
                    WriteLogEntry("Invalid Path Setting." + sPath);
                }
            }
        }

        /// <summary>
        /// Resolves fileName under folder, or returns null if it points elsewhere. Example: folder
        /// C:\A\bin with a.dll gives C:\A\bin\a.dll. With ..\x.dll it resolves to C:\A\x.dll, which
        /// lies outside, so null is returned. A rooted name replaces the folder in Path.Combine and
        /// is rejected the same way.
        /// </summary>
        private static string CombineInside(string folder, string fileName)
        {
            // The trailing separator stops a sibling folder such as bin2 from passing the prefix
            // test meant for bin.
            string root = Path.GetFullPath(folder).TrimEnd(Path.DirectorySeparatorChar) + Path.DirectorySeparatorChar;
            string full = Path.GetFullPath(Path.Combine(root, fileName));
            // Equal lengths mean the name resolved to the folder itself, for example an empty
            // name, and that is rejected too.
            if (!full.StartsWith(root, StringComparison.OrdinalIgnoreCase) || full.Length == root.Length)
                return null;
            return full;
        }

        protected override void Dispose(bool disposing)
        {
            if (disposing && (components != null))
            {
                components.Dispose();
            }
            base.Dispose(disposing);
        }

        private void InitializeComponent()
        {
            this.ServiceName = "RAMS Client Service";
        }
    }
}
