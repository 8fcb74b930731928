using System;
using System.Windows.Forms;

namespace AlnoRex.StdCtrls
{
    /// <summary>
    /// 場所の名前を入力するダイアログ
    /// </summary>
    public partial class RegistJumpPlaceForm : Form
    {
        public RegistJumpPlaceForm()
        {
            InitializeComponent();

            if (GIS.IsLangJp == false)
            {
                this.Text = "Register place";
                labelName.Text = "Name of the place:";
                buttonCancel.Text = "Cancel";
            }
        }

        /// <summary>場所の名前</summary>
        public string PlaceName
        {
            get { return textBoxName.Text.Trim(); }
            set { textBoxName.Text = value; }
        }

        /// <summary>
        /// A place needs a name, so OK is enabled only while the box holds more than blanks.
        /// </summary>
        private void textBoxName_TextChanged(object sender, EventArgs e)
        {
            buttonOK.Enabled = (PlaceName != "");
        }
    }
}
