/*
 * A dialog that checks a user ID and licence code pair for a named extension. Either box changing
 * runs the check again, and a matching pair is saved to the application config. A code is valid
 * when it equals the code derived from the ID and one time string: a fixed one, or the first day
 * of the current month or of one of the 36 months after it. The second CheckLicense overload tries
 * only the fixed string, this month and next month, and changes neither the UI nor the config.
 */
using System;
using System.ComponentModel;
using System.Drawing;
using System.Windows.Forms;

namespace AlnoRex.Plugins {
	public class LicenseForm : Form {

		private System.Windows.Forms.Button buttonExecute;
		private System.Windows.Forms.TextBox textBoxLicense;
		private System.Windows.Forms.TextBox textBoxUserID;
		private System.Windows.Forms.Label label1;
		private System.Windows.Forms.Label label2;
		private System.Windows.Forms.Label label3;
		private System.Windows.Forms.Label labelState;

		private string m_extensionName = "GrmExtension";
		/// <summary>
		/// The user ID key stays the same for every extension, while the code key is built from the
		/// extension name in the constructor.
		/// </summary>
		private string m_extensionUserTag = "GrmExtensionUserID";
		private string m_extensionLicTag = "";
		/// <summary>
		/// CreateLisenceCode reads indexes 0 through this value, so an ID needs more than 7
		/// characters; a shorter one yields "?".
		/// </summary>
		private const int ctLicLength = 7;

		private System.ComponentModel.IContainer components = null;

		public LicenseForm(string extensionTitle, string extensionName) {
			InitializeComponent();

			label3.Text = extensionTitle + "は認証されていないか、試用期限が過ぎています。";
			if(! GIS.IsLangJp){
				this.Text = "Extension license";
				label3.Text = "This PC is not licensed for " + extensionTitle + " or license is expired.";
				labelState.Text = "Please enter license code.";
				label1.Text = "User ID:";
				label2.Text = "License code:";
				buttonExecute.Text = "Close";
			}

			m_extensionName = extensionName;
			m_extensionLicTag = extensionName + "LicenseCode";
			// Setting the boxes raises TextChanged, so a check, and a config save on a match,
			// already runs here before Load.
			textBoxUserID.Text = GIS.AppConfig[m_extensionUserTag];
			textBoxLicense.Text = GIS.AppConfig[m_extensionLicTag];
		}

		public String GuideMessage {
			set { label3.Text = value; }
		}

		private void Form_Load(object sender, EventArgs e) {
			GIS.AppConfig.SetFormIcon(this);
			CheckLicense();
		}

		public bool CheckLicense() {
			string time = "99991201";
			bool match = false;

			match = CreateLisenceCode(textBoxUserID.Text, time) == textBoxLicense.Text;

			const int verStep = 36;
			int verCount = 0;
			// verCount runs from 0 to 36 inclusive, giving 37 month strings from this month
			// onward; the loop stops at the first match.
			while(!match && (verCount <= verStep)) {
				DateTime dt = DateTime.Now;
				dt = dt.AddMonths(verCount);

				// The day part is always 01, so every date within a month gives the same string.
				time = dt.ToString("yyyyMM01");
				match = CreateLisenceCode(textBoxUserID.Text, time) == textBoxLicense.Text;

				verCount++;
			}

			bool jP = GIS.IsLangJp;
			if(match) {
				// 最新のユーザーID/ライセンスコードを保存
				GIS.AppConfig.Update(m_extensionUserTag, textBoxUserID.Text);
				GIS.AppConfig.Update(m_extensionLicTag, textBoxLicense.Text);

				labelState.Text = jP? "認証されました。" : "Licensed.";
			} else {
				labelState.Text = jP ? "登録されたユーザー名とライセンスコードを指定してください。"
									 : "Please enter user id and lisence code.";
			}

			return match;
		}

		/// <summary>
		/// Uses the arguments instead of the text boxes and leaves labels and config untouched.
		/// </summary>
		public bool CheckLicense(string userID, string code) {
			string time = "99991201";
			bool match = false;

			match = CreateLisenceCode(userID, time) == code;

			if(!match) {
				DateTime dt = DateTime.Now;
				time = dt.ToString("yyyyMM01");
				match = CreateLisenceCode(userID, time) == code;
			}

			if(!match) {
				DateTime dt = DateTime.Now;
				dt = dt.AddMonths(1);
				time = dt.ToString("yyyyMM01");
				match = CreateLisenceCode(userID, time) == code;
			}

			return match;
		}

		private string CreateLisenceCode(string id, string time) {
			// Only the ID length is checked. The time strings built in this class are always 8
			// characters, matching the indexes the loop reads.
			if(id == null || id.Length <= ctLicLength)
				return "?";

			string restr = m_extensionName;
			if(m_extensionName == "GrmExtension")
				restr = "gyoroman";


			string c = "";
			// Goes from index 7 down to 0, ANDs the three character codes, and keeps the last
			// decimal digit, so a code is always 8 digits in reverse index order. For example,
			// codes 49, 65 and 57 AND to 1, which adds the digit "1".
			for(int idx = ctLicLength; idx >= 0; idx--) {
				string s = Convert.ToInt32(restr[idx] & id[idx] & time[idx]).ToString();
				c += s[s.Length - 1];
			}

			return c;
		}

		private void textBox_TextChanged(object sender, EventArgs e) {
			CheckLicense();
		}

		private void buttonExecute_Click(object sender, EventArgs e) {
			// The result comes from a fresh check, and Close ends the dialog with it.
			DialogResult = CheckLicense() ? DialogResult.OK : DialogResult.Cancel;
			Close();
		}

