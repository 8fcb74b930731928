/*
 * Shows a fixed-size dialog with the application name, version, icon and two link labels that open
 * web pages. The designer sets Japanese texts; the constructor swaps in English texts when the
 * language is not Japanese, and the load handler fills in the icon and version label.
 */
using System;
using System.Windows.Forms;

namespace AlnoRex.Commands.Help{
	/// <summary>
	/// バージョン情報ダイアログクラス
	/// </summary>
	public class VersionInfoForm : Form{

                private System.Windows.Forms.Label labelSystem;
                private System.Windows.Forms.Label labelSystemVersion;
                private PictureBox pictureBox;
                private LinkLabel linkLabelDownLoadPage;
                private Label labelCorporation;
                private Label label1;
                private LinkLabel linkLabelRequestPage;

                /// <summary>
                /// 終了時に使用するリソースをクリーンアップします。
                /// </summary>
                /// <param name="disposing">マネージ リソースを破棄する場合は true を指定し、その他の場合は false を指定します。</param>
                protected override void Dispose(bool disposing)
                {
                    // Disposes the designer component container only when called from Dispose, not
                    // during finalization.
                    if (disposing && (components != null))
                    {
                        components.Dispose();
                    }
                    base.Dispose(disposing);
                }


		#region Windows フォーム デザイナで生成されたコード

                /// <summary>
                /// デザイナ サポートに必要なメソッドです。このメソッドの内容を
                /// コード エディタで変更しないでください。
                /// </summary>
                private void InitializeComponent() {
                    this.labelSystem = new System.Windows.Forms.Label();
                    this.labelSystemVersion = new System.Windows.Forms.Label();
                    this.pictureBox = new System.Windows.Forms.PictureBox();
                    this.linkLabelDownLoadPage = new System.Windows.Forms.LinkLabel();
                    this.labelCorporation = new System.Windows.Forms.Label();
                    this.label1 = new System.Windows.Forms.Label();
                    this.linkLabelRequestPage = new System.Windows.Forms.LinkLabel();
                    ((System.ComponentModel.ISupportInitialize)(this.pictureBox)).BeginInit();
                    this.SuspendLayout();
                    // 
                    // labelSystem
                    // 
                    this.labelSystem.AutoSize = true;
                    this.labelSystem.BackColor = System.Drawing.Color.Transparent;
                    this.labelSystem.Font = new System.Drawing.Font("Georgia", 18F, System.Drawing.FontStyle.Bold, System.Drawing.GraphicsUnit.Point, ((byte)(0)));
                    this.labelSystem.ForeColor = System.Drawing.Color.Green;
                    this.labelSystem.Location = new System.Drawing.Point(66, 12);
                    this.labelSystem.Name = "labelSystem";
                    this.labelSystem.Size = new System.Drawing.Size(287, 29);
                    this.labelSystem.TabIndex = 1;
                    this.labelSystem.Text = "JalneTix WhiteBase";
                    // 
                    // labelSystemVersion
                    // 
                    this.labelSystemVersion.AutoSize = true;
                    this.labelSystemVersion.Font = new System.Drawing.Font("Georgia", 9.75F, System.Drawing.FontStyle.Regular, System.Drawing.GraphicsUnit.Point, ((byte)(0)));
                    this.labelSystemVersion.Location = new System.Drawing.Point(265, 41);
                    this.labelSystemVersion.Name = "labelSystemVersion";
                    this.labelSystemVersion.Size = new System.Drawing.Size(81, 16);
                    this.labelSystemVersion.TabIndex = 1;
                    this.labelSystemVersion.Text = "Version 2.7";
                    // 
                    // pictureBox
                    // 
                    this.pictureBox.BackgroundImageLayout = System.Windows.Forms.ImageLayout.Zoom;
                    this.pictureBox.Location = new System.Drawing.Point(12, 12);
                    this.pictureBox.Name = "pictureBox";
                    this.pictureBox.Size = new System.Drawing.Size(48, 48);
                    this.pictureBox.TabIndex = 2;
                    this.pictureBox.TabStop = false;
                    // 
                    // linkLabelDownLoadPage
                    // 
                    this.linkLabelDownLoadPage.AutoSize = true;
                    this.linkLabelDownLoadPage.Font = new System.Drawing.Font("メイリオ", 9F, System.Drawing.FontStyle.Regular, System.Drawing.GraphicsUnit.Point, ((byte)(128)));
                    this.linkLabelDownLoadPage.Location = new System.Drawing.Point(243, 88);
                    this.linkLabelDownLoadPage.Name = "linkLabelDownLoadPage";
                    this.linkLabelDownLoadPage.Size = new System.Drawing.Size(104, 18);
                    this.linkLabelDownLoadPage.TabIndex = 3;
                    this.linkLabelDownLoadPage.TabStop = true;
                    this.linkLabelDownLoadPage.Text = "最新版を確かめる";
                    this.linkLabelDownLoadPage.LinkClicked += new System.Windows.Forms.LinkLabelLinkClickedEventHandler(this.linkLabelDownLoadPage_LinkClicked);
                    // 
                    // labelCorporation
                    // 
                    this.labelCorporation.Anchor = ((System.Windows.Forms.AnchorStyles)((System.Windows.Forms.AnchorStyles.Bottom | System.Windows.Forms.AnchorStyles.Right)));
                    this.labelCorporation.AutoSize = true;
                    this.labelCorporation.Font = new System.Drawing.Font("HG丸ｺﾞｼｯｸM-PRO", 9F, System.Drawing.FontStyle.Bold, System.Drawing.GraphicsUnit.Point, ((byte)(128)));
                    this.labelCorporation.ForeColor = System.Drawing.Color.Green;
                    this.labelCorporation.Location = new System.Drawing.Point(224, 157);
                    this.labelCorporation.Name = "labelCorporation";
                    this.labelCorporation.Size = new System.Drawing.Size(127, 12);
                    this.labelCorporation.TabIndex = 1;
                    this.labelCorporation.Text = "株式会社 サンプルソフト";
                    // 
                    // label1
                    // 
                    this.label1.AutoSize = true;
                    this.label1.Font = new System.Drawing.Font("メイリオ", 6.75F, System.Drawing.FontStyle.Regular, System.Drawing.GraphicsUnit.Point, ((byte)(128)));
                    this.label1.ForeColor = System.Drawing.Color.Green;
                    this.label1.Location = new System.Drawing.Point(69, 3);
                    this.label1.Name = "label1";
                    this.label1.Size = new System.Drawing.Size(127, 14);
                    this.label1.TabIndex = 1;
                    this.label1.Text = "dorvavan ホワイトベース";
                    // 
                    // linkLabelRequestPage
                    // 
                    this.linkLabelRequestPage.AutoSize = true;
                    this.linkLabelRequestPage.Font = new System.Drawing.Font("メイリオ", 9F, System.Drawing.FontStyle.Regular, System.Drawing.GraphicsUnit.Point, ((byte)(128)));
                    this.linkLabelRequestPage.Location = new System.Drawing.Point(243, 115);
                    this.linkLabelRequestPage.Name = "linkLabelRequestPage";
                    this.linkLabelRequestPage.Size = new System.Drawing.Size(80, 18);
                    this.linkLabelRequestPage.TabIndex = 3;
                    this.linkLabelRequestPage.TabStop = true;
                    this.linkLabelRequestPage.Text = "お問い合わせ";
                    this.linkLabelRequestPage.LinkClicked += new System.Windows.Forms.LinkLabelLinkClickedEventHandler(this.linkLabelRequestPage_LinkClicked);
                    // 
                    // VersionInfoForm
                    // 
                    this.AutoScaleDimensions = new System.Drawing.SizeF(6F, 12F);
                    this.AutoScaleMode = System.Windows.Forms.AutoScaleMode.Font;
                    this.ClientSize = new System.Drawing.Size(354, 172);
                    this.Controls.Add(this.label1);
                    this.Controls.Add(this.linkLabelRequestPage);
                    this.Controls.Add(this.linkLabelDownLoadPage);
                    this.Controls.Add(this.pictureBox);
                    this.Controls.Add(this.labelSystem);
                    this.Controls.Add(this.labelCorporation);
                    this.Controls.Add(this.labelSystemVersion);
                    this.FormBorderStyle = System.Windows.Forms.FormBorderStyle.FixedDialog;
                    this.MaximizeBox = false;
                    this.MinimizeBox = false;
                    this.Name = "VersionInfoForm";
                    this.ShowInTaskbar = false;
                    this.StartPosition = System.Windows.Forms.FormStartPosition.CenterParent;
                    this.Text = "バージョン情報";
                    this.Load += new System.EventHandler(this.Form_Load);
                    ((System.ComponentModel.ISupportInitialize)(this.pictureBox)).EndInit();
                    this.ResumeLayout(false);
                    this.PerformLayout();

    }
                private System.ComponentModel.IContainer components = null;
		#endregion

