/*
 * A Windows Forms base window for searching map objects by attribute. Derived forms add their
 * search controls to the conditions panel and pass hit object IDs to ShowSearchResults. That
 * method records the IDs and mirrors them into a map select buffer named after a result layer. On
 * load, the grid gets one text column per column of the target map's attribute table. A result
 * layer with a blue line legend is created if none was set, and the caption is made unique and
 * registered in a static table shared by all instances. Closing clears the results, removes the
 * buffer and unregisters the caption.
 */
using System;
using System.Collections;
using System.ComponentModel;
using System.Data;
using System.Drawing;
using System.IO;
using System.Windows.Forms;
using System.Data.OleDb;
using System.Diagnostics;
using AlnoRex.Database;
using AlnoRex.StdCtrls;

namespace AlnoRex.Database {
	/// <summary>
	/// 基本となる属性検索フォーム
	/// </summary>
	public class AttrSearchFormBase : Form {
		private Button buttonClose;
		private Button buttonExportCSV;
		private ToolTip toolTip;
		private Button buttonClear;
		private Panel panel1;
		private Panel panelSearch;
		private Label labelResultTitle;
		private Splitter splitter;
		private Panel panelResults;
		private Panel panelResultJoinLegend;
		/// <summary>
		/// Public, so code outside the form can fill its rows; the hidden ObjID column is what the
		/// selection and double-click handlers read to find map objects.
		/// </summary>
		public DataGridViewEx dataGridView;
		public Label labelResultCount;
		/// Last layer ID issued for search results
		private static int m_lastLayerID = 20000;
		/// Last form index
		private static int m_lastFormID = 0;
		/// Form list stored by caption
		protected static Hashtable m_forms = new Hashtable();

		// フィールド
		private MapSource m_map = null;
		/// <summary>
		/// Only stored and returned through TargetLayerID; nothing else in this class reads it.
		/// </summary>
		private int m_layerID = 111;
		/// <summary>
		/// Its Name is the key of this form's select buffer in the map; if it is still null at
		/// load, Form_Load creates one.
		/// </summary>
		private GeoLayer m_layer = null;
		/// <summary>検索アイテム一覧</summary>
		private Hashtable m_selectedIDs = new Hashtable();
		/// <summary>ボタン縮小化前の条件検索部の元の長さ</summary>
		private int m_orgWidth = 0;		// 条件検索部最小化オリジナルサイズ
		/// <summary>コンポーネント標準フィールド</summary>
		private System.ComponentModel.IContainer components = null;
		/// <summary>
		/// Protected and also exposed as ContentsPanel, so subclasses can host their condition
		/// controls here.
		/// </summary>
		protected Panel panelConditions;
		private Button buttonCloseCondition;

		// コンストラクター
		// デザイナー用
		public AttrSearchFormBase() {
			//
			// Windows フォーム デザイナ サポートに必要です。
			InitializeComponent();

			// 言語切り替え対応
			if (!GIS.IsLangJp) {
				// English replacements of the designer's Japanese texts; Form_Load later
				// overwrites the caption again when TargetMap is set.
				this.Text = "Search by attribute condition";
				labelResultTitle.Text = "Search result";
				labelResultCount.Text = "0 found.";
				buttonExportCSV.Text = "Export CSV";
				buttonClear.Text = "Clear";
				buttonClose.Text = "Close";
			}
		}

		// プロパティ
		/// <summary>Target map object</summary>
		public MapSource TargetMap {
			get { return m_map; }
			set { m_map = value; }
		}
		/// <summary>Target layer ID for database join search</summary>
		public int TargetLayerID {
			get { return m_layerID; }
			set { m_layerID = value; }
		}
		/// <summary>Layer object to display data of attribute searched</summary>
		public GeoLayer SelectLayer {
			get { return m_layer; }
			set { m_layer = value; }
		}
		/// <summary>ユーザーが追加する子要素をホストするために使用されるワークスペースを取得または設定します。</summary>
		public Panel ContentsPanel {
			get { return panelConditions; }
		}

