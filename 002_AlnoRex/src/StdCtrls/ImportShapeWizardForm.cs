/*
 * Wizard dialog that decides how a Shape file is imported and in which source coordinate system.
 * Its steps share one form and are switched by visibility. The scenario panel either finishes at
 * once or leads to coordinate selection, which for UTM or axis-swapped systems goes on to a zone
 * step. Each finishing path sets m_importStyle and m_selectedCoord, sets DialogResult to OK and
 * closes, so callers read SelectedImportStyle and SelectedSrcCoord after an OK result.
 */
using System;
using System.Windows.Forms;
using AlnoRex.Coordinate;

namespace AlnoRex.StdCtrls
{
	public partial class ImportShapeWizardForm : Form
	{
		/// <summary>
		/// Shape取り込み方法
		/// </summary>
		public enum ShapeImportStyles
		{
			UseGSC = 1,
			UseSpecifiedCoord = 2,
			LoadAsGpsTargetPlace = 3,
			LoadAsGpsTrackLog = 4,
			LoadAsPlaceInformation = 5,
		}

		public ImportShapeWizardForm(string shapeFile)
		{
			InitializeComponent();
			m_shapeFile = shapeFile;
			if (! GIS.IsLangJp) {
				Text = "Import Shape file";
				label1.Text = "Please select how to import Shape file.";
				buttonSelectScenarioGSC.Text = "Import using Gyoroview location information file";
				buttonSelectScenarioSpecifyCoord.Text = "Import by designating coordination system";
				buttonLoadAsGpsTrackLog.Text = "Import as GPS track logs";
				buttonLoadAsCommentFile.Text = "Import as location information file";
				buttonLoadAsGpsTargetPlace.Text = "Import as destination file";
				buttonCancel.Text = "Cancel";
			}
		}

		/// <summary>
		/// The three selection controls are created here rather than in the constructor, so
		/// ShowSelectScenarioPanel, which hides them, must run only after this. Each control is
		/// docked at the top and moved to child index 0, the front of the z-order.
		/// </summary>
		private void Form_Load(object sender, EventArgs e)
		{
			m_coordSelectCtrl = new CoordSelectCtrl();
			m_coordSelectCtrl.CoordSelected += new EventHandler(CoordSelected);
			m_coordSelectCtrl.Dock = DockStyle.Top;
			Controls.Add(m_coordSelectCtrl);
			Controls.SetChildIndex(m_coordSelectCtrl, 0);

			m_zone19SelectCtrl = new Zone19SelectCtrl();
			m_zone19SelectCtrl.ZoneSelected += new EventHandler(Zone19Selected);
			m_zone19SelectCtrl.Dock = DockStyle.Top;
			Controls.Add(m_zone19SelectCtrl);
			Controls.SetChildIndex(m_zone19SelectCtrl, 0);

			m_zoneUtmSelectCtrl = new ZoneUtmSelectCtrl();
			m_zoneUtmSelectCtrl.ZoneSelected += new EventHandler(ZoneUtmSelected);
			m_zoneUtmSelectCtrl.Dock = DockStyle.Top;
			Controls.Add(m_zoneUtmSelectCtrl);
			Controls.SetChildIndex(m_zoneUtmSelectCtrl, 0);

			ShowSelectScenarioPanel();
			Focus();
		}

		public ShapeImportStyles SelectedImportStyle
		{
			get { return m_importStyle; }
		}

		public GeoCoord SelectedSrcCoord
		{
			get { return m_selectedCoord; }
		}

		private void ShowSelectScenarioPanel()
		{
			panelSelectScenario.Dock = DockStyle.Top;
			panelSelectScenario.Visible = true;
			m_coordSelectCtrl.Visible = false;
			m_zone19SelectCtrl.Visible = false;
			m_zoneUtmSelectCtrl.Visible = false;
			// Enabled only when GmiFile.IsExistGmiFile finds a file for this shape, since the
			// click handler below constructs a GmiFile from it.
			buttonSelectScenarioGSC.Enabled = GmiFile.IsExistGmiFile(m_shapeFile);
			buttonSelectScenarioSpecifyCoord.Enabled = true;
		}

		private void buttonSelectScenarioGSC_Click(object sender, System.EventArgs e)
		{
			GmiFile gmiFile = new GmiFile(m_shapeFile);
			m_selectedCoord = gmiFile.MapCoord;
			m_importStyle = ShapeImportStyles.UseGSC;
			DialogResult = DialogResult.OK;
			Close();
		}

		private void buttonSelectScenarioSpecifyCoord_Click(object sender, System.EventArgs e)
		{
			// The style is set before the coordinate steps run; the coordinate itself is filled in
			// later by CoordSelected.
			m_importStyle = ShapeImportStyles.UseSpecifiedCoord;
			ShowSelectCoordPanel();
		}

