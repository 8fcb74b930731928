using System;
using System.Collections;
using System.Drawing;
using System.IO;
using System.IO.Compression;
using System.Linq;
using AlnoRex;
using AlnoRex.Coordinate;
using AlnoRex.DataConvert.Archives;
using AlnoRex.DataConvert.DEM;
using AlnoRex.DataConvert.GARMIN;
using AlnoRex.DataConvert.Shape;
using AlnoRex.DataConvert.ZaldaVio;
using Xunit;

namespace AlnoRex.Tests
{
	// The program's own file formats: .gmi sidecar, .prj, GPX to shape files, zip (KMZ), DMX
	// heights and J-STIMS records. Each test writes its files into its own temp folder.
	public class FormatTests : IDisposable
	{
		private readonly string m_dir = Path.Combine(Path.GetTempPath(), "FormatTests_" + Guid.NewGuid().ToString("N"));

		public FormatTests()
		{
			Directory.CreateDirectory(m_dir);
		}

		public void Dispose()
		{
			try { Directory.Delete(m_dir, true); } catch { }
		}

		private string PathOf(string name)
		{
			return Path.Combine(m_dir, name);
		}

		[Fact]
		public void GmiSavedIsReadBack()
		{
			string map = PathOf("roads.shp");
			Assert.False(GmiFile.IsExistGmiFile(map));

			GmiFile gmi = new GmiFile(map);
			gmi.MapName = "roads";
			gmi.MapCoord = new GeoCoord(GeoCoordTypes.Japan19W, 9, Units.m);
			gmi.Intention = "GpsTargetPlace";
			gmi.HomeView = new ViewArea();
			gmi.HomeView.X = 503301.123456789;
			gmi.HomeView.Y = 128654.987654321;
			gmi.HomeView.Scale = 25000;
			gmi.HomeView.Angle = 12.5;
			gmi.Legend = new GeoLegend(GeoObjTypes.Lin);
			gmi.Legend.PenColor = Color.DimGray;
			gmi.Legend.PenWidth = 3;
			GeoLegend attr = new GeoLegend(GeoObjTypes.Str);
			attr.Name = "NAME";
			attr.TextSize = 10;
			gmi.AttrLegends.Add(attr);
			gmi.Save(map);

			Assert.True(GmiFile.IsExistGmiFile(map));
			GmiFile read = new GmiFile(map);
			Assert.Equal("roads", read.MapName);
			Assert.Equal("GpsTargetPlace", read.Intention);
			Assert.Equal(GeoCoordTypes.Japan19W, read.MapCoord.Coord);
			Assert.Equal(9, read.MapCoord.Zone);
			Assert.Equal(Units.m, read.MapCoord.Unit);
			Assert.Equal(503301.123456789, read.HomeView.X);
			Assert.Equal(128654.987654321, read.HomeView.Y);
			Assert.Equal(25000, read.HomeView.Scale);
			Assert.Equal(12.5, read.HomeView.Angle);
			Assert.Equal(GeoObjTypes.Lin, read.Legend.LegendType);
			Assert.Equal(Color.DimGray.ToArgb(), read.Legend.PenColor.ToArgb());
			Assert.Equal(3, read.Legend.PenWidth);
			Assert.Single(read.AttrLegends);
			Assert.Equal("NAME", read.AttrLegends[0].Name);
			Assert.Equal(GeoObjTypes.Str, read.AttrLegends[0].LegendType);
			Assert.Equal(10, read.AttrLegends[0].TextSize);
		}

		// A map without a sidecar reads as empty: no coordinate system, no home view, a legend of
		// type Non (the callers then build a default legend).
		[Fact]
		public void GmiAbsentReadsEmpty()
		{
			GmiFile gmi = new GmiFile(PathOf("none.shp"));
			Assert.Null(gmi.MapCoord);
			Assert.Null(gmi.HomeView);
			Assert.Equal("", gmi.Intention);
			Assert.Equal(GeoObjTypes.Non, gmi.Legend.LegendType);
			Assert.Empty(gmi.AttrLegends);
		}

