/*
 * Document list sort field and direction; each enum includes None.
 */
namespace SolvaTra.Common.Enums
{
	public enum DocumentListSortBy
	{
		Date,
		Subject,
		None
	}

	public enum DocumentListSortOrder
	{
		Desc,
		Asc,
		/// <summary>
		/// Disabled is a separate value from None.
		/// </summary>
		None,
		Disabled
	}
}
