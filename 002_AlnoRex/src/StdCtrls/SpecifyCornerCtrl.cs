/*
 * Collects the four corners of a frame, as X/Y in metres or, when IsLatLon is set, as
 * latitude/longitude. The two check boxes choose which diagonal pair is typed: LT enables the
 * top-left and bottom-right boxes, and LB enables the bottom-left and top-right ones. On each text
 * or check change, UpdateText copies values from the editable pair into the other, so with one box
 * checked the frame is an axis-aligned rectangle. UpdateForm sets labels, read-only and enabled
 * states. GetPoints parses all eight boxes through CnvValue.
 */
using System;
using System.ComponentModel;
using System.Drawing;
using System.Windows.Forms;

namespace AlnoRex.StdCtrls
{
    /// <summary>
    /// 枠の四隅を指定するための共通コントロール
    /// </summary>
    public class SpecifyCornerCtrl : UserControl
    {
        #region コンストラクター
        /// <summary>
        /// コンストラクター
        /// </summary>
        public SpecifyCornerCtrl()
        {
            InitializeComponent();

            // UpdateForm, called next, rewrites the guide and axis labels again for the current
            // mode.
            if ( !GIS.IsLangJp )
            {
                label3.Text = "Specify coordinates of four corners.";
                labelGuide.Text = "Specify coordinates using azimuth coordination system (vertical axis:X, horizontal axis:Y).";
                checkBoxLT.Text = "LT";
                checkBoxLB.Text = "LB";
                groupBoxLT.Text = "LT";
                groupBoxRT.Text = "RT";
                groupBoxLB.Text = "LB";
                groupBoxRB.Text = "RB";
            }

            // LT starts checked and LB unchecked, so at first only the top-left and bottom-right
            // boxes are editable.
            UpdateForm();
        }
        #endregion

        #region リソース解放関連
        /// <summary>
        /// 使用されているリソースに後始末をします。
        /// </summary>
        /// <param name="disposing">マネージ リソースを破棄する場合は true を、破棄しない場合は false です。</param>
        protected override void Dispose(bool disposing)
        {
            if (disposing && (components != null))
            {
                components.Dispose();
            }
            base.Dispose(disposing);
        }
        #endregion

        #region コンポーネント デザイナで生成されたコード

