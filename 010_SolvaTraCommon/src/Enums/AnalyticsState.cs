/*
 * Bit flags for features and actions, one bit each, so several combine with bitwise OR, for
 * example Reply | Share = 6; None is zero.
 */
using System;

namespace SolvaTra.Common.Enums
{
	[Flags]
	public enum AnalyticsState
	{
		None				= 0,
		JiveAccount			= 1,
		Reply				= 2,
		Share				= 4,
		Discussion			= 8,
		StatusUpdate		= 16,
		DirectMessage		= 32,
		UploadAttachments	= 64,
		IndexingEnabled		= 128,
		FullSocialBarVisible= 256,
		MiniSocialBarVisible= 512,
		SocialAccount		= 1024,
		ProducteevAccount	= 2048,
		Convert				= 4096,
		ProducteevContentCreated	= 8192,
		ViewStreams			= 16384,
		ViewTasksInMail		= 32768,
		ViewTasksInCalendar	= 65536,
		JviewShown			= 131072,
		SuperSearch			= 262144,
		DashboardVisible	= 524288,
		/// <summary>
		/// From here the values are written in hex but continue the same doubling: 524288 is
		/// 0x80000, so this is 0x100000.
		/// </summary>
		PublishNew          = 0x100000,
		PublishUpdate       = 0x200000,
		OpenFromJive        = 0x400000,
		OpenFromMetadata    = 0x800000,
		Merge				= 0x01000000,
		Revert				= 0x02000000,
		OpenVersion			= 0x04000000
	};
}
