/*
 * Enums for JetBrains code annotation attributes.
 */
using System;

namespace JetBrains.Annotations
{
	public enum AssertionConditionType
	{
		IS_TRUE = 0,
		IS_FALSE = 1,
		IS_NULL = 2,
		IS_NOT_NULL = 3,
	}

	[Flags]
	public enum ImplicitUseKindFlags
	{
		/// <summary>
		/// This equals 7; a member may refer to members declared after it.
		/// </summary>
		Default = Access | Assign | InstantiatedWithFixedConstructorSignature,
		Access = 1,
		Assign = 2,
		InstantiatedWithFixedConstructorSignature = 4,
		InstantiatedNoFixedConstructorSignature = 8,
	}

	[Flags]
	public enum ImplicitUseTargetFlags
	{
		Default = Itself,
		Itself = 1,
		Members = 2,
		/// <summary>
		/// This equals 3, combining Itself and Members.
		/// </summary>
		WithMembers = Itself | Members
	}
}
