/*
 * Holds the drawing style of one map legend and converts it between three forms: an XML legend
 * element, an imported ZaldaVio scaled legend, and GDI+ pens, brushes, fonts and images. Style
 * values live in one private table keyed by lower-cased tag, and each typed property reads it with
 * a fallback default, so a value that was never set reports that default. Load reads the header
 * attributes and hands each child element to the matching Load*Styles method. Save writes the
 * header and only the style element that matches LegendType. The static attribute readers fall
 * back to a default on any failure and the writers skip values equal to the default, so each
 * reader and writer pair must share the same default for a value to survive a save and reload. The
 * Create* methods take an existing GDI+ object to reuse or dispose, and return the object the
 * caller should use from then on.
 */
using System;
using System.Drawing;
using System.Xml;
using System.Collections;

namespace AlnoRex
{
    /// <summary>
    /// Scale bounds, name, type, options, colour map and renderer are public fields, while style
    /// values sit behind properties backed by m_values; Copy and Clone duplicate both kinds.
    /// </summary>
    [CLSCompliant(true)]
    public class GeoLegend
    {
        private const string TagID = "id";
        private const string TagType = "type";
        private const string TagName = "name";
        private const string TagMinScale = "min";
        private const string TagMaxScale = "max";
        private const string TagUnit = "unit";
        /// <summary>
        /// Unit values stored in the *Unit properties. Only an exact, case-sensitive match of the
        /// meter value makes a size get multiplied by the meter argument; any other text, including
        /// the pixel value, leaves the size as given.
        /// </summary>
        private const string TagSizeUnitP = "pixel";
        private const string TagSizeUnitM = "meter";

        private const string TagPenColor = "pencolor";
        private const string TagPenWidthUnit = "penwidthunit";
        private const string TagPenWidth = "penwidth";
        private const string TagPenStyle = "penstyle";

        private const string TagBrushColor = "brushcolor";
        private const string TagBrushStyle = "brushstyle";
        private const string TagBrushAlpha = "brushalpha";
        private const string TagBrushPath = "brushpath";

        private const string TagTextColor = "textcolor";
        private const string TagTextStyle = "textstyle";
        private const string TagTextFontName = "textfontname";
        private const string TagTextSizeUnit = "textsizeunit";
        private const string TagTextSize = "textsize";
        private const string TagTextAngleFix = "textanglefix";
        private const string TagTextBackColor = "textbackcolor";

        private const string TagSymbolSize = "symbolsize";
        private const string TagSymbolSizeUnit = "symbolsizeunit";
        private const string TagSymbolPath = "symbolpath";
        private const string TagSymbolAngleFix = "symbolanglefix";

        private const string TagPointColor = "pointcolor";
        private const string TagPointStyle = "pointstyle";
        private const string TagPointSizeUnit = "pointsizeunit";
        private const string TagPointSize = "pointsize";

        private const string TagImageAlpha = "imagealpha";
        private const string TagImageMonoColor = "imagemonocolor";
        private const string TagImageMask = "imagemask";
        private const string TagImageMaskColor = "imagemaskcolor";
        private const string TagImageGrayScale = "imagegrayscale";

        /// <summary>
        /// Chooses which style element Save writes; Non writes none.
        /// </summary>
        public GeoObjTypes LegendType = GeoObjTypes.Non;
        public string Name = "";
        /// <summary>
        /// MinScale and MaxScale are stored and written as plain integers; Load falls back to 0
        /// when the attribute is missing or cannot be parsed.
        /// </summary>
        public int MinScale = 0;
        public int MaxScale = 0;
        /// <summary>
        /// Extra name/value pairs. Load adds unknown child elements here and Save writes each entry
        /// back as an element, so keys must be valid element names and values must be strings, or
        /// Save's casts throw.
        /// </summary>
        public Hashtable Options = new Hashtable();
		
		/// <summary>
		/// Style values keyed by lower-cased tag; an absent key makes the property report its
		/// default. Values are boxed, so each getter's cast depends on the matching setter having
		/// stored the same type.
		/// </summary>
		private Hashtable m_values = new Hashtable();
        public GeoColorMap ColorMap = null;
        /// <summary>
        /// Inner text of a Renderer element; while this is null, Save writes no such element.
        /// </summary>
        public string CustomRenderer = null;

        public GeoLegend() { }

        public GeoLegend(GeoObjTypes legendType)
        {
            LegendType = legendType;
        }

        /// <summary>
        /// Lower-cases the tag so lookups match the keys SetValue stores, whatever casing the
        /// caller uses. The default is returned without being stored, so the table stays empty
        /// until a setter runs.
        /// </summary>
        private object GetValue(string tag, object defaultValue)
        {
            tag = tag.ToLower();
            if (m_values.Contains(tag)) return m_values[tag];
            else return defaultValue;
        }

