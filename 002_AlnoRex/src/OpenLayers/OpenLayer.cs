/*
 * Hosts an OpenLayers page in an off-screen WebBrowser and supplies its rendered map and layer
 * list to the map view. A 500 ms timer drives a state machine: it waits for the network, navigates
 * to the page, and once the document has loaded applies any view request that was queued
 * meanwhile. Page script reports back through ScriptInterface.callMe, which updates the corner
 * bounds in seconds or the layer tree. GetMapImage, the timer and the script callbacks share
 * viewInfo and bounds under a lock on this instance. The page's functions are called through
 * InvokeScript only while the document is loaded.
 */
using System;
using System.Net.NetworkInformation;
using System.Drawing;
using System.Drawing.Imaging;
using System.Runtime.InteropServices;
using System.Windows.Forms;

namespace OpenLayers
{
	public class OpenLayer
	{
		/// <summary>
		/// Set by the constructor and cleared by Dispose, so it refers to the most recently created
		/// instance.
		/// </summary>
		public static OpenLayer TheOpenLayer = null;

		public bool Visible = true;
		public int MapID = 999999;

		private BrowingStates state = BrowingStates.NetworkDisabled;
		private Timer timer = null;
		private WebBrowser webBrowser = null;
		/// <summary>
		/// Four corners as latitude and longitude pairs, stored in seconds of arc.
		/// </summary>
		double[] bounds = new double[8];
		private ViewInfo viewInfo = null;

		AlnoRex.GeoLayers m_layers = new AlnoRex.GeoLayers();

		/// <summary>
		/// コンストラクタ
		/// </summary>
		public OpenLayer()
		{
			webBrowser = new WebBrowser();
			webBrowser.Width = 500;
			webBrowser.Height = 500;
			webBrowser.AllowWebBrowserDrop = false; //ドラッグ＆ドロップを無効にする
			webBrowser.IsWebBrowserContextMenuEnabled = false; //右クリックメニュー
			webBrowser.WebBrowserShortcutsEnabled = false; //ブラウザショートカットキー
			webBrowser.ScrollBarsEnabled = false;
			webBrowser.ScriptErrorsSuppressed = true; // script を表示しない

			// load the document completion callback method
			webBrowser.DocumentCompleted += webBrowser_DocumentCompleted;

			// create the state checker
			timer = new Timer();
			timer.Interval = 500;
			timer.Tick += timer_Tick;
			timer.Start();

			TheOpenLayer = this;
		}

		private void webBrowser_DocumentCompleted(object sender, WebBrowserDocumentCompletedEventArgs e)
		{
			state = BrowingStates.DocumentLoaded;
			// Replaced on every completed load, so the newly loaded page can reach callMe through
			// the scripting object.
			webBrowser.ObjectForScripting = new ScriptInterface(this);
		}

		public void Dispose()
		{
			// The timer is stopped before the browser is disposed so that no later tick navigates
			// or invokes script on it.
			if (timer != null) { timer.Stop(); timer.Dispose(); }
			if (webBrowser != null) webBrowser.Dispose();
			TheOpenLayer = null;

			AlnoRex.MapView.ActiveMapView.EventHandler = null;
		}

		#region OLE Image Capture 参照によるイメージ取得 ---------------------

		[DllImport("ole32.dll", EntryPoint = "OleDraw", CharSet = CharSet.Auto)]
		static extern int OleDraw(
			IntPtr pUnk,
			DVASPECT dwAspect,
			IntPtr hdcDraw,
			ref System.Drawing.Rectangle lprcBounds);

		enum DVASPECT
		{
			CONTENT = 1,
			THUMBNAIL = 2,
			ICON = 4,
			DOCPRINT = 8,
		}

		/// <summary>
		/// Returns null until the page has loaded. Otherwise the caller's array, which needs at
		/// least 8 elements, receives the bounds that match the captured image. The bounds are
		/// copied under the same lock the script callbacks use to write them.
		/// </summary>
		public Bitmap GetMapImage(double[] mapBounds)
		{
			if (state != BrowingStates.DocumentLoaded) return null;

			lock (this)
			{
				var ret = CaptureWebBrowserImage(webBrowser);
				if (ret != null)
				{
					for (int i = 0; i < 8; i++) mapBounds[i] = bounds[i];
				}
				return ret;
			}
		}