		// イベント
		// フォームロード時
		private void Form_Load(object sender, EventArgs e) {
			// フォーム名をマップ名にする
			if (TargetMap != null) {
				bool jp = GIS.IsLangJp;
				this.Text = jp ?
					"'" + TargetMap.MapName + "'の属性検索" :
					"Search of '" + TargetMap.MapName + "' by attribute condition";
			}

			// table schemaを作る
			if (TargetMap != null) {
				// Only the column schema is used. Each grid column is named after the data
				// column's Caption, so the later "ObjID" lookups depend on that caption.
				DataTable tableSchema = TargetMap.GetAttributeTable(true);
				if (tableSchema != null) {
					for (int i = 0; i < tableSchema.Columns.Count; i++) {
						DataGridViewColumn col = new DataGridViewTextBoxColumn();
						col.Name = col.HeaderText = tableSchema.Columns[i].Caption;
						col.ValueType = tableSchema.Columns[i].DataType;
						col.Visible = true;
						col.Width = 80;
						// ObjID is hidden but kept, because row selection and double-click convert
						// its value into a GeoObjID.
						if (col.Name == "ObjID") col.Visible = false;
						dataGridView.Columns.Add(col);
					}
				}
			}

			// 検索結果表示用凡例オブジェクトが未指定の場合新規に作成
			if (m_layer == null) {
				// Create options for legend -> normal lined object
				GeoLegend legend = new GeoLegend(GeoObjTypes.LINE);
				legend.PenColor = Color.Blue;
				legend.PenWidth = 3;
				legend.PenStyle = "Solid";
				legend.BrushColor = Color.DarkBlue;
				legend.BrushAlpha = 0.7;

				// Create layer object for search result
				m_layer = new GeoLayer();
				// The counter is static and shared by every instance, so the first generated layer
				// is ID 20001 named "SELECT20001" and later forms get higher numbers.
				m_lastLayerID++;
				m_layer.Name = "SELECT" + m_lastLayerID;
				m_layer.ID = m_lastLayerID;
				m_layer.Enable = true;
				m_layer.Visible = true;
				m_layer.Legends.Add(legend);
			}

			// 検索ボタン表示状態更新
			UpdateSearchResultButtons();

			// フォーム名を重複しないように変更する
			m_lastFormID++;
			// The form counter is static and never reset. If a form whose caption ended in "(1)"
			// closes, a reopened form gets "(2)", so keys in m_forms do not collide.
			this.Text += "(" + m_lastFormID + ")";
			// フォーム名を登録する
			if (!m_forms.Contains(this.Text)) m_forms.Add(this.Text, this);
		}

		// フォームを閉じた時
		private void Form_Closed(object sender, FormClosedEventArgs e) {
			// フォーム配置情報を保存する
			GIS.AppConfig.SaveFormLayout(this);

			// 検索結果を消す
			DeSelectItem();

			// 選択バッファーを解除する
			if (m_map != null && m_layer != null) m_map.SelectBuffers.Remove(m_layer.Name);
			// Redraw after the buffer is removed so the result highlight disappears from the map.
			MapView.ActiveMapView.Redraw();

			// フォーム名を登録から消す
			if (m_forms.Contains(this.Text)) m_forms.Remove(this.Text);
		}

		/// <summary>
		/// 閉じるボタン
		/// </summary>
		protected void buttonClose_Click(object sender, EventArgs e) {
			// Close raises FormClosed, which saves the layout and releases the buffer; only then
			// is the form disposed.
			Close();
			this.Dispose();
		}

		private void panelLegend_Paint(object sender, PaintEventArgs e) {

		}

		/// <summary>
		/// The dialog edits a clone. Only on OK is the result copied back into m_layer, and into
		/// the current map's buffer if one exists, so Cancel leaves the legend untouched.
		/// </summary>
		private void panelLegend_MouseDown(object sender, MouseEventArgs e) {
			if (e.Button == MouseButtons.Left) {
				LegendPropForm form = new LegendPropForm();
				form.Layer = m_layer.Clone();
				if (form.ShowDialog() == DialogResult.OK) {
					m_layer.Copy(form.Layer);
					((Panel)sender).Invalidate();
					if(GIS.Maps.Current.SelectBuffers.Exists(m_layer.Name)) {
						GIS.Maps.Current.SelectBuffers[m_layer.Name].Visible = true;
						GIS.Maps.Current.SelectBuffers[m_layer.Name].Legend.Copy(m_layer.GetLegend(1d));
					}
				}
				form.Dispose();
				MapView.ActiveMapView.Redraw();
			}
		}