        /// <summary>
        /// Overwrites an existing entry rather than calling Add, which throws on a duplicate key.
        /// </summary>
        private void SetValue(string tag, object value)
        {
            tag = tag.ToLower();
            if (m_values.Contains(tag)) m_values[tag] = value;
            else m_values.Add(tag, value);
        }

        /// <summary>
        /// Replaces this legend's contents with those of src. Both tables are cleared and refilled
        /// entry by entry, so afterwards each legend holds its own table, although the entries
        /// themselves are not deep-copied.
        /// </summary>
        public void Copy(GeoLegend src)
        {
            LegendType = src.LegendType;
            Name = src.Name;
            MinScale = src.MinScale;
            MaxScale = src.MaxScale;

            m_values.Clear();
            var e = src.m_values.GetEnumerator();
            while (e.MoveNext()) m_values.Add(e.Key, e.Value);

            Options.Clear();
            e = src.Options.GetEnumerator();
            while (e.MoveNext()) Options.Add(e.Key, e.Value);

            // This only runs when src has a map, which is then cloned; when src has none, this
            // legend keeps whatever ColorMap it already held.
            if (src.ColorMap != null) ColorMap = src.ColorMap.Clone();

            CustomRenderer = src.CustomRenderer;
        }

        /// <summary>
        /// Copies into a new legend whose ColorMap starts null, so the clone has a map exactly when
        /// this legend has one.
        /// </summary>
        public GeoLegend Clone()
        {
            GeoLegend other = new GeoLegend();
            other.Copy(this);
            return other;
        }

        /// <summary>
        /// A missing attribute makes the indexer return null, so the .Value access throws and the
        /// catch returns defaultValue. An empty value also yields defaultValue.
        /// </summary>
        public static string GetAttributeAsString(XmlNode node, string tag, string defaultValue)
        {
            try
            {
                string value = node.Attributes[tag].Value;
                return (value != null && value != "") ? value : defaultValue;
            }
            catch
            {
                return defaultValue;
            }
        }

        /// <summary>
        /// Any parse failure returns defaultValue, whether the value is empty, not an integer or
        /// outside the Int32 range. For example "12" gives 12, while "1.5" gives defaultValue.
        /// </summary>
        public static int GetAttributeAsInt32(XmlNode node, string tag, int defaultValue)
        {
            try
            {
                string value = node.Attributes[tag].Value;
                return Convert.ToInt32(value);
            }
            catch
            {
                return defaultValue;
            }
        }

        /// <summary>
        /// Convert.ToBoolean accepts only "True" and "False" in any letter case, so values such as
        /// "1" or "yes" fall back to defaultValue.
        /// </summary>
        public static bool GetAttributeAsBool(XmlNode node, string tag, bool defaultValue)
        {
            try
            {
                string value = node.Attributes[tag].Value;
                return Convert.ToBoolean(value);
            }
            catch
            {
                return defaultValue;
            }
        }

        /// <summary>
        /// Parsing uses the current culture, as does SetAttributeAsDouble's ToString. Files written
        /// and read under the same culture round-trip, but under another culture a value such as
        /// "0.5" may fail or read as a different number.
        /// </summary>
        public static double GetAttributeAsDouble(XmlNode node, string tag, double defaultValue)
        {
            try
            {
                string value = node.Attributes[tag].Value;
                return Convert.ToDouble(value);
            }
            catch
            {
                return defaultValue;
            }
        }

        /// <summary>
        /// ColorTranslator.FromHtml accepts the "#RRGGBB" form written by SetAttributeAsColor as
        /// well as colour names; anything it rejects gives defaultValue.
        /// </summary>
        public static Color GetAttributeAsColor(XmlNode node, string tag, Color defaultValue)
        {
            try
            {
                string value = node.Attributes[tag].Value;
                return ColorTranslator.FromHtml(value);
            }
            catch
            {
                return defaultValue;
            }
        }

        public static void SetAttributeAsString(XmlWriter w, string tag, string value, string defaultValue)
        {
            if (value != defaultValue) w.WriteAttributeString(tag, value);
        }

        public static void SetAttributeAsInt32(XmlWriter w, string tag, int value, int defaultValue)
        {
            if (value != defaultValue) w.WriteAttributeString(tag, value.ToString());
        }

        public static void SetAttributeAsBool(XmlWriter w, string tag, bool value, bool defaultValue)
        {
            if (value != defaultValue) w.WriteAttributeString(tag, value.ToString());
        }

        public static void SetAttributeAsDouble(XmlWriter w, string tag, double value, double defaultValue)
        {
            if (value != defaultValue) w.WriteAttributeString(tag, value.ToString());
        }

