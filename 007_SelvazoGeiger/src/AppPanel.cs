/*
 * Side panel that loads Geiger log text files as map markers and removes them again. The open
 * button builds a GeigerLogMarker from the chosen file, adds it to the active map view and moves
 * the view to its first point, and the clear button disposes every such marker.
 * GeigerLogMarkerOperationHandler sends map clicks to those markers so that a hit point is shown
 * by GeigerPointInfoSkin.
 */
using System;
using System.Drawing;
using System.Windows.Forms;

using AlnoRex;
using AlnoRex.Coordinate;
using AlnoRex.Markers;

namespace SelvazoGeiger
{
	public partial class AppPanel : UserControl
	{
		private AppWorksMain m_appWorks = null;

		public AppPanel()
		{
			InitializeComponent();
		}

		public AppWorksMain AppWorks
		{
			set { m_appWorks = value; }
		}

		private void Form_Load(object sender, EventArgs e)
		{
		}

		/// <summary>
		/// Config key holding the folder of the last log that loaded successfully, so the next
		/// dialog opens there if that folder still exists.
		/// </summary>
		private const string ctLastOpenFolder = "GeigerLogLastOpenFolder";

		private void buttonOpen_Click(object sender, EventArgs e)
		{
			string fname = null;

			using (OpenFileDialog fd = new OpenFileDialog())
			{
				fd.Filter = "txtファイル(*.txt)|*.txt";
				fd.Multiselect = false;

				if (GIS.AppConfig.Contains(ctLastOpenFolder))
				{
					string init = GIS.AppConfig[ctLastOpenFolder];
					if (System.IO.Directory.Exists(init))
						fd.InitialDirectory = init;
				}

				if (fd.ShowDialog() != DialogResult.OK)
					return;

				fname = fd.FileName;
			}

			GeigerLogMarker marker = new GeigerLogMarker();
			if (marker.Load(fname))
			{
				// The folder is remembered only after Load succeeds.
				GIS.AppConfig.Update(ctLastOpenFolder, System.IO.Path.GetDirectoryName(fname));
				MapView view = MapView.ActiveMapView;
				view.Markers.Add(marker);
				// A file with a valid header but no usable rows is still added as a marker, but
				// the view is not moved.
				if (marker.Points.Count > 0)
				{
					view.ViewArea.X = marker.Points[0].X;
					view.ViewArea.Y = marker.Points[0].Y;
					view.Redraw();
				}
			}
		}

		private void buttonClear_Click(object sender, EventArgs e)
		{
			MapView view = MapView.ActiveMapView;
			if (view != null)
			{
				for (int i = 0; i < view.Markers.Count; i++)
				{
					if (view.Markers[i] is GeigerLogMarker)
					{
						GeigerLogMarker marker = (GeigerLogMarker)view.Markers[i];
						marker.Dispose();
						view.Markers.RemoveAt(i);
						// Step back after RemoveAt so the element that slid into index i is not
						// skipped.
						i--;
					}
				}
				view.Redraw();
			}
		}
	}

	public class GeigerLogMarkerOperationHandler : MapViewDefaultEventHandler
	{
		public GeigerLogMarkerOperationHandler()
		{
		}

		public override void OnStart(string args)
		{
			base.OnStart(args);
		}

		public override void OnExit()
		{
			base.OnExit();
		}

		public override void OnClick(object sender, MouseEventArgs e)
		{
			MapView view = MapView.ActiveMapView;
			if (view != null)
			{
				if (GeigerPointInfoSkin.TheSkin != null)
				{
					// The selection is cleared before the markers are asked, so a click that hits
					// no point leaves the info box hidden. The first marker that claims the click
					// ends the search.
					GeigerPointInfoSkin.TheSkin.Point = null;
				}

				foreach (GeoMarker marker in view.Markers)
				{
					if (marker is GeigerLogMarker)
					{
						GeigerLogMarker m = (GeigerLogMarker)marker;
						if (m.OnClick(e))
						{
							view.Redraw();
							return;
						}
					}
				}
			}

			base.OnClick(sender, e);
		}
	}
}
