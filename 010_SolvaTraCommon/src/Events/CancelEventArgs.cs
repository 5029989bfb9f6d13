/*
 * Event data a handler can use to ask the raiser to cancel by setting Cancel to true.
 */
using System;

namespace SolvaTra.Common.Events
{
	public class CancelEventArgs : EventArgs
	{
		public bool Cancel { get; set; }
	}
}
