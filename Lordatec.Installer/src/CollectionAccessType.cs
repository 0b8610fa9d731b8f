using System;

namespace Lordatec.Installer
{
	/// <summary>
	/// Specifies the kinds of actions that can be performed on a collection.
	/// </summary>
	[Flags]
	public enum CollectionAccessType
	{
		/// <summary>
		/// No information available.
		/// </summary>
		None = 0,
		/// <summary>
		/// Methods for read access to collection content.
		/// </summary>
		Read = 1,
		/// <summary>
		/// Methods that change collection content.
		/// </summary>
		ModifyExistingContent = 2,
		/// <summary>
		/// Methods that change collection content, including adding new content.
		/// </summary>
		UpdatedContent = ModifyExistingContent | 4
	}
}
