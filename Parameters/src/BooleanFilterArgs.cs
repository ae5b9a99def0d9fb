/*
 * Settings for a yes/no filter: whether filtering is on, and whether matching values must be true
 * or false.
 */
using System;
using System.Windows.Forms;

namespace Parameters
{
	/// <summary>
	/// Contains filtering options for boolean parameters
	/// </summary>
	[Serializable]public class BooleanFilterArgs
	{
		/// <summary>
		/// Activate/deactivate this filter
		/// </summary>
		public bool Activated;
		/// <summary>
		/// The condition of filtering, if the filter is activated. Can be <i>true</i> or <i>false</i>
		/// </summary>
		public bool Condition;
		/// <summary>
		/// A BooleanFilterArgs constructor
		/// </summary>
		public BooleanFilterArgs()
		{
			// By default the filter is off, with "true" preselected as the condition.
			Activated = false;
			Condition = true; 
		}
	}
}