        /// <summary>
        /// Color's == also compares whether a colour is a named one, so a colour read from
        /// "#000000" does not equal Color.Black and is written out. Only R, G and B are written, so
        /// the alpha channel is dropped.
        /// </summary>
        public static void SetAttributeAsColor(XmlWriter w, string tag, Color value, Color defaultValue)
        {
            if (value != defaultValue)
            {
                string text = string.Format("#{0:X2}{1:X2}{2:X2}", value.R, value.G, value.B);
                w.WriteAttributeString(tag, text);
            }
        }

        /// <summary>
        /// The type attribute is parsed without regard to case. A value that names no GeoObjTypes
        /// member makes Enum.Parse throw, and nothing here catches it. m_values is not cleared, so
        /// style values from earlier loads remain unless a child element overwrites them.
        /// </summary>
        public void Load(XmlNode node)
        {
            LegendType = (GeoObjTypes)Enum.Parse(typeof(GeoObjTypes), GetAttributeAsString(node, TagType, GeoObjTypes.Non.ToString()), true);
            Name = GetAttributeAsString(node, TagName, "");
            MinScale = GetAttributeAsInt32(node, TagMinScale, 0);
            MaxScale = GetAttributeAsInt32(node, TagMaxScale, 0);

            // Each child is dispatched by its lower-case name, so "Pen" and "pen" both match. Any
            // number of style elements is accepted, regardless of LegendType.
            foreach (XmlNode child in node.ChildNodes) 
            {
                switch (child.Name.ToLower())
                {
                    case "pen":
                        LoadPenStyles(child);
                        break;
                    case "brush":
                        LoadBrushStyles(child);
                        break;
                    case "text":
                        LoadTextStyles(child);
                        break;
                    case "symbol":
                        LoadSymbolStyles(child);
                        break;
                    case "point":
                        LoadPointStyles(child);
                        break;
                    case "image":
                        LoadImageStyles(child);
                        break;
                    case "colormap":
                        // A new map replaces any previous one.
                        ColorMap = new GeoColorMap();
                        ColorMap.Load(child);
                        break;
                    case "renderer":
                        CustomRenderer = child.InnerText;
                        break;
                    default:
                        // Options.Add throws when the key is already present. Two unknown children
                        // with the same name, or a name already in Options from earlier, therefore
                        // stop the load at that point.
                        Options.Add(child.Name, child.InnerText);
                        break;
                }
            }
        }

        /// <summary>
        /// The header attributes are written unconditionally, unlike the style attributes, which
        /// are omitted when they equal their defaults.
        /// </summary>
        public void Save(XmlWriter w)
        {
            w.WriteStartElement("Legend");
            w.WriteAttributeString(TagType, LegendType.ToString());
            w.WriteAttributeString(TagName, Name);
            w.WriteAttributeString(TagMinScale, MinScale.ToString());
            w.WriteAttributeString(TagMaxScale, MaxScale.ToString());

            // Only the style element for LegendType is written. For example, a Lin legend's brush
            // or text values are not saved, while a Pgn legend's Brush element also carries its
            // pen values as border attributes. Types not listed write no style element.
            switch (LegendType)
            {
                case GeoObjTypes.Lin:
                    SavePenStyles(w);
                    break;
                case GeoObjTypes.Pgn:
                    SaveBrushStyles(w);
                    break;
                case GeoObjTypes.Str:
                    SaveTextStyles(w);
                    break;
                case GeoObjTypes.Sym:
                    SaveSymbolStyles(w);
                    break;
                case GeoObjTypes.Pnt:
                    SavePointStyles(w);
                    break;
                case GeoObjTypes.Img:
                    SaveImageStyles(w);
                    break;
            }
            // The map and the renderer are written after the style element. Load reads them back
            // by element name, so their position among the children does not matter.
            if (ColorMap != null) ColorMap.Save(w);
            if(CustomRenderer != null) w.WriteElementString("Renderer", CustomRenderer);
            // Each key becomes an element name and each value becomes its text; Load's default
            // case reads them back into Options.
            var e = Options.GetEnumerator();
            while (e.MoveNext()) w.WriteElementString((string)e.Key, (string)e.Value);

            w.WriteEndElement();
        }

