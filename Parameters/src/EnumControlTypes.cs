/*
 * Lists the control styles in which an enumerated value can be offered.
 */
namespace Parameters
{
	public enum EnumControlTypes
	{
		ListBox,
		CheckBoxes,
		Buttons
	}

}
