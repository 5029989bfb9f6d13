/*
 * Hands out short ids made of a per-user base and a rising count, backed by a ledger in column A
 * of a worksheet. Each ledger entry is a pair of rows: a header cell holding the key and date, and
 * a counter cell holding base!count. The constructor reads every pair, finds or creates the pair
 * for the current application key, and stamps today's date in its header. GetNewId raises the
 * entry's count in memory and joins the base with the encoded count. Refresh writes the count back
 * to the sheet when it has changed.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Reflection;
using System.Text;
using System.Threading;
using Identity;
using SolvaTra.Common.Logging;
using SolvaTra.Common.Utilities;
using Excel = Microsoft.Office.Interop.Excel;

namespace SheetLedgerAddIn
{
    internal sealed class SheetLedger : IStatusProvider
    {
        #region Fields (9)

        /// <summary>
        /// Once this many entries exist, a new key reuses the cells of the entry with the earliest
        /// date instead of taking a new pair of rows.
        /// </summary>
        private const Int32 RETRIES_COUNT = 100;

        /// <summary>
        /// Separates base from count in the counter cell and in ids; GetColumnName only produces
        /// character codes 35 to 126, so a base never contains '!' (33).
        /// </summary>
        private const char DELIMITER = '!';

        private const String VAL_SEPARATOR = "$$$";

        private static readonly ILog itsLog = LogManager.GetLogger(MethodInfo.GetCurrentMethod().DeclaringType);
        private readonly Excel.Worksheet itsWorksheet;
        /// <summary>
        /// Entries keyed by application key, filled from the sheet in the constructor.
        /// </summary>
        private readonly Dictionary<String, LedgerEntry> itsExistingEntries = new Dictionary<String, LedgerEntry>();
        private readonly LedgerEntry itsCurrentColumnLog;
        private readonly Random itsRandom = new Random();
        /// <summary>
        /// Count last written by Refresh; the initial -1 makes the first Refresh always write.
        /// </summary>
        private int itsLastKnownRow = -1;

        #endregion Fields

        #region Constructors (1)

        public SheetLedger(Excel.Worksheet worksheet)
        {
            ArgChecker.AssertArgNotNull(worksheet, "worksheet");

            itsWorksheet = worksheet;

            itsLog.Info("Starting Excel logging engine");

            // Entries must be loaded before the key lookup, because GetOrCreateNewEntry places a
            // new entry after the existing ones and keeps its base distinct from theirs.
            FillExistingLogEntriesFromWorksheet(); // load data from excel worksheet

            String key = GetColumnKey(itsWorksheet.Application);

            if (!itsExistingEntries.ContainsKey(key))
            {
                itsLog.InfoFormat("Key='{0}' does not exist within '{1}' cached entries", key, itsExistingEntries.Count);

                GetOrCreateNewEntry(key);
            }

            // Only the sheet's header text gets today's date below; the entry's in-memory date
            // stays the one parsed.
            itsCurrentColumnLog = itsExistingEntries[key];

            // update application details -> allow identifications of owners of
            // the same logging column
            itsCurrentColumnLog.GetDateCell().Value2 =
                String.Format(@"{0}, {1} on {2}", key, VAL_SEPARATOR, DateTime.Today.ToString(@"dd/MM/yyyy"));
        }

        #endregion Constructors

        #region Methods (9)

        public string GetNewId(bool incrementRowPosition = false)
        {
            // The count rises in memory on every call, e.g. from 5 to 6; the counter cell is
            // written only when incrementRowPosition is set or Refresh is called later.
            var rowNumber = itsCurrentColumnLog.IncrementCount();

            if (incrementRowPosition)
            {
                Refresh();
            }

            // For a count of 6 GetColumnName gives the character with code 35+6 = 41, ')', so the
            // id is the base, '!' and ')'.
            return String.Format(@"{0}{1}{2}", itsCurrentColumnLog.GetBaseNumber(), DELIMITER, GetColumnName(rowNumber));
        }

        public void Refresh()
        {
            // The count is written in decimal, the form ParseColumnLog reads back with
            // Int32.Parse, and only when it changed since the last write.
            if (itsCurrentColumnLog.GetCount() != itsLastKnownRow)
            {
                itsLastKnownRow = itsCurrentColumnLog.GetCount();

                itsCurrentColumnLog.GetCounterCell().Value2 = String.Format(@"{0}{1}{2}", itsCurrentColumnLog.GetBaseNumber(), DELIMITER, itsCurrentColumnLog.GetCount());
            }
        }

        public override string ToString()
        {
            return itsCurrentColumnLog.ToString();
        }

        #region GetAppKey

        /// <summary>
        /// Joins the Excel user, build, organization and operating system with the machine and
        /// process user names by '_'; the same user on the same machine and build maps to the same
        /// entry.
        /// </summary>
        private static String GetColumnKey(Excel.Application excelApp)
        {
            var stringBuilder = new StringBuilder();
            stringBuilder.Append(excelApp.UserName);
            stringBuilder.Append('_');
            stringBuilder.Append(excelApp.Build);
            stringBuilder.Append('_');
            stringBuilder.Append(excelApp.OrganizationName);
            stringBuilder.Append('_');
            stringBuilder.Append(excelApp.OperatingSystem);
            stringBuilder.Append('_');
            stringBuilder.Append(Environment.MachineName);
            stringBuilder.Append('_');
            stringBuilder.Append(Environment.UserName);

            return stringBuilder.ToString();
        }

        #endregion GetAppKey

        #region ParseColumnLog

        private static LedgerEntry ParseColumnLog(
            Excel.Range headerCell,
            Excel.Range formulaCell
)
        {
            // Both cells must hold text; the header has the form written by the constructor and
            // GetOrCreateNewEntry, and the counter has the form base!count.
            String headerCellString = (String)headerCell.Value2;
            String formulaCellString = (String)formulaCell.Value2;

            const String SEPARATOR_STRING = @", " + VAL_SEPARATOR + @" on ";

            // The first occurrence of the separator splits the header, so the key is everything
            // before it and a dd/MM/yyyy date follows it.
            int separatorPosition = headerCellString.IndexOf(SEPARATOR_STRING);

            String appKey = headerCellString.Substring(0, separatorPosition);
            DateTime lastAccess = DateTime.ParseExact(headerCellString.Substring(separatorPosition + SEPARATOR_STRING.Length), @"dd/MM/yyyy", null);

            int excelStringFirstPos = formulaCellString.IndexOf(DELIMITER);

            // Reads the base from the start of the counter cell up to '!'.
            String columnLetter = formulaCellString.Substring(0, excelStringFirstPos);
            // Reads the count after '!' up to the end of the counter cell.
            int rowsCount = Int32.Parse(formulaCellString.Substring(excelStringFirstPos + 1));

            return new LedgerEntry(appKey, lastAccess, columnLetter, rowsCount, headerCell, formulaCell);
        }

        #endregion ParseColumnLog

        #region FillExistingLogEntriesFromWorksheet

        private void FillExistingLogEntriesFromWorksheet()
        {
            // Entries occupy row pairs in column A from row 2; the first empty header cell ends
            // the scan.
            int i = 2;

            while (true)
            {
                Excel.Range headerCell = (Excel.Range)itsWorksheet.Cells[i, 1];

                if (headerCell.Value2 == null)
                {
                    break;
                }

                Excel.Range formulaCell = (Excel.Range)itsWorksheet.Cells[i + 1, 1];

                LedgerEntry loggingEntry = ParseColumnLog(headerCell, formulaCell);

                // A key appearing twice in the sheet makes Dictionary.Add throw ArgumentException.
                itsExistingEntries.Add(loggingEntry.GetKey(), loggingEntry);

                // add two: we have a hiden row containing the formula
                i += 2;
            }
        }

        #endregion FillExistingLogEntriesFromWorksheet

        #region GeneralUtils

        private static String GetColumnName(Int32 number)
        {
            // Zero or a negative number returns an empty string.
            String retValue = String.Empty;

            while (number > 0) // until it is fully converted
            {
                const Int32 CONVERSION_MODULO_VALUE = 92; // we have 35 to 126 - so it's 92 values
                const Int32 CONVERSION_OFFSET_VALUE = 35; // begin with ascii 35 + (number mod 92) -> ascii

                // Encodes in base 92, most significant character first; e.g. 100 gives 100 % 92 =
                // 8, code 43 '+', then 1, code 36 '$', so the result is "$+".
                int asciiNumber = CONVERSION_OFFSET_VALUE + (number % CONVERSION_MODULO_VALUE);

                retValue = (char)asciiNumber + retValue; // prepend the ascii character as string

                number = number / CONVERSION_MODULO_VALUE;
            }

            return retValue;
        }

        #endregion GeneralUtils

        #region GetOrCreateNewEntry

        private Boolean GetHighestRowStartDateCheck(LedgerEntry entity)
        {
            // True for every entry whose date equals the earliest date among all entries; several
            // can match, and the caller takes the first.
            DateTime highest = entity.GetCreatedDate();

            return highest == itsExistingEntries.Values.Min(ent => ent.GetCreatedDate());
        }

        private void GetOrCreateNewEntry(String key, String baseNumber = null, int index = 1)
        {
            if (baseNumber == null)
            {
                do
                {
                    // A random number below 1,000,000 is encoded and redrawn until no existing
                    // entry uses the same base.
                    baseNumber = GetColumnName(itsRandom.Next(0, 1000000));
                } while (itsExistingEntries.Values.Any(entity => entity.GetBaseNumber() == baseNumber));
            }

            Excel.Range headerCell;
            Excel.Range formulaCell;

            if (itsExistingEntries.Count < RETRIES_COUNT)
            {
                // Entry n, counted from 0, uses rows 2n+2 and 2n+3; e.g. with 3 entries the new
                // one gets rows 8 and 9.
                headerCell = (Excel.Range)itsWorksheet.Cells[itsExistingEntries.Count * 2 + 2, 1];
                formulaCell = (Excel.Range)itsWorksheet.Cells[itsExistingEntries.Count * 2 + 3, 1];
            }
            else // kind of Least Recently Used
            {
                // The chosen entry's cells are overwritten, while its key stays in the dictionary
                // alongside the new one.
                LedgerEntry leastRecentlyUsed = itsExistingEntries.Values.Where(GetHighestRowStartDateCheck).First();

                headerCell = leastRecentlyUsed.GetDateCell();
                formulaCell = leastRecentlyUsed.GetCounterCell();
            }

            headerCell.Value2 = String.Format(@"{0}, {1} on {2}", key, VAL_SEPARATOR, DateTime.Today.ToString(@"dd/MM/yyyy"));
            // The counter starts at index, 1 by default; the entry is then parsed back from the
            // cells, so its fields match what was written.
            formulaCell.Value2 = String.Format(@"{0}{1}{2}", baseNumber, DELIMITER, index);

            itsExistingEntries.Add(key, ParseColumnLog(headerCell, formulaCell));
        }

        #endregion GetOrCreateNewEntry

        #endregion Methods

        /// <summary>
        /// One row pair in memory: the parsed key, date and base, the live count, and the two cells
        /// that Refresh and the constructor write to.
        /// </summary>
        private sealed class LedgerEntry
        {
            private readonly String itsCellRangesBaseColumn;

            private readonly Excel.Range itsFormulasColumnCell;

            private readonly Excel.Range itsHeaderCell;

            private readonly String itsUserAppKey;

            private readonly DateTime itsUserLastAccess;

            /// <summary>
            /// Can run ahead of the counter cell after GetNewId until Refresh writes it.
            /// </summary>
            private int itsLocalRowIndex;

            public LedgerEntry(String userAppKey, DateTime userLastAccess, String baseLetter, Int32 startRow, Excel.Range headerCell, Excel.Range formulaCell)
            {
                // The key must be non-empty and both cells non-null; base and date are not
                // checked.
                ArgChecker.AssertArgNotNullOrEmpty(userAppKey, @"baseLetter");
                ArgChecker.AssertArgNotNull(headerCell, @"headerCell");
                ArgChecker.AssertArgNotNull(formulaCell, @"formulaCell");

                this.itsUserAppKey = userAppKey;
                this.itsUserLastAccess = userLastAccess;

                this.itsCellRangesBaseColumn = baseLetter;
                this.itsLocalRowIndex = startRow;

                this.itsHeaderCell = headerCell;
                this.itsFormulasColumnCell = formulaCell;
            }

            public String GetBaseNumber()
            {
                return this.itsCellRangesBaseColumn;
            }

            public String GetKey()
            {
                return this.itsUserAppKey;
            }

            public DateTime GetCreatedDate()
            {
                return this.itsUserLastAccess;
            }

            public int GetCount()
            {
                return this.itsLocalRowIndex;
            }

            public Excel.Range GetCounterCell()
            {
                return this.itsFormulasColumnCell;
            }

            public Excel.Range GetDateCell()
            {
                return this.itsHeaderCell;
            }

            public int IncrementCount()
            {
                // Interlocked makes the increment atomic and returns the new value, so concurrent
                // GetNewId calls get distinct counts.
                return Interlocked.Increment(ref this.itsLocalRowIndex);
            }

            public override string ToString()
            {
                // Uses the in-memory count, which may differ from the counter cell.
                return String.Format(@"{0} - {1} (with {2})", this.itsUserAppKey, this.GetBaseNumber(), this.itsLocalRowIndex);
            }
        }
    }
}