        /// <summary>
        /// Imports one scaled legend from the ZaldaVio format. It always returns true; a conversion
        /// failure throws instead.
        /// </summary>
        public bool LoadFromZaldaVioV2(DataConvert.ZaldaVio.JStScaledLegend src)
        {
            MinScale = src.ScaleRangeMin;
            MaxScale = src.ScaleRangeMax;
            // The cast throws if "Type" holds something other than a string. A missing key gives
            // null, which matches no branch. Connector is imported as Sym and MultiMedia as Pnt,
            // and any other type leaves LegendType as it was.
            string type = (string)src.m_values["Type"];
            if(type == "Line") LegendType = GeoObjTypes.Lin;
            else if (type == "Polygon") LegendType = GeoObjTypes.Pgn;
            else if (type == "Text") LegendType = GeoObjTypes.Str;
            else if (type == "Symbol") LegendType = GeoObjTypes.Sym;
            else if (type == "Image") LegendType = GeoObjTypes.Img;
            else if(type == "Connector") LegendType = GeoObjTypes.Sym;
            else if(type == "MultiMedia") LegendType = GeoObjTypes.Pnt;
            
            // Set before the loop so that a Polygon without an Alpha entry comes out opaque
            // instead of taking the 0.3 property default. The value is stored for every type, not
            // only for polygons.
            BrushAlpha = 1;
            // Hashtable enumeration order is not defined. When two keys feed the same property,
            // such as Width and SymbolSize for a Symbol, the key that happens to come last wins.
            var e = src.m_values.GetEnumerator();            
            while (e.MoveNext())
            {
                string key = (string)e.Key;
                string val = (string)e.Value;
                switch (key)
                {
                    case "Color":
                        {
                            // FromHtml runs for every type, so a malformed colour throws even when
                            // the value is then discarded.
                            Color c = ColorTranslator.FromHtml(val);
                            if (type == "Line" || type == "Polygon" || type == "Image")
                            {
                                PenColor = c;
                            }
                        }
                        break;
                    case "Width":
                        // Width and WidthUnit apply only to Line and Symbol; for every other type
                        // they are read and dropped.
                        if (type == "Line") PenWidth = Convert.ToDouble(val);
                        else if (type == "Symbol") SymbolSize = Convert.ToDouble(val);
                        break;
                    case "WidthUnit":
                        if (type == "Line") PenWidthUnit = val;
                        else if (type == "Symbol") SymbolSizeUnit = val;
                        break;
                    case "LineStyle":
                        PenStyle = val;
                        break;
                    case "BrushPattern":
                        BrushStyle = val;
                        break;
                    case "InnerColor":
                        BrushColor = ColorTranslator.FromHtml(val);
                        break;
                    case "FontName":
                        TextFontName = val;
                        break;
                    case "FontSize":
                        TextSize = Convert.ToDouble(val);
                        break;
                    case "FontSizeUnit":
                        TextSizeUnit = val;
                        break;
                    case "FontStyle":
                        TextStyle = val;
                        break;
                    case "FontBackColor":
                        TextColor = ColorTranslator.FromHtml(val);
                        break;
                    case "SymbolSize":
                        SymbolSize = Convert.ToDouble(val);
                        break;
                    case "SymbolPath":
                        // The same key fills BrushPath for a Polygon and SymbolPath for a Symbol;
                        // other types drop it.
                        if(type == "Polygon") BrushPath = val;
                        else if(type == "Symbol") SymbolPath = val;
                        break;
                    case "Alpha":
                        // Alpha goes to BrushAlpha for a Polygon and to ImageAlpha for an Image,
                        // replacing the 1 set above; other types ignore it.
                        if (type == "Polygon") BrushAlpha = Convert.ToDouble(val);
                        else if (type == "Image") ImageAlpha = Convert.ToDouble(val);
                        break;
                    case "MaskColor":
                        ImageMaskColor = ColorTranslator.FromHtml(val);
                        break;
                    // Unmatched keys, including "Type" itself, are kept in Options. An existing
                    // entry is overwritten instead of raising the exception Load's Add would
                    // raise.
                    default:
                        if (Options.Contains(key)) Options[key] = val;
                        else Options.Add(key, val);
                        break;
                }
            }
            return true;
        }

        public System.Drawing.Color PenColor
        {
            get
            {
                return (Color)GetValue(TagPenColor, Color.Black);
            }
            set
            {
                SetValue(TagPenColor, value);
            }
        }

        public double PenWidth
        {
            get
            {
                return (double)GetValue(TagPenWidth, 0.0);
            }
            set
            {
                SetValue(TagPenWidth, value);
            }
        }

        public string PenWidthUnit
        {
            get
            {
                return (string)GetValue(TagPenWidthUnit, TagSizeUnitP);
            }
            set
            {
                SetValue(TagPenWidthUnit, value);
            }
        }

        public string PenStyle
        {
            get
            {
                return (string)GetValue(TagPenStyle, "");
            }
            set
            {
                SetValue(TagPenStyle, value);
            }
        }
        
