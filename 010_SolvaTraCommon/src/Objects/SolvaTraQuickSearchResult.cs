/*
 * Abstract base for quick-search hits: subclasses supply the result type and the underlying
 * object, and the base only stores an identifier string.
 */
using System;
using System.Runtime.CompilerServices;
using SolvaTra.Common.Interfaces;

namespace SolvaTra.Common.Objects
{
	public abstract class SolvaTraQuickSearchResult : ISolvaTraObject
	{
		private string objectId;

		public abstract ISolvaTraObject GetObject();

		public abstract Type ResultType { get; }

		/// <summary>
		/// Starts null, and nothing here checks it or ties it to GetObject.
		/// </summary>
		public string ObjectId
		{
			[MethodImpl(MethodImplOptions.NoInlining)]
			get
			{
				return objectId;
			}
			[MethodImpl(MethodImplOptions.NoInlining)]
			set
			{
				objectId = value;
			}
		}

		[MethodImpl(MethodImplOptions.NoInlining)]
		protected SolvaTraQuickSearchResult()
		{
		}
	}
}
