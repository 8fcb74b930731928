namespace AlnoRex.StdCtrls
{
	using System;
	using System.Drawing;
	using System.ComponentModel;
	using System.Windows.Forms;

	/// <summary>
	/// Summary description for ColorSelectBox.
	/// </summary>
	public class ColorSelectBox : System.Windows.Forms.UserControl
	{
		/// <summary> 
		/// Required designer variable.
		/// </summary>
		private System.ComponentModel.IContainer components = null;

		public ColorSelectBox()
		{
			// 
			// Required for Windows.Forms Class Composition Designer support
			//
			InitializeComponent();

			this.BackColor = System.Drawing.Color.White;
		}

		/// <summary> 
		/// Clean up any resources being used.
		/// </summary>
		protected override void Dispose( bool disposing )
		{
			if( disposing && (components != null) )
			{
				components.Dispose();
			}
			base.Dispose( disposing );
		}

		#region Component Designer generated code
		/// <summary> 
		/// Required method for Designer support - do not modify 
		/// the contents of this method with the code editor.
		/// </summary>
		private void InitializeComponent()
		{
			this.SuspendLayout();
			// 
			// ColorSelectPanel
			// 
			this.AutoScaleDimensions = new System.Drawing.SizeF(6F, 12F);
			this.AutoScaleMode = System.Windows.Forms.AutoScaleMode.Font;
			this.BorderStyle = System.Windows.Forms.BorderStyle.FixedSingle;
			this.Name = "ColorSelectPanel";
			this.Size = new System.Drawing.Size(120, 20);
			this.Click += new System.EventHandler(this.ColorSelectPanel_Click);
			this.ResumeLayout(false);

		}
		#endregion

		/// <summary>
		/// The dialog starts from the current colour. Cancelling leaves the colour unchanged.
		/// </summary>
		private void ColorSelectPanel_Click(object sender, System.EventArgs e)
		{
			ColorDialog colorDlg = new ColorDialog();
			colorDlg.Color = this.BackColor;
			if (colorDlg.ShowDialog() == DialogResult.OK) this.BackColor = colorDlg.Color;
			colorDlg.Dispose();
		}

		/// <summary>
		/// The selection lives only in BackColor, so setting BackColor directly also changes
		/// SelectedColor.
		/// </summary>
		public System.Drawing.Color SelectedColor {
			get {
				return this.BackColor;
			}
			set {
				this.BackColor = value;
			}
		}
	}
}
