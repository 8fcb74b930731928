using System.Drawing;
using System.Windows.Forms;

namespace AlnoRex.StdCtrls
{
	partial class ImportShapeWizardForm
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
			System.ComponentModel.ComponentResourceManager resources = new System.ComponentModel.ComponentResourceManager(typeof(ImportShapeWizardForm));
			label1 = new Label();
			buttonCancel = new Button();
			groupBox1 = new GroupBox();
			panelSelectScenario = new Panel();
			buttonLoadAsGpsTargetPlace = new Button();
			buttonLoadAsCommentFile = new Button();
			buttonLoadAsGpsTrackLog = new Button();
			buttonSelectScenarioSpecifyCoord = new Button();
			buttonSelectScenarioGSC = new Button();
			panelSelectScenario.SuspendLayout();
			SuspendLayout();
			// label1
			label1.Font = new Font("メイリオ", 12F, FontStyle.Regular, GraphicsUnit.Point, ((byte)(128)));
			label1.Location = new Point(3, 3);
			label1.Name = "label1";
			label1.Size = new Size(400, 24);
			label1.TabIndex = 12;
			label1.Text = "Shapeファイルの取り込み方法を選んでください。";
			label1.TextAlign = ContentAlignment.MiddleLeft;
			// buttonCancel
			buttonCancel.Anchor = AnchorStyles.Bottom | AnchorStyles.Right;
			buttonCancel.DialogResult = DialogResult.Cancel;
			buttonCancel.Font = new Font("メイリオ", 9F, FontStyle.Regular, GraphicsUnit.Point, ((byte)(128)));
			buttonCancel.Location = new Point(326, 357);
			buttonCancel.Margin = new Padding(3, 4, 3, 4);
			buttonCancel.Name = "buttonCancel";
			buttonCancel.Size = new Size(88, 32);
			buttonCancel.TabIndex = 8;
			buttonCancel.Text = "キャンセル";
			// groupBox1
			groupBox1.Anchor = AnchorStyles.Bottom | AnchorStyles.Left | AnchorStyles.Right;
			groupBox1.Font = new Font("メイリオ", 9F, FontStyle.Regular, GraphicsUnit.Point, ((byte)(128)));
			groupBox1.Location = new Point(12, 345);
			groupBox1.Margin = new Padding(3, 4, 3, 4);
			groupBox1.Name = "groupBox1";
			groupBox1.Padding = new Padding(3, 4, 3, 4);
			groupBox1.Size = new Size(403, 4);
			groupBox1.TabIndex = 7;
			groupBox1.TabStop = false;
			// panelSelectScenario
			panelSelectScenario.Controls.Add(buttonLoadAsGpsTargetPlace);
			panelSelectScenario.Controls.Add(buttonLoadAsCommentFile);
			panelSelectScenario.Controls.Add(buttonLoadAsGpsTrackLog);
			panelSelectScenario.Controls.Add(buttonSelectScenarioSpecifyCoord);
			panelSelectScenario.Controls.Add(label1);
			panelSelectScenario.Location = new Point(12, 10);
			panelSelectScenario.Name = "panelSelectScenario";
			panelSelectScenario.Size = new Size(426, 261);
			panelSelectScenario.TabIndex = 13;
			// buttonLoadAsGpsTargetPlace
			buttonLoadAsGpsTargetPlace.Anchor = AnchorStyles.Top | AnchorStyles.Left | AnchorStyles.Right;
			buttonLoadAsGpsTargetPlace.Location = new Point(24, 171);
			buttonLoadAsGpsTargetPlace.Name = "buttonLoadAsGpsTargetPlace";
			buttonLoadAsGpsTargetPlace.Size = new Size(378, 36);
			buttonLoadAsGpsTargetPlace.TabIndex = 0;
			buttonLoadAsGpsTargetPlace.Text = "目的地ファイルとして取り込む";
			buttonLoadAsGpsTargetPlace.UseVisualStyleBackColor = true;
			buttonLoadAsGpsTargetPlace.Click += new System.EventHandler(buttonLoadAsGpsTargetPlace_Click);
			// buttonLoadAsCommentFile
			buttonLoadAsCommentFile.Anchor = AnchorStyles.Top | AnchorStyles.Left | AnchorStyles.Right;
			buttonLoadAsCommentFile.Location = new Point(24, 129);
			buttonLoadAsCommentFile.Name = "buttonLoadAsCommentFile";
			buttonLoadAsCommentFile.Size = new Size(378, 36);
			buttonLoadAsCommentFile.TabIndex = 0;
			buttonLoadAsCommentFile.Text = "位置情報ファイルとして取り込む";
			buttonLoadAsCommentFile.UseVisualStyleBackColor = true;
			buttonLoadAsCommentFile.Click += new System.EventHandler(buttonLoadAsCommentFile_Click);
			// buttonLoadAsGpsTrackLog
			buttonLoadAsGpsTrackLog.Anchor = AnchorStyles.Top | AnchorStyles.Left | AnchorStyles.Right;
			buttonLoadAsGpsTrackLog.Location = new Point(24, 87);
			buttonLoadAsGpsTrackLog.Name = "buttonLoadAsGpsTrackLog";
			buttonLoadAsGpsTrackLog.Size = new Size(378, 36);
			buttonLoadAsGpsTrackLog.TabIndex = 0;
			buttonLoadAsGpsTrackLog.Text = "GPSトラックログとして取り込む";
			buttonLoadAsGpsTrackLog.UseVisualStyleBackColor = true;
			buttonLoadAsGpsTrackLog.Click += new System.EventHandler(buttonLoadAsGpsTrackLog_Click);
			// buttonSelectScenarioSpecifyCoord
			buttonSelectScenarioSpecifyCoord.Anchor = AnchorStyles.Top | AnchorStyles.Left | AnchorStyles.Right;
			buttonSelectScenarioSpecifyCoord.Location = new Point(24, 45);
			buttonSelectScenarioSpecifyCoord.Name = "buttonSelectScenarioSpecifyCoord";
			buttonSelectScenarioSpecifyCoord.Size = new Size(378, 36);
			buttonSelectScenarioSpecifyCoord.TabIndex = 0;
			buttonSelectScenarioSpecifyCoord.Text = "座標系を指定して取り込む";
			buttonSelectScenarioSpecifyCoord.UseVisualStyleBackColor = true;
			buttonSelectScenarioSpecifyCoord.Click += new System.EventHandler(buttonSelectScenarioSpecifyCoord_Click);
			// buttonSelectScenarioGSC
			buttonSelectScenarioGSC.Anchor = AnchorStyles.Top | AnchorStyles.Left | AnchorStyles.Right;
			buttonSelectScenarioGSC.Location = new Point(36, 292);
			buttonSelectScenarioGSC.Name = "buttonSelectScenarioGSC";
			buttonSelectScenarioGSC.Size = new Size(378, 36);
			buttonSelectScenarioGSC.TabIndex = 0;
			buttonSelectScenarioGSC.Text = "ギョロビュー位置情報ファイルを使用して取り込む";
			buttonSelectScenarioGSC.UseVisualStyleBackColor = true;
			buttonSelectScenarioGSC.Visible = false;
			buttonSelectScenarioGSC.Click += new System.EventHandler(buttonSelectScenarioGSC_Click);
			// ImportShapeWizardForm
			AutoScaleDimensions = new SizeF(7F, 18F);
			AutoScaleMode = AutoScaleMode.Font;
			ClientSize = new Size(426, 402);
			Controls.Add(panelSelectScenario);
			Controls.Add(buttonCancel);
			Controls.Add(groupBox1);
			Controls.Add(buttonSelectScenarioGSC);
			Font = new Font("メイリオ", 9F, FontStyle.Regular, GraphicsUnit.Point, ((byte)(128)));
			Icon = ((Icon)(resources.GetObject("$this.Icon")));
			Margin = new Padding(3, 4, 3, 4);
			Name = "ImportShapeWizardForm";
			StartPosition = FormStartPosition.CenterParent;
			Text = "Shapeファイルの取り込み";
			Load += new System.EventHandler(Form_Load);
			panelSelectScenario.ResumeLayout(false);
			ResumeLayout(false);
		}

		private Label label1;
		private Button buttonCancel;
		private GroupBox groupBox1;
		private Panel panelSelectScenario;
		private Button buttonSelectScenarioSpecifyCoord;
		private Button buttonLoadAsGpsTrackLog;
		private Button buttonLoadAsCommentFile;
		private Button buttonSelectScenarioGSC;
		private Button buttonLoadAsGpsTargetPlace;
	}
}
