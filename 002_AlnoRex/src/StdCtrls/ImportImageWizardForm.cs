/*
 * Walks the user through choosing how an image file is georeferenced before it is imported, and
 * exposes the answer through the public properties once the dialog closes with OK. The constructor
 * stores the image path, Form_Load builds four child controls, and each Show… method hides every
 * other panel so only one step is visible at a time. A scenario button records m_importStyle and
 * then either closes at once (the .gic/.gi4 cache path, the numeric-map CSV path, import-anyway)
 * or moves on to coordinate-system, zone and corner-entry steps, whose events close the form. The
 * import-anyway path and every path that ends in coordinate, zone or corner selection removes the
 * image's .gic/.gi4 files before closing; the cache-file and CSV paths keep them.
 */
using System;
using System.IO;
using System.Linq;
using System.Text;
using System.Windows.Forms;
using AlnoRex.Coordinate;

namespace AlnoRex.StdCtrls
{
	/// <summary>
	/// 画像の取り込み方のウィザード
	/// </summary>
	public partial class ImportImageWizardForm : Form
    {
        /// <summary>
        /// Image path chosen by the caller; every sidecar name (.tfw/.jgw/.pgw, .gic/.gi4, CSV
        /// lookup) is derived from it.
        /// </summary>
        private string m_imageFile = "";

		/// <summary>
		/// Only a default; every scenario button overwrites it, so the value is meaningful to
		/// callers only after DialogResult.OK.
		/// </summary>
		private ImageImportStyles m_importStyle = ImageImportStyles.UseGIC;
		/// <summary>
		/// Eight values holding four corners as pairs; buttonOK_Click replaces the whole array with
		/// the one the corner control returns.
		/// </summary>
		private double[] m_points = new double[8];

		/// <summary>
		/// These four child controls stay null until Form_Load, so no Show… method may run before
		/// the form loads.
		/// </summary>
		private SpecifyCornerCtrl m_specifyCornerCtrl = null;
		private CoordSelectCtrl m_coordSelectCtrl = null;
		private Zone19SelectCtrl m_zone19SelectCtrl = null;
		private ZoneUtmSelectCtrl m_zoneUtmSelectCtrl = null;

		/// <summary>
		/// コンストラクタ
		/// </summary>
		public ImportImageWizardForm(string imageFile)
        {
            // Must run first, because the English texts below overwrite controls that
            // InitializeComponent creates.
            InitializeComponent();
            m_imageFile = imageFile;
            //英語モード
            if (!GIS.IsLangJp) {
                this.Text = "Import image data";
                this.label1.Text = "Select how to import image data.";
                this.buttonSelectScenarioGIC.Text = "Import using Gyoroview location information file";
                this.buttonSelectScenarioGeoTiff.Text = "Import obtaining location info from Geo Tiff file";
                this.buttonSelectScenarioNumericMap.Text = "Import digital map image provided by Japan Geographical Survey Institute";
                this.buttonSelectScenarioSpecifyCorners.Text = "Import by specifying four corners' coordinates";
                this.buttonSelectScenarioAnyDo.Text = "Import anyway";
                this.buttonCancel.Text = "Cancel";
            }
		}

