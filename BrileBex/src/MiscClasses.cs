using System.Drawing;
using System.Windows.Forms;
using System.Drawing.Drawing2D;

namespace BrileBex
{
	internal struct SensitiveOptions	//where the area of sensitivity is located and its extension
	{
		public SensitiveDirection Direction;
		public int MaxStrength;
		public bool MustClick;
	}



	/// <summary>
	/// update its location and size
	/// </summary>
	internal delegate void ControlMovedEventHandler(object sender, ControlMovedEventArgs e);
	internal delegate void SensitiveAreaEventHandler(object sender, SensitiveAreaEventArgs e);
	internal delegate void ScrollValueChangedEventHandler(object sender, ScrollValueChangedEventArgs e);
	public delegate void SliceClickedEventHandler(object sender, Slice s);

	internal struct PageHandler
	{
		public IControl Page;
		public float angle;	//angle along the X axis
		public float zoom;	//[-1 1] with 0 being the actual size of the page
		public PointF Location;	//in worldwide coordinates OpenGl can deal with.
		public bool CanBeRemoved; //this page cannot be taken off
		public string Title;	//if,not null, it is the tab name

	}

	internal enum ScrollDirections
	{
		Horizontal=0,
		Vertical=1,
		Both=2,
		None=3
	}
	internal enum ScrollDirection
	{
		Left=0,
		Right=1,
	}
	//---------------------------------------------------------------------------------------------------
	internal delegate void ScrollerHandler();

}