		/// <summary>
		/// 検索結果の対象を選択解除する。
		/// </summary>
		private void DeSelectItem() {
			// Clears the grid and the ID table together so they stay in step; the buffer is
			// emptied but kept, and it is removed only in Form_Closed.
			dataGridView.Rows.Clear();
			m_selectedIDs.Clear();

			// Delete objects from select buffer
			if (m_map != null && m_layer != null && m_map.SelectBuffers.Exists(m_layer.Name)) {
				m_map.SelectBuffers[m_layer.Name].Clear();
				MapView.ActiveMapView.Redraw();
			}
		}

		/// <summary>
		/// クリアボタン
		/// </summary>
		private void buttonClear_Click(object sender, EventArgs e) {
			DeSelectItem();
			UpdateSearchResultButtons();
		}

		/// <summary>
		/// 属性検索結果を地図に表示する。
		/// </summary>
		/// <param name="isSelect"></param>
		/// <param name="list"></param>
		protected void ShowSearchResults(bool isSelect, ArrayList list) {
			// An empty list changes nothing and triggers no redraw.
			if (list.Count > 0) {
				// 選択バッファーを判断して属性検索結果を表示する
				if (!GIS.Maps.Current.SelectBuffers.Exists(m_layer.Name))
					GIS.Maps.Current.SelectBuffers[m_layer.Name].Legend.Copy(m_layer.GetLegend(1d));
				// From here on the buffer of the current map (GIS.Maps.Current) is used, not
				// m_map.
				GIS.Maps.Current.SelectBuffers[m_layer.Name].Visible = true;

				// m_selectedIDs is keyed by ID64, so an ID listed twice is added once. Removal
				// only touches IDs this form had added.
				for (int i = 0; i < list.Count; i++) {
					GeoObjID id = (GeoObjID)list[i];
					if (isSelect) {
						// 選択オブジェクトを追加
						if (!m_selectedIDs.Contains(id.ID64)) {
							m_selectedIDs.Add(id.ID64, id);
							GIS.Maps.Current.SelectBuffers[m_layer.Name].Add(id);
							// Each added object reapplies the first legend of m_layer to the whole
							// buffer.
							GIS.Maps.Current.SelectBuffers[m_layer.Name].Legend.Copy((GeoLegend)m_layer.Legends[0]);
						}
					}
					else {
						// 選択オブジェクトを消去
						if (m_selectedIDs.Contains(id.ID64)) {
							m_selectedIDs.Remove(id.ID64);
							GIS.Maps.Current.SelectBuffers[m_layer.Name].Remove(id);
						}
					}
				}
				MapView.ActiveMapView.Redraw();
			}
		}

		private void panelDBSearchLegend_Paint(object sender, PaintEventArgs e) {
			panelLegend_Paint(sender, e);
		}

		private void panelDBSearchLegend_MouseDown(object sender, MouseEventArgs e) {
			panelLegend_MouseDown(sender, e);
		}

		public void UpdateSearchResultButtons() {	// 検索結果ボタン更新
			bool jp = GIS.IsLangJp;
			// Export and Clear are enabled only when there are rows. For example, 5 rows gives "5
			// rows found."
			bool enabled = dataGridView.Rows.Count > 0;
			buttonExportCSV.Enabled = enabled;
			buttonClear.Enabled = enabled;
			labelResultCount.Text = dataGridView.Rows.Count.ToString() +
				(jp ? "件を検索しました。" : " rows found.");
		}

