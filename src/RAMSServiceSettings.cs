/*
 * Reads and writes named settings kept as value attributes of elements directly under the root of
 * config.xml, which sits beside the service's assembly, and exposes each setting as a typed
 * property. Because the class derives from MarshalByRefObject, remote callers run these members in
 * the hosting process. Every get and set reopens the file, so no state is cached and edits made on
 * disk show on the next read. ClientID, RAMSID and FriendlyName fill an empty value on first read
 * and write it back. UpdateSettings ties these together under the service's semaphore.
 */
using System;
using System.Xml;
using System.Reflection;
using System.Security.Permissions;
using Microsoft.Win32;

namespace RAMSClientService
{
    public class RAMSServiceSettings : MarshalByRefObject  
    {
        /// <summary>
        /// Loads config.xml afresh, finds the element named by key under the root, overwrites its
        /// value attribute and saves the whole document. Nothing is caught, so a missing file,
        /// element or attribute makes the call throw, and no element is ever created.
        /// </summary>
        private void SaveSetting(string key, string value)
        {
            XmlDocument configDoc = new XmlDocument();
            // With no resolver, loading does not fetch external DTDs or entities that the file
            // references.
            configDoc.XmlResolver = null;
            configDoc.Load(AppPath + "config.xml");
            XmlElement root = configDoc.DocumentElement;
            
            XmlNode currNode = root.SelectSingleNode(key);
            currNode.Attributes["value"].InnerText = value;

            configDoc.Save(AppPath + "config.xml");
        }
        
        /// <summary>
        /// Uses the same lookup as SaveSetting, but any failure yields an empty string, so callers
        /// cannot tell a blank value from an absent one.
        /// </summary>
        private string GetSetting(string key)
        {
            try
            {
                XmlDocument configDoc = new XmlDocument();
                configDoc.XmlResolver = null;
                configDoc.Load(AppPath + "config.xml");
                XmlElement root = configDoc.DocumentElement;

                XmlNode currNode = root.SelectSingleNode(key);
                return currNode.Attributes["value"].InnerText ;
            }
            catch
            {
                return "";
            }
        }

        public string AppPath
        {
            get
            {
                // Everything up to and including the last directory separator of the service's own
                // assembly location, so "C:\Svc\RAMS.exe" gives "C:\Svc\", in process and when the
                // call comes through remoting alike.
                return Assembly.GetExecutingAssembly().Location.Substring(0, Assembly.GetExecutingAssembly().Location.LastIndexOf(System.IO.Path.DirectorySeparatorChar) + 1);
            }
        }

        public int RemotingPort
        {
            get
            {
                // On the empty string returned for a missing entry, Convert throws FormatException
                // rather than giving 0. The UploadInterval, ProxyPort and UseProxyServer getters
                // behave the same way.
                return Convert.ToInt32(this.GetSetting("RemotingPort"));
            }
        }

        public string ServiceURL
        {
            set
            {
                this.SaveSetting("ServiceURL", value);
            }
            get
            {
                return GetSetting("ServiceURL");
            }
        }

        public long UploadInterval
        {
            set
            {
                // The value is stored under the UploadTimer element, so the file needs that
                // element for this property to work.
                this.SaveSetting("UploadTimer", value.ToString());
            }
            get
            {
                return Convert.ToInt64(this.GetSetting("UploadTimer"));
            }
        }

        public string ProxyUserName
        {
            set
            {
                this.SaveSetting("ProxyUserName", value);
            }
            get
            {
                return GetSetting("ProxyUserName");
            }
        }

        public string ProxyPassword
        {
            set
            {
                this.SaveSetting("ProxyPassword", value);
            }
            get
            {
                return GetSetting("ProxyPassword");
            }
        }

        public string ProxyDomain
        {
            set
            {
                this.SaveSetting("ProxyDomain", value);
            }
            get
            {
                return GetSetting("ProxyDomain");
            }
        }

        public string ProxyHost
        {
            set
            {
                this.SaveSetting("ProxyHost", value);
            }
            get
            {
                return GetSetting("ProxyHost");
            }
        }

        public int ProxyPort
        {
            set
            {
                try
                {         
                    this.SaveSetting("ProxyPort", value.ToString());
                }
                catch
                {
                    this.SaveSetting("ProxyPort", "80");
                }
                // This also saves the application settings store, which is separate from
                // config.xml.
                Settings.Default.Save();
            }
            get
            {
                return Convert.ToInt32(this.GetSetting("ProxyPort"));
            }
        }

