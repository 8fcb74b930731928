/*
 * Opens a window owned by the application's main form that shows the terrain view, sized like the
 * active 2D map view and, on load, aimed at that map's current centre.
 */
using System;
using System.ComponentModel;
using System.Drawing;
using System.Windows.Forms;
using AlnoRex;
using Microsoft.Xna.Framework;

namespace MiroNor.TerrainView
{
    public class TerrainForm : Form
    {
        private Panel panelLeft;
        private Panel panelMain;
        private TerrainView terrainView;

        /// <summary>
        /// Required designer variable.
        /// </summary>
        private System.ComponentModel.IContainer components = null;

        public TerrainForm()
        {
            // Required for Windows Form Designer support
            //
            InitializeComponent();
            // The size is copied only when a map view exists; the camera setup in Form_Load reads
            // the active map view without that check.
            this.Owner = AlnoRex.GIS.AppMainForm;
            AlnoRex.MapView mv = AlnoRex.MapView.ActiveMapView;
            if (mv != null)
            {
                this.Width = mv.Width;
                this.Height = mv.Height;
            }
       }
        private void Form_Load(object sender, EventArgs e)
        {
            AlnoRex.MapView mv = AlnoRex.MapView.ActiveMapView;
            // 地図の視点に合わせて初期設定する
            AlnoRex.ViewArea va = mv.ViewArea;
            TerrainView tv = TerrainView.ActiveView;
            // The map view centre, divided by 3600, becomes the camera target at height 0.
            tv.SetCameraTarget(va.X / 3600, va.Y / 3600, 0);
            Vector3 angle = tv.CameraAngle;
            angle.X = 0;
            angle.Y = 45;
            // Overrides the designer's camera angle of (0, 45, 100) with a Z of 200.
            angle.Z = 200;
            tv.CameraAngle = angle;
            tv.Visible = true;
        }

        /// <summary>
        /// Clean up any resources being used.
        /// </summary>
        protected override void Dispose(bool disposing)
        {
            if (disposing)
            {
                if (components != null)
                {
                    components.Dispose();
                }
            }
            base.Dispose(disposing);
        }
        #region Windows Form Designer generated code
        /// <summary>
        /// Required method for Designer support - do not modify
        /// the contents of this method with the code editor.
        /// </summary>
        private void InitializeComponent()
        {
            this.panelLeft = new System.Windows.Forms.Panel();
            this.panelMain = new System.Windows.Forms.Panel();
            this.terrainView = new MiroNor.TerrainView.TerrainView();
            this.panelMain.SuspendLayout();
            this.SuspendLayout();
            // 
            // panelLeft
            // 
            this.panelLeft.Dock = System.Windows.Forms.DockStyle.Left;
            this.panelLeft.Location = new System.Drawing.Point(0, 0);
            this.panelLeft.Name = "panelLeft";
            this.panelLeft.Size = new System.Drawing.Size(160, 362);
            this.panelLeft.TabIndex = 0;
            // 
            // panelMain
            // 
            this.panelMain.Controls.Add(this.terrainView);
            this.panelMain.Dock = System.Windows.Forms.DockStyle.Fill;
            this.panelMain.Location = new System.Drawing.Point(160, 0);
            this.panelMain.Name = "panelMain";
            this.panelMain.Size = new System.Drawing.Size(424, 362);
            this.panelMain.TabIndex = 1;
            // 
            // terrainView
            // 
            this.terrainView.CameraAngle = new Microsoft.Xna.Framework.Vector3(0F, 45F, 100F);
            this.terrainView.CameraPYR = new Microsoft.Xna.Framework.Vector3(0F, 0F, 0F);
            this.terrainView.Dock = System.Windows.Forms.DockStyle.Fill;
            this.terrainView.Location = new System.Drawing.Point(0, 0);
            this.terrainView.Name = "terrainView";
            this.terrainView.ShowPositionBox = false;
            this.terrainView.ShowZoomButton = false;
            this.terrainView.Size = new System.Drawing.Size(424, 362);
            this.terrainView.TabIndex = 0;
            this.terrainView.Text = "terrainView";
            // 
            // TerrainForm
            // 
            this.AutoScaleDimensions = new System.Drawing.SizeF(6F, 12F);
            this.AutoScaleMode = System.Windows.Forms.AutoScaleMode.Font;
            this.ClientSize = new System.Drawing.Size(584, 362);
            this.Controls.Add(this.panelMain);
            this.Controls.Add(this.panelLeft);
            this.Name = "TerrainForm";
            this.Text = "TerrainForm";
            this.Load += new System.EventHandler(this.Form_Load);
            this.panelMain.ResumeLayout(false);
            this.ResumeLayout(false);

        }
        #endregion
    }
}
