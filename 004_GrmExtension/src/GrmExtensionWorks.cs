/*
 * Adds extra features to the host application. On initialization it checks a license and shows the
 * license dialog if needed. Only when the extension is enabled does it add print, undo, redo,
 * entity-edit and information-point menu items to the main form. Each edit handler acts on the
 * current map source in GIS.Maps and then redraws the active map view so the change is visible.
 */
using System;
using System.Drawing;
using System.IO;
using System.Windows.Forms;
using AlnoRex;
using AlnoRex.Plugins;
using AlnoRex.StdCtrls;
using CtrlHelpers = AlnoRex.CtrlHelpers;

namespace GrmExtension
{
	/// <summary>
	/// より多くの機能を利用可能にするアプリケーションの拡張です。
	/// </summary>
	public class GrmExtensionWorks: IAppPlugin
	{
		/// <summary>
		/// 初期化します。
		/// </summary>
		public bool Initialize()
		{
			bool isJp = GIS.Localizer.IsLangJp;
			GrmMainForm mainForm = GrmMainForm.MainForm;
			// This method reports failure only when no main form exists; an unlicensed extension
			// still returns true below.
			if (mainForm == null)
				return false;
			using (LicenseForm form = new LicenseForm(isJp ? "ギョロビュー拡張機能" : "SelvazoView Extension", "GrmExtension")) {
				// The dialog appears only when the first check fails, and the second check sets
				// GIS.IsExtension, so a license entered in the dialog takes effect at once.
				if (!form.CheckLicense())
					form.ShowDialog();
				GIS.IsExtension = form.CheckLicense();
			}
			if (!GIS.IsExtension)
				return true;
			// メニュー項目を追加
			ToolStripMenuItem parent;
			// Menus are found by their localized caption text, so the string must match the host's
			// language; a menu that is not found is skipped.
			parent = CtrlHelpers.Menu.FindMenu(mainForm.MainMenu, isJp ? "ファイル(&F)" : "File(&F)", false);
			if (parent != null)
				parent.DropDownItems.Insert(0, new ToolStripMenuItem(isJp ? "印刷(&P)" : "Print(&P)", null, new EventHandler(MenuFilePrint)));
			parent = CtrlHelpers.Menu.FindMenu(mainForm.MainMenu, isJp ? "編集(&E)" : "Edit(&E)", false);
			if (parent != null) {
				// Undo and Redo go to the top of Edit in that order, while Edit entity is appended
				// at the end.
				parent.DropDownItems.Insert(0, new ToolStripMenuItem(isJp ? "元に戻す(&U)" : "Undo(&U)", null, new EventHandler(MenuEditUndo)));
				parent.DropDownItems.Insert(1, new ToolStripMenuItem(isJp ? "やり直し(&R)" : "Redo(&R)", null, new EventHandler(MenuEditRedo)));
				parent.DropDownItems.Add(new ToolStripMenuItem(isJp ? "要素編集(&P)" : "Edit entity(&P)", null, new EventHandler(MenuEditEntity)));
			}
			parent = mainForm.MapSourceView.NewFileMenu;
			if (parent != null) {
				parent.DropDownItems.Add(new ToolStripMenuItem(isJp ? "地点情報" : "Information Point", null, new EventHandler(MenuToolInfoPlace)));
			}

			return true;
		}


		/// <summary>
		/// プラグインが破棄されます。
		/// </summary>
		public void Dispose()
		{
		}

		private void MenuFilePrint(object sender, EventArgs e)
		{
			PrintPreviewForm form = new PrintPreviewForm();
			form.Owner = GrmMainForm.MainForm;
			form.Show();
		}

		private void MenuToolInfoPlace(object sender, EventArgs e)
		{
			// The new map is added and made current before the active view binds to it by MapID;
			// the source view is refreshed last so it lists the new map.
			MapSource map = new InfoMapSource();
			GIS.Maps.Add(map);
			GIS.Maps.Current = map;
			MapView view = MapView.ActiveMapView;
			view.BindMapSource(map.MapID);
			view.Redraw();
			GIS.AppMainForm.MapSourceView.UpdateContents();
		}

		private void MenuEditUndo(object sender, EventArgs e)
		{
			// Nothing happens when no map is current.
			MapSource map = GIS.Maps.Current;
			if (map != null) {
				map.Undo();
				MapView.ActiveMapView.Redraw();
			}
		}

		private void MenuEditRedo(object sender, EventArgs e)
		{
			MapSource map = GIS.Maps.Current;
			if (map != null) {
				map.Redo();
				MapView.ActiveMapView.Redraw();
			}
		}

		private void MenuDeleteEntity(object sender, EventArgs e)
		{
			MapSource map = GIS.Maps.Current;
			if (map != null) {
				map.DeleteEntity();
				MapView.ActiveMapView.Redraw();
			}
		}

		private void MenuEditEntity(object sender, EventArgs e)
		{
			MapSource map = GIS.Maps.Current;
			if (map != null) {
				map.EditEntity();
				MapView.ActiveMapView.Redraw();
			}
		}
	}
}
