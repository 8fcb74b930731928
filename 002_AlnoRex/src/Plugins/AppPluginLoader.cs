/*
 * Builds the application's plug-in table. The built-in StdAppWorks is created first. Then every
 * subfolder of RootPath that contains a PlugInEnable marker and a DLL named after the folder is
 * loaded. Each exported concrete public class implementing IAppPlugin is created, initialized and
 * stored under the DLL's file name. UnLoadPlugins disposes every stored plug-in and empties the
 * table.
 */
using System;
using System.IO;
using System.Reflection;
using System.Security.Permissions;
using System.Windows.Forms;

namespace AlnoRex.Plugins
{
	public class AppPluginLoader
	{
		private string m_rootPath = "";
		private System.Collections.Hashtable m_plugins = new System.Collections.Hashtable();

		public AppPluginLoader()
		{
			m_rootPath = GIS.ModulePath + "\\PlugIns";
		}

		public string RootPath
		{
			get { return m_rootPath; }
		}

		public bool LoadPlugins()
		{
			IAppPlugin stdWorks = new CyvaNia.StdAppWorks();
			stdWorks.Initialize();
			m_plugins.Add("StdAppWorks", stdWorks);

			// Without the PlugIns folder this returns false, but StdAppWorks is already registered
			// and initialized.
			if (!Directory.Exists(m_rootPath)) return false;

			string[] foldres = Directory.GetDirectories(m_rootPath);
			System.Collections.ArrayList files = new System.Collections.ArrayList();
			foreach (string folder in foldres)
			{
				if (!File.Exists(folder + "\\PlugInEnable")) continue;				// サポートしていないプラグインなので読み込まない

				// 追加要素: フォルダ内の DLL名から読み込み対象を特定する
				string file = folder + "\\" + Path.GetFileName(folder) + ".dll";
				if (File.Exists(file))
				{
					// A path containing "MiroNor" goes to the front of the list, so that DLL loads
					// before the others.
					if (file.Contains("MiroNor"))	files.Insert(0, file);
					else files.Add(file);
				}
			}

			string querystr = typeof(IAppPlugin).FullName;
			foreach (string file in files)
			{
				try
				{
					// Mono finds the references beside the plug-in only when the path has the system's separators.
					Assembly asm = Assembly.UnsafeLoadFrom(file.Replace('\\', Path.DirectorySeparatorChar));
					Type[] types = asm.GetExportedTypes();
					foreach (Type type in types)
					{
						if (type != null && type.IsClass && type.IsPublic && !type.IsAbstract
						 && type.GetInterface(querystr) != null)
						{
							// Several matching classes in one DLL share its file-name key. The
							// second Hashtable.Add then throws, and the catch reports it.
							IAppPlugin aplin = (IAppPlugin)asm.CreateInstance(type.FullName);
							// A failed Initialize stops the whole load and returns false. Plug-ins
							// added so far stay registered.
							if (!aplin.Initialize()) return false;
							m_plugins.Add(Path.GetFileNameWithoutExtension(file), aplin);
						}
					}
				}
				catch (Exception e)
				{
					string message = GIS.IsLangJp ? "プラグインモジュール " + file + " のロードに失敗しました。"
												  : "Failed to load plug-in module '" + file + "'.";
					System.Windows.Forms.MessageBox.Show(message + e.ToString());
				}
			}
			return true;
		}

		public void UnLoadPlugins()
		{
			if (m_plugins != null)
			{
				System.Collections.IDictionaryEnumerator it = m_plugins.GetEnumerator();
				while (it.MoveNext()) ((IAppPlugin)it.Value).Dispose();
				m_plugins.Clear();
			}
		}
	}
}