		[Fact]
		public void PrjRoundTrip()
		{
			GeoCoord[] coords = {
				GeoCoords.WGS84,
				new GeoCoord(GeoCoordTypes.WorldJGD2000, Units.Second),
				new GeoCoord(GeoCoordTypes.TokyoDatum, Units.Degree),
				new GeoCoord(GeoCoordTypes.Japan19W, 9, Units.m),
				new GeoCoord(GeoCoordTypes.Japan19J, 2, Units.km),
				new GeoCoord(GeoCoordTypes.UTM, 54, Units.m),
				new GeoCoord(GeoCoordTypes.GTM, Units.m) };
			string shp = PathOf("area.shp");
			foreach (GeoCoord coord in coords) {
				ShapeProjectionFile prj = new ShapeProjectionFile(shp);
				prj.MapCoord = coord;
				prj.Save();
				GeoCoord read = new ShapeProjectionFile(shp).MapCoord;
				Assert.NotNull(read);
				Assert.Equal(coord.ToFileSaveString(), read.ToFileSaveString());
			}
		}

		// Zone IX's origin (36N, 139 deg 50 min E) is written as the projection's parameters, and
		// a .prj written by another tool for that zone (JGD2011) reads as the same system.
		[Fact]
		public void PrjJapanZoneParameters()
		{
			string shp = PathOf("zone9.shp");
			ShapeProjectionFile prj = new ShapeProjectionFile(shp);
			prj.MapCoord = new GeoCoord(GeoCoordTypes.Japan19W, 9, Units.m);
			prj.Save();
			string wkt = File.ReadAllText(PathOf("zone9.prj"));
			Assert.Contains("PARAMETER[\"Central_Meridian\",139.8333333333]", wkt);
			Assert.Contains("PARAMETER[\"Latitude_Of_Origin\",36]", wkt);
			Assert.Contains("PARAMETER[\"Scale_Factor\",0.9999]", wkt);

			File.WriteAllText(PathOf("other.prj"),
				"PROJCS[\"JGD_2011_Japan_Zone_9\",GEOGCS[\"GCS_JGD_2011\",DATUM[\"D_JGD_2011\",SPHEROID[\"GRS_1980\",6378137.0,298.257222101]]," +
				"PRIMEM[\"Greenwich\",0.0],UNIT[\"Degree\",0.0174532925199433]],PROJECTION[\"Transverse_Mercator\"]," +
				"PARAMETER[\"False_Easting\",0.0],PARAMETER[\"False_Northing\",0.0],PARAMETER[\"Central_Meridian\",139.833333333333]," +
				"PARAMETER[\"Scale_Factor\",0.9999],PARAMETER[\"Latitude_Of_Origin\",36.0],UNIT[\"Meter\",1.0]]");
			GeoCoord read = new ShapeProjectionFile(PathOf("other.shp")).MapCoord;
			Assert.Equal(GeoCoordTypes.Japan19W, read.Coord);
			Assert.Equal(9, read.Zone);
			Assert.Equal(Units.m, read.Unit);
		}

		// No .prj, or one in a system GeoCoord does not offer (a Lambert projection), gives null:
		// the caller then asks through the import wizard.
		[Fact]
		public void PrjAbsentOrUnknownIsNull()
		{
			Assert.Null(new ShapeProjectionFile(PathOf("none.shp")).MapCoord);
			File.WriteAllText(PathOf("lcc.prj"),
				"PROJCS[\"WGS_1984_Lambert\",GEOGCS[\"GCS_WGS_1984\",DATUM[\"D_WGS_1984\",SPHEROID[\"WGS_1984\",6378137.0,298.257223563]]," +
				"PRIMEM[\"Greenwich\",0.0],UNIT[\"Degree\",0.0174532925199433]],PROJECTION[\"Lambert_Conformal_Conic\"]," +
				"PARAMETER[\"Central_Meridian\",135.0],UNIT[\"Meter\",1.0]]");
			Assert.Null(new ShapeProjectionFile(PathOf("lcc.shp")).MapCoord);
		}

