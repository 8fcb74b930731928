/*
 * Shows the map scale as the number after a fixed "1/" label and lets the user pick a new scale
 * from a context menu. The value follows the map: two static MapView events push the new scale
 * into MapScale when the active view changes or its view area changes. Picking a menu entry goes
 * the other way: it writes the scale into the active view's ViewArea and redraws that view. The
 * handlers hang on static events, so Dispose detaches them; otherwise the event source would keep
 * a reference to the disposed control.
 */
namespace AlnoRex.StdCtrls
{
	using System;
	using System.Drawing;
	using System.Collections;
	using System.ComponentModel;
	using System.Windows.Forms;

	/// <summary>
	/// Summary description for ScaleBox.
	/// </summary>
	public class ScaleBox : System.Windows.Forms.UserControl
	{
		private System.Windows.Forms.ContextMenu contextMenu;
		private System.Windows.Forms.Label label;
		private System.Windows.Forms.Label labelScale;

		/// <summary> 
		/// Required designer variable.
		/// </summary>
		private System.ComponentModel.Container components = null;
		/// <summary>
		/// Scale denominators offered in the context menu, in ascending order; each becomes an
		/// entry labelled "1/" plus the number.
		/// </summary>
		private int[] m_defaultScales = {100, 250, 500,  1000, 1500, 2500, 5000,  
										10000, 25000, 50000, 100000, 250000, 500000, 
										1000000,2500000,5000000};
		private ArrayList m_scales = null;

		public ScaleBox()
		{
			// 
			// このコントロールのホストを利用するためにデザイナ サポートは
			// この呼び出しを必要とします。
			//

			InitializeComponent();
			GIS.ApplyCtrlFont(this);
			// The designer sets the Japanese caption; this replaces it with the English one when
			// the language is not Japanese.
			if (!GIS.IsLangJp) label.Text = "Scale:1/";

			//
			// InitializeComponent を呼び出した後に初期化を追加します
			//
			m_scales = new ArrayList();
			m_scales.AddRange(m_defaultScales);
			// Each menu item's text carries its scale, and menuItem_Click reads the number back
			// out of that text.
			foreach (int scale in m_scales)
				contextMenu.MenuItems.Add("1/" + scale.ToString(),
					new System.EventHandler(menuItem_Click));

			// These are static events, so every ScaleBox instance subscribes on its own and must
			// unsubscribe in Dispose.
			AlnoRex.MapView.ActiveMapViewChanged += 
				new MapView.ActiveMapViewChangedEvent(OnActiveMapViewChanged);
			MapView.ViewAreaChanged += 
				new MapView.ViewAreaChangedEvent(OnMapViewAreaChanged);
		}
		private void OnMapViewAreaChanged(object sender,
			ViewArea oldView, ViewArea newView)
		{
			MapScale = newView.Scale;
			return;
		}
		private void OnActiveMapViewChanged(MapView oldView, MapView newView)
		{
			// A null new view means no view is active any more, and the last shown scale is left
			// as it was.
			if (newView != null)
				MapScale = newView.ViewArea.Scale;
			return;
		}

		/// <summary> 
		/// 使用中のリソースをすべてクリーンアップします。
		/// </summary>
		protected override void Dispose( bool disposing )
		{
			// The handlers are detached before the disposing check, so they are removed on both
			// dispose paths.
			AlnoRex.MapView.ActiveMapViewChanged -= new MapView.ActiveMapViewChangedEvent(OnActiveMapViewChanged);
			MapView.ViewAreaChanged -= new MapView.ViewAreaChangedEvent(OnMapViewAreaChanged);
			if( disposing )
			{
				if(components != null)
				{
					components.Dispose();
				}
			}
			base.Dispose( disposing );
		}

		#region コンポーネント デザイナで生成されたコード
		/// <summary> 
		/// デザイナ サポートに必要なメソッドです。このメソッドの内容を 
		/// コード エディタで変更しないでください。
		/// </summary>
		private void InitializeComponent()
		{
			this.label = new System.Windows.Forms.Label();
			this.contextMenu = new System.Windows.Forms.ContextMenu();
			this.labelScale = new System.Windows.Forms.Label();
			this.SuspendLayout();
			// 
			// label
			// 
			this.label.AutoSize = true;
			this.label.ContextMenu = this.contextMenu;
			this.label.Dock = System.Windows.Forms.DockStyle.Left;
			this.label.Location = new System.Drawing.Point(0, 0);
			this.label.Name = "label";
			this.label.Size = new System.Drawing.Size(85, 27);
			this.label.TabIndex = 1;
			this.label.Text = "縮尺：1/";
			this.label.TextAlign = System.Drawing.ContentAlignment.MiddleLeft;
			// 
			// labelScale
			// 
			this.labelScale.Dock = System.Windows.Forms.DockStyle.Fill;
			this.labelScale.Location = new System.Drawing.Point(85, 0);
			this.labelScale.Name = "labelScale";
			this.labelScale.Size = new System.Drawing.Size(85, 30);
			this.labelScale.TabIndex = 2;
			this.labelScale.Text = "1";
			this.labelScale.TextAlign = System.Drawing.ContentAlignment.MiddleLeft;
			this.labelScale.Click += new System.EventHandler(this.ScaleBox_Click);
			// 
			// ScaleBox
			// 
			this.Controls.Add(this.labelScale);
			this.Controls.Add(this.label);
			this.Font = new System.Drawing.Font("メイリオ", 9F, System.Drawing.FontStyle.Regular, 
				System.Drawing.GraphicsUnit.Point, ((System.Byte)(128)));
			this.Name = "ScaleBox";
			this.Size = new System.Drawing.Size(170, 30);
			this.Click += new System.EventHandler(this.menuItem_Click);
			this.ResumeLayout(false);
			this.PerformLayout();

		}
		#endregion

		public double MapScale
		{
			get {
				// Parses the label text back to a number, so the getter returns whatever was last
				// shown.
				return Convert.ToDouble(labelScale.Text);
			}
			set{ 
				// The cast truncates toward zero, so a scale of 2500.7 is shown as "2500".
				labelScale.Text = ((Int32)value).ToString();
				labelScale.Refresh();
			}
		}
		private void ScaleBox_Click(object sender, System.EventArgs e)
		{
			// Clicking the scale value opens the same menu, placed just under the caption label.
			contextMenu.Show(label, new Point(label.Left + 10, label.Bottom));
		}

		private void menuItem_Click(object sender, System.EventArgs e)
		{
			// The control's own Click is also wired here; its sender is the control and not a
			// MenuItem, so that click does nothing.
			if (sender is MenuItem) {
				// Strips the prefix from the item text, so "1/25000" leaves "25000".
				string scaleStr = ((MenuItem)sender).Text.Replace("1/", "");

				labelScale.Text = scaleStr;
				labelScale.Refresh();

				MapView mapView = MapView.ActiveMapView;
				if (mapView != null) {
					mapView.ViewArea.Scale = Convert.ToDouble(scaleStr);
					mapView.Redraw();
				}
			}
		}
	}
}
