namespace LogManager
{
	/// <summary>
	/// Level of urgency of a message, use both for message icon and for control of the flow
	/// </summary>
	public enum ErrorLevel
	{
		Confirmation = 16,
		Question = 8,
		Info = 4,
		Warning = 2,
		Error = 1
	}
}
