/*
 * A tool window that plots the points of the measure marker in the static TargetMarker as a
 * longitudinal chart. The constructor publishes the instance through the static TheForm and
 * closing clears it, so other code can reach the open form and call UpdateGraph after changing the
 * marker. UpdateGraph packs the marker points into one array for the chart and refreshes the graph
 * panel. The panel's Paint handler draws the chart, and its Resize handler passes the new panel
 * size to the chart. On load the saved layout is restored; if there is none, the window is placed
 * along the bottom of the active map view.
 */
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Drawing;
using System.Linq;
using System.Windows.Forms;
using AlnoRex.Markers;
using AlnoRex.MapView3D;
using AlnoRex.DataConvert.Grid;
using AlnoRex.GeoMath;
using AlnoRex.DataConvert.Vector;
using AlnoRex.Coordinate;

namespace AlnoRex.Commands.Measure
{
	public class MeasureInfoForm : Form
	{
		private System.Windows.Forms.Panel panelGraph;
		private System.Windows.Forms.CheckBox checkBoxTerm;
		private System.Windows.Forms.CheckBox checkBoxTotalL;
		private System.Windows.Forms.CheckBox checkBoxTotalS;
		private System.Windows.Forms.Panel panelLegend;

		//-------------

		private LongitudinalPlotChart m_graph = null;	// プロット
		private System.Windows.Forms.Panel panelLeft;
		private System.ComponentModel.IContainer components = null;	// 部品コンテナ

		//-------------
		public static MeasureInfoForm TheForm = null;
		/// <summary>
		/// Marker whose points UpdateGraph reads; null makes UpdateGraph hand the chart null and so
		/// show nothing.
		/// </summary>
		public static MeasureMarker TargetMarker = null;

		//-------------
		public MeasureInfoForm()
		{
			InitializeComponent();
			
			if (!GIS.IsLangJp){
				this.Text = "Measure infomation";
				this.checkBoxTerm.Text = "Term length";
				this.checkBoxTotalL.Text = "Total length";
				this.checkBoxTotalS.Text = "Total area";
			}
			
			m_graph = new AlnoRex.Commands.Measure.LongitudinalPlotChart();
			// Registers this as the open instance; Form_Closing sets it back to null.
			MeasureInfoForm.TheForm = this;
		}

		//-------------
		#region 初期化処理

		private void Form_Load(object sender, EventArgs e)
		{
			// GISアプリケーション情報から呼び出し
			if (GIS.AppConfig.RestoreFormLayoutEx(this)) {
				// なにもない
			}
			else
			{
				// なかったら画面下
				MapView view = MapView.ActiveMapView;
				// Fallback placement is a strip a quarter of the view high, inset 10 px. Example:
				// for screen bounds 800x600 at (0,0), Height/4 is 150, so the form gets left 10,
				// top 600-10-150=440, width 780 and height 150.
				Rectangle rectScreen = view.RectangleToScreen(view.Bounds);
				this.SetBounds(rectScreen.Left + 10, rectScreen.Bottom - 10 - rectScreen.Height / 4, rectScreen.Width - 20, rectScreen.Height / 4);
			}

			// データ更新
			UpdateGraph();
		}

		//-------------
		private void Form_Closing(object sender, FormClosingEventArgs e)
		{
			GIS.AppConfig.SaveFormLayout(this);
			// Cleared after the layout is saved so that callers checking TheForm stop sending
			// updates to a closing window.
			MeasureInfoForm.TheForm = null;
		}
		#endregion

		//-------------
		#region グラフ処理

		// 情報の更新
		public void UpdateGraph()
		{
			if (m_graph != null)
			{
				if (MeasureInfoForm.TargetMarker == null)
				{
					m_graph.SetPoints(null);
					this.panelGraph.Refresh();
				}
				else
				{
					// Points are packed as interleaved pairs, so a marker with 3 points gives 6
					// values: x0,y0,x1,y1,x2,y2.
					List<double> list = new List<double>();
					for(int i = 0; i < MeasureInfoForm.TargetMarker.PointCount; i++){
						double x = 0;
						double y = 0;
						MeasureInfoForm.TargetMarker.GetPoint(i, ref x, ref y);
						list.Add(x);
						list.Add(y);
					}
					m_graph.SetPoints(list.ToArray());
					this.panelGraph.Refresh();
				}
			}
		}

		//-------------
		// 再描画
		private void panelGraph_Paint(object sender, PaintEventArgs e)
		{
			if (m_graph != null) m_graph.Render(e.Graphics);
		}

		// サイズ変更
		private void panelGraph_Resize(object sender, EventArgs e)
		{
			if (m_graph != null)
			{
				// The chart's size follows the panel, and Invalidate queues a repaint through
				// panelGraph_Paint.
				m_graph.SetSize(this.panelGraph.Width, this.panelGraph.Height);
				this.panelGraph.Invalidate();
			}
		}
		#endregion

		//-------------
		// 使用中のリソースに後始末を実行します。
		protected override void Dispose(bool disposing)
		{
			if (disposing && (components != null))
			{
				components.Dispose();
			}
			base.Dispose(disposing);
		}

		//-------------
		#region デザイナで生成されたコード 

