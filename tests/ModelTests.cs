using System;
using System.Collections;
using System.Data;
using System.IO;
using AlnoRex;
using AlnoRex.Coordinate;
using AlnoRex.DataConvert.Shape;
using AlnoRex.StdCtrls;
using Xunit;

namespace AlnoRex.Tests
{
	// LanvinexMath, Measure and the geometry rules the map objects build on.
	public class MathModelTests
	{
		// An L of area 4 (3x1 foot plus 1x1 column), listed clockwise: up, right, down.
		private static double[] L()
		{
			return new double[] { 0, 0, 0, 2, 1, 2, 1, 1, 3, 1, 3, 0 };
		}

		[Fact]
		public void AreaAndClockwiseOfKnownPolygon()
		{
			double[] l = L();
			Assert.True(LanvinexMath.IsClockwise(6, l));
			Assert.Equal(4, LanvinexMath.GetAreaS(6, l), 12);

			// a closed ring (first point repeated) gives the same area
			double[] ring = new double[14];
			Array.Copy(l, ring, 12);
			ring[12] = 0; ring[13] = 0;
			Assert.Equal(4, LanvinexMath.GetAreaS(7, ring), 12);

			LanvinexMath.ReversePoints(6, l);
			Assert.Equal(new double[] { 3, 0, 3, 1, 1, 1, 1, 2, 0, 2, 0, 0 }, l);
			Assert.False(LanvinexMath.IsClockwise(6, l));
			Assert.Equal(4, LanvinexMath.GetAreaS(6, l), 12);

			// centre of area: (3 * (1.5, 0.5) + 1 * (0.5, 1.5)) / 4
			double cx = 0, cy = 0;
			LanvinexMath.GetAreaPoint(6, l, ref cx, ref cy);
			Assert.Equal(1.25, cx, 12);
			Assert.Equal(0.75, cy, 12);
		}

		[Fact]
		public void HoleIsSubtractedFromCentreOfArea()
		{
			// 4x4 square clockwise with a 2x2 hole counter-clockwise in its right half
			double[][] parts = new double[][] {
				new double[] { 0, 0, 0, 4, 4, 4, 4, 0, 0, 0 },
				new double[] { 2, 1, 4, 1, 4, 3, 2, 3, 2, 1 } };
			double cx = 0, cy = 0;
			LanvinexMath.GetAreaPoint(parts, ref cx, ref cy);
			// (16 * 2 - 4 * 3) / 12
			Assert.Equal(20.0 / 12, cx, 12);
			Assert.Equal(2, cy, 12);
		}

		[Fact]
		public void PointAndSegmentAgainstConcaveArea()
		{
			double[] l = L();
			Assert.Equal(1, LanvinexMath.IsPointInsideArea(0.5, 0.5, 6, l));
			Assert.Equal(3, LanvinexMath.IsPointInsideArea(2, 1.5, 6, l));	// in the notch
			Assert.Equal(2, LanvinexMath.IsPointInsideArea(2, 1, 6, l));	// on an edge
			Assert.Equal(2, LanvinexMath.IsPointInsideArea(3, 0, 6, l));	// on a corner

			Assert.Equal(1, LanvinexMath.IsLineInsideArea(0.5, 0.5, 0.5, 1.5, 6, l));
			Assert.Equal(2, LanvinexMath.IsLineInsideArea(0.5, 0.5, 2, 1.5, 6, l));
			Assert.Equal(3, LanvinexMath.IsLineInsideArea(2, 1.5, 2.5, 1.8, 6, l));
		}

		// GeoPolygon turns the caller's area counter-clockwise for the tests and must give it back
		// unchanged.
		[Fact]
		public void PolygonHitTestInClockwiseArea()
		{
			double[] area = L();
			Assert.True(Square(0.2, 0.2, 0.6).HitTestInArea(Boundary.Inner, 6, area));
			Assert.Equal(L(), area);

			GeoPolygon inNotch = Square(1.5, 1.2, 0.6);
			Assert.False(inNotch.HitTestInArea(Boundary.Inner, 6, area));
			Assert.False(inNotch.HitTestInArea(Boundary.InnerOrCross, 6, area));

			GeoPolygon straddling = Square(0.5, 1.2, 1.0);
			Assert.False(straddling.HitTestInArea(Boundary.Inner, 6, area));
			Assert.True(straddling.HitTestInArea(Boundary.InnerOrCross, 6, area));
			Assert.Equal(L(), area);
		}

		private static GeoPolygon Square(double x, double y, double d)
		{
			GeoPolygon pg = new GeoPolygon();
			pg.AddPoints(5, new double[] { x, y, x + d, y, x + d, y + d, x, y + d, x, y });
			return pg;
		}

