using SolvaTra.Common.Enums;
using System;

namespace SolvaTra.Common.Objects
{
	/// <summary>
	/// One outcome record on an item: its type, id, note, owner, creation date, sharing state,
	/// participants and URLs.
	/// </summary>
	public class Outcome
	{
		public Outcome(OutcomeTypes outcomeType, long outcomeId, bool canRemoveOutcome, string note, int[] successorOutcomeTypes, JivePerson owner,
			DateTime creationDate, bool isShared, JivePerson[] participants, string conversationUrl, string outdatedUrl)
		{
			OutcomeType = outcomeType;
			OutcomeId = outcomeId;
			Note = note;
			SuccessorOutcomeTypes = successorOutcomeTypes;
			Owner = owner;
			CreationDate = creationDate;
			IsShared = isShared;
			Participants = participants;
			ConversationUrl = conversationUrl;
			OutdatedUrl = outdatedUrl;
			CanRemoveOutcome = canRemoveOutcome;
		}

		public OutcomeTypes OutcomeType { get; private set; }
		public long OutcomeId { get; private set; }
		public string Note { get; private set; }
		/// <summary>
		/// Unlike the other properties, this one has a public setter, so the allowed successor
		/// types can be replaced after construction.
		/// </summary>
		public int[] SuccessorOutcomeTypes { get; set; }
		public JivePerson Owner { get; private set; }
		public DateTime CreationDate { get; private set; }
		public bool IsShared { get; private set; }
		public JivePerson[] Participants { get; private set; }
		public string ConversationUrl { get; private set; }
		public string OutdatedUrl { get; private set; }
		public bool CanRemoveOutcome { get; private set; }
	}
}
