/*
 * Edits the scale-dependent legends of one GeoLayer in a Windows Forms dialog. The caller sets
 * Layer before showing the form; on load it keeps a clone of the layer, builds one tab per legend
 * labeled with its max and min scale, and preselects the tab for the legend that applies at the
 * active map view's scale. Choosing a tab loads that legend into the editing panels and shows only
 * the panels its object type uses. Apply copies the panel values back into the legend object
 * itself and redraws the map; OK applies and then closes. A right-click menu on the tab strip
 * adds, deletes and reorders legends, rebuilding every tab afterward.
 */
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Drawing;
using System.Windows.Forms;

using AlnoRex;

namespace AlnoRex.StdCtrls
{
	public class LegendPropForm : System.Windows.Forms.Form
	{
		private System.Windows.Forms.Button buttonOK;
		private System.Windows.Forms.Button buttonCancel;
		private System.Windows.Forms.Label label1;
		private System.Windows.Forms.Label label2;
		private System.Windows.Forms.Button buttonApply;
		private System.Windows.Forms.Label label3;
		private System.Windows.Forms.GroupBox groupBox1;
		private System.Windows.Forms.GroupBox groupBox2;
		private System.Windows.Forms.GroupBox groupBox3;
		private System.Windows.Forms.Label label5;
		private System.Windows.Forms.Label label6;
		private System.Windows.Forms.GroupBox groupBox4;
		private System.Windows.Forms.Label label7;
		private System.Windows.Forms.TabPage tabPage1;
		private System.Windows.Forms.Label label8;
		private System.Windows.Forms.ContextMenu contextMenu;
		private System.Windows.Forms.GroupBox groupBox5;
		private System.Windows.Forms.Label label11;
		private System.Windows.Forms.Label label12;
		private System.Windows.Forms.Label label9;
		private System.Windows.Forms.Label label10;
		private System.Windows.Forms.GroupBox groupBox6;
		private System.Windows.Forms.Label label14;
		private System.Windows.Forms.GroupBox groupBox7;
		private System.Windows.Forms.CheckBox checkBoxBrush;
		private System.Windows.Forms.Panel panelPen;
		private System.Windows.Forms.Panel panelBrush;
		private System.Windows.Forms.Panel panelPoint;
		private System.Windows.Forms.Panel panelSymbol;
		private System.Windows.Forms.CheckBox checkBoxBrushAlpha;
		private System.Windows.Forms.ComboBox comboBoxTextFont;
		private System.Windows.Forms.TextBox textBoxMaxScale;
		private System.Windows.Forms.TextBox textBoxMinScale;
		private System.Windows.Forms.TabControl tabScales;
		private System.Windows.Forms.TrackBar trackBarBrushAlpha;
		private System.Windows.Forms.MenuItem menuItemAddLegend;
		private System.Windows.Forms.MenuItem menuItemDeleteLegend;
		private System.Windows.Forms.MenuItem menuItemForeLegend;
		private System.Windows.Forms.MenuItem menuItemBackLegend;
		private System.Windows.Forms.Panel panelImage;
		private System.Windows.Forms.GroupBox groupBox8;
		private System.Windows.Forms.CheckBox checkBoxImageAlpha;
		private System.Windows.Forms.TrackBar trackBarImageAlpha;
		private System.Windows.Forms.CheckBox checkBoxMaskColor;
		private SizeSelectBox selectBoxPenWidth;
		private ColorSelectBox selectBoxPenColor;
		private LineStyleSelectBox selectBoxPenStyle;
		private ColorSelectBox selectBoxBrushColor;
		private ColorSelectBox selectBoxPointColor;
		private ColorSelectBox selectBoxTextColor;
		private SizeSelectBox selectBoxPointSize;
		private SizeSelectBox selectBoxTextSize;
		private SizeSelectBox selectBoxSymbolSize;
		private ColorSelectBox selectBoxMaskColor;
		private TextStyleSelectBox selectBoxTextStyle;
		private System.Windows.Forms.Button btnWmsLayer;
		private Panel panelText;
		private Label label16;
		private Label label15;
		private Label label18;
		private Label label17;
		private Label label19;
		private Label label20;
		private ColorSelectBox selectBoxMonoColor;
		private CheckBox checkBoxMonoColor;
		private CheckBox checkBoxImageGrayScale;
		private Label label13;

		/// <summary>
		/// Legends are edited in place on this layer's own objects, so applied changes take effect
		/// immediately; FormLoad returns early when it is null.
		/// </summary>
		GeoLayer m_layer = null;		//対象となるレイヤ
		GeoLayer m_backup = null;		//設定を変更する前に戻さなければならない場合に備えて

		/// <summary>
		/// Set by FormLoad only when the current map is a WMS source and a server layer with the
		/// same name has at least one style; btnWmsLayer opens a style dialog for it.
		/// </summary>
		AlnoRex.WMS.MSLayer m_wmsLayer = null;

		/// <summary>
		/// 必要なデザイナ変数です。
		/// </summary>
		private System.ComponentModel.Container components = null;

		public LegendPropForm()
		{
			//
			// Windows フォーム デザイナ サポートに必要です。
			//
			InitializeComponent();
			// The point, symbol, text and image panels sit apart at design time; moving them to
			// the origin stacks them over the pen panel, and ShowLegend makes only the ones for
			// the legend's type visible.
			panelPoint.SetBounds(0, 0, panelPoint.Bounds.Width, panelPoint.Bounds.Height);
			panelSymbol.SetBounds(0, 0, panelSymbol.Bounds.Width, panelSymbol.Bounds.Height);
			panelText.SetBounds(0, 0, panelText.Bounds.Width, panelText.Bounds.Height);
			panelImage.SetBounds(0, 0, panelImage.Bounds.Width, panelImage.Bounds.Height);

			// Narrows the 934-pixel designer width to a single panel column.
			this.Width = 270;

			// The designer strings are Japanese; any other language replaces them with English
			// ones here.
			if (!GIS.IsLangJp)
			{
				this.Text = "Legend";
				label19.Text = "Line";
				label1.Text = "Width";
				label3.Text = "Style";
				label2.Text = "Color";
				label20.Text = "Brush";
				checkBoxBrush.Text = "Color";
				checkBoxBrushAlpha.Text = "Trans";
				label16.Text = "Point";
				label9.Text = "Size";
				label10.Text = "Color";
				label15.Text = "Symbol";
				label14.Text = "Size";
				label17.Text = "Text";
				label8.Text = "Font";
				label5.Text = "Size";
				label7.Text = "Style";
				label6.Text = "Color";
				label18.Text = "Image";
				checkBoxMonoColor.Text = "Color";
				checkBoxMaskColor.Text = "TransColor";
				checkBoxImageAlpha.Text = "Transparent";
				checkBoxImageGrayScale.Text = "GrayScale";
				label13.Text = "Scale";
				label12.Text = "Max";
				label11.Text = "-Min";
				tabPage1.Text = "0-0";
				buttonApply.Text = "Apply";
				buttonCancel.Text = "Cancel";
				btnWmsLayer.Text = "WMS Layer Style";
			}
		}

		/// <summary>
		/// 使用されているリソースに後処理を実行します。
		/// </summary>
		protected override void Dispose(bool disposing)
		{
			if (disposing)
			{
				if (components != null)
				{
					components.Dispose();
				}
			}
			base.Dispose(disposing);
		}

