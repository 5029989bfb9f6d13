/*
 * Gathers the element and attribute names that the code reading the cache maps and the code
 * writing them share, so both use the same spelling. It holds constants only.
 */
using System.Xml.Linq;

namespace SolvaTra.Common
{
    /// <summary>
    /// Element and attribute names of the offline cache maps (CacheStructureMap.xml, the folder
    /// tree, and CacheStructureMapForFileMap.xml, the cached files).
    /// </summary>
    public static class SolvaTraConstants
    {
        public const string CACHEFOLDERSTRUCTUREROOT = "CacheRoot";
        /// <summary>
        /// Has the same text as xFILE below, so lookups by string and by XName find the same file
        /// elements.
        /// </summary>
        public const string CACHEFIELOCATIONELEMENT = "File";
        public const string WORKSPACE = "Workspace";
        public const string PROVIDER = "Provider";
        /// <summary>
        /// xFOLDER is built from this constant, so changing it changes both.
        /// </summary>
        public const string FOLDER = "Folder";
        public const string FILEREF = "FileRef";
        public const string FI = "FI";
        public const string ID = "Id";
        public const string NAME = "Name";
        public const string PROVIDERID = "ProviderId";
        public const string OFFLINEID = "OfflineId";
        public const string URI = "Uri";
        public const string OFFLINEURI = "OfflineUri";
        public const string BASELINEURI = "BaselineUri";
        public const string FILETYPE = "FileType";
        public const string UPDATETOKEN = "UpdateToken";
        public const string ISCONVERTED = "IsConverted";
        public const string ISPERMANENT = "IsPermanent";
        public const string ISEDITED = "IsEdited";
        public const string LASTACCESSED = "LastAccessed";
        public const string FALSESTRING = "false";

        // The same element names as XNames.
        public static readonly XName xFILE = "File";
        /// <summary>
        /// The implicit conversion from string to XName gives a name with no namespace. xFILE
        /// repeats its literal instead, so a change to CACHEFIELOCATIONELEMENT does not reach it.
        /// </summary>
        public static readonly XName xFOLDER = FOLDER;
    }
}
