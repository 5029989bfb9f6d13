using SolvaTra.Common.Enums;

namespace SolvaTra.Common.Objects
{
	/// <summary>
	/// Base abstract class for a wide array of objects.
	/// </summary>
	public abstract class JiveObjectBase
	{
		public JiveObjectId Id { get;  set; }
		public string Name { get; set; }
		public JiveObjectType Type { get; set; }
		public string CssClass { get; set; }
		public bool IsExternal { get; set; }

		public override string ToString()
		{
			return string.Format("Id: {0}, Name: {1}, CssClass: {2}, IsExternal: {3}", Id, Name, CssClass, this.IsExternal);
		}
	}
}
