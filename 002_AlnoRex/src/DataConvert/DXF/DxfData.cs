/// <summary>
/// DXFﾌｧｲﾙの読み込みクラスに使用するパラメータ・データ
/// </summary>
using System;

namespace AlnoRex.DataConvert.DXF
{
    #region DxfPointについて
    /// <summary>
    /// Plain value type for a DXF coordinate. Because it is a struct, assigning it copies all three
    /// numbers, as DxfLine.Copy and the polyline vertex lists do. A default instance is (0, 0, 0),
    /// which is what any coordinate keeps when its group code never arrives.
    /// </summary>
    public struct DxfPointF
    {
        public double X;
        public double Y;
        public double Z;

        public DxfPointF(double x, double y, double z)
        {
            X = x;
            Y = y;
            Z = z;
        }
    }
    #endregion

    #region DxfRecordの読込みとそのパラメータについて
    /// <summary>
    /// One DXF group: an integer code and its text value, which the ASCII format stores on two
    /// consecutive lines. A reader can reuse one instance, calling Read repeatedly and testing the
    /// Is* properties after each call; every property looks only at the current Code and Value.
    /// </summary>
    public class DxfRecord
    {
        public int Code = 0;
        public string Value = "";

        public DxfRecord() { }

        /// <summary>
        /// ﾚｺｰﾄﾞの読み込み
        /// </summary>
        public bool Read(System.IO.StreamReader r)
        {
            // Returns false when there is no reader or the stream has no more characters, so a
            // read loop also ends at end of file when no EOF record is present.
            if (r == null || r.Peek() < 0)
                return false;
            try
            {
                // Both lines are trimmed, so a padded code line such as "  10" still gives code
                // 10. A non-numeric code line throws FormatException, and a missing value line
                // makes ReadLine return null so Trim throws. Both cases land in the catch and give
                // false, but Code may already hold the new number by then.
                Code = Convert.ToInt32(r.ReadLine().Trim());
                Value = r.ReadLine().Trim();
                return true;
            }
            catch
            {
                return false;
            }
        }
        /// <summary>
        /// Double型の変換
        /// </summary>
        public double DoubleValue
        {
            get
            {
                try
                {
                    // Parsed with the invariant culture, so the decimal separator is always '.',
                    // whatever the machine's locale. "12.5" gives 12.5, and an unparsable value
                    // such as "abc" gives 0, so a bad coordinate becomes zero instead of stopping
                    // the read.
                    return Convert.ToDouble(Value, System.Globalization.CultureInfo.InvariantCulture);
                }
                catch
                {
                    return 0;
                }
            }
        }
        /// <summary>
        /// Int型の変換
        /// </summary>
        public int IntValue
        {
            get
            {
                try
                {
                    // Uses the current culture and accepts only whole numbers: "70" gives 70,
                    // while "1.0", an empty value or an out-of-range number all give 0.
                    return Convert.ToInt32(Value);
                }
                catch
                {
                    return 0;
                }
            }
        }

        #region セクション名とENTITIES名について
        /// <summary>
        /// Dxfﾌｧｲﾙｴﾝﾄﾞ
        /// </summary>
        public bool IsEOF
        {
            // Every marker test below is an exact, case-sensitive comparison of the trimmed value.
            // Code 0 records open sections, tables, blocks and entities, while code 2 records
            // carry names.
            get { return Code == 0 && Value == "EOF"; }
        }
        /// <summary>
        /// ｾｸｼｮﾝ開始
        /// </summary>
        public bool IsSection
        {
            get { return Code == 0 && Value == "SECTION"; }
        }
        /// <summary>
        /// ｾｸｼｮﾝｴﾝﾄﾞ
        /// </summary>
        public bool IsEndSection
        {
            get { return Code == 0 && Value == "ENDSEC"; }
        }
        /// <summary>
        /// ﾍｯﾀﾞｰｾｸｼｮﾝ
        /// </summary>
        public bool IsHeaderSection
        {
            // A section name arrives on the code 2 record that follows a SECTION record. This and
            // the other section tests therefore match that second record, not the SECTION record
            // itself.
            get { return Code == 2 && Value == "HEADER"; }
        }
        /// <summary>
        /// ｸﾗｽｾｸｼｮﾝ
        /// </summary>
        public bool IsClassesSection
        {
            get { return Code == 2 && Value == "CLASSES"; }
        }
        /// <summary>
        /// ﾃｰﾌﾞﾙｾｸｼｮﾝ
        /// </summary>
        public bool IsTablesSection
        {
            get { return Code == 2 && Value == "TABLES"; }
        }
        /// <summary>
        /// ﾌﾞﾛｯｸｾｸｼｮﾝ
        /// </summary>
        public bool IsBlocksSection
        {
            get { return Code == 2 && Value == "BLOCKS"; }
        }
        /// <summary>
        /// ｵﾌﾞｼﾞｪｸﾄｾｸｼｮﾝ
        /// </summary>
        public bool IsObjectsSection
        {
            get { return Code == 2 && Value == "OBJECTS"; }
        }
        /// <summary>
        /// ｴﾝﾃｨﾃｨｾｸｼｮﾝ
        /// </summary>
        public bool IsEntitiesSection
        {
            get { return Code == 2 && Value == "ENTITIES"; }
        }
        #endregion


