/*
 * Collects cell mappings and groups them into rectangular blocks. Mappings are keyed by their key
 * cell and kept in the order set by CellReferenceComparer. GroupCells first cuts that ordered list
 * into horizontal runs, where key and linked cells both step one column to the right. It then
 * stacks runs of equal width and matching start columns that lie on consecutive rows. Every cell
 * must be added through AddCell before GroupCells is called.
 */
using System.Collections.Generic;
using ReferenceOrdering;
using JetBrains.Annotations;

namespace CellRangeGrouping
{
	[UsedImplicitly]
	internal sealed class CellGroupCollector
	{
		public void AddCell([NotNull] CellMapping formula)
		{
			// SortedList.Add throws ArgumentException when the comparer already holds an equal
			// key, so each key cell can be added only once.
			this.cells.Add(formula.GetKeyCell(), formula);
		}

		[NotNull]
		public List<List<CellMapping>> GroupCells()
		{
			// The stored cells are read but not cleared, so a second call regroups everything
			// added so far.
			List<List<CellMapping>> list = BuildRowGroups(this.cells);
			MergeRowGroups(list);
			return list;
		}

		[NotNull]
		private static List<List<CellMapping>> BuildRowGroups([NotNull] SortedList<CellAddress, CellMapping> list)
		{
			List<List<CellMapping>> list2 = new List<List<CellMapping>>();
			CellMapping previous = null;
			foreach (CellMapping current in list.Values)
			{
				// Runs are found only between neighbours in the comparer's order. For example,
				// A2→E7 followed by B2→F7 joins the run, but A2→E7 followed by B2→G7 starts a new
				// one because the linked column does not step by one.
				if (previous != null && previous.GetKeyCell().GetSheet() == current.GetKeyCell().GetSheet() && previous.GetKeyCell().GetRow() == current.GetKeyCell().GetRow() && previous.GetKeyCell().GetColumn() == current.GetKeyCell().GetColumn() - 1 && previous.GetLinkedCell().GetSheet() == current.GetLinkedCell().GetSheet() && previous.GetLinkedCell().GetRow() == current.GetLinkedCell().GetRow() && previous.GetLinkedCell().GetColumn() == current.GetLinkedCell().GetColumn() - 1)
				{
					previous = current;
					list2[list2.Count - 1].Add(previous);
				}
				else
				{
					previous = current;
					list2.Add(new List<CellMapping>
					{
						previous
					});
				}
			}
			return list2;
		}

		private static void MergeRowGroups([NotNull] IList<List<CellMapping>> groups)
		{
			for (int i = 0; i < groups.Count; i++)
			{
				int count = groups[i].Count;
				// num and num2 are the next rows expected on the key and linked side. A run
				// starting at row 3 accepts one at row 4, and then one at row 5.
				int num = groups[i][0].GetKeyCell().GetRow() + 1;
				int num2 = groups[i][0].GetLinkedCell().GetRow() + 1;
				for (int j = i + 1; j < groups.Count; j++)
				{
					// The run must match in sheet, width and starting column on both the key and
					// linked side, so merged groups stay rectangular.
					if (groups[j].Count == count && groups[j][0].GetKeyCell().GetSheet() == groups[i][0].GetKeyCell().GetSheet() && groups[j][0].GetLinkedCell().GetSheet() == groups[i][0].GetLinkedCell().GetSheet() && groups[j][0].GetKeyCell().GetRow() == num && groups[j][0].GetKeyCell().GetColumn() == groups[i][0].GetKeyCell().GetColumn() && groups[j][0].GetLinkedCell().GetRow() == num2 && groups[j][0].GetLinkedCell().GetColumn() == groups[i][0].GetLinkedCell().GetColumn())
					{
						groups[i].AddRange(groups[j]);
						num++;
						num2++;
						// j-- after RemoveAt stops the loop from skipping the run that shifts down
						// into index j.
						groups.RemoveAt(j);
						j--;
					}
				}
			}
		}

		public CellGroupCollector()
		{
			this.cells = new SortedList<CellAddress, CellMapping>(new CellReferenceComparer());
		}

		[NotNull]
		private readonly SortedList<CellAddress, CellMapping> cells;
	}
}