		#region Windows フォーム デザイナで生成されたコード
		/// <summary>
		/// デザイナ サポートに必要なメソッドです。このメソッドの内容を
		/// コード エディタで変更しないでください。
		/// </summary>
		private void InitializeComponent()
		{
			System.ComponentModel.ComponentResourceManager resources = new System.ComponentModel.ComponentResourceManager(typeof(AlnoRex.StdCtrls.LegendPropForm));
			this.buttonOK = new System.Windows.Forms.Button();
			this.buttonCancel = new System.Windows.Forms.Button();
			this.label1 = new System.Windows.Forms.Label();
			this.label2 = new System.Windows.Forms.Label();
			this.buttonApply = new System.Windows.Forms.Button();
			this.checkBoxBrush = new System.Windows.Forms.CheckBox();
			this.checkBoxBrushAlpha = new System.Windows.Forms.CheckBox();
			this.trackBarBrushAlpha = new System.Windows.Forms.TrackBar();
			this.label3 = new System.Windows.Forms.Label();
			this.groupBox1 = new System.Windows.Forms.GroupBox();
			this.groupBox2 = new System.Windows.Forms.GroupBox();
			this.groupBox3 = new System.Windows.Forms.GroupBox();
			this.label5 = new System.Windows.Forms.Label();
			this.label6 = new System.Windows.Forms.Label();
			this.groupBox4 = new System.Windows.Forms.GroupBox();
			this.label7 = new System.Windows.Forms.Label();
			this.tabScales = new System.Windows.Forms.TabControl();
			this.tabPage1 = new System.Windows.Forms.TabPage();
			this.comboBoxTextFont = new System.Windows.Forms.ComboBox();
			this.label8 = new System.Windows.Forms.Label();
			this.contextMenu = new System.Windows.Forms.ContextMenu();
			this.menuItemAddLegend = new System.Windows.Forms.MenuItem();
			this.menuItemDeleteLegend = new System.Windows.Forms.MenuItem();
			this.menuItemForeLegend = new System.Windows.Forms.MenuItem();
			this.menuItemBackLegend = new System.Windows.Forms.MenuItem();
			this.groupBox5 = new System.Windows.Forms.GroupBox();
			this.label11 = new System.Windows.Forms.Label();
			this.label12 = new System.Windows.Forms.Label();
			this.textBoxMaxScale = new System.Windows.Forms.TextBox();
			this.textBoxMinScale = new System.Windows.Forms.TextBox();
			this.panelPen = new System.Windows.Forms.Panel();
			this.label19 = new System.Windows.Forms.Label();
			this.selectBoxPenStyle = new AlnoRex.StdCtrls.LineStyleSelectBox();
			this.selectBoxPenColor = new AlnoRex.StdCtrls.ColorSelectBox();
			this.selectBoxPenWidth = new AlnoRex.StdCtrls.SizeSelectBox();
			this.panelBrush = new System.Windows.Forms.Panel();
			this.label20 = new System.Windows.Forms.Label();
			this.selectBoxBrushColor = new AlnoRex.StdCtrls.ColorSelectBox();
			this.panelPoint = new System.Windows.Forms.Panel();
			this.label16 = new System.Windows.Forms.Label();
			this.selectBoxPointSize = new AlnoRex.StdCtrls.SizeSelectBox();
			this.selectBoxPointColor = new AlnoRex.StdCtrls.ColorSelectBox();
			this.label9 = new System.Windows.Forms.Label();
			this.label10 = new System.Windows.Forms.Label();
			this.groupBox6 = new System.Windows.Forms.GroupBox();
			this.panelSymbol = new System.Windows.Forms.Panel();
			this.label15 = new System.Windows.Forms.Label();
			this.selectBoxSymbolSize = new AlnoRex.StdCtrls.SizeSelectBox();
			this.label14 = new System.Windows.Forms.Label();
			this.groupBox7 = new System.Windows.Forms.GroupBox();
			this.panelImage = new System.Windows.Forms.Panel();
			this.label18 = new System.Windows.Forms.Label();
			this.selectBoxMonoColor = new AlnoRex.StdCtrls.ColorSelectBox();
			this.selectBoxMaskColor = new AlnoRex.StdCtrls.ColorSelectBox();
			this.groupBox8 = new System.Windows.Forms.GroupBox();
			this.checkBoxMonoColor = new System.Windows.Forms.CheckBox();
			this.checkBoxMaskColor = new System.Windows.Forms.CheckBox();
			this.checkBoxImageAlpha = new System.Windows.Forms.CheckBox();
			this.trackBarImageAlpha = new System.Windows.Forms.TrackBar();
			this.btnWmsLayer = new System.Windows.Forms.Button();
			this.panelText = new System.Windows.Forms.Panel();
			this.label17 = new System.Windows.Forms.Label();
			this.selectBoxTextStyle = new AlnoRex.StdCtrls.TextStyleSelectBox();
			this.selectBoxTextSize = new AlnoRex.StdCtrls.SizeSelectBox();
			this.selectBoxTextColor = new AlnoRex.StdCtrls.ColorSelectBox();
			this.label13 = new System.Windows.Forms.Label();
			this.checkBoxImageGrayScale = new System.Windows.Forms.CheckBox();
			((System.ComponentModel.ISupportInitialize)(this.trackBarBrushAlpha)).BeginInit();
			this.tabScales.SuspendLayout();
			this.panelPen.SuspendLayout();
			this.panelBrush.SuspendLayout();
			this.panelPoint.SuspendLayout();
			this.panelSymbol.SuspendLayout();
			this.panelImage.SuspendLayout();
			((System.ComponentModel.ISupportInitialize)(this.trackBarImageAlpha)).BeginInit();
			this.panelText.SuspendLayout();
			this.SuspendLayout();
			// 
			// buttonOK
			// 
			this.buttonOK.Anchor = ((System.Windows.Forms.AnchorStyles)((System.Windows.Forms.AnchorStyles.Bottom | System.Windows.Forms.AnchorStyles.Right)));
			this.buttonOK.Location = new System.Drawing.Point(770, 301);
			this.buttonOK.Name = "buttonOK";
			this.buttonOK.Size = new System.Drawing.Size(75, 23);
			this.buttonOK.TabIndex = 0;
			this.buttonOK.Text = "OK";
			this.buttonOK.Click += new System.EventHandler(this.buttonOK_Click);
			// 
			// buttonCancel
			// 
			this.buttonCancel.Anchor = ((System.Windows.Forms.AnchorStyles)((System.Windows.Forms.AnchorStyles.Bottom | System.Windows.Forms.AnchorStyles.Right)));
			this.buttonCancel.DialogResult = System.Windows.Forms.DialogResult.Cancel;
			this.buttonCancel.Location = new System.Drawing.Point(850, 301);
			this.buttonCancel.Name = "buttonCancel";
			this.buttonCancel.Size = new System.Drawing.Size(75, 23);
			this.buttonCancel.TabIndex = 0;
			this.buttonCancel.Text = "キャンセル";
			// 
			// label1
			// 
			this.label1.Location = new System.Drawing.Point(24, 32);
			this.label1.Name = "label1";
			this.label1.Size = new System.Drawing.Size(64, 16);
			this.label1.TabIndex = 1;
			this.label1.Text = "太さ：";
			this.label1.TextAlign = System.Drawing.ContentAlignment.MiddleLeft;
			// 
			// label2
			// 
			this.label2.Location = new System.Drawing.Point(24, 80);
			this.label2.Name = "label2";
			this.label2.Size = new System.Drawing.Size(64, 16);
			this.label2.TabIndex = 1;
			this.label2.Text = "色：";
			this.label2.TextAlign = System.Drawing.ContentAlignment.MiddleLeft;
			// 
			// buttonApply
			// 
			this.buttonApply.Anchor = ((System.Windows.Forms.AnchorStyles)((System.Windows.Forms.AnchorStyles.Bottom | System.Windows.Forms.AnchorStyles.Right)));
			this.buttonApply.Location = new System.Drawing.Point(690, 301);
			this.buttonApply.Name = "buttonApply";
			this.buttonApply.Size = new System.Drawing.Size(75, 23);
			this.buttonApply.TabIndex = 0;
			this.buttonApply.Text = "適用";
			this.buttonApply.Click += new System.EventHandler(this.buttonApply_Click);
			// 
			// checkBoxBrush
			// 
			this.checkBoxBrush.Font = new System.Drawing.Font("MS UI Gothic", 9F, System.Drawing.FontStyle.Regular, System.Drawing.GraphicsUnit.Point, ((byte)(128)));
			this.checkBoxBrush.Location = new System.Drawing.Point(8, 34);
			this.checkBoxBrush.Name = "checkBoxBrush";
			this.checkBoxBrush.Size = new System.Drawing.Size(65, 16);
			this.checkBoxBrush.TabIndex = 2;
			this.checkBoxBrush.Text = "色：";
			this.checkBoxBrush.CheckStateChanged += new System.EventHandler(this.checkBoxBrush_CheckStateChanged);
			// 
			// checkBoxBrushAlpha
			// 
			this.checkBoxBrushAlpha.Location = new System.Drawing.Point(8, 56);
			this.checkBoxBrushAlpha.Name = "checkBoxBrushAlpha";
			this.checkBoxBrushAlpha.Size = new System.Drawing.Size(80, 16);
			this.checkBoxBrushAlpha.TabIndex = 2;
			this.checkBoxBrushAlpha.Text = "透過性：";
			this.checkBoxBrushAlpha.CheckStateChanged += new System.EventHandler(this.checkBoxBrushAlpha_CheckStateChanged);
			// 
			// trackBarBrushAlpha
			// 
			this.trackBarBrushAlpha.Location = new System.Drawing.Point(80, 56);
			this.trackBarBrushAlpha.Maximum = 100;
			this.trackBarBrushAlpha.Name = "trackBarBrushAlpha";
			this.trackBarBrushAlpha.Size = new System.Drawing.Size(136, 45);
			this.trackBarBrushAlpha.TabIndex = 3;
			this.trackBarBrushAlpha.TickStyle = System.Windows.Forms.TickStyle.None;
			this.trackBarBrushAlpha.ValueChanged += new System.EventHandler(this.trackBarBrushAlpha_ValueChanged);
			// 
			// label3
			// 
			this.label3.Location = new System.Drawing.Point(24, 56);
			this.label3.Name = "label3";
			this.label3.Size = new System.Drawing.Size(64, 16);
			this.label3.TabIndex = 1;
			this.label3.Text = "パターン：";
			this.label3.TextAlign = System.Drawing.ContentAlignment.MiddleLeft;
			// 
			// groupBox1
			// 
			this.groupBox1.Anchor = (((System.Windows.Forms.AnchorStyles)((System.Windows.Forms.AnchorStyles.Bottom | System.Windows.Forms.AnchorStyles.Left) 
            | System.Windows.Forms.AnchorStyles.Right)));
			this.groupBox1.Location = new System.Drawing.Point(8, 285);
			this.groupBox1.Name = "groupBox1";
			this.groupBox1.Size = new System.Drawing.Size(916, 8);
			this.groupBox1.TabIndex = 7;
			this.groupBox1.TabStop = false;
			// 
			// groupBox2
			// 
			this.groupBox2.Location = new System.Drawing.Point(8, 19);
			this.groupBox2.Name = "groupBox2";
			this.groupBox2.Size = new System.Drawing.Size(208, 8);
			this.groupBox2.TabIndex = 7;
			this.groupBox2.TabStop = false;
			// 
			// groupBox3
			// 
			this.groupBox3.Location = new System.Drawing.Point(8, 19);
			this.groupBox3.Name = "groupBox3";
			this.groupBox3.Size = new System.Drawing.Size(208, 8);
			this.groupBox3.TabIndex = 7;
			this.groupBox3.TabStop = false;
			// 
			// label5
			// 
			this.label5.Location = new System.Drawing.Point(24, 56);
			this.label5.Name = "label5";
			this.label5.Size = new System.Drawing.Size(64, 16);
			this.label5.TabIndex = 1;
			this.label5.Text = "サイズ：";
			this.label5.TextAlign = System.Drawing.ContentAlignment.MiddleLeft;
			// 
			// label6
			// 
			this.label6.Location = new System.Drawing.Point(24, 104);
			this.label6.Name = "label6";
			this.label6.Size = new System.Drawing.Size(64, 16);
			this.label6.TabIndex = 1;
			this.label6.Text = "色：";
			this.label6.TextAlign = System.Drawing.ContentAlignment.MiddleLeft;
			// 
			// groupBox4
			// 
			this.groupBox4.Location = new System.Drawing.Point(8, 19);
			this.groupBox4.Name = "groupBox4";
			this.groupBox4.Size = new System.Drawing.Size(208, 8);
			this.groupBox4.TabIndex = 7;
			this.groupBox4.TabStop = false;
			// 
			// label7
			// 
			this.label7.Location = new System.Drawing.Point(24, 80);
			this.label7.Name = "label7";
			this.label7.Size = new System.Drawing.Size(64, 16);
			this.label7.TabIndex = 1;
			this.label7.Text = "スタイル：";
			this.label7.TextAlign = System.Drawing.ContentAlignment.MiddleLeft;
			// 
			// tabScales
			// 
			this.tabScales.Alignment = System.Windows.Forms.TabAlignment.Bottom;
			this.tabScales.Anchor = (((System.Windows.Forms.AnchorStyles)((System.Windows.Forms.AnchorStyles.Bottom | System.Windows.Forms.AnchorStyles.Left) 
            | System.Windows.Forms.AnchorStyles.Right)));
			this.tabScales.Controls.Add(this.tabPage1);
			this.tabScales.Location = new System.Drawing.Point(0, 260);
			this.tabScales.Multiline = true;
			this.tabScales.Name = "tabScales";
			this.tabScales.SelectedIndex = 0;
			this.tabScales.Size = new System.Drawing.Size(940, 20);
			this.tabScales.TabIndex = 8;
			this.tabScales.SelectedIndexChanged += new System.EventHandler(this.tabScales_SelectedIndexChanged);
			this.tabScales.MouseDown += new System.Windows.Forms.MouseEventHandler(this.tabScales_MouseDown);
			// 
			// tabPage1
			// 
			this.tabPage1.BackColor = System.Drawing.Color.AliceBlue;
			this.tabPage1.Location = new System.Drawing.Point(4, 4);
			this.tabPage1.Name = "tabPage1";
			this.tabPage1.Size = new System.Drawing.Size(932, 0);
			this.tabPage1.TabIndex = 0;
			this.tabPage1.Text = "0～0";
			// 
			// comboBoxTextFont
			// 
			this.comboBoxTextFont.Location = new System.Drawing.Point(88, 32);
			this.comboBoxTextFont.Name = "comboBoxTextFont";
			this.comboBoxTextFont.Size = new System.Drawing.Size(120, 20);
			this.comboBoxTextFont.TabIndex = 4;
			this.comboBoxTextFont.Text = "1";
			// 
			// label8
			// 
			this.label8.Location = new System.Drawing.Point(24, 32);
			this.label8.Name = "label8";
			this.label8.Size = new System.Drawing.Size(64, 16);
			this.label8.TabIndex = 1;
			this.label8.Text = "フォント：";
			this.label8.TextAlign = System.Drawing.ContentAlignment.MiddleLeft;
			// 
			// contextMenu
			// 
			this.contextMenu.MenuItems.AddRange(new System.Windows.Forms.MenuItem[] {
            this.menuItemAddLegend,
            this.menuItemDeleteLegend,
            this.menuItemForeLegend,
            this.menuItemBackLegend});
			// 
			// menuItemAddLegend
			// 
			this.menuItemAddLegend.Index = 0;
			this.menuItemAddLegend.Text = "凡例の追加(&A)";
			this.menuItemAddLegend.Click += new System.EventHandler(this.menuItemAddLegend_Click);
			// 
			// menuItemDeleteLegend
			// 
			this.menuItemDeleteLegend.Index = 1;
			this.menuItemDeleteLegend.Text = "この凡例を削除(&D)";
			this.menuItemDeleteLegend.Click += new System.EventHandler(this.menuItemDeleteLegend_Click);
			// 
			// menuItemForeLegend
			// 
			this.menuItemForeLegend.Index = 2;
			this.menuItemForeLegend.Text = "１つ前へ(&F)";
			this.menuItemForeLegend.Click += new System.EventHandler(this.menuItemForeLegend_Click);
			// 
			// menuItemBackLegend
			// 
			this.menuItemBackLegend.Index = 3;
			this.menuItemBackLegend.Text = "１つ後へ(&B)";
			this.menuItemBackLegend.Click += new System.EventHandler(this.menuItemBackLegend_Click);
			// 
			// groupBox5
			// 
			this.groupBox5.Location = new System.Drawing.Point(1, 222);
			this.groupBox5.Name = "groupBox5";
			this.groupBox5.Size = new System.Drawing.Size(208, 8);
			this.groupBox5.TabIndex = 7;
			this.groupBox5.TabStop = false;
			// 
			// label11
			// 
			this.label11.AutoSize = true;
			this.label11.Location = new System.Drawing.Point(132, 237);
			this.label11.Name = "label11";
			this.label11.Size = new System.Drawing.Size(51, 12);
			this.label11.TabIndex = 1;
			this.label11.Text = "～ 最小：";
			this.label11.TextAlign = System.Drawing.ContentAlignment.MiddleLeft;
			// 
			// label12
			// 
			this.label12.AutoSize = true;
			this.label12.Location = new System.Drawing.Point(25, 237);
			this.label12.Name = "label12";
			this.label12.Size = new System.Drawing.Size(35, 12);
			this.label12.TabIndex = 1;
			this.label12.Text = "最大：";
			this.label12.TextAlign = System.Drawing.ContentAlignment.MiddleLeft;
			// 
			// textBoxMaxScale
			// 
			this.textBoxMaxScale.Location = new System.Drawing.Point(66, 234);
			this.textBoxMaxScale.Name = "textBoxMaxScale";
			this.textBoxMaxScale.Size = new System.Drawing.Size(60, 19);
			this.textBoxMaxScale.TabIndex = 9;
			// 
			// textBoxMinScale
			// 
			this.textBoxMinScale.Location = new System.Drawing.Point(189, 234);
			this.textBoxMinScale.Name = "textBoxMinScale";
			this.textBoxMinScale.Size = new System.Drawing.Size(60, 19);
			this.textBoxMinScale.TabIndex = 9;
			// 
			// panelPen
			// 
			this.panelPen.Controls.Add(this.label19);
			this.panelPen.Controls.Add(this.selectBoxPenStyle);
			this.panelPen.Controls.Add(this.selectBoxPenColor);
			this.panelPen.Controls.Add(this.selectBoxPenWidth);
			this.panelPen.Controls.Add(this.label1);
			this.panelPen.Controls.Add(this.label2);
			this.panelPen.Controls.Add(this.groupBox2);
			this.panelPen.Controls.Add(this.label3);
			this.panelPen.Location = new System.Drawing.Point(0, 0);
			this.panelPen.Name = "panelPen";
			this.panelPen.Size = new System.Drawing.Size(224, 112);
			this.panelPen.TabIndex = 10;
			// 
			// label19
			// 
			this.label19.AutoSize = true;
			this.label19.Font = new System.Drawing.Font("MS UI Gothic", 9F, System.Drawing.FontStyle.Bold, System.Drawing.GraphicsUnit.Point, ((byte)(128)));
			this.label19.Location = new System.Drawing.Point(6, 9);
			this.label19.Name = "label19";
			this.label19.Size = new System.Drawing.Size(34, 12);
			this.label19.TabIndex = 1;
			this.label19.Text = "ライン";
			this.label19.TextAlign = System.Drawing.ContentAlignment.MiddleLeft;
			// 
			// selectBoxPenStyle
			// 
			this.selectBoxPenStyle.Location = new System.Drawing.Point(88, 55);
			this.selectBoxPenStyle.Name = "selectBoxPenStyle";
			this.selectBoxPenStyle.SelectedStyle = "Solid";
			this.selectBoxPenStyle.Size = new System.Drawing.Size(120, 20);
			this.selectBoxPenStyle.TabIndex = 10;
			// 
			// selectBoxPenColor
			// 
			this.selectBoxPenColor.BackColor = System.Drawing.Color.White;
			this.selectBoxPenColor.BorderStyle = System.Windows.Forms.BorderStyle.FixedSingle;
			this.selectBoxPenColor.Location = new System.Drawing.Point(88, 80);
			this.selectBoxPenColor.Name = "selectBoxPenColor";
			this.selectBoxPenColor.SelectedColor = System.Drawing.Color.White;
			this.selectBoxPenColor.Size = new System.Drawing.Size(120, 20);
			this.selectBoxPenColor.TabIndex = 9;
			// 
			// selectBoxPenWidth
			// 
			this.selectBoxPenWidth.Location = new System.Drawing.Point(88, 30);
			this.selectBoxPenWidth.Name = "selectBoxPenWidth";
			this.selectBoxPenWidth.SelectedSize = 0;
			this.selectBoxPenWidth.SelectedUnit = "";
			this.selectBoxPenWidth.Size = new System.Drawing.Size(120, 20);
			this.selectBoxPenWidth.TabIndex = 8;
			// 
			// panelBrush
			// 
			this.panelBrush.Controls.Add(this.label20);
			this.panelBrush.Controls.Add(this.checkBoxBrush);
			this.panelBrush.Controls.Add(this.selectBoxBrushColor);
			this.panelBrush.Controls.Add(this.groupBox3);
			this.panelBrush.Controls.Add(this.checkBoxBrushAlpha);
			this.panelBrush.Controls.Add(this.trackBarBrushAlpha);
			this.panelBrush.Location = new System.Drawing.Point(0, 115);
			this.panelBrush.Name = "panelBrush";
			this.panelBrush.Size = new System.Drawing.Size(224, 88);
			this.panelBrush.TabIndex = 11;
			// 
			// label20
			// 
			this.label20.AutoSize = true;
			this.label20.Font = new System.Drawing.Font("MS UI Gothic", 9F, System.Drawing.FontStyle.Bold, System.Drawing.GraphicsUnit.Point, ((byte)(128)));
			this.label20.Location = new System.Drawing.Point(6, 9);
			this.label20.Name = "label20";
			this.label20.Size = new System.Drawing.Size(58, 12);
			this.label20.TabIndex = 1;
			this.label20.Text = "塗りつぶし";
			this.label20.TextAlign = System.Drawing.ContentAlignment.MiddleLeft;
			// 
			// selectBoxBrushColor
			// 
			this.selectBoxBrushColor.BackColor = System.Drawing.Color.White;
			this.selectBoxBrushColor.BorderStyle = System.Windows.Forms.BorderStyle.FixedSingle;
			this.selectBoxBrushColor.Location = new System.Drawing.Point(88, 32);
			this.selectBoxBrushColor.Name = "selectBoxBrushColor";
			this.selectBoxBrushColor.SelectedColor = System.Drawing.Color.White;
			this.selectBoxBrushColor.Size = new System.Drawing.Size(120, 20);
			this.selectBoxBrushColor.TabIndex = 8;
            // 
            // panelPoint
            // 
            this.panelPoint.Controls.Add(this.label16);
            this.panelPoint.Controls.Add(this.selectBoxPointSize);
            this.panelPoint.Controls.Add(this.selectBoxPointColor);
            this.panelPoint.Controls.Add(this.label9);
            this.panelPoint.Controls.Add(this.label10);
            this.panelPoint.Controls.Add(this.groupBox6);
            this.panelPoint.Location = new System.Drawing.Point(240, 0);
            this.panelPoint.Name = "panelPoint";
            this.panelPoint.Size = new System.Drawing.Size(224, 112);
            this.panelPoint.TabIndex = 10;
            // 
            // label16
            // 
            this.label16.AutoSize = true;
            this.label16.Font = new System.Drawing.Font("MS UI Gothic", 9F, System.Drawing.FontStyle.Bold, System.Drawing.GraphicsUnit.Point, ((byte)(128)));
            this.label16.Location = new System.Drawing.Point(6, 9);
            this.label16.Name = "label16";
            this.label16.Size = new System.Drawing.Size(45, 12);
            this.label16.TabIndex = 1;
            this.label16.Text = "ポイント";
            this.label16.TextAlign = System.Drawing.ContentAlignment.MiddleLeft;
            // 
            // selectBoxPointSize
            // 
            this.selectBoxPointSize.Location = new System.Drawing.Point(89, 30);
            this.selectBoxPointSize.Name = "selectBoxPointSize";
            this.selectBoxPointSize.SelectedSize = 0;
            this.selectBoxPointSize.SelectedUnit = "";
            this.selectBoxPointSize.Size = new System.Drawing.Size(120, 20);
            this.selectBoxPointSize.TabIndex = 9;
            // 
            // selectBoxPointColor
            // 
            this.selectBoxPointColor.BackColor = System.Drawing.Color.White;
            this.selectBoxPointColor.BorderStyle = System.Windows.Forms.BorderStyle.FixedSingle;
            this.selectBoxPointColor.Location = new System.Drawing.Point(89, 55);
            this.selectBoxPointColor.Name = "selectBoxPointColor";
            this.selectBoxPointColor.SelectedColor = System.Drawing.Color.White;
            this.selectBoxPointColor.Size = new System.Drawing.Size(120, 20);
            this.selectBoxPointColor.TabIndex = 8;
            // 
            // label9
            // 
            this.label9.Location = new System.Drawing.Point(24, 32);
            this.label9.Name = "label9";
            this.label9.Size = new System.Drawing.Size(64, 16);
            this.label9.TabIndex = 1;
            this.label9.Text = "サイズ：";
            this.label9.TextAlign = System.Drawing.ContentAlignment.MiddleLeft;
            // 
            // label10
            // 
            this.label10.Location = new System.Drawing.Point(24, 57);
            this.label10.Name = "label10";
            this.label10.Size = new System.Drawing.Size(64, 16);
            this.label10.TabIndex = 1;
            this.label10.Text = "色：";
            this.label10.TextAlign = System.Drawing.ContentAlignment.MiddleLeft;
            // 
            // groupBox6
            // 
            this.groupBox6.Location = new System.Drawing.Point(8, 19);
            this.groupBox6.Name = "groupBox6";
            this.groupBox6.Size = new System.Drawing.Size(208, 8);
            this.groupBox6.TabIndex = 7;
            this.groupBox6.TabStop = false;
            // 
            // panelSymbol
            // 
            this.panelSymbol.Controls.Add(this.label15);
            this.panelSymbol.Controls.Add(this.selectBoxSymbolSize);
            this.panelSymbol.Controls.Add(this.label14);
            this.panelSymbol.Controls.Add(this.groupBox7);
            this.panelSymbol.Location = new System.Drawing.Point(240, 115);
            this.panelSymbol.Name = "panelSymbol";
            this.panelSymbol.Size = new System.Drawing.Size(224, 88);
            this.panelSymbol.TabIndex = 10;
            // 
            // label15
            // 
            this.label15.AutoSize = true;
            this.label15.Font = new System.Drawing.Font("MS UI Gothic", 9F, System.Drawing.FontStyle.Bold, System.Drawing.GraphicsUnit.Point, ((byte)(128)));
            this.label15.Location = new System.Drawing.Point(6, 9);
            this.label15.Name = "label15";
            this.label15.Size = new System.Drawing.Size(48, 12);
            this.label15.TabIndex = 1;
            this.label15.Text = "シンボル";
            this.label15.TextAlign = System.Drawing.ContentAlignment.MiddleLeft;
            // 
            // selectBoxSymbolSize
            // 
            this.selectBoxSymbolSize.Location = new System.Drawing.Point(89, 32);
            this.selectBoxSymbolSize.Name = "selectBoxSymbolSize";
            this.selectBoxSymbolSize.SelectedSize = 0;
            this.selectBoxSymbolSize.SelectedUnit = "";
            this.selectBoxSymbolSize.Size = new System.Drawing.Size(120, 20);
            this.selectBoxSymbolSize.TabIndex = 8;
            // 
            // label14
            // 
            this.label14.Location = new System.Drawing.Point(24, 32);
            this.label14.Name = "label14";
            this.label14.Size = new System.Drawing.Size(64, 16);
            this.label14.TabIndex = 1;
            this.label14.Text = "サイズ：";
            this.label14.TextAlign = System.Drawing.ContentAlignment.MiddleLeft;
            // 
            // groupBox7
            // 
            this.groupBox7.Location = new System.Drawing.Point(8, 19);
            this.groupBox7.Name = "groupBox7";
            this.groupBox7.Size = new System.Drawing.Size(208, 8);
            this.groupBox7.TabIndex = 7;
            this.groupBox7.TabStop = false;
            // 
            // panelImage
            // 
            this.panelImage.Controls.Add(this.label18);
            this.panelImage.Controls.Add(this.selectBoxMonoColor);
            this.panelImage.Controls.Add(this.selectBoxMaskColor);
            this.panelImage.Controls.Add(this.groupBox8);
            this.panelImage.Controls.Add(this.checkBoxMonoColor);
            this.panelImage.Controls.Add(this.checkBoxMaskColor);
            this.panelImage.Controls.Add(this.checkBoxImageGrayScale);
            this.panelImage.Controls.Add(this.checkBoxImageAlpha);
            this.panelImage.Controls.Add(this.trackBarImageAlpha);
            this.panelImage.Location = new System.Drawing.Point(470, 148);
            this.panelImage.Name = "panelImage";
            this.panelImage.Size = new System.Drawing.Size(224, 131);
            this.panelImage.TabIndex = 11;
            // 
            // label18
            // 
            this.label18.AutoSize = true;
            this.label18.Font = new System.Drawing.Font("MS UI Gothic", 9F, System.Drawing.FontStyle.Bold, System.Drawing.GraphicsUnit.Point, ((byte)(128)));
            this.label18.Location = new System.Drawing.Point(6, 9);
            this.label18.Name = "label18";
            this.label18.Size = new System.Drawing.Size(46, 12);
            this.label18.TabIndex = 1;
            this.label18.Text = "イメージ";
            this.label18.TextAlign = System.Drawing.ContentAlignment.MiddleLeft;
            // 
            // selectBoxMonoColor
            // 
            this.selectBoxMonoColor.BackColor = System.Drawing.Color.White;
            this.selectBoxMonoColor.BorderStyle = System.Windows.Forms.BorderStyle.FixedSingle;
            this.selectBoxMonoColor.Location = new System.Drawing.Point(88, 32);
            this.selectBoxMonoColor.Name = "selectBoxMonoColor";
            this.selectBoxMonoColor.SelectedColor = System.Drawing.Color.White;
            this.selectBoxMonoColor.Size = new System.Drawing.Size(120, 20);
            this.selectBoxMonoColor.TabIndex = 8;
            // 
            // selectBoxMaskColor
            // 
            this.selectBoxMaskColor.BackColor = System.Drawing.Color.White;
            this.selectBoxMaskColor.BorderStyle = System.Windows.Forms.BorderStyle.FixedSingle;
            this.selectBoxMaskColor.Location = new System.Drawing.Point(88, 56);
            this.selectBoxMaskColor.Name = "selectBoxMaskColor";
            this.selectBoxMaskColor.SelectedColor = System.Drawing.Color.White;
            this.selectBoxMaskColor.Size = new System.Drawing.Size(120, 20);
            this.selectBoxMaskColor.TabIndex = 8;
            // 
            // groupBox8
            // 
            this.groupBox8.Location = new System.Drawing.Point(8, 19);
            this.groupBox8.Name = "groupBox8";
            this.groupBox8.Size = new System.Drawing.Size(208, 8);
            this.groupBox8.TabIndex = 7;
            this.groupBox8.TabStop = false;
            // 
            // checkBoxMonoColor
            // 
            this.checkBoxMonoColor.Location = new System.Drawing.Point(7, 33);
            this.checkBoxMonoColor.Name = "checkBoxMonoColor";
            this.checkBoxMonoColor.Size = new System.Drawing.Size(80, 16);
            this.checkBoxMonoColor.TabIndex = 2;
            this.checkBoxMonoColor.Text = "色：";
            this.checkBoxMonoColor.CheckStateChanged += new System.EventHandler(this.checkBoxBrushAlpha_CheckStateChanged);
            // 
            // checkBoxMaskColor
            // 
            this.checkBoxMaskColor.Location = new System.Drawing.Point(7, 57);
            this.checkBoxMaskColor.Name = "checkBoxMaskColor";
            this.checkBoxMaskColor.Size = new System.Drawing.Size(80, 16);
            this.checkBoxMaskColor.TabIndex = 2;
            this.checkBoxMaskColor.Text = "透過色：";
            this.checkBoxMaskColor.CheckStateChanged += new System.EventHandler(this.checkBoxBrushAlpha_CheckStateChanged);
            // 
            // checkBoxImageAlpha
            // 
            this.checkBoxImageAlpha.Location = new System.Drawing.Point(7, 81);
            this.checkBoxImageAlpha.Name = "checkBoxImageAlpha";
            this.checkBoxImageAlpha.Size = new System.Drawing.Size(80, 16);
            this.checkBoxImageAlpha.TabIndex = 2;
            this.checkBoxImageAlpha.Text = "透過性：";
            this.checkBoxImageAlpha.CheckStateChanged += new System.EventHandler(this.checkBoxBrushAlpha_CheckStateChanged);
            // 
            // trackBarImageAlpha
            // 
            this.trackBarImageAlpha.Location = new System.Drawing.Point(79, 81);
            this.trackBarImageAlpha.Maximum = 100;
            this.trackBarImageAlpha.Name = "trackBarImageAlpha";
            this.trackBarImageAlpha.Size = new System.Drawing.Size(136, 45);
            this.trackBarImageAlpha.TabIndex = 3;
            this.trackBarImageAlpha.TickStyle = System.Windows.Forms.TickStyle.None;
            this.trackBarImageAlpha.ValueChanged += new System.EventHandler(this.trackBarImageAlpha_ValueChanged);
            // 
            // btnWmsLayer
            // 
            this.btnWmsLayer.Location = new System.Drawing.Point(56, 180);
            this.btnWmsLayer.Name = "btnWmsLayer";
            this.btnWmsLayer.Size = new System.Drawing.Size(160, 23);
            this.btnWmsLayer.TabIndex = 15;
            this.btnWmsLayer.Text = "レイヤ描画スタイル";
            this.btnWmsLayer.UseVisualStyleBackColor = true;
            this.btnWmsLayer.Visible = false;
            this.btnWmsLayer.Click += new System.EventHandler(this.btnWmsLayer_Click);
            // 
            // panelText
            // 
            this.panelText.Controls.Add(this.label17);
            this.panelText.Controls.Add(this.label8);
            this.panelText.Controls.Add(this.selectBoxTextStyle);
            this.panelText.Controls.Add(this.comboBoxTextFont);
            this.panelText.Controls.Add(this.selectBoxTextSize);
            this.panelText.Controls.Add(this.label7);
            this.panelText.Controls.Add(this.selectBoxTextColor);
            this.panelText.Controls.Add(this.groupBox4);
            this.panelText.Controls.Add(this.label6);
            this.panelText.Controls.Add(this.label5);
            this.panelText.Location = new System.Drawing.Point(470, 1);
            this.panelText.Name = "panelText";
            this.panelText.Size = new System.Drawing.Size(224, 141);
            this.panelText.TabIndex = 16;
            // 
            // label17
            // 
            this.label17.AutoSize = true;
            this.label17.Font = new System.Drawing.Font("MS UI Gothic", 9F, System.Drawing.FontStyle.Bold, System.Drawing.GraphicsUnit.Point, ((byte)(128)));
            this.label17.Location = new System.Drawing.Point(6, 9);
            this.label17.Name = "label17";
            this.label17.Size = new System.Drawing.Size(45, 12);
            this.label17.TabIndex = 1;
            this.label17.Text = "テキスト";
            this.label17.TextAlign = System.Drawing.ContentAlignment.MiddleLeft;
            // 
            // selectBoxTextStyle
            // 
            this.selectBoxTextStyle.Location = new System.Drawing.Point(88, 80);
            this.selectBoxTextStyle.Name = "selectBoxTextStyle";
            this.selectBoxTextStyle.SelectedStyle = "Regular";
            this.selectBoxTextStyle.Size = new System.Drawing.Size(120, 20);
            this.selectBoxTextStyle.TabIndex = 14;
            // 
            // selectBoxTextSize
            // 
            this.selectBoxTextSize.Location = new System.Drawing.Point(88, 55);
            this.selectBoxTextSize.Name = "selectBoxTextSize";
            this.selectBoxTextSize.SelectedSize = 0;
            this.selectBoxTextSize.SelectedUnit = "";
            this.selectBoxTextSize.Size = new System.Drawing.Size(120, 20);
            this.selectBoxTextSize.TabIndex = 13;
            // 
            // selectBoxTextColor
            // 
            this.selectBoxTextColor.BackColor = System.Drawing.Color.White;
            this.selectBoxTextColor.BorderStyle = System.Windows.Forms.BorderStyle.FixedSingle;
            this.selectBoxTextColor.Location = new System.Drawing.Point(88, 104);
            this.selectBoxTextColor.Name = "selectBoxTextColor";
            this.selectBoxTextColor.SelectedColor = System.Drawing.Color.White;
            this.selectBoxTextColor.Size = new System.Drawing.Size(120, 20);
            this.selectBoxTextColor.TabIndex = 12;
            // 
            // label13
            // 
            this.label13.AutoSize = true;
            this.label13.Font = new System.Drawing.Font("MS UI Gothic", 9F, System.Drawing.FontStyle.Bold, System.Drawing.GraphicsUnit.Point, ((byte)(128)));
            this.label13.Location = new System.Drawing.Point(7, 212);
            this.label13.Name = "label13";
            this.label13.Size = new System.Drawing.Size(73, 12);
            this.label13.TabIndex = 1;
            this.label13.Text = "表示スケール";
            this.label13.TextAlign = System.Drawing.ContentAlignment.MiddleLeft;
            // 
            // checkBoxImageGrayScale
            // 
            this.checkBoxImageGrayScale.AutoSize = true;
            this.checkBoxImageGrayScale.Location = new System.Drawing.Point(8, 105);
            this.checkBoxImageGrayScale.Name = "checkBoxImageGrayScale";
            this.checkBoxImageGrayScale.Size = new System.Drawing.Size(114, 16);
            this.checkBoxImageGrayScale.TabIndex = 2;
            this.checkBoxImageGrayScale.Text = "グレースケール表示";
            this.checkBoxImageGrayScale.CheckStateChanged += new System.EventHandler(this.checkBoxBrushAlpha_CheckStateChanged);
            // 
            // LegendPropForm
            // 
            this.AutoScaleBaseSize = new System.Drawing.Size(5, 12);
            this.BackColor = System.Drawing.Color.Lavender;
            this.ClientSize = new System.Drawing.Size(934, 330);
            this.Controls.Add(this.panelText);
            this.Controls.Add(this.btnWmsLayer);
            this.Controls.Add(this.panelPen);
            this.Controls.Add(this.textBoxMaxScale);
            this.Controls.Add(this.textBoxMinScale);
            this.Controls.Add(this.groupBox1);
            this.Controls.Add(this.buttonOK);
            this.Controls.Add(this.buttonCancel);
            this.Controls.Add(this.buttonApply);
            this.Controls.Add(this.label11);
            this.Controls.Add(this.label13);
            this.Controls.Add(this.label12);
            this.Controls.Add(this.panelImage);
            this.Controls.Add(this.panelBrush);
            this.Controls.Add(this.panelPoint);
            this.Controls.Add(this.panelSymbol);
            this.Controls.Add(this.tabScales);
            this.Controls.Add(this.groupBox5);
            this.FormBorderStyle = System.Windows.Forms.FormBorderStyle.FixedToolWindow;
            this.Icon = ((System.Drawing.Icon)(resources.GetObject("$this.Icon")));
            this.Name = "LegendPropForm";
            this.ShowInTaskbar = false;
            this.Text = "凡例";
            this.Load += new System.EventHandler(this.FormLoad);
            ((System.ComponentModel.ISupportInitialize)(this.trackBarBrushAlpha)).EndInit();
            this.tabScales.ResumeLayout(false);
            this.panelPen.ResumeLayout(false);
            this.panelPen.PerformLayout();
            this.panelBrush.ResumeLayout(false);
            this.panelBrush.PerformLayout();
            this.panelPoint.ResumeLayout(false);
            this.panelPoint.PerformLayout();
            this.panelSymbol.ResumeLayout(false);
            this.panelSymbol.PerformLayout();
            this.panelImage.ResumeLayout(false);
            this.panelImage.PerformLayout();
            ((System.ComponentModel.ISupportInitialize)(this.trackBarImageAlpha)).EndInit();
            this.panelText.ResumeLayout(false);
            this.panelText.PerformLayout();
            this.ResumeLayout(false);
            this.PerformLayout();

		}
		#endregion

