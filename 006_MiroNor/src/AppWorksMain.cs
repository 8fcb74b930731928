/*
 * Plugin entry point the host loads through the PluginEntry attribute. Initialize records the
 * plugin folder path, adds a terrain view to the main form and attaches a 3D button skin to the
 * active map view. It always returns true, and skips the view work when there is no main form or
 * no active map view. AppRootPath stays empty until Initialize has run.
 */
using AlnoRex;
using AlnoRex.StdCtrls;

namespace MiroNor
{
    /// <summary>
    /// このATMLのトップレベルになるクラス
    /// </summary>
    [AlnoRex.Plugins.PluginEntry(
          AlnoRex.Plugins.PluginEntry.ciPluginType.AppPlugin,
          "MiroNor",
          false,
          300,
          "",
          "")]
    public class AppWorksMain : AlnoRex.Plugins.IAppPlugin
    {
        /// <summary>
        /// このプラグインのフォルダ名
        /// </summary>
        private const string ctAppPluginFolder = "MiroNor";

        /// <summary>
        /// プラグインのルートパス
        /// </summary>
        private static string m_appRootPath = "";

        /// <summary>
        /// プラグインのルートパスを取得する
        /// </summary>
        public static string AppRootPath
        {
            // Empty string until Initialize sets it to the host plugin path joined to the MiroNor
            // folder with a backslash.
            get { return m_appRootPath; }
        }

        #region IATMLPlugin メンバ

        /// <summary>
        /// プラグイン開始時の処理
        /// </summary>
        /// <returns></returns>
        public bool Initialize()
        {
            // プラグインのルートパスを知るために使う
            m_appRootPath = GIS.PluginPath + @"\" + ctAppPluginFolder;
            
            //日本語化かどうかのフラグを取得
            bool isLangJp = GIS.Localizer.IsLangJp;
            
            // メインフォームを取得
            GrmMainForm mainForm = GIS.AppMainForm;
            if (mainForm != null)
            {
                // The terrain view is added only when the host has a main form, and the skin below
                // also needs an active map view.
                mainForm.AddTerrainView(new TerrainView.TerrainView());

                // マップビューを取得
                AlnoRex.MapView mapView = AlnoRex.MapView.ActiveMapView;
                if (mapView != null)
                {
                    AlnoRex.SkinItem skin = new MiroNor.MapView.G3DButtonSkin(mapView);
                    mapView.Skins.Add(skin);
                    // An initial resize gives the button its Bounds, as the view's own skins get.
                    skin.OnViewResize();
                }
            }
            return true;
        }

        #endregion

        #region IAppPlugin メンバ

        /// <summary>
        /// プラグイン終了時の処理
        /// </summary>
        public void Dispose()
        {
        }

        #endregion
    }
}
