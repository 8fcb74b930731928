using System;
using System.Globalization;
using System.Threading;
using AlnoRex;
using AlnoRex.Coordinate;
using Xunit;

namespace AlnoRex.Tests
{
	// GeoCoord / GeoCoords and the GeoCoordinate subclasses GeoTransrator creates.
	public class CoordinateTests
	{
		private const double Lon = 139.7, Lat = 35.7;	// a point in Tokyo (degrees)

		// Zone IX (origin 36N 139°50'E), GRS80: the origin maps to (0,0); 35.7N 139.7E to
		// x (north) -33275.346 m, y (east) -12065.989 m (computed with the Krueger n-series).
		[Fact]
		public void Jgd2000ToJapan19ZoneIX()
		{
			GeoTransrator t = new GeoTransrator(GeoCoords.WorldJGD2000, new GeoCoord(GeoCoordTypes.Japan19W, 9, Units.m));
			double x = 0, y = 0;
			Assert.True(t.Convert(139 + 50 / 60.0, 36, ref x, ref y));
			Assert.Equal(0, x, 6);
			Assert.Equal(0, y, 6);
			t.Convert(Lon, Lat, ref x, ref y);
			Assert.Equal(-33275.346, x, 2);
			Assert.Equal(-12065.989, y, 2);
		}

		[Fact]
		public void Wgs84ToJgd2000ToJapan19RoundTrip()
		{
			GeoTransrator w2j = new GeoTransrator(GeoCoords.WGS84, GeoCoords.WorldJGD2000);
			GeoTransrator j2p = new GeoTransrator(GeoCoords.WorldJGD2000, new GeoCoord(GeoCoordTypes.Japan19W, 9, Units.m));
			double x = Lon, y = Lat;
			w2j.Convert(ref x, ref y);
			// the two world datums differ by well under a tenth of a second
			Assert.InRange((x - Lon) * 3600, -0.1, 0.1);
			Assert.InRange((y - Lat) * 3600, -0.1, 0.1);
			j2p.Convert(ref x, ref y);
			j2p.Invert(ref x, ref y);
			w2j.Invert(ref x, ref y);
			Assert.Equal(Lon, x, 8);
			Assert.Equal(Lat, y, 8);
		}

		// Tokyo datum -> JGD2000 around Tokyo: latitude about +11.6", longitude about -11.6".
		[Fact]
		public void TokyoDatumShiftsToJgd2000()
		{
			GeoTransrator t = new GeoTransrator(GeoCoords.TokyoDatum, GeoCoords.WorldJGD2000);
			double x = Lon, y = Lat;
			t.Convert(ref x, ref y);
			Assert.InRange((x - Lon) * 3600, -12.0, -11.2);
			Assert.InRange((y - Lat) * 3600, 11.2, 12.0);
		}

		// Plane systems report swapped axes, so with AxisSwap the easting comes first.
		[Fact]
		public void PlaneAxisSwapPutsEastingFirst()
		{
			GeoCoord plane = new GeoCoord(GeoCoordTypes.Japan19W, 9, Units.m);
			Assert.True(plane.IsAxisSwap);
			GeoTransrator t = new GeoTransrator(GeoCoords.WorldJGD2000, plane);
			t.AxisSwap = true;
			double x = Lon, y = Lat;
			t.Convert(ref x, ref y);
			Assert.Equal(-12065.989, x, 2);
			Assert.Equal(-33275.346, y, 2);
		}

		[Fact]
		public void UtmAndGtmFalseOrigins()
		{
			double x = 0, y = 0;
			new GeoTransrator(GeoCoords.WGS84, new GeoCoord(GeoCoordTypes.UTM, 54, Units.m)).Convert(141, 0, ref x, ref y);
			Assert.Equal(0, x, 4);
			Assert.Equal(500000, y, 4);
			new GeoTransrator(GeoCoords.WGS84, GeoCoords.GTM).Convert(12, 0, ref x, ref y);
			Assert.Equal(500000, x, 4);
			Assert.Equal(500000, y, 4);

			// Back from a point off the equator: its latitude is found again, not the origin's 0.
			GeoTransrator utm = new GeoTransrator(GeoCoords.WGS84, new GeoCoord(GeoCoordTypes.UTM, 54, Units.m));
			utm.Convert(Lon, Lat, ref x, ref y);
			utm.Invert(ref x, ref y);
			Assert.Equal(Lon, x, 7);
			Assert.Equal(Lat, y, 7);
			GeoTransrator gtm = new GeoTransrator(GeoCoords.WGS84, GeoCoords.GTM);
			gtm.Convert(12.5, 20, ref x, ref y);
			gtm.Invert(ref x, ref y);
			Assert.Equal(12.5, x, 7);
			Assert.Equal(20, y, 7);
		}