		// Job C6: a GPX with one track of three points and two waypoints becomes a track-log point
		// shape file (WGS84) and a place-information point shape file (JGD2000), each with its .gmi.
		[Fact]
		public void GpxBecomesShapeFiles()
		{
			string gpx = PathOf("walk.gpx");
			File.WriteAllText(gpx,
				"<?xml version=\"1.0\" encoding=\"UTF-8\"?>\n" +
				"<gpx version=\"1.1\" creator=\"test\" xmlns=\"http://www.topografix.com/GPX/1/1\">\n" +
				" <wpt lat=\"35.6812\" lon=\"139.7671\"><ele>3.5</ele><time>2020-01-02T03:00:00Z</time><name>Station</name><cmt>start</cmt></wpt>\n" +
				" <wpt lat=\"35.6586\" lon=\"139.7454\"><name>Tower</name></wpt>\n" +
				" <trk><name>walk</name><trkseg>\n" +
				"  <trkpt lat=\"35.6812\" lon=\"139.7671\"><ele>3.0</ele><time>2020-01-02T03:04:05Z</time></trkpt>\n" +
				"  <trkpt lat=\"35.6700\" lon=\"139.7600\"><ele>4.0</ele><time>2020-01-02T03:14:05Z</time></trkpt>\n" +
				"  <trkpt lat=\"35.6586\" lon=\"139.7454\"><ele>5.0</ele><time>2020-01-02T03:24:05Z</time></trkpt>\n" +
				" </trkseg></trk>\n" +
				"</gpx>\n");

			GpxFileReader reader = new GpxFileReader(gpx);
			Assert.Single(reader.Tracks);
			Assert.Equal(3, reader.Tracks[0].Segs[0].Points.Count);
			Assert.Equal(2, reader.Wpts.Count);
			ArrayList files = new ArrayList();
			Assert.True(reader.SaveAsShape(files));
			reader.Close();

			Assert.Equal(2, files.Count);
			string trk = (string)files[0], wpt = (string)files[1];
			Assert.Equal("walk_trk001-S001.shp", Path.GetFileName(trk));
			Assert.Equal("walk_wpt.shp", Path.GetFileName(wpt));

			double[] lats = ReadPoints(trk, 3);
			Assert.Equal(new double[] { 35.6812, 35.67, 35.6586 }, lats);
			GmiFile trkGmi = new GmiFile(trk);
			Assert.Equal("GpsTrackLog", trkGmi.Intention);
			Assert.Equal(GeoCoordTypes.WGS84, trkGmi.MapCoord.Coord);

			// waypoints are moved to JGD2000, which differs from WGS84 by far less than 0.0001 deg
			lats = ReadPoints(wpt, 2);
			Assert.Equal(35.6812, lats[0], 4);
			Assert.Equal(35.6586, lats[1], 4);
			GmiFile wptGmi = new GmiFile(wpt);
			Assert.Equal("PlaceInformation", wptGmi.Intention);
			Assert.Equal(GeoCoordTypes.WorldJGD2000, wptGmi.MapCoord.Coord);
		}

		private static double[] ReadPoints(string shp, int count)
		{
			ShapeFileReader sr = new ShapeFileReader(shp);
			Assert.Equal(ShapeTypes.Point, sr.Header.ShapeType);
			double[] lats = new double[count];
			ShpPoint pt = new ShpPoint();
			int n = 0;
			while (sr.ReadEntity(pt) > 0) {
				Assert.True(n < count);
				lats[n++] = pt.Y;
			}
			sr.Close();
			Assert.Equal(count, n);
			return lats;
		}

