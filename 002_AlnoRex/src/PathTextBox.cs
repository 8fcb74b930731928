/*
 * A composite control that shows a caption label, a path text box and a browse button, and lets
 * the user fill the box from a file dialog or a folder dialog. SelectAction picks which dialog the
 * button opens, or hides the button, and ReadOnly also shows or hides it. When a dialog returns
 * OK, the chosen path goes into the text box and PathSelected is raised with it. Typing in the box
 * raises nothing.
 */
using System;
using System.Collections.Generic;
using System.Windows.Forms;
using System.Drawing;
using System.ComponentModel;

namespace AlnoRex
{
  public class PathTextBox : System.Windows.Forms.UserControl
  {
    private System.Windows.Forms.Label label;
    private System.Windows.Forms.Button button;
    private System.Windows.Forms.TextBox textBox;
    /// <summary>
    /// 1 opens a file dialog and 2 a folder dialog. 0 hides the button, and any other value keeps
    /// the button visible but makes a click do nothing.
    /// </summary>
    private int m_selectAction = 1;
    /// <summary>
    /// Passed unchanged to OpenFileDialog.Filter, so it must use that property's
    /// "description|pattern" form; an empty string means no filter.
    /// </summary>
    private string m_exts = "";

    public delegate void PathSelectedEventHandler(object sender, string path);
    /// <summary>
    /// Backing delegate for PathSelected; it is null while nobody subscribes.
    /// </summary>
    private PathSelectedEventHandler PathSelectedEvent = null;

    public event PathSelectedEventHandler PathSelected
    {
      add
      {
        // Adds the handler without a lock: it builds the combined delegate and swaps it in with
        // CompareExchange, retrying if another thread changed the field between the read and the
        // swap.
        PathSelectedEventHandler handler2 = PathSelectedEvent;
        PathSelectedEventHandler handler;
        do
        {
          handler = handler2;
          PathSelectedEventHandler value2 = (PathSelectedEventHandler)Delegate.Combine(handler, value);
          handler2 = System.Threading.Interlocked.CompareExchange<PathSelectedEventHandler>(ref PathSelectedEvent, value2, handler);
        }
        while (handler2 != handler);
      }
      remove
      {
        // Removal uses the same retry loop, with Delegate.Remove.
        PathSelectedEventHandler handler2 = PathSelectedEvent;
        PathSelectedEventHandler handler;
        do
        {
          handler = handler2;
          PathSelectedEventHandler value2 = (PathSelectedEventHandler)Delegate.Remove(handler, value);
          handler2 = System.Threading.Interlocked.CompareExchange<PathSelectedEventHandler>(ref PathSelectedEvent, value2, handler);
        }
        while (handler2 != handler);
      }
    }

    // 必要なデザイナ変数です。
    private System.ComponentModel.Container components = null;

    public PathTextBox()
    {
      InitializeComponent();
    }

    /// <summary>
    /// 使用されているリソースに後処理を実行します。
    /// </summary>
    protected override void Dispose(bool disposing)
    {
      if (disposing)
      {
        if (components != null)
        {
          components.Dispose();
        }
      }
      base.Dispose(disposing);
    }

    #region コンポーネント デザイナで生成されたコード
    /// <summary>
    /// デザイナ サポートに必要なメソッドです。
    /// このメソッドの内容をコード エディタで変更しないでください。
    /// </summary>
    private void InitializeComponent()
    {
      System.ComponentModel.ComponentResourceManager resources = new System.ComponentModel.ComponentResourceManager(typeof(PathTextBox));
      this.label = new System.Windows.Forms.Label();
      this.button = new System.Windows.Forms.Button();
      this.textBox = new System.Windows.Forms.TextBox();
      this.SuspendLayout();
      // 
      // label
      // 
      this.label.BackColor = System.Drawing.Color.Transparent;
      this.label.Dock = System.Windows.Forms.DockStyle.Left;
      this.label.Location = new System.Drawing.Point(0, 0);
      this.label.Name = "label";
      this.label.Size = new System.Drawing.Size(120, 20);
      this.label.TabIndex = 0;
      this.label.Text = "label";
      this.label.TextAlign = System.Drawing.ContentAlignment.MiddleLeft;
      // 
      // button
      // 
      this.button.BackgroundImage = ((System.Drawing.Image)(resources.GetObject("button.BackgroundImage")));
      this.button.BackgroundImageLayout = System.Windows.Forms.ImageLayout.Zoom;
      this.button.Dock = System.Windows.Forms.DockStyle.Right;
      this.button.Location = new System.Drawing.Point(258, 0);
      this.button.Name = "button";
      this.button.Size = new System.Drawing.Size(22, 20);
      this.button.TabIndex = 11;
      this.button.Tag = "";
      this.button.Click += new System.EventHandler(this.button_Click);
      // 
      // textBox
      // 
      this.textBox.Dock = System.Windows.Forms.DockStyle.Fill;
      this.textBox.Location = new System.Drawing.Point(120, 0);
      this.textBox.Name = "textBox";
      this.textBox.Size = new System.Drawing.Size(138, 19);
      this.textBox.TabIndex = 10;
      this.textBox.MouseHover += new System.EventHandler(this.textBox_MouseHover);
      // 
      // PathTextBox
      // 
      this.BackColor = System.Drawing.Color.Transparent;
      this.Controls.Add(this.textBox);
      this.Controls.Add(this.button);
      this.Controls.Add(this.label);
      this.Name = "PathTextBox";
      this.Size = new System.Drawing.Size(280, 20);
      this.ResumeLayout(false);
      this.PerformLayout();
    }
    #endregion