        /// <summary>
        /// デザイナ サポートに必要なメソッドです。このメソッドの内容を
        /// コード エディタで変更しないでください。
        /// </summary>
        private void InitializeComponent()
        {
            this.label3 = new System.Windows.Forms.Label();
            this.textBoxLTX = new System.Windows.Forms.TextBox();
            this.textBoxLTY = new System.Windows.Forms.TextBox();
            this.groupBoxLT = new System.Windows.Forms.GroupBox();
            this.checkBoxLT = new System.Windows.Forms.CheckBox();
            this.labelLTY = new System.Windows.Forms.Label();
            this.labelLTYU = new System.Windows.Forms.Label();
            this.labelLTXU = new System.Windows.Forms.Label();
            this.labelLTX = new System.Windows.Forms.Label();
            this.groupBoxRT = new System.Windows.Forms.GroupBox();
            this.labelRTY = new System.Windows.Forms.Label();
            this.labelRTYU = new System.Windows.Forms.Label();
            this.labelRTXU = new System.Windows.Forms.Label();
            this.labelRTX = new System.Windows.Forms.Label();
            this.textBoxRTX = new System.Windows.Forms.TextBox();
            this.textBoxRTY = new System.Windows.Forms.TextBox();
            this.groupBoxLB = new System.Windows.Forms.GroupBox();
            this.checkBoxLB = new System.Windows.Forms.CheckBox();
            this.labelLBY = new System.Windows.Forms.Label();
            this.labelLBYU = new System.Windows.Forms.Label();
            this.labelLBXU = new System.Windows.Forms.Label();
            this.labelLBX = new System.Windows.Forms.Label();
            this.textBoxLBX = new System.Windows.Forms.TextBox();
            this.textBoxLBY = new System.Windows.Forms.TextBox();
            this.groupBoxRB = new System.Windows.Forms.GroupBox();
            this.labelRBY = new System.Windows.Forms.Label();
            this.labelRBYU = new System.Windows.Forms.Label();
            this.labelRBXU = new System.Windows.Forms.Label();
            this.labelRBX = new System.Windows.Forms.Label();
            this.textBoxRBX = new System.Windows.Forms.TextBox();
            this.textBoxRBY = new System.Windows.Forms.TextBox();
            this.labelGuide = new System.Windows.Forms.Label();
            this.groupBoxLT.SuspendLayout();
            this.groupBoxRT.SuspendLayout();
            this.groupBoxLB.SuspendLayout();
            this.groupBoxRB.SuspendLayout();
            this.SuspendLayout();
            // 
            // label3
            // 
            this.label3.Font = new System.Drawing.Font("メイリオ", 12F, System.Drawing.FontStyle.Regular, System.Drawing.GraphicsUnit.Point, ((byte)(128)));
            this.label3.Location = new System.Drawing.Point(3, 0);
            this.label3.Name = "label3";
            this.label3.Size = new System.Drawing.Size(317, 24);
            this.label3.TabIndex = 18;
            this.label3.Text = "四隅の座標を指定してください。";
            this.label3.TextAlign = System.Drawing.ContentAlignment.MiddleLeft;
            // 
            // textBoxLTX
            // 
            this.textBoxLTX.Location = new System.Drawing.Point(56, 24);
            this.textBoxLTX.Name = "textBoxLTX";
            this.textBoxLTX.Size = new System.Drawing.Size(80, 25);
            this.textBoxLTX.TabIndex = 1;
            this.textBoxLTX.TextChanged += new System.EventHandler(this.textBox_TextChanged);
            // 
            // textBoxLTY
            // 
            this.textBoxLTY.Location = new System.Drawing.Point(56, 55);
            this.textBoxLTY.Name = "textBoxLTY";
            this.textBoxLTY.Size = new System.Drawing.Size(80, 25);
            this.textBoxLTY.TabIndex = 2;
            this.textBoxLTY.TextChanged += new System.EventHandler(this.textBox_TextChanged);
            // 
            // groupBoxLT
            // 
            this.groupBoxLT.Controls.Add(this.checkBoxLT);
            this.groupBoxLT.Controls.Add(this.labelLTY);
            this.groupBoxLT.Controls.Add(this.labelLTYU);
            this.groupBoxLT.Controls.Add(this.labelLTXU);
            this.groupBoxLT.Controls.Add(this.labelLTX);
            this.groupBoxLT.Controls.Add(this.textBoxLTX);
            this.groupBoxLT.Controls.Add(this.textBoxLTY);
            this.groupBoxLT.Location = new System.Drawing.Point(7, 86);
            this.groupBoxLT.Name = "groupBoxLT";
            this.groupBoxLT.Size = new System.Drawing.Size(180, 92);
            this.groupBoxLT.TabIndex = 0;
            this.groupBoxLT.TabStop = false;
            this.groupBoxLT.Text = "左上";
            // 
            // checkBoxLT
            // 
            this.checkBoxLT.AutoSize = true;
            this.checkBoxLT.Checked = true;
            this.checkBoxLT.CheckState = System.Windows.Forms.CheckState.Checked;
            this.checkBoxLT.Location = new System.Drawing.Point(6, 0);
            this.checkBoxLT.Name = "checkBoxLT";
            this.checkBoxLT.Size = new System.Drawing.Size(51, 22);
            this.checkBoxLT.TabIndex = 3;
            this.checkBoxLT.Text = "左上";
            this.checkBoxLT.UseVisualStyleBackColor = true;
            this.checkBoxLT.CheckedChanged += new System.EventHandler(this.checkBox_CheckedChanged);
            // 
            // labelLTY
            // 
            this.labelLTY.AutoSize = true;
            this.labelLTY.Location = new System.Drawing.Point(20, 58);
            this.labelLTY.Name = "labelLTY";
            this.labelLTY.Size = new System.Drawing.Size(16, 18);
            this.labelLTY.TabIndex = 0;
            this.labelLTY.Tag = "H";
            this.labelLTY.Text = "Y";
            // 
            // labelLTYU
            // 
            this.labelLTYU.AutoSize = true;
            this.labelLTYU.Location = new System.Drawing.Point(142, 62);
            this.labelLTYU.Name = "labelLTYU";
            this.labelLTYU.Size = new System.Drawing.Size(20, 18);
            this.labelLTYU.TabIndex = 0;
            this.labelLTYU.Tag = "unit";
            this.labelLTYU.Text = "m";
            // 
            // labelLTXU
            // 
            this.labelLTXU.AutoSize = true;
            this.labelLTXU.Location = new System.Drawing.Point(142, 31);
            this.labelLTXU.Name = "labelLTXU";
            this.labelLTXU.Size = new System.Drawing.Size(20, 18);
            this.labelLTXU.TabIndex = 0;
            this.labelLTXU.Tag = "unit";
            this.labelLTXU.Text = "m";
            // 
            // labelLTX
            // 
            this.labelLTX.AutoSize = true;
            this.labelLTX.Location = new System.Drawing.Point(20, 27);
            this.labelLTX.Name = "labelLTX";
            this.labelLTX.Size = new System.Drawing.Size(16, 18);
            this.labelLTX.TabIndex = 0;
            this.labelLTX.Tag = "V";
            this.labelLTX.Text = "X";
            // 
            // groupBoxRT
            // 
            this.groupBoxRT.Controls.Add(this.labelRTY);
            this.groupBoxRT.Controls.Add(this.labelRTYU);
            this.groupBoxRT.Controls.Add(this.labelRTXU);
            this.groupBoxRT.Controls.Add(this.labelRTX);
            this.groupBoxRT.Controls.Add(this.textBoxRTX);
            this.groupBoxRT.Controls.Add(this.textBoxRTY);
            this.groupBoxRT.Location = new System.Drawing.Point(225, 86);
            this.groupBoxRT.Name = "groupBoxRT";
            this.groupBoxRT.Size = new System.Drawing.Size(180, 92);
            this.groupBoxRT.TabIndex = 0;
            this.groupBoxRT.TabStop = false;
            this.groupBoxRT.Text = "右上";
            // 
            // labelRTY
            // 
            this.labelRTY.AutoSize = true;
            this.labelRTY.Location = new System.Drawing.Point(20, 58);
            this.labelRTY.Name = "labelRTY";
            this.labelRTY.Size = new System.Drawing.Size(16, 18);
            this.labelRTY.TabIndex = 0;
            this.labelRTY.Tag = "H";
            this.labelRTY.Text = "Y";
            // 
            // labelRTYU
            // 
            this.labelRTYU.AutoSize = true;
            this.labelRTYU.Location = new System.Drawing.Point(142, 62);
            this.labelRTYU.Name = "labelRTYU";
            this.labelRTYU.Size = new System.Drawing.Size(20, 18);
            this.labelRTYU.TabIndex = 0;
            this.labelRTYU.Tag = "unit";
            this.labelRTYU.Text = "m";
            // 
            // labelRTXU
            // 
            this.labelRTXU.AutoSize = true;
            this.labelRTXU.Location = new System.Drawing.Point(142, 31);
            this.labelRTXU.Name = "labelRTXU";
            this.labelRTXU.Size = new System.Drawing.Size(20, 18);
            this.labelRTXU.TabIndex = 0;
            this.labelRTXU.Tag = "unit";
            this.labelRTXU.Text = "m";
            // 
            // labelRTX
            // 
            this.labelRTX.AutoSize = true;
            this.labelRTX.Location = new System.Drawing.Point(20, 27);
            this.labelRTX.Name = "labelRTX";
            this.labelRTX.Size = new System.Drawing.Size(16, 18);
            this.labelRTX.TabIndex = 0;
            this.labelRTX.Tag = "V";
            this.labelRTX.Text = "X";
            // 
            // textBoxRTX
            // 
            this.textBoxRTX.Location = new System.Drawing.Point(56, 24);
            this.textBoxRTX.Name = "textBoxRTX";
            this.textBoxRTX.Size = new System.Drawing.Size(80, 25);
            this.textBoxRTX.TabIndex = 3;
            this.textBoxRTX.TextChanged += new System.EventHandler(this.textBox_TextChanged);
            // 
            // textBoxRTY
            // 
            this.textBoxRTY.Location = new System.Drawing.Point(56, 55);
            this.textBoxRTY.Name = "textBoxRTY";
            this.textBoxRTY.Size = new System.Drawing.Size(80, 25);
            this.textBoxRTY.TabIndex = 4;
            this.textBoxRTY.TextChanged += new System.EventHandler(this.textBox_TextChanged);
            // 
            // groupBoxLB
            // 
            this.groupBoxLB.Controls.Add(this.checkBoxLB);
            this.groupBoxLB.Controls.Add(this.labelLBY);
            this.groupBoxLB.Controls.Add(this.labelLBYU);
            this.groupBoxLB.Controls.Add(this.labelLBXU);
            this.groupBoxLB.Controls.Add(this.labelLBX);
            this.groupBoxLB.Controls.Add(this.textBoxLBX);
            this.groupBoxLB.Controls.Add(this.textBoxLBY);
            this.groupBoxLB.Location = new System.Drawing.Point(7, 184);
            this.groupBoxLB.Name = "groupBoxLB";
            this.groupBoxLB.Size = new System.Drawing.Size(180, 92);
            this.groupBoxLB.TabIndex = 0;
            this.groupBoxLB.TabStop = false;
            this.groupBoxLB.Text = "左下";
            // 
            // checkBoxLB
            // 
            this.checkBoxLB.AutoSize = true;
            this.checkBoxLB.Location = new System.Drawing.Point(6, 0);
            this.checkBoxLB.Name = "checkBoxLB";
            this.checkBoxLB.Size = new System.Drawing.Size(51, 22);
            this.checkBoxLB.TabIndex = 3;
            this.checkBoxLB.Text = "左下";
            this.checkBoxLB.UseVisualStyleBackColor = true;
            this.checkBoxLB.CheckedChanged += new System.EventHandler(this.checkBox_CheckedChanged);
            // 
            // labelLBY
            // 
            this.labelLBY.AutoSize = true;
            this.labelLBY.Location = new System.Drawing.Point(20, 58);
            this.labelLBY.Name = "labelLBY";
            this.labelLBY.Size = new System.Drawing.Size(16, 18);
            this.labelLBY.TabIndex = 0;
            this.labelLBY.Tag = "H";
            this.labelLBY.Text = "Y";
            // 
            // labelLBYU
            // 
            this.labelLBYU.AutoSize = true;
            this.labelLBYU.Location = new System.Drawing.Point(142, 62);
            this.labelLBYU.Name = "labelLBYU";
            this.labelLBYU.Size = new System.Drawing.Size(20, 18);
            this.labelLBYU.TabIndex = 0;
            this.labelLBYU.Tag = "unit";
            this.labelLBYU.Text = "m";
            // 
            // labelLBXU
            // 
            this.labelLBXU.AutoSize = true;
            this.labelLBXU.Location = new System.Drawing.Point(142, 31);
            this.labelLBXU.Name = "labelLBXU";
            this.labelLBXU.Size = new System.Drawing.Size(20, 18);
            this.labelLBXU.TabIndex = 0;
            this.labelLBXU.Tag = "unit";
            this.labelLBXU.Text = "m";
            // 
            // labelLBX
            // 
            this.labelLBX.AutoSize = true;
            this.labelLBX.Location = new System.Drawing.Point(20, 27);
            this.labelLBX.Name = "labelLBX";
            this.labelLBX.Size = new System.Drawing.Size(16, 18);
            this.labelLBX.TabIndex = 0;
            this.labelLBX.Tag = "V";
            this.labelLBX.Text = "X";
            // 
            // textBoxLBX
            // 
            this.textBoxLBX.Location = new System.Drawing.Point(56, 24);
            this.textBoxLBX.Name = "textBoxLBX";
            this.textBoxLBX.Size = new System.Drawing.Size(80, 25);
            this.textBoxLBX.TabIndex = 5;
            this.textBoxLBX.TextChanged += new System.EventHandler(this.textBox_TextChanged);
            // 
            // textBoxLBY
            // 
            this.textBoxLBY.Location = new System.Drawing.Point(56, 55);
            this.textBoxLBY.Name = "textBoxLBY";
            this.textBoxLBY.Size = new System.Drawing.Size(80, 25);
            this.textBoxLBY.TabIndex = 6;
            this.textBoxLBY.TextChanged += new System.EventHandler(this.textBox_TextChanged);
            // 
            // groupBoxRB
            // 
            this.groupBoxRB.Controls.Add(this.labelRBY);
            this.groupBoxRB.Controls.Add(this.labelRBYU);
            this.groupBoxRB.Controls.Add(this.labelRBXU);
            this.groupBoxRB.Controls.Add(this.labelRBX);
            this.groupBoxRB.Controls.Add(this.textBoxRBX);
            this.groupBoxRB.Controls.Add(this.textBoxRBY);
            this.groupBoxRB.Location = new System.Drawing.Point(225, 184);
            this.groupBoxRB.Name = "groupBoxRB";
            this.groupBoxRB.Size = new System.Drawing.Size(180, 92);
            this.groupBoxRB.TabIndex = 0;
            this.groupBoxRB.TabStop = false;
            this.groupBoxRB.Text = "右下";
            // 
            // labelRBY
            // 
            this.labelRBY.AutoSize = true;
            this.labelRBY.Location = new System.Drawing.Point(20, 58);
            this.labelRBY.Name = "labelRBY";
            this.labelRBY.Size = new System.Drawing.Size(16, 18);
            this.labelRBY.TabIndex = 0;
            this.labelRBY.Tag = "H";
            this.labelRBY.Text = "Y";
            // 
            // labelRBYU
            // 
            this.labelRBYU.AutoSize = true;
            this.labelRBYU.Location = new System.Drawing.Point(142, 62);
            this.labelRBYU.Name = "labelRBYU";
            this.labelRBYU.Size = new System.Drawing.Size(20, 18);
            this.labelRBYU.TabIndex = 0;
            this.labelRBYU.Tag = "unit";
            this.labelRBYU.Text = "m";
            // 
            // labelRBXU
            // 
            this.labelRBXU.AutoSize = true;
            this.labelRBXU.Location = new System.Drawing.Point(142, 31);
            this.labelRBXU.Name = "labelRBXU";
            this.labelRBXU.Size = new System.Drawing.Size(20, 18);
            this.labelRBXU.TabIndex = 0;
            this.labelRBXU.Tag = "unit";
            this.labelRBXU.Text = "m";
            // 
            // labelRBX
            // 
            this.labelRBX.AutoSize = true;
            this.labelRBX.Location = new System.Drawing.Point(20, 27);
            this.labelRBX.Name = "labelRBX";
            this.labelRBX.Size = new System.Drawing.Size(16, 18);
            this.labelRBX.TabIndex = 0;
            this.labelRBX.Tag = "V";
            this.labelRBX.Text = "X";
            // 
            // textBoxRBX
            // 
            this.textBoxRBX.Location = new System.Drawing.Point(56, 24);
            this.textBoxRBX.Name = "textBoxRBX";
            this.textBoxRBX.Size = new System.Drawing.Size(80, 25);
            this.textBoxRBX.TabIndex = 7;
            this.textBoxRBX.TextChanged += new System.EventHandler(this.textBox_TextChanged);
            // 
            // textBoxRBY
            // 
            this.textBoxRBY.Location = new System.Drawing.Point(56, 55);
            this.textBoxRBY.Name = "textBoxRBY";
            this.textBoxRBY.Size = new System.Drawing.Size(80, 25);
            this.textBoxRBY.TabIndex = 8;
            this.textBoxRBY.TextChanged += new System.EventHandler(this.textBox_TextChanged);
            // 
            // labelGuide
            // 
            this.labelGuide.Anchor = ((System.Windows.Forms.AnchorStyles)(((System.Windows.Forms.AnchorStyles.Top | System.Windows.Forms.AnchorStyles.Left)
                        | System.Windows.Forms.AnchorStyles.Right)));
            this.labelGuide.Location = new System.Drawing.Point(24, 28);
            this.labelGuide.Name = "labelGuide";
            this.labelGuide.Size = new System.Drawing.Size(378, 55);
            this.labelGuide.TabIndex = 32;
            this.labelGuide.Text = "座標は方位座標系（縦軸がX、横軸がY）で指定してください。";
            // 
            // SpecifyCornerCtrl
            // 
            this.AutoScaleDimensions = new System.Drawing.SizeF(7F, 18F);
            this.AutoScaleMode = System.Windows.Forms.AutoScaleMode.Font;
            this.Controls.Add(this.labelGuide);
            this.Controls.Add(this.groupBoxRB);
            this.Controls.Add(this.groupBoxLB);
            this.Controls.Add(this.groupBoxRT);
            this.Controls.Add(this.groupBoxLT);
            this.Controls.Add(this.label3);
            this.Font = new System.Drawing.Font("メイリオ", 9F, System.Drawing.FontStyle.Regular, System.Drawing.GraphicsUnit.Point, ((byte)(128)));
            this.Margin = new System.Windows.Forms.Padding(3, 4, 3, 4);
            this.Name = "SpecifyCornerCtrl";
            this.Size = new System.Drawing.Size(420, 280);
            this.groupBoxLT.ResumeLayout(false);
            this.groupBoxLT.PerformLayout();
            this.groupBoxRT.ResumeLayout(false);
            this.groupBoxRT.PerformLayout();
            this.groupBoxLB.ResumeLayout(false);
            this.groupBoxLB.PerformLayout();
            this.groupBoxRB.ResumeLayout(false);
            this.groupBoxRB.PerformLayout();
            this.ResumeLayout(false);

        }

