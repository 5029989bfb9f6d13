using System;
using System.Runtime.CompilerServices;
using System.Windows.Forms;

using SolvaTra.Common.Objects;
using SolvaTra.Resources;
using SolvaTra.Common.Utilities;

namespace SolvaTra.Common.Interfaces.FileBrowser
{
  public class SolvaTraFileViewColumn
  {
    /// <summary>
    /// Provides the text displayed in the column for a file
    /// </summary>
    public delegate string GetItemTextDelegate(SolvaTraFileMetadata fileMetadata);
    /// <summary>
    /// This signature provide capability to sort by custom function provided by user from UI
    /// </summary>
    public delegate int SortByColumnDelegate(SolvaTraFileMetadata file1, SolvaTraFileMetadata file2, SortOrder sortOrder);

    #region  Predefined Columns

    public static SolvaTraFileViewColumn FileNameColumn
    {
      [MethodImpl(MethodImplOptions.NoInlining)]
      get
      {
        // Each access builds a new column, so changing one caller's width or name never affects
        // another.
        var fileNameColumn = new SolvaTraFileViewColumn(fileMetadata => fileMetadata.Name,
            (fileMetadata1, fileMetadata2, sortOrder) =>
            {
              switch (sortOrder)
              {
                // None reports every pair as equal and leaves the order to the caller's sort.
                case SortOrder.None:
                  return 0;
                case SortOrder.Ascending:
                  // String.CompareTo is culture-sensitive, and the first file's Name must not be
                  // null.
                  return fileMetadata1.Name.CompareTo(fileMetadata2.Name);
                case SortOrder.Descending:
                  // Descending swaps the operands rather than negating the result.
                  return fileMetadata2.Name.CompareTo(fileMetadata1.Name);
                default:
                  return 0;
              }
            });
        // ColumnName is set after construction; the constructor leaves it null.
        fileNameColumn.ColumnName = GalriTo.Instance.GetStringResource("FileName");
        // Overrides the constructor's default width of 100.
        fileNameColumn.DefaultWidth = 200;
        return fileNameColumn;
      }
    }

    public static SolvaTraFileViewColumn LastModifiedColumn
    {
      [MethodImpl(MethodImplOptions.NoInlining)]
      get
      {
        // The cell shows only the date, but sorting uses the full UpdatedTime, so files showing
        // the same date still order by time.
        var lastModifiedColumn = new SolvaTraFileViewColumn(fileMetadata => fileMetadata.UpdatedTime.ToShortDateString(),
            (fileMetadata1, fileMetadata2, sortOrder) =>
            {
              switch (sortOrder)
              {
                case SortOrder.None:
                  return 0;
                case SortOrder.Ascending:
                  return fileMetadata1.UpdatedTime.CompareTo(fileMetadata2.UpdatedTime);
                case SortOrder.Descending:
                  return fileMetadata2.UpdatedTime.CompareTo(fileMetadata1.UpdatedTime);
                default:
                  return 0;
              }
            });
        lastModifiedColumn.ColumnName = GalriTo.Instance.GetStringResource("LastModified");
        lastModifiedColumn.DefaultWidth = 80;
        return lastModifiedColumn;
      }
    }

    #endregion  Predefined Columns

    [MethodImpl(MethodImplOptions.NoInlining)]
    public static SolvaTraFileViewColumn[] GetDefaultColumns()
    {
      // Name comes first, then last-modified; each call returns new instances.
      return new[] { FileNameColumn, LastModifiedColumn };
    }

    #region getter & setter methods

    /// <summary>
    /// Gets & Sets the ColumnName
    /// </summary>
    public string ColumnName
    {
      [MethodImpl(MethodImplOptions.NoInlining)]
      get;
      [MethodImpl(MethodImplOptions.NoInlining)]
      set;
    }

    /// <summary>
    /// Gets & Sets the Column Width
    /// </summary>
    public int DefaultWidth
    {
      [MethodImpl(MethodImplOptions.NoInlining)]
      get;
      [MethodImpl(MethodImplOptions.NoInlining)]
      set;
    }


    /// <summary>
    /// Gets & Sets the GetItemText
    /// </summary>
    public GetItemTextDelegate GetItemText
    {
      [MethodImpl(MethodImplOptions.NoInlining)]
      get;
      [MethodImpl(MethodImplOptions.NoInlining)]
      private set;
    }

    /// <summary>
    /// Gets & Sets the SortByColumn
    /// </summary>
    public SortByColumnDelegate SortByColumn
    {
      [MethodImpl(MethodImplOptions.NoInlining)]
      get;
      [MethodImpl(MethodImplOptions.NoInlining)]
      private set;
    }
    #endregion

    // End of getter and setter methods.

    /// <summary>
    /// This is the constructor for the defined column, it assigns the getItemTextFunc that provides the text that gets
    /// displayed in the column. Also parameter sortByColumnFunc accept user function to sort the column
    /// </summary>
    /// <param name="getItemTextFunc"></param>
    /// <param name="sortByColumnFunc"></param>
    [MethodImpl(MethodImplOptions.NoInlining)]
    public SolvaTraFileViewColumn(GetItemTextDelegate getItemTextFunc, SortByColumnDelegate sortByColumnFunc)
    {
      // Both delegates are checked before either is stored, and the private setters keep them
      // fixed after construction.
      ArgChecker.AssertArgNotNull(getItemTextFunc, "getItemTextFunc");
      ArgChecker.AssertArgNotNull(sortByColumnFunc, "sortByColumnFunc");
      GetItemText = getItemTextFunc;
      SortByColumn = sortByColumnFunc;
      DefaultWidth = 100;
    }

    // End of Public Members.
  }
}
