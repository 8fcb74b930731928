using System;
using System.Globalization;
using System.IO;
using System.Text.RegularExpressions;
using AlnoRex.Coordinate;

namespace AlnoRex.DataConvert.Shape
{
	/// <summary>
	/// The .prj file beside a shape file: the coordinate system as WKT (the form shape file tools
	/// write). Read: a GEOGCS on the WGS84, JGD2000/JGD2011 or Tokyo datum, or a Transverse Mercator
	/// PROJCS on those datums that is a Japanese plane rectangular zone (scale 0.9999), a UTM north
	/// zone or GTM (scale 0.9996), with its unit; anything else gives a null MapCoord.
	/// </summary>
	public class ShapeProjectionFile
	{
		private string m_prjFile;
		private GeoCoord m_mapCoord = null;

		private const string ctGeogWGS84 = "GEOGCS[\"GCS_WGS_1984\",DATUM[\"D_WGS_1984\",SPHEROID[\"WGS_1984\",6378137.0,298.257223563]],PRIMEM[\"Greenwich\",0.0],UNIT[{0}]]";
		private const string ctGeogJGD2000 = "GEOGCS[\"GCS_JGD_2000\",DATUM[\"D_JGD_2000\",SPHEROID[\"GRS_1980\",6378137.0,298.257222101]],PRIMEM[\"Greenwich\",0.0],UNIT[{0}]]";
		private const string ctGeogTokyo = "GEOGCS[\"GCS_Tokyo\",DATUM[\"D_Tokyo\",SPHEROID[\"Bessel_1841\",6377397.155,299.1528128]],PRIMEM[\"Greenwich\",0.0],UNIT[{0}]]";
		private const string ctProj = "PROJCS[\"{0}\",{1},PROJECTION[\"Transverse_Mercator\"],PARAMETER[\"False_Easting\",{2}],PARAMETER[\"False_Northing\",{3}],PARAMETER[\"Central_Meridian\",{4}],PARAMETER[\"Scale_Factor\",{5}],PARAMETER[\"Latitude_Of_Origin\",{6}],UNIT[{7}]]";

		/// <summary>
		/// Reads the .prj of shapeFile (same name, extension .prj) when it exists.
		/// </summary>
		/// <param name="shapeFile">シェープファイルのパス</param>
		public ShapeProjectionFile(string shapeFile)
		{
			m_prjFile = Path.ChangeExtension(shapeFile, ".prj");
			if (File.Exists(m_prjFile)) m_mapCoord = FromWkt(File.ReadAllText(m_prjFile));
		}

		/// <summary>
		/// 座標系. null when the file is absent or its coordinate system is not one GeoCoord offers.
		/// </summary>
		public GeoCoord MapCoord
		{
			get { return m_mapCoord; }
			set { m_mapCoord = value; }
		}

		/// <summary>
		/// Writes MapCoord as WKT into the .prj file. Nothing is written when MapCoord is null or a
		/// system without a WKT form (a plane zone 0 with its own origin, a mesh code).
		/// </summary>
		public void Save()
		{
			string wkt = ToWkt(m_mapCoord);
			if (wkt != null) File.WriteAllText(m_prjFile, wkt);
		}

		private static string Num(double v)
		{
			return v.ToString("R", CultureInfo.InvariantCulture);
		}

		private static string ToWkt(GeoCoord coord)
		{
			if (coord == null) return null;
			string geog;
			switch (coord.Coord) {
				case GeoCoordTypes.WGS84:
				case GeoCoordTypes.UTM:
				case GeoCoordTypes.GTM:
					geog = ctGeogWGS84; break;
				case GeoCoordTypes.TokyoDatum:
				case GeoCoordTypes.Japan19J:
					geog = ctGeogTokyo; break;
				case GeoCoordTypes.WorldJGD2000:
				case GeoCoordTypes.Japan19W:
					geog = ctGeogJGD2000; break;
				default:
					return null;
			}
			if (!coord.IsPlaneCoord) {
				double sec = UnitUtil.GetRateToSecond(coord.Unit);
				if (sec == 0) sec = 3600;	// 度
				string unit = sec == 3600 ? "Degree" : sec == 60 ? "Minute" : sec == 1 ? "Second" : "MilliSecond";
				return string.Format(geog, "\"" + unit + "\"," + Num(sec * Math.PI / 648000));
			}
			double meter = UnitUtil.GetRateToMeter(coord.Unit);
			if (meter == 0) meter = 1;
			string lunit = "\"" + (meter == 1 ? "Meter" : meter == 1000 ? "Kilometer" : meter == 0.01 ? "Centimeter" : "Millimeter") + "\"," + Num(meter);
			string geogDeg = string.Format(geog, "\"Degree\"," + Num(Math.PI / 180));
			int zone = coord.Zone;
			if (coord.Coord == GeoCoordTypes.UTM) {
				if (zone < 1 || zone > 60) return null;
				return string.Format(ctProj, "WGS_1984_UTM_Zone_" + zone + "N", geogDeg, "500000.0", "0.0", Num(zone * 6 - 183), "0.9996", "0.0", lunit);
			}
			if (coord.Coord == GeoCoordTypes.GTM)
				return string.Format(ctProj, "WGS_1984_Gabon_TM", geogDeg, "500000.0", "500000.0", "12.0", "0.9996", "0.0", lunit);
			if (zone < 1 || zone > 19) return null;
			double lon = 0, lat = 0;
			GetZoneOrigin(coord.Coord, zone, ref lon, ref lat);
			string name = (coord.Coord == GeoCoordTypes.Japan19W ? "JGD_2000_Japan_Zone_" : "Japan_Zone_") + zone;
			return string.Format(ctProj, name, geogDeg, "0.0", "0.0", Num(Math.Round(lon, 10)), "0.9999", Num(Math.Round(lat, 10)), lunit);
		}