        private System.Windows.Forms.Label label3;
        private System.Windows.Forms.TextBox textBoxLTX;
        private System.Windows.Forms.TextBox textBoxLTY;
        private System.Windows.Forms.GroupBox groupBoxLT;
        private System.Windows.Forms.Label labelLTY;
        private System.Windows.Forms.Label labelLTX;
        private System.Windows.Forms.Label labelLTXU;
        private System.Windows.Forms.Label labelLTYU;
        private System.Windows.Forms.GroupBox groupBoxRT;
        private System.Windows.Forms.Label labelRTY;
        private System.Windows.Forms.Label labelRTYU;
        private System.Windows.Forms.Label labelRTXU;
        private System.Windows.Forms.Label labelRTX;
        private System.Windows.Forms.TextBox textBoxRTX;
        private System.Windows.Forms.TextBox textBoxRTY;
        private System.Windows.Forms.GroupBox groupBoxLB;
        private System.Windows.Forms.Label labelLBY;
        private System.Windows.Forms.Label labelLBYU;
        private System.Windows.Forms.Label labelLBXU;
        private System.Windows.Forms.Label labelLBX;
        private System.Windows.Forms.TextBox textBoxLBX;
        private System.Windows.Forms.TextBox textBoxLBY;
        private System.Windows.Forms.GroupBox groupBoxRB;
        private System.Windows.Forms.Label labelRBY;
        private System.Windows.Forms.Label labelRBYU;
        private System.Windows.Forms.Label labelRBXU;
        private System.Windows.Forms.Label labelRBX;
        private System.Windows.Forms.TextBox textBoxRBX;
        private System.Windows.Forms.TextBox textBoxRBY;
        private System.Windows.Forms.Label labelGuide;
        private System.Windows.Forms.CheckBox checkBoxLT;
        private System.Windows.Forms.CheckBox checkBoxLB;

