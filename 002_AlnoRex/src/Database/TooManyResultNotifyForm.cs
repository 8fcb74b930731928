/*
 * Asks whether a search that returned more than LimitCount results should continue; Continue
 * closes the dialog with OK and Abort closes it with Abort.
 */
using System;
using System.Windows.Forms;

namespace AlnoRex.Database
{
    /// <summary>検索件数が上限を超えた時に処理の継続を確認するダイアログ</summary>
    public partial class TooManyResultNotifyForm : Form
    {
        /// <summary>
        /// Read in Form_Load, so setting it after construction but before the dialog is shown
        /// changes the message.
        /// </summary>
        public int LimitCount = 1000;

        public TooManyResultNotifyForm()
        {
            InitializeComponent();
			if (!GIS.IsLangJp) {
    			this.Text = "Search";
				label.Text = "";
				buttonContinue.Text = "Continue";
				buttonAbort.Text = "Abort";
			}
        }
        private void Form_Load(object sender, EventArgs e)
        {
			if (GIS.IsLangJp)
            	label.Text = "検索件数が " + LimitCount + " を超えました。処理を継続しますか？";
			else
            	label.Text = "Search results exceed " + LimitCount + ". Continue?";
        }
    }
}
