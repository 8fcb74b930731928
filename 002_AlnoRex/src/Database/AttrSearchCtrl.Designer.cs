namespace AlnoRex.Database
{
    partial class AttrSearchCtrl
    {
        private System.ComponentModel.IContainer components = null;

        protected override void Dispose(bool disposing)
        {
            if (disposing && (components != null))
            {
                components.Dispose();
            }
            base.Dispose(disposing);
        }

        #region コンポーネント デザイナーで生成されたコード

        private void InitializeComponent()
        {
            this.buttonSearch = new System.Windows.Forms.Button();
            this.searchConditionBar3 = new SearchConditionBar();
            this.searchConditionBar2 = new SearchConditionBar();
            this.searchConditionBar1 = new SearchConditionBar();
            this.buttonClearSearchConditions = new System.Windows.Forms.Button();
            this.labelGuide = new System.Windows.Forms.Label();
            this.labelTitle = new System.Windows.Forms.Label();
            this.SuspendLayout();
            // 
            // buttonSearch
            // 
            this.buttonSearch.Anchor = ((System.Windows.Forms.AnchorStyles)((System.Windows.Forms.AnchorStyles.Top | System.Windows.Forms.AnchorStyles.Right)));
            this.buttonSearch.Font = new System.Drawing.Font("HG丸ｺﾞｼｯｸM-PRO", 9F, System.Drawing.FontStyle.Regular, System.Drawing.GraphicsUnit.Point, ((byte)(128)));
            this.buttonSearch.Location = new System.Drawing.Point(271, 183);
            this.buttonSearch.Name = "buttonSearch";
            this.buttonSearch.Size = new System.Drawing.Size(75, 21);
            this.buttonSearch.TabIndex = 24;
            this.buttonSearch.Text = "検索実行";
            this.buttonSearch.UseVisualStyleBackColor = true;
            this.buttonSearch.Click += new System.EventHandler(this.buttonSearch_Click);
            // 
            // searchConditionBar3
            // 
            this.searchConditionBar3.FieldNames = null;
            this.searchConditionBar3.Font = new System.Drawing.Font("HG丸ｺﾞｼｯｸM-PRO", 9F, System.Drawing.FontStyle.Regular, System.Drawing.GraphicsUnit.Point, ((byte)(128)));
            this.searchConditionBar3.Location = new System.Drawing.Point(4, 143);
            this.searchConditionBar3.Margin = new System.Windows.Forms.Padding(4, 3, 4, 3);
            this.searchConditionBar3.Name = "searchConditionBar3";
            this.searchConditionBar3.Size = new System.Drawing.Size(480, 20);
            this.searchConditionBar3.TabIndex = 23;
            // 
            // searchConditionBar2
            // 
            this.searchConditionBar2.FieldNames = null;
            this.searchConditionBar2.Font = new System.Drawing.Font("HG丸ｺﾞｼｯｸM-PRO", 9F, System.Drawing.FontStyle.Regular, System.Drawing.GraphicsUnit.Point, ((byte)(128)));
            this.searchConditionBar2.Location = new System.Drawing.Point(4, 117);
            this.searchConditionBar2.Margin = new System.Windows.Forms.Padding(4, 3, 4, 3);
            this.searchConditionBar2.Name = "searchConditionBar2";
            this.searchConditionBar2.Size = new System.Drawing.Size(480, 20);
            this.searchConditionBar2.TabIndex = 22;
            // 
            // searchConditionBar1
            // 
            this.searchConditionBar1.FieldNames = null;
            this.searchConditionBar1.Font = new System.Drawing.Font("HG丸ｺﾞｼｯｸM-PRO", 9F, System.Drawing.FontStyle.Regular, System.Drawing.GraphicsUnit.Point, ((byte)(128)));
            this.searchConditionBar1.Location = new System.Drawing.Point(4, 91);
            this.searchConditionBar1.Margin = new System.Windows.Forms.Padding(4, 3, 4, 3);
            this.searchConditionBar1.Name = "searchConditionBar1";
            this.searchConditionBar1.Size = new System.Drawing.Size(480, 20);
            this.searchConditionBar1.TabIndex = 21;
            // 
            // buttonClearSearchConditions
            // 
            this.buttonClearSearchConditions.Anchor = ((System.Windows.Forms.AnchorStyles)((System.Windows.Forms.AnchorStyles.Top | System.Windows.Forms.AnchorStyles.Right)));
            this.buttonClearSearchConditions.Font = new System.Drawing.Font("HG丸ｺﾞｼｯｸM-PRO", 9F, System.Drawing.FontStyle.Regular, System.Drawing.GraphicsUnit.Point, ((byte)(128)));
            this.buttonClearSearchConditions.Location = new System.Drawing.Point(195, 55);
            this.buttonClearSearchConditions.Name = "buttonClearSearchConditions";
            this.buttonClearSearchConditions.Size = new System.Drawing.Size(151, 21);
            this.buttonClearSearchConditions.TabIndex = 20;
            this.buttonClearSearchConditions.Text = "検索条件をクリアする";
            this.buttonClearSearchConditions.UseVisualStyleBackColor = true;
            this.buttonClearSearchConditions.Click += new System.EventHandler(this.buttonClearSearchConditions_Click);
            // 
            // labelGuide
            // 
            this.labelGuide.AutoSize = true;
            this.labelGuide.Font = new System.Drawing.Font("HG丸ｺﾞｼｯｸM-PRO", 9.75F, System.Drawing.FontStyle.Regular, System.Drawing.GraphicsUnit.Point, ((byte)(128)));
            this.labelGuide.Location = new System.Drawing.Point(3, 39);
            this.labelGuide.Name = "labelGuide";
            this.labelGuide.Size = new System.Drawing.Size(254, 13);
            this.labelGuide.TabIndex = 19;
            this.labelGuide.Text = "属性検索を行う条件を指定してください。";
            // 
            // labelTitle
            // 
            this.labelTitle.AutoSize = true;
            this.labelTitle.Font = new System.Drawing.Font("HG丸ｺﾞｼｯｸM-PRO", 11.25F, System.Drawing.FontStyle.Bold, System.Drawing.GraphicsUnit.Point, ((byte)(128)));
            this.labelTitle.Location = new System.Drawing.Point(3, 11);
            this.labelTitle.Name = "labelTitle";
            this.labelTitle.Size = new System.Drawing.Size(71, 15);
            this.labelTitle.TabIndex = 25;
            this.labelTitle.Text = "検索条件";
            // 
            // AttrSearchCtrl
            // 
            this.AutoScaleDimensions = new System.Drawing.SizeF(6F, 12F);
            this.AutoScaleMode = System.Windows.Forms.AutoScaleMode.Font;
            this.Controls.Add(this.labelTitle);
            this.Controls.Add(this.buttonSearch);
            this.Controls.Add(this.searchConditionBar3);
            this.Controls.Add(this.searchConditionBar2);
            this.Controls.Add(this.searchConditionBar1);
            this.Controls.Add(this.buttonClearSearchConditions);
            this.Controls.Add(this.labelGuide);
            this.Name = "AttrSearchCtrl";
            this.Size = new System.Drawing.Size(360, 300);
            this.Load += new System.EventHandler(this.Ctrl_Load);
            this.ResumeLayout(false);
            this.PerformLayout();
        }

        #endregion

        private System.Windows.Forms.Button buttonSearch;
        private SearchConditionBar searchConditionBar3;
        private SearchConditionBar searchConditionBar2;
        private SearchConditionBar searchConditionBar1;
        private System.Windows.Forms.Button buttonClearSearchConditions;
        private System.Windows.Forms.Label labelGuide;
        private System.Windows.Forms.Label labelTitle;
    }
}
