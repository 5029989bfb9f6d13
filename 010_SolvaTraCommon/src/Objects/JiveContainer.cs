using SolvaTra.Common.Enums;

namespace SolvaTra.Common.Objects
{
	/// <summary>
	/// A place identified by an id that is required at construction, plus its URL.
	/// </summary>
	public sealed class JiveContainer : JiveObjectBase
	{
		public JiveContainer(JiveObjectId id)
		{
			Id = id;
		}

		public string Url { get; set; }

		public override string ToString()
		{
			// The id's type and number come first, then the name and the external flag.
			return string.Format("{0}-{1}: {2} isExternal {3}", Id.Type, Id.Id, this.Name, this.IsExternal);
		}
	}
}
