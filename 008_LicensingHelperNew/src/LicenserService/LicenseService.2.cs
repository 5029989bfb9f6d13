namespace LicensingHelperNew.LicenserService {
    using System.Diagnostics;
    using System.Web.Services;
    using System.ComponentModel;
    using System.Web.Services.Protocols;
    using System;
    using System.Xml.Serialization;
    using LicensingCommon;
    
    
    [System.SerializableAttribute()]
    [System.CodeDom.Compiler.GeneratedCodeAttribute("System.Xml", "4.0.30319.1")]
    [System.Diagnostics.DebuggerStepThroughAttribute()]
    [System.ComponentModel.DesignerCategoryAttribute("code")]
    [System.Xml.Serialization.XmlTypeAttribute(Namespace="http://solvatra.com/LicensingService/")]
    public class LicensingCredentials {
        
        private double timeStampField;
        
        private string tokenField;
        
        private string userNameField;
        
        public double TimeStamp
        {
            get
            {
                return this.timeStampField;
            }
            set
            {
                this.timeStampField = value;
            }
        }
        
        public string Token
        {
            get
            {
                return this.tokenField;
            }
            set
            {
                this.tokenField = value;
            }
        }
        
        public string UserName
        {
            get
            {
                return this.userNameField;
            }
            set
            {
                this.userNameField = value;
            }
        }
    }
    
    [System.SerializableAttribute()]
    [System.CodeDom.Compiler.GeneratedCodeAttribute("System.Xml", "4.0.30319.1")]
    [System.Diagnostics.DebuggerStepThroughAttribute()]
    [System.ComponentModel.DesignerCategoryAttribute("code")]
    [System.Xml.Serialization.XmlTypeAttribute(Namespace="http://solvatra.com/LicensingService/")]
    public class LicenseKey {
        
        private string activationIdentityField;
        
        private System.DateTime licenseExpirationDateField;
        
        private LicenseType licenseTypeField;
        
        public string ActivationIdentity
        {
            get
            {
                return this.activationIdentityField;
            }
            set
            {
                this.activationIdentityField = value;
            }
        }
        
        public System.DateTime LicenseExpirationDate
        {
            get
            {
                return this.licenseExpirationDateField;
            }
            set
            {
                this.licenseExpirationDateField = value;
            }
        }
        
        public LicenseType LicenseType
        {
            get
            {
                return this.licenseTypeField;
            }
            set
            {
                this.licenseTypeField = value;
            }
        }
    }
    
    [System.SerializableAttribute()]
    [System.CodeDom.Compiler.GeneratedCodeAttribute("System.Xml", "4.0.30319.1")]
    [System.Diagnostics.DebuggerStepThroughAttribute()]
    [System.ComponentModel.DesignerCategoryAttribute("code")]
    [System.Xml.Serialization.XmlTypeAttribute(Namespace="http://solvatra.com/LicensingService/")]
    public class SolvaTraLicense {
        
        private string activationIdentityField;
        
        private ActivationIdentityTypeEnum activationIdentityTypeField;
        
        private string companyField;
        
        private int idField;
        
        private System.DateTime licenseCreatedDateField;
        
        private System.DateTime licenseExperationDateField;
        
        private int licensesField;
        
        private LicenseType licenseTypeField;
        
        private int providerField;
        
        public string ActivationIdentity {
            get {
                return this.activationIdentityField;
            }
            set {
                this.activationIdentityField = value;
            }
        }
        
        public ActivationIdentityTypeEnum ActivationIdentityType {
            get {
                return this.activationIdentityTypeField;
            }
            set {
                this.activationIdentityTypeField = value;
            }
        }
        
        public string Company {
            get {
                return this.companyField;
            }
            set {
                this.companyField = value;
            }
        }
        
        public int Id {
            get {
                return this.idField;
            }
            set {
                this.idField = value;
            }
        }
        
        public System.DateTime LicenseCreatedDate {
            get {
                return this.licenseCreatedDateField;
            }
            set {
                this.licenseCreatedDateField = value;
            }
        }
        
        public System.DateTime LicenseExperationDate {
            get {
                return this.licenseExperationDateField;
            }
            set {
                this.licenseExperationDateField = value;
            }
        }
        
        public int Licenses {
            get {
                return this.licensesField;
            }
            set {
                this.licensesField = value;
            }
        }
        
        public LicenseType LicenseType {
            get {
                return this.licenseTypeField;
            }
            set {
                this.licenseTypeField = value;
            }
        }
        
        public int Provider {
            get {
                return this.providerField;
            }
            set {
                this.providerField = value;
            }
        }
    }
    
    [System.CodeDom.Compiler.GeneratedCodeAttribute("System.Web.Services", "4.0.30319.1")]
    [System.Diagnostics.DebuggerStepThroughAttribute()]
    [System.ComponentModel.DesignerCategoryAttribute("code")]
    public class GetLicensesCompletedEventArgs : System.ComponentModel.AsyncCompletedEventArgs {
        
        private object[] results;
        
        internal GetLicensesCompletedEventArgs(object[] results, System.Exception exception, bool cancelled, object userState) : 
                base(exception, cancelled, userState) {
            this.results = results;
        }
        
        public SolvaTraLicense[] Result {
            get {
                this.RaiseExceptionIfNecessary();
                return ((SolvaTraLicense[])(this.results[0]));
            }
        }
    }
    
    [System.CodeDom.Compiler.GeneratedCodeAttribute("System.Web.Services", "4.0.30319.1")]
    [System.Diagnostics.DebuggerStepThroughAttribute()]
    [System.ComponentModel.DesignerCategoryAttribute("code")]
    public class CreateLicenseCompletedEventArgs : System.ComponentModel.AsyncCompletedEventArgs {
        
        private object[] results;
        
        internal CreateLicenseCompletedEventArgs(object[] results, System.Exception exception, bool cancelled, object userState) : 
                base(exception, cancelled, userState) {
            this.results = results;
        }
        
        public int Result {
            get {
                this.RaiseExceptionIfNecessary();
                return ((int)(this.results[0]));
            }
        }
    }
}
