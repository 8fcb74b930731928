/*
 * A dialog where the user picks a coordinate system and types a vertical and a horizontal value
 * for a clicked point. On load it restores the last coordinate system and texts from GIS.AppConfig
 * and relabels the fields to match. OK rejects values that read as zero, saves the inputs back to
 * AppConfig and closes with DialogResult.OK. Callers then read SpecifiedV, SpecifiedH or
 * SelectedCoord, or call GetPositionAsSystemCoord to get the point in GIS.SystemCoord.
 */
using System;
using System.Drawing;
using System.Linq;
using System.Windows.Forms;
using AlnoRex.Coordinate;

namespace AlnoRex.StdCtrls
{
    public class PointSpecifyForm : Form
    {
        /// <summary>
        /// AppConfig keys that Form_Load reads and buttonOK_Click writes, so entries persist
        /// between openings of the dialog.
        /// </summary>
        private const string ctSelectedCoord = "PointSpecifyFormSelectedCoord";
        private const string ctSpecifiedV = "PointSpecifyFormSpecifiedV";
        private const string ctSpecifiedH = "PointSpecifyFormSpecifiedH";

        private Label labelGuide;
        private TextBox textBoxV;
        private TextBox textBoxH;
        private Button buttonOK;
        private Label labelV;
        private Label labelH;
        private Label labelHints;
        private StdCtrls.CoordSelectBoxEx coordSelectBox;
        private System.ComponentModel.IContainer components = null;

        public PointSpecifyForm()
        {
            this.InitializeComponent();
        }
        private void Form_Load(object sender, EventArgs e)
        {
            if (GIS.AppConfig.Contains(ctSelectedCoord))
                this.coordSelectBox.SelectedCoord = GeoCoord.FromString(GIS.AppConfig[ctSelectedCoord]);

            if (GIS.AppConfig.Contains(ctSpecifiedV))
                this.textBoxV.Text = GIS.AppConfig[ctSpecifiedV];

            if (GIS.AppConfig.Contains(ctSpecifiedH))
                this.textBoxH.Text = GIS.AppConfig[ctSpecifiedH];

            // Relabels the fields for the restored coordinate system; the handler ignores sender
            // and e, so nulls are fine.
            this.coordSelectBox_SelectedCoordChanged(null, null);
        }
        private void Form_Closed(object sender, FormClosedEventArgs e)
        {
        }

        public string GuideMessage
        {
            set { this.labelGuide.Text = value; }
        }
        public bool CoordSelectionEnable
        {
            set { this.coordSelectBox.Enabled = value; }
        }

        public GeoCoord SelectedCoord
        {
            get { return this.coordSelectBox.SelectedCoord; }
        }

        /// <summary>
        /// Text with no apostrophe, comma or space is parsed as one number. Otherwise exactly three
        /// parts are read as degrees, minutes and seconds; e.g. "43'12'09" gives 43 + 12/60 +
        /// 9/3600 = 43.2025. The sign of the degrees part applies to the whole sum, so "-43'12'09"
        /// gives -43.2025. Any other part count or a parse error leaves 0.
        /// </summary>
        private double TextToCoord(string text)
        {
            double value = 0;
            char[] delims = new char[] { '\'', ',', ' ' };

            try
            {
                if (text.IndexOfAny(delims) < 0)
                    value = Convert.ToDouble(text);
                else
                {
                    string[] parts = text.Split(delims);
                    if (parts.Length == 3)
                        value = (parts[0].TrimStart().StartsWith("-") ? -1 : 1)
                              * (Math.Abs(Convert.ToDouble(parts[0]))
                              + Convert.ToDouble(parts[1]) / 60
                              + Convert.ToDouble(parts[2]) / 3600);
                }
            }
            catch { }

            return value;
        }
        public double SpecifiedV
        {
            get { return TextToCoord(this.textBoxV.Text); }
            set { this.textBoxV.Text = value.ToString(); }
        }
        public double SpecifiedH
        {
            get { return TextToCoord(this.textBoxH.Text); }
            set { this.textBoxH.Text = value.ToString(); }
        }

