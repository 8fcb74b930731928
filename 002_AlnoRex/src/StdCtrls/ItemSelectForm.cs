/*
 * Borderless pop-up picker that lays out 32×32 text or image labels in a near-square grid and
 * resizes itself to fit them. Hovering over a label copies its text, image, position and tag onto
 * the highlighted labelFocus overlay. Clicking the overlay raises ItemSelected with that tag and
 * hides the form. The form also hides whenever it loses activation. Clear removes every item
 * except the overlay and resets it.
 */
using System;
using System.Drawing;
using System.Windows.Forms;

namespace AlnoRex.StdCtrls
{
  /// <summary>
  /// 画像を選択するフォーム
  /// </summary>
  public class ItemSelectForm : Form
  {
    /// <summary>選択画像が決定されたときのデリゲート</summary>
    public delegate void ItemSelectedEvent(object item);

    private System.ComponentModel.IContainer components = null;
    private Label labelFocus;
    private Panel panel;

    /// <summary>アイテムを選択したときに呼ばれるイベント</summary>
    public ItemSelectedEvent ItemSelected;

    protected override void Dispose(bool disposing)
    {
      if (disposing && (components != null))
      {
        components.Dispose();
      }
      base.Dispose(disposing);
    }

    private void InitializeComponent()
    {
      this.labelFocus = new System.Windows.Forms.Label();
      this.panel = new System.Windows.Forms.Panel();
      this.panel.SuspendLayout();
      this.SuspendLayout();
      // 
      // labelFocus
      // 
      this.labelFocus.BackColor = System.Drawing.Color.Moccasin;
      this.labelFocus.BorderStyle = System.Windows.Forms.BorderStyle.FixedSingle;
      this.labelFocus.Location = new System.Drawing.Point(112, 112);
      this.labelFocus.Name = "labelFocus";
      this.labelFocus.Size = new System.Drawing.Size(16, 16);
      this.labelFocus.TabIndex = 0;
      this.labelFocus.Text = "い";
      this.labelFocus.TextAlign = System.Drawing.ContentAlignment.MiddleCenter;
      this.labelFocus.Visible = false;
      this.labelFocus.Click += new System.EventHandler(this.button_Click);
      // 
      // panel
      // 
      this.panel.BackColor = System.Drawing.SystemColors.ControlLight;
      this.panel.BorderStyle = System.Windows.Forms.BorderStyle.FixedSingle;
      this.panel.Controls.Add(this.labelFocus);
      this.panel.Font = new System.Drawing.Font("HG丸ｺﾞｼｯｸM-PRO", 9F, System.Drawing.FontStyle.Regular, System.Drawing.GraphicsUnit.Point, ((byte)(128)));
      this.panel.Location = new System.Drawing.Point(0, 0);
      this.panel.Name = "panel";
      this.panel.Size = new System.Drawing.Size(273, 189);
      this.panel.TabIndex = 1;
      // 
      // ItemSelectForm
      // 
      this.AutoScaleDimensions = new System.Drawing.SizeF(6F, 12F);
      this.AutoScaleMode = System.Windows.Forms.AutoScaleMode.Font;
      this.BackColor = System.Drawing.SystemColors.ControlLight;
      this.ClientSize = new System.Drawing.Size(273, 189);
      this.Controls.Add(this.panel);
      this.FormBorderStyle = System.Windows.Forms.FormBorderStyle.None;
      this.Name = "ItemSelectForm";
      this.ShowInTaskbar = false;
      this.StartPosition = System.Windows.Forms.FormStartPosition.Manual;
      this.Text = "林小班の選択";
      this.Deactivate += new System.EventHandler(this.Form_Deactivate);
      this.panel.ResumeLayout(false);
      this.ResumeLayout(false);

    }

    public ItemSelectForm()
    {
      InitializeComponent();
      // Overrides the panel colour set by the designer code.
      this.panel.BackColor = Color.FromArgb(246, 246, 246);
    }

