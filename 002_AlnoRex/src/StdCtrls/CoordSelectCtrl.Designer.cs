namespace AlnoRex.StdCtrls
{
    partial class CoordSelectCtrl
    {
        private System.ComponentModel.IContainer components = null;

        protected override void Dispose(bool disposing)
        {
            if (disposing && (components != null))
            {
                components.Dispose();
            }
            base.Dispose(disposing);
        }

        private void InitializeComponent()
        {
            this.buttonSelectCoord19J = new System.Windows.Forms.Button();
            this.buttonSelectCoord19W = new System.Windows.Forms.Button();
            this.buttonSelectCoordTokyoDatum = new System.Windows.Forms.Button();
            this.buttonSelectCoordJGD2000 = new System.Windows.Forms.Button();
            this.label2 = new System.Windows.Forms.Label();
            this.buttonSelectCoordWGS84 = new System.Windows.Forms.Button();
            this.buttonSelectCoordUTM = new System.Windows.Forms.Button();
            this.buttonSelectCoordGTM = new System.Windows.Forms.Button();
            this.SuspendLayout();
            // 
            // buttonSelectCoord19J
            // 
            this.buttonSelectCoord19J.Anchor = ((System.Windows.Forms.AnchorStyles)(((System.Windows.Forms.AnchorStyles.Top | System.Windows.Forms.AnchorStyles.Left) | System.Windows.Forms.AnchorStyles.Right)));
            this.buttonSelectCoord19J.Location = new System.Drawing.Point(24, 291);
            this.buttonSelectCoord19J.Name = "buttonSelectCoord19J";
            this.buttonSelectCoord19J.Size = new System.Drawing.Size(352, 36);
            this.buttonSelectCoord19J.TabIndex = 15;
            this.buttonSelectCoord19J.Text = "旧平面直角座標系（19座標系）";
            this.buttonSelectCoord19J.UseVisualStyleBackColor = true;
            this.buttonSelectCoord19J.Click += new System.EventHandler(this.button_Click);
            // 
            // buttonSelectCoord19W
            // 
            this.buttonSelectCoord19W.Anchor = ((System.Windows.Forms.AnchorStyles)(((System.Windows.Forms.AnchorStyles.Top | System.Windows.Forms.AnchorStyles.Left) | System.Windows.Forms.AnchorStyles.Right)));
            this.buttonSelectCoord19W.Location = new System.Drawing.Point(24, 249);
            this.buttonSelectCoord19W.Name = "buttonSelectCoord19W";
            this.buttonSelectCoord19W.Size = new System.Drawing.Size(352, 36);
            this.buttonSelectCoord19W.TabIndex = 16;
            this.buttonSelectCoord19W.Text = "平面直角座標系（19座標系）";
            this.buttonSelectCoord19W.UseVisualStyleBackColor = true;
            this.buttonSelectCoord19W.Click += new System.EventHandler(this.button_Click);
            // 
            // buttonSelectCoordTokyoDatum
            // 
            this.buttonSelectCoordTokyoDatum.Anchor = ((System.Windows.Forms.AnchorStyles)(((System.Windows.Forms.AnchorStyles.Top | System.Windows.Forms.AnchorStyles.Left) | System.Windows.Forms.AnchorStyles.Right)));
            this.buttonSelectCoordTokyoDatum.Location = new System.Drawing.Point(24, 207);
            this.buttonSelectCoordTokyoDatum.Name = "buttonSelectCoordTokyoDatum";
            this.buttonSelectCoordTokyoDatum.Size = new System.Drawing.Size(352, 36);
            this.buttonSelectCoordTokyoDatum.TabIndex = 13;
            this.buttonSelectCoordTokyoDatum.Text = "日本測地系 緯度経度";
            this.buttonSelectCoordTokyoDatum.UseVisualStyleBackColor = true;
            this.buttonSelectCoordTokyoDatum.Click += new System.EventHandler(this.button_Click);
            // 
            // buttonSelectCoordJGD2000
            // 
            this.buttonSelectCoordJGD2000.Anchor = ((System.Windows.Forms.AnchorStyles)(((System.Windows.Forms.AnchorStyles.Top | System.Windows.Forms.AnchorStyles.Left) | System.Windows.Forms.AnchorStyles.Right)));
            this.buttonSelectCoordJGD2000.Location = new System.Drawing.Point(24, 165);
            this.buttonSelectCoordJGD2000.Name = "buttonSelectCoordJGD2000";
            this.buttonSelectCoordJGD2000.Size = new System.Drawing.Size(352, 36);
            this.buttonSelectCoordJGD2000.TabIndex = 14;
            this.buttonSelectCoordJGD2000.Text = "世界測地系(測地成果2000) 緯度経度";
            this.buttonSelectCoordJGD2000.UseVisualStyleBackColor = true;
            this.buttonSelectCoordJGD2000.Click += new System.EventHandler(this.button_Click);
            // 
            // label2
            // 
            this.label2.Font = new System.Drawing.Font("メイリオ", 12F, System.Drawing.FontStyle.Regular, System.Drawing.GraphicsUnit.Point, ((byte)(128)));
            this.label2.Location = new System.Drawing.Point(3, 0);
            this.label2.Name = "label2";
            this.label2.Size = new System.Drawing.Size(317, 24);
            this.label2.TabIndex = 17;
            this.label2.Text = "座標系を選択してください。";
            this.label2.TextAlign = System.Drawing.ContentAlignment.MiddleLeft;
            // 
            // buttonSelectCoordWGS84
            // 
            this.buttonSelectCoordWGS84.Anchor = ((System.Windows.Forms.AnchorStyles)(((System.Windows.Forms.AnchorStyles.Top | System.Windows.Forms.AnchorStyles.Left) | System.Windows.Forms.AnchorStyles.Right)));
            this.buttonSelectCoordWGS84.Location = new System.Drawing.Point(24, 39);
            this.buttonSelectCoordWGS84.Name = "buttonSelectCoordWGS84";
            this.buttonSelectCoordWGS84.Size = new System.Drawing.Size(352, 36);
            this.buttonSelectCoordWGS84.TabIndex = 14;
            this.buttonSelectCoordWGS84.Text = "WGS84緯度経度";
            this.buttonSelectCoordWGS84.UseVisualStyleBackColor = true;
            this.buttonSelectCoordWGS84.Click += new System.EventHandler(this.button_Click);
            // 
            // buttonSelectCoordUTM
            // 
            this.buttonSelectCoordUTM.Anchor = ((System.Windows.Forms.AnchorStyles)(((System.Windows.Forms.AnchorStyles.Top | System.Windows.Forms.AnchorStyles.Left) | System.Windows.Forms.AnchorStyles.Right)));
            this.buttonSelectCoordUTM.Location = new System.Drawing.Point(24, 81);
            this.buttonSelectCoordUTM.Name = "buttonSelectCoordUTM";
            this.buttonSelectCoordUTM.Size = new System.Drawing.Size(352, 36);
            this.buttonSelectCoordUTM.TabIndex = 14;
            this.buttonSelectCoordUTM.Text = "UTM";
            this.buttonSelectCoordUTM.UseVisualStyleBackColor = true;
            this.buttonSelectCoordUTM.Click += new System.EventHandler(this.button_Click);
            // 
            // buttonSelectCoordGTM
            // 
            this.buttonSelectCoordGTM.Anchor = ((System.Windows.Forms.AnchorStyles)(((System.Windows.Forms.AnchorStyles.Top | System.Windows.Forms.AnchorStyles.Left) | System.Windows.Forms.AnchorStyles.Right)));
            this.buttonSelectCoordGTM.Location = new System.Drawing.Point(24, 123);
            this.buttonSelectCoordGTM.Name = "buttonSelectCoordGTM";
            this.buttonSelectCoordGTM.Size = new System.Drawing.Size(352, 36);
            this.buttonSelectCoordGTM.TabIndex = 14;
            this.buttonSelectCoordGTM.Text = "GTM (Gabon Transverse Mercator) ";
            this.buttonSelectCoordGTM.UseVisualStyleBackColor = true;
            this.buttonSelectCoordGTM.Click += new System.EventHandler(this.button_Click);
            // 
            // CoordSelectCtrl
            // 
            this.AutoScaleDimensions = new System.Drawing.SizeF(7F, 18F);
            this.AutoScaleMode = System.Windows.Forms.AutoScaleMode.Font;
            this.Controls.Add(this.buttonSelectCoord19J);
            this.Controls.Add(this.buttonSelectCoord19W);
            this.Controls.Add(this.buttonSelectCoordTokyoDatum);
            this.Controls.Add(this.buttonSelectCoordGTM);
            this.Controls.Add(this.buttonSelectCoordUTM);
            this.Controls.Add(this.buttonSelectCoordWGS84);
            this.Controls.Add(this.buttonSelectCoordJGD2000);
            this.Controls.Add(this.label2);
            this.Font = new System.Drawing.Font("メイリオ", 9F, System.Drawing.FontStyle.Regular, System.Drawing.GraphicsUnit.Point, ((byte)(128)));
            this.Margin = new System.Windows.Forms.Padding(3, 4, 3, 4);
            this.Name = "CoordSelectCtrl";
            this.Size = new System.Drawing.Size(400, 340);
            this.ResumeLayout(false);

        }

        private System.Windows.Forms.Button buttonSelectCoord19J;
        private System.Windows.Forms.Button buttonSelectCoord19W;
        private System.Windows.Forms.Button buttonSelectCoordTokyoDatum;
        private System.Windows.Forms.Button buttonSelectCoordJGD2000;
        private System.Windows.Forms.Label label2;
        private System.Windows.Forms.Button buttonSelectCoordWGS84;
        private System.Windows.Forms.Button buttonSelectCoordUTM;
        private System.Windows.Forms.Button buttonSelectCoordGTM;
    }
}
