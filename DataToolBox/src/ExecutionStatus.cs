namespace DataToolBox
{
	/// <summary>
	/// State of an action process or of one of its steps.
	/// </summary>
	public enum ExecutionStatus
	{
		Ready,
		Waiting,
		Running,
		Paused,
		Completed,
		Failed,
		Cancelled,
		NotRun
	}
}
