/*
 * Stores and loads per-document sync properties in a hidden XML file kept beside the document. The
 * SetPropertiesByFile overloads gather provider, file id, update token, merge option and optional
 * metadata into a string dictionary and pass it to WritePropertiesToXML, which replaces any
 * earlier file. GetPropertiesByFile derives the same sidecar path and, when that file exists,
 * parses it back through ReadPropertiesFromXML. The XML is a Properties root holding Property
 * elements, each with a name and a value attribute.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Runtime.CompilerServices;
using SolvaTra.Common.Enums;
using SolvaTra.Common.Interfaces;
using SolvaTra.Common.Log;
using SolvaTra.Common.Objects;
using SolvaTra.Common.Utilities;
using SolvaTra.Common.Utilities.Extensions;
using System.Xml.Linq;
using System.Xml;

namespace SolvaTra.Common.Core
{
    public static class DocumentPropertiesFileHandler
    {
        #region Constants

        /// <summary>
        /// Both writing and reading build the sidecar path from this suffix, so changing it leaves
        /// files written earlier unfound.
        /// </summary>
        public const string PropertiesFileExtension = ".solvatra_metadata";

        #endregion Constants

        #region Consts

        /// <summary>
        /// The writer and the reader share these names, so a rename on one side only would make
        /// reads come back empty or fail.
        /// </summary>
        private static class PropertiesXml
        {
            public const string Properties = "Properties";
            public const string Property = "Property";
            public const string PropertyName = "name";
            public const string PropertyValue = "value";
        }

        #endregion Consts

        #region Interface Methods

        /// <summary>
        /// Sets the properties by file.
        /// </summary>
        /// <param name="documentPath">The document path.</param>
        /// <param name="fileMetadata">The file metadata.</param>
        /// <param name="mergeType">Type of the merge.</param>
        [MethodImpl(MethodImplOptions.NoInlining)]
        public static void SetPropertiesByFile(string documentPath, SolvaTraFileMetadata fileMetadata,
            MergeOptionType mergeType = MergeOptionType.None)
        {
            // The metadata is passed again as the last argument so that its last-modified date,
            // parent id and string attributes are written too.
            SetPropertiesByFile(documentPath, fileMetadata.Provider, fileMetadata.UniqueId, fileMetadata.UpdateToken,
                                mergeType, fileMetadata);
        }

        /// <summary>
        /// Sets the properties by file.
        /// </summary>
        /// <param name="documentPath">The document path.</param>
        /// <param name="serviceProvider">The service provider.</param>
        /// <param name="fileId">The file id.</param>
        /// <param name="updateToken">The update token.</param>
        /// <param name="mergeType">Type of the merge.</param>
        /// <param name="fileMetadata">The file metadata whose date, folder and string attributes a reopened document needs.</param>
        [MethodImpl(MethodImplOptions.NoInlining)]
        public static void SetPropertiesByFile(string documentPath, ISolvaTraServiceProvider serviceProvider, string fileId,
            string updateToken, MergeOptionType mergeType = MergeOptionType.None, SolvaTraFileMetadata fileMetadata = null)
        {
            // The metadata file sits beside the document with the same full name plus the
            // extension, e.g. report.docx gives report.docx.solvatra_metadata.
            string metadataPath = documentPath + PropertiesFileExtension;
            // Add throws on a duplicate key, which the fixed keys below avoid because each comes
            // from a different enum member.
            Dictionary<string, string> properties = new Dictionary<string, string>();
            // Stored as "False", so a freshly written file always reads as not syncing.
            properties.Add(SolvaTraProperties.SyncInProgress.ToString(), false.ToString());
            properties.Add(SolvaTraProperties.DocumentProvider.ToString(), serviceProvider.ProviderName);
            properties.Add(SolvaTraProperties.DocumentId.ToString(), fileId);
            properties.Add(SolvaTraProperties.DocumentUpdateToken.ToString(), updateToken);
            properties.Add(SolvaTraProperties.DocumentProviderData.ToString(), serviceProvider.GetInitializationData());
            properties.Add(SolvaTraProperties.MergeOptions.ToString(), mergeType.ToString());
            if (fileMetadata != null)
            {
                // The "o" round-trip format keeps the date's kind or offset, so it can be parsed
                // back to the same value.
                properties.Add(SolvaTraProperties.DocumentLastModified.ToString(), fileMetadata.LastModified.ToString("o"));
                properties.Add(SolvaTraProperties.DocumentParentId.ToString(), fileMetadata.ParentId);
                // Only string-valued attributes are kept; each key is the enum member name plus
                // the attribute key, e.g. "Author" becomes "DocumentAttributeAuthor", and the
                // indexer overwrites instead of throwing if such a key already exists.
                foreach (System.Collections.DictionaryEntry attribute in fileMetadata.Attributes)
                {
                    if (attribute.Value is string)
                        properties[SolvaTraProperties.DocumentAttribute + attribute.Key.ToString()] = (string)attribute.Value;
                }
            }
            WritePropertiesToXML(metadataPath, properties);
        }

        /// <summary>
        /// Gets the properties by file.
        /// </summary>
        /// <param name="documentPath">The document path.</param>
        /// <returns></returns>
        [MethodImpl(MethodImplOptions.NoInlining)]
        public static Dictionary<string, string> GetPropertiesByFile(string documentPath)
        {
            // ArgChecker checks the path before the sidecar path is built from it.
            ArgChecker.AssertArgNotNullOrEmpty(documentPath, "documentPath");
            string metadataPath = documentPath + PropertiesFileExtension;
            if (File.Exists(metadataPath))
            {
                return ReadPropertiesFromXML(metadataPath);
            }
            // Callers get null both here, when no metadata file exists, and when reading the file
            // fails.
            return null;
        }

        #endregion Interface Methods

        #region Private Methods

        /// <summary>
        /// Writes the custom properties to XML.
        /// </summary>
        /// <param name="documentPath">The document path.</param>
        /// <param name="properties">The dictionary.</param>
        [MethodImpl(MethodImplOptions.NoInlining)]
        private static void WritePropertiesToXML(string documentPath, Dictionary<string, string> properties)
        {
            // Null values are written as empty strings, so a property stored as null is read back
            // as "".
            XDocument doc = new XDocument(new XElement(PropertiesXml.Properties,
                                        from property in properties
                                        select new XElement(PropertiesXml.Property,
                                            new XAttribute(PropertiesXml.PropertyName, property.Key),
                                            new XAttribute(PropertiesXml.PropertyValue, property.Value ?? string.Empty))));
            // Saving over a hidden file with create mode is refused on Windows, and the previous
            // file was made hidden, so it is deleted first.
            if (File.Exists(documentPath))
            {
                File.Delete(documentPath);
            }
            doc.Save(documentPath);
            // Hidden after every save, which is why the next write must delete it before saving.
            File.SetAttributes(documentPath, FileAttributes.Hidden);
        }

        /// <summary>
        /// Reads the custom properties from XML file
        /// </summary>
        /// <param name="documentPath">The file path.</param>
        /// <returns></returns>
        [MethodImpl(MethodImplOptions.NoInlining)]
        private static Dictionary<string, string> ReadPropertiesFromXML(string documentPath)
        {
            try
            {
                XDocument xDoc = XDocument.Load(documentPath);
                if (xDoc.Root != null)
                {
                    IEnumerable<XElement> elements = xDoc.Root.Elements(PropertiesXml.Property);
                    // ToDictionary throws on a repeated or null name; the catch below turns that
                    // into a logged warning and a null result, so one duplicate Property loses the
                    // whole set.
                    var customTags = elements.ToDictionary(
                        el => XmlUtilities.GetAttributeVal(el, PropertiesXml.PropertyName),
                        el => XmlUtilities.GetAttributeVal(el, PropertiesXml.PropertyValue));
                    return customTags;
                }
            }
            catch (Exception ex)
            {
                // The failure is only logged, not rethrown, so a corrupt file behaves like a
                // missing one.
                LoggerManager.Logger.Warn("XML loading failed for XDocument from path : {0}", documentPath, ex);
            }
            return null;
        }
        #endregion Private Methods
    }
}