		/// <summary>
		/// Asks the browser's ActiveX control to draw its content into a bitmap of the browser's
		/// current size. Any failure is swallowed, so a non-null result can still be blank. The
		/// finally block releases the device context before disposing the Graphics and drops the
		/// COM reference taken above.
		/// </summary>
		Bitmap CaptureWebBrowserImage(WebBrowser browser)
		{
			Bitmap image = null;
			IntPtr pUnk = IntPtr.Zero;
			IntPtr hdc = IntPtr.Zero;
			Graphics g = null;
			try
			{
				image = new Bitmap(browser.Width, browser.Height);
				pUnk = Marshal.GetIUnknownForObject(browser.ActiveXInstance);
				g = Graphics.FromImage(image);
				hdc = g.GetHdc();
				System.Drawing.Rectangle rect = new System.Drawing.Rectangle(0, 0, image.Width, image.Height);
				OleDraw(pUnk, DVASPECT.CONTENT, hdc, ref rect);
			}
			catch { }
			finally
			{
				if (hdc != System.IntPtr.Zero) g.ReleaseHdc(hdc);
				if (g != null) g.Dispose();
				if (pUnk != System.IntPtr.Zero) Marshal.Release(pUnk);
				if (Marshal.IsComObject(browser)) Marshal.ReleaseComObject(browser);
			}
			return image;
		}

		#endregion

		enum BrowingStates
		{
			NetworkDisabled,
			NotLoaded,
			DocumentLoading,
			DocumentLoaded,
		}
		class ViewInfo
		{
			public int ViewWidth = 500;
			public int ViewHeight = 500;
			public double Lon = 0.0;
			public double Lat = 0.0;
			public int ZoomLevel = 11;

			public ViewInfo(int viewWidth, int viewHeight, double lon, double lat, int zoomLevel)
			{
				ViewWidth = viewWidth;
				ViewHeight = viewHeight;
				Lon = lon;
				Lat = lat;
				ZoomLevel = zoomLevel;
			}
		}

		[System.Runtime.InteropServices.ComVisible(true)]
		public class ScriptInterface
		{
			private OpenLayer m_openLayer = null;

			public ScriptInterface(OpenLayer openLayer)
			{
				m_openLayer = openLayer;
			}

			public void callMe(string action, string v)
			{
				if (m_openLayer != null) m_openLayer.OnOpenLayerEvent(action, v);
			}
		}

		private void timer_Tick(object sender, EventArgs e)
		{
			// Losing the network sends the state back to NetworkDisabled, so the page is navigated
			// again once the network returns.
			if (!NetworkInterface.GetIsNetworkAvailable())
			{
				this.state = BrowingStates.NetworkDisabled;
			}
			else
			{
				if (state == BrowingStates.NetworkDisabled) state = BrowingStates.NotLoaded;
				if (state == BrowingStates.NotLoaded)
				{
					string url = "http://localhost:8080/OpenLayers-2.12/examples/ssg.html";
					webBrowser.Navigate(url);
					// DocumentLoading lasts until DocumentCompleted sets DocumentLoaded; ticks in
					// between do nothing.
					state = BrowingStates.DocumentLoading;
				}
				else if (state == BrowingStates.DocumentLoaded)
				{
					lock (this)
					{
						if (viewInfo != null)
						{
							// A queued request is applied at twice its stored width and height,
							// unlike the direct path in UpdateMap. It is then cleared so that it
							// runs once.
							webBrowser.Width = 2 * viewInfo.ViewWidth;
							webBrowser.Height = 2 * viewInfo.ViewHeight;
							webBrowser.Document.InvokeScript("setCenter", new object[] { viewInfo.Lon, viewInfo.Lat, viewInfo.ZoomLevel });
							viewInfo = null;
						}
					}
				}
			}
		}