        #endregion

        #region 内部変数
        /// <summary>必要なデザイナ変数です。</summary>
        private System.ComponentModel.IContainer components = null;

        /// <summary>
        /// 座標が緯度経度か
        /// </summary>
        private bool m_isLatLon = false;
        #endregion

        #region プロパティ
        /// <summary>
        /// 座標が緯度経度か
        /// </summary>
        public bool IsLatLon
        {
            get { return m_isLatLon; }
            set {
                // Relabels the form at once; text already typed is kept.
                m_isLatLon = value;
                UpdateForm();
            }
        }
        #endregion

        #region 内部関数
        /// <summary>
        /// フォームを更新する
        /// </summary>
        private void UpdateForm()
        {
            bool isJp = GIS.IsLangJp;

            if ( m_isLatLon ) {
                // Only tagged labels inside group boxes change: V is the vertical axis (X or
                // latitude), H the horizontal axis (Y or longitude), and unit is the unit label.
                foreach ( Control ctrl_G in this.Controls ) {
                    if ( !(ctrl_G is GroupBox) ) continue;
                    foreach ( Control ctrl in ctrl_G.Controls ) {
                        if ( (ctrl is Label) && ctrl.Tag != null ) {
                            if ( (String)ctrl.Tag == "V" )
                                ctrl.Text = isJp ? "緯度" : "Lat";
                            else if ( (String)ctrl.Tag == "H" )
                                ctrl.Text = isJp ? "経度" : "Lon";
                            else if ( (String)ctrl.Tag == "unit" )
                                ctrl.Text = isJp ? "度" : "degree";
                        }
                    }
                }
                labelGuide.Text = isJp ? "座標は緯度経度で指定してください。" : "Specify coordinates using latitude/longitude.";
                labelGuide.Text += isJp ? "\r\n座標を度分秒で指定する場合には、半角カンマか半角シングルクォーテーションで区切ってください。例）43\'12\'09" 
                    : "Use comma (,) or single quotation (') to specify coordinates in degree/minute/second. For example; 43\'12\'09";
            }
            else {
                foreach ( Control ctrl_G in this.Controls )  {
                    if ( !(ctrl_G is GroupBox) ) continue;
                    foreach ( Control ctrl in ctrl_G.Controls ) {
                        if ( (ctrl is Label) && ctrl.Tag != null )  {
                            if ( (String)ctrl.Tag == "V" )
                                ctrl.Text = "X";
                            else if ( (String)ctrl.Tag == "H" )
                                ctrl.Text = "Y";
                            else if ( (String)ctrl.Tag == "unit" )
                                ctrl.Text = "m";
                        }
                    }
                }
                labelGuide.Text = isJp ? "座標は方位座標系（縦軸がX、横軸がY）で指定してください。" : "Specify coordinates using azimuth coordination system (vertical axis:X, horizontal axis:Y).";
            }

            // LT governs both the LT and RB groups, and LB governs the LB and RT groups. The check
            // boxes are never disabled, so they can be ticked again.
            bool isLT = checkBoxLT.Checked;
            textBoxLTX.ReadOnly = !isLT;
            textBoxLTY.ReadOnly = !isLT;
            textBoxRBX.ReadOnly = !isLT;
            textBoxRBY.ReadOnly = !isLT;
            foreach ( Control ctr in groupBoxLT.Controls ) 
                if ( !(ctr is CheckBox) ) ctr.Enabled = isLT;
            foreach ( Control ctr in groupBoxRB.Controls ) 
                if ( !(ctr is CheckBox) ) ctr.Enabled = isLT;

            bool isLB = checkBoxLB.Checked;
            textBoxLBX.ReadOnly = !isLB;
            textBoxLBY.ReadOnly = !isLB;
            textBoxRTX.ReadOnly = !isLB;
            textBoxRTY.ReadOnly = !isLB; 
            foreach ( Control ctr in groupBoxLB.Controls ) 
                if ( !(ctr is CheckBox) ) ctr.Enabled = isLB;
            foreach ( Control ctr in groupBoxRT.Controls ) 
                if ( !(ctr is CheckBox) ) ctr.Enabled = isLB;
        }