        /// <summary>
        /// Reuses pen when one is given and otherwise creates one; either way every property set
        /// below is reset, so settings from an earlier legend do not carry over. With the meter
        /// unit the width is scaled: PenWidth 0.5 and meter 4 give a 2-pixel pen.
        /// </summary>
        public Pen CreatePen(Pen pen, double meter)
        {
            if (pen == null) pen = new Pen(PenColor);
            else pen.Color = PenColor;
            pen.LineJoin = System.Drawing.Drawing2D.LineJoin.Round;
            pen.StartCap = System.Drawing.Drawing2D.LineCap.Round;
            pen.EndCap = System.Drawing.Drawing2D.LineCap.Round;
            pen.Width = (float)PenWidth;
            if (PenWidthUnit == TagSizeUnitM) pen.Width = (float)(meter * PenWidth);
            // Reset to Solid first so that a reused pen does not keep an earlier dash pattern. A
            // PenStyle that matches no case, which is checked case-sensitively and includes the
            // empty default, stays Solid.
            pen.DashStyle = System.Drawing.Drawing2D.DashStyle.Solid;
            switch (PenStyle)
            {
                case "Solid":
                    pen.DashStyle = System.Drawing.Drawing2D.DashStyle.Solid;
                    break;
                case "Dash":
                    pen.DashStyle = System.Drawing.Drawing2D.DashStyle.Dash;
                    break;
                case "Dot":
                    pen.DashStyle = System.Drawing.Drawing2D.DashStyle.Dot;
                    break;
                case "DashDot":
                    pen.DashStyle = System.Drawing.Drawing2D.DashStyle.DashDot;
                    break;
                case "DashDotDot":
                    pen.DashStyle = System.Drawing.Drawing2D.DashStyle.DashDotDot;
                    break;
            }
            return pen;
        }

        /// <summary>
        /// Acts only on an element named pen. Every attribute is assigned even when it is absent,
        /// so an omitted attribute resets its property to the default rather than keeping a
        /// previous value.
        /// </summary>
        public void LoadPenStyles(XmlNode node)
        {
            if (node.Name.ToLower() == "pen")
            {
                PenColor = GetAttributeAsColor(node, "color", Color.Black);
                PenWidthUnit = GetAttributeAsString(node, TagUnit, TagSizeUnitP);
                PenWidth = GetAttributeAsDouble(node, "width", 0.0);
                PenStyle = GetAttributeAsString(node, "style", "");
            }
        }

        /// <summary>
        /// When every value is at its default, this writes an empty Pen element.
        /// </summary>
        public void SavePenStyles(XmlWriter w)
        {
            w.WriteStartElement("Pen");
            SetAttributeAsColor(w, "color", PenColor, Color.Black);
            SetAttributeAsString(w, TagUnit, PenWidthUnit, TagSizeUnitP);
            SetAttributeAsDouble(w, "width", PenWidth, 0.0);
            SetAttributeAsString(w, "style", PenStyle, "");
            w.WriteEndElement();
        }

        public Color BrushColor
        {
            get
            {
                return (Color)GetValue(TagBrushColor, Color.Blue);
            }
            set
            {
                SetValue(TagBrushColor, value);
            }
        }

        public string BrushStyle
        {
            get
            {
                return (string)GetValue(TagBrushStyle, "");
            }
            set
            {
                SetValue(TagBrushStyle, value);
            }
        }

        /// <summary>
        /// Opacity fraction used by CreateBrush. The 0.3 default here differs from the 1.0 used by
        /// the XML brush attribute and from the 1 set by LoadFromZaldaVioV2.
        /// </summary>
        public double BrushAlpha
        {
            get
            {
                return (double)GetValue(TagBrushAlpha, 0.3);
            }
            set
            {
                SetValue(TagBrushAlpha, value);
            }
        }

        public string BrushPath
        {
            get
            {
                return (string)GetValue(TagBrushPath, "");
            }
            set
            {
                SetValue(TagBrushPath, value);
            }
        }

        /// <summary>
        /// An alpha of exactly 1 keeps BrushColor unchanged. Any other alpha is scaled to a byte
        /// and truncated, so the default 0.3 gives (int)76.5 = 76. A value above 1 or below 0
        /// produces a number outside 0–255, and Color.FromArgb throws.
        /// </summary>
        public Brush CreateBrush(Brush brush)
        {
            Color bc = BrushAlpha == 1 ? BrushColor : Color.FromArgb((int)(255 * BrushAlpha), BrushColor);
            // A SolidBrush is recoloured in place, and any other brush is disposed and replaced.
            // The caller must therefore keep the returned brush and stop using the one passed in.
            if (brush == null) brush = new SolidBrush(bc);
            else if (brush is SolidBrush) ((SolidBrush)brush).Color = bc;
            else
            {
                brush.Dispose();
                brush = new SolidBrush(bc);
            }
            return brush;
        }

