namespace RAMSClientService.localhost {
    using System.Web.Services;
    using System.Diagnostics;
    using System.Web.Services.Protocols;
    using System.Xml.Serialization;
    using System.ComponentModel;
    

    /// <remarks/>
    [System.CodeDom.Compiler.GeneratedCodeAttribute("System.Web.Services", "2.0.50727.3053")]
    [System.Diagnostics.DebuggerStepThroughAttribute()]
    [System.ComponentModel.DesignerCategoryAttribute("code")]
    [System.Web.Services.WebServiceBindingAttribute(Name="ServiceSoap", Namespace="http://tempuri.org/")]
    public class Service : System.Web.Services.Protocols.SoapHttpClientProtocol {
        
        private System.Threading.SendOrPostCallback DownloadBinOperationCompleted;
        
        private System.Threading.SendOrPostCallback DownloadConfigOperationCompleted;
        
        private System.Threading.SendOrPostCallback UploadXmlDocOperationCompleted;
        
        private System.Threading.SendOrPostCallback UploadFullExceptionDocOperationCompleted;

        private System.Threading.SendOrPostCallback UploadExceptionXmlOperationCompleted;

        private bool useDefaultCredentialsSetExplicitly;
        
        /// <remarks/>
        public Service() {
            this.Url = global::RAMSClientService.Settings.Default.RAMSWebService;
            if ((this.IsLocalFileSystemWebService(this.Url) == true)) {
                this.UseDefaultCredentials = true;
                this.useDefaultCredentialsSetExplicitly = false;
            }
            else {
                this.useDefaultCredentialsSetExplicitly = true;
            }
        }
        
        public new string Url {
            get {
                return base.Url;
            }
            set {
                if ((((this.IsLocalFileSystemWebService(base.Url) == true) 
                            && (this.useDefaultCredentialsSetExplicitly == false)) 
                            && (this.IsLocalFileSystemWebService(value) == false))) {
                    base.UseDefaultCredentials = false;
                }
                base.Url = value;
            }
        }
        
        public new bool UseDefaultCredentials {
            get {
                return base.UseDefaultCredentials;
            }
            set {
                base.UseDefaultCredentials = value;
                this.useDefaultCredentialsSetExplicitly = true;
            }
        }
        
        /// <remarks/>
        public event DownloadBinCompletedEventHandler DownloadBinCompleted;
        
        /// <remarks/>
        public event DownloadConfigCompletedEventHandler DownloadConfigCompleted;
        
        /// <remarks/>
        public event UploadXmlDocCompletedEventHandler UploadXmlDocCompleted;
        
        /// <remarks/>
        public event UploadFullExceptionDocCompletedEventHandler UploadFullExceptionDocCompleted;

        /// <remarks/>
        public event UploadExceptionXmlCompletedEventHandler UploadExceptionXmlCompleted;
        
        /// <remarks/>
        [System.Web.Services.Protocols.SoapDocumentMethodAttribute("http://tempuri.org/DownloadBin", RequestNamespace="http://tempuri.org/", ResponseNamespace="http://tempuri.org/", Use=System.Web.Services.Description.SoapBindingUse.Literal, ParameterStyle=System.Web.Services.Protocols.SoapParameterStyle.Wrapped)]
        public DownloadFile[] DownloadBin(string appID) {
            object[] results = this.Invoke("DownloadBin", new object[] {
                        appID});
            return ((DownloadFile[])(results[0]));
        }
        
        /// <remarks/>
        public void DownloadBinAsync(string appID) {
            this.DownloadBinAsync(appID, null);
        }
        
        /// <remarks/>
        public void DownloadBinAsync(string appID, object userState) {
            if ((this.DownloadBinOperationCompleted == null)) {
                this.DownloadBinOperationCompleted = new System.Threading.SendOrPostCallback(this.OnDownloadBinOperationCompleted);
            }
            this.InvokeAsync("DownloadBin", new object[] {
                        appID}, this.DownloadBinOperationCompleted, userState);
        }
        
