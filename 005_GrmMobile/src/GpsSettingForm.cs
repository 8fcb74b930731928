/*
 * Lets the user choose how to connect to a GPS: a serial port, a baud rate, a track interval and a
 * save folder, or the built-in GPS. The constructor fills the port list and default selections and
 * switches the labels to English when the UI language is not Japanese. Callers read and write the
 * choices through the Selected* and UseInnerGPS properties, which match against the items already
 * in each combo box. The scan button probes every port through GPS.CheckGpsPort while keeping the
 * UI responsive, and replaces the port list with the ports that answer. Each control's MouseEnter
 * handler writes a hint into labelGuide.
 */
using System;
using System.Collections;
using System.Windows.Forms;
using System.IO.Ports;

using AlnoRex;
using AlnoRex.Coordinate;

namespace GrmMobile {
    public partial class GpsSettingForm : Form {
        public GpsSettingForm() {
            InitializeComponent();

            //ポート一覧
            string[] ports = SerialPort.GetPortNames();
            // Port names have trailing non-digit characters removed before they are listed, so the
            // names shown end in the port number.
            comboBoxPort.Items.Clear();
            for (int i = 0; i < ports.Length; i++) {
                string p = ports[i];
                // For example, "COM12ab" loses 'b' and then 'a' and becomes "COM12". A name with
                // no digits at all is trimmed down to an empty string and is still added.
                while (p.Length > 0) {
                    char c = p[p.Length - 1];
                    if (Char.IsDigit(c))
                        break;
                    p = p.TrimEnd(c);
                }
                comboBoxPort.Items.Add(p);
            }
            // With no serial ports the port list stays empty and nothing is selected.
            if (comboBoxPort.Items.Count > 0)
                comboBoxPort.SelectedIndex = 0;
            comboBoxBaudRate.SelectedIndex = 0;
            // Index 3 is "5[秒]", so the default track interval is 5 seconds; the baud rate
            // defaults to the first item, 4800.
            comboBoxTrackInterval.SelectedIndex = 3;

            //日本語か英語か
            bool localJapanese = GIS.Localizer.IsLangJp;

            // Japanese is the designer text, so only the non-Japanese case needs new captions.
            if (!localJapanese) {
                this.Text = "GPS settings";
                this.labelGuide.Text = "Specify GPS connection conditions.";
                this.label1.Text = "Port";
                this.label2.Text = "Baudrate";
                this.label4.Text = "Tracknterval";
                this.label3.Text = "Save folder";
                this.buttonScanPort.Text = "Scan";
                this.buttonOK.Text = "Connect";
                this.buttonCancel.Text = "Cancel";

                // The interval items are rewritten in place, and SelectedTrackInterval accepts
                // both the Japanese and English unit suffixes.
                for (int i = 0; i < comboBoxTrackInterval.Items.Count; i++) {
                    string oldItem = (string)comboBoxTrackInterval.Items[i];
                    this.comboBoxTrackInterval.Items[i] = oldItem.Replace("[秒]", "[sec]").Replace("[分]", "[min]");
                }
            }
        }

        private void GpsSettingForm_Load(object sender, EventArgs e) {
        }

        public bool UseInnerGPS {
            get{
                return checkBoxUseInnerGPS.Checked;
            }
            set {
                this.checkBoxUseInnerGPS.Checked=value;
            }
        }

