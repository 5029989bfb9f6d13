using System;

namespace SolvaTra.Common.Objects
{
	/// <summary>
	/// Describes one version of a file: author, number, file name, binary id, modification date,
	/// URL and two flags. All fields are set through the constructor.
	/// </summary>
	public class JiveVersionInfo
	{
		public JiveVersionInfo(string providerId, JivePerson author, string guid, string fileName, int versionNumber,
			bool isBinaryModified, DateTime modificationDate, int binaryId, bool wasUploadedByEapi, string url)
		{
			WasUploadedByEapi = wasUploadedByEapi;
			BinaryId = binaryId;
			ModificationDate = modificationDate;
			IsBinaryModified = isBinaryModified;
			VersionNumber = versionNumber;
			FileName = fileName;
			Guid = guid;
			Author = author;
			ProviderId = providerId;
			Url = url;
		}

		/// <summary>
		/// Virtual, so a subclass can supply the author in a different way.
		/// </summary>
		public virtual JivePerson Author { get; private set; }
		public string ProviderId { get; private set; }
		public string Guid { get; private set; }
		public string FileName { get; private set; }
		public int VersionNumber { get; private set; }
		public bool IsBinaryModified { get; private set; }
		public DateTime ModificationDate { get; private set; }
		public int BinaryId { get; private set; }
		public bool WasUploadedByEapi { get; private set; }
		public string Url { get; private set; }

		/// <summary>
		/// Includes most fields except Author and ModificationDate.
		/// </summary>
		public override string ToString()
		{
			return string.Format("ProviderId: {0}, Guid: {1}, VersionNumber: {2}, IsBinaryModified: {3}, FileName: {4}, Url: {5}, WasUploadedByEapi: {6}, BinaryId: {7}",
				ProviderId, Guid, VersionNumber, IsBinaryModified, FileName, Url, WasUploadedByEapi, BinaryId);
		}
	}
}