        private void OnDownloadBinOperationCompleted(object arg) {
            if ((this.DownloadBinCompleted != null)) {
                System.Web.Services.Protocols.InvokeCompletedEventArgs invokeArgs = ((System.Web.Services.Protocols.InvokeCompletedEventArgs)(arg));
                this.DownloadBinCompleted(this, new DownloadBinCompletedEventArgs(invokeArgs.Results, invokeArgs.Error, invokeArgs.Cancelled, invokeArgs.UserState));
            }
        }
        
        /// <remarks/>
        [System.Web.Services.Protocols.SoapDocumentMethodAttribute("http://tempuri.org/DownloadConfig", RequestNamespace="http://tempuri.org/", ResponseNamespace="http://tempuri.org/", Use=System.Web.Services.Description.SoapBindingUse.Literal, ParameterStyle=System.Web.Services.Protocols.SoapParameterStyle.Wrapped)]
        public DownloadFile[] DownloadConfig(string appID, string RAMSID) {
            object[] results = this.Invoke("DownloadConfig", new object[] {
                        appID,
                        RAMSID});
            return ((DownloadFile[])(results[0]));
        }
        
        /// <remarks/>
        public void DownloadConfigAsync(string appID, string RAMSID) {
            this.DownloadConfigAsync(appID, RAMSID, null);
        }
        
        /// <remarks/>
        public void DownloadConfigAsync(string appID, string RAMSID, object userState) {
            if ((this.DownloadConfigOperationCompleted == null)) {
                this.DownloadConfigOperationCompleted = new System.Threading.SendOrPostCallback(this.OnDownloadConfigOperationCompleted);
            }
            this.InvokeAsync("DownloadConfig", new object[] {
                        appID,
                        RAMSID}, this.DownloadConfigOperationCompleted, userState);
        }
        
        private void OnDownloadConfigOperationCompleted(object arg) {
            if ((this.DownloadConfigCompleted != null)) {
                System.Web.Services.Protocols.InvokeCompletedEventArgs invokeArgs = ((System.Web.Services.Protocols.InvokeCompletedEventArgs)(arg));
                this.DownloadConfigCompleted(this, new DownloadConfigCompletedEventArgs(invokeArgs.Results, invokeArgs.Error, invokeArgs.Cancelled, invokeArgs.UserState));
            }
        }
        
        /// <remarks/>
        [System.Web.Services.Protocols.SoapDocumentMethodAttribute("http://tempuri.org/UploadXmlDoc", RequestNamespace="http://tempuri.org/", ResponseNamespace="http://tempuri.org/", Use=System.Web.Services.Description.SoapBindingUse.Literal, ParameterStyle=System.Web.Services.Protocols.SoapParameterStyle.Wrapped)]
        public string UploadXmlDoc(System.Xml.XmlNode xmlDoc, string appID, string accountID, string ramsID, string docName) {
            object[] results = this.Invoke("UploadXmlDoc", new object[] {
                        xmlDoc,
                        appID,
                        accountID,
                        ramsID,
                        docName});
            return ((string)(results[0]));
        }
        
        /// <remarks/>
        public void UploadXmlDocAsync(System.Xml.XmlNode xmlDoc, string appID, string accountID, string ramsID, string docName) {
            this.UploadXmlDocAsync(xmlDoc, appID, accountID, ramsID, docName, null);
        }
        
        /// <remarks/>
        public void UploadXmlDocAsync(System.Xml.XmlNode xmlDoc, string appID, string accountID, string ramsID, string docName, object userState) {
            if ((this.UploadXmlDocOperationCompleted == null)) {
                this.UploadXmlDocOperationCompleted = new System.Threading.SendOrPostCallback(this.OnUploadXmlDocOperationCompleted);
            }
            this.InvokeAsync("UploadXmlDoc", new object[] {
                        xmlDoc,
                        appID,
                        accountID,
                        ramsID,
                        docName}, this.UploadXmlDocOperationCompleted, userState);
        }