		// テーブル内のアイテムをクリックしたとき
		private void dataGridView_SelectionChanged(object sender, EventArgs e) {
			DataGridView grid = dataGridView;
			// Without an ObjID column the handler returns before touching the buffer.
			if (!grid.Columns.Contains("ObjID")) return;
			SelectBuffer buffer = TargetMap.SelectBuffers[m_layer.Name];
			// The buffer is emptied first, so the map shows only the current grid selection, and
			// an empty selection leaves it empty.
			buffer.Clear();

			// 選択項目がなければここまで
			if (grid.SelectedRows.Count == 0) return;
			foreach (DataGridViewRow row in grid.SelectedRows) {
				// OBJIDを取得
				GeoObjID objID = new GeoObjID(Convert.ToInt64(row.Cells["ObjID"].Value));

				// オブジェクト存在チェック
				GeoObject obj = TargetMap.GetGeoObject(objID);
				// IDs that the map cannot resolve are skipped rather than added.
				if (obj != null) {
					// 選択バッファーに登録する
					buffer.Add(new GeoObjID(objID));
				}
			}
			buffer.Visible = true;
			// The highlight starts from the first legend of the layer returned by
			// Layers.GetLayer(1); its pen is then widened by one.
			buffer.Legend.Copy(TargetMap.Layers.GetLayer(1).GetLegendByIndex(0));
			buffer.Legend.PenWidth = buffer.Legend.PenWidth + 1;
			// Each channel is darkened by 32 and clamped at zero. For example, a pen of (200, 20,
			// 100) becomes (168, 0, 68); FromArgb with three values gives full opacity.
			int r = Math.Max(buffer.Legend.PenColor.R - 32, 0);
			int g = Math.Max(buffer.Legend.PenColor.G - 32, 0);
			int b = Math.Max(buffer.Legend.PenColor.B - 32, 0);
			buffer.Legend.PenColor = Color.FromArgb(r, g, b);
			r = Math.Max(buffer.Legend.BrushColor.R - 32, 0);
			g = Math.Max(buffer.Legend.BrushColor.G - 32, 0);
			b = Math.Max(buffer.Legend.BrushColor.B - 32, 0);
			buffer.Legend.BrushColor = Color.FromArgb(r, g, b);
			// Fill transparency is set after the brush color change so it is not overwritten.
			buffer.Legend.BrushAlpha = 0.5;
			MapView.ActiveMapView.Redraw();
		}

		// Get fields list under the DB connection
		private ArrayList GetFields(OleDbConnection dbCon, string tableName) {
			// A null connection or empty table name returns null, not an empty list.
			if (dbCon == null || tableName == "") return null;

			// テーブルリストを作る
			ArrayList list = new ArrayList();
			// The restriction array is catalog, schema, table, column. In the OLE DB Columns
			// rowset, index 3 is COLUMN_NAME.
			DataTable table = dbCon.GetOleDbSchemaTable(OleDbSchemaGuid.Columns, new object[] { null, null, tableName, null });
			foreach (DataRow row in table.Rows) {
				list.Add(row[3].ToString());
			}
			table.Dispose();
			return list;
		}

		private void dataGridView_ColumnWidthChanged(
			object sender, DataGridViewColumnEventArgs e) {
			// DataGridViewを取得する
			DataGridView dgv = (DataGridView)sender;
			// 列数を取得する
			for (int i = 0; i < dgv.Columns.Count; i++) {
				// Widths are copied by column index, looping over the sender's column count.
				int newWidth = dgv.Columns[i].Width;
				dataGridView.Columns[i].Width = newWidth;
			}
		}

