/*
 * Turns the base map-view input handling into box zooming and map sliding, and shows a cross
 * cursor while the handler is active. A left drag with Shift held shows a black rubber rectangle
 * anchored where the button went down. On release, the view is re-centred on that rectangle and
 * its scale is changed to fit the box. A left drag without Shift hands the motion to the view's
 * sliding mode.
 */
using System;
using System.Collections.Generic;
using System.Drawing;
using System.Windows.Forms;

namespace AlnoRex
{
	// this is a default event handler for MapView, which provides the following functionality
	// Declares built-in RubberItem, like a dragging rectangle
	// Controls dragging/drawing operations
	public class MapViewDefaultEventHandler : MapViewEventHandler
	{
		/// <summary>
		/// One rectangle instance is reused for every Shift drag. It is added to DragRubberItems
		/// when the drag starts and removed again when it is dropped.
		/// </summary>
		RectangleRubberItem m_rectRubber = null;

		public MapViewDefaultEventHandler()
		{
			m_rectRubber = new RectangleRubberItem();
			m_rectRubber.Color = Color.Black;
		}

		#region Overridden Methods
		public override void OnStart(string args)
		{
			View.Cursor = Cursors.Cross;
		}

		public override void OnExit()
		{
			View.Cursor = Cursors.Default;
			base.OnExit();
		}

		public override void OnDragStart(Object sender, MouseEventArgs e, Point pos)
		{
			base.OnDragStart(sender, e, pos);

			// Only the left button reacts. Any other button starts no drag action.
			if (e.Button == MouseButtons.Left)
			{
				Keys keys = Control.ModifierKeys;
				if ((keys & Keys.Shift) == Keys.Shift)
				{
					// The anchor is in map coordinates, taken from the press recorded by the base
					// OnMouseDown.
					m_rectRubber.X = DownMapPos.X;
					m_rectRubber.Y = DownMapPos.Y;
					DragRubberItems.Add((RubberItem)m_rectRubber);
				}
				else
					View.StartMapSliding(pos.X, pos.Y);
            }
        }

		public override void OnDragDrop(Object sender, MouseEventArgs e)
		{
			base.OnDragDrop(sender, e);
			
			MapView view = View;
			// Only the Shift case adds a rubber item, so a sliding drag has an empty list and
			// skips the zoom.
			if (view != null && DragRubberItems.Count > 0) // if drawing a rubber band
			{
				DragRubberItems.Remove((RubberItem)m_rectRubber);

				PointF currMapPos = view.ScreenToSystem(e.X, e.Y);
				PointF downMapPos = view.ScreenToSystem(DownPos.X, DownPos.Y);
				
				// take the center of the rectangle
				view.ViewArea.X = 0.5 * (downMapPos.X + currMapPos.X);
				view.ViewArea.Y = 0.5 * (downMapPos.Y + currMapPos.Y);

				// calculate the bigger zoom factor
				double xRatio = Math.Abs(downMapPos.X - currMapPos.X);
				double yRatio = Math.Abs(downMapPos.Y - currMapPos.Y);

				double[] bounds = view.GetViewBounds();
				// GetViewBounds yields eight values. The width and height are each averaged over
				// two opposite edges.
				double viewWidth = 0.5 * (Math.Abs(bounds[2] - bounds[0]) + Math.Abs(bounds[4] - bounds[6]));
				double viewHeight = 0.5 * (Math.Abs(bounds[7] - bounds[1]) + Math.Abs(bounds[5] - bounds[3]));

				// For example, a 100 by 50 box in a 400 by 400 view gives ratios 0.25 and 0.125,
				// so Scale is multiplied by 0.25. Taking the larger ratio keeps the whole box in
				// view.
				view.ViewArea.Scale *= Math.Max(xRatio / viewWidth, yRatio / viewHeight);

				view.Redraw();
			}
		}
		#endregion
	}
}