		[Fact]
		public void SplineThroughKnownPoints()
		{
			// samples of x*x at x = -1, 0, 1, 2; the curve runs from the 2nd to the 3rd value
			LanvinexMath.Spline sp = new LanvinexMath.Spline();
			sp.SetValues(1, 0, 1, 4);
			Assert.Equal(0, sp.GetValue(0), 12);
			Assert.Equal(1, sp.GetValue(1), 12);
			Assert.Equal(0.0625, sp.GetValue(0.25), 12);
			Assert.Equal(0.25, sp.GetValue(0.5), 12);

			// a straight slope stays straight
			sp.SetValues(10, 20, 30, 40);
			Assert.Equal(27.5, sp.GetValue(0.75), 12);
		}

		[Fact]
		public void LinesJoinAtCommonEnds()
		{
			double[] a = { 0, 0, 1, 0 };
			double[] b = { 2, 0, 1, 0 };	// ends where a ends: b is turned round
			Assert.Equal(new double[] { 0, 0, 1, 0, 2, 0 }, LanvinexMath.JoinLine(a, b));
			Assert.Equal(new double[] { 2, 0, 1, 0 }, b);
			// b starts where a starts
			Assert.Equal(new double[] { 1, 0, 0, 0, 0, 5 }, LanvinexMath.JoinLine(a, new double[] { 0, 0, 0, 5 }));
			Assert.Null(LanvinexMath.JoinLine(a, new double[] { 5, 5, 6, 6 }));
		}

		[Fact]
		public void NearestPointsOnLines()
		{
			double[] line = { 0, 0, 10, 0, 10, 10 };
			double cx = 0, cy = 0;
			// PolylineNear gives the squared distance
			Assert.Equal(9, LanvinexMath.PolylineNear(5, 3, 3, line, ref cx, ref cy), 12);
			Assert.Equal(5, cx, 12);
			Assert.Equal(0, cy, 12);
			Assert.Equal(25, LanvinexMath.PolylineNear(13, 14, 3, line, ref cx, ref cy), 12);
			Assert.Equal(10, cx, 12);
			Assert.Equal(10, cy, 12);

			double qx = 0, qy = 0, r = 0, d = 0;
			Assert.Equal(1, LanvinexMath.GetVertical(0, 0, 10, 0, 4, -3, ref qx, ref qy, ref r, ref d));
			Assert.Equal(4, qx, 12);
			Assert.Equal(3, d, 12);
			Assert.Equal(0, LanvinexMath.GetVertical(0, 0, 10, 0, 12, 1, ref qx, ref qy, ref r, ref d));
			Assert.Equal(-1, LanvinexMath.GetVertical(1, 1, 1, 1, 0, 0, ref qx, ref qy, ref r, ref d));
		}

		[Fact]
		public void FirstCrossingFromTheStart()
		{
			double[] zigzag = { 0, 0, 4, 4, 8, 0 };	// crosses y = 1 at x = 1 and x = 7
			double cx = 0, cy = 0;
			Assert.True(LanvinexMath.IsHLinePolylineCross(10, 1, -10, 3, zigzag, ref cx, ref cy));
			Assert.Equal(7, cx, 12);
			Assert.Equal(1, cy, 12);
			Assert.False(LanvinexMath.IsHLinePolylineCross(0, 5, 10, 3, zigzag, ref cx, ref cy));

			ArrayList pts = new ArrayList();
			Assert.Equal(2, LanvinexMath.GetLinePolylineCross(-10, 1, 10, 1, 3, zigzag, pts));
			Assert.Equal(2, pts.Count);
			Assert.Equal(2, LanvinexMath.GetLinePolylineCross(-10, 1, 10, 1, 3, zigzag, null));
		}

		[Fact]
		public void DegreesMinutesSeconds()
		{
			Assert.Equal("35°30'45.50\"", LanvinexMath.SecondToDMS(127845.5));
			Assert.Equal("1°00'00.00\"", LanvinexMath.SecondToDMS(3599.999));	// rounding carries
			Assert.Equal("-139°45'00.00\"", LanvinexMath.DegreeToDMS(-139.75));
		}

		[Fact]
		public void DistanceOnTheEarth()
		{
			// one degree along the equator and along a meridian on the 6378137 m sphere
			Assert.Equal(111319.49, Measure.Distance(139, 0, 140, 0), 2);
			Assert.Equal(111319.49, Measure.Distance(139, 35, 139, 36), 2);
			// at 60N the great circle is a little shorter than half a degree of the equator
			Assert.Equal(55659.22, Measure.Distance(0, 60, 1, 60), 2);
		}
	}

	// The search conditions carried into ShpMapSource.Search and the results it gives back.
	public class SearchConditionTests : IDisposable
	{
		private readonly string m_dir = Path.Combine(Path.GetTempPath(), "SearchConditionTests_" + Guid.NewGuid().ToString("N"));
		private ShpMapSource m_map;