    /// <summary>
    /// アイテムを追加する
    /// </summary>
    /// <param name="text">ラベル</param>
    /// <param name="tag">タグ</param>
    public void AddItem(string text, object tag)
    {
      // Only MouseEnter is wired to items; clicks reach the overlay label that covers the hovered
      // item.
      Label lb = new Label();
      lb.Text = text;
      lb.Tag = tag;
      lb.Image = null;
      lb.TextAlign = ContentAlignment.MiddleCenter;
      lb.Size = new Size(32, 32);
      lb.Visible = true;
      lb.MouseEnter += new EventHandler(lb_MouseEnter);
      this.panel.Controls.Add(lb);
      LayoutItems();
    }

    /// <summary>
    /// アイテムを追加する
    /// </summary>
    /// <param name="image">アイテムに表示する画像</param>
    /// <param name="tag">アイテムに設定する TAG値</param>
    public void AddItem(Image image, object tag)
    {
      ((Bitmap)image).MakeTransparent(((Bitmap)image).GetPixel(0, 0));
      Label lb = new Label();
      lb.Text = "";
      lb.Tag = tag;
      lb.Image = image;
      lb.TextAlign = ContentAlignment.MiddleCenter;
      lb.Size = new Size(32, 32);
      lb.Visible = true;
      lb.MouseEnter += new EventHandler(lb_MouseEnter);
      this.panel.Controls.Add(lb);
      LayoutItems();
    }

    /// <summary>
    /// アイテム操作を終了する
    /// </summary>
    public void Clear()
    {
      for (int i = 0; i < this.panel.Controls.Count; i++)
      {
        if (this.panel.Controls[i] is Label)
        {
          Label lb = (Label)this.panel.Controls[i];
          if (lb == this.labelFocus) continue;
          // After RemoveAt the following control shifts down into index i, so i-- keeps it from
          // being skipped.
          this.panel.Controls.RemoveAt(i);
          lb.Dispose();
          i--;
        }
      }
      this.labelFocus.Visible = false;
      this.labelFocus.Tag = null;
      this.labelFocus.Image = null;
    }

    /// <summary>
    /// アイテムの配置を行う
    /// </summary>
    private void LayoutItems()
    {
      // The count includes labelFocus. Example: overlay plus 3 items gives count 4, nx = 1 + 2 = 3
      // and ny = 1 + 4/3 = 2. The items land at x = 5, 37, 69 on the first row, so the form
      // becomes 106×42.
      int nx = 1+(int)(Math.Sqrt(this.panel.Controls.Count));
      int ny = 1+this.panel.Controls.Count/nx;
      int itemCnt = 0;
      int width = 0;
      int height = 0;
      for (int j = 0; j < ny; j++)
      {
        for (int i = 0; i < nx; i++)
        {
          // Advances past labelFocus and any non-Label control until a Label is placed in the
          // current cell.
          while (itemCnt < this.panel.Controls.Count)
          {
            if (this.panel.Controls[itemCnt] is Label)
            {
              Label lb = (Label)this.panel.Controls[itemCnt];
              if (lb == this.labelFocus)
              {
                itemCnt++;
                continue;
              }
              lb.Left = 5 + i * 32;
              lb.Top = 5 + j * 32;
              width = Math.Max(width, lb.Right+5);
              height = Math.Max(height, lb.Bottom+5);
              itemCnt++;
              break;
            }
            else itemCnt++;
          }
        }
      }
      // Keeps the form's current position and sizes it to the laid-out items plus a 5-pixel
      // margin.
      this.SetBounds(this.Left, this.Top, width, height);
    }

    private void lb_MouseEnter(object sender, EventArgs e)
    {
      Label lb = (Label)sender;
      this.labelFocus.Text = lb.Text;
      this.labelFocus.Left = lb.Left;
      this.labelFocus.Top = lb.Top;
      this.labelFocus.Width = lb.Width;
      this.labelFocus.Height = lb.Height;
      this.labelFocus.Image = lb.Image;
      this.labelFocus.Tag = lb.Tag;
      this.labelFocus.Visible = true;
    }

    private void button_Click(object sender, EventArgs e)
    {
      if (this.ItemSelected != null)
      {
        this.ItemSelected(this.labelFocus.Tag);
      }
      this.Hide();
    }

    private void Form_Deactivate(object sender, EventArgs e)
    {
      this.Hide();
    }
  }
}
