using System.Drawing.Drawing2D;
using System.Windows.Forms;
namespace BrileBex
{
	internal enum LayerMode	//how multiple curves are shown
	{
		Standalone=0,//curves side by side
		Stacked,	//curves put one on top of other
		Merged,		//curves drawn on the same height
		Superimposed
	}
	internal enum SensitiveDirection
	{
		None=0,
		Left=1,
		Top=3,
		Right=2,
		Bottom=4
	}

	internal enum AxisAlignment
	{
		Left=0,
		Right=1,
		Top=2,
		Bottom=3,
		AlignedToOriginX=4,
		AlignedToOriginY=5,
	}


	/// <summary>
	/// Determines the specified draw method to be used by a given point set.
	/// </summary>
	internal enum TracerIdent
	{
		Dots=0,
		Curve=1,
		Bars=2,
	}

	internal enum DimmerMode
	{
		MakeTransparent = 0,
		MakeOpaque = 1,
		Deactivated = 2
	}

	public enum ScrollOrientation
	{
		Horizontal=0,
		Vertical=1,

	}//used by various objects

	//different modes for the MultiScroller
	internal enum MultiPageStyle	//how the pages are positioned and resized within the chart
	{
		ClassicFolder=0,	 //classic folder representation with tabs and whatnot
		ScrollingPages,	//the pages are zoomed out, with the current one focused on the screen (floating sheets of paper)
		FadeAway,			//the pages fade away when they are no longer active
		ScrollAndFade,		//the pages scroll while the fading effect applies as well
	}
	internal enum ClassicTabsPosition
	{
		Left,
		Right,
		Top,
		Bottom
	}
}