        private void OnUploadXmlDocOperationCompleted(object arg) {
            if ((this.UploadXmlDocCompleted != null)) {
                System.Web.Services.Protocols.InvokeCompletedEventArgs invokeArgs = ((System.Web.Services.Protocols.InvokeCompletedEventArgs)(arg));
                this.UploadXmlDocCompleted(this, new UploadXmlDocCompletedEventArgs(invokeArgs.Results, invokeArgs.Error, invokeArgs.Cancelled, invokeArgs.UserState));
            }
        }
        
        /// <remarks/>
        [System.Web.Services.Protocols.SoapDocumentMethodAttribute("http://tempuri.org/UploadFullExceptionDoc", RequestNamespace="http://tempuri.org/", ResponseNamespace="http://tempuri.org/", Use=System.Web.Services.Description.SoapBindingUse.Literal, ParameterStyle=System.Web.Services.Protocols.SoapParameterStyle.Wrapped)]
        public string UploadFullExceptionDoc(System.Xml.XmlNode xmlDoc, string appID, string accountID, string ramsID, string docName) {
            object[] results = this.Invoke("UploadFullExceptionDoc", new object[] {
                        xmlDoc,
                        appID,
                        accountID,
                        ramsID,
                        docName});
            return ((string)(results[0]));
        }
        
        /// <remarks/>
        public void UploadFullExceptionDocAsync(System.Xml.XmlNode xmlDoc, string appID, string accountID, string ramsID, string docName) {
            this.UploadFullExceptionDocAsync(xmlDoc, appID, accountID, ramsID, docName, null);
        }
        
        /// <remarks/>
        public void UploadFullExceptionDocAsync(System.Xml.XmlNode xmlDoc, string appID, string accountID, string ramsID, string docName, object userState) {
            if ((this.UploadFullExceptionDocOperationCompleted == null)) {
                this.UploadFullExceptionDocOperationCompleted = new System.Threading.SendOrPostCallback(this.OnUploadFullExceptionDocOperationCompleted);
            }
            this.InvokeAsync("UploadFullExceptionDoc", new object[] {
                        xmlDoc,
                        appID,
                        accountID,
                        ramsID,
                        docName}, this.UploadFullExceptionDocOperationCompleted, userState);
        }
        
        private void OnUploadFullExceptionDocOperationCompleted(object arg) {
            if ((this.UploadFullExceptionDocCompleted != null)) {
                System.Web.Services.Protocols.InvokeCompletedEventArgs invokeArgs = ((System.Web.Services.Protocols.InvokeCompletedEventArgs)(arg));
                this.UploadFullExceptionDocCompleted(this, new UploadFullExceptionDocCompletedEventArgs(invokeArgs.Results, invokeArgs.Error, invokeArgs.Cancelled, invokeArgs.UserState));
            }
        }

        [System.Web.Services.Protocols.SoapDocumentMethodAttribute("http://tempuri.org/UploadExceptionXml", RequestNamespace = "http://tempuri.org/", ResponseNamespace = "http://tempuri.org/", Use = System.Web.Services.Description.SoapBindingUse.Literal, ParameterStyle = System.Web.Services.Protocols.SoapParameterStyle.Wrapped)]
        public string UploadExceptionXml(System.Xml.XmlNode xmlDoc, string appID, string accountID, string ramsID, string docName)
        {
            object[] results = this.Invoke("UploadExceptionXml", new object[] {
                        xmlDoc,
                        appID,
                        accountID,
                        ramsID,
                        docName});
            return ((string)(results[0]));
        }
        
        /// <remarks/>
        public void UploadExceptionXmlAsync(System.Xml.XmlNode xmlDoc, string appID, string accountID, string ramsID, string docName) {
            this.UploadExceptionXmlAsync(xmlDoc, appID, accountID, ramsID, docName, null);
        }
        
