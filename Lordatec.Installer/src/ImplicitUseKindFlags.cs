using System;

namespace Lordatec.Installer
{
	/// <summary>
	///	Flags to mark kind of implicit usage of a marked symbol. 
	/// </summary>
	[Flags]
	public enum ImplicitUseKindFlags
	{
		/// <summary>
		/// Default value for ImplicitUseAttribute and ImplicitUseKindFlags.
		/// </summary>
		Default = Access | Assign | InstantiatedWithFixedConstructorSignature,

		/// <summary>
		/// Access from outside the test assembly.
		/// </summary>
		Access = 1,

		/// <summary>
		/// Only assigned from outside the test assembly.
		/// </summary>
		Assign = 2,

		/// <summary>
		/// Instantiated using constructor with fixed parameter list known at compile time, e.g. void .ctor(string, int).
		/// </summary>
		InstantiatedWithFixedConstructorSignature = 4,

		/// <summary>
		/// Instantiated by the framework (e.g. dependency injection) or dynamically (e.g. using reflection).
		/// </summary>
		InstantiatedNoFixedConstructorSignature = 8,
	}
}
