/*
 * Shows a grid of buttons for UTM zones 1 to 60 and reports the chosen zone. Zone 1 comes from the
 * designer; the constructor builds zones 2 to 60 with the same size, in columns of ten. A click
 * stores the button's Tag as SelectedZone and then raises ZoneSelected, so handlers read
 * SelectedZone while the event runs.
 */
namespace AlnoRex.StdCtrls
{
	using System;
	using System.Drawing;
	using System.ComponentModel;
	using System.Windows.Forms;

	/// <summary>
	/// Summary description for ZoneUtmSelectControl.
	/// </summary>
	public class ZoneUtmSelectCtrl : System.Windows.Forms.UserControl
	{
		/// <summary>
		/// Raised after SelectedZone has been updated, with this control as sender.
		/// </summary>
		public System.EventHandler ZoneSelected;
		private System.Windows.Forms.Button buttonZone1;
		private System.Windows.Forms.Label label4;

		/// <summary>
		/// Stays 0 until a zone button is clicked.
		/// </summary>
		public int SelectedZone = 0;
		/// <summary> 
		/// Required designer variable.
		/// </summary>
		private System.ComponentModel.IContainer components = null;

		public ZoneUtmSelectCtrl()
		{
			// 
			// Required for Windows.Forms Class Composition Designer support
			//
			InitializeComponent();

			// The designer button sets the size and origin for all the generated buttons.
			Button btnMoto = buttonZone1;
			for (int zone = 2; zone <= 60 ; zone++) {
				Button btnSys = new Button();
				btnSys.TextAlign = System.Drawing.ContentAlignment.MiddleCenter;
				btnSys.Text = zone.ToString() + "系";
				btnSys.Tag = zone.ToString();
				btnSys.Width = btnMoto.Width;
				btnSys.Height = btnMoto.Height;
				btnSys.Click += new System.EventHandler(button_Click);
				// Zones fill columns of ten. For zone 23, (23-1)/10 = 2 gives the third column and
				// (23-1)%10 = 2 gives the third row, with 4 pixels between columns and 2 between
				// rows.
				btnSys.Left = btnMoto.Left + (btnMoto.Width + 4) * ((zone - 1) / 10);
				btnSys.Top = btnMoto.Top + (btnMoto.Height + 2) * ((zone - 1) % 10);

				this.Controls.Add(btnSys);
			}

			if (!GIS.IsLangJp) {
				label4.Text = "Select UTM zone.";
				// Every Button here, including the designer one with Tag "1", carries its zone
				// number in Tag, so the English caption is built from it.
				foreach (Control ctrl in this.Controls) 
					if (ctrl is Button) 
						ctrl.Text = "Zone " + ctrl.Tag.ToString();
			}

		}

		private void button_Click(object sender, System.EventArgs e)
		{
			// The Tag string is parsed back to the zone number.
			SelectedZone = Convert.ToInt32(((Button)sender).Tag);
			if (ZoneSelected != null) ZoneSelected(this, new System.EventArgs());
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
			this.buttonZone1 = new System.Windows.Forms.Button();
			this.label4 = new System.Windows.Forms.Label();
			this.SuspendLayout();
			// 
			// buttonZone1
			// 
			this.buttonZone1.Location = new System.Drawing.Point(7, 27);
			this.buttonZone1.Name = "buttonZone1";
			this.buttonZone1.Size = new System.Drawing.Size(64, 28);
			this.buttonZone1.TabIndex = 16;
			this.buttonZone1.Tag = "1";
			this.buttonZone1.Text = "１系";
			this.buttonZone1.UseVisualStyleBackColor = true;
			this.buttonZone1.Click += new System.EventHandler(this.button_Click);
			// 
			// label4
			// 
			this.label4.Font = new System.Drawing.Font("メイリオ", 12F, System.Drawing.FontStyle.Regular, System.Drawing.GraphicsUnit.Point, ((byte)(128)));
			this.label4.Location = new System.Drawing.Point(3, 0);
			this.label4.Name = "label4";
			this.label4.Size = new System.Drawing.Size(317, 24);
			this.label4.TabIndex = 33;
			this.label4.Text = "UTM座標の系を選択してください。";
			this.label4.TextAlign = System.Drawing.ContentAlignment.MiddleLeft;
			// 
			// ZoneUtmSelectCtrl
			// 
			this.AutoScaleDimensions = new System.Drawing.SizeF(7F, 18F);
			this.AutoScaleMode = System.Windows.Forms.AutoScaleMode.Font;
			this.Controls.Add(this.buttonZone1);
			this.Controls.Add(this.label4);
			this.Font = new System.Drawing.Font("メイリオ", 9F, System.Drawing.FontStyle.Regular, System.Drawing.GraphicsUnit.Point, ((byte)(128)));
			this.Margin = new System.Windows.Forms.Padding(3, 4, 3, 4);
			this.Name = "ZoneUtmSelectCtrl";
			this.Size = new System.Drawing.Size(400, 328);
			this.ResumeLayout(false);

		}
		#endregion
	}
}
