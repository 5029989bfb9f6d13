namespace LicensingHelperNew.LicenserService
{
    [System.Web.Services.WebServiceBindingAttribute(Name="LicenseServiceSoap", Namespace="http://solvatra.com/LicensingService/")]
    [System.ComponentModel.DesignerCategoryAttribute("code")]
    [System.Diagnostics.DebuggerStepThroughAttribute()]
    [System.CodeDom.Compiler.GeneratedCodeAttribute("System.Web.Services", "4.0.30319.1")]
    public partial class LicenseService : System.Web.Services.Protocols.SoapHttpClientProtocol
    {
        
        private System.Threading.SendOrPostCallback GetLicensesOperationCompleted;
        
        private System.Threading.SendOrPostCallback CreateLicenseOperationCompleted;
        
        private System.Threading.SendOrPostCallback UpdateLicenseOperationCompleted;
        
        private System.Threading.SendOrPostCallback DeleteLicenseOperationCompleted;
        
        private System.Threading.SendOrPostCallback GetLicenseByActivationIdentityOperationCompleted;
        
        private System.Threading.SendOrPostCallback IsTrialActiveOperationCompleted;
        
        private System.Threading.SendOrPostCallback CreateLicenseKeyOperationCompleted;
        
        private bool useDefaultCredentialsSetExplicitly;
        
 
        [System.Runtime.CompilerServices.MethodImpl(System.Runtime.CompilerServices.MethodImplOptions.NoInlining)]
        protected override System.Net.WebRequest GetWebRequest(System.Uri uri) {
            System.Net.WebRequest request = base.GetWebRequest(uri);
            ((System.Net.HttpWebRequest)request).ServicePoint.Expect100Continue = false;
            return request;
        }
        
        [System.Runtime.CompilerServices.MethodImpl(System.Runtime.CompilerServices.MethodImplOptions.NoInlining)]
        public LicenseService() {
            LicensingHelperNew.Xk06h1bUUBn38rh1uK.Yc4pDp7iqpv9erGuVS.VIXrEXmzjxwJm();
            this.Url = global::LicensingHelperNew.Properties.Settings.Default.LicensingHelperNew_LicenserService_LicenseService;
            if ((this.IsLocalFileSystemWebService(this.Url) == true)) {
                this.UseDefaultCredentials = true;
                this.useDefaultCredentialsSetExplicitly = false;
            }
            else {
                this.useDefaultCredentialsSetExplicitly = true;
            }
        }
        
 
        public new string Url {
            [System.Runtime.CompilerServices.MethodImpl(System.Runtime.CompilerServices.MethodImplOptions.NoInlining)]
            get {
                return base.Url;
            }
            [System.Runtime.CompilerServices.MethodImpl(System.Runtime.CompilerServices.MethodImplOptions.NoInlining)]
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
            [System.Runtime.CompilerServices.MethodImpl(System.Runtime.CompilerServices.MethodImplOptions.NoInlining)]
            get {
                return base.UseDefaultCredentials;
            }
            [System.Runtime.CompilerServices.MethodImpl(System.Runtime.CompilerServices.MethodImplOptions.NoInlining)]
            set {
                base.UseDefaultCredentials = value;
                this.useDefaultCredentialsSetExplicitly = true;
            }
        }
        
        [method: System.Runtime.CompilerServices.MethodImpl(System.Runtime.CompilerServices.MethodImplOptions.NoInlining)]
        public event GetLicensesCompletedEventHandler GetLicensesCompleted;
        
        [method: System.Runtime.CompilerServices.MethodImpl(System.Runtime.CompilerServices.MethodImplOptions.NoInlining)]
        public event CreateLicenseCompletedEventHandler CreateLicenseCompleted;
        
        [method: System.Runtime.CompilerServices.MethodImpl(System.Runtime.CompilerServices.MethodImplOptions.NoInlining)]
        public event UpdateLicenseCompletedEventHandler UpdateLicenseCompleted;
        
        [method: System.Runtime.CompilerServices.MethodImpl(System.Runtime.CompilerServices.MethodImplOptions.NoInlining)]
        public event DeleteLicenseCompletedEventHandler DeleteLicenseCompleted;
        
        [method: System.Runtime.CompilerServices.MethodImpl(System.Runtime.CompilerServices.MethodImplOptions.NoInlining)]
        public event GetLicenseByActivationIdentityCompletedEventHandler GetLicenseByActivationIdentityCompleted;
        
        [method: System.Runtime.CompilerServices.MethodImpl(System.Runtime.CompilerServices.MethodImplOptions.NoInlining)]
        public event IsTrialActiveCompletedEventHandler IsTrialActiveCompleted;
        
        [method: System.Runtime.CompilerServices.MethodImpl(System.Runtime.CompilerServices.MethodImplOptions.NoInlining)]
        public event CreateLicenseKeyCompletedEventHandler CreateLicenseKeyCompleted;
        
        [System.Runtime.CompilerServices.MethodImpl(System.Runtime.CompilerServices.MethodImplOptions.NoInlining)]
        [System.Web.Services.Protocols.SoapDocumentMethodAttribute("http://solvatra.com/LicensingService/GetLicenses", RequestNamespace="http://solvatra.com/LicensingService/", ResponseNamespace="http://solvatra.com/LicensingService/", Use=System.Web.Services.Description.SoapBindingUse.Literal, ParameterStyle=System.Web.Services.Protocols.SoapParameterStyle.Wrapped)]
        public SolvaTraLicense[] GetLicenses(LicensingCredentials credentials) {
            object[] results = this.Invoke(LicensingHelperNew.OfB7mJGYlaYKs5hlBv.xpF6HTgMMbeKmtS27y.yxbYlP34G(0), new object[] {
                        credentials});
            return ((SolvaTraLicense[])(results[0]));
        }
        
        [System.Runtime.CompilerServices.MethodImpl(System.Runtime.CompilerServices.MethodImplOptions.NoInlining)]
        public void GetLicensesAsync(LicensingCredentials credentials) {
            this.GetLicensesAsync(credentials, null);
        }
        
        [System.Runtime.CompilerServices.MethodImpl(System.Runtime.CompilerServices.MethodImplOptions.NoInlining)]
        public void GetLicensesAsync(LicensingCredentials credentials, object userState) {
            if ((this.GetLicensesOperationCompleted == null)) {
                this.GetLicensesOperationCompleted = new System.Threading.SendOrPostCallback(this.OnGetLicensesOperationCompleted);
            }
            this.InvokeAsync(LicensingHelperNew.OfB7mJGYlaYKs5hlBv.xpF6HTgMMbeKmtS27y.yxbYlP34G(26), new object[] {
                        credentials}, this.GetLicensesOperationCompleted, userState);
        }
        
        [System.Runtime.CompilerServices.MethodImpl(System.Runtime.CompilerServices.MethodImplOptions.NoInlining)]
        private void OnGetLicensesOperationCompleted(object arg) {
            if ((this.GetLicensesCompleted != null)) {
                System.Web.Services.Protocols.InvokeCompletedEventArgs invokeArgs = ((System.Web.Services.Protocols.InvokeCompletedEventArgs)(arg));
                this.GetLicensesCompleted(this, new GetLicensesCompletedEventArgs(invokeArgs.Results, invokeArgs.Error, invokeArgs.Cancelled, invokeArgs.UserState));
            }
        }
        
        [System.Runtime.CompilerServices.MethodImpl(System.Runtime.CompilerServices.MethodImplOptions.NoInlining)]
        [System.Web.Services.Protocols.SoapDocumentMethodAttribute("http://solvatra.com/LicensingService/CreateLicense", RequestNamespace="http://solvatra.com/LicensingService/", ResponseNamespace="http://solvatra.com/LicensingService/", Use=System.Web.Services.Description.SoapBindingUse.Literal, ParameterStyle=System.Web.Services.Protocols.SoapParameterStyle.Wrapped)]
        public int CreateLicense(SolvaTraLicense license, LicensingCredentials credentials) {
            object[] results = this.Invoke(LicensingHelperNew.OfB7mJGYlaYKs5hlBv.xpF6HTgMMbeKmtS27y.yxbYlP34G(52), new object[] {
                        license,
                        credentials});
            return ((int)(results[0]));
        }
        
        [System.Runtime.CompilerServices.MethodImpl(System.Runtime.CompilerServices.MethodImplOptions.NoInlining)]
        public void CreateLicenseAsync(SolvaTraLicense license, LicensingCredentials credentials) {
            this.CreateLicenseAsync(license, credentials, null);
        }
        
        [System.Runtime.CompilerServices.MethodImpl(System.Runtime.CompilerServices.MethodImplOptions.NoInlining)]
        public void CreateLicenseAsync(SolvaTraLicense license, LicensingCredentials credentials, object userState) {
            if ((this.CreateLicenseOperationCompleted == null)) {
                this.CreateLicenseOperationCompleted = new System.Threading.SendOrPostCallback(this.OnCreateLicenseOperationCompleted);
            }
            this.InvokeAsync(LicensingHelperNew.OfB7mJGYlaYKs5hlBv.xpF6HTgMMbeKmtS27y.yxbYlP34G(82), new object[] {
                        license,
                        credentials}, this.CreateLicenseOperationCompleted, userState);
        }
        
        [System.Runtime.CompilerServices.MethodImpl(System.Runtime.CompilerServices.MethodImplOptions.NoInlining)]
        private void OnCreateLicenseOperationCompleted(object arg) {
            if ((this.CreateLicenseCompleted != null)) {
                System.Web.Services.Protocols.InvokeCompletedEventArgs invokeArgs = ((System.Web.Services.Protocols.InvokeCompletedEventArgs)(arg));
                this.CreateLicenseCompleted(this, new CreateLicenseCompletedEventArgs(invokeArgs.Results, invokeArgs.Error, invokeArgs.Cancelled, invokeArgs.UserState));
            }
        }
        
        [System.Runtime.CompilerServices.MethodImpl(System.Runtime.CompilerServices.MethodImplOptions.NoInlining)]
        [System.Web.Services.Protocols.SoapDocumentMethodAttribute("http://solvatra.com/LicensingService/UpdateLicense", RequestNamespace="http://solvatra.com/LicensingService/", ResponseNamespace="http://solvatra.com/LicensingService/", Use=System.Web.Services.Description.SoapBindingUse.Literal, ParameterStyle=System.Web.Services.Protocols.SoapParameterStyle.Wrapped)]
        public void UpdateLicense(SolvaTraLicense license, LicensingCredentials credentials) {
            this.Invoke(LicensingHelperNew.OfB7mJGYlaYKs5hlBv.xpF6HTgMMbeKmtS27y.yxbYlP34G(112), new object[] {
                        license,
                        credentials});
        }
        
        [System.Runtime.CompilerServices.MethodImpl(System.Runtime.CompilerServices.MethodImplOptions.NoInlining)]
        public void UpdateLicenseAsync(SolvaTraLicense license, LicensingCredentials credentials) {
            this.UpdateLicenseAsync(license, credentials, null);
        }
        
        [System.Runtime.CompilerServices.MethodImpl(System.Runtime.CompilerServices.MethodImplOptions.NoInlining)]
        public void UpdateLicenseAsync(SolvaTraLicense license, LicensingCredentials credentials, object userState) {
            if ((this.UpdateLicenseOperationCompleted == null)) {
                this.UpdateLicenseOperationCompleted = new System.Threading.SendOrPostCallback(this.OnUpdateLicenseOperationCompleted);
            }
            this.InvokeAsync(LicensingHelperNew.OfB7mJGYlaYKs5hlBv.xpF6HTgMMbeKmtS27y.yxbYlP34G(142), new object[] {
                        license,
                        credentials}, this.UpdateLicenseOperationCompleted, userState);
        }
        
        [System.Runtime.CompilerServices.MethodImpl(System.Runtime.CompilerServices.MethodImplOptions.NoInlining)]
        private void OnUpdateLicenseOperationCompleted(object arg) {
            if ((this.UpdateLicenseCompleted != null)) {
                System.Web.Services.Protocols.InvokeCompletedEventArgs invokeArgs = ((System.Web.Services.Protocols.InvokeCompletedEventArgs)(arg));
                this.UpdateLicenseCompleted(this, new System.ComponentModel.AsyncCompletedEventArgs(invokeArgs.Error, invokeArgs.Cancelled, invokeArgs.UserState));
            }
        }
        
        [System.Runtime.CompilerServices.MethodImpl(System.Runtime.CompilerServices.MethodImplOptions.NoInlining)]
        [System.Web.Services.Protocols.SoapDocumentMethodAttribute("http://solvatra.com/LicensingService/DeleteLicense", RequestNamespace="http://solvatra.com/LicensingService/", ResponseNamespace="http://solvatra.com/LicensingService/", Use=System.Web.Services.Description.SoapBindingUse.Literal, ParameterStyle=System.Web.Services.Protocols.SoapParameterStyle.Wrapped)]
        public void DeleteLicense(int licenseId, LicensingCredentials credentials) {
            this.Invoke(LicensingHelperNew.OfB7mJGYlaYKs5hlBv.xpF6HTgMMbeKmtS27y.yxbYlP34G(172), new object[] {
                        licenseId,
                        credentials});
        }
        
        [System.Runtime.CompilerServices.MethodImpl(System.Runtime.CompilerServices.MethodImplOptions.NoInlining)]
        public void DeleteLicenseAsync(int licenseId, LicensingCredentials credentials) {
            this.DeleteLicenseAsync(licenseId, credentials, null);
        }
        
        [System.Runtime.CompilerServices.MethodImpl(System.Runtime.CompilerServices.MethodImplOptions.NoInlining)]
        public void DeleteLicenseAsync(int licenseId, LicensingCredentials credentials, object userState) {
            if ((this.DeleteLicenseOperationCompleted == null)) {
                this.DeleteLicenseOperationCompleted = new System.Threading.SendOrPostCallback(this.OnDeleteLicenseOperationCompleted);
            }
            this.InvokeAsync(LicensingHelperNew.OfB7mJGYlaYKs5hlBv.xpF6HTgMMbeKmtS27y.yxbYlP34G(202), new object[] {
                        licenseId,
                        credentials}, this.DeleteLicenseOperationCompleted, userState);
        }
        
        [System.Runtime.CompilerServices.MethodImpl(System.Runtime.CompilerServices.MethodImplOptions.NoInlining)]
        private void OnDeleteLicenseOperationCompleted(object arg) {
            if ((this.DeleteLicenseCompleted != null)) {
                System.Web.Services.Protocols.InvokeCompletedEventArgs invokeArgs = ((System.Web.Services.Protocols.InvokeCompletedEventArgs)(arg));
                this.DeleteLicenseCompleted(this, new System.ComponentModel.AsyncCompletedEventArgs(invokeArgs.Error, invokeArgs.Cancelled, invokeArgs.UserState));
            }
        }
        
        [System.Runtime.CompilerServices.MethodImpl(System.Runtime.CompilerServices.MethodImplOptions.NoInlining)]
        [System.Web.Services.Protocols.SoapDocumentMethodAttribute("http://solvatra.com/LicensingService/GetLicenseByActivationIdentity", RequestNamespace="http://solvatra.com/LicensingService/", ResponseNamespace="http://solvatra.com/LicensingService/", Use=System.Web.Services.Description.SoapBindingUse.Literal, ParameterStyle=System.Web.Services.Protocols.SoapParameterStyle.Wrapped)]
        public SolvaTraLicense GetLicenseByActivationIdentity(string activationIdentity, LicensingCredentials credentials) {
            object[] results = this.Invoke(LicensingHelperNew.OfB7mJGYlaYKs5hlBv.xpF6HTgMMbeKmtS27y.yxbYlP34G(232), new object[] {
                        activationIdentity,
                        credentials});
            return ((SolvaTraLicense)(results[0]));
        }
        
        [System.Runtime.CompilerServices.MethodImpl(System.Runtime.CompilerServices.MethodImplOptions.NoInlining)]
        public void GetLicenseByActivationIdentityAsync(string activationIdentity, LicensingCredentials credentials) {
            this.GetLicenseByActivationIdentityAsync(activationIdentity, credentials, null);
        }
        
        [System.Runtime.CompilerServices.MethodImpl(System.Runtime.CompilerServices.MethodImplOptions.NoInlining)]
        public void GetLicenseByActivationIdentityAsync(string activationIdentity, LicensingCredentials credentials, object userState) {
            if ((this.GetLicenseByActivationIdentityOperationCompleted == null)) {
                this.GetLicenseByActivationIdentityOperationCompleted = new System.Threading.SendOrPostCallback(this.OnGetLicenseByActivationIdentityOperationCompleted);
            }
            this.InvokeAsync(LicensingHelperNew.OfB7mJGYlaYKs5hlBv.xpF6HTgMMbeKmtS27y.yxbYlP34G(296), new object[] {
                        activationIdentity,
                        credentials}, this.GetLicenseByActivationIdentityOperationCompleted, userState);
        }
        
        [System.Runtime.CompilerServices.MethodImpl(System.Runtime.CompilerServices.MethodImplOptions.NoInlining)]
        private void OnGetLicenseByActivationIdentityOperationCompleted(object arg) {
            if ((this.GetLicenseByActivationIdentityCompleted != null)) {
                System.Web.Services.Protocols.InvokeCompletedEventArgs invokeArgs = ((System.Web.Services.Protocols.InvokeCompletedEventArgs)(arg));
                this.GetLicenseByActivationIdentityCompleted(this, new GetLicenseByActivationIdentityCompletedEventArgs(invokeArgs.Results, invokeArgs.Error, invokeArgs.Cancelled, invokeArgs.UserState));
            }
        }
        
        [System.Runtime.CompilerServices.MethodImpl(System.Runtime.CompilerServices.MethodImplOptions.NoInlining)]
        [System.Web.Services.Protocols.SoapDocumentMethodAttribute("http://solvatra.com/LicensingService/IsTrialActive", RequestNamespace="http://solvatra.com/LicensingService/", ResponseNamespace="http://solvatra.com/LicensingService/", Use=System.Web.Services.Description.SoapBindingUse.Literal, ParameterStyle=System.Web.Services.Protocols.SoapParameterStyle.Wrapped)]
        public bool IsTrialActive(string activationIdentity, LicensingCredentials credentials) {
            object[] results = this.Invoke(LicensingHelperNew.OfB7mJGYlaYKs5hlBv.xpF6HTgMMbeKmtS27y.yxbYlP34G(360), new object[] {
                        activationIdentity,
                        credentials});
            return ((bool)(results[0]));
        }
        
        [System.Runtime.CompilerServices.MethodImpl(System.Runtime.CompilerServices.MethodImplOptions.NoInlining)]
        public void IsTrialActiveAsync(string activationIdentity, LicensingCredentials credentials) {
            this.IsTrialActiveAsync(activationIdentity, credentials, null);
        }
        
        [System.Runtime.CompilerServices.MethodImpl(System.Runtime.CompilerServices.MethodImplOptions.NoInlining)]
        public void IsTrialActiveAsync(string activationIdentity, LicensingCredentials credentials, object userState) {
            if ((this.IsTrialActiveOperationCompleted == null)) {
                this.IsTrialActiveOperationCompleted = new System.Threading.SendOrPostCallback(this.OnIsTrialActiveOperationCompleted);
            }
            this.InvokeAsync(LicensingHelperNew.OfB7mJGYlaYKs5hlBv.xpF6HTgMMbeKmtS27y.yxbYlP34G(390), new object[] {
                        activationIdentity,
                        credentials}, this.IsTrialActiveOperationCompleted, userState);
        }
        
        [System.Runtime.CompilerServices.MethodImpl(System.Runtime.CompilerServices.MethodImplOptions.NoInlining)]
        private void OnIsTrialActiveOperationCompleted(object arg) {
            if ((this.IsTrialActiveCompleted != null)) {
                System.Web.Services.Protocols.InvokeCompletedEventArgs invokeArgs = ((System.Web.Services.Protocols.InvokeCompletedEventArgs)(arg));
                this.IsTrialActiveCompleted(this, new IsTrialActiveCompletedEventArgs(invokeArgs.Results, invokeArgs.Error, invokeArgs.Cancelled, invokeArgs.UserState));
            }
        }
        
        [System.Runtime.CompilerServices.MethodImpl(System.Runtime.CompilerServices.MethodImplOptions.NoInlining)]
        [System.Web.Services.Protocols.SoapDocumentMethodAttribute("http://solvatra.com/LicensingService/CreateLicenseKey", RequestNamespace="http://solvatra.com/LicensingService/", ResponseNamespace="http://solvatra.com/LicensingService/", Use=System.Web.Services.Description.SoapBindingUse.Literal, ParameterStyle=System.Web.Services.Protocols.SoapParameterStyle.Wrapped)]
        public LicenseKey CreateLicenseKey(string activationIdentity, bool trial, int providerId, LicensingCredentials credentials) {
            object[] results = this.Invoke(LicensingHelperNew.OfB7mJGYlaYKs5hlBv.xpF6HTgMMbeKmtS27y.yxbYlP34G(420), new object[] {
                        activationIdentity,
                        trial,
                        providerId,
                        credentials});
            return ((LicenseKey)(results[0]));
        }
        
        [System.Runtime.CompilerServices.MethodImpl(System.Runtime.CompilerServices.MethodImplOptions.NoInlining)]
        public void CreateLicenseKeyAsync(string activationIdentity, bool trial, int providerId, LicensingCredentials credentials) {
            this.CreateLicenseKeyAsync(activationIdentity, trial, providerId, credentials, null);
        }
        
        [System.Runtime.CompilerServices.MethodImpl(System.Runtime.CompilerServices.MethodImplOptions.NoInlining)]
        public void CreateLicenseKeyAsync(string activationIdentity, bool trial, int providerId, LicensingCredentials credentials, object userState) {
            if ((this.CreateLicenseKeyOperationCompleted == null)) {
                this.CreateLicenseKeyOperationCompleted = new System.Threading.SendOrPostCallback(this.OnCreateLicenseKeyOperationCompleted);
            }
            this.InvokeAsync(LicensingHelperNew.OfB7mJGYlaYKs5hlBv.xpF6HTgMMbeKmtS27y.yxbYlP34G(456), new object[] {
                        activationIdentity,
                        trial,
                        providerId,
                        credentials}, this.CreateLicenseKeyOperationCompleted, userState);
        }
        
        [System.Runtime.CompilerServices.MethodImpl(System.Runtime.CompilerServices.MethodImplOptions.NoInlining)]
        private void OnCreateLicenseKeyOperationCompleted(object arg) {
            if ((this.CreateLicenseKeyCompleted != null)) {
                System.Web.Services.Protocols.InvokeCompletedEventArgs invokeArgs = ((System.Web.Services.Protocols.InvokeCompletedEventArgs)(arg));
                this.CreateLicenseKeyCompleted(this, new CreateLicenseKeyCompletedEventArgs(invokeArgs.Results, invokeArgs.Error, invokeArgs.Cancelled, invokeArgs.UserState));
            }
        }
        
        [System.Runtime.CompilerServices.MethodImpl(System.Runtime.CompilerServices.MethodImplOptions.NoInlining)]
        public new void CancelAsync(object userState) {
            base.CancelAsync(userState);
        }
        
        [System.Runtime.CompilerServices.MethodImpl(System.Runtime.CompilerServices.MethodImplOptions.NoInlining)]
        private bool IsLocalFileSystemWebService(string url) {
            if (((url == null) 
                        || (url == string.Empty))) {
                return false;
            }
            System.Uri wsUri = new System.Uri(url);
            if (((wsUri.Port >= 1024) 
                        && (string.Compare(wsUri.Host, LicensingHelperNew.OfB7mJGYlaYKs5hlBv.xpF6HTgMMbeKmtS27y.yxbYlP34G(492), System.StringComparison.OrdinalIgnoreCase) == 0))) {
                return true;
            }
            return false;
        }
    }
}
