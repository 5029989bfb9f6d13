/*
 * Binds a social provider to a service provider, with a settable bool-returning login callback and
 * an icon manager getter.
 */
using System;

namespace SolvaTra.Common.Interfaces
{
    public interface IServiceSocialProvider
    {
        void InitializeServiceProvider(ISolvaTraServiceProvider serviceProvider);
        Func<bool> PreformLoginAction { get; set; }
        ISolvaTraIconsManager GetIconManager();
    }
}
