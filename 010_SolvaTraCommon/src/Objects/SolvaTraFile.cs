/*
 * Pairs a file's metadata with the local path of its downloaded content.
 */
namespace SolvaTra.Common.Objects
{
    /// <summary>
    /// A downloaded file: its metadata and where its content is on disk.
    /// </summary>
    public class SolvaTraFile
    {
        public SolvaTraFile(SolvaTraFileMetadata metadata)
        {
            this.Metadata = metadata;
            if (metadata != null)
            {
                // The name is copied once, so later changes to the metadata's name do not reach
                // it. Null metadata leaves Name null.
                this.Name = metadata.Name;
            }
        }

        public SolvaTraFileMetadata Metadata { get; private set; }
        public string Name { get; set; }
        public string LocalFilePath { get; set; }

        /// <summary>
        /// ContentPath and FileName are other names for LocalFilePath and Name, and read and write
        /// the same values.
        /// </summary>
        public string ContentPath
        {
            get { return this.LocalFilePath; }
            set { this.LocalFilePath = value; }
        }

        public string FileName
        {
            get { return this.Name; }
            set { this.Name = value; }
        }
    }
}
