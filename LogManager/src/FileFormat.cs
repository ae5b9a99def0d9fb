namespace LogManager
{
	/// <summary>
	/// Format to be used to record messages to a file
	/// </summary>
	public enum FileFormat
	{
		/// <summary>
		/// Messages are recorded in a Xml document
		/// </summary>
		Xml,
		/// <summary>
		/// Messages are recorded in a textdocument
		/// </summary>
		Text
	}
}
