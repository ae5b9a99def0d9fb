/*
 * Pairs a previous and a new string value, both set by the constructor.
 */
namespace Parameters;

public class ParameterValueChangedEventArgs
{
	public string PreviousValue;

	public string NewValue;

	public ParameterValueChangedEventArgs(string Old, string New)
	{
		PreviousValue = Old;
		NewValue = New;
	}
}
