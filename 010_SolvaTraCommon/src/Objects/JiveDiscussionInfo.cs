using System;

namespace SolvaTra.Common.Objects
{
	/// <summary>
	/// Summary fields describing a single discussion.
	/// </summary>
	public class JiveDiscussionInfo
	{
		public string Title { get; set; }
		public string ContainerName { get; set; }
		public DateTime CreationDate { get; set; }
		public string Url { get; set; }
	}
}