		/// <summary>
		/// ロード
		/// </summary>
		private void Form_Load(object sender, EventArgs e)
		{
			// Each control is docked to the top and moved to z-order index 0; since the Show…
			// methods keep only one of them visible, whichever step is shown sits at the top of
			// the form.
			m_specifyCornerCtrl = new SpecifyCornerCtrl();
			m_specifyCornerCtrl.Dock = DockStyle.Top;
			Controls.Add(m_specifyCornerCtrl);
			Controls.SetChildIndex(m_specifyCornerCtrl, 0);

			m_coordSelectCtrl = new CoordSelectCtrl();
			// These three events are what advance the wizard past the coordinate and zone steps.
			m_coordSelectCtrl.CoordSelected += CoordSelected;
			m_coordSelectCtrl.Dock = DockStyle.Top;
			Controls.Add(m_coordSelectCtrl);
			Controls.SetChildIndex(m_coordSelectCtrl, 0);

			m_zone19SelectCtrl = new Zone19SelectCtrl();
			m_zone19SelectCtrl.ZoneSelected += Zone19Selected;
			m_zone19SelectCtrl.Dock = DockStyle.Top;
			Controls.Add(m_zone19SelectCtrl);
			Controls.SetChildIndex(m_zone19SelectCtrl, 0);

			m_zoneUtmSelectCtrl = new ZoneUtmSelectCtrl();
			m_zoneUtmSelectCtrl.ZoneSelected += ZoneUtmSelected;
			m_zoneUtmSelectCtrl.Dock = DockStyle.Top;
			Controls.Add(m_zoneUtmSelectCtrl);
			Controls.SetChildIndex(m_zoneUtmSelectCtrl, 0);

			// Runs last, because it sets the Visible flags of the four controls created above.
			ShowSelectScenarioPanel();
		}

		/// <summary>
		/// 画像の取り込みスタイル列挙体
		/// </summary>
		public enum ImageImportStyles
		{
			/// <summary>
			/// Explicit numbers start at 1; UseGIC doubles as the field's initial value.
			/// </summary>
			UseGIC = 1,
			UseGeoTiffInfo = 2,
			UseSpecifiedPoints = 3,
            UseNumMapInfo = 4,
            UseNoInfo = 5
		};

		/// <summary>
		/// 取り込みスタイルを取得する
		/// </summary>
		public ImageImportStyles SelectedImportStyle { get { return m_importStyle; } }

		/// <summary>
		/// 座標系を取得する
		/// </summary>
		public GeoCoord SelectedCoord { get { return m_selectedCoord; } }
		/// <summary>
		/// Starts as WGS84 in degrees; the cache, CSV and coordinate-selection paths replace it,
		/// and the zone events change its Zone.
		/// </summary>
		private GeoCoord m_selectedCoord = new GeoCoord(GeoCoordTypes.WGS84, Units.Degree);

		/// <summary>
		/// 座標を取得する
		/// </summary>
		public double[] SpecifiedPoints { get { double[] points = new double[8]; for (int i = 0; i < m_points.Length; i++) points[i] = m_points[i]; return points; } }

		/// <summary>
		/// 数値地図で、画像のクリップ位置情報を取得する。
		/// </summary>
		public System.Drawing.Rectangle NumImageClipBounds { get { return m_numImageClipBounds; } }
		/// <summary>
		/// Stays zero-sized unless the numeric-map CSV header contains the pixel-corner column.
		/// </summary>
		private System.Drawing.Rectangle m_numImageClipBounds = new System.Drawing.Rectangle(0, 0, 0, 0);

