/*
 * Adds a map-view command that turns the current track log into an editable polyline. OnStart
 * shows a guide message and a Linearize button. Clicking the button first checks that the current
 * map source is a TrkMapSource and then asks where to save. It writes the track points as one
 * polyline shapefile in WorldJGD2000 coordinates, saves a GmiFile for that path, and opens the
 * result as a new map source bound to the active view. OnExit removes the guide and redraws.
 */
using System;
using System.Collections.Generic;
using System.Text;
using System.IO;
using AlnoRex.Coordinate;
using AlnoRex.DataConvert.Shape;
using AlnoRex.Markers;

namespace AlnoRex.Commands.Edit
{
	public class EditTrackOperationHandler : MapViewDefaultEventHandler
	{
		public EditTrackOperationHandler()
		{
		}
		
		public override void OnStart(string args) {
			bool jp = GIS.IsLangJp;

			MapView view = MapView.ActiveMapView;
			view.ShowGuideButton(0, jp ? "ライン化" : "Linearize", new EventHandler(GuideButtonClick));
			UpdateGuideMessage();
			
			base.OnStart(args);
		}
		
		public override void OnExit() {
			MapView.ActiveMapView.HideGuide();
			MapView.ActiveMapView.Redraw();
			base.OnExit();
		}
		
		private void UpdateGuideMessage() {
			bool jp = GIS.IsLangJp;
			
			string msg = "";
			string submsg = "";
			msg = jp ? "トラックログを編集するには、[ライン化]ボタンを押してポリライン化してください。" : "Make polyline by pushing [Linearize] button to edit track logs.";
			submsg = jp ? "[ESC]キーでコマンドを終了します。" : "Exit with [ESC] key.";
			MapView.ActiveMapView.ShowGuide(msg, submsg);
		}
		
		private void GuideButtonClick(object sender, EventArgs e) {
			bool jp = GIS.IsLangJp;
			MapSource ms = GIS.Maps.Current;
			if (ms == null || !(ms is TrkMapSource)) {
				string msg = jp ?
					"地図データが選択されていないか、選択されている地図データがトラックログではありません。" :
					"No map data is selected, or selected map data is not for track logs.";
				System.Windows.Forms.MessageBox.Show(msg);
			} else {
				// Drops the map file's extension and appends a suffix, so data\track.gpx proposes
				// data\trackLine.shp.
				string path = Path.ChangeExtension(ms.MapFile, null) + "Line.shp";
				System.Windows.Forms.SaveFileDialog dlg = new System.Windows.Forms.SaveFileDialog();
				dlg.InitialDirectory = Path.GetDirectoryName(path);
				dlg.FileName = path;
				if (dlg.ShowDialog() == System.Windows.Forms.DialogResult.OK) {
					path = dlg.FileName;
					ShapeFileWriter wr = new ShapeFileWriter(path);
					wr.DbfHeader.RecordCount = 0;
					TrackPointsMarker trkmarker = ((TrkMapSource)ms).TrackMarker;
					// With no marker, the shapefile is still closed with no entity, described by
					// the GmiFile and opened.
					if (trkmarker != null) {
						GeoTransrator conv = new GeoTransrator(GIS.SystemCoord, GeoCoords.WorldJGD2000);
				
						List<double> pts = new List<double>();
						double x = 0, y = 0;
						double prevx = 0, prevy = 0;
					
						foreach (AlnoRex.DataConvert.GPS.GpsPoint gpsPoint in trkmarker.GpsPoints) {
							conv.Convert(gpsPoint.X, gpsPoint.Y, ref x, ref y);
							// A point is skipped only when it converts to the same position as the
							// point just kept. The count check keeps the first point even when it
							// lands at (0, 0).
							if (pts.Count > 0 && x == prevx && y == prevy) continue;
							pts.Add(x);
							pts.Add(y);
							prevx = x;
							prevy = y;
						}
				
						ShpPolyLine line = new ShpPolyLine();
						// pts holds x and y alternately, so the point count is half its length.
						line.AddPoints(pts.Count / 2, pts.ToArray());
						wr.WriteEntity(line);
					}

					wr.Close();
					GmiFile gmi = new GmiFile(path);
					gmi.MapName = Path.GetFileNameWithoutExtension(path);
					// Records the system the points were converted into, not the system coordinate
					// they came from.
					gmi.MapCoord = GeoCoords.WorldJGD2000;
					gmi.Save(path);

					// Open
					int selIndex = GIS.Maps.OpenMapSource(path, new MapOpenOptions());
					MapView.ActiveMapView.BindMapSource(selIndex);
					GIS.AppMainForm.MapSourceView.UpdateContents();
					MapView.ActiveMapView.Redraw();
				}
				// Reached after both OK and cancel, so the dialog is released either way.
				dlg.Dispose();
			}
		}

	}
}
