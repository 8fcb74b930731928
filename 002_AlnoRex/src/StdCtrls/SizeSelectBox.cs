/*
 * Size entry pairing a number with a unit. SelectedSize reads 0 when the text is not a number, and
 * SelectedUnit returns the combo text unchanged.
 */
using System;
using System.Windows.Forms;

namespace AlnoRex.StdCtrls
{
	public partial class SizeSelectBox : UserControl
	{
		public SizeSelectBox()
		{
			InitializeComponent();
		}

		public double SelectedSize
		{
			get
			{
				double size = 0;
				try {
					size = Convert.ToDouble(textBoxSize.Text);
				} catch {
				}
				return size;
			}
			set { textBoxSize.Text = value.ToString(); }
		}

		public string SelectedUnit
		{
			get { return comboBoxUnit.Text; }
			set { comboBoxUnit.Text = value; }
		}
	}
}
