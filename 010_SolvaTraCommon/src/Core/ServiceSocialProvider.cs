/*
 * Makes the social-provider base depend on an injected service provider. IsLogedIn is true once
 * InitializeServiceProvider has stored a non-null provider. Logging in runs an optional delegate
 * instead of producing configuration data. Subclasses supply the icon manager.
 */
using System;
using SolvaTra.Common.Interfaces;
using SolvaTra.Common.Log;
using System.Runtime.CompilerServices;
namespace SolvaTra.Common.Core
{
    public abstract class ServiceSocialProvider : SocialProviderBase , IServiceSocialProvider
    {
        [MethodImpl(MethodImplOptions.NoInlining)]
        public virtual void InitializeServiceProvider(ISolvaTraServiceProvider serviceProvider)
        {
            this.Provider = serviceProvider;
        }

        [MethodImpl(MethodImplOptions.NoInlining)]
        public override bool IsLogedIn()
        {
            return this.Provider != null;
        }

        [MethodImpl(MethodImplOptions.NoInlining)]
        protected override string PreformLogin()
        {
            // The delegate's bool result is discarded and null is returned, so Login stores null
            // as configuration and judges success only by IsLogedIn.
            if (this.PreformLoginAction != null)
                this.PreformLoginAction();

            return null;
        }

        public abstract ISolvaTraIconsManager GetIconManager();

        public Func<bool> PreformLoginAction { get; set; }

        protected ISolvaTraServiceProvider Provider { get; private set; }
    }
}