		/// <summary>
		/// 水田属性DBの出力ボタン
		/// </summary>
		private void buttonExportCSV_Click(object sender, EventArgs e) {
			DataGridView grid = dataGridView;
			// With no columns or no rows the click does nothing, and no dialog is shown.
			if (grid.Columns.Count <= 0 || grid.Rows.Count <= 0) return;
			ExportCsvStyleSelectForm formExpCsvStyle = new ExportCsvStyleSelectForm();
			// Preselects "selected rows only" when the user has selected rows; the dialog may
			// change it.
			formExpCsvStyle.IsExportSelectedRowsOnly = grid.SelectedRows.Count > 0;
			if (formExpCsvStyle.ShowDialog() != DialogResult.OK) {
				formExpCsvStyle.Dispose(); return;
			}

			// 保存ファイル名を決める
			bool jp = GIS.IsLangJp;
			SaveFileDialog sdlgExportFile = new SaveFileDialog();
			sdlgExportFile.Filter =
				(jp ? "csvファイル(*.csv)" : "csv file(*.csv)") + "|*.csv";
			if (sdlgExportFile.ShowDialog() != DialogResult.OK) {
				sdlgExportFile.Dispose(); return;
			}
			string expOutputFile = sdlgExportFile.FileName;
			sdlgExportFile.Dispose();
			// The check ignores case, so "DATA.CSV" is kept, while "data.txt" becomes
			// "data.txt.csv".
			if (Path.GetExtension(expOutputFile).ToLower() != ".csv")
				expOutputFile += ".csv";

			// 書き込む
			const string strSeparator = ",";
			StreamWriter writer = null;
			try {
				// Overwrites any existing file, using the encoding chosen by the localizer.
				writer = new StreamWriter(expOutputFile, false, GIS.Localizer.CurrentEncoding);
				string strHeader = "";
				// strHeader holds the header text here and is reused below as the buffer for each
				// data line.
				if (formExpCsvStyle.IsExportHeaderLine) {
					if (formExpCsvStyle.IsExportLineNumber)
						strHeader += "\"No\"";
					for (int column = 0; column < grid.Columns.Count; column++) {
						// Hidden columns such as ObjID are written only when IsExportHideFields is
						// set. The header and data loops use the same test, so the columns line
						// up.
						if (!formExpCsvStyle.IsExportHideFields && !grid.Columns[column].Visible)
							continue;
						strHeader = strHeader + (strHeader.Length > 0 ? strSeparator : "") +
							"\"" + grid.Columns[column].HeaderText + "\"";
					}
					writer.WriteLine(strHeader);
				}
				// Numbers count only the lines written. If the second of three rows is skipped,
				// the output is numbered 1 and 2.
				int iNumLine = 1;
				for (int row = 0; row < grid.Rows.Count; row++) {
					strHeader = "";
					DataGridViewRow rowItem = grid.Rows[row];
					if (!rowItem.Visible) continue;
					// 行の表示状態に関する設定
					if (formExpCsvStyle.IsExportSelectedRowsOnly && !rowItem.Selected)
						continue;
					// 行の出力処理
					if (formExpCsvStyle.IsExportLineNumber) {
						strHeader += "\"" + iNumLine + "\"";
						iNumLine++;
					}
					for (int column = 0; column < grid.Columns.Count; column++) {
						if (!formExpCsvStyle.IsExportHideFields && !grid.Columns[column].Visible)
							continue;
						// CSVの要素区切り文字を出力
						strHeader = strHeader + (strHeader.Length > 0 ? strSeparator : "") +
							"\"" + Convert.ToString(rowItem.Cells[column].Value) + "\"";
					}
					writer.WriteLine(strHeader);
				}
				writer.Flush();
				// Setting writer to null keeps the catch block from closing it a second time.
				writer.Close(); writer = null;
				// Opening the written file is optional; a missing viewer is not an export failure.
				try { Process.Start(expOutputFile); } catch { }
			}
			catch (Exception ex) {
				// A failure during writing is shown as a message; the partly written file is left
				// on disk.
				if(writer != null) writer.Close();
				MessageBox.Show(ex.Message, this.Text, MessageBoxButtons.OK, MessageBoxIcon.Error);
			}
			finally {
				// Runs on every path after the style dialog returned OK, including errors.
				formExpCsvStyle.Dispose();
			}
		}

		// 条件検索部の表示状態切替ボタン
		private void buttonCloseCondition_Click(object sender, EventArgs e) {
			// "<" means the panel is open. Collapsing stores the width and shrinks the panel to
			// the button's width (16 in the designer); ">" restores the stored width.
			if (buttonCloseCondition.Text == "<") {
				m_orgWidth = panelConditions.Width;
				panelConditions.Width = buttonCloseCondition.Width;
				buttonCloseCondition.Text = ">";
			}
			else {
				panelConditions.Width = m_orgWidth;
				buttonCloseCondition.Text = "<";
			}
		}

		// 検索結果一覧をダブルクリックしたとき、オブジェクトを地図中心に表示する
		private void dataGridView_RowHeaderMouseDoubleClick(
			object sender, DataGridViewCellMouseEventArgs e) {
			// 行が選択されたとき
			if (dataGridView.Columns.Contains("ObjID")) {
				// The row comes from the double-clicked header's index, not from the current
				// selection.
				GeoObjID objID = new GeoObjID(
					Convert.ToInt64(dataGridView.Rows[e.RowIndex].Cells["ObjID"].Value));
				GeoObject obj = TargetMap.GetGeoObject(objID);
				if (obj != null) {
					// オブジェクトの中心座標を算出し地図中心とする
					double[] bounds = obj.Bounds;
					MapView mapView = MapView.ActiveMapView;
					Point p = mapView.SystemToScreen(
						(bounds[0] + bounds[2]) / 2, (bounds[1] + bounds[3]) / 2);
					mapView.MoveView(p.X, p.Y);
				}
			}
		}