		#region シナリオ選択パネル
		/// <summary>
		/// シナリオ選択パネル
		/// </summary>
		private void ShowSelectScenarioPanel()
		{
			panelSelectScenario.Dock = DockStyle.Top;
			panelSelectScenario.Visible = true;
			m_specifyCornerCtrl.Visible = false;
			m_coordSelectCtrl.Visible = false;
			m_zone19SelectCtrl.Visible = false;
			m_zoneUtmSelectCtrl.Visible = false;
			buttonOK.Visible = false;

			// The extension is lowercased, so ".TIF" matches; ".tiff" or ".jpeg" match no branch
			// and leave the georeference button disabled.
			string ext = System.IO.Path.GetExtension(m_imageFile).ToLower();
			bool readable = false;
			if (ext == ".tif") {
				// A world file next to the image is enough, e.g. C:\maps\a.tif looks for
				// C:\maps\a.tfw.
				string tfwFileName = System.IO.Path.GetDirectoryName(m_imageFile) + "\\" + System.IO.Path.GetFileNameWithoutExtension(m_imageFile) + ".tfw";
				if (File.Exists(tfwFileName))
					readable = true;
				else {
					// Without a world file the GeoTIFF tags are probed; projCode and mapArea are
					// thrown away and only the returned flag is used.
					short projCode = 0;
					double[] mapArea = new double[8];
					// The path is handed over as bytes in the localizer's current encoding.
					byte[] bytes = GIS.Localizer.CurrentEncoding.GetBytes(m_imageFile);
					readable = GeoBigImageEx.GetGeoTiffFrame(bytes, ref projCode, mapArea);
				}
			}
			else if (ext == ".jpg") {
				string tfwFileName = System.IO.Path.GetDirectoryName(m_imageFile) + "\\" + System.IO.Path.GetFileNameWithoutExtension(m_imageFile) + ".jgw";
				if (File.Exists(tfwFileName))
					readable = true;
			}
			else if (ext == ".png") {
				string tfwFileName = System.IO.Path.GetDirectoryName(m_imageFile) + "\\" + System.IO.Path.GetFileNameWithoutExtension(m_imageFile) + ".pgw";
				if (File.Exists(tfwFileName))
					readable = true;
			}

			buttonSelectScenarioGeoTiff.Enabled = readable;
			// Enabled when "image.ext.gic" or "image.ext.gi4" exists, e.g. a.tif.gic; the designer
			// hides this button and this method does not make it visible.
			buttonSelectScenarioGIC.Enabled = (File.Exists(m_imageFile + ".gic") || File.Exists(m_imageFile + ".gi4"));
		}

		/// <summary>
		/// ギョロビュー
		/// </summary>
		private void buttonSelectScenarioGIC_Click(object sender, EventArgs e)
		{
			// Takes the coordinate system and all eight corner values from the existing cache file
			// and closes without deleting it.
			GeoBigImageEx info = new GeoBigImageEx(m_imageFile);
			m_selectedCoord = info.MapCoord;
			for (int i = 0; i < 8; i++)
				m_points[i] = info.MapArea[i];
			m_importStyle = ImageImportStyles.UseGIC;
			DialogResult = DialogResult.OK;
			Close();
		}

		/// <summary>
		/// GeoTiff
		/// </summary>
		private void buttonSelectScenarioGeoTiff_Click(object sender, EventArgs e)
		{
			// Records the style only; the coordinate and zone events later close with OK because
			// this style is not UseSpecifiedPoints.
			m_importStyle = ImageImportStyles.UseGeoTiffInfo;
			ShowSelectCoordPanel();
		}