        /// <summary>
        /// ﾃｰﾌﾞﾙ
        /// </summary>
        public bool IsTable
        {
            // TABLE and ENDTAB bracket each table in the TABLES section; LAYER and STYLE mark
            // single entries inside such a table.
            get { return Code == 0 && Value == "TABLE"; }
        }
        /// <summary>
        /// ﾃｰﾌﾞﾙｴﾝﾄﾞ
        /// </summary>
        public bool IsEndTable
        {
            get { return Code == 0 && Value == "ENDTAB"; }
        }
        /// <summary>
        /// ﾚｲﾔ定義
        /// </summary>
        public bool IsLayer
        {
            get { return Code == 0 && Value == "LAYER"; }
        }
        /// <summary>
        /// ｽﾀｲﾙ定義
        /// </summary>
        public bool IsStyle
        {
            get { return Code == 0 && Value == "STYLE"; }
        }
        /// <summary>
        /// ﾌﾞﾛｯｸ開始
        /// </summary>
        public bool IsBlock
        {
            // BLOCK and ENDBLK bracket one block definition in the BLOCKS section.
            get { return Code == 0 && Value == "BLOCK"; }
        }
        /// <summary>
        /// ﾌﾞﾛｯｸ終了
        /// </summary>
        public bool IsEndBlock
        {
            get { return Code == 0 && Value == "ENDBLK"; }
        }
        /// <summary>
        /// 頂点
        /// </summary>
        public bool IsVertex
        {
            // VERTEX records follow a POLYLINE record and SEQEND closes the run; DxfPolyline.Read
            // consumes both markers itself.
            get { return Code == 0 && Value == "VERTEX"; }
        }
        /// <summary>
        /// 頂点ｼｰｹﾝｽ終了
        /// </summary>
        public bool IsSeqEnd
        {
            get { return Code == 0 && Value == "SEQEND"; }
        }
        /// <summary>
        /// 3D面
        /// </summary>
        public bool Is3DFace
        {
            // From here on, each property recognises one entity type name with the same code 0
            // test.
            get { return Code == 0 && Value == "3DFACE"; }
        }
        /// <summary>
        /// 3D立体
        /// </summary>
        public bool Is3DSolid
        {
            get { return Code == 0 && Value == "3DSOLID"; }
        }
        /// <summary>
        /// ﾌﾟﾛｷｼｴﾝﾃｨﾃｨ
        /// </summary>
        public bool IsACadProxyEntity
        {
            get { return Code == 0 && Value == "ACAD_PROXY_ENTITY"; }
        }
        /// <summary>
        /// 円弧
        /// </summary>
        public bool IsArc
        {
            get { return Code == 0 && Value == "ARC"; }
        }
        /// <summary>
        /// 属性
        /// </summary>
        public bool IsAttDef
        {
            get { return Code == 0 && Value == "ATTDEF"; }
        }
        /// <summary>
        /// 属性値
        /// </summary>
        public bool IsAttLib
        {
            get { return Code == 0 && Value == "ATTRIB"; }
        }
        public bool IsBody
        {
            get { return Code == 0 && Value == "BODY"; }
        }
        /// <summary>
        /// 円
        /// </summary>
        public bool IsCircle
        {
            get { return Code == 0 && Value == "CIRCLE"; }
        }
        /// <summary>
        /// 寸法
        /// </summary>
        public bool IsDimension
        {
            get { return Code == 0 && Value == "DIMENSION"; }
        }
        /// <summary>
        /// 楕円
        /// </summary>
        public bool IsEllipse
        {
            get { return Code == 0 && Value == "ELLIPSE"; }
        }
        /// <summary>
        /// ﾊﾟﾀｰﾝ
        /// </summary>
        public bool IsHatch
        {
            get { return Code == 0 && Value == "HATCH"; }
        }
        /// <summary>
        /// 画像
        /// </summary>
        public bool IsImage
        {
            get { return Code == 0 && Value == "IMAGE"; }
        }
        /// <summary>
        /// ﾌﾞﾛｯｸ参照
        /// </summary>
        public bool IsInsert
        {
            get { return Code == 0 && Value == "INSERT"; }
        }
        /// <summary>
        /// ﾘｰﾀﾞｰ(矢印線)
        /// </summary>
        public bool IsLeader
        {
            get { return Code == 0 && Value == "LEADER"; }
        }
        /// <summary>
        /// 線
        /// </summary>
        public bool IsLine
        {
            get { return Code == 0 && Value == "LINE"; }
        }
        /// <summary>
        /// ﾗｲﾄｳｪｲﾄﾎﾟﾘﾗｲﾝ
        /// </summary>
        public bool IsLwPolyline
        {
            get { return Code == 0 && Value == "LWPOLYLINE"; }
        }
        /// <summary>
        /// ﾏﾙﾁﾗｲﾝ
        /// </summary>
        public bool IsMultiLine
        {
            get { return Code == 0 && Value == "MLINE"; }
        }
        /// <summary>
        /// 文字列
        /// </summary>
        public bool IsMultiText
        {
            get { return Code == 0 && Value == "MTEXT"; }
        }
        /// <summary>
        /// OLEﾌﾚｰﾑ
        /// </summary>
        public bool IsOleFrame
        {
            get { return Code == 0 && Value == "OLEFRAME"; }
        }
        /// <summary>
        /// OLE2.0ﾌﾚｰﾑ
        /// </summary>
        public bool IsOle2Frame
        {
            get { return Code == 0 && Value == "OLE2FRAME"; }
        }
        /// <summary>
        /// 点要素
        /// </summary>
        public bool IsPoint
        {
            get { return Code == 0 && Value == "POINT"; }
        }
        /// <summary>
        /// ﾎﾟﾘﾗｲﾝ
        /// </summary>
        public bool IsPolyline
        {
            get { return Code == 0 && Value == "POLYLINE"; }
        }
        /// <summary>
        /// ﾚｲ
        /// </summary>
        public bool IsRay
        {
            get { return Code == 0 && Value == "RAY"; }
        }
        /// <summary>
        /// ﾘｰｼﾞｮﾝ
        /// </summary>
        public bool IsRegion
        {
            get { return Code == 0 && Value == "REGION"; }
        }
        public bool IsShape
        {
            get { return Code == 0 && Value == "SHAPE"; }
        }
        /// <summary>
        /// ｿﾘｯﾄﾞ
        /// </summary>
        public bool IsSolid
        {
            get { return Code == 0 && Value == "SOLID"; }
        }
        /// <summary>
        /// ｽﾌﾟﾗｲﾝ
        /// </summary>
        public bool IsSpline
        {
            get { return Code == 0 && Value == "SPLINE"; }
        }
        /// <summary>
        /// 文字列
        /// </summary>
        public bool IsText
        {
            get { return Code == 0 && Value == "TEXT"; }
        }
        /// <summary>
        /// 公差記号
        /// </summary>
        public bool IsTolerance
        {
            get { return Code == 0 && Value == "TOLERANCE"; }
        }
        /// <summary>
        /// ﾄﾚｰｽ
        /// </summary>
        public bool IsTrace
        {
            get { return Code == 0 && Value == "TRACE"; }
        }
        /// <summary>
        /// ﾋﾞｭｰ
        /// </summary>
        public bool IsViewport
        {
            get { return Code == 0 && Value == "VIEWPORT"; }
        }
        /// <summary>
        /// 構築線
        /// </summary>
        public bool IsXLine
        {
            get { return Code == 0 && Value == "XLINE"; }
        }
    }
    #endregion

