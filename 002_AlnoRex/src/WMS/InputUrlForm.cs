using System;
using System.Windows.Forms;

namespace AlnoRex.WMS
{
    /// <summary>
    /// WMS サーバの URL を直接入力して、その能力情報を取得するダイアログ
    /// </summary>
    public partial class InputUrlForm : Form
    {
        private MapServer m_server = null;

        public InputUrlForm()
        {
            InitializeComponent();
            if (!GIS.IsLangJp) {
                this.Text = "Input URL directly";
                labelUrl.Text = "URL of the WMS server:";
                labelName.Text = "Name:";
                labelEncode.Text = "Encoding:";
                checkBoxTransparent.Text = "Transparent background";
                buttonCancel.Text = "Cancel";
            }
            comboBoxEncode.SelectedIndex = 0;
        }

        /// <summary>能力情報を取得できたサーバ（OK で閉じた時のみ）</summary>
        public MapServer MapServer
        {
            get { return m_server; }
        }

        /// <summary>
        /// The name follows the host of the URL until the user types a name of his own.
        /// </summary>
        private void textBoxUrl_TextChanged(object sender, EventArgs e)
        {
            Uri uri;
            if (Uri.TryCreate(textBoxUrl.Text.Trim(), UriKind.Absolute, out uri))
                textBoxName.Text = uri.Host;
            buttonOK.Enabled = (textBoxUrl.Text.Trim() != "");
        }

        /// <summary>
        /// Requests are made by appending parameters to the URL, so it is made to end in "?" or
        /// "&amp;" first. The dialog closes only when the server answered GetCapabilities.
        /// </summary>
        private void buttonOK_Click(object sender, EventArgs e)
        {
            string url = textBoxUrl.Text.Trim();
            if (url.IndexOf('?') < 0) url += "?";
            else if (!url.EndsWith("?") && !url.EndsWith("&")) url += "&";
            string name = (textBoxName.Text.Trim() != "") ? textBoxName.Text.Trim() : url;
            MapServer server = new MapServer(name, url, "", checkBoxTransparent.Checked, comboBoxEncode.Text);

            Cursor = Cursors.WaitCursor;
            bool succeeded = GIS.WebMapService.GetCapabilities(server);
            Cursor = Cursors.Default;
            if (!succeeded) {
                MessageBox.Show(this, (GIS.IsLangJp ? "リモート画像サーバのURLが正しくないか WMS形式のリモート画像サーバではありません。" :
                    "Wrong URL for remote server, or remote server is not WMS type.") + "\n" + GIS.WebMapService.LastError);
                return;
            }
            m_server = server;
            DialogResult = DialogResult.OK;
        }
    }
}
