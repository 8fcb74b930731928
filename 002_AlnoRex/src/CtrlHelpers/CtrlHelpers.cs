/*
 * Static WinForms and file helpers, grouped into classes that each have a private constructor so
 * they cannot be instantiated. Panel embeds a control, or a Form, into a panel and takes it back
 * out. Control copies a control's client pixels into a bitmap through GDI BitBlt. Directory copies
 * a folder tree incrementally and can report progress and stop part way. Menu finds a menu item by
 * its text. Image draws a stretched button frame from a sliced bitmap and builds rounded balloon
 * paths with an optional pointer tail.
 */
using System;
using System.Collections.Generic;
using System.Windows.Forms;
using System.Runtime.InteropServices;
using System.Drawing;
using System.IO;

namespace AlnoRex.CtrlHelpers
{
  [CLSCompliant(true)]
  public class Panel
  {
    private Panel()
    {

    }

    /// <summary>
    /// パネルコントロールにフォームコントロールをドッキングする
    /// </summary>
    /// <param name="panel">パネルコントロール</param>
    /// <param name="ctrl">フォームコントロール</param>
    public static void DockCtrl(System.Windows.Forms.Panel panel, System.Windows.Forms.Control ctrl)
    {
      // The Contains check makes a repeated call for an already docked control a no-op, so the
      // form settings below are applied only once.
      if (!panel.Controls.Contains(ctrl))
      {
        // フォームのときは特別な設定が必要
        if (ctrl is Form)
        {
          Form f = (Form)ctrl;
          // A Form added as a child control must first stop being top-level, because WinForms
          // refuses to add a top-level control to another control's collection.
          f.TopLevel = false;
          f.FormBorderStyle = FormBorderStyle.None;
          // Only forms are set to fill the panel; other controls keep their own Dock and bounds.
          ctrl.Dock = DockStyle.Fill;
        }
        panel.Controls.Add(ctrl);
        ctrl.Visible = true;
      }
    }

    /// <summary>
    /// パネルコントロールからフォームコントロールをはずす
    /// </summary>
    /// <param name="panel">パネルコントロール</param>
    /// <param name="ctrl">フォームコントロール</param>
    public static void UnDockCtrl(System.Windows.Forms.Panel panel, System.Windows.Forms.Control ctrl)
    {
      if (panel.Controls.Contains(ctrl))
      {
        // The control is hidden before removal, so it does not stay drawn in the panel while it is
        // detached.
        ctrl.Visible = false;
        panel.Controls.Remove(ctrl);
        // フォームのときは特別な設定が必要
        if (ctrl is Form)
        {
          Form f = (Form)ctrl;
          // The form is restored as an independent top-level window with a sizable tool-window
          // border. It is left hidden, so the caller decides when to show it again.
          f.TopLevel = true;
          f.FormBorderStyle = FormBorderStyle.SizableToolWindow;
          f.Hide();
        }
      }
    }
  }

  [CLSCompliant(true)]
  public class Control
  {
    [DllImport("gdi32.dll", EntryPoint = "BitBlt")]
    static extern long BitBlt(IntPtr dstHdc, int dstX, int dstY, int width, int height, IntPtr srcHdc, int srcX, int srcY, int dwRop);

    private Control()
    {

    }

    /// <summary>
    /// コントロールの Showメソッドでは、はみ出た部分・重なった部分が非表示となってしまうため
    /// この関数が必要 
    /// </summary>
    /// <param name="ctrl">対象となるコントロール</param>
    /// <returns>ビットイメージ</returns>
    public static Bitmap GetCtrlImage(System.Windows.Forms.Control ctrl)
    {
      // The control's own Graphics supplies the source device context, and the new bitmap is
      // created compatible with it.
      Graphics g1 = ctrl.CreateGraphics();    //コントロールの画像の取得
      Size sz = ctrl.Size;                    //コントロールのサイズ

      // The bitmap takes the control's full Size, but only the client rectangle is copied below.
      // Any border area outside the client rectangle keeps the bitmap's initial pixels.
      Bitmap img2 = new Bitmap(sz.Width, sz.Height, g1);

      Graphics g2 = Graphics.FromImage(img2); //描画先Graphics

      IntPtr hdc_s = g1.GetHdc();
      IntPtr hdc_d = g2.GetHdc();

      // Copies the client-area pixels from the control's device context into the bitmap at (0,0).
      BitBlt(hdc_d, 0, 0, ctrl.ClientRectangle.Width, ctrl.ClientRectangle.Height, hdc_s, 0, 0, 13369376);

      // Both device-context handles are released before their Graphics objects are disposed,
      // because a Graphics cannot be used while its HDC is held. The returned bitmap belongs to
      // the caller.
      g1.ReleaseHdc(hdc_s);
      g2.ReleaseHdc(hdc_d);
      g1.Dispose();
      g2.Dispose();

      return img2;
    }
  }