        /// <summary>
        /// Border attributes fill the Pen properties, and SaveBrushStyles writes them back under
        /// the same names. A missing alpha reads as 1.0, so a loaded brush is opaque unless the
        /// element gives an alpha.
        /// </summary>
        public void LoadBrushStyles(XmlNode node)
        {
            if (node.Name.ToLower() == "brush")
            {
                PenColor = GetAttributeAsColor(node, "bordercolor", Color.Black);
                PenWidthUnit = GetAttributeAsString(node, "borderunit", TagSizeUnitP);
                PenWidth = GetAttributeAsDouble(node, "borderwidth", 0.0);
                PenStyle = GetAttributeAsString(node, "borderstyle", "");

                BrushColor = GetAttributeAsColor(node, "color", Color.Blue);
                BrushStyle = GetAttributeAsString(node, "style", "");
                BrushAlpha = GetAttributeAsDouble(node, "alpha", 1.0);
                BrushPath = GetAttributeAsString(node, "path", "");
            }
        }

        public void SaveBrushStyles(XmlWriter w)
        {
            w.WriteStartElement("Brush");
            SetAttributeAsColor(w, "bordercolor", PenColor, Color.Black);
            SetAttributeAsString(w, "borderunit", PenWidthUnit, TagSizeUnitP);
            SetAttributeAsDouble(w, "borderwidth", PenWidth, 0.0);
            SetAttributeAsString(w, "borderstyle", PenStyle, "");

            SetAttributeAsColor(w, "color", BrushColor, Color.Blue);
            SetAttributeAsDouble(w, "alpha", BrushAlpha, 1d);
            SetAttributeAsString(w, "style", BrushStyle, "");
            SetAttributeAsString(w, "path", BrushPath, "");
            w.WriteEndElement();
        }

        /// <summary>
        /// The default face name is repeated as the XML default in LoadTextStyles and
        /// SaveTextStyles; all three must stay identical for an unset font to round-trip.
        /// </summary>
        public string TextFontName
        {
            get
            {
                return (string)GetValue(TagTextFontName, "ＭＳゴシック");
            }
            set
            {
                SetValue(TagTextFontName, value);
            }
        }

        public Color TextColor
        {
            get
            {
                return (Color)GetValue(TagTextColor, Color.Black);
            }
            set
            {
                SetValue(TagTextColor, value);
            }
        }

        public Color TextBackColor
        {
            get
            {
                return (Color)GetValue(TagTextBackColor, Color.White);
            }
            set
            {
                SetValue(TagTextBackColor, value);
            }
        }

        public string TextSizeUnit
        {
            get
            {
                return (string)GetValue(TagTextSizeUnit, TagSizeUnitP);
            }
            set
            {
                SetValue(TagTextSizeUnit, value);
            }
        }

        public double TextSize
        {
            get
            {
                return (double)GetValue(TagTextSize, 10.0);
            }
            set
            {
                SetValue(TagTextSize, value);
            }
        }

        public string TextStyle
        {
            get
            {
                return (string)GetValue(TagTextStyle, "");
            }
            set
            {
                SetValue(TagTextStyle, value);
            }
        }

        public bool TextAngleFix
        {
            get
            {
                return (bool)GetValue(TagTextAngleFix, false);
            }
            set
            {
                SetValue(TagTextAngleFix, value);
            }
        }

        /// <summary>
        /// The font passed in is always disposed, even though the new font is built from scratch,
        /// so the caller must use only the returned font.
        /// </summary>
        public Font CreateFont(Font font, bool isVertical, double meter)
        {
            if (font != null)
            {
                font.Dispose();
                font = null;
            }
            // An "@" before the face name requests the vertical form of the font for vertical
            // text.
            string fontName = isVertical ? "@" + TextFontName : TextFontName;
            double size = TextSize;
            // Meter sizes are scaled and then raised to at least 8 pixels. TextSize 3 in meters at
            // meter 2 gives 6, which becomes 8, while a 20-pixel size is left as it is.
            if (TextSizeUnit == TagSizeUnitM) size *= meter;
            if (size < 8) size = 8;
            // Any TextStyle containing "bold" in any case gives bold; every other style word is
            // ignored, and the result is regular.
            FontStyle style = (TextStyle.ToLower().Contains("bold")) ? FontStyle.Bold : FontStyle.Regular;
            return new Font(fontName, (float)size, style, GraphicsUnit.Pixel);
        }

        /// <summary>
        /// Follows the same reuse-or-replace rule as CreateBrush, using TextColor with no alpha
        /// scaling.
        /// </summary>
        public Brush CreateFontBrush(Brush brush)
        {
            Color c = TextColor;
            if (brush == null) brush = new SolidBrush(c);
            else if (brush is SolidBrush) ((SolidBrush)brush).Color = c;
            else
            {
                brush.Dispose();
                brush = new SolidBrush(c);
            }
            return brush;
        }

