/*
 * Shows a grid of buttons for picking a plane rectangular coordinate zone numbered 1 to 19. Each
 * button's Tag holds its zone number as a string, and both handlers parse it. Hovering looks up
 * m_zoneGuides by that number and shows the text in labelCoordGuide. Clicking stores the number in
 * SelectedZone and then raises ZoneSelected. When the language is not Japanese, the constructor
 * replaces the captions and guide texts with English ones.
 */
using System;
using System.ComponentModel;
using System.Drawing;
using System.Windows.Forms;

namespace AlnoRex.StdCtrls
{
  public class Zone19SelectCtrl : System.Windows.Forms.UserControl
  {
    private System.Windows.Forms.Label labelCoordGuide;
    private System.Windows.Forms.Button buttonJpCoord18;
    private System.Windows.Forms.Button buttonJpCoord13;
    private System.Windows.Forms.Button button10;
    private System.Windows.Forms.Button buttonJpCoord3;
    private System.Windows.Forms.Button buttonJpCoord15;
    private System.Windows.Forms.Button button9;
    private System.Windows.Forms.Button buttonJpCoord5;
    private System.Windows.Forms.Button buttonJpCoord19;
    private System.Windows.Forms.Button buttonJpCoord14;
    private System.Windows.Forms.Button button8;
    private System.Windows.Forms.Button buttonJpCoord4;
    private System.Windows.Forms.Button buttonJpCoord17;
    private System.Windows.Forms.Button buttonJpCoord12;
    private System.Windows.Forms.Button buttonJpCoord7;
    private System.Windows.Forms.Button buttonJpCoord2;
    private System.Windows.Forms.Button buttonJpCoord16;
    private System.Windows.Forms.Button buttonJpCoord11;
    private System.Windows.Forms.Button buttonJpCoord6;
    private System.Windows.Forms.Button buttonJpCoord1;
    private System.Windows.Forms.Label label4;

    /// <summary>
    /// 必要なデザイナ変数です。
    /// </summary>
    private System.ComponentModel.IContainer components = null;
    /// <summary>
    /// Stays 0 until a button is clicked, then holds the parsed Tag value.
    /// </summary>
    public int SelectedZone = 0;

    /// <summary>
    /// The array index equals the zone number, and entry 0 is a placeholder so a Tag can index the
    /// array directly.
    /// </summary>
    private String[] m_zoneGuides = {
      "ダミー",
      "１系：長崎県、鹿児島県（名瀬市、十島村、笠沙町（島しょ部）、里村、上甑村、下甑村、鹿島村、大和村、宇検村、瀬戸内町、住用村、龍郷町、笠利町、喜界町、徳之島町、天城町、伊仙町、和泊町、知名町、与論町、三島村）",
      "２系：福岡県、佐賀県、熊本県、大分県、宮崎県、鹿児島県（１系以外）",
      "３系：山口県、島根県、広島県",
      "４系：香川県、愛媛県、徳島県、高知県",
      "５系：兵庫県、鳥取県、岡山県",
      "６系：京都府、大阪府、福井県、滋賀県、三重県、奈良県、和歌山県",
      "７系：石川県、富山県、岐阜県、愛知県",
      "８系：新潟県、長野県、山梨県、静岡県",
      "９系：東京都、福島県、栃木県、茨城県、埼玉県、千葉県、群馬県、神奈川県",
      "10系：青森県、秋田県、山形県、岩手県、宮城県",
      "11系：北海道（小樽市　函館市　伊達市　檜山支庁管内　後志支庁管内　渡島支庁管内　胆振支庁管内のうち有珠郡及び虻田郡）",
      "12系：北海道（札幌市　旭川市　稚内市　留萌市　美唄市　夕張市 岩見沢市　苫小牧市　室蘭市　士別市　名寄市　芦別市　赤平市　三笠市　滝川市　砂川市　江別市 千歳市　歌志内市　深川市　紋別市　富良野市　登別市　恵庭市　北広島市　石狩市　石狩支庁管内 上川支庁管内　宗谷支庁管内　日高支庁管内　空知支庁管内　留萌支庁管内　網走支庁管内のうち紋別郡）",
      "13系：北海道（北見市　帯広市　釧路市　網走市　根室市　根室支庁管内　釧路支庁管内　十勝支庁管内）",
      "14系：東京都（聟島列島、父島列島、母島列島、硫黄島）",
      "15系：沖縄県（那覇市、石川市、具志川市、宜野湾市、浦添市、名護市、糸満市、沖繩市、国頭村、大宜味村、東村、今帰仁村、本部町、恩納村、宜野座村、金武町、伊江村、与那城町、勝連町、読谷村、嘉手納町、北谷町、北中城村、中城村、西原町、豊見城村、東風平町、具志頭村、玉城村、知念村、佐敷町、与那原町、大里村、南風原町、仲里村、具志川村、渡嘉敷村、座間味村、粟国村、渡名喜村、伊平屋村、伊是名村）",
      "16系：沖縄県（平良市、石垣市、城辺町、下地町、上野村、伊良部町、多良間村、竹富町、与那国町）",
      "17系：沖縄県（南大東村、北大東村）",
      "18系：東京都（沖ノ鳥島）",
      "19系：東京都（南鳥島）"
    };

