/*
 * Base input handler that a MapView forwards its mouse and keyboard events to. A press records
 * screen and map positions. Moving more than a few pixels while the button is held turns the press
 * into a drag and calls OnDragStart once. Release then calls OnDragDrop or OnClick. While rubber
 * items are listed, each move refreshes the view, so its painting can call DrawRubber. Arrow keys
 * and Z pan and zoom the view directly. View must be set before any event arrives, because these
 * methods dereference it.
 */
using System;
using System.Collections.Generic;
using System.Windows.Forms;
using System.Drawing;

namespace AlnoRex
{
	/// <summary>
	/// Base handler for mouse and keyboard input of a MapView.
	/// </summary>
	public class MapViewEventHandler
	{
		/// <summary>
		/// Movement tolerance in pixels on each axis. Within it, a press still counts as a click.
		/// </summary>
		private const int ctClickBand = 5;

		protected Point DownPos;
		protected Point CurrPos;
		protected PointF DownMapPos;
		protected PointF CurrMapPos;

		protected bool IsDrag = false;
		protected List<RubberItem> DragRubberItems = new List<RubberItem>();
		protected List<RubberItem> MoveRubberItems = new List<RubberItem>();

		/// <summary>
		/// Set by OnMouseDown and cleared by OnMouseUp. Move and up events without a preceding
		/// press are ignored.
		/// </summary>
		protected bool m_mouseDown;

		#region Properties
		MapView m_view = null;
		public MapView View
		{
			get
			{
				return m_view;
			}
			set
			{
				m_view = value;
			}
		}
		#endregion

		#region Methods
		public MapViewEventHandler()
		{
		}

		public virtual void OnStart(string args)
		{
		}

		public virtual void OnExit()
		{
			DragRubberItems.Clear();
			MoveRubberItems.Clear();
		}

		public virtual void OnMouseClick(object sender, EventArgs e)
		{
		}

		public virtual void OnMouseDoubleClick(Object sender, EventArgs e)
		{
		}

		public virtual void OnMouseDown(Object sender, MouseEventArgs e)
		{
			DownPos = e.Location;
			DownMapPos = View.ScreenToSystem(e.X, e.Y);
			m_mouseDown = true;
			IsDrag = false;
		}

		public virtual void OnMouseMove(Object sender, MouseEventArgs e)
		{
			// The IsDrag test makes OnDragStart fire only once per press.
			if (m_mouseDown && !IsDrag)
			{
				CurrPos = e.Location;
				CurrMapPos = View.ScreenToSystem(e.X, e.Y);

				// With a press at (10,10), a move to (14,13) stays a click. A move to (16,10)
				// starts a drag.
				if (Math.Abs(CurrPos.X - DownPos.X) > ctClickBand || Math.Abs(CurrPos.Y - DownPos.Y) > ctClickBand)
				{
					IsDrag = true;
					OnDragStart(sender, e, DownPos);
				}
			}

			// Refreshing repaints the rubber items so they follow the cursor.
			if (DragRubberItems.Count > 0 || MoveRubberItems.Count > 0)
				View.Refresh();
		}

		public virtual void OnMouseUp(Object sender, MouseEventArgs e)
		{
			if (m_mouseDown)
			{
				m_mouseDown = false;
				if (IsDrag)
					OnDragDrop(sender, e);
				else
					OnClick(sender, e);
			}
		}

		public virtual void OnMouseWheel(Object sender, MouseEventArgs e)
		{
		}

		public virtual void OnMouseHover(Object sender, EventArgs e)
		{
		}

		public virtual void OnKeyDown(Object sender, KeyEventArgs e)
		{
			MapView view = View;

			// The arrow keys pass MoveView the midpoint of the matching view edge. Z calls
			// ZoomView at the view centre with true, or with false when Shift is held.
			switch ((int)e.KeyCode)
			{
			    case 37: // left arrow
			        view.MoveView(0, view.Height / 2);
			        break;
			    case 39: // right arrow
			        view.MoveView(view.Width, view.Height / 2);
			        break;
			    case 38: // up arrow
			        view.MoveView(view.Width / 2, 0);
			        break;
			    case 40: // down arrow
			        view.MoveView(view.Width / 2, view.Height);
			        break;
			    case 90: // z/Z
			        if (e.Shift)
			            view.ZoomView(false, view.Width / 2, view.Height / 2);
			        else
			            view.ZoomView(true, view.Width / 2, view.Height / 2);
			        break;
			}
		}

		public virtual void OnKeyUp(Object sender, KeyEventArgs e)
		{
		}

		public virtual void OnKeyPress(Object sender, KeyPressEventArgs e)
		{
		}

		public virtual void OnDragStart(Object sender, MouseEventArgs e, Point pos)
		{
		}

		public virtual void OnDragDrop(Object sender, MouseEventArgs e)
		{
		}

		public virtual void OnClick(Object sender, MouseEventArgs e)
		{
		}

		public virtual void OnString(string input)
		{
		}

		/// <summary>
		/// Draws every drag item and then every move item. The sender must be the MapView, because
		/// it is cast without a check.
		/// </summary>
		public void DrawRubber(Object sender, Graphics g, Point cursorPos)
		{
			MapView view = (MapView)sender;

			foreach (RubberItem item in DragRubberItems)
			{
				RubberItem ri = (RubberItem)item;
				ri.DrawRubber(view, g, cursorPos);
			}
			foreach (RubberItem item in MoveRubberItems)
			{
				RubberItem ri = (RubberItem)item;
				ri.DrawRubber(view, g, cursorPos);
			}
		}

		#endregion		
	}
}