        /// <summary>
        /// Acts only on an element named text; as with pens, an omitted attribute resets its
        /// property to the default.
        /// </summary>
        public void LoadTextStyles(XmlNode node)
        {
            if (node.Name.ToLower() == "text")
            {
                TextFontName = GetAttributeAsString(node, "font", "ＭＳゴシック");
                TextColor = GetAttributeAsColor(node, "color", Color.Black);
                TextBackColor = GetAttributeAsColor(node, "backcolor", Color.White);
                TextSizeUnit = GetAttributeAsString(node, TagUnit, TagSizeUnitP);
                TextSize = GetAttributeAsDouble(node, "size", 10.0);
                TextStyle = GetAttributeAsString(node, "style", "");
                TextAngleFix = GetAttributeAsBool(node, "anglefix", false);
            }
        }

        public void SaveTextStyles(XmlWriter w)
        {
            w.WriteStartElement("Text");

            SetAttributeAsString(w, "font", TextFontName, "ＭＳゴシック");
            SetAttributeAsColor(w, "color", TextColor, Color.Black);
            SetAttributeAsColor(w, "backcolor", TextBackColor, Color.White);
            SetAttributeAsString(w, TagUnit, TextSizeUnit, TagSizeUnitP);
            SetAttributeAsDouble(w, "size", TextSize, 10.0);
            SetAttributeAsString(w, "style", TextStyle, "");
            SetAttributeAsBool(w, "anglefix", TextAngleFix, false);

            w.WriteEndElement();
        }

        public string SymbolSizeUnit
        {
            get
            {
                return (string)GetValue(TagSymbolSizeUnit, TagSizeUnitP);
            }
            set
            {
                SetValue(TagSymbolSizeUnit, value);
            }
        }

        public double SymbolSize
        {
            get
            {
                return (double)GetValue(TagSymbolSize, 10.0);
            }
            set
            {
                SetValue(TagSymbolSize, value);
            }
        }

        public string SymbolPath
        {
            get
            {
                return (string)GetValue(TagSymbolPath, "");
            }
            set
            {
                SetValue(TagSymbolPath, value);
            }
        }

        public bool SymbolAngleFix
        {
            get
            {
                return (bool)GetValue(TagSymbolAngleFix, false);
            }
            set
            {
                SetValue(TagSymbolAngleFix, value);
            }
        }

        /// <summary>
        /// The incoming image is disposed first. When the file does not exist, the method returns
        /// null and the old image is already gone.
        /// </summary>
        public Image CreateSymbol(Image image, string rootPath, double meter)
        {
            if (image != null)
            {
                image.Dispose();
                image = null;
            }
            // rootPath and SymbolPath are joined with a backslash. With an empty SymbolPath the
            // result names a folder, and File.Exists returns false for a folder.
            string path = rootPath + @"\" + SymbolPath;
            if (System.IO.File.Exists(path))
            {
                // After loading, every pixel that matches the top-left pixel's colour is made
                // transparent, so that corner defines the symbol's background.
                image = new Bitmap(path);
                ((Bitmap)image).MakeTransparent(((Bitmap)image).GetPixel(0, 0));
            }
            return image;
        }

        /// <summary>
        /// In meters the size is scaled, so SymbolSize 2 at meter 15 gives 30; in any other unit
        /// SymbolSize is returned unchanged.
        /// </summary>
        public double GetSymbolSize(double meter)
        {
            if (SymbolSizeUnit == TagSizeUnitM) return meter * SymbolSize;
            else return SymbolSize;
        }

        /// <summary>
        /// Acts only on an element named symbol; an omitted attribute resets its property to the
        /// default.
        /// </summary>
        public void LoadSymbolStyles(XmlNode node)
        {
            if (node.Name.ToLower() == "symbol")
            {
                SymbolPath = GetAttributeAsString(node, "path", "");
                SymbolSizeUnit = GetAttributeAsString(node, TagUnit, TagSizeUnitP);
                SymbolSize = GetAttributeAsDouble(node, "size", 10.0);
                SymbolAngleFix = GetAttributeAsBool(node, "anglefix", false);
            }
        }

        public void SaveSymbolStyles(XmlWriter w)
        {
            w.WriteStartElement("Symbol");
            SetAttributeAsString(w, "path", SymbolPath, "");
            SetAttributeAsString(w, TagUnit, SymbolSizeUnit, TagSizeUnitP);
            SetAttributeAsDouble(w, "size", SymbolSize, 10.0);
            SetAttributeAsBool(w, "anglefix", SymbolAngleFix, false);
            w.WriteEndElement();
        }

