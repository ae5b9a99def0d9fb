namespace DataToolBox
{
	/// <summary>
	/// Kind of element a workspace loads from its definition files.
	/// </summary>
	public enum WorkspaceElementType
	{
		Database,
		Tool,
		Renderer
	}
}
