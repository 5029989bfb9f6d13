using System;
using SolvaTra.Common.Objects;

namespace SolvaTra.Common.Interfaces
{
    /// <summary>
    /// An extra column of the file browser list; ContentAction gives the cell text of a file.
    /// </summary>
    public class SolvaTraFileBrowserColumn
    {
        public SolvaTraFileBrowserColumn(string columnName, int defaultWidth, Func<SolvaTraFileMetadata, string> contentAction)
        {
            this.ColumnName = columnName;
            this.DefaultWidth = defaultWidth;
            this.ContentAction = contentAction;
        }

        public string ColumnName { get; private set; }
        public int DefaultWidth { get; private set; }
        public Func<SolvaTraFileMetadata, string> ContentAction { get; private set; }
    }
}
