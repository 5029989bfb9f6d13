namespace SolvaTra.Common.Objects
{
	/// <summary>
	/// Rating figures for an item: whether rating is on, the average and count, and whether and how
	/// the current user rated it.
	/// </summary>
	public class JiveRatingData
	{
		/// <summary>
		/// Values are stored exactly as given; no range checks are made on the rating numbers.
		/// </summary>
		public JiveRatingData(bool ratingEnabled, double averageRating, int ratingCount, bool userRatingAllowed, int userRating)
		{
			RatingEnabled = ratingEnabled;
			AverageRating = averageRating;
			RatingCount = ratingCount;
			UserRatingAllowed = userRatingAllowed;
			UserRating = userRating;
		}

		public bool RatingEnabled { get; private set; }
		public double AverageRating { get; private set; }
		public int RatingCount { get; private set; }
		public bool UserRatingAllowed { get; private set; }
		public int UserRating { get; private set; }
	}
}
