using System.Diagnostics;
using System.Runtime.CompilerServices;
using System.Threading;

namespace LicensingHelperNew.LicenserService
{
    public partial class LicenseService
    {
        // The calls pass their SOAP method name through the hidden-string table, which this build
        // does not decode; the name is that of the proxy method making the call (less "Async").
        [MethodImpl(MethodImplOptions.NoInlining)]
        protected new object[] Invoke(string methodName, object[] parameters)
        {
            return base.Invoke(CallingMethodName(), parameters);
        }

        [MethodImpl(MethodImplOptions.NoInlining)]
        protected new void InvokeAsync(string methodName, object[] parameters, SendOrPostCallback callback, object userState)
        {
            base.InvokeAsync(CallingMethodName(), parameters, callback, userState);
        }

        [MethodImpl(MethodImplOptions.NoInlining)]
        private static string CallingMethodName()
        {
            string name = new StackFrame(2).GetMethod().Name;
            return name.EndsWith("Async") ? name.Substring(0, name.Length - "Async".Length) : name;
        }
    }
}
