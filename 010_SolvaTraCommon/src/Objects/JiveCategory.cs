namespace SolvaTra.Common.Objects
{
	/// <summary>
	/// A category with a numeric id and a display name.
	/// </summary>
	public class JiveCategory
	{
		public string Name { get; set; }
		public long Id { get; set; }

		public override string ToString()
		{
			// Lists that show a category directly display its Name.
			return Name;
		}
	}
}