    /// <summary>
    /// ファイル、フォルダ選択ボタン　イベント
    /// </summary>
    /// <param name="sender"></param>
    /// <param name="e"></param>
    private void button_Click(object sender, System.EventArgs e)
    {
      //--ファイルダイアログを開く前の設定--
      //一般的な場合
      if (m_selectAction == 1)
      {
        OpenFileDialog dialog = new OpenFileDialog();
        // The current text seeds the dialog's file name, so the dialog opens at an existing path.
        dialog.FileName = textBox.Text;
        if (m_exts.Length > 0) dialog.Filter = m_exts;
        //ダイアログを開く
        if (dialog.ShowDialog() == DialogResult.OK)
        {
          textBox.Text = dialog.FileName;//文字列の表示
          // Raised only after OK; cancelling leaves the text unchanged and raises nothing.
          if (PathSelectedEvent != null)
            PathSelectedEvent(this, textBox.Text);
        }
        dialog.Dispose();
      }
      //フォルダの検索の場合
      else if (m_selectAction == 2)
      {
        FolderBrowserDialog dialog = new FolderBrowserDialog();
        dialog.ShowNewFolderButton = true;
        // The folder dialog starts at the current text.
        dialog.SelectedPath = textBox.Text;

        //ダイアログを開く
        if (dialog.ShowDialog() == DialogResult.OK)
        {
          textBox.Text = dialog.SelectedPath;//文字列の表示
          if (PathSelectedEvent != null)
            PathSelectedEvent(this, textBox.Text);
        }
        dialog.Dispose();
      }
    }

    private void textBox_MouseHover(object sender, System.EventArgs e)
    {
      // Forwards a hover over the inner text box, so MouseHover handlers on this control also fire
      // there.
      this.OnMouseHover(e);
    }

    /// <summary>
    /// 選択モード
    /// </summary>
    public int SelectAction
    {
      get{return m_selectAction;}
      set
      {
        m_selectAction = value;
        // A nonzero mode shows the button even if ReadOnly had hidden it, so when both are used,
        // set ReadOnly after SelectAction.
        if (m_selectAction == 0)
          button.Visible = false;
        else
          button.Visible = true;
      }
    }
    /// <summary>
    /// 選択対象ファイル拡張子
    /// </summary>
    public string SelectFileExt
    {
      get{return m_exts;}
      set{m_exts = value;}
    }
    /// <summary>
    /// テキスト
    /// </summary>
    public string Text
    {
      // Reads and writes the inner text box, not the control's own text.
      get{return textBox.Text;}
      set{textBox.Text = value;}
    }
    /// <summary>
    /// ラベルテキスト
    /// </summary>
    public string LabelText
    {
      get{return label.Text;}
      set{label.Text = value;}
    }
    /// <summary>
    /// ラベル幅
    /// </summary>
    public int LabelWidth
    {
      get{return label.Size.Width;}
      set
      {
        // Changes only the width; because the label is docked left, the text box fills the
        // remaining space.
        label.SetBounds(label.Left, label.Top, value, label.Height);
      }
    }
    /// <summary>
    /// テキストボックスリードオンリー
    /// </summary>
    public bool ReadOnly
    {
      get{return textBox.ReadOnly;}
      set
      {
        textBox.ReadOnly = value;
        // Clearing ReadOnly shows the button even in mode 0, so setting ReadOnly to false after
        // SelectAction 0 brings the button back.
        if (textBox.ReadOnly)
          button.Visible = false;
        else
          button.Visible = true;
      }
    }
  }
}
