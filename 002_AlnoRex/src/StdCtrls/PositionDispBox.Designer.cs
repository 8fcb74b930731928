namespace AlnoRex.StdCtrls
{
  partial class PositionDispBox
  {
    /// <summary> 
    /// 必要なデザイナ変数です。
    /// </summary>
    private System.ComponentModel.IContainer components = null;

    /// <summary> 
    /// 使用中のリソースをすべてクリーンアップします。
    /// </summary>
    /// <param name="disposing">マネージ リソースが破棄される場合 true、破棄されない場合は false です。</param>
    protected override void Dispose(bool disposing)
    {
      if (disposing && (components != null))
      {
        components.Dispose();
      }
      base.Dispose(disposing);
    }

    #region コンポーネント デザイナで生成されたコード

    /// <summary> 
    /// デザイナ サポートに必要なメソッドです。このメソッドの内容を 
    /// コード エディタで変更しないでください。
    /// </summary>
    private void InitializeComponent()
    {
      this.components = new System.ComponentModel.Container();
      this.contextMenu = new System.Windows.Forms.ContextMenuStrip(this.components);
      this.labelPosition = new System.Windows.Forms.Label();
      this.SuspendLayout();
      // 
      // contextMenu
      // 
      this.contextMenu.Name = "contextMenu";
      this.contextMenu.Size = new System.Drawing.Size(61, 4);
      // 
      // labelPosition
      // 
      this.labelPosition.Dock = System.Windows.Forms.DockStyle.Fill;
      this.labelPosition.Location = new System.Drawing.Point(0, 0);
      this.labelPosition.Name = "labelPosition";
      this.labelPosition.Size = new System.Drawing.Size(512, 30);
      this.labelPosition.TabIndex = 1;
      this.labelPosition.TextAlign = System.Drawing.ContentAlignment.MiddleLeft;
      this.labelPosition.Click += new System.EventHandler(this.labelPosition_Click);
      // 
      // PositionDispBox
      // 
      this.AutoScaleDimensions = new System.Drawing.SizeF(7F, 18F);
      this.AutoScaleMode = System.Windows.Forms.AutoScaleMode.Font;
      this.Controls.Add(this.labelPosition);
      this.Font = new System.Drawing.Font("メイリオ", 9F, System.Drawing.FontStyle.Regular, System.Drawing.GraphicsUnit.Point, ((byte)(128)));
      this.Margin = new System.Windows.Forms.Padding(3, 4, 3, 4);
      this.Name = "PositionDispBox";
      this.Size = new System.Drawing.Size(512, 30);
      this.ResumeLayout(false);

    }

    #endregion

    private System.Windows.Forms.ContextMenuStrip contextMenu;
    private System.Windows.Forms.Label labelPosition;
  }
}