  [CLSCompliant(true)]
  public class Directory
  {
    /// <summary>ファイルをコピーする直前にチェックを行う場合に使用するデリゲート</summary>
    public delegate bool CopyFileCheck(String srcFile);

    /// <summary>
    /// Shared progress counter that wraps from 100 back to 0. It runs across every file, every
    /// recursion level and every call, so the value shows activity rather than a real fraction
    /// done.
    /// </summary>
    private static int currCount = 0;

    private Directory()
    {
    }
    /// <summary>
    /// ディレクトリコピー
    /// </summary>
    public static bool CopyDirectory(String srcFolder, String dstFolder)
    {
      // Convenience overload that copies without progress and without a per-file check.
      return CopyDirectory(srcFolder, dstFolder, false, null);
    }
    /// <summary>
    /// ディレクトリコピー
    /// </summary>
    public static bool CopyDirectory(String srcFolder, String dstFolder, bool showProgress, CopyFileCheck checkFunc)
    {
      if (!System.IO.Directory.Exists(dstFolder))
      {
        System.IO.Directory.CreateDirectory(dstFolder);
        // Source folder attributes are copied only when the destination is newly created; an
        // existing destination keeps its own attributes.
        File.SetAttributes(dstFolder, File.GetAttributes(srcFolder));
      }

      string tmp = dstFolder;
      // Ensures a trailing separator so that file and subfolder names can be appended directly.
      // For example, "D:\out" becomes "D:\out\".
      if (tmp[tmp.Length - 1] != Path.DirectorySeparatorChar) tmp += Path.DirectorySeparatorChar;

      string[] files = System.IO.Directory.GetFiles(srcFolder);
      foreach (string file in files)
      {
        string name = Path.GetFileName(file);
        if (showProgress)
        {
          // Cycles through 0, 1, …, 100, then 0 again.
          currCount = (currCount >= 100) ? 0 : currCount+1;
          // A false return from the progress call stops the whole copy at once, and that false
          // passes up through every recursive level.
          if (!GIS.AppMainForm.DoProgress(null, currCount, 100, name + " をコピーしています...")) return false;
        }
        string dstFile = tmp + name;
        if (File.Exists(dstFile))
        {
          FileInfo src = new FileInfo(file);
          FileInfo dst = new FileInfo(dstFile);
          // Incremental skip: a destination file with the same length and the same last-write time
          // is treated as already copied.
          if (dst.Length == src.Length && dst.LastWriteTime == src.LastWriteTime) continue;
        }
        // The check callback runs only for files that would actually be copied; returning false
        // skips that one file without stopping the copy.
        if (checkFunc != null && !checkFunc(file)) continue;
        File.Copy(file, dstFile, true);
      }

      string[] folders = System.IO.Directory.GetDirectories(srcFolder);
      foreach (string folder in folders)
      {
        // Recurses with the same options. Each subfolder maps to a destination subfolder of the
        // same name.
        if (!CopyDirectory(folder, tmp + Path.GetFileName(folder), showProgress, checkFunc))
          return false;
      }

      return true;
    }
  }