        /// <remarks/>
        public void UploadExceptionXmlAsync(System.Xml.XmlNode xmlDoc, string appID, string accountID, string ramsID, string docName, object userState) {
            if ((this.UploadExceptionXmlOperationCompleted == null)) {
                this.UploadExceptionXmlOperationCompleted = new System.Threading.SendOrPostCallback(this.OnUploadExceptionXmlOperationCompleted);
            }
            this.InvokeAsync("UploadExceptionXml", new object[] {
                        xmlDoc,
                        appID,
                        accountID,
                        ramsID,
                        docName}, this.UploadExceptionXmlOperationCompleted, userState);
        }
        
        private void OnUploadExceptionXmlOperationCompleted(object arg) {
            if ((this.UploadExceptionXmlCompleted != null)) {
                System.Web.Services.Protocols.InvokeCompletedEventArgs invokeArgs = ((System.Web.Services.Protocols.InvokeCompletedEventArgs)(arg));
                this.UploadExceptionXmlCompleted(this, new UploadExceptionXmlCompletedEventArgs(invokeArgs.Results, invokeArgs.Error, invokeArgs.Cancelled, invokeArgs.UserState));
            }
        }

        /// <remarks/>
        public new void CancelAsync(object userState) {
            base.CancelAsync(userState);
        }
        
        private bool IsLocalFileSystemWebService(string url) {
            if (((url == null) 
                        || (url == string.Empty))) {
                return false;
            }
            System.Uri wsUri = new System.Uri(url);
            if (((wsUri.Port >= 1024) 
                        && (string.Compare(wsUri.Host, "localHost", System.StringComparison.OrdinalIgnoreCase) == 0))) {
                return true;
            }
            return false;
        }
    }

    /// <remarks/>
    [System.CodeDom.Compiler.GeneratedCodeAttribute("System.Xml", "2.0.50727.3053")]
    [System.SerializableAttribute()]
    [System.Diagnostics.DebuggerStepThroughAttribute()]
    [System.ComponentModel.DesignerCategoryAttribute("code")]
    [System.Xml.Serialization.XmlTypeAttribute(Namespace="http://tempuri.org/")]
    public class DownloadFile {
        private string fileNameField;
        private byte[] fileBinaryField;
        private int lengthField;
		
		public string FileName {
            get {
                return this.fileNameField;
            }
            set {
                this.fileNameField = value;
            }
        }
        
        /// <remarks/>
        [System.Xml.Serialization.XmlElementAttribute(DataType="base64Binary")]
        public byte[] FileBinary {
            get {
                return this.fileBinaryField;
            }
            set {
                this.fileBinaryField = value;
            }
        }
        
        /// <remarks/>
        public int Length {
            get {
                return this.lengthField;
            }
            set {
                this.lengthField = value;
            }
        }
    }
    
    /// <remarks/>
    [System.CodeDom.Compiler.GeneratedCodeAttribute("System.Web.Services", "2.0.50727.3053")]
    [System.Diagnostics.DebuggerStepThroughAttribute()]
    [System.ComponentModel.DesignerCategoryAttribute("code")]
    public class DownloadBinCompletedEventArgs : System.ComponentModel.AsyncCompletedEventArgs {
        
        private object[] results;
        
        internal DownloadBinCompletedEventArgs(object[] results, System.Exception exception, bool cancelled, object userState) : 
                base(exception, cancelled, userState) {
            this.results = results;
        }
        
        /// <remarks/>
        public DownloadFile[] Result
        {
            get
            {
                this.RaiseExceptionIfNecessary();
                return ((DownloadFile[])(this.results[0]));
            }
        }
    }

    /// <remarks/>
    [System.CodeDom.Compiler.GeneratedCodeAttribute("System.Web.Services", "2.0.50727.3053")]
    [System.Diagnostics.DebuggerStepThroughAttribute()]
    [System.ComponentModel.DesignerCategoryAttribute("code")]
    public class DownloadConfigCompletedEventArgs : System.ComponentModel.AsyncCompletedEventArgs {
        
        private object[] results;
        
        internal DownloadConfigCompletedEventArgs(object[] results, System.Exception exception, bool cancelled, object userState) : 
                base(exception, cancelled, userState) {
            this.results = results;
        }
        
