using WixSharp;

namespace Lordatec.Installer.Builder
{
	/// <summary>
	/// A bundle search that sets the variable <see cref="Name"/>, used as an asset's detect condition.
	/// </summary>
	public sealed class DetectCondition
	{
		/// <summary>
		/// Initializes a new instance of the <see cref="DetectCondition"/> class.
		/// </summary>
		public DetectCondition(string name, WixEntity condition)
		{
			Name = name;
			Condition = condition;
		}

		/// <summary>
		/// Name of the variable the search sets.
		/// </summary>
		public string Name { get; }

		/// <summary>
		/// The search, added to the bundle.
		/// </summary>
		public WixEntity Condition { get; }
	}
}
