namespace Lordatec.Installer
{
	/// <summary>
	/// Actions that can be checked on a variable.
	/// </summary>
	public enum AssertionConditionType
	{
		/// <summary>
		/// Is true.
		/// </summary>
		IS_TRUE,
		/// <summary>
		/// Is false.
		/// </summary>
		IS_FALSE,
		/// <summary>
		/// Is null.
		/// </summary>
		IS_NULL,
		/// <summary>
		/// Is not null.
		/// </summary>
		IS_NOT_NULL
	}
}
