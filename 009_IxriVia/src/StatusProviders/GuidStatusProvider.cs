/*
 * Supplies IStatusProvider ids as new GUID strings, formatted with a format string from the
 * resources; the argument to GetNewId is ignored and Refresh does nothing.
 */
using System;
using System.Runtime.CompilerServices;
using Bootstrap;
using Identity;
using StringResources;

namespace StatusProviders
{
	internal sealed class GuidStatusProvider : IStatusProvider
	{
		[MethodImpl(MethodImplOptions.NoInlining)]
		public string GetNewId(bool ignored)
		{
			return Guid.NewGuid().ToString(ResourceStrings.ucqPVPIPs(71830));
		}

		[MethodImpl(MethodImplOptions.NoInlining)]
		public void Refresh()
		{
		}

		[MethodImpl(MethodImplOptions.NoInlining)]
		public GuidStatusProvider()
		{
			Startup.Initialize();
		}
	}
}