		/// <summary>
		/// GSCファイルが存在する場合はこれを削除する
		/// </summary>
		private void DeleteGscFile(string shapeFile)
		{
			// Both files sit in a tree subfolder beside the shape file: for dir\roads.shp they are
			// dir\tree\roads.tre and dir\tree\roads.trx. Each one is deleted only if it exists.
			string gscFile = System.IO.Path.GetDirectoryName(shapeFile) + @"\tree\" +
							System.IO.Path.GetFileNameWithoutExtension(shapeFile) + ".tre";
			if (System.IO.File.Exists(gscFile))
				System.IO.File.Delete(gscFile);

			string gsxFile = System.IO.Path.GetDirectoryName(shapeFile) + @"\tree\" +
							System.IO.Path.GetFileNameWithoutExtension(shapeFile) + ".trx";
			if (System.IO.File.Exists(gsxFile))
				System.IO.File.Delete(gsxFile);
			
		}

		private void ShowSelectCoordPanel()
		{
			m_coordSelectCtrl.Visible = true;
			panelSelectScenario.Visible = false;
			m_zone19SelectCtrl.Visible = false;
			m_zoneUtmSelectCtrl.Visible = false;
		}

		private void CoordSelected(object sender, EventArgs e)
		{
			m_selectedCoord = m_coordSelectCtrl.SelectedCoord;
			// UTM and axis-swapped systems need a zone, so they go on to a further step. Any other
			// system finishes here, after the tree files are removed.
			if (m_selectedCoord.Coord == GeoCoordTypes.UTM) {
				ShowSelectCoordUtmPanel();
			}
			else if (m_selectedCoord.IsAxisSwap) {
				ShowSelectCoord19Panel();
			}
			else {
				DeleteGscFile(m_shapeFile);
				DialogResult = DialogResult.OK;
				Close();
			}
		}

		private void ShowSelectCoord19Panel()
		{
			m_zone19SelectCtrl.Visible = true;
			panelSelectScenario.Visible = false;
			m_coordSelectCtrl.Visible = false;
			m_zoneUtmSelectCtrl.Visible = false;
		}

		private void Zone19Selected(object sender, EventArgs e)
		{
			// Only the zone is added to the coordinate already taken from m_coordSelectCtrl; the
			// tree files are then removed and the dialog closes with OK.
			m_selectedCoord.Zone = m_zone19SelectCtrl.SelectedZone;
			DeleteGscFile(m_shapeFile);
			DialogResult = DialogResult.OK;
			Close();
		}

		private void ShowSelectCoordUtmPanel()
		{
			m_zone19SelectCtrl.Visible = false;
			panelSelectScenario.Visible = false;
			m_coordSelectCtrl.Visible = false;
			m_zoneUtmSelectCtrl.Visible = true;
		}

		private void ZoneUtmSelected(object sender, EventArgs e)
		{
			m_selectedCoord.Zone = m_zoneUtmSelectCtrl.SelectedZone;
			DeleteGscFile(m_shapeFile);
			DialogResult = DialogResult.OK;
			Close();
		}

		private string m_shapeFile = "";
		/// <summary>
		/// These defaults stand until a step changes them. A cancelled dialog can leave them partly
		/// set, because the specify-coordinate button sets the style before any coordinate is
		/// chosen.
		/// </summary>
		private ShapeImportStyles m_importStyle = ShapeImportStyles.UseGSC;
		private double [] m_points = new double [8];
		private GeoCoord m_selectedCoord = GeoCoords.WGS84;
		private CoordSelectCtrl m_coordSelectCtrl = null;
		private Zone19SelectCtrl m_zone19SelectCtrl = null;
		private ZoneUtmSelectCtrl m_zoneUtmSelectCtrl = null;

		private void buttonLoadAsGpsTrackLog_Click(object sender, EventArgs e)
		{
			// The three load-as buttons skip coordinate selection and fix the source system at
			// WorldJGD2000.
			m_selectedCoord = GeoCoords.WorldJGD2000;
			m_importStyle = ShapeImportStyles.LoadAsGpsTrackLog;
			DialogResult = DialogResult.OK;
			Close();
		}

		private void buttonLoadAsCommentFile_Click(object sender, EventArgs e)
		{
			m_selectedCoord = GeoCoords.WorldJGD2000;
			m_importStyle = ShapeImportStyles.LoadAsPlaceInformation;
			DialogResult = DialogResult.OK;
			Close();
		}

		private void buttonLoadAsGpsTargetPlace_Click(object sender, EventArgs e)
		{
			m_selectedCoord = GeoCoords.WorldJGD2000;
			m_importStyle = ShapeImportStyles.LoadAsGpsTargetPlace;
			DialogResult = DialogResult.OK;
			Close();
		}

	}
}
