/*
 * Office color theme names; Blue is zero, so it is the default.
 */
namespace SolvaTra.Common.Enums
{
	public enum OfficeColorTheme
	{
		Blue,
		Silver,
		Black,
		White,
		LightGray,
		DarkGray
	}
}