		/// <summary>
		/// Must be assigned before the form loads, because FormLoad reads it only once.
		/// </summary>
		public GeoLayer Layer
		{
			get { return m_layer; }
			set { m_layer = value; }
		}

		private void FormLoad(object sender, System.EventArgs e)
		{
			if (m_layer == null) return;

			// Cloned before any tab is shown, so it captures the layer as it was before editing.
			m_backup = m_layer.Clone();
			// Passing the current view scale makes UpdateTabScales select the tab of the legend
			// now in effect.
			UpdateTabScales(MapView.ActiveMapView.ViewArea.Scale);

			//WMSレイヤの場合、描画スタイルを設定できるので、レイヤを取得する
			btnWmsLayer.Visible = false;
			if (GIS.Maps.Current is WmsMapSource)
			{
				AlnoRex.WMS.MapServer ms = GIS.WebMapService.FindMapServer(GIS.Maps.Current.MapName);
				if (ms != null)
				{
					AlnoRex.WMS.MSLayer msLayer = null;
					// Takes the first server layer whose Name compares equal to the layer name.
					for (int  i=0; i<ms.Capability.LayerInfo.Layers.Count; i++){
						AlnoRex.WMS.MSLayer tmp = ms.Capability.LayerInfo.Layers[i] as AlnoRex.WMS.MSLayer;
						if (tmp.Name.CompareTo(m_layer.Name) == 0)
						{
							msLayer = tmp;
							break;
						}
					}
					if (msLayer != null && msLayer.Styles != null && msLayer.Styles.Count != 0)
					{
						m_wmsLayer = msLayer;
						btnWmsLayer.Visible = true;
					}
				}
			}
		}

