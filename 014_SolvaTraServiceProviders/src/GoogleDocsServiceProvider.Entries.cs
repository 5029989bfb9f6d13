/*
 * Turns Google Documents Atom feed entries into SolvaTraFileMetadata and downloads a document's
 * content as a byte array. ReadAtomEntry fills the generic fields: file type, authors, name,
 * modified time, URLs and link-derived attributes. ReadDocumentEntry runs it first, then adds
 * document-specific attributes and an edit flag. DownloadContent looks the file up by its unique
 * id through the shared documentsRequest and copies the returned stream into memory.
 */
using Google.Documents;
using Google.GData.Client;
using Google.GData.Documents;
using SolvaTra.Common.Objects;
using System;
using System.IO;
using System.Linq;

namespace SolvaTra.ServiceProviders
{
	public partial class GoogleDocsServiceProvider
	{
		#region Private Methods
		private SolvaTraFileMetadata ReadAtomEntry(AtomEntry entry)
		{
			SolvaTraFileMetadata result = new SolvaTraFileMetadata(this);
			string kind = string.Empty;
			string label = string.Empty;
			OfficeFileType type;
			string url;

			// Only categories whose scheme equals a fixed string count; since kind and label are
			// overwritten on each pass, the last matching category wins, and with no match both
			// stay empty strings.
			foreach (AtomCategory category in GetEntryCategories(entry))
			{
				if (!StringEquals(GetUriContent(GetCategoryScheme(category)), StringTable.Messages.GetString(79554)))
					continue;

				kind = GetCategoryTerm(category);
				label = GetCategoryLabel(category);
			}

			type = OfficeFileType.Unknown;

			// The null check matters because the term read from a category replaces the
			// empty-string default.
			if (kind != null)
			{
				if (StringEquals(kind, StringTable.Messages.GetString(79632)))
					type = OfficeFileType.Presentation;
				else if (StringEquals(kind, StringTable.Messages.GetString(79730)))
					type = OfficeFileType.Document;
				else if (StringEquals(kind, StringTable.Messages.GetString(79822)))
					type = OfficeFileType.Pdf;
			}

			// The label is only a fallback: it is read only when the kind matched none of its
			// three terms, so a kind match always takes precedence, and if neither matches the
			// type stays Unknown.
			if (type == OfficeFileType.Unknown && label != null)
			{
				if (StringEquals(label, StringTable.Messages.GetString(79922)))
					type = OfficeFileType.Document;
				else if (StringEquals(label, StringTable.Messages.GetString(79962)))
					type = OfficeFileType.Spreadsheet;
				else if (StringEquals(label, StringTable.Messages.GetString(80108)))
					type = OfficeFileType.Presentation;
				else if (StringEquals(label, StringTable.Messages.GetString(80160)))
					type = OfficeFileType.Drawing;
				else if (StringEquals(label, StringTable.Messages.GetString(80294)))
					type = OfficeFileType.Pdf;
				else if (StringEquals(label, StringTable.Messages.GetString(80356)))
					type = OfficeFileType.Other;
			}

			SetMetadataFileType(result, type);

			if (GetEntryAuthors(entry) != null)
			{
				foreach (AtomPerson person in GetEntryAuthors(entry))
				{
					// An email object is added to each author even when the person has no address,
					// so every author carries exactly one entry in Emails.
					SolvaTraContact author = new SolvaTraContact();
					SolvaTraEmail email = new SolvaTraEmail();

					if (GetPersonEmail(person) != null)
						SetEmailAddress(email, GetPersonEmail(person));

					author.Emails.Add(email);

					if (GetPersonName(person) != null)
						SetContactName(author, GetPersonName(person));

					result.Authors.Add(author);
				}
			}

			SetMetadataName(result, GetTextConstructText(GetEntryTitle(entry)));
			SetMetadataModified(result, GetEntryUpdated(entry));
			result.UpdateToken = entry.Etag;

			// The edit link is preferred for Url; the self link is used only when no edit URI
			// exists.
			if (UriNotEqual(GetEntryEditUri(entry), null))
				SetMetadataUrl(result, GetUriContent(GetEntryEditUri(entry)));
			else
				SetMetadataUrl(result, GetUriContent(GetEntrySelfUri(entry)));

			SetMetadataAlternateUrl(result, GetUriContent(GetEntryAlternateUri(entry)));
			AddToHashtable(GetMetadataAttributes(result), StringTable.Messages.GetString(80506), GetContentType(GetEntryContent(entry)));

			foreach (AtomLink link in GetEntryLinks(entry))
			{
				if (StringEquals(GetLinkRel(link), StringTable.Messages.GetString(80532)) && GetLinkHref(link) != null)
				{
					// The kept length is the separator's last index plus one, so the separator
					// itself stays; a separator at index 20 keeps the first 21 characters of the
					// href.
					url = GetSubstring(GetLinkHref(link), 0, LastIndexOfString(GetLinkHref(link), StringTable.Messages.GetString(80554)) + 1);
					AddToHashtable(GetMetadataAttributes(result), StringTable.Messages.GetString(80560), url);
				}

				if (IndexOfString(GetLinkRel(link), StringTable.Messages.GetString(80588)) != -1)
					AddToHashtable(GetMetadataAttributes(result), StringTable.Messages.GetString(80606), GetLinkHref(link));
			}

			// Supplies a default attribute value when the entry's links did not provide one.
			if (!HashtableContainsKey(GetMetadataAttributes(result), StringTable.Messages.GetString(80628)))
				AddToHashtable(GetMetadataAttributes(result), StringTable.Messages.GetString(80650), StringTable.Messages.GetString(80672));

			// Other-type files get an explanatory description, but only outside read-only
			// sessions.
			if (GetMetadataFileType(result) == OfficeFileType.Other && !IsReadOnlySession)
				SetMetadataDescription(result, StringTable.Messages.GetString(80698));

			return result;
		}