		/// <summary>
		/// JavaScript の OpenLayers から通知された表示域 (WGS84) の四隅の緯度と経度を秒単位で保持する．
		/// </summary>
		/// <param name="v"></param>
		private void OpenLayerViewAreaChanged(string v)
		{
			lock (this)
			{
				if (state == BrowingStates.DocumentLoaded)
				{
					// Strips the "lat=" and "lon=" prefixes and expects at least eight
					// comma-separated degree values, converting each one to seconds.
					string[] slist = v.Replace("lat=", "").Replace("lon=", "").Split(',');
					for (int i = 0; i < 8; i++) bounds[i] = 3600.0 * Convert.ToDouble(slist[i]);

					// When a value is smaller than the one it is compared with, a full 360 degrees
					// (1,296,000 seconds) is added to keep the span continuous. For example, 179.9
					// is 647,640 and -179.9 is -647,640, which becomes 648,360.
					if (bounds[2] < bounds[0]) bounds[2] += 1.296e6;
					if (bounds[4] < bounds[6]) bounds[4] += 1.296e6;
				}
			}
		}

		private void OnOpenLayerEvent(string action, string v)
		{
			// Action names are matched case-insensitively, and unknown actions are ignored.
			switch (action.ToLower())
			{
				case "viewchanged": OpenLayerViewAreaChanged(v); break;
				case "layers": OpenLayerLoadedLayers(v); break;
				case "featureselected": if (v != "") { } break;
				case "featuredeselected": break;
				default: break;
			}
		}

		private void OpenLayerLoadedLayers(string v)
		{
			lock (this)
			{
				// Takes a comma-separated list of names, skips empty entries, and adds each name
				// as a visible child of the root.
				string[] layers = v.Split(',');
				foreach (string layerName in layers)
				{
					if (layerName != "")
					{
						var geoLayer = new AlnoRex.GeoLayer();
						geoLayer.Name = layerName;
						geoLayer.Visible = true;
						m_layers.Root.AddChild(geoLayer);
					}
				}
			}

			// Refreshes the source view outside the lock so that its redraw can call
			// CreateContentsNode.
			var sourceView = AlnoRex.StdCtrls.GrmMainForm.MainForm.MapSourceView;
			if (sourceView != null) sourceView.UpdateContents();
		}

		#region コンテンツ表示関連の処理 ===============================================
		/// <summary>
		/// Builds the contents tree node from the layers reported by the page. Each child shows the
		/// layer name, followed by the title in brackets when one is set.
		/// </summary>
		public AlnoRex.MapSourceNode CreateContentsNode()
		{
			AlnoRex.MapSourceNode node = new AlnoRex.MapSourceNode();
			node.Checked = true;
			node.MapID = MapID;
			node.LayerID = 1;
			node.Text = "OpenLayers";
			node.ShowPin = false; // 地図を描くには、凡例がPinのままだが、コンテンツPinは消す。

			var layers = m_layers.Root;
			for (int i = 0; i < layers.ChildCount; i++)
			{
				AlnoRex.GeoLayer layer = layers.GetChildByIndex(i);
				string text = layer.Name;
				if (layer.Title.Length != 0) text += " [ " + layer.Title + " ] ";

				AlnoRex.MapSourceContentsNode subnode = new AlnoRex.MapSourceContentsNode();
				subnode.Text = text;
				subnode.MapID = MapID;
				subnode.LayerID = layer.ID;
				subnode.Checked = layer.Visible;
				subnode.Parent = node.ContentsNode;
				subnode.ShowCheck = true;
				subnode.ShowIcon = false;
				subnode.ShowLegend = true;

				node.ContentsNode.ChildNodes.Add(subnode);
			}
			return node;
		}
		public void DrawContentsNode(AlnoRex.MapSourceNode node, Graphics g, int top, int width)
		{
			node.Bounds.X = 0;
			node.Bounds.Y = top;
			node.Bounds.Width = width;
			// The node starts one row high. When it is expanded, each child is placed below the
			// previous one and the height grows to cover them all.
			node.Bounds.Height = AlnoRex.MapSourceNode.DefaultNodeHeight;

			Bitmap iNode = AlnoRex.Properties.Resources.WmsMap32;
			Bitmap iLegend = AlnoRex.Properties.Resources.ImageLegend16;
			node.DrawNode(g, iNode, iLegend);
			iNode.Dispose();

			if (node.IsExpand)
			{
				int indent = AlnoRex.MapSourceContentsNode.DefaultNodeIndent;
				int cy = node.Bounds.Bottom;
				foreach (AlnoRex.MapSourceContentsNode subNode in node.ContentsNode.ChildNodes)
				{
					subNode.Bounds.X = indent;
					subNode.Bounds.Y = cy;
					subNode.Bounds.Height = AlnoRex.MapSourceContentsNode.DefaultNodeHeight;
					subNode.DrawNode(g, null, iLegend);
					cy = subNode.Bounds.Bottom;
				}
				node.Bounds.Height = cy - node.Bounds.Top;
			}
			iLegend.Dispose();
		}
		public void OnContentsMouseClick(AlnoRex.MapSourceNode node, MouseEventArgs e)
		{
			AlnoRex.MapSourceContentsNode.HitPlaces hitPlace = AlnoRex.MapSourceContentsNode.HitPlaces.NotHit;
			AlnoRex.MapSourceContentsNode hit = node.ContentsNode.GetHitNode(e.X, e.Y, ref hitPlace);
			if (hit == null) return;

			if (hitPlace == AlnoRex.MapSourceContentsNode.HitPlaces.CheckBox)
			// コンテンツノードの CheckBoxがヒットしているか否か調べている
			{
				if (e.Button == MouseButtons.Left)
				// クリックで発生する二つのイベント EventArgsの Buttonプロパティから 左クリック かどうかを判定
				{
					hit.Checked = !hit.Checked;
					// Passes the node's display text as the layer name and the new state as the
					// strings "true" or "false".
					webBrowser.Document.InvokeScript("setLayerVisibleByName", new object[] { hit.Text, hit.Checked.ToString().ToLower() });
					AlnoRex.MapView.ActiveMapView.Redraw();
				}
			}
		}
		public void OnContentsMouseDoubleClick(AlnoRex.MapSourceNode node, MouseEventArgs e)
		{
		}
		#endregion ---------------------------------------------------

