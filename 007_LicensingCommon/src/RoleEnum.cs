namespace LicensingCommon {
	/// <summary>
	/// Roles
	/// </summary>
	/// <permission cref="System.Security.PermissionSet">Public</permission>
	public enum RoleEnum {		
		/// <summary>ReadWrite</summary> 
		Write = 2,

		/// <summary>Read</summary>
		Read = 1
	}
}