        public string SelectedPortName
        {
            get
            {
                return this.comboBoxPort.Text;
            }
            set
            {
                // Matching ignores case; if no item matches, the current selection is left as it
                // was.
                for (int i = 0; i < this.comboBoxPort.Items.Count; i++)
                {
                    if (this.comboBoxPort.GetItemText(this.comboBoxPort.Items[i]).ToLower() == value.ToLower())
                    {
                        this.comboBoxPort.SelectedIndex = i;
                        return;
                    }
                }
            }
        }
        public int SelectedBaudRate
        {
            get
            {
                return Convert.ToInt32(this.comboBoxBaudRate.Text);
            }
            set
            {
                for (int i = 0; i < this.comboBoxBaudRate.Items.Count; i++)
                {
                    if (Convert.ToInt32(this.comboBoxBaudRate.GetItemText(this.comboBoxBaudRate.Items[i])) == value)
                    {
                        this.comboBoxBaudRate.SelectedIndex = i;
                        return;
                    }
                }
            }
        }
        /// <summary>
        /// 位置トラック記録の記録間隔[msec]
        /// </summary>
        public int SelectedTrackInterval
        {
            get
            {
                string text = this.comboBoxTrackInterval.Text;
                // For example, "5[秒]" splits into "5" and "秒]"; the unit becomes "秒", s is 1000,
                // and the result is 5000 ms. "1[分]" gives 60000. An unknown unit leaves s at 1, so
                // the number is returned unchanged.
                string[] items = text.Split('[');
                items[1] = items[1].TrimEnd(']');
                int s=1;
                if (items[1] == "秒" || items[1]=="sec")
                    s = 1000;
                else if (items[1] == "分"||items[1]=="min")
                    s = 60000;
                int n = Convert.ToInt32(items[0]);
                return n* s;
            }
            set
            {
                string s = "";
                // Values below one second are ignored. At 60000 or above the value is turned into
                // whole minutes, so 90000 becomes "1[分]".
                if (value < 1000)
                    return;
                else if (value < 60000)
                    s = string.Format("{0}[秒]",value/1000);
                else
                    s = string.Format("{0}[分]", value / 60000);

                // The search text is localised the same way as the items, because the match below
                // is exact.
                if (!GIS.Localizer.IsLangJp)
                    s = s.Replace("[秒]","[sec]").Replace("[分]","[min]");

                // A value with no matching item, such as 45000 ("45[秒]"), leaves the selection
                // unchanged.
                for (int i = 0; i < this.comboBoxTrackInterval.Items.Count; i++)
                {
                    if (this.comboBoxTrackInterval.GetItemText(this.comboBoxTrackInterval.Items[i]) == s)
                    {
                        this.comboBoxTrackInterval.SelectedIndex = i;
                        return;
                    }
                }
            }
        }

        public string SelectedSaveFolder {
            get {
                return textBoxSaveFolder.Text;
            }
            set {
                this.textBoxSaveFolder.Text = value;
            }
        }

        /// <summary>
        /// Set when the scan button is clicked again during a scan; the scan loop checks it after
        /// each port.
        /// </summary>
        private bool m_stopScan = false;

        private void buttonScanPort_Click(object sender, EventArgs e)
        {
            bool localJapanese = GIS.Localizer.IsLangJp;
            Button b = (Button)sender;
            // The button's own caption marks a scan in progress, so a click during a scan only
            // asks the loop to stop.
            if (b.Text == "中断する" || b.Text == "Abort")
            {
                m_stopScan = true;
                return;
            }
            string BUTTON_TEXT = b.Text;
            b.Text = localJapanese ? "中断する" : "Abort";
            // The scan runs on the UI thread, so the new caption and the disabled controls are
            // repainted by hand before the loop blocks.
            b.Update();
            m_stopScan = false;
            // Only the scan button stays enabled, so a second click can still reach this handler
            // and abort the scan.
            foreach (object o in this.Controls)
            {
                Control ctrl = (Control)o;
                if (ctrl == b || ctrl is Label)
                    continue;
                ctrl.Enabled = false;
            }
            this.Update();

            int baudrate = this.SelectedBaudRate;

            //ポート一覧
            string[] ports = SerialPort.GetPortNames();
            ArrayList list = new ArrayList();
            for (int i = 0; i < ports.Length; i++)
            {
                string p = ports[i];
                while (p.Length > 0)
                {
                    char c = p[p.Length - 1];
                    if (Char.IsDigit(c))
                        break;
                    p = p.TrimEnd(c);
                }
                // The same trailing-character trimming as the constructor is applied, so the names
                // probed match the names listed.
                labelGuide.Text = localJapanese ? string.Format("ポート {0} をスキャンしています...", p) : string.Format("Scanning Port {0}...", p);
                labelGuide.Update();
                if (GPS.CheckGpsPort(p, baudrate) == GPS.CheckPortResults.GpsPort)
                    list.Add(p);
                // Pumping messages here lets the abort click run re-entrantly and set m_stopScan
                // before the next port.
                Application.DoEvents();
                if (m_stopScan)
                    break;
            }
            // Every control in Controls is enabled again once the scan ends or is aborted.
            foreach (object o in this.Controls)
            {
                Control ctrl = (Control)o;
                ctrl.Enabled = true;
            }
            // The port list is replaced only when at least one GPS port was found; otherwise the
            // earlier list is kept.
            if (list.Count > 0)
            {
                this.comboBoxPort.Items.Clear();
                foreach (object o in list)
                {
                    string p = (string)o;
                    this.comboBoxPort.Items.Add(p);
                }
                this.comboBoxPort.SelectedIndex = 0;
                labelGuide.Text = this.comboBoxPort.Items.Count + (localJapanese ? "個のGPSポートが見つかりました。" : " GPS ports are found.");
                labelGuide.Update();
            }
            else
            {
                labelGuide.Text = localJapanese ? "有効なGPSポートは見つかりませんでした。" : "Enable GPS port not found.";
                labelGuide.Update();
            }
            // The caption saved before the scan is restored, which also ends the in-progress state
            // that the caption marks.
            b.Text = BUTTON_TEXT;
        }

