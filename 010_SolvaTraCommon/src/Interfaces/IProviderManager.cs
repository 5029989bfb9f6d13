using System.Windows.Forms;
using System;

namespace SolvaTra.Common.Interfaces
{
	/// <summary>
	/// Holds every configured Jive provider.
	/// </summary>
	public interface IProviderManager
	{
		bool IsEmpty { get; }

		bool HasMultipleAccounts	{ get; }
		bool HasDisabledAccounts { get; }
		
		IJiveServiceProvider GetDefaultProvider();
		
		IJiveServiceProvider GetProviderByUri(Uri uri);

		IJiveServiceProvider GetProviderById(string uniqueId);  

		/// <summary>
		/// Providers in the NotSupported state are left out unless includeNotSupported is true.
		/// </summary>
		IJiveServiceProvider[] GetProviders(bool includeNotSupported = false);

		/// <summary>
		/// Adds a new provider on the fly, use this for example after activation process
		/// </summary>
		/// <param name="provider"></param>
		void AddProvider(IJiveServiceProvider provider);

		/// <summary>
		/// Checks that a usable account exists; a dialog, if shown, uses dialogOwner as parent.
		/// </summary>
		bool VerifyAccountAvailable(IWin32Window dialogOwner = null);
	}
}