		/// <summary>
		/// Origin (degrees) of a Japanese plane rectangular zone: the point GeoTransrator maps the
		/// plane coordinate 0,0 to, on the zone's own datum.
		/// </summary>
		private static void GetZoneOrigin(GeoCoordTypes type, int zone, ref double lon, ref double lat)
		{
			GeoCoord plane = new GeoCoord(type, zone, Units.m);
			GeoCoord geo = new GeoCoord(type == GeoCoordTypes.Japan19J ? GeoCoordTypes.TokyoDatum : GeoCoordTypes.WorldJGD2000, Units.Degree);
			lon = lat = 0;
			new GeoTransrator(plane, geo).Convert(ref lon, ref lat);
		}

		private static double Param(string wkt, string name, double defaultValue)
		{
			Match m = Regex.Match(wkt, "PARAMETER\\[\"" + name + "\"\\s*,\\s*([-+0-9.eE]+)", RegexOptions.IgnoreCase);
			return m.Success ? double.Parse(m.Groups[1].Value, CultureInfo.InvariantCulture) : defaultValue;
		}

		private static bool Near(double a, double b)
		{
			return Math.Abs(a - b) < 1e-6;
		}

		private static GeoCoord FromWkt(string wkt)
		{
			Match datum = Regex.Match(wkt, "DATUM\\[\"([^\"]*)\"", RegexOptions.IgnoreCase);
			if (!datum.Success) return null;
			string d = datum.Groups[1].Value.ToLower();
			GeoCoordTypes geo;
			if (d.Contains("tokyo")) geo = GeoCoordTypes.TokyoDatum;
			else if (d.Contains("jgd")) geo = GeoCoordTypes.WorldJGD2000;
			else if (d.Contains("wgs") && d.Contains("84")) geo = GeoCoordTypes.WGS84;
			else return null;

			// The last UNIT is the one of the outermost system: angular in a GEOGCS, linear in a
			// PROJCS.
			MatchCollection units = Regex.Matches(wkt, "UNIT\\[\"[^\"]*\"\\s*,\\s*([-+0-9.eE]+)", RegexOptions.IgnoreCase);
			if (units.Count == 0) return null;
			double factor = double.Parse(units[units.Count - 1].Groups[1].Value, CultureInfo.InvariantCulture);

			if (!wkt.TrimStart().StartsWith("PROJCS", StringComparison.OrdinalIgnoreCase)) {
				foreach (Units u in UnitUtil.EnumAngleUnits())
					if (Math.Abs(UnitUtil.GetRateToSecond(u) * Math.PI / 648000 / factor - 1) < 1e-6) return new GeoCoord(geo, u);
				return null;
			}

			if (wkt.IndexOf("Transverse_Mercator", StringComparison.OrdinalIgnoreCase) < 0) return null;
			Units lunit = Units.Unknown;
			foreach (Units u in UnitUtil.EnumLengthUnits())
				if (Math.Abs(UnitUtil.GetRateToMeter(u) / factor - 1) < 1e-6) lunit = u;
			if (lunit == Units.Unknown) return null;
			double k = Param(wkt, "Scale_Factor", 0);
			double cm = Param(wkt, "Central_Meridian", 0);
			double lat0 = Param(wkt, "Latitude_Of_Origin", 0);
			double fe = Param(wkt, "False_Easting", 0) / factor;
			double fn = Param(wkt, "False_Northing", 0) / factor;

			if (Near(k, 0.9999) && Near(fe, 0) && Near(fn, 0) && geo != GeoCoordTypes.WGS84) {
				GeoCoordTypes type = geo == GeoCoordTypes.TokyoDatum ? GeoCoordTypes.Japan19J : GeoCoordTypes.Japan19W;
				for (int zone = 1; zone <= 19; zone++) {
					double lon = 0, lat = 0;
					GetZoneOrigin(type, zone, ref lon, ref lat);
					if (Near(lon, cm) && Near(lat, lat0)) return new GeoCoord(type, zone, lunit);
				}
				return null;
			}
			if (Near(k, 0.9996) && Near(lat0, 0) && Near(fe, 500000) && geo != GeoCoordTypes.TokyoDatum) {
				if (Near(fn, 500000) && Near(cm, 12)) return new GeoCoord(GeoCoordTypes.GTM, lunit);
				double zone = (cm + 183) / 6;
				if (Near(fn, 0) && Near(zone, Math.Round(zone)) && zone >= 1 && zone <= 60)
					return new GeoCoord(GeoCoordTypes.UTM, (int)Math.Round(zone), lunit);
			}
			return null;
		}
	}
}