    #region DxfHeader
    /// <summary>
    /// Plain holder for drawing limits, extents and a scale factor. The points start at (0,0,0) and
    /// Scale at 1.0 until a reader assigns them.
    /// </summary>
    public class DxfHeader
    {
        public DxfPointF LimitMin;
        public DxfPointF LimitMax;
        public DxfPointF ExtMin;
        public DxfPointF ExtMax; 
        public double Scale = 1.0;
        public DxfHeader() { }
    }
    #endregion


    #region DxfEntityについて

    /// <summary>
    /// Base for parsed entities. A reader creates the subclass for an entity's type record and
    /// passes each following record to Read. Read returns true when it consumed the record and
    /// false when the code is unknown to it.
    /// </summary>
    public abstract class DxfEntity
    {
        protected DxfEntityTypes m_entityType;
        protected string m_layer;
        protected string m_lineType;
        protected int m_color;

        /// <summary>
        /// Clear is virtual, so this call already runs the subclass override. C# runs derived field
        /// initializers before the base constructor, so lists such as DxfPolyline.m_points already
        /// exist when that override clears them.
        /// </summary>
        public DxfEntity() { Clear(); }
        /// <summary>
        /// 要素の型
        /// </summary>
        public DxfEntityTypes EntityType { get { return m_entityType; } }
        /// <summary>
        /// レイヤ名称
        /// </summary>
        public string LayerName {get{return m_layer;}}

