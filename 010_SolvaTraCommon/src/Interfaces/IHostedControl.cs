/*
 * Exposes the native window handle of a hosted control's real owner.
 */
using System;

namespace SolvaTra.Common.Interfaces
{
	public interface IHostedControl
	{
		IntPtr RealOwnerHandle { get; }
	}
}