		/// <summary>
		/// 数値地図画像
		/// </summary>
		private void buttonSelectScenarioNumericMap_Click(object sender, EventArgs e)
		{
			// The CSV is first looked for in the parent of the image's folder; parentDir is null
			// when the image sits at a drive root, and then the image folder is used.
			string initialDir = System.IO.Path.GetDirectoryName(m_imageFile);
			string parentDir = System.IO.Path.GetDirectoryName(initialDir);

			string[] csvFiles = parentDir != null ? Directory.GetFiles(parentDir, "*.csv") : null;
			string initialFile = "";
			if (csvFiles != null && csvFiles.Length > 0) {
				initialDir = parentDir;
				initialFile = csvFiles[0];
			}

			OpenFileDialog dlg = new OpenFileDialog();
			dlg.InitialDirectory = initialDir;
            dlg.Filter = GIS.IsLangJp ? "csvファイル(*.csv)|*.csv": "csv files(*.csv)|*.csv";
			dlg.FileName = initialFile;
			// Dismissing the file dialog cancels the whole wizard, not just this step.
			if (dlg.ShowDialog() != DialogResult.OK) {
				dlg.Dispose();
				DialogResult = DialogResult.Cancel;
				Close();
				return;
			}

			System.IO.StreamReader sr = null;
			try {
                sr = new System.IO.StreamReader(dlg.FileName, GIS.Localizer.CurrentEncoding);
				// The first line is the header; an empty file makes ReadLine return null, which
				// the catch below turns into Cancel.
				string topLine = sr.ReadLine().Trim();
				string[] topArray = topLine.Split(',');
				string[] array = null;
				// The first data row whose first field occurs anywhere in the image's base name
				// wins, e.g. a row starting "5339" matches "5339-35.tif"; an empty first field
				// matches any name.
				while (sr.Peek() >= 0) {
					string aLine = sr.ReadLine().Trim();
					string[] anArray = aLine.Split(',');
					string target = System.IO.Path.GetFileNameWithoutExtension(m_imageFile);
					if (target.Contains(anArray[0])) {
						array = anArray;
						break;
					}
				}
				sr.Close();
				// No matching row means the image is not listed, so the wizard is cancelled.
				if (array == null) {
					dlg.Dispose();
					DialogResult = DialogResult.Cancel;
					Close();
					return;
				}

				// The header decides the format: separate degree/minute/second columns give style
				// 1, packed DMS strings give style 2; idx is the first coordinate column.
				int style = 0;
				int idx = -1;
				for (int i = 0; i < topArray.Length; i++) {
					if (topArray[i] == "図郭四隅経緯度左上緯度") {
						style = 1;
						idx = i;
						break;
					}
					else if (topArray[i] == "左上緯度（世界測地系）") {
						style = 2;
						idx = i;
						break;
					}
				}
				if (idx < 0) {
					dlg.Dispose();
					DialogResult = DialogResult.Cancel;
					Close();
					return;
				}

				// Each value is converted to seconds as 3600·deg + 60·min + sec, e.g. 35, 40, 30
				// gives 126000 + 2400 + 30 = 128430. The first value of each pair goes to the odd
				// slot, and the corner groups fill slots 1/0, 7/6, 5/4, 3/2 in that order.
				if (style == 1) {
					//sec表記
					m_points[1] = 3600.0 * Convert.ToDouble(array[idx + 0]) + 60.0 * Convert.ToDouble(array[idx + 1]) + Convert.ToDouble(array[idx + 2]);
					m_points[0] = 3600.0 * Convert.ToDouble(array[idx + 3]) + 60.0 * Convert.ToDouble(array[idx + 4]) + Convert.ToDouble(array[idx + 5]);
					m_points[7] = 3600.0 * Convert.ToDouble(array[idx + 6]) + 60.0 * Convert.ToDouble(array[idx + 7]) + Convert.ToDouble(array[idx + 8]);
					m_points[6] = 3600.0 * Convert.ToDouble(array[idx + 9]) + 60.0 * Convert.ToDouble(array[idx + 10]) + Convert.ToDouble(array[idx + 11]);
					m_points[5] = 3600.0 * Convert.ToDouble(array[idx + 12]) + 60.0 * Convert.ToDouble(array[idx + 13]) + Convert.ToDouble(array[idx + 14]);
					m_points[4] = 3600.0 * Convert.ToDouble(array[idx + 15]) + 60.0 * Convert.ToDouble(array[idx + 16]) + Convert.ToDouble(array[idx + 17]);
					m_points[3] = 3600.0 * Convert.ToDouble(array[idx + 18]) + 60.0 * Convert.ToDouble(array[idx + 19]) + Convert.ToDouble(array[idx + 20]);
					m_points[2] = 3600.0 * Convert.ToDouble(array[idx + 21]) + 60.0 * Convert.ToDouble(array[idx + 22]) + Convert.ToDouble(array[idx + 23]);
				}
				else if (style == 2) {
					//dms表記
					string dms;
					//0番目はLT、1番目はLB、2番目はRB、3番目はRTなので、注意
					dms = array[idx + 0]; m_points[1] = 3600.0 * Convert.ToDouble(dms.Substring(0, 2)) + 60.0 * Convert.ToDouble(dms.Substring(2, 2)) + Convert.ToDouble(dms.Substring(4));
					// Latitude strings use two degree digits and longitude strings three, e.g.
					// "1394530.5" gives 139·3600 + 45·60 + 30.5 = 503130.5. Only offsets
					// 0,1,4,5,8,9,12,13 are read; corners fill slots 1/0, 3/2, 5/4, 7/6 in order.
					dms = array[idx + 1]; m_points[0] = 3600.0 * Convert.ToDouble(dms.Substring(0, 3)) + 60.0 * Convert.ToDouble(dms.Substring(3, 2)) + Convert.ToDouble(dms.Substring(5));
					dms = array[idx + 4]; m_points[3] = 3600.0 * Convert.ToDouble(dms.Substring(0, 2)) + 60.0 * Convert.ToDouble(dms.Substring(2, 2)) + Convert.ToDouble(dms.Substring(4));
					dms = array[idx + 5]; m_points[2] = 3600.0 * Convert.ToDouble(dms.Substring(0, 3)) + 60.0 * Convert.ToDouble(dms.Substring(3, 2)) + Convert.ToDouble(dms.Substring(5));
					dms = array[idx + 8]; m_points[5] = 3600.0 * Convert.ToDouble(dms.Substring(0, 2)) + 60.0 * Convert.ToDouble(dms.Substring(2, 2)) + Convert.ToDouble(dms.Substring(4));
					dms = array[idx + 9]; m_points[4] = 3600.0 * Convert.ToDouble(dms.Substring(0, 3)) + 60.0 * Convert.ToDouble(dms.Substring(3, 2)) + Convert.ToDouble(dms.Substring(5));
					dms = array[idx + 12]; m_points[7] = 3600.0 * Convert.ToDouble(dms.Substring(0, 2)) + 60.0 * Convert.ToDouble(dms.Substring(2, 2)) + Convert.ToDouble(dms.Substring(4));
					dms = array[idx + 13]; m_points[6] = 3600.0 * Convert.ToDouble(dms.Substring(0, 3)) + 60.0 * Convert.ToDouble(dms.Substring(3, 2)) + Convert.ToDouble(dms.Substring(5));
				}

				//画像の表示位置を取得
				m_numImageClipBounds = new System.Drawing.Rectangle(0, 0, 0, 0);
				// Offsets i+0..i+7 are four (x,y) pixel corners. The rectangle is shrunk to the
				// inner edges: corners (10,12),(11,500),(600,498),(602,11) give X=max(10,11)=11,
				// Y=max(12,11)=12, width=min(600,602)-11=589, height=min(500,498)-12=486.
				for (int i = 0; i < topArray.Length; i++) {
					if (topArray[i] == "図郭四隅ﾌｧｲﾙ座標左上P") {
						int x0 = Math.Max(Convert.ToInt32(array[i + 0]), Convert.ToInt32(array[i + 2]));
						int x1 = Math.Min(Convert.ToInt32(array[i + 4]), Convert.ToInt32(array[i + 6]));
						int y0 = Math.Max(Convert.ToInt32(array[i + 1]), Convert.ToInt32(array[i + 7]));
						int y1 = Math.Min(Convert.ToInt32(array[i + 3]), Convert.ToInt32(array[i + 5]));
						m_numImageClipBounds.X = x0;
						m_numImageClipBounds.Y = y0;
						m_numImageClipBounds.Width = x1 - x0;
						m_numImageClipBounds.Height = y1 - y0;
						break;
					}
				}

				m_importStyle = ImageImportStyles.UseNumMapInfo;
				// The unit is set to seconds because every corner value above was converted to
				// seconds.
				m_selectedCoord = GeoCoords.WorldJGD2000;
				m_selectedCoord.Unit = Units.Second;

				dlg.Dispose();
				DialogResult = DialogResult.OK;
				Close();
			}
			catch (System.Exception e2) {
				MessageBox.Show(e2.ToString());
				if (sr != null)
					sr.Close();
				dlg.Dispose();
				DialogResult = DialogResult.Cancel;
				Close();
			}
		}