        public int DxfColor { get { return m_color;} }

        public virtual void Clear()
        {
            // These defaults apply when an entity omits the groups: layer "0", linetype
            // "CONTINUOUS" and color 256, which DXF uses for BYLAYER.
            m_entityType = DxfEntityTypes.Unknown;
            m_layer = "0";
            m_lineType = "CONTINUOUS";
            m_color = 256;
        }
        /// <summary>
        /// Copies only the shared fields, and src is dereferenced directly, so it must not be null.
        /// Subclasses call this first and then copy their own fields when src has their type.
        /// </summary>
        public virtual void Copy(DxfEntity src)
        {
            m_entityType = src.m_entityType;
            m_layer = src.m_layer;
            m_lineType = src.m_lineType;
            m_color = src.m_color;
        }
        public abstract DxfEntity Clone();

        /// <summary>
        /// Handles the groups every entity shares: 6 is the linetype, 8 the layer and 62 the color
        /// number. Any other code returns false, so the overriding Read can try its own codes. A
        /// color value that is not an integer leaves m_color unchanged and also returns false.
        /// </summary>
        public virtual bool Read(DxfRecord record)
        {
            switch (record.Code)
            {
                case 6:
                    m_lineType = record.Value;
                    return true;
                case 8:
                    m_layer = record.Value;
                    return true;
                case 62:
                    try
                    {
                        m_color = Convert.ToInt32(record.Value);
                    }
                    catch { return false; }
                    return true;
            }
            return false;
        }
    }
    #endregion
    #region  線分エンティティについて
    /// <summary>
    /// 線分
    /// </summary>
    public class DxfLine : DxfEntity
    {
        /// <summary>
        /// Start and end point. Each coordinate is filled separately as its group code arrives.
        /// </summary>
        private DxfPointF m_sp, m_ep;

        /// <summary>
        /// 始端点
        /// </summary>
        public DxfPointF SP{get{return m_sp;}}
        /// <summary>
        /// 終端点
        /// </summary>
        public DxfPointF EP { get { return m_ep; } }

        /// <summary>
        /// The base constructor has already run this class's Clear, so Clear runs twice here; both
        /// runs set the same values.
        /// </summary>
        public DxfLine() : base() { Clear(); }

        public override void Clear()
        {
            base.Clear();
            m_entityType = DxfEntityTypes.Line;
        }

        public override void Copy(DxfEntity src)
        {
            base.Copy(src);
            // When src is another entity type, only the shared fields are copied and the points
            // stay as they were.
            if(src is DxfLine){
                DxfLine l = (DxfLine)src;
                m_sp = l.m_sp;
                m_ep = l.m_ep;
            }
        }

        /// <summary>
        /// Clone fills a new instance through Copy, so it holds its own point values.
        /// </summary>
        public override DxfEntity Clone()
        {
            DxfLine l = new DxfLine();
            l.Copy(this);
            return l;
        }

