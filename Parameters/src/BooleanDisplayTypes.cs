/*
 * Lists the visual styles in which a boolean value can be shown.
 */
namespace Parameters
{
	public enum BooleanDisplayTypes
	{
		Checkbox,
		Switch,
		SwitchWithLed,
		Led,
		SlidingSwitch
	}

}