        /// <summary>
        /// Any sender without its own case below gets the general guide text.
        /// </summary>
        private void Ctrl_MouseEnter(object sender, EventArgs e) {
            bool localJapanese = GIS.Localizer.IsLangJp;
            string text = localJapanese ? "GPSに接続する条件を指定してください。" : "Specify GPS connection conditions.";
            if (sender == comboBoxPort) {
                text = localJapanese ? "GPS接続に使用するCOMポートを選択してください。" : "Select a port connected with GPS."; 
            }
            else if (sender==comboBoxBaudRate) {
                text = localJapanese ? "通信速度を選択してください。" : "Select communication speed."; 
            }
            else if (sender == comboBoxTrackInterval) {
                text = localJapanese ? "トラッキングの際に位置データを記録する時間間隔を選択してください。" : "Select interval of tracking data."; 
            }
            else if (sender == buttonScanPort) {
                text = localJapanese ? "現在利用可能なGPSポートをスキャンします(少し時間がかかります)。" : "Scan GPS ports."; 
            }
            else if (sender == textBoxSaveFolder || sender == buttonSelectSaveFolder) {
                text = localJapanese ? "トラックデータを保存するフォルダを指定します。" : "Select a folder to save tracking data."; 
            }
            else if (sender == buttonOK) {
                text = localJapanese ? "指定された条件でGPSに接続します。" : "Connect to GPS"; 
            }
            else if (sender == buttonCancel) {
                text = localJapanese ? "このウィンドウを閉じます。" : "Close this form"; 
            }

            labelGuide.Text = text;
        }

        private void buttonSelectSaveFolder_Click(object sender, EventArgs e) {
            FolderBrowserDialog dlg = new FolderBrowserDialog();
            // The dialog starts at the current folder, and the text box changes only when the user
            // presses OK.
            dlg.SelectedPath = textBoxSaveFolder.Text;
            if(dlg.ShowDialog()==DialogResult.OK)
                this.textBoxSaveFolder.Text = dlg.SelectedPath;
            dlg.Dispose();
        }

        /// <summary>
        /// Checking the box disables the port, baud-rate and scan controls; unchecking enables them
        /// again.
        /// </summary>
        private void checkBoxUseInnerGPS_CheckedChanged(object sender, EventArgs e) {
            //内臓GPS使用にチェックを入れたら他の位置取得源は使えないようにする
            foreach (Control c in new Control[] { 
                this.comboBoxPort,this.comboBoxBaudRate,this.buttonScanPort 
            }) {
                c.Enabled = !checkBoxUseInnerGPS.Checked;
            }
        }
    }
}
