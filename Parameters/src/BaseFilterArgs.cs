/*
 * Holds serializable filter settings: condition text, case and regex flags, and a mode.
 */
using System;

namespace Parameters;

[Serializable]
public class BaseFilterArgs
{
	public string Condition;

	public bool MatchCase;

	public bool UseRegExp;

	public BaseFilterMode Mode;

	/// <summary>
	/// Defaults to case-insensitive plain-text matching, deactivated; Condition stays null.
	/// </summary>
	public BaseFilterArgs()
	{
		MatchCase = false;
		UseRegExp = false;
		Mode = BaseFilterMode.Deactivated;
	}
}