		// The KMZ screen shot: the folder's files go into the zip under their relative names; with
		// subFolders false and a pattern, only the matching top-level files do.
		[Fact]
		public void ToZipHoldsTheFiles()
		{
			string folder = PathOf("kmz");
			Directory.CreateDirectory(Path.Combine(folder, "files"));
			File.WriteAllText(Path.Combine(folder, "doc.kml"), "<kml/>");
			File.WriteAllBytes(Path.Combine(folder, "mapimg.png"), new byte[] { 1, 2, 3 });
			File.WriteAllText(Path.Combine(folder, "files", "note.txt"), "note");
			string kmz = PathOf("map.kmz");
			File.WriteAllText(kmz, "old");

			Archives.ToZip(folder, kmz, true, null);
			using (ZipArchive zip = ZipFile.OpenRead(kmz)) {
				Assert.Equal(new[] { "doc.kml", "files/note.txt", "mapimg.png" }, zip.Entries.Select(e => e.FullName).OrderBy(n => n).ToArray());
				using (StreamReader r = new StreamReader(zip.GetEntry("doc.kml").Open()))
					Assert.Equal("<kml/>", r.ReadToEnd());
			}

			Archives.ToZip(folder, kmz, false, "*.kml");
			using (ZipArchive zip = ZipFile.OpenRead(kmz))
				Assert.Equal(new[] { "doc.kml" }, zip.Entries.Select(e => e.FullName).ToArray());
		}

		// Heights written through DmxFileWriter come back through DmxFileReader at the step
		// 1/DataRate, rows stored from the north edge; an all-zero grid is stored empty.
		[Fact]
		public void DmxHeightsRoundTrip()
		{
			string dmx = PathOf("5339.dmx");
			DmxFileWriter w = new DmxFileWriter(dmx);
			w.Header.Xmin = 139; w.Header.Xmax = 140;
			w.Header.Ymin = 35; w.Header.Ymax = 36;
			w.WriteRow(new double[] { 10.0, 20.5 });	// north row
			w.WriteRow(new double[] { 300.25, 0.0 });	// south row
			w.Close();

			DmxFileReader r = new DmxFileReader(dmx);
			Assert.Equal(2, r.Header.ColCount);
			Assert.Equal(2, r.Header.RowCount);
			Assert.Equal(2, r.Header.DataSize);	// 300.25 * 10 needs two bytes
			Assert.Equal(GeoCoordTypes.WorldJGD2000, r.Header.MapCoord.Coord);
			Assert.Equal(0.5, r.Header.ResolutionX);
			Assert.Equal(300.3, r.GetCellHeight(0, 0), 6);	// south-west cell, 300.25 rounded to 0.1
			Assert.Equal(20.5, r.GetCellHeight(1, 1), 6);	// north-east cell
			Assert.Equal(10.0, r.GetHeight(139.25, 35.75, DmxFileReader.CalcHeightModes.Rough), 6);
			r.Close();

			w = new DmxFileWriter(dmx);
			w.WriteRow(new double[] { 0, 0 });
			w.Close();
			r = new DmxFileReader(dmx);
			Assert.True(r.Header.IsEmpty);
			Assert.Equal(0, r.GetCellHeight(0, 0));
			r.Close();

			// A .gdm grid keeps heights unsigned: 3776 m (37760 at DataRate 10) reads back whole,
			// and 8848 m, past 16 bits, is kept at the top value 6553.5 instead of wrapping.
			string gdm = PathOf("5338.gdm");
			LanvinexDemFileWriter gw = new LanvinexDemFileWriter(gdm);
			gw.WriteRow(new double[] { 3776, 12.3, 8848 });
			gw.Close();
			LanvinexDemFileReader gr = new LanvinexDemFileReader(gdm);
			double[] heights = new double[3];
			Assert.True(gr.ReadRow(0, heights));
			Assert.Equal(new[] { 3776, 12.3, 6553.5 }, heights);
			gr.Close();
		}