  public class Menu
  {
    /// <summary>
    /// MenuStripの配下から、テキストで指定するメニューを探す
    /// </summary>
    public static ToolStripMenuItem FindMenu(MenuStrip menu, String text, bool findChild)
    {
      // Depth-first search that returns the first item whose Text matches exactly. Items that are
      // not menu items, such as separators, are skipped. With findChild false, only the top-level
      // items are compared.
      foreach (ToolStripItem item in menu.Items)
      {
        if (item is ToolStripMenuItem)
        {
          ToolStripMenuItem mitem = (ToolStripMenuItem)item;
          if (mitem.Text == text) return mitem;
          if (mitem.DropDownItems.Count <= 0 || !findChild)
            continue;
          ToolStripMenuItem r = FindMenu(mitem, text, findChild);
          if (r != null) return r;
        }
      }
      return null;
    }
    /// <summary>
    /// ToolStripMenuItemの配下から、テキストで指定するメニューを探す
    /// </summary>
    public static ToolStripMenuItem FindMenu(ToolStripMenuItem menu, String text, bool findChild)
    {
      // Same search as the MenuStrip overload, but it starts from a menu item's DropDownItems.
      foreach (ToolStripItem item in menu.DropDownItems)
      {
        if (item is ToolStripMenuItem)
        {
          ToolStripMenuItem mitem = (ToolStripMenuItem)item;
          if (mitem.Text == text) return mitem;
          if (mitem.DropDownItems.Count <= 0 || !findChild)
            continue;
          ToolStripMenuItem r = FindMenu(mitem, text, findChild);
          if (r != null) return r;
        }
      }
      return null;
    }
  }

  public class Image
  {
    /// <summary>
    /// Nine-slice drawing. The source image is laid out as 15-pixel corners at offsets 0 and 17,
    /// 2-pixel edge strips starting at 15, and a 2×2 centre at (15,15). Corners and edges keep
    /// their look while the centre stretches to fill the bounds.
    /// </summary>
    public static void DrawImageButton(Graphics g, Bitmap img, Rectangle bounds, String text, Color color, Font font, ContentAlignment align)
    {
      // The corner size shrinks for small bounds. For example, bounds 20×40 give cx = min(15, 10)
      // = 10 and cy = 15, so the top edge strip has width 20 − 2·10 = 0.
      int cx = Math.Min(15, bounds.Width / 2);
      int cy = Math.Min(15, bounds.Height / 2);
      Rectangle srcRect = new Rectangle(0, 0, 15, 15);
      Rectangle dstRect = new Rectangle(bounds.Left, bounds.Top, cx, cy);
      g.DrawImage(img, dstRect, srcRect, GraphicsUnit.Pixel);

      // The corners are drawn clockwise: top-left, top-right, bottom-right, bottom-left. Each step
      // moves one coordinate of both rectangles.
      srcRect.X = 17;
      dstRect.X = bounds.Right - cx;
      g.DrawImage(img, dstRect, srcRect, GraphicsUnit.Pixel);

      srcRect.Y = 17;
      dstRect.Y = bounds.Bottom - cy;
      g.DrawImage(img, dstRect, srcRect, GraphicsUnit.Pixel);

      srcRect.X = 0;
      dstRect.X = bounds.Left;
      g.DrawImage(img, dstRect, srcRect, GraphicsUnit.Pixel);

      srcRect = new Rectangle(15, 0, 2, 15);
      dstRect = new Rectangle(bounds.Left + cx, bounds.Top, bounds.Width - 2 * cx, cy);
      g.DrawImage(img, dstRect, srcRect, GraphicsUnit.Pixel);

      srcRect.Y = 17;
      dstRect.Y = bounds.Bottom - cy;
      g.DrawImage(img, dstRect, srcRect, GraphicsUnit.Pixel);

      srcRect = new Rectangle(0, 15, 15, 2);
      dstRect = new Rectangle(bounds.Left, bounds.Top + cy, cx, bounds.Height - 2 * cy);
      g.DrawImage(img, dstRect, srcRect, GraphicsUnit.Pixel);

      srcRect.X = 17;
      dstRect.X = bounds.Right - cx;
      g.DrawImage(img, dstRect, srcRect, GraphicsUnit.Pixel);

      srcRect = new Rectangle(15, 15, 2, 2);
      dstRect = new Rectangle(bounds.Left + cx, bounds.Top + cy, bounds.Width - 2 * cx, bounds.Height - 2 * cy);
      g.DrawImage(img, dstRect, srcRect, GraphicsUnit.Pixel);

      if (text != "")
      {
        StringFormat sf = new StringFormat();
        sf.Alignment = StringAlignment.Center;
        // Reads the alignment from the enum name, such as "TopLeft" or "MiddleCenter". The
        // vertical part sets LineAlignment and the horizontal part sets Alignment.
        string alignStr = align.ToString();
        if (alignStr.Contains("Top")) sf.LineAlignment = StringAlignment.Near;
        else if (alignStr.Contains("Bottom")) sf.LineAlignment = StringAlignment.Far;
        else sf.LineAlignment = StringAlignment.Center;
        if (alignStr.Contains("Left")) sf.Alignment = StringAlignment.Near;
        else if (alignStr.Contains("Right")) sf.Alignment = StringAlignment.Far;
        else sf.Alignment = StringAlignment.Center;

        SolidBrush sb = new SolidBrush(color);
        // The text is inset 5 pixels on the left and right so it stays clear of the frame edges.
        Rectangle textRect = new Rectangle(bounds.X + 5, bounds.Y, bounds.Width - 10, bounds.Height);
        g.DrawString(text, font, sb, textRect, sf);
        sb.Dispose();
        sf.Dispose();
      }
    }