		/// <summary>
		/// デザイナ サポートに必要なメソッドです。
		/// このメソッドの内容をコード エディタで変更しないでください。
		/// </summary>
		private void InitializeComponent()
		{
			System.ComponentModel.ComponentResourceManager resources = new System.ComponentModel.ComponentResourceManager(typeof(MeasureInfoForm));
			this.panelGraph = new System.Windows.Forms.Panel();
			this.checkBoxTerm = new System.Windows.Forms.CheckBox();
			this.checkBoxTotalL = new System.Windows.Forms.CheckBox();
			this.checkBoxTotalS = new System.Windows.Forms.CheckBox();
			this.panelLegend = new System.Windows.Forms.Panel();
			this.panelLeft = new System.Windows.Forms.Panel();
			this.panelLeft.SuspendLayout();
			this.SuspendLayout();
			// 
			// panelGraph
			// 
			this.panelGraph.Dock = System.Windows.Forms.DockStyle.Fill;
			this.panelGraph.Font = new System.Drawing.Font("HG丸ｺﾞｼｯｸM-PRO", 9F, System.Drawing.FontStyle.Regular, System.Drawing.GraphicsUnit.Point, ((byte)(128)));
			this.panelGraph.Location = new System.Drawing.Point(100, 0);
			this.panelGraph.Name = "panelGraph";
			this.panelGraph.Size = new System.Drawing.Size(584, 143);
			this.panelGraph.TabIndex = 13;
			this.panelGraph.Paint += new System.Windows.Forms.PaintEventHandler(this.panelGraph_Paint);
			this.panelGraph.Resize += new System.EventHandler(this.panelGraph_Resize);
			// 
			// checkBoxTerm
			// 
			this.checkBoxTerm.AutoSize = true;
			this.checkBoxTerm.Checked = true;
			this.checkBoxTerm.CheckState = System.Windows.Forms.CheckState.Checked;
			this.checkBoxTerm.Location = new System.Drawing.Point(12, 50);
			this.checkBoxTerm.Name = "checkBoxTerm";
			this.checkBoxTerm.Size = new System.Drawing.Size(72, 16);
			this.checkBoxTerm.TabIndex = 14;
			this.checkBoxTerm.Text = "区間距離";
			this.checkBoxTerm.UseVisualStyleBackColor = true;
			// 
			// checkBoxTotalL
			// 
			this.checkBoxTotalL.AutoSize = true;
			this.checkBoxTotalL.Checked = true;
			this.checkBoxTotalL.CheckState = System.Windows.Forms.CheckState.Checked;
			this.checkBoxTotalL.Location = new System.Drawing.Point(12, 72);
			this.checkBoxTotalL.Name = "checkBoxTotalL";
			this.checkBoxTotalL.Size = new System.Drawing.Size(60, 16);
			this.checkBoxTotalL.TabIndex = 14;
			this.checkBoxTotalL.Text = "総延長";
			this.checkBoxTotalL.UseVisualStyleBackColor = true;
			// 
			// checkBoxTotalS
			// 
			this.checkBoxTotalS.AutoSize = true;
			this.checkBoxTotalS.Checked = true;
			this.checkBoxTotalS.CheckState = System.Windows.Forms.CheckState.Checked;
			this.checkBoxTotalS.Location = new System.Drawing.Point(12, 94);
			this.checkBoxTotalS.Name = "checkBoxTotalS";
			this.checkBoxTotalS.Size = new System.Drawing.Size(60, 16);
			this.checkBoxTotalS.TabIndex = 14;
			this.checkBoxTotalS.Text = "総面積";
			this.checkBoxTotalS.UseVisualStyleBackColor = true;
			// 
			// panelLegend
			// 
			this.panelLegend.BackColor = System.Drawing.Color.Blue;
			this.panelLegend.BorderStyle = System.Windows.Forms.BorderStyle.FixedSingle;
			this.panelLegend.Location = new System.Drawing.Point(12, 12);
			this.panelLegend.Name = "panelLegend";
			this.panelLegend.Size = new System.Drawing.Size(32, 32);
			this.panelLegend.TabIndex = 15;
			// 
			// panelLeft
			// 
			this.panelLeft.Controls.Add(this.checkBoxTerm);
			this.panelLeft.Controls.Add(this.panelLegend);
			this.panelLeft.Controls.Add(this.checkBoxTotalL);
			this.panelLeft.Controls.Add(this.checkBoxTotalS);
			this.panelLeft.Dock = System.Windows.Forms.DockStyle.Left;
			this.panelLeft.Location = new System.Drawing.Point(0, 0);
			this.panelLeft.Name = "panelLeft";
			this.panelLeft.Size = new System.Drawing.Size(100, 143);
			this.panelLeft.TabIndex = 16;
			this.panelLeft.Visible = false;
			// 
			// MeasureInfoForm
			// 
			this.AutoScaleDimensions = new System.Drawing.SizeF(6F, 12F);
			this.AutoScaleMode = System.Windows.Forms.AutoScaleMode.Font;
			this.ClientSize = new System.Drawing.Size(684, 143);
			this.Controls.Add(this.panelGraph);
			this.Controls.Add(this.panelLeft);
			this.FormBorderStyle = System.Windows.Forms.FormBorderStyle.SizableToolWindow;
			this.Icon = ((System.Drawing.Icon)(resources.GetObject("$this.Icon")));
			this.Name = "MeasureInfoForm";
			this.ShowInTaskbar = false;
			this.Text = "計測情報";
			this.FormClosing += new System.Windows.Forms.FormClosingEventHandler(this.Form_Closing);
			this.Load += new System.EventHandler(this.Form_Load);
			this.panelLeft.ResumeLayout(false);
			this.panelLeft.PerformLayout();
			this.ResumeLayout(false);
		}
		#endregion
	}
}
