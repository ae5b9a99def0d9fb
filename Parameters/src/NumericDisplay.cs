/*
 * Enumerates the display styles, button looks, button cursors and gauge shapes for numeric values.
 */
namespace Parameters
{
	using System;

	

	[Serializable]
	public enum NumericButtonCursor
	{
		Dot,
		Switch
	}

	[Serializable]
	public enum NumericButtonType
	{
		Normal,
		Metal
	}

	[Serializable]
	public enum NumericDisplay
	{
		Field,
		Slider,
		Hexadecimal,
		Button,
		Gauge
	}

	
	[Serializable]
	public enum GaugeType
	{
		Linear,
		GradientLinear,
		Circular
	}

}
