/*
 * Holds a file name, title and URL that are set by the constructor and read-only to outside code.
 */
namespace SolvaTra.Common.Objects.Documents
{
	public sealed class MoreLikeThisData
	{
		public MoreLikeThisData(string fileName, string title, string url)
		{
			FileName = fileName;
			Title = title;
			Url = url;
		}

		public string FileName { get; private set; }

		public string Title { get; private set; }

		public string Url { get; private set; }
	}
}
