namespace ZenlaLix.ConnectWin.GUI.ConnectServiceReference {
    
    
    [System.Diagnostics.DebuggerStepThroughAttribute()]
    [System.ServiceModel.MessageContractAttribute(IsWrapped=true, WrapperName="UploadResponse", WrapperNamespace="http://ZenlaLix.WebService")]
    public partial class UploadResponse {
        
        [System.ServiceModel.MessageBodyMemberAttribute(Namespace="http://ZenlaLix.WebService", Order=0)]
        public bool UploadResult;
        
        [System.ServiceModel.MessageBodyMemberAttribute(Namespace="http://ZenlaLix.WebService", Order=1)]
        public string viewDataUrl;
        
        public UploadResponse() {
        }
        
        public UploadResponse(bool UploadResult, string viewDataUrl) {
            this.UploadResult = UploadResult;
            this.viewDataUrl = viewDataUrl;
        }
    }

    [System.Diagnostics.DebuggerStepThroughAttribute()]
    [System.ServiceModel.MessageContractAttribute(IsWrapped=true, WrapperName="Upload", WrapperNamespace="http://ZenlaLix.WebService")]
    public partial class UploadRequest {
        
        [System.ServiceModel.MessageBodyMemberAttribute(Namespace="http://ZenlaLix.WebService", Order=0)]
        public byte[] zipStream;
        
        [System.ServiceModel.MessageBodyMemberAttribute(Namespace="http://ZenlaLix.WebService", Order=1)]
        public string emailAddress;
        
        [System.ServiceModel.MessageBodyMemberAttribute(Namespace="http://ZenlaLix.WebService", Order=2)]
        public string patDevice;
        
        public UploadRequest() {
        }
        
        public UploadRequest(byte[] zipStream, string emailAddress, string patDevice) {
            this.zipStream = zipStream;
            this.emailAddress = emailAddress;
            this.patDevice = patDevice;
        }
    }

    [System.Diagnostics.DebuggerStepThroughAttribute()]
    [System.CodeDom.Compiler.GeneratedCodeAttribute("System.ServiceModel", "4.0.0.0")]
    public partial class ConnectClient : System.ServiceModel.ClientBase<ZenlaLix.ConnectWin.GUI.ConnectServiceReference.IConnect>, ZenlaLix.ConnectWin.GUI.ConnectServiceReference.IConnect {

        public ConnectClient() {
        }

        public ConnectClient(string endpointConfigurationName) :
                base(endpointConfigurationName) {
        }

        public ConnectClient(string endpointConfigurationName, string remoteAddress) :
                base(endpointConfigurationName, remoteAddress) {
        }

        public ConnectClient(string endpointConfigurationName, System.ServiceModel.EndpointAddress remoteAddress) :
                base(endpointConfigurationName, remoteAddress) {
        }

        public ConnectClient(System.ServiceModel.Channels.Binding binding, System.ServiceModel.EndpointAddress remoteAddress) :
                base(binding, remoteAddress) {
        }

        [System.ComponentModel.EditorBrowsableAttribute(System.ComponentModel.EditorBrowsableState.Advanced)]
        ZenlaLix.ConnectWin.GUI.ConnectServiceReference.UploadResponse ZenlaLix.ConnectWin.GUI.ConnectServiceReference.IConnect.Upload(ZenlaLix.ConnectWin.GUI.ConnectServiceReference.UploadRequest request) {
            return base.Channel.Upload(request);
        }
        
        public bool Upload(byte[] zipStream, string emailAddress, string patDevice, out string viewDataUrl) {
            ZenlaLix.ConnectWin.GUI.ConnectServiceReference.UploadRequest inValue = new ZenlaLix.ConnectWin.GUI.ConnectServiceReference.UploadRequest();
            inValue.zipStream = zipStream;
            inValue.emailAddress = emailAddress;
            inValue.patDevice = patDevice;
            ZenlaLix.ConnectWin.GUI.ConnectServiceReference.UploadResponse retVal = ((ZenlaLix.ConnectWin.GUI.ConnectServiceReference.IConnect)(this)).Upload(inValue);
            viewDataUrl = retVal.viewDataUrl;
            return retVal.UploadResult;
        }
        
        public System.Threading.Tasks.Task<ZenlaLix.ConnectWin.GUI.ConnectServiceReference.UploadResponse> UploadAsync(ZenlaLix.ConnectWin.GUI.ConnectServiceReference.UploadRequest request) {
            return base.Channel.UploadAsync(request);
        }

        public bool UploadReport(byte[][] zipStreams, string[] streamNames, byte[][] zipLogs, string[] logNames, string logonId) {
            return base.Channel.UploadReport(zipStreams, streamNames, zipLogs, logNames, logonId);
        }

        public System.Threading.Tasks.Task<bool> UploadReportAsync(byte[][] zipStreams, string[] streamNames, byte[][] zipLogs, string[] logNames, string logonId) {
            return base.Channel.UploadReportAsync(zipStreams, streamNames, zipLogs, logNames, logonId);
        }

        public bool TestConnection(string emailAddress) {
            return base.Channel.TestConnection(emailAddress);
        }

        public System.Threading.Tasks.Task<bool> TestConnectionAsync(string emailAddress) {
            return base.Channel.TestConnectionAsync(emailAddress);
        }
    }
}