        /// <summary>
        /// The horizontal value goes first and the vertical second, with AxisSwap set, and the
        /// result is written into x and y.
        /// </summary>
        public void GetPositionAsSystemCoord(ref double x, ref double y)
        {
            double lonInSpecifiedCoord = this.SpecifiedH;
            double latInSpecifiedCoord = this.SpecifiedV;
            var trans = new GeoTransrator(this.SelectedCoord, GIS.SystemCoord)
            {
                AxisSwap = true,
            };
            trans.Convert(lonInSpecifiedCoord, latInSpecifiedCoord, ref x, ref y);
        }
        private void coordSelectBox_SelectedCoordChanged(object sender, EventArgs e)
        {
            var isLangJp = GIS.IsLangJp;
            // Plane systems label the fields X and Y. Other systems label them latitude and
            // longitude and show the degree/minute/second hint.
            if(this.coordSelectBox.SelectedCoord.IsPlaneCoord)
            {
                this.labelV.Text = isLangJp ? "Ｘ：" : "X:";
                this.labelH.Text = isLangJp ? "Ｙ：" : "Y:";
                this.labelHints.Text = isLangJp 
                    ? "座標は方位座標系(縦軸がX)、単位はメートルで指定してください。" 
                    : "Specify coordinates using azimuth coordination system (vertical axis:X, horizontal axis:Y).";
            }
            else
            {
                this.labelV.Text = isLangJp ? "緯度：" : "Lat:";
                this.labelH.Text = isLangJp ? "経度：" : "Lon:";
                this.labelHints.Text = isLangJp 
                    ? "座標を度分秒で指定する場合には、半角カンマか半角シングルクォーテーションで区切ってください。例）43'12'09" 
                    : "Use comma (,) or single quotation (') to specify coordinates in degree/minute/second. For example; 43'12'09"; 
            }
        }
        private void buttonOK_Click(object sender, EventArgs e)
        {
            // 0 is what TextToCoord returns on failure, so this rejects unparseable text, and also
            // a value of exactly 0.
            if (this.SpecifiedH==0 || this.SpecifiedV==0)
            {
                MessageBox.Show(GIS.IsLangJp ? "座標の指定が誤っています。" : "Designated coordinates are incorrect.");
                return;
            }
            // Raw texts are stored rather than parsed numbers, so degree/minute/second input comes
            // back in the same form. Nothing is saved when validation fails.
            GIS.AppConfig.Update(ctSelectedCoord, this.coordSelectBox.SelectedCoord.ToString());
            GIS.AppConfig.Update(ctSpecifiedV, this.textBoxV.Text);
            GIS.AppConfig.Update(ctSpecifiedH, this.textBoxH.Text);
            this.DialogResult = DialogResult.OK;
            this.Close();
        }
        protected override void Dispose(bool disposing)
        {
            if (disposing && (this.components != null))
            {
                this.components.Dispose();
            }
            base.Dispose(disposing);
        }