		/// <summary>
		/// Rebuilds every tab from scratch. Each tab's Tag holds its index into Legends, which
		/// every handler uses to find its legend, so tags must be rebuilt after any add, delete or
		/// swap.
		/// </summary>
		private void UpdateTabScales(double scale)
		{
			tabScales.TabPages.Clear();
			int pageIndex = 0;
			for (int i=0; i<m_layer.Legends.Count; i++){
				GeoLegend lgd = (GeoLegend)m_layer.Legends[i];

				string strKireme = GIS.IsLangJp ? "～" : "-";
				string str = lgd.MaxScale + strKireme + lgd.MinScale;
				TabPage tab = new TabPage(str);
				tab.Tag = i;
				tabScales.TabPages.Add(tab);
				
				// Selects the tab whose legend is the one GetLegend returns for this scale; if
				// none matches, the first tab stays selected.
				if (m_layer.GetLegend(scale) == lgd)	pageIndex = i;
			}
			tabScales.SelectedIndex = pageIndex;
			// Called directly because setting SelectedIndex to a value it already has may raise no
			// SelectedIndexChanged.
			ShowLegend();
		}

		/// <summary>
		/// Hides all six panels, then shows those for the legend type (polygons get both pen and
		/// brush). Every control is filled no matter which panels are visible.
		/// </summary>
		private void ShowLegend()
		{
			TabPage curTab = tabScales.SelectedTab;
			if (curTab == null || curTab.Tag==null)	return;
			
			int legendIndex  = (int)curTab.Tag;
			GeoLegend lgd = (GeoLegend)m_layer.Legends[legendIndex];
			
			panelPen.Visible = false;
			panelBrush.Visible = false;
			panelPoint.Visible = false;
			panelSymbol.Visible = false;
			panelImage.Visible = false;
			panelText.Visible = false;

			switch(lgd.LegendType){
				case GeoObjTypes.Lin:
					panelPen.Visible = true;
					break;
				case GeoObjTypes.Pgn:
					panelPen.Visible = panelBrush.Visible = true;
					break;
				case GeoObjTypes.Pnt:
					panelPoint.Visible = true;
					break;
				case GeoObjTypes.Sym:
					panelSymbol.Visible = true;
					break;
				case GeoObjTypes.Str:
					panelText.Visible = true;
					break;
				case GeoObjTypes.Img:
					panelImage.Visible = true;
					break;
			}

			textBoxMaxScale.Text = lgd.MaxScale.ToString();
			textBoxMinScale.Text = lgd.MinScale.ToString();

			//Pen
			selectBoxPenWidth.SelectedSize = lgd.PenWidth;
			selectBoxPenWidth.SelectedUnit = lgd.PenWidthUnit;
			selectBoxPenStyle.SelectedStyle = lgd.PenStyle;
			selectBoxPenColor.SelectedColor = lgd.PenColor;
			//Brush
			selectBoxBrushColor.SelectedColor = lgd.BrushColor;
			double alpha = lgd.BrushAlpha;
			// Stored alpha runs from 0 to 1 and the trackbar from 0 to 100, where 1 means opaque
			// and leaves the box unchecked; for example 0.35 gives 35, and the cast truncates, so
			// 0.357 also gives 35.
			if (alpha == 1){
				checkBoxBrushAlpha.Checked = false;
				trackBarBrushAlpha.Value = 100;
			}else{
				checkBoxBrushAlpha.Checked = true;
				trackBarBrushAlpha.Value = (int)(100*alpha);
			}
			
			// Fill is treated as on unless the style name contains "clear" in any letter case.
			string tmp = lgd.BrushStyle.ToLower();
			bool bBrush = !tmp.Contains("clear");
			checkBoxBrush.Checked = bBrush;
			// Called directly so the brush controls' Enabled state matches even when Checked did
			// not change and no event fired.
			checkBoxBrush_CheckStateChanged(this, null);


			//Text
			comboBoxTextFont.Text = lgd.TextFontName;
			selectBoxTextSize.SelectedSize = lgd.TextSize;
			selectBoxTextSize.SelectedUnit = lgd.TextSizeUnit;
			selectBoxTextStyle.SelectedStyle = lgd.TextStyle;
			selectBoxTextColor.SelectedColor = lgd.TextColor;
			//Symbol
			selectBoxSymbolSize.SelectedSize = lgd.SymbolSize;
			selectBoxSymbolSize.SelectedUnit = lgd.SymbolSizeUnit;
			//Point
			selectBoxPointSize.SelectedSize = lgd.PointSize;
			selectBoxPointSize.SelectedUnit = lgd.PointSizeUnit;
			selectBoxPointColor.SelectedColor = lgd.PointColor;
			//Image
			checkBoxMonoColor.Checked = (lgd.ImageMonoColor != System.Drawing.Color.Black);
			selectBoxMonoColor.SelectedColor = lgd.ImageMonoColor;
			checkBoxMaskColor.Checked = lgd.ImageMask;
			// Shows Transparent when masking is off, so an unused mask color is not displayed.
			selectBoxMaskColor.SelectedColor = (lgd.ImageMask)? lgd.ImageMaskColor : System.Drawing.Color.Transparent;
			if (lgd.ImageAlpha == 1){
				checkBoxImageAlpha.Checked = false;
				trackBarImageAlpha.Value = 100;
			}else{
				checkBoxImageAlpha.Checked = true;
				trackBarImageAlpha.Value = (int)(100*lgd.ImageAlpha);
			}
			checkBoxImageGrayScale.Checked = lgd.ImageGrayScale;
		}