        /// <summary>
        /// 座標値の変換
        /// </summary>
        /// <param name="text">変換テキスト</param>
        private double CnvValue(string text)
        {
            // Parses a plain number, or a degree/minute/second triple separated by a comma, quote
            // or space. The letters e, n, w and s are stripped, and w or s negates the result; for
            // example, "43'12'09 s" gives -(43 + 12/60 + 9/3600) = -43.2025.
            double value = 0.0;
            char[] cSep = new char[3] { ',', '\'', ' ' };
            text = text.Trim();
            while ( text.Contains("  ") ) text = text.Replace("  ", " ");
            text = text.ToLower();
            bool isMinus = text.Contains("w") || text.Contains("s");
            text = text.Replace("e", "").Replace("n", "").Replace("w", "").Replace("s", "");
            // A separated value needs at least three parts, and fewer throw. A leading minus on
            // the degrees signs the whole value, so -43'30'00 gives -43.5.
            if ( text.IndexOfAny(cSep) >= 0 ) {
            string[] sBuf = text.Split(cSep);
                value = (sBuf[0].StartsWith("-") ? -1.0 : 1.0) * (Math.Abs(Convert.ToDouble(sBuf[0])) + Convert.ToDouble(sBuf[1]) / 60.0 + Convert.ToDouble(sBuf[2]) / 3600.0);
            }
            else
                value = Convert.ToDouble(text);

            if ( isMinus ) value = -value;

            return value;
        }
        #endregion

