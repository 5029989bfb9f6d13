/*
 * Declares the completion-event delegates and typed event arguments for the licence service's
 * asynchronous calls. Each typed args class keeps the raw results array passed to its internal
 * constructor and exposes its first element, cast to the call's return type, through Result. The
 * update and delete completions return no value, so their handlers take the plain
 * AsyncCompletedEventArgs, which carries only the error, the cancellation flag and the user state.
 */
namespace LicensingHelperNew.LicenserService
{
    public delegate void GetLicensesCompletedEventHandler(object sender, GetLicensesCompletedEventArgs e);

    public delegate void CreateLicenseCompletedEventHandler(object sender, CreateLicenseCompletedEventArgs e);

    /// <summary>
    /// No typed args class here: the update call returns nothing, so only the error, the
    /// cancellation flag and the user state reach the handler.
    /// </summary>
    public delegate void UpdateLicenseCompletedEventHandler(object sender, System.ComponentModel.AsyncCompletedEventArgs e);

    public delegate void DeleteLicenseCompletedEventHandler(object sender, System.ComponentModel.AsyncCompletedEventArgs e);

    public delegate void GetLicenseByActivationIdentityCompletedEventHandler(object sender, GetLicenseByActivationIdentityCompletedEventArgs e);

    public delegate void IsTrialActiveCompletedEventHandler(object sender, IsTrialActiveCompletedEventArgs e);

    public delegate void CreateLicenseKeyCompletedEventHandler(object sender, CreateLicenseKeyCompletedEventArgs e);

    public class GetLicenseByActivationIdentityCompletedEventArgs : System.ComponentModel.AsyncCompletedEventArgs
    {
        private object[] results;

        internal GetLicenseByActivationIdentityCompletedEventArgs(object[] results, System.Exception exception, bool cancelled, object userState) :
                base(exception, cancelled, userState)
        {
            this.results = results;
        }

        public SolvaTraLicense Result
        {
            get
            {
                // Throws before the cast when the call failed or was cancelled, so a handler
                // should check Error or Cancelled before reading Result.
                this.RaiseExceptionIfNecessary();
                return ((SolvaTraLicense)(this.results[0]));
            }
        }
    }

    public class IsTrialActiveCompletedEventArgs : System.ComponentModel.AsyncCompletedEventArgs
    {
        private object[] results;

        internal IsTrialActiveCompletedEventArgs(object[] results, System.Exception exception, bool cancelled, object userState) :
                base(exception, cancelled, userState)
        {
            this.results = results;
        }

        public bool Result
        {
            get
            {
                this.RaiseExceptionIfNecessary();
                // Unboxing the first element to bool throws if that element is null, because bool
                // cannot hold null.
                return ((bool)(this.results[0]));
            }
        }
    }

    public class CreateLicenseKeyCompletedEventArgs : System.ComponentModel.AsyncCompletedEventArgs
    {
        private object[] results;

        internal CreateLicenseKeyCompletedEventArgs(object[] results, System.Exception exception, bool cancelled, object userState) :
                base(exception, cancelled, userState)
        {
            this.results = results;
        }

        public LicenseKey Result
        {
            get
            {
                this.RaiseExceptionIfNecessary();
                return ((LicenseKey)(this.results[0]));
            }
        }
    }
}