		[Fact]
		public void FromStringReadsToFileSaveString()
		{
			foreach (GeoCoord c in GeoCoord.EnumUsableCoordsWithZones())
			{
				GeoCoord back = GeoCoord.FromString(c.ToFileSaveString());
				Assert.Equal(c.Coord, back.Coord);
				Assert.Equal(c.Zone, back.Zone);
				Assert.Equal(c.Unit, back.Unit);
			}
			GeoCoord km = GeoCoord.FromString(new GeoCoord(GeoCoordTypes.JpMesh2, Units.km).ToFileSaveString());
			Assert.Equal(GeoCoordTypes.JpMesh2, km.Coord);
			Assert.Equal(Units.km, km.Unit);
			Assert.Null(GeoCoord.FromString("NoSuchDatum,0,m"));
		}

		// The int codes of the binary headers and the strings of MapProject.xml read back the same
		// system, zone and unit.
		[Fact]
		public void OldVersionCodesReadBack()
		{
			GeoCoord[] coords = {
				new GeoCoord(GeoCoordTypes.Japan19W, 19, Units.m), new GeoCoord(GeoCoordTypes.Japan19J, 9, Units.m),
				new GeoCoord(GeoCoordTypes.UTM, 54, Units.m), GeoCoords.GTM,
				new GeoCoord(GeoCoordTypes.TokyoDatum, Units.Second), GeoCoords.WGS84 };
			foreach (GeoCoord c in coords)
			{
				GeoCoord a = GeoCoord.FromStringOldVer(c.ToOldVerCoord(), c.ToOldVerUnit());
				GeoCoord b = GeoCoord.FromStringOldVer(c.ToOldVerCoordString(), AngleUnits.UnitToString(c.ToOldVerUnit()));
				foreach (GeoCoord r in new GeoCoord[] { a, b })
				{
					Assert.Equal(c.Coord, r.Coord);
					Assert.Equal(c.Zone, r.Zone);
					Assert.Equal(c.Unit, r.Unit);
				}
			}
			Assert.Equal(39, new GeoCoord(GeoCoordTypes.Japan19J, 9, Units.m).ToOldVerCoord());
		}

		[Fact]
		public void PositionStrings()
		{
			CultureInfo culture = Thread.CurrentThread.CurrentCulture;
			Thread.CurrentThread.CurrentCulture = CultureInfo.InvariantCulture;
			try
			{
				GeoCoord geo = GeoCoords.WorldJGD2000;
				Assert.Equal(new string[] { "北緯 35°39'29.16\"", "東経 139°44'28.87\"" },
					geo.ToPositionString(true, 139.741352, 35.6581));
				// seconds that round up to 60 carry into the minutes
				geo.Unit = Units.Second;
				Assert.Equal(new string[] { "S 34°00'00.00\"", "W 0°30'00.00\"" },
					geo.ToPositionString(false, -1800, -122399.999));
				GeoCoord plane = new GeoCoord(GeoCoordTypes.Japan19W, 9, Units.km);
				Assert.Equal(new string[] { "X: -1234.50m", "Y: 5.00m" }, plane.ToPositionString(false, -1.2345, 0.005));
				Assert.Equal("平面直角座標系（19座標系） 9系", plane.ToDisplayString(true));
				Assert.Equal("UTM Zone 54", new GeoCoord(GeoCoordTypes.UTM, 54, Units.m).ToDisplayString(false));
			}
			finally
			{
				Thread.CurrentThread.CurrentCulture = culture;
			}
		}
	}
}
