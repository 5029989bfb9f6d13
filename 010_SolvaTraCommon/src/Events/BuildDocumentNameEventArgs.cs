/*
 * Event data for building a document name: Name starts equal to NameByUser, and a handler may
 * replace Name and set Handled.
 */
using System;

namespace SolvaTra.Common.Events
{
	public class BuildDocumentNameEventArgs : EventArgs
	{
		public BuildDocumentNameEventArgs(string nameByUser)
		{
			Handled = false;
			NameByUser = Name = nameByUser;
		}

		public bool Handled { get; set; }
		public string Name { get; set; }
		/// <summary>
		/// The setter is private, so this keeps the constructor's value even after Name is
		/// replaced.
		/// </summary>
		public string NameByUser { get; private set; }
	}
}
