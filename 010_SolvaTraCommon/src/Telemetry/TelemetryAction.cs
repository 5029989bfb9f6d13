/*
 * Wraps one kind of counted action as an object, with a subclass that also keeps the provider and
 * account names; ToString gives the action name, and the subclass adds the provider name in
 * parentheses.
 */
namespace SolvaTra.Common.Telemetry
{
    /// <summary>
    /// One counted user action.
    /// </summary>
    public class TelemetryAction
    {
        public TelemetryAction(TelemetryActionEnum action)
        {
            Action = action;
        }

        public TelemetryActionEnum Action { get; private set; }

        public override string ToString()
        {
            return Action.ToString();
        }
    }

    /// <summary>
    /// An action done on a document of a service provider account.
    /// </summary>
    public class TelemetryServiceProviderAction : TelemetryAction
    {
        public TelemetryServiceProviderAction(TelemetryActionEnum action, string providerName, string accountName)
            : base(action)
        {
            ProviderName = providerName;
            AccountName = accountName;
        }

        public string ProviderName { get; private set; }
        public string AccountName { get; private set; }

        public override string ToString()
        {
            // The account name is kept but left out of this text, so provider "P" gives "<action>
            // (P)".
            return Action + " (" + ProviderName + ")";
        }
    }
}