		// A J-STIMS map of a line file and a multimedia file: JStFileReader reads each kind from
		// its own file, skipping none, and gives each record's end offset in that file.
		[Fact]
		public void JStMapRecordsAreReadPerKind()
		{
			string map = PathOf("map");
			JStLineObject line = new JStLineObject();
			line.CategoryID = 7;
			line.SetPoints(2, new double[] { 1000, 2000, 3000, 4000 });
			line.Height = 123;
			using (FileStream fs = new FileStream(map + ".ent", FileMode.Create)) {
				JStEntFileWriterV3 w = new JStEntFileWriterV3(fs);
				w.WriteStart();
				w.WriteRecord(line);
				w.WriteEnd();
			}
			JStMultiMediaObject mm = new JStMultiMediaObject();
			mm.CategoryID = 9;
			mm.X = 5000; mm.Y = 6000;
			mm.Title = "photo";
			mm.ContentsPath = "photo.jpg";
			mm.ExistFlags.TimeSize = 2;
			mm.ExistFlags.TimeBytes = 6;
			mm.TimeSE = 100; mm.TimeES = 200;
			using (FileStream fs = new FileStream(map + ".mmd", FileMode.Create)) {
				MmdWriter w = new MmdWriter(fs);
				w.WriteStart();
				w.WriteRecord(mm);
				w.WriteEnd();
			}

			JStFileReader jfr = new JStFileReader(map);
			Assert.Equal(JStConstantsV3.FileType.Ent, jfr.Header.m_fileType);	// the map's header is the .ent file's
			JStLineObject lobj = new JStLineObject();
			Assert.True(jfr.ReadRecord(lobj) >= 0);
			Assert.Equal(7, lobj.CategoryID);
			Assert.True(lobj.ExistFlags.isHeight);
			Assert.Equal(123, lobj.Height);
			Assert.Equal(jfr.CurrFileSize, jfr.CurrSeekPos);
			Assert.True(jfr.ReadRecord(lobj) < 0);

			JStMultiMediaObject mobj = new JStMultiMediaObject();
			Assert.True(jfr.ReadRecord(mobj) >= 0);
			Assert.Equal(9, mobj.CategoryID);
			Assert.Equal(5000, mobj.X);
			Assert.Equal("photo", mobj.Title);
			Assert.Equal("photo.jpg", mobj.ContentsPath);
			Assert.Equal(100, mobj.TimeSE);
			Assert.Equal(200, mobj.TimeES);
			long end = jfr.CurrSeekPos;
			Assert.True(jfr.ReadRecord(new JStStringObject()) < 0);	// no .str file
			jfr.Close();

			// the offset the tree stores (end - record size) reads the record back from the file
			using (FileStream fs = new FileStream(map + ".mmd", FileMode.Open, FileAccess.Read)) {
				BinaryReader br = new BinaryReader(fs);
				long pos = end - mobj.GetRecordSize();
				fs.Seek(pos, SeekOrigin.Begin);
				JStMultiMediaObject again = new JStMultiMediaObject();
				again.Read(br, pos, true);
				Assert.Equal("photo.jpg", again.ContentsPath);
			}

			// Day-precision times on the last day of a leap year decode to that day.
			foreach (DateTime day in new[] { new DateTime(2012, 12, 31), new DateTime(2000, 12, 31) })
				Assert.Equal(day, JStObjTimeUtil.TickToTime(JStObjTimeUtil.TimeToTick(day, 6), 6));
		}

		// The .mmd kind has no writer class of its own; the base writer opened as file kind Mmd.
		private class MmdWriter : JStBaseFileWriterV3
		{
			public MmdWriter(Stream s) { Open(s, JStConstantsV3.FileType.Mmd); }
		}
	}
}
