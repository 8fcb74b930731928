using System.ComponentModel;
using System.Drawing;
using System.Windows.Forms;

namespace AlnoRex.StdCtrls
{
	public partial class PanelContainer : UserControl
	{
        /// <summary> 
        /// アプリケーションのリソースをクリーンアップする
        /// </summary>
        /// <param name="disposing">マネージ リソースが破棄される場合 true、破棄されない場合は false です。</param>
        protected override void Dispose(bool disposing)
        {
            if(disposing && (components != null))
            {
                components.Dispose();
            }
            base.Dispose(disposing);
        }

        #region Windows フォーム デザイナで生成されたコード
        private System.Windows.Forms.Panel panel;
        private System.Windows.Forms.Panel panelTitles;

        /// <summary> 
        /// デザイナ サポートに必要なメソッドです。このメソッドの内容を 
        /// コード エディタで変更しないでください。
        /// </summary>
        private void InitializeComponent()
        {
            this.panel = new System.Windows.Forms.Panel();
            this.panelTitles = new System.Windows.Forms.Panel();
            this.SuspendLayout();
            //
            // panel
            // 
            this.panel.Dock = System.Windows.Forms.DockStyle.Fill;
            this.panel.Font = new System.Drawing.Font("MS UI Gothic", 9F, System.Drawing.FontStyle.Regular, System.Drawing.GraphicsUnit.Point, ((byte)(128)));
            this.panel.Location = new System.Drawing.Point(0, 108);
            this.panel.Name = "panel";
            this.panel.Size = new System.Drawing.Size(150, 42);
            this.panel.TabIndex = 3;
            // 
            // panelTitles
            // 
            this.panelTitles.BackColor = System.Drawing.SystemColors.Control;
            this.panelTitles.Dock = System.Windows.Forms.DockStyle.Top;
            this.panelTitles.Font = new System.Drawing.Font("HG丸ｺﾞｼｯｸM-PRO", 9F, System.Drawing.FontStyle.Regular, System.Drawing.GraphicsUnit.Point, ((byte)(128)));
            this.panelTitles.Location = new System.Drawing.Point(0, 0);
            this.panelTitles.Name = "panelTitles";
            this.panelTitles.Size = new System.Drawing.Size(150, 108);
            this.panelTitles.TabIndex = 4;
            this.AutoScaleDimensions = new System.Drawing.SizeF(6F, 12F);
            this.AutoScaleMode = System.Windows.Forms.AutoScaleMode.Font;
            this.Controls.Add(this.panel);
            this.Controls.Add(this.panelTitles);
            this.Name = "PanelContainer";
            this.ResumeLayout(false);

        }

        #endregion

        private System.ComponentModel.IContainer components = null;
	}
}
