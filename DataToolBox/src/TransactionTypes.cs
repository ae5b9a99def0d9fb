using System;

namespace DataToolBox
{
	/// <summary>
	/// Data transactions a renderer is authorized to perform.
	/// </summary>
	[Flags]
	public enum TransactionTypes
	{
		EditModel = 1,
		AddItem = 2,
		RemoveItem = 4,
		EditAttributes = 8,
		All = EditModel | AddItem | RemoveItem | EditAttributes
	}
}
