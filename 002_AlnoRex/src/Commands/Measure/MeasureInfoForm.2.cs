/*
 * Shows a tool window that plots the points of the measure marker in the static TargetMarker,
 * using a LongitudinalPlotChart drawn on a panel. Outside code sets TargetMarker and calls
 * UpdateGraph on the instance kept in TheForm, which the constructor sets and Form_Closing clears.
 * On load the window restores a saved layout or sits over the bottom of the active map view, and
 * its layout is saved again on closing.
 */
using System;
using System.Collections.Generic;
using System.Windows.Forms;
using System.Drawing;

using AlnoRex.Markers;

namespace AlnoRex.Commands.Measure
{
	public class MeasureInfoForm : Form
	{
		public static MeasureInfoForm TheForm = null;
		public static MeasureMarker TargetMarker = null;
		
		private System.Windows.Forms.Panel panelGraph;
		private System.Windows.Forms.CheckBox checkBoxTerm;
		private System.Windows.Forms.CheckBox checkBoxTotalL;
		private System.Windows.Forms.CheckBox checkBoxTotalS;
		private System.Windows.Forms.Panel panelLegend;
		private System.Windows.Forms.Panel panelLeft;
		/// <summary>
		/// Created only after InitializeComponent has run, so the update, paint and resize paths
		/// check it for null.
		/// </summary>
		private LongitudinalPlotChart m_graph = null;
		
		private System.ComponentModel.IContainer components = null;

		public MeasureInfoForm()
		{
			//
			// Windows Form デザイナ サポートに必要です。
			//
			InitializeComponent();

			if (!GIS.IsLangJp) {
				Text = "Measure infomation";
				checkBoxTerm.Text = "Term length";
				checkBoxTotalL.Text = "Total length";
				checkBoxTotalS.Text = "Total area";
			}
			
			m_graph = new LongitudinalPlotChart();
			TheForm = this;
		}

		private void Form_Load(object sender, System.EventArgs e)
		{
			if (!GIS.AppConfig.RestoreFormLayoutEx(this)) {
				MapView targetView = MapView.ActiveMapView;
				Rectangle mapRect = targetView.RectangleToScreen(targetView.Bounds);
				// Without a saved layout, the window covers the bottom quarter of the map, inset
				// 10 pixels. A map at left 0, bottom 800, width 1000 and height 600 gives bounds
				// (10, 640, 980, 150).
				this.SetBounds(mapRect.Left + 10, mapRect.Bottom - 10 - mapRect.Height/4, mapRect.Width - 20, mapRect.Height/4);
			}
			
			UpdateGraph();
		}
		
		private void Form_Closing(object sender, System.Windows.Forms.FormClosingEventArgs e)
		{
			GIS.AppConfig.SaveFormLayout(this);
			TheForm = null;
		}
		
		public void UpdateGraph() {
			if (m_graph != null) {
				MeasureMarker marker = TargetMarker;
				if (marker == null) {
					// Passing null clears the chart, so the panel draws no plot while no marker is
					// targeted.
					m_graph.SetPoints(null);
					panelGraph.Refresh();
				} else {
					// Flattens the marker's points into alternating x and y values, the layout
					// SetPoints takes.
					List<double> pts = new List<double>();
					for (int i = 0; i < marker.PointCount; i++) {
						double x = 0, y = 0;
						marker.GetPoint(i, ref x, ref y);
						pts.Add(x);
						pts.Add(y);
					}
					m_graph.SetPoints(pts.ToArray());
					panelGraph.Refresh();
				}
			}
		}

		private void panelGraph_Paint(object sender, System.Windows.Forms.PaintEventArgs e)
		{
			if (m_graph != null) m_graph.Render(e.Graphics);
		}

		private void panelGraph_Resize(object sender, System.EventArgs e)
		{
			if (m_graph != null) {
				// Keeps the chart size in step with the panel and repaints at the new size.
				m_graph.SetSize(panelGraph.Width, panelGraph.Height);
				panelGraph.Invalidate();
			}
		}

		/// <summary>
		/// 使用されているリソースに後処理を実行します。
		/// </summary>
		protected override void Dispose( bool disposing )
		{
			if( disposing )
			{
				if (components != null) 
				{
					components.Dispose();
				}
			}
			base.Dispose( disposing );
		}

		#region Windows Form デザイナで生成されたコード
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
