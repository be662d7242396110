namespace ZenlaLix.ConnectWin.GUI.ConnectServiceReference {
    
    
    [System.CodeDom.Compiler.GeneratedCodeAttribute("System.Xml", "4.9.3761.0")]
    [System.SerializableAttribute()]
    [System.Xml.Serialization.XmlTypeAttribute(TypeName="UploadRequest", Namespace="http://schemas.datacontract.org/2004/07/ZenlaLix.Dal.Models")]
    public partial class UploadRequest : object, System.ComponentModel.INotifyPropertyChanged {
        
        private string CustomerField;
        
        private string DataPathField;
        
        private string LogonIdField;

        private string GuidField;

        private ZenlaLix.Dal.Models.NewUploadModel NewUploadField;
        
        private string PasswordField;
        
        private string ReportsField;
        
        private string SoftwareIDField;
        
        private string ToolVersionField;
        
        private string UserNameField;
        
        private string XmlFileField;

        private bool SynchronizePatGuardRefDataSetField;
        
        [System.Xml.Serialization.XmlElementAttribute(Form=System.Xml.Schema.XmlSchemaForm.Qualified, Order=0)]
        public string Customer {
            get {
                return this.CustomerField;
            }
            set {
                if ((object.ReferenceEquals(this.CustomerField, value) != true)) {
                    this.CustomerField = value;
                    this.RaisePropertyChanged("Customer");
                }
            }
        }
        
        [System.Xml.Serialization.XmlElementAttribute(Form=System.Xml.Schema.XmlSchemaForm.Qualified, Order=1)]
        public string DataPath {
            get {
                return this.DataPathField;
            }
            set {
                if ((object.ReferenceEquals(this.DataPathField, value) != true)) {
                    this.DataPathField = value;
                    this.RaisePropertyChanged("DataPath");
                }
            }
        }
        
        [System.Xml.Serialization.XmlElementAttribute(Form=System.Xml.Schema.XmlSchemaForm.Qualified, Order=2)]
        public string LogonId {
            get {
                return this.LogonIdField;
            }
            set {
                if ((object.ReferenceEquals(this.LogonIdField, value) != true)) {
                    this.LogonIdField = value;
                    this.RaisePropertyChanged("LogonId");
                }
            }
        }

        [System.Xml.Serialization.XmlElementAttribute(Form = System.Xml.Schema.XmlSchemaForm.Qualified, Order = 3)]
        public string Guid
        {
            get
            {
                return this.GuidField;
            }
            set
            {
                if (object.ReferenceEquals(this.GuidField, value) != true)
                {
                    this.GuidField = value;
                    this.RaisePropertyChanged("Guid");
                }
            }
        }

        [System.Xml.Serialization.XmlElementAttribute(Form = System.Xml.Schema.XmlSchemaForm.Qualified, Order = 4)]
        public ZenlaLix.Dal.Models.NewUploadModel NewUpload
        {
            get
            {
                return this.NewUploadField;
            }
            set
            {
                if ((object.ReferenceEquals(this.NewUploadField, value) != true))
                {
                    this.NewUploadField = value;
                    this.RaisePropertyChanged("NewUpload");
                }
            }
        }

        [System.Xml.Serialization.XmlElementAttribute(Form=System.Xml.Schema.XmlSchemaForm.Qualified, Order=5)]
        public string Password {
            get {
                return this.PasswordField;
            }
            set {
                if ((object.ReferenceEquals(this.PasswordField, value) != true)) {
                    this.PasswordField = value;
                    this.RaisePropertyChanged("Password");
                }
            }
        }
        
        [System.Xml.Serialization.XmlElementAttribute(Form=System.Xml.Schema.XmlSchemaForm.Qualified, Order=6)]
        public string Reports {
            get {
                return this.ReportsField;
            }
            set {
                if ((object.ReferenceEquals(this.ReportsField, value) != true)) {
                    this.ReportsField = value;
                    this.RaisePropertyChanged("Reports");
                }
            }
        }
        
        [System.Xml.Serialization.XmlElementAttribute(Form=System.Xml.Schema.XmlSchemaForm.Qualified, Order=7)]
        public string SoftwareID {
            get {
                return this.SoftwareIDField;
            }
            set {
                if ((object.ReferenceEquals(this.SoftwareIDField, value) != true)) {
                    this.SoftwareIDField = value;
                    this.RaisePropertyChanged("SoftwareID");
                }
            }
        }
        
        [System.Xml.Serialization.XmlElementAttribute(Form=System.Xml.Schema.XmlSchemaForm.Qualified, Order=8)]
        public string ToolVersion {
            get {
                return this.ToolVersionField;
            }
            set {
                if ((object.ReferenceEquals(this.ToolVersionField, value) != true)) {
                    this.ToolVersionField = value;
                    this.RaisePropertyChanged("ToolVersion");
                }
            }
        }
        
        [System.Xml.Serialization.XmlElementAttribute(Form=System.Xml.Schema.XmlSchemaForm.Qualified, Order=9)]
        public string UserName {
            get {
                return this.UserNameField;
            }
            set {
                if ((object.ReferenceEquals(this.UserNameField, value) != true)) {
                    this.UserNameField = value;
                    this.RaisePropertyChanged("UserName");
                }
            }
        }
        
        [System.Xml.Serialization.XmlElementAttribute(Form=System.Xml.Schema.XmlSchemaForm.Qualified, Order=10)]
        public string XmlFile {
            get {
                return this.XmlFileField;
            }
            set {
                if ((object.ReferenceEquals(this.XmlFileField, value) != true)) {
                    this.XmlFileField = value;
                    this.RaisePropertyChanged("XmlFile");
                }
            }
        }
        
        [System.Xml.Serialization.XmlElementAttribute(Form=System.Xml.Schema.XmlSchemaForm.Qualified, Order=11)]
        public bool SynchronizePatGuardRefDataSet {
            get {
                return this.SynchronizePatGuardRefDataSetField;
            }
            set {
                if ((this.SynchronizePatGuardRefDataSetField.Equals(value) != true)) {
                    this.SynchronizePatGuardRefDataSetField = value;
                    this.RaisePropertyChanged("SynchronizePatGuardRefDataSet");
                }
            }
        }

        public event System.ComponentModel.PropertyChangedEventHandler PropertyChanged;
        
        protected void RaisePropertyChanged(string propertyName) {
            System.ComponentModel.PropertyChangedEventHandler propertyChanged = this.PropertyChanged;
            if ((propertyChanged != null)) {
                propertyChanged(this, new System.ComponentModel.PropertyChangedEventArgs(propertyName));
            }
        }
    }
    
    [System.CodeDom.Compiler.GeneratedCodeAttribute("System.Xml", "4.9.3761.0")]
    [System.SerializableAttribute()]
    [System.Xml.Serialization.XmlTypeAttribute(TypeName="UploadResponse", Namespace="http://schemas.datacontract.org/2004/07/ZenlaLix.Dal.Models")]
    public partial class UploadResponse : object, System.ComponentModel.INotifyPropertyChanged {
        
        private byte[] OutPATGuardBackupUpdateField;

        private string SyncTimestampField;

        private string ResultField;
        
        [System.Xml.Serialization.XmlElementAttribute(DataType="base64Binary", Form=System.Xml.Schema.XmlSchemaForm.Qualified, Order=0)]
        public byte[] OutPATGuardBackupUpdate {
            get {
                return this.OutPATGuardBackupUpdateField;
            }
            set {
                if ((object.ReferenceEquals(this.OutPATGuardBackupUpdateField, value) != true)) {
                    this.OutPATGuardBackupUpdateField = value;
                    this.RaisePropertyChanged("OutPATGuardBackupUpdate");
                }
            }
        }

        [System.Xml.Serialization.XmlElementAttribute(Form=System.Xml.Schema.XmlSchemaForm.Qualified, Order=1)]
        public string SyncTimestamp {
            get {
                return this.SyncTimestampField;
            }
            set {
                if ((object.ReferenceEquals(this.SyncTimestampField, value) != true)) {
                    this.SyncTimestampField = value;
                    this.RaisePropertyChanged("SyncTimestamp");
                }
            }
        }

        [System.Xml.Serialization.XmlElementAttribute(Form=System.Xml.Schema.XmlSchemaForm.Qualified, Order=2)]
        public string Result {
            get {
                return this.ResultField;
            }
            set {
                if ((object.ReferenceEquals(this.ResultField, value) != true)) {
                    this.ResultField = value;
                    this.RaisePropertyChanged("Result");
                }
            }
        }
        
        public event System.ComponentModel.PropertyChangedEventHandler PropertyChanged;
        
        protected void RaisePropertyChanged(string propertyName) {
            System.ComponentModel.PropertyChangedEventHandler propertyChanged = this.PropertyChanged;
            if ((propertyChanged != null)) {
                propertyChanged(this, new System.ComponentModel.PropertyChangedEventArgs(propertyName));
            }
        }
    }

    [System.CodeDom.Compiler.GeneratedCodeAttribute("System.ServiceModel", "4.0.0.0")]
    [System.ServiceModel.ServiceContractAttribute(Namespace="http://ZenlaLix.WebService", ConfigurationName="ConnectServiceReference.IConnect")]
    public interface IConnect {
        
        [System.ServiceModel.OperationContractAttribute(Action="http://ZenlaLix.WebService/IConnect/Upload", ReplyAction="http://ZenlaLix.WebService/IConnect/UploadResponse")]
        ZenlaLix.ConnectWin.GUI.ConnectServiceReference.UploadResponse Upload(ZenlaLix.ConnectWin.GUI.ConnectServiceReference.UploadRequest request);
        
        [System.ServiceModel.OperationContractAttribute(Action="http://ZenlaLix.WebService/IConnect/Upload", ReplyAction="http://ZenlaLix.WebService/IConnect/UploadResponse")]
        System.Threading.Tasks.Task<ZenlaLix.ConnectWin.GUI.ConnectServiceReference.UploadResponse> UploadAsync(ZenlaLix.ConnectWin.GUI.ConnectServiceReference.UploadRequest request);
        
        [System.ServiceModel.OperationContractAttribute(Action="http://ZenlaLix.WebService/IConnect/UploadReport", ReplyAction="http://ZenlaLix.WebService/IConnect/UploadReportResponse")]
        bool UploadReport(byte[][] zipStreams, string[] streamNames, byte[][] zipLogs, string[] logNames, string logonId);

        [System.ServiceModel.OperationContractAttribute(Action="http://ZenlaLix.WebService/IConnect/UploadReport", ReplyAction="http://ZenlaLix.WebService/IConnect/UploadReportResponse")]
        System.Threading.Tasks.Task<bool> UploadReportAsync(byte[][] zipStreams, string[] streamNames, byte[][] zipLogs, string[] logNames, string logonId);

		[System.ServiceModel.OperationContractAttribute(Action = "http://ZenlaLix.WebService/IConnect/TestConnection", ReplyAction = "http://ZenlaLix.WebService/IConnect/TestConnectionResponse")]
		bool TestConnection(string emailAddress);

		[System.ServiceModel.OperationContractAttribute(Action = "http://ZenlaLix.WebService/IConnect/TestConnection", ReplyAction = "http://ZenlaLix.WebService/IConnect/TestConnectionResponse")]
		System.Threading.Tasks.Task<bool> TestConnectionAsync(string emailAddress);
	}
}
