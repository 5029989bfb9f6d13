/*
 * Event data for a found social contact: the contact, the name of its provider and a Guid called
 * OriginalGuid, each held in a plain settable property with no checks.
 */
using System;
using System.Runtime.CompilerServices;
using SolvaTra.Common.Objects;

namespace SolvaTra.Common.Context.Events
{
    public class SocialContactFoundEventArgs : SolvaTraContextEventArgs
    {
        private Guid _originalGuid;

        public Guid OriginalGuid
        {
            [MethodImpl(MethodImplOptions.NoInlining)]
            get { return _originalGuid; }
            [MethodImpl(MethodImplOptions.NoInlining)]
            set { _originalGuid = value; }
        }

        private SolvaTraSocialContact _socialContact;

        public SolvaTraSocialContact SocialContact
        {
            [MethodImpl(MethodImplOptions.NoInlining)]
            get { return _socialContact; }
            [MethodImpl(MethodImplOptions.NoInlining)]
            set { _socialContact = value; }
        }

        private string _providerName;

        /// <summary>
        /// Stays null unless a caller sets it.
        /// </summary>
        public string ProviderName
        {
            [MethodImpl(MethodImplOptions.NoInlining)]
            get { return _providerName; }
            [MethodImpl(MethodImplOptions.NoInlining)]
            set { _providerName = value; }
        }
    }
}
