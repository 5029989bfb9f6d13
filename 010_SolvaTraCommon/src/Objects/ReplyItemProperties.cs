namespace SolvaTra.Common.Objects
{
	/// <summary>
	/// Identifies the item being replied to and its root item, with ids and types kept as strings.
	/// </summary>
	public class ReplyItemProperties : BaseItemProperties
	{
		public string BrowseId { get; set; }

		public string ItemId { get; set; }

		public string ItemType { get; set; }

		public string RootItemId { get; set; }

		public string RootItemType { get; set; }
	}
}