        public override bool Read(DxfRecord record)
        {
            // Shared codes are tried first. Codes 10/20/30 set the start point's X/Y/Z and
            // 11/21/31 the end point's. For example, record 21 with value "5.0" sets EP.Y to 5.0.
            // Any other code returns false.
            if (base.Read(record)) return true;
            switch (record.Code)
            {
                case 10:    
                    m_sp.X = record.DoubleValue;
                    return true;
                case 11:
                    m_ep.X = record.DoubleValue;
                    return true;
                case 20:
                    m_sp.Y = record.DoubleValue;
                    return true;
                case 21:
                    m_ep.Y = record.DoubleValue;
                    return true;
                case 30:
                    m_sp.Z = record.DoubleValue;
                    return true;
                case 31:
                    m_ep.Z = record.DoubleValue;
                    return true;
            }
            return false;
        }
    }
    #endregion
    #region ﾎﾟﾘﾗｲﾝ
    /// <summary>
    /// ﾎﾟﾘﾗｲﾝ
    /// </summary>
    public class DxfPolyline : DxfEntity
    {
        /// <summary>
        /// m_vertex collects the coordinates of the VERTEX currently being read. m_isVertex is true
        /// from a VERTEX record until the next VERTEX or SEQEND, and the vertex is added to
        /// m_points only when one of those markers closes it.
        /// </summary>
        private DxfPointF m_vertex;
        private System.Collections.ArrayList m_points = new System.Collections.ArrayList();
        private bool m_isClose = false;
        private double m_height = 0.0;
        /// <summary>
        /// Holds the 70 flag of the latest vertex only; each vertex overwrites it.
        /// </summary>
        private int m_vertexFlag = 0;   // VERTEXのフラグ

        private bool m_isVertex = false;

        /// <summary>
        /// 頂点ﾘｽﾄ
        /// </summary>
        public System.Collections.ArrayList Points { get { return m_points; } }
        /// <summary>
        /// 閉フラグ
        /// </summary>
        public bool IsClose { get { return m_isClose; } }
        /// <summary>
        /// 厚さ
        /// </summary>
        public double Height { get { return m_height; } }

        public DxfPolyline() : base() { Clear(); }

        public override void Clear()
        {
            base.Clear();
            m_entityType = DxfEntityTypes.Polyline;
            m_points.Clear();
            m_isClose = false;
            m_height = 0.0;
            m_vertexFlag = 0;
        }

        /// <summary>
        /// The ArrayList holds boxed DxfPointF values, so the new list gets its own copies of the
        /// points instead of sharing the source list.
        /// </summary>
        public override void Copy(DxfEntity src)
        {
            base.Copy(src);
            if(src is DxfPolyline){
                DxfPolyline l = (DxfPolyline)src;
                m_points.Clear();
                foreach (DxfPointF p in l.m_points)
                    m_points.Add(p);
                m_isClose = l.m_isClose;
                m_height = l.m_height;
                m_vertexFlag = l.m_vertexFlag;
            }
        }

        public override DxfEntity Clone()
        {
            DxfPolyline l = new DxfPolyline();
            l.Copy(this);
            return l;
        }

        /// <summary>
        /// Records before the first VERTEX belong to the polyline itself. Each VERTEX stores the
        /// pending vertex and starts a new one at (0,0,0), and SEQEND stores the last. For example,
        /// 70=1, VERTEX, 10=0, 20=0, VERTEX, 10=5, 20=0, SEQEND gives Points (0,0,0), (5,0,0) with
        /// IsClose true. Shared codes are tried first, so a layer or color inside a VERTEX also
        /// overwrites the polyline's value.
        /// </summary>
        public override bool Read(DxfRecord record)
        {
            if (base.Read(record)) return true;
            else if (record.IsVertex)
            {
                if(m_isVertex) m_points.Add(m_vertex);
                m_vertex = new DxfPointF();
                m_isVertex = true;
                return true;
            }
            else if (record.IsSeqEnd)
            {
                if (m_isVertex) m_points.Add(m_vertex);
                m_isVertex = false;
                return true;
            }
            switch (record.Code)
            {
                // X and Y outside a vertex, the polyline's own 10/20 group, are consumed but not
                // kept.
                case 10:
                    if (m_isVertex)
                        m_vertex.X = record.DoubleValue;
                    return true;
                case 20:
                    if (m_isVertex)
                        m_vertex.Y = record.DoubleValue;
                    return true;
                // Code 30 on the polyline record itself is kept as its height; inside a vertex it
                // is that vertex's Z.
                case 30:
                    if (m_isVertex)
                        m_vertex.Z = record.DoubleValue;
                    else
                        m_height = record.DoubleValue;
                    return true;
                // Outside a vertex, only bit 1 of the flag is read: 1 or 9 mark the polyline
                // closed, while 0 or 8 leave it open.
                case 70:
                    if (m_isVertex)
                        m_vertexFlag = record.IntValue;
                    else
                        m_isClose = ((record.IntValue & 1) == 1);
                    return true;
            }
            return false;
        }
    }
	#endregion
    #region  軽量ﾎﾟﾘﾗｲﾝ
	/// <summary>
    /// 軽量ﾎﾟﾘﾗｲﾝ
    /// </summary>
	public class DxfLwPolyline : DxfEntity
	{
        /// <summary>
        /// Holds the vertex whose X has arrived and whose Y is still awaited; m_isVertex is true
        /// during that gap.
        /// </summary>
        private DxfPointF m_vertex;
        private System.Collections.ArrayList m_points = new System.Collections.ArrayList();
        private bool m_isClose = false;
        private double m_height = 0.0;

