namespace LicensingCommon
{
	using System;

	/// <summary>
	/// The type of license
	/// </summary>
	/// <permission cref="System.Security.PermissionSet">Publicly available, just a enum ...</permission>
	[Serializable]
	public enum LicenseType
	{
		/// <summary>Regular license</summary>
		Regular = 1,
		/// <summary>Temporary license</summary>
		Trial = 3,
		/// <summary>Community license (one year)</summary>
		Community
	}
}