    /// <summary>
    /// 吹き出しを描画する
    /// </summary>
    /// <param name="g">描画先</param>
    /// <param name="bounds">吹き出し画像の位置</param>
    /// <param name="pos">吹き出しの角の位置</param>
    /// <param name="borderColor">枠の色</param>
    /// <param name="foreColor">内部の色</param>
    /// <param name="shadow">影を描画するか</param>
    public static void DrawBaloon(Graphics g, Rectangle bounds, Point pos, Color borderColor, Color foreColor, bool shadow)
    {
      System.Drawing.Drawing2D.GraphicsPath path = null;
      SolidBrush br = null;

      // The shadow is the same balloon shape offset by (2,2) and filled with 25%-alpha black. It
      // is drawn first so that the balloon covers it.
      if (shadow)
      {
        path = MakeBaloonPath(new Rectangle(bounds.Left + 2, bounds.Top + 2, bounds.Width, bounds.Height), pos);
        br = new SolidBrush(Color.FromArgb(64, Color.Black));
        g.FillPath(br, path);
        br.Dispose();
      }

      path = MakeBaloonPath(bounds, pos);

      br = new SolidBrush(foreColor);
      g.FillPath(br, path);
      br.Dispose();

      Pen p = new Pen(borderColor);
      g.DrawPath(p, path);
      p.Dispose();

      path.Dispose();
    }

