/*
 * Builds a fixed-size dialog in code: four caption and text-box rows, then Register and Cancel
 * buttons that close it with OK or Cancel. The caller fills the number, latitude and longitude
 * through write-only properties and shows the dialog. On OK it reads back the one editable field,
 * the comment.
 */
using System;
using System.Drawing;
using System.Windows.Forms;

using AlnoRex;

namespace GrmMobile
{
	/// <summary>
	/// チェックポイントの登録ダイアログ（番号と位置を確認し、コメントを入力する）
	/// </summary>
	public class CheckPointRegistForm : Form
	{
		private TextBox textBoxNo;
		private TextBox textBoxLat;
		private TextBox textBoxLon;
		private TextBox textBoxComment;

		public CheckPointRegistForm()
		{
			bool isJp = GIS.Localizer.IsLangJp;

			// Only the comment row is editable; the number and position are shown for checking.
			// The captions follow the Japanese or English setting read once above.
			textBoxNo = AddRow(0, isJp ? "番号：" : "No.:", true);
			textBoxLat = AddRow(1, isJp ? "緯度：" : "Lat:", true);
			textBoxLon = AddRow(2, isJp ? "経度：" : "Lon:", true);
			textBoxComment = AddRow(3, isJp ? "コメント：" : "Comment:", false);

			Button buttonOK = new Button();
			buttonOK.Text = isJp ? "登録する" : "Register";
			buttonOK.DialogResult = DialogResult.OK;
			buttonOK.SetBounds(122, 140, 100, 28);
			Button buttonCancel = new Button();
			buttonCancel.Text = isJp ? "キャンセル" : "Cancel";
			buttonCancel.DialogResult = DialogResult.Cancel;
			buttonCancel.SetBounds(228, 140, 100, 28);
			this.Controls.Add(buttonOK);
			this.Controls.Add(buttonCancel);

			// Enter and Escape press these buttons, and their DialogResult values close the dialog
			// without any click handler.
			this.AcceptButton = buttonOK;
			this.CancelButton = buttonCancel;
			this.ClientSize = new Size(340, 180);
			this.FormBorderStyle = FormBorderStyle.FixedDialog;
			this.MaximizeBox = false;
			this.MinimizeBox = false;
			this.ShowInTaskbar = false;
			this.StartPosition = FormStartPosition.CenterParent;
			this.Text = isJp ? "チェックポイントの登録" : "Register check point";
		}

		/// <summary>
		/// Adds one caption and one text box at the given row index, stepping 30 pixels per row.
		/// Row 3 puts the label at y 105 and the box at y 102, so the buttons at y 140 sit below
		/// the last row.
		/// </summary>
		private TextBox AddRow(int row, string caption, bool readOnly)
		{
			Label label = new Label();
			label.Text = caption;
			label.SetBounds(12, 15 + 30 * row, 90, 20);
			TextBox box = new TextBox();
			box.ReadOnly = readOnly;
			box.SetBounds(108, 12 + 30 * row, 220, 25);
			this.Controls.Add(label);
			this.Controls.Add(box);
			return box;
		}

		/// <summary>チェックポイントの番号</summary>
		public string PointNo
		{
			set { textBoxNo.Text = value; }
		}

		/// <summary>緯度（表示用の文字列）</summary>
		public string Lat
		{
			set { textBoxLat.Text = value; }
		}

		/// <summary>経度（表示用の文字列）</summary>
		public string Lon
		{
			set { textBoxLon.Text = value; }
		}

		/// <summary>コメント</summary>
		public string Comment
		{
			get { return textBoxComment.Text; }
			set { textBoxComment.Text = value; }
		}
	}
}