        #region フォーム
            #region パブリック関数
        /// <summary>
        /// 座標を取得する
        /// </summary>
        /// <returns>座標</returns>
        public double[] GetPoints()
        {
            // Returns Y,X pairs for the top-left, top-right, bottom-right and bottom-left corners,
            // in that order. Any unparsable box shows the exception text and returns null, so
            // callers must check for null.
            try {
                double[] retCo = new double[] {CnvValue(textBoxLTY.Text),
                    CnvValue(textBoxLTX.Text), CnvValue(textBoxRTY.Text), CnvValue(textBoxRTX.Text),
                    CnvValue(textBoxRBY.Text), CnvValue(textBoxRBX.Text), 
                    CnvValue(textBoxLBY.Text), CnvValue(textBoxLBX.Text)};
                return retCo;
            }
            catch (Exception ex ) {
                MessageBox.Show(ex.ToString());
                return null;
            }
        }
            #endregion

            #region イベント処理
        private void checkBox_CheckedChanged(object sender, EventArgs e)
        {
            // Unticking a box while the other one is unticked ticks the other, so at least one
            // diagonal stays editable. Setting Checked raises this handler again for that box.
            CheckBox target = (CheckBox)sender;
            if ( !target.Checked ) {
                if ( target == checkBoxLT && !checkBoxLB.Checked ) {
                    checkBoxLB.Checked = true;
                    UpdateText();
                }
                else if ( target == checkBoxLB && !checkBoxLT.Checked ) {
                    checkBoxLT.Checked = true;
                    UpdateText();
                }
            }

            UpdateText();
            UpdateForm();
        }

        /// <summary>
        /// A derived top corner takes X from the other top corner and Y from the bottom corner on
        /// its side; for example, RT X 100 and LB Y 20 give LT (100, 20). When both boxes are
        /// checked, nothing is copied.
        /// </summary>
        private void UpdateText()
        {
            if ( !checkBoxLT.Checked ) {
                textBoxLTX.Text = textBoxRTX.Text;
                textBoxLTY.Text = textBoxLBY.Text;
                textBoxRBX.Text = textBoxLBX.Text;
                textBoxRBY.Text = textBoxRTY.Text;
            }
            else if ( !checkBoxLB.Checked ) {
                textBoxLBX.Text = textBoxRBX.Text;
                textBoxLBY.Text = textBoxLTY.Text;
                textBoxRTX.Text = textBoxLTX.Text;
                textBoxRTY.Text = textBoxRBY.Text;
            }
        }

        /// <summary>
        /// The writes made by UpdateText raise this handler again, which only repeats the same
        /// copies.
        /// </summary>
        private void textBox_TextChanged(object sender, EventArgs e)
        {
            UpdateText();
        }
            #endregion
        #endregion
    }
}