    /// <summary>
    /// 描画用のパスを作る
    /// </summary>
    public static System.Drawing.Drawing2D.GraphicsPath MakeBaloonPath(Rectangle bounds, Point pos)
    {
      string pointTo = "";
      // The side with the tail is chosen by testing below, above, left, then right, in that order.
      // A point that lies both below and to the left gets a bottom tail. A point inside or on the
      // bounds gets no tail.
      if (pos.Y > bounds.Bottom) pointTo = "Bottom";
      else if (pos.Y < bounds.Top) pointTo = "Top";
      else if (pos.X < bounds.Left) pointTo = "Left";
      else if (pos.X > bounds.Right) pointTo = "Right";

      System.Drawing.Drawing2D.GraphicsPath path = new System.Drawing.Drawing2D.GraphicsPath();
      int x = bounds.Left;
      int y = bounds.Top;
      // Width and height are reduced by 1 so that the outline drawn by a pen stays inside the
      // bounds.
      int width = bounds.Width - 1;
      int height = bounds.Height - 1;

      // Boxes of 32 pixels or less in either dimension cannot fit two 16-pixel corner arcs, so
      // they become a plain rectangle without a tail.
      if (width > 32 && height > 32)
      {
        // pw is half the width of the tail's base; cw is the corner radius and cw2 the arc's
        // bounding size.
        int pw = 8;
        int cw = 16;
        int cw2 = cw * 2;

        // 左上
        path.AddArc(x, y, cw2, cw2, 180, 90);

        // 上枠
        int x1, y1;
        if (pointTo == "Top")
        {
          // The tail base is centred 8 pixels left or right of the edge midpoint, toward the
          // target. For bounds (0,0,101,61) and pos (20,−20), width is 100 and x1 = 50 − 8 = 42.
          // The edge then runs from (16,0) to (34,0), out to (20,−20), back to (50,0), and on to
          // (84,0).
          x1 = (pos.X < x + width / 2) ? x + width / 2 - pw : x + width / 2 + pw;
          y1 = y;
          path.AddLine(x + cw, y, x1 - pw, y1);
          path.AddLine(x1 - pw, y1, pos.X, pos.Y);
          path.AddLine(pos.X, pos.Y, x1 + pw, y1);
          path.AddLine(x1 + pw, y1, x + width - cw, y);
        }
        else
        {
          path.AddLine(x + cw, y, x + width - cw, y);
        }

        // 右上
        path.AddArc(x + width - cw2, y, cw2, cw2, 270, 90);

        // 右枠
        if (pointTo == "Right")
        {
          path.AddLine(x + width, y + cw, x + width, y + height / 2 - pw);
          path.AddLine(x + width, y + height / 2 - pw, pos.X, pos.Y);
          path.AddLine(pos.X, pos.Y, x + width, y + height / 2 + pw);
          path.AddLine(x + width, y + height / 2 + pw, x + width, y + height - cw);
        }
        else
        {
          path.AddLine(x + width, y + cw, x + width, y + height - cw);
        }

        // 右下
        path.AddArc(x + width - cw2, y + height - cw2, cw2, cw2, 0, 90);

        // 下枠
        if (pointTo == "Bottom")
        {
          // Mirror of the top tail. Because the path runs right to left along the bottom edge, the
          // base point x1 + pw comes first.
          x1 = (pos.X < x + width / 2) ? x + width / 2 - pw : x + width / 2 + pw;
          y1 = y + height;
          path.AddLine(x + width - cw, y + height, x1 + pw, y1);
          path.AddLine(x1 + pw, y1, pos.X, pos.Y);
          path.AddLine(pos.X, pos.Y, x1 - pw, y1);
          path.AddLine(x1 - pw, y1, x + cw, y + height);
        }
        else
        {
          path.AddLine(x + width - cw, y + height, x + cw, y + height);
        }

        // 左下
        path.AddArc(x, y + height - cw2, cw2, cw2, 90, 90);

        // 左枠
        if (pointTo == "Left")
        {
          // The left edge is traced upward, so the tail leaves at mid-height + pw and returns at
          // mid-height − pw.
          path.AddLine(x, y + height - cw, x, y + height / 2 + pw);
          path.AddLine(x, y + height / 2 + pw, pos.X, pos.Y);
          path.AddLine(pos.X, pos.Y, x, y + height / 2 - pw);
          path.AddLine(x, y + height / 2 - pw, x, y + cw);
        }
        else
        {
          path.AddLine(x, y + height - cw, x, y + cw);
        }
      }
      else
      {
        path.AddRectangle(new Rectangle(x, y, width, height));
      }
      return path;
    }

    /// <summary>
    /// 吹き出し画像を作成する
    /// </summary>
    public static Bitmap MakeBaloonImage(int width, int height, int x, int y, Color borderColor, Color foreColor)
    {
      Bitmap bMap = new Bitmap(width, height);
      Graphics g = Graphics.FromImage(bMap);

      // The background is filled with Wheat and that colour is made transparent at the end, so
      // only the balloon stays opaque. A balloon pixel that happens to be Wheat would also turn
      // transparent.
      Color alphaColor = Color.Wheat;
      g.FillRectangle(Brushes.Wheat, 0, 0, width, height);
      // With bounds starting at (0,0), the point (0,0) lies on the top-left corner and not outside
      // any side, so the balloon has no tail.
      System.Drawing.Drawing2D.GraphicsPath path = MakeBaloonPath(new Rectangle(0, 0, width, height), new Point(0, 0));

      SolidBrush br = new SolidBrush(foreColor);
      g.FillPath(br, path);
      br.Dispose();

      Pen p = new Pen(borderColor);
      g.DrawPath(p, path);
      p.Dispose();
      path.Dispose();
      g.Dispose();
      bMap.MakeTransparent(alphaColor);
      return bMap;
    }
  }
}