		/// <summary>
		/// 四隅座標
		/// </summary>
		private void buttonSelectScenarioSpecifyCorners_Click(object sender, EventArgs e)
		{
			// Corner entry first needs a coordinate system, because IsLatLon depends on which one
			// is picked.
			m_importStyle = ImageImportStyles.UseSpecifiedPoints;
			ShowSelectCoordPanel();
		}

		/// <summary>
		/// とにかく取り込む
		/// </summary>
		private void buttonSelectScenarioAnyDo_Click(object sender, EventArgs e)
		{
			// No georeference is kept, so any cache files for this image are removed before
			// closing.
			m_importStyle = ImageImportStyles.UseNoInfo;
			DeleteGicFile(m_imageFile);
			DialogResult = DialogResult.OK;
			Close();
		}
		#endregion シナリオ選択パネル

		#region 四隅座標パネル
		/// <summary>
		/// 四隅座標パネル
		/// </summary>
		private void ShowSpecifyCornersPanel()
		{
			// This is the only step where the OK button is shown and enabled; the designer creates
			// it disabled.
			m_specifyCornerCtrl.Visible = true;
			panelSelectScenario.Visible = false;
			m_coordSelectCtrl.Visible = false;
			m_zone19SelectCtrl.Visible = false;
			m_zoneUtmSelectCtrl.Visible = false;
			buttonOK.Visible = true;
			buttonOK.Enabled = true;
		}