        public bool UseProxyServer
        {
            set
            {
                // bool.ToString writes "True" or "False", which Convert.ToBoolean in the getter
                // reads back.
                this.SaveSetting("UseProxyServer", value.ToString());
            }
            get
            {
                return Convert.ToBoolean(this.GetSetting("UseProxyServer"));
            }
        }

        public string ClientID
        {
            get
            {
                // An empty or absent ClientID gets a new GUID, saved in its 36-character
                // hyphenated form, so later reads return the same id. The result is reread from
                // the file. If the element is missing, the save throws out of this getter.
                if (this.GetSetting("ClientID") == string.Empty)
                {
                    Guid cid = Guid.NewGuid();
                    this.SaveSetting("ClientID", cid.ToString());
                }
                 
                return this.GetSetting("ClientID");
            }
        }

        public string RAMSID
        {
            set
            {
                this.SaveSetting("RAMSID", value);
            }
            get
            {
                // An empty RAMSID is copied once from the machine registry key into config.xml. If
                // the key is missing, OpenSubKey returns null and GetValue throws. That failure, a
                // non-string value or a failed save is caught and gives an empty string.
                if (GetSetting("RAMSID") == string.Empty)
                {
                    try
                    {
                        using (RegistryKey provider = Registry.LocalMachine.OpenSubKey(@"SOFTWARE\RAMS Client"))
                            this.SaveSetting("RAMSID", (string) provider.GetValue("RAMSID"));
                    }
                    catch
                    {
                        return string.Empty;
                    }
                }
                return this.GetSetting("RAMSID");
            }
        }

        public string FriendlyName
        {
            set
            {
                this.SaveSetting("FriendlyName", value);
            }
            get
            {
                // Seeded from the same registry key as RAMSID, with the same empty result on
                // failure.
                if (GetSetting("FriendlyName") == string.Empty)
                {
                    try
                    {
                        using (RegistryKey provider = Registry.LocalMachine.OpenSubKey(@"SOFTWARE\RAMS Client"))
                            this.SaveSetting("FriendlyName", (string) provider.GetValue("FriendlyName"));
                    }
                    catch
                    {
                        return string.Empty;
                    }
                }

                return this.GetSetting("FriendlyName");
            }
        }

        /// <summary>
        /// Returns the value attribute of each child of InstalledPrograms in document order, and an
        /// empty array when there are no children. Unlike GetSetting, nothing is caught here.
        /// </summary>
        public string[] InstalledPrograms
        {
            get
            {
                XmlDocument configDoc = new XmlDocument();
                configDoc.XmlResolver = null;
                configDoc.Load(AppPath + "config.xml");

                XmlElement root = configDoc.DocumentElement;
            
                XmlNode currNode = root.SelectSingleNode("InstalledPrograms");
            
                XmlNodeList nodeList = currNode.ChildNodes;

                string [] programs = new string[nodeList.Count];

                for(int i = 0; i < nodeList.Count; i++)
                {
                    programs[i] = nodeList[i].Attributes["value"].InnerText;
                }
                
                return programs;
            }
        }


        public void UpdateSettings(string URL, long Interval)
        {
            bool intervalChange = false;
    
            // Holds the service semaphore for the whole update so the timer sees the URL and
            // interval change together.
            RAMSClientService.semaphore.WaitOne();
            try
            {
                // Only changed values are written and logged, so repeating the current URL and
                // interval leaves config.xml untouched.
                if (this.ServiceURL != URL)
                {
                    this.ServiceURL = URL;
                    RAMSClientService.WriteLogEntry("Web Service URL changed to " + URL + ".");
                }
            
                if (this.UploadInterval != Interval)
                {
                    intervalChange = true;
                    this.UploadInterval = Interval;
                    // Interval is in milliseconds: 900000 is logged as 15 minutes, and 90000 as 1.5.
                    RAMSClientService.WriteLogEntry("Upload Interval changed to " + (Interval / 60000.0).ToString() + " minutes.");
                }
                        
                Settings.Default.Save();
            
                // The timer is reset only when the interval changed, while the semaphore is still
                // held. The finally block releases the semaphore even if a write or log throws.
                if (intervalChange)
                    RAMSClientService.UpdateTimer(Interval);
            }
            finally
            {
                RAMSClientService.semaphore.Release();
            }
        }
    }
}
