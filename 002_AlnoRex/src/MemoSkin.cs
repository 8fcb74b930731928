/*
 * An on-map button that adds memo points by dragging. A press captures the mouse, and moving
 * outside the button shows the memo cursor. A release adds a point object and a matching marker to
 * the current map, but only when that map is an InfoMapSource. Releasing inside the button places
 * the memo at the view area origin; releasing elsewhere uses the pointer position converted to map
 * coordinates. The button's bounds are recomputed whenever the view is resized.
 */
using System;
using System.Drawing;
using System.Windows.Forms;
using AlnoRex.CtrlHelpers;
using AlnoRex.Markers;
using AlnoRex.Properties;

namespace AlnoRex {
	public class MemoSkin : SkinItem {

		private Point m_memoIconDownPos;
		/// <summary>
		/// Set on mouse down and cleared on mouse up. Moves and releases act as a drag only while
		/// it is set.
		/// </summary>
		bool m_isMemoIconDowned = false;

		private Icon m_memoIcon = null;
		private Cursor m_memoCursor = null;

		public MemoSkin(MapView view)
			: base(view) {

			m_memoIcon = Resources.ArrowMemo64;
			// The cursor is built from the icon's handle, so Dispose releases the cursor before
			// the icon.
			m_memoCursor = new Cursor(m_memoIcon.Handle);
			UpdateBounds();
		}

		public override void Dispose() {
			m_memoCursor.Dispose();
			m_memoIcon.Dispose();
		}

		public override void OnViewResize() {
			UpdateBounds();
		}

		private void UpdateBounds() {
			int bs = SkinItem.DefaultButtonSize;
			int ms = SkinItem.DefaultMarginSize;

			// In views 400 pixels tall or less the button sits one margin below the vertical
			// middle; in taller views it sits one margin above it. In both cases it is one margin
			// from the right edge.
			if(View.Height <= 400)
				this.Bounds = new Rectangle(View.Width - bs - ms, View.Height / 2 + ms, bs, bs);
			else
				this.Bounds = new Rectangle(View.Width - bs - ms, View.Height / 2 - bs - ms, bs, bs);
		}

		public override void DrawSkin(Graphics g) {
			if(!Visible)
				return;

			Bitmap bmp = Resources.ButtonGray;
			if(bmp != null) {
				AlnoRex.CtrlHelpers.Image.DrawImageButton(g, bmp, Bounds, "", Color.Black
					, View.Font, ContentAlignment.MiddleCenter);
				// Each bitmap is disposed right after drawing and fetched again on the next paint.
				bmp.Dispose();
			}

			bmp = Resources.MemoIcon64;
			if(bmp != null) {
				int bs = SkinItem.DefaultButtonSize;
				// Centres the icon in Bounds; with the square of side bs set by UpdateBounds, both
				// offsets are 0.
				g.DrawImage(bmp, Bounds.Left + (Bounds.Width - bs) / 2, Bounds.Top + (Bounds.Height - bs) / 2, bs, bs);
				bmp.Dispose();
			}
		}

		public override void OnMouseDown(MouseEventArgs e) {

			Captured = true;

			m_isMemoIconDowned = true;
			m_memoIconDownPos.X = e.X;
			m_memoIconDownPos.Y = e.Y;
		}
		public override void OnMouseMove(MouseEventArgs e) {
			if(m_isMemoIconDowned && (!Bounds.Contains(e.X, e.Y))) {
				Cursor.Current = m_memoCursor;
			}
			else {
				Cursor.Current = Cursors.Cross;
			}
		}
		public override void OnMouseUp(MouseEventArgs e) {
			Captured = false;
			Cursor.Current = Cursors.Cross;

			if(m_isMemoIconDowned) {
				MapSource map = GIS.Maps.Current;
				if(map is InfoMapSource) {
					GeoPoint pt = new GeoPoint();
					PointF sp;
					// A release without leaving the button gives no drop position, so the view
					// area origin is used.
					if(Bounds.Contains(e.X, e.Y)) {
						pt.X = View.ViewArea.X;
						pt.Y = View.ViewArea.Y;
					}
					else {
						sp = View.ScreenToSystem(e.X, e.Y);
						pt.X = sp.X;
						pt.Y = sp.Y;
					}
					// The extended attributes hold the creation time as text, followed by an empty
					// entry.
					pt.ExtAttrs = new System.Collections.ArrayList();
					pt.ExtAttrs.Add(DateTime.Now.ToString());
					pt.ExtAttrs.Add("");


					// The object is added first so that its ID can be stored on the marker, which
					// ties the marker to that map object.
					GeoObjID objID = map.AddGeoObject(pt);

					InfomationMarker ii = new InfomationMarker();
					ii.X = pt.X;
					ii.Y = pt.Y;
					ii.Comment = "";
					ii.ObjID = objID;
					map.Markers.Add(ii);

					View.Redraw();
				}
				// Cleared only inside this branch, so a release with no press before it changes
				// only the cursor and capture.
				m_isMemoIconDowned = false;
			}
		}

		private void AddMemo() {
		}

		private void memoIconMenuAdd_Click(object sender, EventArgs e) {
		}

		private void memoIconMenuEdit_Click(object sender, EventArgs e) {
		}

		private void memoIconMenuDelete_Click(object sender, EventArgs e) {
		}
	}
}