    public Zone19SelectCtrl()
    {
      //この呼び出しは、Windows フォーム デザイナで必要です。
      InitializeComponent();

      // This must follow InitializeComponent, because the buttons and their Tags exist only after
      // it.
      if (!GIS.IsLangJp)
      {
        label4.Text = "Select Rectangular Plane Coordination System.";
        // Every Button added to Controls needs a Tag, or c.Tag.ToString() throws; labels are
        // skipped by the type check.
        foreach (Control c in this.Controls) {
          if (c is Button) {
            ((Button)c).Text = "Zone " + c.Tag.ToString();
          }
        }
        // The English guides become "Zone 0" to "Zone 19", so hovering the button tagged "12"
        // shows "Zone 12".
        for (int i = 0; i < m_zoneGuides.Length; i++)
          m_zoneGuides[i] = "Zone " + i.ToString();
      }
    }

    /// <summary>
    /// 使用されているリソースに後処理を実行します。
    /// </summary>
    protected override void Dispose(bool disposing)
    {
      if (disposing && (components != null)) {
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
      this.labelCoordGuide = new System.Windows.Forms.Label();
      this.buttonJpCoord18 = new System.Windows.Forms.Button();
      this.buttonJpCoord13 = new System.Windows.Forms.Button();
      this.button10 = new System.Windows.Forms.Button();
      this.buttonJpCoord3 = new System.Windows.Forms.Button();
      this.buttonJpCoord15 = new System.Windows.Forms.Button();
      this.button9 = new System.Windows.Forms.Button();
      this.buttonJpCoord5 = new System.Windows.Forms.Button();
      this.buttonJpCoord19 = new System.Windows.Forms.Button();
      this.buttonJpCoord14 = new System.Windows.Forms.Button();
      this.button8 = new System.Windows.Forms.Button();
      this.buttonJpCoord4 = new System.Windows.Forms.Button();
      this.buttonJpCoord17 = new System.Windows.Forms.Button();
      this.buttonJpCoord12 = new System.Windows.Forms.Button();
      this.buttonJpCoord7 = new System.Windows.Forms.Button();
      this.buttonJpCoord2 = new System.Windows.Forms.Button();
      this.buttonJpCoord16 = new System.Windows.Forms.Button();
      this.buttonJpCoord11 = new System.Windows.Forms.Button();
      this.buttonJpCoord6 = new System.Windows.Forms.Button();
      this.buttonJpCoord1 = new System.Windows.Forms.Button();
      this.label4 = new System.Windows.Forms.Label();
      this.SuspendLayout();
      // 
      // labelCoordGuide
      // 
      this.labelCoordGuide.Anchor = ((System.Windows.Forms.AnchorStyles)(((System.Windows.Forms.AnchorStyles.Top | System.Windows.Forms.AnchorStyles.Left) 
  | System.Windows.Forms.AnchorStyles.Right)));
      this.labelCoordGuide.Font = new System.Drawing.Font("メイリオ", 8.25F, System.Drawing.FontStyle.Regular, System.Drawing.GraphicsUnit.Point, ((byte)(128)));
      this.labelCoordGuide.Location = new System.Drawing.Point(17, 27);
      this.labelCoordGuide.Name = "labelCoordGuide";
      this.labelCoordGuide.Size = new System.Drawing.Size(358, 55);
      this.labelCoordGuide.TabIndex = 34;
      // 
      // buttonJpCoord18
      // 
      this.buttonJpCoord18.Location = new System.Drawing.Point(303, 161);
      this.buttonJpCoord18.Name = "buttonJpCoord18";
      this.buttonJpCoord18.Size = new System.Drawing.Size(80, 32);
      this.buttonJpCoord18.TabIndex = 27;
      this.buttonJpCoord18.Tag = "18";
      this.buttonJpCoord18.Text = "18系";
      this.buttonJpCoord18.UseVisualStyleBackColor = true;
      this.buttonJpCoord18.Click += new System.EventHandler(button_Click);
      this.buttonJpCoord18.MouseEnter += new System.EventHandler(button_MouseEnter);
      // 
      // buttonJpCoord13
      // 
      this.buttonJpCoord13.Location = new System.Drawing.Point(207, 161);
      this.buttonJpCoord13.Name = "buttonJpCoord13";
      this.buttonJpCoord13.Size = new System.Drawing.Size(80, 32);
      this.buttonJpCoord13.TabIndex = 24;
      this.buttonJpCoord13.Tag = "13";
      this.buttonJpCoord13.Text = "13系";
      this.buttonJpCoord13.UseVisualStyleBackColor = true;
      this.buttonJpCoord13.Click += new System.EventHandler(button_Click);
      this.buttonJpCoord13.MouseEnter += new System.EventHandler(button_MouseEnter);
      // 
      // button10
      // 
      this.button10.Location = new System.Drawing.Point(111, 161);
      this.button10.Name = "button10";
      this.button10.Size = new System.Drawing.Size(80, 32);
      this.button10.TabIndex = 25;
      this.button10.Tag = "8";
      this.button10.Text = "８系";
      this.button10.UseVisualStyleBackColor = true;
      this.button10.Click += new System.EventHandler(button_Click);
      this.button10.MouseEnter += new System.EventHandler(button_MouseEnter);
      // 
      // buttonJpCoord3
      // 
      this.buttonJpCoord3.Location = new System.Drawing.Point(16, 161);
      this.buttonJpCoord3.Name = "buttonJpCoord3";
      this.buttonJpCoord3.Size = new System.Drawing.Size(80, 32);
      this.buttonJpCoord3.TabIndex = 28;
      this.buttonJpCoord3.Tag = "3";
      this.buttonJpCoord3.Text = "３系";
      this.buttonJpCoord3.UseVisualStyleBackColor = true;
      this.buttonJpCoord3.Click += new System.EventHandler(button_Click);
      this.buttonJpCoord3.MouseEnter += new System.EventHandler(button_MouseEnter);
      // 
      // buttonJpCoord15
      // 
      this.buttonJpCoord15.Location = new System.Drawing.Point(207, 237);
      this.buttonJpCoord15.Name = "buttonJpCoord15";
      this.buttonJpCoord15.Size = new System.Drawing.Size(80, 32);
      this.buttonJpCoord15.TabIndex = 31;
      this.buttonJpCoord15.Tag = "15";
      this.buttonJpCoord15.Text = "15系";
      this.buttonJpCoord15.UseVisualStyleBackColor = true;
      this.buttonJpCoord15.Click += new System.EventHandler(button_Click);
      this.buttonJpCoord15.MouseEnter += new System.EventHandler(button_MouseEnter);
      // 
      // button9
      // 
      this.button9.Location = new System.Drawing.Point(111, 237);
      this.button9.Name = "button9";
      this.button9.Size = new System.Drawing.Size(80, 32);
      this.button9.TabIndex = 32;
      this.button9.Tag = "10";
      this.button9.Text = "10系";
      this.button9.UseVisualStyleBackColor = true;
      this.button9.Click += new System.EventHandler(button_Click);
      this.button9.MouseEnter += new System.EventHandler(button_MouseEnter);
      // 
      // buttonJpCoord5
      // 
      this.buttonJpCoord5.Location = new System.Drawing.Point(16, 237);
      this.buttonJpCoord5.Name = "buttonJpCoord5";
      this.buttonJpCoord5.Size = new System.Drawing.Size(80, 32);
      this.buttonJpCoord5.TabIndex = 29;
      this.buttonJpCoord5.Tag = "5";
      this.buttonJpCoord5.Text = "５系";
      this.buttonJpCoord5.UseVisualStyleBackColor = true;
      this.buttonJpCoord5.Click += new System.EventHandler(button_Click);
      this.buttonJpCoord5.MouseEnter += new System.EventHandler(button_MouseEnter);
      // 
      // buttonJpCoord19
      // 
      this.buttonJpCoord19.Location = new System.Drawing.Point(303, 199);
      this.buttonJpCoord19.Name = "buttonJpCoord19";
      this.buttonJpCoord19.Size = new System.Drawing.Size(80, 32);
      this.buttonJpCoord19.TabIndex = 30;
      this.buttonJpCoord19.Tag = "19";
      this.buttonJpCoord19.Text = "19系";
      this.buttonJpCoord19.UseVisualStyleBackColor = true;
      this.buttonJpCoord19.Click += new System.EventHandler(button_Click);
      this.buttonJpCoord19.MouseEnter += new System.EventHandler(button_MouseEnter);
      // 
      // buttonJpCoord14
      // 
      this.buttonJpCoord14.Location = new System.Drawing.Point(207, 199);
      this.buttonJpCoord14.Name = "buttonJpCoord14";
      this.buttonJpCoord14.Size = new System.Drawing.Size(80, 32);
      this.buttonJpCoord14.TabIndex = 23;
      this.buttonJpCoord14.Tag = "14";
      this.buttonJpCoord14.Text = "14系";
      this.buttonJpCoord14.UseVisualStyleBackColor = true;
      this.buttonJpCoord14.Click += new System.EventHandler(button_Click);
      this.buttonJpCoord14.MouseEnter += new System.EventHandler(button_MouseEnter);
      // 
      // button8
      // 
      this.button8.Location = new System.Drawing.Point(111, 199);
      this.button8.Name = "button8";
      this.button8.Size = new System.Drawing.Size(80, 32);
      this.button8.TabIndex = 26;
      this.button8.Tag = "9";
      this.button8.Text = "９系";
      this.button8.UseVisualStyleBackColor = true;
      this.button8.Click += new System.EventHandler(button_Click);
      this.button8.MouseEnter += new System.EventHandler(button_MouseEnter);
      // 
      // buttonJpCoord4
      // 
      this.buttonJpCoord4.Location = new System.Drawing.Point(15, 199);
      this.buttonJpCoord4.Name = "buttonJpCoord4";
      this.buttonJpCoord4.Size = new System.Drawing.Size(80, 32);
      this.buttonJpCoord4.TabIndex = 17;
      this.buttonJpCoord4.Tag = "4";
      this.buttonJpCoord4.Text = "４系";
      this.buttonJpCoord4.UseVisualStyleBackColor = true;
      this.buttonJpCoord4.Click += new System.EventHandler(button_Click);
      this.buttonJpCoord4.MouseEnter += new System.EventHandler(button_MouseEnter);
      // 
      // buttonJpCoord17
      // 
      this.buttonJpCoord17.Location = new System.Drawing.Point(303, 123);
      this.buttonJpCoord17.Name = "buttonJpCoord17";
      this.buttonJpCoord17.Size = new System.Drawing.Size(80, 32);
      this.buttonJpCoord17.TabIndex = 14;
      this.buttonJpCoord17.Tag = "17";
      this.buttonJpCoord17.Text = "17系";
      this.buttonJpCoord17.UseVisualStyleBackColor = true;
      this.buttonJpCoord17.Click += new System.EventHandler(button_Click);
      this.buttonJpCoord17.MouseEnter += new System.EventHandler(button_MouseEnter);
      // 
      // buttonJpCoord12
      // 
      this.buttonJpCoord12.Location = new System.Drawing.Point(207, 123);
      this.buttonJpCoord12.Name = "buttonJpCoord12";
      this.buttonJpCoord12.Size = new System.Drawing.Size(80, 32);
      this.buttonJpCoord12.TabIndex = 15;
      this.buttonJpCoord12.Tag = "12";
      this.buttonJpCoord12.Text = "12系";
      this.buttonJpCoord12.UseVisualStyleBackColor = true;
      this.buttonJpCoord12.Click += new System.EventHandler(button_Click);
      this.buttonJpCoord12.MouseEnter += new System.EventHandler(button_MouseEnter);
      // 
      // buttonJpCoord7
      // 
      this.buttonJpCoord7.Location = new System.Drawing.Point(111, 123);
      this.buttonJpCoord7.Name = "buttonJpCoord7";
      this.buttonJpCoord7.Size = new System.Drawing.Size(80, 32);
      this.buttonJpCoord7.TabIndex = 18;
      this.buttonJpCoord7.Tag = "7";
      this.buttonJpCoord7.Text = "７系";
      this.buttonJpCoord7.UseVisualStyleBackColor = true;
      this.buttonJpCoord7.Click += new System.EventHandler(button_Click);
      this.buttonJpCoord7.MouseEnter += new System.EventHandler(button_MouseEnter);
      // 
      // buttonJpCoord2
      // 
      this.buttonJpCoord2.Location = new System.Drawing.Point(16, 123);
      this.buttonJpCoord2.Name = "buttonJpCoord2";
      this.buttonJpCoord2.Size = new System.Drawing.Size(80, 32);
      this.buttonJpCoord2.TabIndex = 21;
      this.buttonJpCoord2.Tag = "2";
      this.buttonJpCoord2.Text = "２系";
      this.buttonJpCoord2.UseVisualStyleBackColor = true;
      this.buttonJpCoord2.Click += new System.EventHandler(button_Click);
      this.buttonJpCoord2.MouseEnter += new System.EventHandler(button_MouseEnter);
      // 
      // buttonJpCoord16
      // 
      this.buttonJpCoord16.Location = new System.Drawing.Point(303, 85);
      this.buttonJpCoord16.Name = "buttonJpCoord16";
      this.buttonJpCoord16.Size = new System.Drawing.Size(80, 32);
      this.buttonJpCoord16.TabIndex = 22;
      this.buttonJpCoord16.Tag = "16";
      this.buttonJpCoord16.Text = "16系";
      this.buttonJpCoord16.UseVisualStyleBackColor = true;
      this.buttonJpCoord16.Click += new System.EventHandler(button_Click);
      this.buttonJpCoord16.MouseEnter += new System.EventHandler(button_MouseEnter);
      // 
      // buttonJpCoord11
      // 
      this.buttonJpCoord11.Location = new System.Drawing.Point(207, 85);
      this.buttonJpCoord11.Name = "buttonJpCoord11";
      this.buttonJpCoord11.Size = new System.Drawing.Size(80, 32);
      this.buttonJpCoord11.TabIndex = 19;
      this.buttonJpCoord11.Tag = "11";
      this.buttonJpCoord11.Text = "11系";
      this.buttonJpCoord11.UseVisualStyleBackColor = true;
      this.buttonJpCoord11.Click += new System.EventHandler(button_Click);
      this.buttonJpCoord11.MouseEnter += new System.EventHandler(button_MouseEnter);
      // 
      // buttonJpCoord6
      // 
      this.buttonJpCoord6.Location = new System.Drawing.Point(111, 85);
      this.buttonJpCoord6.Name = "buttonJpCoord6";
      this.buttonJpCoord6.Size = new System.Drawing.Size(80, 32);
      this.buttonJpCoord6.TabIndex = 20;
      this.buttonJpCoord6.Tag = "6";
      this.buttonJpCoord6.Text = "６系";
      this.buttonJpCoord6.UseVisualStyleBackColor = true;
      this.buttonJpCoord6.Click += new System.EventHandler(button_Click);
      this.buttonJpCoord6.MouseEnter += new System.EventHandler(button_MouseEnter);
      // 
      // buttonJpCoord1
      // 
      this.buttonJpCoord1.Location = new System.Drawing.Point(16, 85);
      this.buttonJpCoord1.Name = "buttonJpCoord1";
      this.buttonJpCoord1.Size = new System.Drawing.Size(80, 32);
      this.buttonJpCoord1.TabIndex = 16;
      this.buttonJpCoord1.Tag = "1";
      this.buttonJpCoord1.Text = "１系";
      this.buttonJpCoord1.UseVisualStyleBackColor = true;
      this.buttonJpCoord1.Click += new System.EventHandler(button_Click);
      this.buttonJpCoord1.MouseEnter += new System.EventHandler(button_MouseEnter);
      // 
      // label4
      // 
      this.label4.Font = new System.Drawing.Font("メイリオ", 12F, System.Drawing.FontStyle.Regular, System.Drawing.GraphicsUnit.Point, ((byte)(128)));
      this.label4.Location = new System.Drawing.Point(3, 0);
      this.label4.Name = "label4";
      this.label4.Size = new System.Drawing.Size(317, 24);
      this.label4.TabIndex = 33;
      this.label4.Text = "平面直角座標の系を選択してください。";
      this.label4.TextAlign = System.Drawing.ContentAlignment.MiddleLeft;
      // 
      // Zone19SelectCtrl
      // 
      this.AutoScaleDimensions = new System.Drawing.SizeF(7F, 18F);
      this.AutoScaleMode = System.Windows.Forms.AutoScaleMode.Font;
      this.Controls.Add(this.labelCoordGuide);
      this.Controls.Add(this.buttonJpCoord18);
      this.Controls.Add(this.buttonJpCoord13);
      this.Controls.Add(this.button10);
      this.Controls.Add(this.buttonJpCoord3);
      this.Controls.Add(this.buttonJpCoord15);
      this.Controls.Add(this.button9);
      this.Controls.Add(this.buttonJpCoord5);
      this.Controls.Add(this.buttonJpCoord19);
      this.Controls.Add(this.buttonJpCoord14);
      this.Controls.Add(this.button8);
      this.Controls.Add(this.buttonJpCoord4);
      this.Controls.Add(this.buttonJpCoord17);
      this.Controls.Add(this.buttonJpCoord12);
      this.Controls.Add(this.buttonJpCoord7);
      this.Controls.Add(this.buttonJpCoord2);
      this.Controls.Add(this.buttonJpCoord16);
      this.Controls.Add(this.buttonJpCoord11);
      this.Controls.Add(this.buttonJpCoord6);
      this.Controls.Add(this.buttonJpCoord1);
      this.Controls.Add(this.label4);
      this.Font = new System.Drawing.Font("メイリオ", 9F, System.Drawing.FontStyle.Regular, System.Drawing.GraphicsUnit.Point, ((byte)(128)));
      this.Margin = new System.Windows.Forms.Padding(3, 4, 3, 4);
      this.Name = "Zone19SelectCtrl";
      this.Size = new System.Drawing.Size(400, 280);
      this.ResumeLayout(false);

    }
    #endregion

    /// <summary>
    /// A public delegate field that subscribers attach to with +=.
    /// </summary>
    public EventHandler ZoneSelected;

    private void button_Click(object sender, EventArgs e)
    {
      // The zone comes from the Tag, not the field name: button10 has Tag "8", so clicking it sets
      // SelectedZone to 8.
      SelectedZone = Convert.ToInt32(((Button)sender).Tag);
      // Nothing is raised when no handler is attached.
      if (ZoneSelected != null)
        ZoneSelected(this, new EventArgs());
    }
    private void button_MouseEnter(object sender, EventArgs e)
    {
      // Tags run from 1 to 19, which always falls inside the 20-entry array.
      labelCoordGuide.Text = m_zoneGuides[Convert.ToInt32(((Button)sender).Tag)];
    }
  }

}