		/// <summary>
		/// OK
		/// </summary>
		private void buttonOK_Click(object sender, EventArgs e)
		{
			// A null result keeps the dialog open so the user can correct the input; only a
			// non-null array closes with OK.
			m_points = m_specifyCornerCtrl.GetPoints();
			if (m_points != null) {
				m_importStyle = ImageImportStyles.UseSpecifiedPoints;
				DeleteGicFile(m_imageFile);
				DialogResult = DialogResult.OK;
				Close();
			}
		}
		#endregion 四隅座標パネル

		#region 座標系選択パネル

		/// <summary>
		/// 座標系選択パネル
		/// </summary>
		private void ShowSelectCoordPanel()
		{
			m_coordSelectCtrl.Visible = true;
			panelSelectScenario.Visible = false;
			m_specifyCornerCtrl.Visible = false;
			m_zone19SelectCtrl.Visible = false;
			m_zoneUtmSelectCtrl.Visible = false;
			buttonOK.Visible = false;
		}

		/// <summary>
		/// 座標変換タイプ選択イベント
		/// </summary>
		private void CoordSelected(object sender, EventArgs e)
		{
			// UTM goes to the UTM zone step, axis-swapped systems go to the plane-zone step, and
			// any other system is taken as geographic.
			m_selectedCoord = m_coordSelectCtrl.SelectedCoord;

			//UTMのとき
			if (m_selectedCoord.Coord == GeoCoordTypes.UTM) {
				ShowSelectCoordUtmPanel();
			}
			//経度緯度の順番を交替する座標系のとき
			else if (m_selectedCoord.IsAxisSwap) {
				ShowSelectCoord19Panel();
			}
			//その他
			else {
				if (m_importStyle == ImageImportStyles.UseSpecifiedPoints) {
					// Geographic systems take latitude/longitude input; both zone paths set this
					// to false instead.
					m_specifyCornerCtrl.IsLatLon = true;
					ShowSpecifyCornersPanel();
				}
				else {
					DeleteGicFile(m_imageFile);
					DialogResult = DialogResult.OK;
					Close();
				}
			}
		}
		#endregion 座標系選択パネル

		#region 平面直角座標系（平成１９年国土交通省告示第９号）選択パネル

		/// <summary>
		/// 平成１９年告示第９号選択パネル
		/// </summary>
		private void ShowSelectCoord19Panel()
		{
			m_zone19SelectCtrl.Visible = true;
			panelSelectScenario.Visible = false;
			m_specifyCornerCtrl.Visible = false;
			m_coordSelectCtrl.Visible = false;
			m_zoneUtmSelectCtrl.Visible = false;
			buttonOK.Visible = false;
		}

