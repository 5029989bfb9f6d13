using System;

namespace SolvaTra.Common.Objects
{
	/// <summary>
	/// Short document metadata; the provider id and document id are fixed at construction, and the
	/// other fields can be set later.
	/// </summary>
	public class JiveMiniDocumentMetadata
	{
		private readonly string _providerId;
		private readonly int _documentId;

		/// <summary>
		/// Neither argument is checked, so a null providerId is stored as given.
		/// </summary>
		public JiveMiniDocumentMetadata(string providerId, int documentId)
		{
			_providerId = providerId;
			_documentId = documentId;
		}

		public int DocumentId
		{
			get { return _documentId; }
		}

		public string ProviderId
		{
			get { return _providerId; }
		}

		public string Title { get; set; }
		public string FileName { get; set; }
		public DateTime LastModifiedDate { get; set; }
		public JivePerson LastModifiedBy { get; set; }
		public JiveContainer Container { get; set; }
		public bool IsExternalVisible { get; set; }
	}
}