		private void tabScales_SelectedIndexChanged(object sender, System.EventArgs e)
		{
			ShowLegend();
		}

		private void tabScales_MouseDown(object sender, System.Windows.Forms.MouseEventArgs e)
		{
			// The menu handlers act on tabScales.SelectedTab.
			if (e.Button == MouseButtons.Right)	
				contextMenu.Show(tabScales, new Point(e.X, e.Y));
		}

		/// <summary>
		/// Writes back only the fields that belong to the legend's type. For Img legends the pen
		/// fields are also copied from the pen panel, which holds the values ShowLegend loaded.
		/// </summary>
		private void buttonApply_Click(object sender, System.EventArgs e)
		{
			TabPage curTab = tabScales.SelectedTab;
			int legendIndex  = (int)curTab.Tag;
			GeoLegend lgd = (GeoLegend)m_layer.Legends[legendIndex];
			if (lgd.LegendType == GeoObjTypes.Lin){
				lgd.PenColor = selectBoxPenColor.SelectedColor;
				lgd.PenWidthUnit = selectBoxPenWidth.SelectedUnit;
				lgd.PenWidth = selectBoxPenWidth.SelectedSize;
				lgd.PenStyle = selectBoxPenStyle.SelectedStyle;
			}else if (lgd.LegendType == GeoObjTypes.Pgn){
				lgd.PenColor = selectBoxPenColor.SelectedColor;
				lgd.PenWidthUnit = selectBoxPenWidth.SelectedUnit;
				lgd.PenWidth = selectBoxPenWidth.SelectedSize;
				lgd.PenStyle = selectBoxPenStyle.SelectedStyle;
				lgd.BrushColor = selectBoxBrushColor.SelectedColor;
				// Converts the trackbar back to 0 to 1; for example 35 becomes 0.35, and an
				// unchecked box gives fully opaque 1.0.
				if (checkBoxBrushAlpha.Checked)	lgd.BrushAlpha = trackBarBrushAlpha.Value/100.0;
				else 							lgd.BrushAlpha = 1.0;
				// Only the two styles "Solid" and "Clear" are ever written; ShowLegend reads
				// "Clear" back as fill off.
				if (checkBoxBrush.Checked)	lgd.BrushStyle = "Solid";
				else 						lgd.BrushStyle = "Clear";
			}else if (lgd.LegendType == GeoObjTypes.Pnt){
				lgd.PointColor = selectBoxPointColor.SelectedColor;
				lgd.PointSize  = selectBoxPointSize.SelectedSize;
				lgd.PointSizeUnit = selectBoxPointSize.SelectedUnit;
			}else if (lgd.LegendType == GeoObjTypes.Str){
				lgd.TextColor = selectBoxTextColor.SelectedColor;
				lgd.TextFontName = comboBoxTextFont.Text;
				lgd.TextSize  = selectBoxTextSize.SelectedSize;
				lgd.TextSizeUnit = selectBoxTextSize.SelectedUnit;
				lgd.TextStyle = selectBoxTextStyle.SelectedStyle;
			}else if (lgd.LegendType == GeoObjTypes.Sym){
				lgd.SymbolSize  = selectBoxSymbolSize.SelectedSize;
				lgd.SymbolSizeUnit = selectBoxSymbolSize.SelectedUnit;
			}else if (lgd.LegendType == GeoObjTypes.Img){
				lgd.PenColor = selectBoxPenColor.SelectedColor;
				lgd.PenWidthUnit = selectBoxPenWidth.SelectedUnit;
				lgd.PenWidth = selectBoxPenWidth.SelectedSize;
				lgd.PenStyle = selectBoxPenStyle.SelectedStyle;
				lgd.ImageMonoColor = (checkBoxMonoColor.Checked)? selectBoxMonoColor.SelectedColor : System.Drawing.Color.Black;
				lgd.ImageMask = checkBoxMaskColor.Checked;
				lgd.ImageMaskColor = selectBoxMaskColor.SelectedColor;
				if (checkBoxImageAlpha.Checked)	lgd.ImageAlpha = trackBarImageAlpha.Value/100.0;
				else 							lgd.ImageAlpha = 1.0;
				lgd.ImageGrayScale = checkBoxImageGrayScale.Checked;
			}

			// If either text is empty, not a number, or out of Int32 range, Convert throws and
			// both limits are restored. For example, a valid max with "abc" as min also undoes the
			// max that was already assigned.
			int maxScale = lgd.MaxScale;
			int minScale = lgd.MinScale;
			try{
				lgd.MaxScale = System.Convert.ToInt32(textBoxMaxScale.Text);
				lgd.MinScale = System.Convert.ToInt32(textBoxMinScale.Text);
			}catch{
				lgd.MaxScale = maxScale;
				lgd.MinScale = minScale;
			}
			string strKireme = GIS.IsLangJp ? "～" : "-";
			// Relabels the tab so it shows the scales actually kept, including restored ones.
			curTab.Text = lgd.MaxScale + strKireme + lgd.MinScale;

			MapView.ActiveMapView.Redraw();
		}