        private bool m_isVertex = false;

        public DxfLwPolyline() : base() { Clear(); }

        public override void Clear()
        {
            base.Clear();
            m_entityType = DxfEntityTypes.LwPolyline;
            m_points.Clear();
            m_isClose = false;
            m_height = 0.0;
        }

        public override void Copy(DxfEntity src)
        {
            base.Copy(src);
            if (src is DxfLwPolyline)
            {
                DxfLwPolyline l = (DxfLwPolyline)src;
                m_points.Clear();
                foreach (DxfPointF p in l.m_points)
                    m_points.Add(p);
                m_isClose = l.m_isClose;
                m_height = l.m_height;
            }
        }

        public override DxfEntity Clone()
        {
            DxfLwPolyline l = new DxfLwPolyline();
            l.Copy(this);
            return l;
        }

        /// <summary>
        /// LWPOLYLINE gives its vertices as repeated 10/20 pairs on the entity record itself, so a
        /// vertex is added as soon as a 20 follows a 10. For example, 10=1, 20=2, 10=3, 20=4 gives
        /// (1,2) and (3,4). A second 10 before a 20 is ignored and keeps the first X, and a 20 with
        /// no pending X is dropped. Z stays 0 because code 30 is not handled.
        /// </summary>
        public override bool Read(DxfRecord record)
        {
            if (base.Read(record)) return true;
            switch (record.Code)
            {
                case 10:
                    if (!m_isVertex)
                    {
                        m_vertex = new DxfPointF();
                        m_vertex.X = record.DoubleValue;
                        m_isVertex = true;
                    }
                    return true;
                case 20:
                    if (m_isVertex)
                    {
                        m_vertex.Y = record.DoubleValue;
                        m_points.Add(m_vertex);
                        m_isVertex = false;
                    }
                    return true;
                // Code 38 is the elevation shared by all vertices and is stored as the height.
                case 38:
                    m_height = record.DoubleValue;
                    return true;
                case 70:
                    // As with POLYLINE, bit 1 of the flag marks the shape closed.
                    m_isClose = ((record.IntValue & 1) == 1);
                    return true;
                // The vertex count (90) is consumed and not checked; the list length comes from
                // the 10/20 pairs actually read.
                case 90:
                    return true;
            }
            return false;
        }
	}
    #endregion
    #region 円エンティティ
    /// <summary>
    /// 円
    /// </summary>
    public class DxfCircle : DxfEntity
    {
        /// <summary>
        /// Centre and radius are protected so a subclass can read them directly.
        /// </summary>
        protected DxfPointF m_cp;
        protected double m_radius;

        public DxfCircle() : base() { Clear(); }

        public override void Clear()
        {
            base.Clear();
            m_entityType = DxfEntityTypes.Circle;
            m_radius = 0.0;
        }

        public override void Copy(DxfEntity src)
        {
            base.Copy(src);
            if (src is DxfCircle)
            {
                DxfCircle c = (DxfCircle)src;
                m_cp = c.m_cp;
                m_radius = c.m_radius;
            }
        }

        public override DxfEntity Clone()
        {
            DxfCircle c = new DxfCircle();
            c.Copy(this);
            return c;
        }

        /// <summary>
        /// Codes 10/20/30 set the centre's X/Y/Z and 40 the radius. For example, on a new instance,
        /// 10="2", 20="3" and 40="1.5" describe a circle of radius 1.5 at (2,3,0).
        /// </summary>
        public override bool Read(DxfRecord record)
        {
            if (base.Read(record)) return true;
            switch (record.Code)
            {
                case 10:
                    m_cp.X = record.DoubleValue;
                    return true;
                case 20:
                    m_cp.Y = record.DoubleValue;
                    return true;
                case 30:
                    m_cp.Z = record.DoubleValue;
                    return true;
                case 40:
                    m_radius = record.DoubleValue;
                    return true;
            }
            return false;
        }
    }
    #endregion
}
