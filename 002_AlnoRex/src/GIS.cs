/*
 * Holds application-wide static state: map sources, configuration, plugins, localiser, web map
 * service, coordinate systems and paths. Initialize must run first. It creates these objects,
 * chooses the UI language, reads settings such as pinned maps and the large-button option, and
 * creates a temp folder. StartService and StopService load and unload plugins. Dispose saves
 * pinned maps to the configuration, closes map sources, stops tile loading, removes the temp
 * folder and finally runs registered disposers. Before Initialize, Maps and AppConfig return null
 * and PluginPath throws.
 */
using System;
using System.Collections.Generic;
using System.Drawing;
using System.IO;
using System.Windows.Forms;
using System.Reflection;
using System.Runtime.InteropServices;
using System.Text;

using AlnoRex.StdCtrls;
using AlnoRex.Plugins;
using AlnoRex.Coordinate;
using AlnoRex.WMS;

namespace AlnoRex
{
	[CLSCompliant(true)]
	public class GIS
	{
		[DllImport("user32.dll")] private static extern int GetSystemMetrics (int nIndex);
		private const int SM_TABLETPC = 0x0056;

		private static string m_modulePath = "";

		private static MapSources m_mapSources = null;
		private static AppConfig m_appConfig = null;
		private static AppPluginLoader m_plugins = null;
		private static Localizer m_localizer = new Localizer();

		private static string m_tempPath = "";
		/// <summary>
		/// Defaults to world JGD2000 in seconds; SystemCoord can replace it.
		/// </summary>
		private static GeoCoord m_sysCoord = new GeoCoord(GeoCoordTypes.WorldJGD2000, Units.Second);
		private static GeoCoord m_dispCoord = GeoCoords.WGS84;
		private static WebMapService m_wms = null;
		private static bool m_isExtension = false;
		private static bool m_isTabletPC = false;

		public static List<string> PinnedMaps = new List<string>();

		public static string DefaultWebMapName = "";

		private GIS()
		{
		}

		public static bool Initialize()
		{
			m_mapSources = new MapSources();
			m_appConfig = new AppConfig();
			Assembly asmbly = Assembly.GetAssembly(m_mapSources.GetType());
			m_modulePath = Path.GetDirectoryName(asmbly.Location);
			// A "tmp" directory under the user's temp path; Dispose deletes it recursively, so
			// nothing meant to outlive the session belongs there.
			m_tempPath = Path.GetTempPath() + @"tmp";
			if (!Directory.Exists(m_tempPath))
				Directory.CreateDirectory(m_tempPath);

			m_plugins = new AppPluginLoader();

			// Japanese is chosen only when the current culture's language is "ja"; any other
			// culture gets English.
			Localizer.Languages lang = Localizer.Languages.Japanese;
			if (System.Globalization.CultureInfo.CurrentCulture.TwoLetterISOLanguageName != "ja")
			{
				lang = Localizer.Languages.English;
				m_dispCoord = GeoCoords.WGS84;
			}

			// Configuration must be loaded before the reads below. UseShiftJIS follows the
			// language check, and only an explicit "false" turns it off.
			m_appConfig.Load("");
			m_localizer.CurrentLanguage = lang;
			m_localizer.IsUseShiftJIS = IsLangJp;
			if (m_appConfig.Contains("UseShiftJIS") && m_appConfig["UseShiftJIS"].ToLower() == "false")
				m_localizer.IsUseShiftJIS = false;
			if (m_appConfig.Contains("PinnedMaps"))
			{
				PinnedMaps.Clear();
				// Pinned maps are stored comma-separated, and repeats are dropped while keeping
				// first-seen order.
				string[] mapFiles = m_appConfig["PinnedMaps"].Split(',');
				foreach(string mf in mapFiles)
				{
					if (!PinnedMaps.Contains(mf))
						PinnedMaps.Add(mf);
				}
			}

			m_wms = new WebMapService();
			m_wms.Load();
			
			CustomCursors.Initialize();

			m_isTabletPC = (GetSystemMetrics(SM_TABLETPC) != 0);
			m_isTabletPC = false;
			// The large-button flag ends up as the DispLargeButton setting; a missing or
			// unparsable value gives false.
			try{
				m_isTabletPC = Convert.ToBoolean(m_appConfig["DispLargeButton"]);
			}catch{m_isTabletPC = false;}

			return true;
		}

		public static bool IsTabletPC
		{
			get{ return m_isTabletPC; }
		}

		public static int TabletPCScaling
		{
			// Returns 2 in large-button mode and 1 otherwise, as a multiplier for sizes.
			get{ return (m_isTabletPC ? 2 : 1); }
		}

		/// <summary>
		/// Doubles the font size only in large-button mode; for example, 9 pt becomes 18 pt.
		/// </summary>
		public static void ApplyCtrlFont(Control ctrl)
		{
			if (IsTabletPC)
				ctrl.Font = new Font(ctrl.Font.FontFamily, ctrl.Font.Size * 2);

		}

		public static bool StartService()
		{
			return m_plugins.LoadPlugins();
		}

		public static void StopService()
		{
			m_plugins.UnLoadPlugins();
		}

