using System.Drawing;
using System.Windows.Forms;
using System.Collections.Generic;
using System.Drawing.Drawing2D;

namespace BrileBex
{
	/// <summary>
	/// A generic interface that lets a lot of different controls to be implemented.
	/// Page is an IControl. The TabControl is also and IControl. 
	/// </summary>
	internal interface IControl
	{
		Bitmap Bitmap{get;}
		Graphics Graphics{get;}

		void AddControl(IControl c);
		void ClearControls();
		List<IControl> Controls{get;}
		//this events are raised whenever the user does something with the control
		PointF Location{get;set;}
		SizeF Size{get;set;}

		event MouseEventHandler MouseEnter;
		event MouseEventHandler MouseLeave;
		event MouseEventHandler MouseClick;
		event MouseEventHandler MouseMove;

		event InvalidateEventHandler Invalidated;

		void OnMouseEnter(MouseEventArgs e);
		void OnMouseLeave(MouseEventArgs e);
		void OnMouseClick(MouseEventArgs e);
		void OnMouseMove(MouseEventArgs e);
		void OnMouseDown(MouseEventArgs e);
		void OnMouseUp(MouseEventArgs e);

		/// <summary>
		/// Fills the bitmap for further local copying
		/// </summary>
		void PrepareBitmap();
		
		void Refresh(Graphics parent_g);		//Draws itself unto the specified Graphics
	}
	internal interface IMoveable
	{
		event MouseEventHandler MouseDown;	//MouseDown event, if it exists
		event MouseEventHandler MouseUp;	//MouseUp event, if it exists
		event ControlMovedEventHandler Moved;//MouseMove event, generates a ControlMovedEventArgs event

		void OnMouseUp(MouseEventArgs e);
		void OnMouseDown(MouseEventArgs e);
	}

	internal interface IScrollable
	{
		event MouseEventHandler MouseDown;	//MouseDown event, if it exists
		event MouseEventHandler MouseUp;		//MouseUp event, if it exists
		event ScrollValueChangedEventHandler ScrollValueChanged;	//ScrollValueChanged event, if it exists
	
		PointF ScrollValue{get;set;}
		float SpringStrength{get;set;}
		ScrollDirections Directions{get;set;}
		RectangleF Bounds{get;set;}

		void OnMouseUp(MouseEventArgs e);
		void OnMouseDown(MouseEventArgs e);
	}

	//How each DataTracer collection is drawn depends upon its PatternID.
	internal interface ITracer //Those classes implement the various method for drawing dataseries
	{
		Color Color{get;set;}
		TracerIdent ID{get;}

		void StartDrawing(Graphics g);//called at the beginning of any drawing

		void MoveTo(float x, float y);	//Moves the pointer to the specified point
		void DrawTo(float x, float y);
	}

	internal interface IDimmable
	{
		float Transparency{get;set;}//the greater the value, the brighter the olor
		void Dim(float t);
	}

}
