/*
 * Loads server-side plug-ins from entries the caller places in the Plugins list, each naming an
 * assembly and a class. LoadPlugins resolves each class and checks that it is a public, concrete
 * class implementing ISrvPlugin. It then creates the class and asks Initialize for the command
 * names it handles. Each command name is mapped in Commands to its SSGPluginInfo, so a command can
 * be dispatched to the plug-in that declared it.
 */
using System;
using System.Reflection;
using System.Security.Permissions;
using System.Windows.Forms;

namespace AlnoRex.Plugins
{
    /// <summary>
    /// サーバサーブのプラグイン情報を管理する
    /// </summary>
    public class SSGPluginInfo
    {
        /// <summary>
        /// モジュール名
        /// </summary>
        public string ModuleName = "";
        /// <summary>
        /// クラス名
        /// </summary>
        public string ClassName = "";
        /// <summary>
        /// クラスタイプ
        /// </summary>
        public Type ClassType = null;
        /// <summary>
        /// プラグインクラス
        /// </summary>
        public ISrvPlugin Plugin = null;

        public SSGPluginInfo()
        {
        }
    }

    /// <summary>
    /// サーバサーブのプラグインローダ
    /// </summary>
    public class SSGPluginLoader
    {
        private string m_rootPath = "";
        private System.Collections.Hashtable m_commands = new System.Collections.Hashtable();
        private System.Collections.ArrayList m_plugins = new System.Collections.ArrayList();

        public SSGPluginLoader()
        {
        }

        public string RootPath
        {
            get { return m_rootPath; }
        }
        public System.Collections.ArrayList Plugins
        {
            get { return m_plugins; }
        }
        public System.Collections.Hashtable Commands
        {
            get { return m_commands; }
        }

        public bool LoadPlugins(string rootPath)
        {
            // The root path is only stored. Modules are found by assembly name, not under this
            // folder.
            m_rootPath = rootPath;

            string querystr = typeof(ISrvPlugin).FullName;
            foreach (SSGPluginInfo pi in m_plugins)
            {
                try
                {
                    // Assembly.Load takes an assembly name, not a file path, so ModuleName must be
                    // resolvable by the runtime's normal probing.
                    Assembly asm = Assembly.Load(pi.ModuleName);
                    Type type = asm.GetType(pi.ClassName);
                    if (type != null && type.IsClass && type.IsPublic && !type.IsAbstract
                     && type.GetInterface(querystr) != null)
                    {
                        pi.Plugin = (ISrvPlugin)asm.CreateInstance(pi.ClassName);
                        pi.ClassType = type;

                        System.Collections.ArrayList cmds = new System.Collections.ArrayList();
                        pi.Plugin.Initialize(cmds);
                        // A command name already registered by an earlier plug-in makes
                        // Hashtable.Add throw. The catch reports it, and the commands this plug-in
                        // added before it stay mapped.
                        foreach (string s in cmds) m_commands.Add(s, pi);
                    }
                    else
                    {
                        // A class that fails the checks is reported and skipped. Its Plugin and
                        // ClassType stay null.
                        System.Windows.Forms.MessageBox.Show("プラグインモジュール " + pi.ModuleName + " の " + pi.ClassName + " はプラグインとして有効" +
                        "ではありません。");
                        continue;
                    }
                }
                catch (Exception e)
                {
                    System.Windows.Forms.MessageBox.Show("プラグインモジュール " + pi.ModuleName + " のロードに失敗しました。" + e.ToString());
                }
            }
            // Always true. Failures surface only as message boxes and as entries whose Plugin is
            // null.
            return true;
        }
    }
}