		/// <summary>
		/// The configuration block is skipped once m_appConfig is null, so a second call does not
		/// save again. Maps is read for pinned maps before map sources are closed below, so that
		/// order must be kept.
		/// </summary>
		public static void Dispose()
		{
			if (m_appConfig != null)
			{
				//save pinned maps
				string maps = "";
				for(int i = 0; i < Maps.Count; i ++)
				{
					MapSource ms = Maps[i];
					// Each pinned map file is written once, in map order and comma-joined, in the
					// form Initialize parses.
					if (ms.Pinned && !maps.Contains(ms.MapFile))
						maps += (maps == "" ? "" : ",") + ms.MapFile;
				}
				m_appConfig.Update("PinnedMaps", maps);
				m_appConfig.Save();
				m_appConfig.Dispose();
				m_appConfig = null;
			}

			if (m_mapSources != null)
			{
				m_mapSources.CloseMapSourceAll();
				m_mapSources = null;
			}

			CustomCursors.Dispose();
			if (MapTileLoader.IsAlive)
				MapTileLoader.Stop();

			// Only IO and access errors from deleting the temp folder are ignored.
			try
			{
				if (Directory.Exists(m_tempPath))
					Directory.Delete(m_tempPath, true);
			}
			catch (IOException) {}
			catch (UnauthorizedAccessException) {}

			// Registered disposers run last, after the config is saved and removal of the temp
			// folder is attempted, and then the list is emptied.
			foreach(SystemDispose sd in SystemDisposers)
				sd();

			SystemDisposers.Clear();
		}

		public delegate void SystemDispose();

		/// <summary>
		/// Handlers added here run at the end of Dispose.
		/// </summary>
		public static List<SystemDispose> SystemDisposers = new List<SystemDispose>();

		public static string ModulePath
		{
			get{ return m_modulePath; }
		}

		public static string PluginPath
		{
			get{ return m_plugins.RootPath; }
		}

		public static string TmpPath
		{
			get{ return m_tempPath; }
		}

		public static bool IsLangJp
		{
			get{ return m_localizer.IsLangJp; }
		}

		public static Localizer Localizer
		{
			get{ return m_localizer; }
		}

		public static GeoCoord SystemCoord
		{
			get{ return m_sysCoord; }
			set{ m_sysCoord = value; }
		}

		public static Encoding SystemEncoding
		{
			// Always UTF-8; the legend and category writers use it for their XML files.
			get{ return Encoding.UTF8; }
		}

		public static GeoCoord DisplayCoord
		{
			get{ return m_dispCoord; }
			set{ m_dispCoord = value; }
		}

		public static MapSources Maps
		{
			get{ return m_mapSources; }
		}

		public static AppConfig AppConfig
		{
			get{ return m_appConfig; }
		}

		public static WebMapService WebMapService
		{
			get{ return m_wms; }
		}

		public static GrmMainForm AppMainForm
		{
			get{ return GrmMainForm.MainForm; }
		}

		public static bool IsExtension
		{
			get{ return m_isExtension; }
			set{ m_isExtension = value; }
		}

		public static string Version
		{
			get{ return "V2.0"; }
		}

		/// <summary>
		/// プログラム共通のフォルダを取得する
		/// </summary>
		public static string ProgramDataFolder
		{
			get{ return Path.Combine(Environment.GetFolderPath(Environment.SpecialFolder.CommonApplicationData), "Gyoroman"); }
		}

		/// <summary>
		/// アプリケーションのプログラムデータが格納れているフォルダを取得する
		/// </summary>
		public static string AppProgramDataFolder
		{
			get{ return Path.Combine(ProgramDataFolder, "SelvazoView"); }
		}

		/// <summary>
		/// アプリケーションコンフィグから取得する
		/// </summary>
		public static string[] RecentMapFiles
		{
			get
			{
				// Null when the RecentFiles setting is missing or empty, otherwise its
				// comma-separated entries.
				string recentMaps = AppConfig["RecentFiles"];
				if (recentMaps != null && recentMaps.Length > 0)
					return recentMaps.Split(',');
				return null;
			}
		}

		/// <summary>
		/// アプリケーションコンフィグへファイルを追加する
		/// </summary>
		public static void AddRecentFile(string filename)
		{
			// Puts filename first and keeps at most 16 entries. With "a,b,c", adding "b" gives
			// "b,a,c" and adding "d" gives "d,a,b,c". Only the configuration entry is updated
			// here.
			System.Collections.ArrayList fileList = new System.Collections.ArrayList();
			string[] fileNames = RecentMapFiles;
			if (fileNames != null)
			{
				foreach(string fn in fileNames)
				{
					if (fn == filename)
						fileList.Insert(0, fn);
					else
						fileList.Add(fn);
				}
			}

			if (!fileList.Contains(filename))
				fileList.Insert(0, filename);

			string newFiles = "";
			for(int i = 0; i < fileList.Count && i < 16; i ++)
				newFiles += (i == 0 ? "" : ",") + (string)fileList[i];
			AppConfig.Update("RecentFiles", newFiles);
		}
	}
}