        /// <summary>
        /// Builds the layout, sets WGS84 as the default coordinate system before Form_Load may
        /// replace it, and wires the Click, SelectedCoordChanged, Load and FormClosed handlers.
        /// </summary>
        private void InitializeComponent()
        {
            this.labelGuide = new Label();
            this.textBoxV = new TextBox();
            this.textBoxH = new TextBox();
            this.buttonOK = new Button();
            this.labelV = new Label();
            this.labelH = new Label();
            this.labelHints = new Label();
            this.coordSelectBox = new StdCtrls.CoordSelectBoxEx();
            SuspendLayout();
            

            this.labelGuide.Anchor = AnchorStyles.Left | AnchorStyles.Right | AnchorStyles.Top;
            this.labelGuide.AutoSize = true;
            this.labelGuide.Font = new Font("メイリオ", 9.75F, FontStyle.Regular, GraphicsUnit.Point, ((byte)(128)));
            this.labelGuide.Location = new Point(0, 9);
            this.labelGuide.Name = "labelGuide";
            this.labelGuide.Size = new Size(321, 20);
            this.labelGuide.TabIndex = 0;
            this.labelGuide.Text = "クリックした点の座標系と位置を指定してください。";
            
            
            this.textBoxV.Location = new Point(56, 65);
            this.textBoxV.Name = "textBoxV";
            this.textBoxV.Size = new Size(100, 25);
            this.textBoxV.TabIndex = 2;
            this.textBoxV.TextAlign = HorizontalAlignment.Right;
            
            
            this.textBoxH.Location = new Point(56, 96);
            this.textBoxH.Name = "textBoxH";
            this.textBoxH.Size = new Size(100, 25);
            this.textBoxH.TabIndex = 3;
            this.textBoxH.TextAlign = HorizontalAlignment.Right;
            
            
            this.buttonOK.Location = new Point(244, 93);
            this.buttonOK.Name = "buttonOK";
            this.buttonOK.Size = new Size(75, 28);
            this.buttonOK.TabIndex = 4;
            this.buttonOK.Text = "OK";
            this.buttonOK.UseVisualStyleBackColor = true;
            this.buttonOK.Click += this.buttonOK_Click;

            this.labelV.AutoSize = true;
            this.labelV.Location = new Point(12, 68);
            this.labelV.Name = "labelV";
            this.labelV.Size = new Size(28, 18);
            this.labelV.TabIndex = 4;
            this.labelV.Text = "X：";

            this.labelH.AutoSize = true;
            this.labelH.Location = new Point(12, 99);
            this.labelH.Name = "labelH";
            this.labelH.Size = new Size(28, 18);
            this.labelH.TabIndex = 4;
            this.labelH.Text = "Y：";

            this.labelHints.Anchor = AnchorStyles.Left | AnchorStyles.Right | AnchorStyles.Top;
            this.labelHints.Font = new Font("メイリオ", 8.25F, FontStyle.Regular, GraphicsUnit.Point, ((byte)(128)));
            this.labelHints.ImageAlign = ContentAlignment.MiddleLeft;
            this.labelHints.Location = new Point(12, 132);
            this.labelHints.Name = "labelHints";
            this.labelHints.Size = new Size(307, 35);
            this.labelHints.TabIndex = 0;
            this.labelHints.Text = "座標を度分秒で指定する場合には、半角カンマか半角シングルクォーテーションで区切ってください。例）43'12'09";

            
            this.coordSelectBox.BackColor = Color.Transparent;
            this.coordSelectBox.Location = new Point(12, 32);
            this.coordSelectBox.Name = "coordSelectBox";
            this.coordSelectBox.SelectedCoord = GeoCoords.WGS84;
            this.coordSelectBox.Size = new Size(200, 27);
            this.coordSelectBox.TabIndex = 5;
            this.coordSelectBox.SelectedCoordChanged += this.coordSelectBox_SelectedCoordChanged;
            
            this.AutoScaleDimensions = new SizeF(7F, 18F);
            this.AutoScaleMode = AutoScaleMode.Font;
            this.ClientSize = new Size(331, 168);
            this.Controls.Add(this.coordSelectBox);
            this.Controls.Add(this.labelH);
            this.Controls.Add(this.labelV);
            this.Controls.Add(this.buttonOK);
            this.Controls.Add(this.textBoxH);
            this.Controls.Add(this.textBoxV);
            this.Controls.Add(this.labelHints);
            this.Controls.Add(this.labelGuide);
            this.Font = new Font("メイリオ", 9F, FontStyle.Regular, GraphicsUnit.Point, ((byte)(128)));
            this.FormBorderStyle = FormBorderStyle.FixedToolWindow;
            this.Margin = new Padding(3, 4, 3, 4);
            this.MaximizeBox = false;
            this.MinimizeBox = false;
            this.Name = "PointSpecifyForm";
            this.ShowInTaskbar = false;
            this.StartPosition = FormStartPosition.CenterParent;
            this.Text = "画像の位置合わせ";
            this.Load += this.Form_Load;
            this.FormClosed += this.Form_Closed;
            ResumeLayout(false);
            PerformLayout();
        }
    }
}
