/*
 * A one-line input dialog: Enter sets the dialog result to OK and Escape sets it to Cancel. A
 * close request is cancelled and the form is hidden, so the same instance and its text can be
 * shown again. Its layout is restored from the application config on creation and saved back on
 * disposal.
 */
using System.Drawing;
using System.ComponentModel;
using System.Windows.Forms;


namespace AlnoRex
{
	public class JStCommandLineForm : System.Windows.Forms.Form
	{
		private System.Windows.Forms.TextBox textBox;

		private System.ComponentModel.Container components = null;

		public JStCommandLineForm()
		{
			InitializeComponent();
			GIS.AppConfig.RestoreFormLayout(this);
			// The designer text is Japanese; other languages get this English title.
			if(!GIS.IsLangJp)	this.Text	= "Command line";
		}

		protected override void Dispose( bool disposing )
		{
			if( disposing ) {
				if(components != null) {
					components.Dispose();
				}
			}
			base.Dispose( disposing );
			// The layout is saved only here, since closing never disposes the form.
			GIS.AppConfig.SaveFormLayout(this);
		}

		#region Windows Form Designer generated code
		private void InitializeComponent()
		{
			this.textBox = new System.Windows.Forms.TextBox();
			this.SuspendLayout();

			this.textBox.Dock = System.Windows.Forms.DockStyle.Fill;
			this.textBox.Location = new System.Drawing.Point(0, 0);
			this.textBox.Name = "textBox";
			this.textBox.Size = new System.Drawing.Size(410, 19);
			this.textBox.TabIndex = 0;
			this.textBox.KeyPress +=new System.Windows.Forms.KeyPressEventHandler(textBox_KeyPress);

			this.AutoScaleBaseSize = new System.Drawing.Size(5, 12);
			this.ClientSize = new System.Drawing.Size(410, 16);
			this.Controls.Add(this.textBox);
			this.FormBorderStyle = System.Windows.Forms.FormBorderStyle.FixedToolWindow;
			this.Name = "JStCommandLineForm";
			this.StartPosition = System.Windows.Forms.FormStartPosition.CenterParent;
			this.Text = "コマンドライン";
			this.Closing +=new System.ComponentModel.CancelEventHandler(JStCommandLineForm_Closing);
			this.ResumeLayout(false);
			this.PerformLayout();

		}
		#endregion

		public string InputString
		{
			get { return textBox.Text; }
			set { textBox.Text = value; }
		}

		private void textBox_KeyPress(object sender, System.Windows.Forms.KeyPressEventArgs e)
		{
			// Enter arrives as a carriage return character, and 27 is the Escape character.
			if(e.KeyChar == '\r')						// RETURN
				DialogResult = System.Windows.Forms.DialogResult.OK;
			else if(e.KeyChar == (char)27)				// ESC
				DialogResult = System.Windows.Forms.DialogResult.Cancel;
		}

		private void JStCommandLineForm_Closing(object sender, System.ComponentModel.CancelEventArgs e)
		{
			// Cancelling keeps the form alive, so only Dispose ends it.
			e.Cancel = true;
			this.Hide();
		}
	}
}