		/// <summary>
		/// ゾーン選択イベント
		/// </summary>
		private void Zone19Selected(object sender, EventArgs e)
		{
			// Only the zone is changed, on the system that CoordSelected already stored.
			m_selectedCoord.Zone = m_zone19SelectCtrl.SelectedZone;

			if (m_importStyle == ImageImportStyles.UseSpecifiedPoints) {
				m_specifyCornerCtrl.IsLatLon = false;
				ShowSpecifyCornersPanel();
			}
			else {
				DeleteGicFile(m_imageFile);
				DialogResult = DialogResult.OK;
				Close();
			}
		}
		#endregion 平面直角座標系（平成１９年国土交通省告示第９号）選択パネル

		#region UTM選択パネル

		/// <summary>
		/// UTM選択パネル
		/// </summary>
		private void ShowSelectCoordUtmPanel()
		{
			m_zone19SelectCtrl.Visible = false;
			panelSelectScenario.Visible = false;
			m_specifyCornerCtrl.Visible = false;
			m_coordSelectCtrl.Visible = false;
			m_zoneUtmSelectCtrl.Visible = true;
			buttonOK.Visible = false;
		}

		/// <summary>
		/// ゾーン選択イベント
		/// </summary>
		private void ZoneUtmSelected(object sender, EventArgs e)
		{
			// Same ending as Zone19Selected, with the zone taken from the UTM control.
			m_selectedCoord.Zone = m_zoneUtmSelectCtrl.SelectedZone;

			if (m_importStyle == ImageImportStyles.UseSpecifiedPoints) {
				m_specifyCornerCtrl.IsLatLon = false;
				ShowSpecifyCornersPanel();
			}
			else {
				DeleteGicFile(m_imageFile);
				DialogResult = DialogResult.OK;
				Close();
			}
		}
		#endregion UTM選択パネル

		#region onemap

		/// <summary>
		/// ギョロビューでないときに、ギョロビューを削除する
		/// </summary>
		/// <param name="imageFile"></param>
		private void DeleteGicFile(string imageFile)
		{
			// For C:\m\a.tif: dir is C:\m, buf is "a", own is "a.tif."; abc.tif.gic matches the
			// wildcard but is kept, since it starts with neither "a.tif." nor "aLV" (compared
			// case-insensitively).
			string dir = System.IO.Path.GetDirectoryName(imageFile);
			string buf = System.IO.Path.GetFileNameWithoutExtension(imageFile);
			string own = System.IO.Path.GetFileName(imageFile) + ".";
			// The wildcard finds every .gic/.gi4 file whose name starts with the image's base
			// name. Only this image's own cache ("name.tif.gic") and its level caches
			// ("nameLV1.jpg.gic") are removed; files of other images sharing the prefix are kept.
			string[] array1 = System.IO.Directory.GetFiles(dir, buf + "*.gic");
			foreach (string str1 in array1)
				if (System.IO.Path.GetFileName(str1).StartsWith(own, StringComparison.OrdinalIgnoreCase) || System.IO.Path.GetFileName(str1).StartsWith(buf + "LV", StringComparison.OrdinalIgnoreCase))
					System.IO.File.Delete(str1);
			// Same filtering for the .gi4 variant, so both cache formats go away together.
			string[] array2 = System.IO.Directory.GetFiles(dir, buf + "*.gi4");
			foreach (string str2 in array2)
				if (System.IO.Path.GetFileName(str2).StartsWith(own, StringComparison.OrdinalIgnoreCase) || System.IO.Path.GetFileName(str2).StartsWith(buf + "LV", StringComparison.OrdinalIgnoreCase))
					System.IO.File.Delete(str2);
		}

		#endregion onemap
	}
}
