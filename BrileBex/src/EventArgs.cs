using System;
using System.Drawing;

namespace BrileBex
{
	/// <summary>
	/// A moveable control was dragged: NewLocation is where it now lies in its parent
	/// </summary>
	internal class ControlMovedEventArgs : EventArgs
	{
		public PointF NewLocation;

		public ControlMovedEventArgs(PointF new_location)
		{
			NewLocation = new_location;
		}
	}

	/// <summary>
	/// A scrollable control was scrolled: NewLocation is its new scroll value
	/// </summary>
	internal class ScrollValueChangedEventArgs : EventArgs
	{
		public PointF NewLocation;

		public ScrollValueChangedEventArgs(PointF new_location)
		{
			NewLocation = new_location;
		}
	}

	internal class SensitiveAreaEventArgs : EventArgs
	{
	}

	/// <summary>
	/// A tab was clicked (or removed): TabIndex is its position among the tabs
	/// </summary>
	internal class TabEventArgs : EventArgs
	{
		private int tab_index;
		public int TabIndex { get { return tab_index; } }

		public TabEventArgs(int idx)
		{
			tab_index = idx;
		}
	}
}
