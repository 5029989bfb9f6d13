using SolvaTra.Common.Objects;

namespace SolvaTra.Common.Objects
{
	/// <summary>
	/// Holds people and places from a filtered search, exposed as one combined array.
	/// </summary>
	public class FilteredSpotlightResult
	{
		public JiveContainer[] Places { get; set; }
		public JivePerson[] People { get; set; }

		/// <summary>
		/// Builds a new array on each read, people first and then places. With 2 people and 3
		/// places the result has 5 entries: indexes 0 and 1 hold people, 2 to 4 hold places. A null
		/// array counts as empty.
		/// </summary>
		public JiveObjectBase[] CombinedResults
		{
			get
			{
				if (Count > 0)
				{
					var combinedResults = new JiveObjectBase[Count];
					int i = 0;
					
					if (People != null)
					{
						for (; i < People.Length; i++)
							combinedResults[i] = People[i];
					}

					if (Places != null)
					{
						int j = 0;
						// Loops until the array is full. Count already includes Places.Length, so
						// j runs from 0 to Places.Length - 1.
						while (i < combinedResults.Length)
						{
							combinedResults[i] = Places[j];
							i++;
							j++;
						}
					}

					return combinedResults;
				}

				// An empty array, not null, when both lists are null or empty.
				return new JiveObjectBase[0];
			}
		}

		/// <summary>
		/// The sum of both lengths, with null treated as zero; CombinedResults sizes its array from
		/// this.
		/// </summary>
		public int Count
		{
			get
			{
				var placesCount = Places == null ? 0 : Places.Length;
				var peopleCount = People == null ? 0 : People.Length;
				return placesCount + peopleCount;
			}
		}
	}
}
