/*
 * Plugin entry point. After a license check it records the plugin folder path and docks an
 * AppPanel in the main form's panel container. It then opens a base shapefile map and binds it to
 * the active view.
 */
using System.Windows.Forms;
using System.Xml.XPath;

using AlnoRex;
using AlnoRex.Plugins;
using AlnoRex.StdCtrls;
using AlnoRex.Markers;

namespace GeigerMap
{
    public class AppWorksMain : IAppPlugin
    {
        private const string ctAppPluginFolder = "ProtoTypes";

        public bool Initialize()
        {
            // The license dialog is shown only when the first check fails. If a second check also
            // fails, the form is disposed and Initialize returns true without building the panel
            // or opening the map.
            LicenseForm frm = new LicenseForm(GIS.Localizer.IsLangJp ? "除染支援プラグイン" : "Geiger plugin", "GeigerMapPlugin");
            if (!frm.CheckLicense()) frm.ShowDialog();
            if (!frm.CheckLicense())
            {
                frm.Dispose();
                return true;
            }
            //-
            m_appRootPath = GIS.PluginPath + @"\" + ctAppPluginFolder;
            //--
            GrmMainForm mainFrm = GIS.AppMainForm;
            // The only false result comes when no main form exists.
            if (mainFrm == null) return false;
            //--
            m_panel = new AppPanel();
            m_panel.AppWorks = this;
            // The same caption string is used to add the panel and then to show it, so the two
            // must match.
            mainFrm.PanelContainer.AddControl("除染支援", m_panel);
            mainFrm.PanelContainer.ShowControl("除染支援");

            //--
            MapView view = MapView.ActiveMapView;
            string filename = GIS.ModulePath + @"\BaseMaps\Japan\JapanLT.shp";
            MapOpenOptions options = new MapOpenOptions();
            options.UseGIC = true;
            int mapNo = GIS.Maps.OpenMapSource(
                filename,
                options
            );
            //--
            if (mapNo >= 0)
            {
                view.BindMapSource(mapNo);
                view.Redraw();
                //--
                MapSourceView sv = GrmMainForm.MainForm.MapSourceView;
                // The map source list is refreshed only when the main form exposes one.
                if (sv != null) sv.UpdateContents();
            }
            return true;
        }
        //-------------------------
        AppPanel m_panel = null;

        public void Dispose()
        {
        }

        //------------------
        static private string m_appRootPath = "";
        /// <summary>
        /// Empty until Initialize gets past the license check.
        /// </summary>
        public static string AppRootPath { get { return m_appRootPath; } }
    }
}
