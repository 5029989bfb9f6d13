/*
 * Event data for a social provider login, carrying only the provider's name in a settable property
 * that stays null until assigned.
 */
using System.Runtime.CompilerServices;

namespace SolvaTra.Common.Context.Events
{
    public class SocialProviderLogedInEventArgs : SolvaTraContextEventArgs
    {
        private string _socialProviderName;

        public string SocialProviderName
        {
            [MethodImpl(MethodImplOptions.NoInlining)]
            get { return _socialProviderName; }
            [MethodImpl(MethodImplOptions.NoInlining)]
            set { _socialProviderName = value; }
        }
    }
}
