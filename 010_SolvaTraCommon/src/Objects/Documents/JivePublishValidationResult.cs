/*
 * Carries the outcome of a publish check as a validity flag plus its errors, both settable by
 * whoever builds it.
 */
using System.Collections.Generic;
using SolvaTra.Common.Utilities;

namespace SolvaTra.Common.Objects.Documents
{
	public sealed class JivePublishValidationResult
	{

		public bool IsValid { get; set; }
		public IEnumerable<JivePublishValidationError> Errors { get; set; }

		public override string ToString()
		{
			return string.Format("IsValid {0} Errors {1}", IsValid,Errors.AsSafe().JoinArray());
		}
	}

}
