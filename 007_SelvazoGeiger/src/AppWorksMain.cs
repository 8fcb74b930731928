/*
 * Plugin entry point whose Initialize adds the panel to the main form's panel container under the
 * "SelvazoGeiger" key and shows it. It then puts the legend and point-info skins on the active map
 * view and installs the click handler that feeds the info skin. It returns false and does none of
 * this when there is no main form.
 */
using AlnoRex;
using AlnoRex.StdCtrls;
using AlnoRex.Coordinate;
using AlnoRex.Markers;
using AlnoRex.Plugins;

namespace SelvazoGeiger
{
	public class AppWorksMain : IAppPlugin
	{
		private AppPanel m_panel = null;

		public AppWorksMain()
		{
		}

		private const string ctAppPluginFolder = "SelvazoGeiger";

		public static string AppRootPath = "";

		public bool Initialize()
		{
			AppRootPath = AlnoRex.GIS.PluginPath + "\\SelvazoGeiger";

			GrmMainForm gisMainForm = GIS.AppMainForm;
			if (gisMainForm == null) return false;

			string appFolder = ctAppPluginFolder;
			m_panel = new AppPanel();
			m_panel.AppWorks = this;

			gisMainForm.PanelContainer.AddControl(appFolder, m_panel);
			gisMainForm.PanelContainer.ShowControl(appFolder);

			MapView view = MapView.ActiveMapView;
			MapView.ActiveMapView.Skins.Add(new LegendSkin(view));
			MapView.ActiveMapView.Skins.Add(new GeigerPointInfoSkin(view));
			MapView.ActiveMapView.DefaultEventHandler = new GeigerLogMarkerOperationHandler();

			GIS.AppConfig.Update("AutoRestoreMaps", "true");

			return true;
		}

		public void Dispose()
		{
		}
	}
}
