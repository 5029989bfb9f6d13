/*
 * Orders cell addresses by worksheet name, then row, then column, so addresses on one sheet sort
 * row by row.
 */
using System.Collections.Generic;

namespace ReferenceOrdering
{
	internal sealed class CellReferenceComparer : IComparer<CellAddress>
	{
		public int Compare(CellAddress x, CellAddress y)
		{
			int comparision = x.WorksheetName.CompareTo(y.WorksheetName);

			if (comparision == 0)
			{
				int rowComparison = x.Row.CompareTo(y.Row);
				comparision = rowComparison;

				if (comparision == 0)
				{
					comparision = x.Column.CompareTo(y.Column);
				}
			}

			return comparision;
		}
	}
}
