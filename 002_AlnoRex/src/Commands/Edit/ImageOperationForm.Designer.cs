using System.Drawing;
using System.Windows.Forms;

namespace AlnoRex.Commands.Edit
{
	partial class ImageOperationForm
	{
		private System.ComponentModel.IContainer components = null;

		protected override void Dispose(bool disposing)
		{
			if (disposing && components != null) {
				components.Dispose();
			}
			base.Dispose(disposing);
		}

		private void InitializeComponent()
		{
			System.ComponentModel.ComponentResourceManager resources = new System.ComponentModel.ComponentResourceManager(typeof(ImageOperationForm));
			labelGuide = new Label();
			textBoxX = new TextBox();
			textBoxY = new TextBox();
			buttonOK = new Button();
			label1 = new Label();
			label2 = new Label();
			labelHelp = new Label();
			coordSelectBox = new AlnoRex.StdCtrls.CoordSelectBox();
			SuspendLayout();
			// labelGuide
			labelGuide.Anchor = AnchorStyles.Top | AnchorStyles.Left | AnchorStyles.Right;
			labelGuide.AutoSize = true;
			labelGuide.Font = new Font("メイリオ", 9.75F, FontStyle.Regular, GraphicsUnit.Point, ((byte)(128)));
			labelGuide.Location = new Point(0, 8);
			labelGuide.Name = "labelGuide";
			labelGuide.Size = new Size(321, 20);
			labelGuide.TabIndex = 0;
			labelGuide.Text = "クリックした点の座標系と位置を指定してください。";
			// textBoxX
			textBoxX.Location = new Point(56, 65);
			textBoxX.Margin = new Padding(3, 2, 3, 2);
			textBoxX.Name = "textBoxX";
			textBoxX.Size = new Size(100, 25);
			textBoxX.TabIndex = 2;
			// textBoxY
			textBoxY.Location = new Point(56, 96);
			textBoxY.Margin = new Padding(3, 2, 3, 2);
			textBoxY.Name = "textBoxY";
			textBoxY.Size = new Size(100, 25);
			textBoxY.TabIndex = 3;
			// buttonOK
			buttonOK.DialogResult = DialogResult.OK;
			buttonOK.Location = new Point(244, 92);
			buttonOK.Margin = new Padding(3, 2, 3, 2);
			buttonOK.Name = "buttonOK";
			buttonOK.Size = new Size(75, 28);
			buttonOK.TabIndex = 4;
			buttonOK.Text = "OK";
			buttonOK.UseVisualStyleBackColor = true;
			buttonOK.Click += new System.EventHandler(buttonOK_Click);
			// label1
			label1.AutoSize = true;
			label1.Location = new Point(12, 68);
			label1.Name = "label1";
			label1.Size = new Size(28, 18);
			label1.TabIndex = 4;
			label1.Text = "X：";
			// label2
			label2.AutoSize = true;
			label2.Location = new Point(12, 98);
			label2.Name = "label2";
			label2.Size = new Size(28, 18);
			label2.TabIndex = 4;
			label2.Text = "Y：";
			// labelHelp
			labelHelp.Anchor = AnchorStyles.Top | AnchorStyles.Left | AnchorStyles.Right;
			labelHelp.Font = new Font("メイリオ", 8.25F, FontStyle.Regular, GraphicsUnit.Point, ((byte)(128)));
			labelHelp.ImageAlign = ContentAlignment.MiddleLeft;
			labelHelp.Location = new Point(12, 132);
			labelHelp.Name = "labelHelp";
			labelHelp.Size = new Size(307, 35);
			labelHelp.TabIndex = 0;
			labelHelp.Text = "座標を度分秒で指定する場合には、半角カンマか半角シングルクォーテーションで区切ってください。例）43'12'09";
			// coordSelectBox
			coordSelectBox.BackColor = Color.Transparent;
			coordSelectBox.Location = new Point(12, 32);
			coordSelectBox.Margin = new Padding(3, 2, 3, 2);
			coordSelectBox.Name = "coordSelectBox";
			coordSelectBox.Size = new Size(290, 26);
			coordSelectBox.TabIndex = 1;
			coordSelectBox.SelectedCoordChanged += new System.EventHandler(coordSelectBox_SelectedCoordChanged);
			// ImageOperationForm
			AutoScaleDimensions = new SizeF(7F, 18F);
			AutoScaleMode = AutoScaleMode.Font;
			ClientSize = new Size(331, 168);
			Controls.Add(label2);
			Controls.Add(label1);
			Controls.Add(buttonOK);
			Controls.Add(textBoxY);
			Controls.Add(textBoxX);
			Controls.Add(coordSelectBox);
			Controls.Add(labelHelp);
			Controls.Add(labelGuide);
			Font = new Font("メイリオ", 9F, FontStyle.Regular, GraphicsUnit.Point, ((byte)(128)));
			FormBorderStyle = FormBorderStyle.FixedToolWindow;
			Icon = ((Icon)(resources.GetObject("$this.Icon")));
			Margin = new Padding(3, 4, 3, 4);
			MaximizeBox = false;
			MinimizeBox = false;
			Name = "ImageOperationForm";
			ShowInTaskbar = false;
			Text = "画像の位置合わせ";
			FormClosed += new FormClosedEventHandler(Form_Closed);
			Load += new System.EventHandler(Form_Load);
			ResumeLayout(false);
			PerformLayout();
		}

		private Label labelGuide;
		private AlnoRex.StdCtrls.CoordSelectBox coordSelectBox;
		private TextBox textBoxX;
		private TextBox textBoxY;
		private Button buttonOK;
		private Label label1;
		private Label label2;
		private Label labelHelp;
	}
}