		protected override void Dispose(bool disposing) {
			if(disposing && (components != null)) {
				components.Dispose();
			}
			base.Dispose(disposing);
		}

		#region Windows Form Designer generated code
		private void InitializeComponent() {
			this.buttonExecute = new System.Windows.Forms.Button();
			this.textBoxLicense = new System.Windows.Forms.TextBox();
			this.textBoxUserID = new System.Windows.Forms.TextBox();
			this.label1 = new System.Windows.Forms.Label();
			this.label2 = new System.Windows.Forms.Label();
			this.label3 = new System.Windows.Forms.Label();
			this.labelState = new System.Windows.Forms.Label();
			this.SuspendLayout();

			this.buttonExecute.Anchor = ((System.Windows.Forms.AnchorStyles)((System.Windows.Forms.AnchorStyles.Top | System.Windows.Forms.AnchorStyles.Right)));
			this.buttonExecute.Location = new System.Drawing.Point(322, 102);
			this.buttonExecute.Margin = new System.Windows.Forms.Padding(3, 4, 3, 4);
			this.buttonExecute.Name = "buttonExecute";
			this.buttonExecute.Size = new System.Drawing.Size(80, 26);
			this.buttonExecute.TabIndex = 0;
			this.buttonExecute.Text = "閉じる";
			this.buttonExecute.UseVisualStyleBackColor = true;
			this.buttonExecute.Click += new System.EventHandler(this.buttonExecute_Click);

			this.textBoxLicense.Location = new System.Drawing.Point(136, 102);
			this.textBoxLicense.Margin = new System.Windows.Forms.Padding(3, 4, 3, 4);
			this.textBoxLicense.Name = "textBoxLicense";
			this.textBoxLicense.Size = new System.Drawing.Size(123, 25);
			this.textBoxLicense.TabIndex = 2;
			this.textBoxLicense.TextChanged += new System.EventHandler(this.textBox_TextChanged);

			this.textBoxUserID.Anchor = ((System.Windows.Forms.AnchorStyles)(((System.Windows.Forms.AnchorStyles.Top | System.Windows.Forms.AnchorStyles.Left)
						| System.Windows.Forms.AnchorStyles.Right)));
			this.textBoxUserID.Location = new System.Drawing.Point(136, 69);
			this.textBoxUserID.Margin = new System.Windows.Forms.Padding(3, 4, 3, 4);
			this.textBoxUserID.Name = "textBoxUserID";
			this.textBoxUserID.Size = new System.Drawing.Size(266, 25);
			this.textBoxUserID.TabIndex = 4;
			this.textBoxUserID.TextChanged += new System.EventHandler(this.textBox_TextChanged);

			this.label1.AutoSize = true;
			this.label1.Location = new System.Drawing.Point(14, 72);
			this.label1.Name = "label1";
			this.label1.Size = new System.Drawing.Size(82, 18);
			this.label1.TabIndex = 5;
			this.label1.Text = "ユーザーID：";

			this.label2.AutoSize = true;
			this.label2.Location = new System.Drawing.Point(14, 105);
			this.label2.Name = "label2";
			this.label2.Size = new System.Drawing.Size(116, 18);
			this.label2.TabIndex = 5;
			this.label2.Text = "ライセンスコード：";

			this.label3.AutoSize = true;
			this.label3.Font = new System.Drawing.Font("メイリオ", 9F, System.Drawing.FontStyle.Regular, System.Drawing.GraphicsUnit.Point, ((byte)(128)));
			this.label3.Location = new System.Drawing.Point(12, 9);
			this.label3.Name = "label3";
			this.label3.Size = new System.Drawing.Size(404, 18);
			this.label3.TabIndex = 6;
			this.label3.Text = "ギョロビュー拡張機能が認証されていないか、試用期限が過ぎています。";

			this.labelState.AutoSize = true;
			this.labelState.Font = new System.Drawing.Font("メイリオ", 9F, System.Drawing.FontStyle.Regular, System.Drawing.GraphicsUnit.Point, ((byte)(128)));
			this.labelState.Location = new System.Drawing.Point(12, 34);
			this.labelState.Name = "labelState";
			this.labelState.Size = new System.Drawing.Size(298, 18);
			this.labelState.TabIndex = 6;
			this.labelState.Text = "ユーザーIDとライセンスコードを指定してください。";

			this.AutoScaleDimensions = new System.Drawing.SizeF(7F, 18F);
			this.AutoScaleMode = System.Windows.Forms.AutoScaleMode.Font;
			this.ClientSize = new System.Drawing.Size(414, 141);
			this.Controls.Add(this.labelState);
			this.Controls.Add(this.label3);
			this.Controls.Add(this.label2);
			this.Controls.Add(this.label1);
			this.Controls.Add(this.textBoxUserID);
			this.Controls.Add(this.textBoxLicense);
			this.Controls.Add(this.buttonExecute);
			this.Font = new System.Drawing.Font("メイリオ", 9F, System.Drawing.FontStyle.Regular, System.Drawing.GraphicsUnit.Point, ((byte)(128)));
			this.FormBorderStyle = System.Windows.Forms.FormBorderStyle.FixedDialog;
			this.Margin = new System.Windows.Forms.Padding(3, 4, 3, 4);
			this.Name = "LicenseForm";
			this.ShowInTaskbar = false;
			this.StartPosition = System.Windows.Forms.FormStartPosition.CenterParent;
			this.Text = "ギョロビュー拡張機能の認証";
			this.Load += new System.EventHandler(this.Form_Load);
			this.ResumeLayout(false);
			this.PerformLayout();
		}
		#endregion
	}
}