		/// <summary>
		/// 使用中のリソースをすべてクリーンアップします。
		/// </summary>
		protected override void Dispose(bool disposing) {
			// Managed components are released only when disposing explicitly, not from a
			// finalizer.
			if (disposing) {
				if (components != null) {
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
		private void InitializeComponent() {
			this.components = new System.ComponentModel.Container();
			System.Windows.Forms.DataGridViewCellStyle dataGridViewCellStyle1 = new System.Windows.Forms.DataGridViewCellStyle();
			System.ComponentModel.ComponentResourceManager resources = new System.ComponentModel.ComponentResourceManager(typeof(AttrSearchFormBase));
			this.buttonClose = new System.Windows.Forms.Button();
			this.buttonExportCSV = new System.Windows.Forms.Button();
			this.toolTip = new System.Windows.Forms.ToolTip(this.components);
			this.buttonClear = new System.Windows.Forms.Button();
			this.panel1 = new System.Windows.Forms.Panel();
			this.labelResultCount = new System.Windows.Forms.Label();
			this.panelSearch = new System.Windows.Forms.Panel();
			this.labelResultTitle = new System.Windows.Forms.Label();
			this.panelConditions = new System.Windows.Forms.Panel();
			this.buttonCloseCondition = new System.Windows.Forms.Button();
			this.panelResultJoinLegend = new System.Windows.Forms.Panel();
			this.splitter = new System.Windows.Forms.Splitter();
			this.panelResults = new System.Windows.Forms.Panel();
			this.dataGridView = new AlnoRex.Database.DataGridViewEx();
			this.panel1.SuspendLayout();
			this.panelSearch.SuspendLayout();
			this.panelConditions.SuspendLayout();
			this.panelResults.SuspendLayout();
			((System.ComponentModel.ISupportInitialize)(this.dataGridView)).BeginInit();
			this.SuspendLayout();
			// 
			// buttonClose
			// 
			this.buttonClose.Anchor = ((System.Windows.Forms.AnchorStyles)((System.Windows.Forms.AnchorStyles.Bottom | System.Windows.Forms.AnchorStyles.Right)));
			this.buttonClose.Location = new System.Drawing.Point(299, 6);
			this.buttonClose.Name = "buttonClose";
			this.buttonClose.Size = new System.Drawing.Size(75, 23);
			this.buttonClose.TabIndex = 3;
			this.buttonClose.Text = "閉じる";
			this.toolTip.SetToolTip(this.buttonClose, "ウィンドウを閉じるよ！");
			this.buttonClose.UseVisualStyleBackColor = true;
			this.buttonClose.Click += new System.EventHandler(this.buttonClose_Click);
			// 
			// buttonExportCSV
			// 
			this.buttonExportCSV.Anchor = ((System.Windows.Forms.AnchorStyles)((System.Windows.Forms.AnchorStyles.Bottom | System.Windows.Forms.AnchorStyles.Left)));
			this.buttonExportCSV.Location = new System.Drawing.Point(4, 6);
			this.buttonExportCSV.Name = "buttonExportCSV";
			this.buttonExportCSV.Size = new System.Drawing.Size(152, 23);
			this.buttonExportCSV.TabIndex = 3;
			this.buttonExportCSV.Text = "CSVファイルに出力する";
			this.toolTip.SetToolTip(this.buttonExportCSV, "選択された水田情報をCSVファイルに保存します。");
			this.buttonExportCSV.UseVisualStyleBackColor = true;
			this.buttonExportCSV.Click += new System.EventHandler(this.buttonExportCSV_Click);
			// 
			// buttonClear
			// 
			this.buttonClear.Anchor = ((System.Windows.Forms.AnchorStyles)((System.Windows.Forms.AnchorStyles.Bottom | System.Windows.Forms.AnchorStyles.Right)));
			this.buttonClear.Location = new System.Drawing.Point(218, 6);
			this.buttonClear.Name = "buttonClear";
			this.buttonClear.Size = new System.Drawing.Size(75, 23);
			this.buttonClear.TabIndex = 3;
			this.buttonClear.Text = "クリア";
			this.buttonClear.UseVisualStyleBackColor = true;
			this.buttonClear.Click += new System.EventHandler(this.buttonClear_Click);
			// 
			// panel1
			// 
			this.panel1.Controls.Add(this.buttonExportCSV);
			this.panel1.Controls.Add(this.buttonClear);
			this.panel1.Controls.Add(this.buttonClose);
			this.panel1.Dock = System.Windows.Forms.DockStyle.Bottom;
			this.panel1.Font = new System.Drawing.Font("HG丸ｺﾞｼｯｸM-PRO", 9F, System.Drawing.FontStyle.Regular, System.Drawing.GraphicsUnit.Point, ((byte)(128)));
			this.panel1.Location = new System.Drawing.Point(0, 226);
			this.panel1.Name = "panel1";
			this.panel1.Size = new System.Drawing.Size(378, 33);
			this.panel1.TabIndex = 13;
			// 
			// labelResultCount
			// 
			this.labelResultCount.Dock = System.Windows.Forms.DockStyle.Right;
			this.labelResultCount.Location = new System.Drawing.Point(179, 0);
			this.labelResultCount.Name = "labelResultCount";
			this.labelResultCount.Size = new System.Drawing.Size(199, 24);
			this.labelResultCount.TabIndex = 0;
			this.labelResultCount.Text = "0件を検索しました。";
			this.labelResultCount.TextAlign = System.Drawing.ContentAlignment.MiddleRight;
			// 
			// panelSearch
			// 
			this.panelSearch.Controls.Add(this.labelResultTitle);
			this.panelSearch.Controls.Add(this.labelResultCount);
			this.panelSearch.Dock = System.Windows.Forms.DockStyle.Top;
			this.panelSearch.Font = new System.Drawing.Font("HG丸ｺﾞｼｯｸM-PRO", 9F, System.Drawing.FontStyle.Regular, System.Drawing.GraphicsUnit.Point, ((byte)(128)));
			this.panelSearch.Location = new System.Drawing.Point(0, 0);
			this.panelSearch.Name = "panelSearch";
			this.panelSearch.Size = new System.Drawing.Size(378, 24);
			this.panelSearch.TabIndex = 12;
			// 
			// labelResultTitle
			// 
			this.labelResultTitle.AutoSize = true;
			this.labelResultTitle.Font = new System.Drawing.Font("HG丸ｺﾞｼｯｸM-PRO", 11.25F, System.Drawing.FontStyle.Bold, System.Drawing.GraphicsUnit.Point, ((byte)(128)));
			this.labelResultTitle.Location = new System.Drawing.Point(3, 3);
			this.labelResultTitle.Name = "labelResultTitle";
			this.labelResultTitle.Size = new System.Drawing.Size(71, 15);
			this.labelResultTitle.TabIndex = 0;
			this.labelResultTitle.Text = "検索結果";
			// 
			// panelConditions
			// 
			this.panelConditions.Controls.Add(this.buttonCloseCondition);
			this.panelConditions.Controls.Add(this.panelResultJoinLegend);
			this.panelConditions.Dock = System.Windows.Forms.DockStyle.Left;
			this.panelConditions.Location = new System.Drawing.Point(0, 0);
			this.panelConditions.Name = "panelConditions";
			this.panelConditions.Size = new System.Drawing.Size(320, 263);
			this.panelConditions.TabIndex = 14;
			// 
			// buttonCloseCondition
			// 
			this.buttonCloseCondition.Dock = System.Windows.Forms.DockStyle.Right;
			this.buttonCloseCondition.FlatStyle = System.Windows.Forms.FlatStyle.Popup;
			this.buttonCloseCondition.Location = new System.Drawing.Point(304, 0);
			this.buttonCloseCondition.Name = "buttonCloseCondition";
			this.buttonCloseCondition.Size = new System.Drawing.Size(16, 263);
			this.buttonCloseCondition.TabIndex = 13;
			this.buttonCloseCondition.TabStop = false;
			this.buttonCloseCondition.Text = "<";
			this.buttonCloseCondition.UseVisualStyleBackColor = true;
			this.buttonCloseCondition.Click += new System.EventHandler(this.buttonCloseCondition_Click);
			// 
			// panelResultJoinLegend
			// 
			this.panelResultJoinLegend.BackColor = System.Drawing.Color.White;
			this.panelResultJoinLegend.Location = new System.Drawing.Point(12, 24);
			this.panelResultJoinLegend.Name = "panelResultJoinLegend";
			this.panelResultJoinLegend.Size = new System.Drawing.Size(52, 52);
			this.panelResultJoinLegend.TabIndex = 12;
			this.panelResultJoinLegend.Visible = false;
			this.panelResultJoinLegend.Paint += new System.Windows.Forms.PaintEventHandler(this.panelDBSearchLegend_Paint);
			this.panelResultJoinLegend.MouseDown += new System.Windows.Forms.MouseEventHandler(this.panelDBSearchLegend_MouseDown);
			// 
			// splitter
			// 
			this.splitter.Location = new System.Drawing.Point(320, 0);
			this.splitter.Name = "splitter";
			this.splitter.Size = new System.Drawing.Size(2, 263);
			this.splitter.TabIndex = 15;
			this.splitter.TabStop = false;
			// 
			// panelResults
			// 
			this.panelResults.BorderStyle = System.Windows.Forms.BorderStyle.Fixed3D;
			this.panelResults.Controls.Add(this.dataGridView);
			this.panelResults.Controls.Add(this.panel1);
			this.panelResults.Controls.Add(this.panelSearch);
			this.panelResults.Dock = System.Windows.Forms.DockStyle.Fill;
			this.panelResults.Location = new System.Drawing.Point(322, 0);
			this.panelResults.Name = "panelResults";
			this.panelResults.Size = new System.Drawing.Size(382, 263);
			this.panelResults.TabIndex = 16;
			// 
			// dataGridView
			// 
			this.dataGridView.AllowUserToAddRows = false;
			this.dataGridView.AllowUserToDeleteRows = false;
			this.dataGridView.AllowUserToOrderColumns = true;
			this.dataGridView.AllowUserToResizeRows = false;
			dataGridViewCellStyle1.BackColor = System.Drawing.Color.FromArgb(((int)(((byte)(192)))), ((int)(((byte)(192)))), ((int)(((byte)(255)))));
			this.dataGridView.AlternatingRowsDefaultCellStyle = dataGridViewCellStyle1;
			this.dataGridView.BorderStyle = System.Windows.Forms.BorderStyle.Fixed3D;
			this.dataGridView.ColumnHeadersHeightSizeMode = System.Windows.Forms.DataGridViewColumnHeadersHeightSizeMode.AutoSize;
			this.dataGridView.Dock = System.Windows.Forms.DockStyle.Fill;
			this.dataGridView.Location = new System.Drawing.Point(0, 24);
			this.dataGridView.Name = "dataGridView";
			this.dataGridView.ReadOnly = true;
			this.dataGridView.RowHeadersWidthSizeMode = System.Windows.Forms.DataGridViewRowHeadersWidthSizeMode.DisableResizing;
			this.dataGridView.RowTemplate.Height = 21;
			this.dataGridView.Size = new System.Drawing.Size(378, 202);
			this.dataGridView.TabIndex = 7;
			this.dataGridView.RowHeaderMouseDoubleClick += new System.Windows.Forms.DataGridViewCellMouseEventHandler(this.dataGridView_RowHeaderMouseDoubleClick);
			this.dataGridView.ColumnWidthChanged += new System.Windows.Forms.DataGridViewColumnEventHandler(this.dataGridView_ColumnWidthChanged);
			this.dataGridView.SelectionChanged += new System.EventHandler(this.dataGridView_SelectionChanged);
			// 
			// AttrSearchFormBase
			// 
			this.AutoScaleDimensions = new System.Drawing.SizeF(6F, 12F);
			this.AutoScaleMode = System.Windows.Forms.AutoScaleMode.Font;
			this.ClientSize = new System.Drawing.Size(704, 263);
			this.Controls.Add(this.panelResults);
			this.Controls.Add(this.splitter);
			this.Controls.Add(this.panelConditions);
			this.Icon = ((System.Drawing.Icon)(resources.GetObject("$this.Icon")));
			this.Name = "AttrSearchFormBase";
			this.ShowInTaskbar = false;
			this.Text = "属性検索";
			this.Load += new System.EventHandler(this.Form_Load);
			this.FormClosed += new System.Windows.Forms.FormClosedEventHandler(this.Form_Closed);
			this.panel1.ResumeLayout(false);
			this.panelSearch.ResumeLayout(false);
			this.panelSearch.PerformLayout();
			this.panelConditions.ResumeLayout(false);
			this.panelResults.ResumeLayout(false);
			((System.ComponentModel.ISupportInitialize)(this.dataGridView)).EndInit();
			this.ResumeLayout(false);

		}
		#endregion
	}
}