		private void color_DoubleClick(object sender, System.EventArgs e)
		{
			// The sender must be a Panel; the dialog starts at the panel's back color and writes
			// the chosen color back to it only on OK.
			Panel p = (Panel)sender;
			ColorDialog dlg = new ColorDialog();
			dlg.Color = p.BackColor;
			if (dlg.ShowDialog(this) == DialogResult.OK) p.BackColor = dlg.Color;
			dlg.Dispose();
		}

		private void checkBoxBrushAlpha_CheckStateChanged(object sender, System.EventArgs e)
		{
			// Also wired to the image mono, mask, alpha and grayscale boxes, yet it acts only on
			// the brush pair. Unchecking forces the brush trackbar to 100, which is opaque.
			if (!checkBoxBrushAlpha.Checked) trackBarBrushAlpha.Value = 100;
		}

		private void trackBarBrushAlpha_ValueChanged(object sender, System.EventArgs e)
		{
			// Keeps the box in step with the trackbar. Unchecking sets the value to 100, whose
			// handler unchecks the already unchecked box, so the exchange ends there.
			if (trackBarBrushAlpha.Value == 100) checkBoxBrushAlpha.Checked = false;
			else  checkBoxBrushAlpha.Checked = true;
		}

		private void trackBarImageAlpha_ValueChanged(object sender, System.EventArgs e)
		{
			// Any value other than 100 means partial transparency and checks the box.
			checkBoxImageAlpha.Checked = (trackBarImageAlpha.Value != 100);
		}