                /// <summary>
                /// The English texts must be set after InitializeComponent, which sets the Japanese
                /// ones. The small Japanese subtitle label is hidden instead of translated.
                /// </summary>
                public VersionInfoForm()
                {
                    InitializeComponent();

                    if (!GIS.IsLangJp)
                    {
                        this.Text = "Version information.";
                        this.label1.Visible = false;
                        this.linkLabelDownLoadPage.Text = "Check latest version.";
                        this.linkLabelRequestPage.Text = "Questions.";
                        this.labelCorporation.Text = "Sample Soft Co.,Ltd.";
                    }
                }

                /// <summary>
                /// Sets the form icon first, because the picture box image is then taken as a
                /// bitmap of this.Icon.
                /// </summary>
                private void Form_Load(object sender, EventArgs e)
                {
                    GIS.AppConfig.SetFormIcon(this);

                    this.pictureBox.BackgroundImage = (System.Drawing.Image)this.Icon.ToBitmap();
                    // Strips every capital V from the application version string before putting
                    // the word Version in front.
                    this.labelSystemVersion.Text = "Version " + GIS.Version.Replace("V","");
                }

                /// <summary>
                /// Opens the page with the shell's default handler for the address.
                /// </summary>
                private void linkLabelDownLoadPage_LinkClicked(object sender, LinkLabelLinkClickedEventArgs e)
                {
                    System.Diagnostics.Process.Start("http://www.samplesoft.example/download.html");
                }

                /// <summary>
                /// Opens the inquiry page the same way as the download link.
                /// </summary>
                private void linkLabelRequestPage_LinkClicked(object sender, LinkLabelLinkClickedEventArgs e)
                {
                    System.Diagnostics.Process.Start("http://www.samplesoft.example/Inquiry.html");
                }
	}
}// namespace