        /// <remarks/>
        public DownloadFile[] Result
        {
            get
            {
                this.RaiseExceptionIfNecessary();
                return ((DownloadFile[])(this.results[0]));
            }
        }
    }
    
    /// <remarks/>
    [System.CodeDom.Compiler.GeneratedCodeAttribute("System.Web.Services", "2.0.50727.3053")]
    [System.Diagnostics.DebuggerStepThroughAttribute()]
    [System.ComponentModel.DesignerCategoryAttribute("code")]
    public class UploadXmlDocCompletedEventArgs : System.ComponentModel.AsyncCompletedEventArgs {
        
        private object[] results;
        
        internal UploadXmlDocCompletedEventArgs(object[] results, System.Exception exception, bool cancelled, object userState) : 
                base(exception, cancelled, userState) {
            this.results = results;
        }
        
        /// <remarks/>
        public string Result {
            get {
                this.RaiseExceptionIfNecessary();
                return ((string)(this.results[0]));
            }
        }
    }

    /// <remarks/>
    [System.CodeDom.Compiler.GeneratedCodeAttribute("System.Web.Services", "2.0.50727.3053")]
    [System.Diagnostics.DebuggerStepThroughAttribute()]
    [System.ComponentModel.DesignerCategoryAttribute("code")]
    public class UploadFullExceptionDocCompletedEventArgs : System.ComponentModel.AsyncCompletedEventArgs {
        
        private object[] results;
        
        internal UploadFullExceptionDocCompletedEventArgs(object[] results, System.Exception exception, bool cancelled, object userState) : 
                base(exception, cancelled, userState) {
            this.results = results;
        }
        
        /// <remarks/>
        public string Result {
            get {
                this.RaiseExceptionIfNecessary();
                return ((string)(this.results[0]));
            }
        }
    }

    /// <remarks/>
    [System.CodeDom.Compiler.GeneratedCodeAttribute("System.Web.Services", "2.0.50727.3053")]
    [System.Diagnostics.DebuggerStepThroughAttribute()]
    [System.ComponentModel.DesignerCategoryAttribute("code")]
    public class UploadExceptionXmlCompletedEventArgs : System.ComponentModel.AsyncCompletedEventArgs {
        
        private object[] results;
        
        internal UploadExceptionXmlCompletedEventArgs(object[] results, System.Exception exception, bool cancelled, object userState) : 
                base(exception, cancelled, userState) {
            this.results = results;
        }
        
        /// <remarks/>
        public string Result {
            get {
                this.RaiseExceptionIfNecessary();
                return ((string)(this.results[0]));
            }
        }
    }
    
    /// <remarks/>
    [System.CodeDom.Compiler.GeneratedCodeAttribute("System.Web.Services", "2.0.50727.3053")]
    public delegate void DownloadBinCompletedEventHandler(object sender, DownloadBinCompletedEventArgs e);
    
    /// <remarks/>
    [System.CodeDom.Compiler.GeneratedCodeAttribute("System.Web.Services", "2.0.50727.3053")]
    public delegate void DownloadConfigCompletedEventHandler(object sender, DownloadConfigCompletedEventArgs e);
    
    /// <remarks/>
    [System.CodeDom.Compiler.GeneratedCodeAttribute("System.Web.Services", "2.0.50727.3053")]
    public delegate void UploadXmlDocCompletedEventHandler(object sender, UploadXmlDocCompletedEventArgs e);
    
    /// <remarks/>
    [System.CodeDom.Compiler.GeneratedCodeAttribute("System.Web.Services", "2.0.50727.3053")]
    public delegate void UploadFullExceptionDocCompletedEventHandler(object sender, UploadFullExceptionDocCompletedEventArgs e);
    
    /// <remarks/>
    [System.CodeDom.Compiler.GeneratedCodeAttribute("System.Web.Services", "2.0.50727.3053")]
    public delegate void UploadExceptionXmlCompletedEventHandler(object sender, UploadExceptionXmlCompletedEventArgs e);
}
