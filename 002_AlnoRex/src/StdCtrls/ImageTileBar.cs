using System;
using System.Drawing;
using System.IO;
using System.Windows.Forms;

namespace AlnoRex.StdCtrls
{
	/// <summary>
	/// 画像ファイルの縮小画像を横に並べて表示するバー
	/// </summary>
	public class ImageTileBar : FlowLayoutPanel
	{
		private const int ctTileSize = 64;
		private ToolTip m_toolTip = new ToolTip();

		public ImageTileBar()
		{
			Height = ctTileSize + 24;
			AutoScroll = true;
			WrapContents = false;
			BackColor = Color.DimGray;
		}

		/// <summary>
		/// Replaces the tiles by one per file, in the given order. A file that cannot be read as an
		/// image gets an empty tile, which still shows its name as a tip.
		/// </summary>
		public void SetImageFiles(string[] imageFiles)
		{
			foreach (Control c in Controls) {
				PictureBox old = (PictureBox)c;
				if (old.Image != null) old.Image.Dispose();
			}
			while (Controls.Count > 0) Controls[0].Dispose();

			foreach (string file in imageFiles) {
				PictureBox tile = new PictureBox();
				tile.Size = new Size(ctTileSize, ctTileSize);
				tile.SizeMode = PictureBoxSizeMode.Zoom;
				tile.BackColor = Color.Black;
				try {
					using (Image img = Image.FromFile(file))
						tile.Image = img.GetThumbnailImage(ctTileSize, ctTileSize * img.Height / img.Width, null, IntPtr.Zero);
				}
				catch {
				}
				m_toolTip.SetToolTip(tile, Path.GetFileName(file));
				Controls.Add(tile);
			}
		}
	}
}