		//色の選択
		private void checkBoxBrush_CheckStateChanged(object sender, System.EventArgs e)
		{
			// The brush color and alpha controls are enabled only while fill is on.
			bool check = checkBoxBrush.Checked;
			selectBoxBrushColor.Enabled = check;
			checkBoxBrushAlpha.Enabled = check;
			trackBarBrushAlpha.Enabled = check;
		}

		private void menuItemAddLegend_Click(object sender, System.EventArgs e)
		{
			TabPage curTab = tabScales.SelectedTab;
			int legendIndex  = (int)curTab.Tag;
			GeoLegend lgd = (GeoLegend)m_layer.Legends[legendIndex];
			// Appends a clone of the selected legend at the end of the list. UpdateTabScales(0)
			// then selects whichever legend GetLegend(0) picks, which need not be the new one.
			GeoLegend newLgd = lgd.Clone();
			m_layer.Legends.Add(newLgd);
			
			UpdateTabScales(0);
		}

		private void menuItemDeleteLegend_Click(object sender, System.EventArgs e)
		{
			// At least one legend must remain, so deleting the only one is refused with a message.
			if (m_layer.Legends.Count == 1){
				string str = GIS.IsLangJp ? "凡例をすべて削除することはできません。" : "Can not delete all legend.";
				MessageBox.Show(str);
				return;
			}

			int legendIndex = (int)tabScales.SelectedTab.Tag;
			m_layer.Legends.RemoveAt(legendIndex);
			// Selection moves to the earlier neighbor; for example, deleting index 2 picks the
			// legend now at 1. Deleting index 0 keeps 0, which is now the next legend. The tab is
			// then chosen through that legend's MaxScale.
			if (legendIndex != 0)	legendIndex--;

			UpdateTabScales(((GeoLegend)m_layer.Legends[legendIndex]).MaxScale);
		}

