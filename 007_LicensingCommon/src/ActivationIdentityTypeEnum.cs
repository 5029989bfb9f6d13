namespace LicensingCommon
{
	/// <summary>
	///   Activation Identity type
	/// </summary>
	public enum ActivationIdentityTypeEnum
	{
		/// <summary> Domain </summary> 
		Domain = 1,
		/// <summary> Email </summary> 
		Email
	}
}
