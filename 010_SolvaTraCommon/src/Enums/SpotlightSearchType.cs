/*
 * Search scope flags; All is 7, the OR of Places, People and Content.
 */
using System;

namespace SolvaTra.Common.Enums
{
	[Flags]
	public enum SpotlightSearchType
	{
		None = 0,
		Places = 1,
		People = 2,
		Content = 4,
		All = 7,
	}
}
