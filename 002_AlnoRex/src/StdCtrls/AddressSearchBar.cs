/*
 * Toolbar control that geocodes the typed address through a public web geocoding API and centres
 * the active map on the result. The search runs synchronously on the UI thread. It sends the
 * escaped address, loads the XML reply and takes lng and lat from the first coordinate element. It
 * then converts them from WGS84 to the system coordinate system and redraws the map.
 */
using System;
using System.Windows.Forms;
using System.Net;
using System.Xml;
using System.IO;

namespace AlnoRex.StdCtrls {
    public partial class AddressSearchBar : UserControl
    {
        public AddressSearchBar() {
            InitializeComponent();
            if (!GIS.IsLangJp) {
                this.label1.Text = "Address:";
                this.buttonSearch.Text = "Search";
            }
        }

        private void Ctrl_Load(object sender, System.EventArgs e) {

        }

        private void buttonSearch_Click(object sender, EventArgs e) {
            // Empty input does nothing, but text made only of spaces is still sent.
            if (this.textBoxAddress.Text == "") return;

            // 検索文字列をエンコード
            String URLString = "http://www.geocoding.jp/api/?v=1.1&q=" + Uri.EscapeDataString(textBoxAddress.Text);
            WebRequest wreq = WebRequest.Create(URLString);
            WebResponse wres = wreq.GetResponse();
            Stream str = wres.GetResponseStream();
            XmlDocument xml = new XmlDocument();
            // Both resolvers are cleared, so DTDs or external entities named in the reply are not
            // fetched.
            xml.XmlResolver = null;
            XmlTextReader xtr = new System.Xml.XmlTextReader(str);
            xtr.XmlResolver = null;
            xml.Load(xtr);
            xtr.Close();
            wres.Close();

            // XML定義からcoordinateノード取得
            XmlNodeList list = xml.GetElementsByTagName("coordinate");
            if (list.Count > 0)
            {
                double px = 0.0, py = 0.0;

                XmlNode node = list[0];
                foreach (System.Xml.XmlNode cnode in node.ChildNodes)
                {
                    if (cnode.Name == "lng")
                        px = Convert.ToDouble(cnode.InnerText);
                    else if (cnode.Name == "lat")
                        py = Convert.ToDouble(cnode.InnerText);
                }
                

                // A zero longitude or latitude, including one missing from the reply, is treated
                // as no result, and the view is left unchanged.
                if (px != 0 && py != 0)
                {
                    Coordinate.GeoTransrator transrator = new Coordinate.GeoTransrator(Coordinate.GeoCoords.WGS84, GIS.SystemCoord);
                    transrator.Convert(ref px, ref py);
                    MapView mapView = MapView.ActiveMapView;
                    mapView.ViewArea.X = px;
                    mapView.ViewArea.Y = py;
                    mapView.Redraw();


                }
            }

        }
    }
}
