/*
 * Place permission flags for search filtering; they combine with bitwise OR.
 */
using System;

namespace SolvaTra.Common.Enums
{
	[Flags]
	public enum SearchPlaceFilter
	{
		None = 0,
		CanCreateDiscussions = 1,
		CanCreateComments = 2,
		CanEditDocuments = 4,
		CanViewDocument = 8
	}
}
