namespace WELVATOR.ServiceClasses
{
	/// <summary>
	/// Priority of a status message.
	/// </summary>
	public enum StatusMessagePriority
	{
		/// <summary>
		/// MP_NORMAL is 0, the default of an unset priority.
		/// </summary>
		MP_NORMAL
	}
}