		/// <summary>
		/// Adds document-specific attributes on top of the generic Atom fields: resource id,
		/// last-viewed date and edited value as strings, plus a boolean edit flag.
		/// </summary>
		private SolvaTraFileMetadata ReadDocumentEntry(DocumentEntry entry)
		{
			SolvaTraFileMetadata result = ReadAtomEntry(entry);
			bool canEdit;

			AddToHashtable(GetMetadataAttributes(result), StringTable.Messages.GetString(81020), GetDocumentResourceId(entry));
			AddToHashtable(GetMetadataAttributes(result), StringTable.Messages.GetString(81032), GetDateValue(GetDocumentLastViewed(entry)).ToString());
			AddToHashtable(GetMetadataAttributes(result), StringTable.Messages.GetString(81048), GetDocumentEdited(entry).ToString());

			// Owners, writers and entries with edit permission all count as editable; the checks
			// short-circuit in that order.
			canEdit = IsDocumentOwner(entry) || IsDocumentWriter(entry) || CanEditDocument(entry);
			AddToHashtable(GetMetadataAttributes(result), StringTable.Messages.GetString(81070), canEdit);

			// The notice for non-editable documents replaces any description ReadAtomEntry set for
			// Other-type files.
			if (!canEdit && !IsReadOnlySession)
			{
				SetMetadataDescription(result, ConcatStringArray(new string[] {
					StringTable.Messages.GetString(81096),
					GetNewLine(),
					StringTable.Messages.GetString(81116),
					GetNewLine(),
					GetNewLine(),
					StringTable.Messages.GetString(81408) }));
			}

			return result;
		}

		private byte[] DownloadContent(SolvaTraFileMetadata mdata, Document.DownloadType type)
		{
			Feed<Document> feed;
			Document doc;
			Stream stream;
			byte[] buffer;
			int bytesread;

			WriteDebug(GetLogger(), StringTable.Messages.GetString(81646));
			AssertArgNotNull(mdata, StringTable.Messages.GetString(81754));
			AssertArgNotNull(type, StringTable.Messages.GetString(81782));
			WriteDebug(GetLogger(), ConcatObjects(new object[] {
				StringTable.Messages.GetString(81794),
				GetMetadataUniqueId(mdata),
				StringTable.Messages.GetString(81958),
				type }));

			// The metadata's unique id is used directly as the feed URI; First throws if the feed
			// has no entries.
			feed = documentsRequest.Get<Document>(new Uri(GetMetadataUniqueId(mdata)));
			doc = feed.Entries.First();

			// When this attribute is present and non-empty, the content source URL is fetched as
			// is; otherwise the document is exported in the requested DownloadType.
			if (HashtableContainsKey(GetMetadataAttributes(mdata), StringTable.Messages.GetString(81992)) &&
				!IsEmptyString(GetHashtableValue(GetMetadataAttributes(mdata), StringTable.Messages.GetString(82018)).ToString()))
			{
				stream = QueryByUri(documentsRequest.Service, new Uri(GetContentSrc(GetEntryContent(GetDocumentEntry(doc))).ToString()));
			}
			else
			{
				stream = DownloadDocument(documentsRequest, doc, type);
			}

			// A missing stream yields null rather than an empty array.
			if (stream == null)
			{
				WriteDebug(GetLogger(), StringTable.Messages.GetString(82044));
				return null;
			}

			buffer = new byte[32768];

			using (stream)
			using (MemoryStream memoryStream = new MemoryStream())
			{
				while (true)
				{
					// Reads 32 KB chunks until a read returns zero or less; the using blocks
					// dispose both streams on that return.
					bytesread = ReadFromStream(stream, buffer, 0, buffer.Length);

					if (bytesread <= 0)
					{
						WriteDebug(GetLogger(), StringTable.Messages.GetString(82196));
						return GetStreamBytes(memoryStream);
					}

					WriteToStream(memoryStream, buffer, 0, bytesread);
				}
			}
		}
		#endregion
	}
}
