/*
 * Reads a GPX file's tracks and waypoints into two public lists when constructed, and can then
 * write them out as point shapefiles, each with a GmiFile saved alongside. The constructor walks
 * trk/trkseg children and wpt elements, dropping any single point or waypoint that fails to parse.
 * SaveAsShape needs the path the constructor stored, so it can only produce output when the source
 * file existed at construction. Track points keep their WGS84 degrees, while waypoints are
 * converted to WorldJGD2000 first. Close empties both lists but keeps the stored path.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Xml;
using AlnoRex.DataConvert.Shape;
using AlnoRex.Coordinate;

namespace AlnoRex.DataConvert.GARMIN
{
    public class GpxFileReader
    {
        public List<GpxTrack> Tracks = new List<GpxTrack>();
        public List<GpxWpt> Wpts = new List<GpxWpt>();

        /// <summary>
        /// Stays empty when the file is missing, so a later SaveAsShape finds no file and returns
        /// false.
        /// </summary>
        string m_filename = "";

        public GpxFileReader(string filename)
        {
            // A missing file leaves both lists empty and the object still usable; no exception is
            // raised.
            if (!File.Exists(filename))
                return;

            m_filename = filename;

            try
            {
                XmlDocument doc = new XmlDocument();
                XmlTextReader reader = new XmlTextReader(filename);
                // With no resolver, references to external resources such as DTDs are not fetched
                // while loading.
                reader.XmlResolver = null;
                doc.Load(reader);
                reader.Close();

                //TrackNode
                XmlNodeList xnl;
                // Matches elements named exactly "trk" at any depth in the document.
                xnl = doc.GetElementsByTagName("trk");
                foreach (XmlNode xn in xnl)
                {
                    GpxTrack track = new GpxTrack();
                    foreach (XmlNode xn2 in xn.ChildNodes)
                    {
                        if (xn2.Name == "name")
                        {
                            // Strips the literal text "![CDATA[" and "]]" wherever it appears in
                            // the name.
                            track.Name = xn2.InnerText.Replace("![CDATA[", "").Replace("]]", "");

                        }
                        else if (xn2.Name == "number")
                        {
                            track.Number = xn2.InnerText;
                        }
                        else if (xn2.Name == "trkseg")
                        {
                            // A segment is added even when none of its points parse, so a segment
                            // can be empty.
                            GpxTrackSeg seg = new GpxTrackSeg();
                            foreach (XmlNode xn3 in xn2.ChildNodes)
                            {
                                // Per-point guard: a child without lon or lat attributes, or with
                                // unparseable numbers, is skipped and the rest of the segment
                                // still loads.
                                try
                                {
                                    GpxTrackPoint pt = new GpxTrackPoint();
                                    // Invariant culture makes "35.5" parse the same on machines
                                    // whose locale uses a comma decimal separator.
                                    pt.Lon = Convert.ToDouble(xn3.Attributes["lon"].Value, System.Globalization.CultureInfo.InvariantCulture);
                                    pt.Lat = Convert.ToDouble(xn3.Attributes["lat"].Value, System.Globalization.CultureInfo.InvariantCulture);
                                    foreach (XmlNode xn4 in xn3.ChildNodes)
                                    {
                                        // Empty ele or time text is skipped and leaves the
                                        // property unchanged. Time text in the form
                                        // yyyy-MM-ddTHH:mm:ssZ becomes yyyy-MM-dd HH:mm:ss.
                                        if (xn4.Name == "ele" && xn4.InnerText != "")
                                            pt.Ele = Convert.ToDouble(xn4.InnerText, System.Globalization.CultureInfo.InvariantCulture);
                                        else if (xn4.Name == "time" && xn4.InnerText != "")
                                            pt.Time = xn4.InnerText.Replace("T", " ").Replace("Z", "");
                                    }
                                    seg.Points.Add(pt);
                                }
                                catch
                                {
                                }
                            }
                            track.Segs.Add(seg);
                        }
                    }
                    // Tracks are kept even if they have no segments.
                    Tracks.Add(track);
                }

                //WptNode
                xnl = doc.GetElementsByTagName("wpt");
                foreach (XmlNode xn in xnl)
                {
                    // Same per-item guard as for track points: one bad waypoint is dropped without
                    // stopping the others.
                    try
                    {
                        GpxWpt wpt = new GpxWpt();
                        wpt.Lon = Convert.ToDouble(xn.Attributes["lon"].Value, System.Globalization.CultureInfo.InvariantCulture);
                        wpt.Lat = Convert.ToDouble(xn.Attributes["lat"].Value, System.Globalization.CultureInfo.InvariantCulture);
                        foreach (XmlNode xn2 in xn.ChildNodes)
                        {
                            if (xn2.Name == "ele" && xn2.InnerText != "")
                                wpt.Ele = Convert.ToDouble(xn2.InnerText, System.Globalization.CultureInfo.InvariantCulture);
                            else if (xn2.Name == "time" && xn2.InnerText != "")
                                wpt.Time = xn2.InnerText.Replace("T", " ").Replace("Z", "");
                            else if (xn2.Name == "name" && xn2.InnerText != "")
                                wpt.Name = xn2.InnerText.Replace("![CDATA[", "").Replace("]]", "");
                            else if (xn2.Name == "cmt" && xn2.InnerText != "")
                                wpt.Cmt = xn2.InnerText.Replace("![CDATA[", "").Replace("]]", "");
                        }
                        Wpts.Add(wpt);
                    }
                    catch
                    {
                    }
                }
            }
            catch
            {

            }
        }

        /// <summary>
        /// Only the lists are cleared. A later SaveAsShape with empty lists writes nothing and
        /// returns true.
        /// </summary>
        public void Close()
        {
            Tracks.Clear();
            Wpts.Clear();
        }

        /// <summary>
        /// Returns false only when the stored source file no longer exists. Writer and time-parsing
        /// exceptions are not caught here. Each written .shp path is appended to outputFiles when
        /// it is not null.
        /// </summary>
        public bool SaveAsShape(System.Collections.ArrayList outputFiles)
        {
            if (!File.Exists(m_filename))
                return false;
            // For a source path "dir\run.gpx" this gives "dir\run". Every output file name is
            // built from this prefix.
            string basename = Path.GetDirectoryName(m_filename) + @"\" + Path.GetFileNameWithoutExtension(m_filename);
            // Used only for waypoints. Track points are written in their original coordinates.
            GeoTransrator geoTransrator = new GeoTransrator(GeoCoords.WGS84, GeoCoords.WorldJGD2000);
            GeoCoord mapCoord = new GeoCoord(GeoCoordTypes.WGS84, Units.Degree);

            //Create Shape File From Tracks
            if (Tracks.Count > 0)
            {
                for (int i = 0; i < Tracks.Count; i++)
                {
                    GpxTrack track = Tracks[i];
                    for (int j = 0; j < track.Segs.Count; j++)
                    {
                        GpxTrackSeg seg = track.Segs[j];
                        // One file per segment. For example, track 1 segment 2 gives
                        // "dir\run_trk001-S002.shp". The numbers are padded to three digits and
                        // grow wider past 999.
                        string shpFile = basename + "_trk" + (i + 1).ToString().PadLeft(3, '0') + "-S" + (j + 1).ToString().PadLeft(3, '0') + ".shp";
                        ShapeFileWriter writer = new ShapeFileWriter(shpFile);
                        writer.Header.ShapeType = ShapeTypes.Point;
                        // All attributes are character fields. The order of the fields must match
                        // the order of the Attrs.Add calls below.
                        writer.DbfHeader.Fields.Add(new DbfField("LATITUDE", DbfFieldTypes.Character, 20, 0));
                        writer.DbfHeader.Fields.Add(new DbfField("LONGITUDE", DbfFieldTypes.Character, 20, 0));
                        writer.DbfHeader.Fields.Add(new DbfField("HEIGHT", DbfFieldTypes.Character, 20, 0));
                        writer.DbfHeader.Fields.Add(new DbfField("UTCTIME", DbfFieldTypes.Character, 20, 0));
                        writer.DbfHeader.Fields.Add(new DbfField("SYSTIME", DbfFieldTypes.Character, 20, 0));
                        writer.DbfHeader.Fields.Add(new DbfField("SATN", DbfFieldTypes.Character, 3, 0));
                        writer.DbfHeader.Fields.Add(new DbfField("PDOP", DbfFieldTypes.Character, 6, 0));
                        foreach (GpxTrackPoint pt in seg.Points)
                        {
                            double x = pt.Lon;
                            double y = pt.Lat;
                            // The cleaned time text is parsed with the current culture, and text
                            // it cannot parse throws out of SaveAsShape.
                            DateTime utcTime = DateTime.SpecifyKind(Convert.ToDateTime(pt.Time), DateTimeKind.Utc);
                            ShpPoint spt = new ShpPoint();
                            spt.X = x;
                            spt.Y = y;
                            // Latitude is added first, then longitude, matching the LATITUDE and
                            // LONGITUDE field order.
                            spt.Attrs.Add(y.ToString());
                            spt.Attrs.Add(x.ToString());
                            spt.Attrs.Add(pt.Ele.ToString());
                            // The time text has its T and Z removed when read, so it is marked
                            // as UTC after parsing, and ToLocalTime gives the machine's local
                            // time.
                            spt.Attrs.Add(String.Format("{0}", utcTime.ToString("yyyy/MM/dd HH:mm:ss")));
                            spt.Attrs.Add(String.Format("{0}", utcTime.ToLocalTime().ToString("yyyy/MM/dd HH:mm:ss")));
                            // GPX reading collects no satellite count or PDOP, so SATN and PDOP
                            // are filled with "0".
                            spt.Attrs.Add("0");
                            spt.Attrs.Add("0");
                            writer.WriteEntity(spt);
                        }
                        // The shapefile is closed before its GmiFile is created and saved for the
                        // same path.
                        writer.Close();
                        GmiFile gmi = new GmiFile(shpFile);
                        // Tracks are tagged with the WGS84 degree coordinate system because their
                        // coordinates were not converted.
                        gmi.MapCoord = mapCoord;
                        gmi.MapName = Path.GetFileName(shpFile);
                        gmi.Intention = "GpsTrackLog";
                        gmi.Save(shpFile);
                        if (outputFiles != null)
                            outputFiles.Add(shpFile);
                    }
                }
            }

            //Create Shape File From Wpts
            if (Wpts.Count > 0)
            {
                // All waypoints go into a single file, for example "dir\run_wpt.shp".
                string shpFile = basename + "_wpt.shp";
                ShapeFileWriter writer = new ShapeFileWriter(shpFile);
                writer.Header.ShapeType = ShapeTypes.Point;
                writer.DbfHeader.Fields.Add(new DbfField("SYSTIME", DbfFieldTypes.Character, 20, 0));
                writer.DbfHeader.Fields.Add(new DbfField("COMMENT", DbfFieldTypes.Character, 255, 0));
                foreach (GpxWpt wpt in Wpts)
                {
                    double x = wpt.Lon;
                    double y = wpt.Lat;
                    // Converts the longitude and latitude in place from WGS84 to WorldJGD2000, so
                    // X and Y are in the converted system.
                    geoTransrator.Convert(ref x, ref y);
                    // Only the local time is stored for waypoints, in SYSTIME.
                    DateTime systime = DateTime.SpecifyKind(Convert.ToDateTime(wpt.Time), DateTimeKind.Utc).ToLocalTime();
                    ShpPoint spt = new ShpPoint();
                    spt.X = x;
                    spt.Y = y;
                    spt.Attrs.Add(String.Format("{0}", systime.ToString("yyyy/MM/dd HH:mm:ss")));
                    // Keeps the comment within the 255-character COMMENT field. A 300-character
                    // comment keeps its first 255 characters, and one of exactly 255 passes
                    // through Substring unchanged.
                    if(!(wpt.Cmt.Length < 255))
                        spt.Attrs.Add(wpt.Cmt.Substring(0,255));
                    else
                        spt.Attrs.Add(wpt.Cmt);
                    writer.WriteEntity(spt);
                }
                writer.Close();
                GmiFile gmi = new GmiFile(shpFile);
                // Matches the conversion applied at 189, unlike the WGS84 tag used for tracks.
                gmi.MapCoord = AlnoRex.Coordinate.GeoCoords.WorldJGD2000;
                gmi.MapName = Path.GetFileName(shpFile);
                gmi.Intention = "PlaceInformation";
                gmi.Save(shpFile);
                if (outputFiles != null)
                    outputFiles.Add(shpFile);
            }
            
            // True even when both lists were empty and no file was written.
            return true;
        }
    }
}