		#region 表示のための外部インターフェイス -----------------------

		/// <summary>
		/// Once the page has loaded, the view is applied immediately. Before that, only the latest
		/// request is kept, replacing any earlier one, and the timer applies it after loading.
		/// </summary>
		public void UpdateMap(int width, int height, double lonDeg, double latDeg, int zoomLevel)
		{
			if (state == BrowingStates.DocumentLoaded)
			{
				webBrowser.Width = width;
				webBrowser.Height = height;
				webBrowser.Document.InvokeScript("setCenter", new object[] { lonDeg, latDeg, zoomLevel });
			}
			else
			{
				lock (this)
				{
					viewInfo = new ViewInfo(width, height, lonDeg, latDeg, zoomLevel);
				}
			}
		}
		/// <summary>
		/// 右クリックによるポイント登録
		/// </summary>
		/// <param name="e"></param>
		public void ClickOnMap(MouseEventArgs e)
		{
			if (state == BrowingStates.DocumentLoaded)
			{
				AlnoRex.MapView m = AlnoRex.MapView.ActiveMapView;

				PointF pt = m.ScreenToSystem(e.X, e.Y);
				// Dividing by 3600 turns the view's coordinates into the degrees the page expects,
				// which matches the seconds used in bounds.
				string lon = (pt.X / 3600f).ToString();
				string lat = (pt.Y / 3600f).ToString();

				webBrowser.Document.InvokeScript("clickOnMap", new object[] { lon, lat });
				m.Redraw();
			}
		}
		/// <summary>
		/// ポイント登録（指定）
		/// </summary>
		/// <param name="lonDegWGS84"></param>
		/// <param name="latDegWGS84"></param>
		public void SearchMap(double lonDegWGS84, double latDegWGS84)
		{
			if (state == BrowingStates.DocumentLoaded)
			{
				AlnoRex.MapView m = AlnoRex.MapView.ActiveMapView;

				webBrowser.Document.InvokeScript("clickOnMap", new object[] { lonDegWGS84, latDegWGS84 });
				m.Redraw();
			}
		}
		public void SearchMap()
		{
			if (state == BrowingStates.DocumentLoaded)
			{
				string lon = "8";
				string lat = "160";

				// Sends fixed coordinate strings to the page's searchMap function.
				webBrowser.Document.InvokeScript("searchMap", new object[] { lon, lat });
			}
		}

		#endregion ----------------------------------

	}
}
