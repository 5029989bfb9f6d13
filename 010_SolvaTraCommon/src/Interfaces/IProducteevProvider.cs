/*
 * Reports a Producteev connection check as a ConnectionState through a callback.
 */
using SolvaTra.Common.Enums;
using System;

namespace SolvaTra.Common.Interfaces
{
	public interface IProducteevProvider
	{
		void Ping(Action<ConnectionState> callback);
	}
}
