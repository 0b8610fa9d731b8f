using System;

namespace Lordatec.Installer
{
	/// <summary>
	/// Flags to describe what exactly is marked as implicitly used.
	/// </summary>
	[Flags]
	public enum ImplicitUseTargetFlags
	{
		/// <summary>
		/// Default value for ImplicitUseAttribute.
		/// </summary>
		Default = Itself,

		/// <summary>
		/// The entity marked with ImplicitUseAttribute.
		/// </summary>
		Itself = 1,

		/// <summary>
		/// Members of entity marked with ImplicitUseAttribute.
		/// </summary>
		Members = 2,

		/// <summary>
		/// Entity marked with ImplicitUseAttribute and its members.
		/// </summary>
		WithMembers = Itself | Members,

		/// <summary>
		/// WithInheritors.
		/// </summary>
		WithInheritors = 4,
	}
}