		private void menuItemForeLegend_Click(object sender, System.EventArgs e)
		{
			int legendIndex = (int)tabScales.SelectedTab.Tag;
			// Swaps with the previous legend; for example, at index 2 it swaps entries 1 and 2,
			// then passes the MaxScale of the legend now at 2.
			if (legendIndex > 0){
				object tmp = m_layer.Legends[legendIndex-1];
				m_layer.Legends[legendIndex-1] = m_layer.Legends[legendIndex];
				m_layer.Legends[legendIndex] = tmp;

				UpdateTabScales(((GeoLegend)m_layer.Legends[legendIndex]).MaxScale);
			}
		}

		private void menuItemBackLegend_Click(object sender, System.EventArgs e)
		{
			int legendIndex = (int)tabScales.SelectedTab.Tag;
			// Swaps with the next legend, unless it is already last; the scale passed is that of
			// the legend now at the original index.
			if (legendIndex < m_layer.Legends.Count-1){
				object tmp = m_layer.Legends[legendIndex+1];
				m_layer.Legends[legendIndex+1] = m_layer.Legends[legendIndex];
				m_layer.Legends[legendIndex] = tmp;

				UpdateTabScales(((GeoLegend)m_layer.Legends[legendIndex]).MaxScale);
			}
		}

		private void buttonOK_Click(object sender, System.EventArgs e)
		{
			// Applies first so OK commits the current tab's edits, then closes with an OK result.
			buttonApply_Click(sender, e);
			this.DialogResult = DialogResult.OK;
			Close();
		}

		private void btnWmsLayer_Click(object sender, EventArgs e)
		{
			if (m_wmsLayer == null) return;

			// Opens the WMS style dialog modally for the matched server layer and disposes it once
			// it closes.
			LegendWmsLayer form = new LegendWmsLayer(m_wmsLayer);
			form.ShowDialog(this);
			form.Dispose();
		}
	}
}