		public SearchConditionTests()
		{
			Directory.CreateDirectory(m_dir);
			// The attribute search reports its progress to the main form.
			TestApp.Start();

			// "a": a square with a square hole (rings clockwise, hole counter-clockwise);
			// "b": a square beside it. JGD2000 degrees near Tokyo.
			string path = Path.Combine(m_dir, "areas.shp");
			ShapeFileWriter wr = new ShapeFileWriter(path);
			wr.DbfHeader.Fields.Add(new DbfField("NAME", DbfFieldTypes.Character, 10, 0));
			ShpPolygon a = new ShpPolygon();
			a.AddPoints(5, new double[] { 139.70, 35.70, 139.70, 35.73, 139.73, 35.73, 139.73, 35.70, 139.70, 35.70 });
			a.AddPoints(5, new double[] { 139.71, 35.71, 139.72, 35.71, 139.72, 35.72, 139.71, 35.72, 139.71, 35.71 });
			a.Attrs = new ArrayList { "a" };
			wr.WriteEntity(a);
			ShpPolygon b = new ShpPolygon();
			b.AddPoints(5, new double[] { 139.74, 35.70, 139.74, 35.71, 139.75, 35.71, 139.75, 35.70, 139.74, 35.70 });
			b.Attrs = new ArrayList { "b" };
			wr.WriteEntity(b);
			wr.Close();

			m_map = new ShpMapSource();
			MapOpenOptions op = TestApp.Jgd2000();
			Assert.True(m_map.Open(path, op) >= 0);
		}

		public void Dispose()
		{
			m_map.Close();
			try { Directory.Delete(m_dir, true); } catch { }
		}

		// The polygon named "a" in system coordinates, found through a layer search.
		private GeoPolygon PolygonA()
		{
			GeoSearchLayer sl = new GeoSearchLayer();
			sl.Layers.Add(m_map.CurrentLayerID);
			Assert.Equal(2, m_map.Search(sl));
			foreach (GeoObjID id in sl.Results)
			{
				GeoPolygon pg = (GeoPolygon)m_map.GetGeoObject(id);
				if (pg.PartsCount == 2) return pg;
			}
			throw new Exception("polygon a not found");
		}

		[Fact]
		public void PointInsidePolygonCountsRingsByParity()
		{
			GeoPolygon a = PolygonA();
			double[] outer = LanvinexMath.GetBounds(a.PointCount(0), a.Points[0]);
			double[] hole = LanvinexMath.GetBounds(a.PointCount(1), a.Points[1]);
			double cy = (hole[1] + hole[3]) / 2;

			GeoSearchPoint inHole = new GeoSearchPoint();
			inHole.Layers.Add(m_map.CurrentLayerID);
			inHole.X = (hole[0] + hole[2]) / 2;
			inHole.Y = cy;
			inHole.IsPolygon = true;
			Assert.Equal(0, m_map.Search(inHole));

			GeoSearchPoint inRing = new GeoSearchPoint();
			inRing.Layers.Add(m_map.CurrentLayerID);
			inRing.X = (outer[0] + hole[0]) / 2;
			inRing.Y = cy;
			inRing.IsPolygon = true;
			Assert.Equal(1, m_map.Search(inRing));
			Assert.Equal(2, ((GeoPolygon)m_map.GetGeoObject((GeoObjID)inRing.Results[0])).PartsCount);
		}

		[Fact]
		public void SnapTakesTheNearestVertexWithinTheBand()
		{
			GeoPolygon a = PolygonA();
			double[] hole = a.Points[1];
			double band = (Math.Abs(hole[2] - hole[0]) + Math.Abs(hole[3] - hole[1])) / 4;

			GeoSearchSnap snap = new GeoSearchSnap();
			snap.Layers.Add(m_map.CurrentLayerID);
			snap.X = hole[0] + band / 10;
			snap.Y = hole[1] + band / 10;
			snap.Band = band;
			Assert.Equal(1, m_map.Search(snap));
			Assert.Equal(hole[0], snap.SnappedX, 9);
			Assert.Equal(hole[1], snap.SnappedY, 9);
			Assert.True(snap.SnappedDist < band);
			Assert.Equal(((GeoObjID)snap.Results[0]).ID64, snap.SnappedObjID.ID64);
		}

		[Fact]
		public void AttributeSearchFiltersAndStopsAtTheLimit()
		{
			GeoSearchAttr byName = new GeoSearchAttr();
			byName.Query = "NAME = 'b'";
			Assert.Equal(1, m_map.Search(byName));
			Assert.Equal(1, byName.ResultTable.Rows.Count);
			Assert.Equal("b", byName.ResultTable.Rows[0]["NAME"]);
			Assert.False(byName.Aborted);

			// without the notice, reaching the limit ends the search
			GeoSearchAttr limited = new GeoSearchAttr();
			limited.LimitCount = 1;
			Assert.Equal(1, m_map.Search(limited));
			Assert.True(limited.Aborted);
		}
	}
}
