/*
 * Shows the map view's current date as a half-transparent label in the top-right corner and lets
 * the user change that date with a pop-up MonthCalendar. DrawSkin formats ViewArea.Time and
 * recomputes Bounds on every paint. OnMouseDown places the hidden calendar under those Bounds,
 * preset to the view's date. Picking a date writes it back to ViewArea.Time and redraws the view.
 * Moving the mouse outside the label hides the calendar and releases capture.
 */
using System;
using System.Drawing;
using System.Windows.Forms;

namespace AlnoRex
{
	/// <summary>
	/// DateSkin の概要の説明です。
	/// </summary>
	public class DateSkin : SkinItem
	{
		private Color m_backColor = Color.Lavender;
		private Font m_font = null;
		private MonthCalendar mapCalender = null;

		/// <summary>
		/// クラスのインスタンスを生成する。
		/// </summary>
		/// <param name="view">所属するマップビュー</param>
		public DateSkin(MapView view) : base(view)
		{
			// Created once and reused on every paint, so Dispose must free it.
			m_font = new Font(GIS.Localizer.CurrentFontName, 18, FontStyle.Bold | FontStyle.Italic);

			// The calendar is only parented to the view in OnMouseDown; until then it is a free
			// control that Dispose still owns.
			mapCalender = new MonthCalendar();
			mapCalender.SetDate(DateTime.Today);
			mapCalender.Anchor = (System.Windows.Forms.AnchorStyles.Top | System.Windows.Forms.AnchorStyles.Right);
			// Placeholder position; OnMouseDown always moves the calendar under the label before
			// showing it.
			mapCalender.Location = new System.Drawing.Point(180, 34);
			// Limits the selection to one day, so SelectionStart alone is the picked date in
			// mapCalender_DateChanged.
			mapCalender.MaxSelectionCount = 1;
			mapCalender.Name = "mapCalender";
			mapCalender.TabStop = false;
			mapCalender.TitleBackColor = System.Drawing.Color.Blue;
			mapCalender.Visible = false;
			mapCalender.DateChanged += new System.Windows.Forms.DateRangeEventHandler(mapCalender_DateChanged);
		}

		/// <summary>
		/// クリーンアップ
		/// </summary>
		public override void Dispose()
		{
			if (m_font != null)
				m_font.Dispose();
			if (mapCalender != null)
				mapCalender.Dispose();
		}

		/// <summary>
		/// ビューのリサイズ時の処理
		/// </summary>
		public override void OnViewResize()
		{
			//特になし
		}

		/// <summary>
		/// スキンを描画する。
		/// </summary>
		/// <param name="g">描画グラフィック</param>
		public override void DrawSkin(Graphics g)
		{
			// Bounds is only refreshed here, so while hidden the label keeps its last rectangle
			// for hit testing.
			if (!Visible)
				return;
			MapView view = View;
			string strDisp = String.Format("{0:yyyy年MM月dd日}", view.ViewArea.Time);
			// Non-Japanese locales get a numeric yyyy/MM/dd form instead of the Japanese
			// year/month/day layout.
			if (!GIS.IsLangJp)
				strDisp = String.Format("{0:yyyy/MM/dd}", view.ViewArea.Time);
			SizeF sz = g.MeasureString(strDisp, m_font);

			int height = (int)(m_font.GetHeight() + 0.5);
			int x = DefaultMarginSize;

			// Right-aligned with the margin on both the right and top. For example, with an
			// 800-pixel view and a 150-pixel string, the left edge is 800 - 150 -
			// DefaultMarginSize.
			Bounds = new Rectangle(
				view.Width - (int)(sz.Width + 0.5) - x, x,
				(int)(sz.Width + 0.5), height);

			// Alpha 128 keeps the map visible through the label.
			SolidBrush brush = new SolidBrush(Color.FromArgb(128, m_backColor));
			g.FillRectangle(brush, Bounds);
			brush.Dispose();

			int y = Bounds.Y;
			g.DrawString(strDisp, m_font, Brushes.DarkBlue, Bounds.X, y);
		}

		/// <summary>
		/// マウスのダウン時の処理
		/// </summary>
		/// <param name="e">マウスイベント</param>
		public override void OnMouseDown(MouseEventArgs e) 
		{
			Captured = true;
			// Adds the calendar to the view's controls on each press before positioning it just
			// below the label's bottom-left corner.
			View.Controls.Add(mapCalender);
			mapCalender.Left = Bounds.Left;
			mapCalender.Top = Bounds.Bottom;
			mapCalender.SelectionStart = View.ViewArea.Time;
			mapCalender.Visible = true;
			mapCalender.Show();
		}

		/// <summary>
		/// マウスのムーブ時の処理
		/// </summary>
		/// <param name="e">マウスイベント</param>
		public override void OnMouseMove(MouseEventArgs e)
		{
			// Hides the calendar as soon as the pointer leaves the label's Bounds, even if it is
			// moving onto the calendar itself.
			if (!Bounds.Contains(e.X, e.Y))
			{
				Captured = false;
				mapCalender.Visible = false;
			}
		}

		/// <summary>
		/// カレンダの日付が変更された時の処理
		/// </summary>
		/// <param name="sender"></param>
		/// <param name="e"></param>
		private void mapCalender_DateChanged(object sender, DateRangeEventArgs e)
		{
			// Writes the picked date into the view's time, then redraws so the map and this label
			// reflect it.
			View.ViewArea.Time = mapCalender.SelectionStart;
			View.Redraw();
		}
	}
}
