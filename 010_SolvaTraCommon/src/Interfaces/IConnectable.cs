using SolvaTra.Common.Enums;
using System;

namespace SolvaTra.Common.Interfaces
{
	/// <summary>
	/// A connection whose state is refreshed by Ping.
	/// </summary>
	public interface IConnectable
	{
		ConnectionState ConnectionState { get; }

		//
		// Summary:
		//     request will occur ASync, use the call back to handle next steps
		//
		// Parameters:
		//   onFinish:
		void Ping(Action<ConnectionState> onFinish);

		//
		// Summary:
		//     This is supposed to represent a ID / Index / Unique id which would help distinguish this instance of the server (if we ever have multiple installations) when they are activated,
		string InstanceName { get;  }
	}
}
