/*
 * Office host applications; Unknown is zero, the default for unset values.
 */
namespace SolvaTra.Common.Enums
{
	public enum OfficeApplication
	{
		Unknown,
		Word,
		Excel,
		PowerPoint,
		Outlook
	}
}