        public Color PointColor
        {
            get
            {
                return (Color)GetValue(TagPointColor, Color.Blue);
            }
            set
            {
                SetValue(TagPointColor, value);
            }
        }

        public double PointSize
        {
            get
            {
                return (double)GetValue(TagPointSize, 2.0);
            }
            set
            {
                SetValue(TagPointSize, value);
            }
        }

        public string PointSizeUnit
        {
            get
            {
                return (string)GetValue(TagPointSizeUnit, TagSizeUnitP);
            }
            set
            {
                SetValue(TagPointSizeUnit, value);
            }
        }

        public string PointStyle
        {
            get
            {
                return (string)GetValue(TagPointStyle, "");
            }
            set
            {
                SetValue(TagPointStyle, value);
            }
        }

        /// <summary>
        /// Follows the same reuse-or-replace rule as CreateBrush, using PointColor with no alpha
        /// scaling.
        /// </summary>
        public Brush CreatePointBrush(Brush brush)
        {
            Color col = PointColor;
            if (brush == null) brush = new SolidBrush(col);
            else if (brush is SolidBrush) ((SolidBrush)brush).Color = col;
            else
            {
                brush.Dispose();
                brush = new SolidBrush(col);
            }
            return brush;
        }

        /// <summary>
        /// Acts only on an element named point; an omitted attribute resets its property to the
        /// default.
        /// </summary>
        public void LoadPointStyles(XmlNode node)
        {
            if (node.Name.ToLower() == "point")
            {
                PointColor = GetAttributeAsColor(node, "color", Color.Blue);
                PointSizeUnit = GetAttributeAsString(node, TagUnit, TagSizeUnitP);
                PointSize = GetAttributeAsDouble(node, "size", 2.0);
                PointStyle = GetAttributeAsString(node, "style", "");
            }
        }

        public void SavePointStyles(XmlWriter w)
        {
            w.WriteStartElement("Point");
            SetAttributeAsColor(w, "color", PointColor, Color.Blue);
            SetAttributeAsString(w, TagUnit, PointSizeUnit, TagSizeUnitP);
            SetAttributeAsDouble(w, "size", PointSize, 2.0);
            SetAttributeAsString(w, "style", PointStyle, "");
            w.WriteEndElement();
        }

        public double ImageAlpha
        {
            get
            {
                return (double)GetValue(TagImageAlpha, 1d);
            }
            set
            {
                SetValue(TagImageAlpha, value);
            }
        }

        public Color ImageMonoColor
        {
            get
            {
                return (Color)GetValue(TagImageMonoColor, Color.Black);
            }
            set
            {
                SetValue(TagImageMonoColor, value);
            }
        }

        public bool ImageMask
        {
            get
            {
                return (bool)GetValue(TagImageMask, false);
            }
            set
            {
                SetValue(TagImageMask, value);
            }
        }

        public Color ImageMaskColor
        {
            get
            {
                return (Color)GetValue(TagImageMaskColor, Color.White);
            }
            set
            {
                SetValue(TagImageMaskColor, value);
            }
        }

        public bool ImageGrayScale
        {
            get
            {
                return (bool)GetValue(TagImageGrayScale, false);
            }
            set
            {
                SetValue(TagImageGrayScale, value);
            }
        }

        /// <summary>
        /// Acts only on an element named image. Its "alpha" attribute lives in a separate element
        /// from the brush's "alpha", so the two values do not overwrite each other.
        /// </summary>
        public void LoadImageStyles(XmlNode node)
        {
            if (node.Name.ToLower() == "image")
            {
                ImageAlpha = GetAttributeAsDouble(node, "alpha", 1.0);
                ImageMonoColor = GetAttributeAsColor(node, "monocolor", Color.Black);
                ImageMask = GetAttributeAsBool(node, "mask", false);
                ImageMaskColor = GetAttributeAsColor(node, "maskcolor", Color.White);
                ImageGrayScale = GetAttributeAsBool(node, "grayscale", false);
            }
        }

        /// <summary>
        /// As with the other style writers, each attribute is written only when it differs from the
        /// default used by LoadImageStyles.
        /// </summary>
        public void SaveImageStyles(XmlWriter w)
        {
            w.WriteStartElement("Image");
            SetAttributeAsDouble(w, "alpha", ImageAlpha, 1.0);
            SetAttributeAsColor(w, "monocolor", ImageMonoColor, Color.Black);
            SetAttributeAsBool(w, "mask", ImageMask, false);
            SetAttributeAsColor(w, "maskcolor", ImageMaskColor, Color.White);
            SetAttributeAsBool(w, "grayscale", ImageGrayScale, false);
            w.WriteEndElement();
        }
    }
}
