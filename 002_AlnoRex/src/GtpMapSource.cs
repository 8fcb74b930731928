/*
 * A shapefile-backed map source for target places. Create builds a new map with a single NAME text
 * column and names it from a counter shared by all instances. It then styles the first legend of
 * layer 1 according to the geometry type. SaveUI asks for a .shp path and passes it to Save, which
 * writes through the base class. Only when that write returns 0 does Save also save the legend and
 * stamp the companion GMI file with the intention string. EditEntity hands the active view to the
 * target-place editing handler.
 */
using System;
using System.Collections.Generic;
using System.Drawing;
using System.Windows.Forms;
using System.IO;
using AlnoRex.DataConvert.Shape;
using AlnoRex.Commands.Edit;
using AlnoRex.Coordinate;

namespace AlnoRex
{
    /// <summary>
    /// 目的地機能(shapeファイル操作用)
    /// </summary>
    [CLSCompliant(true)]
    public class GtpMapSource : ShpMapSource
    {
        /// <summary>
        /// Create reads this layer right after base.Create, so it relies on that call having made
        /// layer 1.
        /// </summary>
        private const int ctLayerID = 1;
        private const string ctIntention = "GpsTargetPlace"; // ヘッダに格納する文字列

        /// <summary>
        /// Static, so all instances share it and it is never reset here; it is incremented before
        /// use, so the first new map gets suffix 1, the next 2.
        /// </summary>
        private static int m_lastNewFileNo = 0;
        
        /// <summary>
        /// DBFフィールド類を作り出す
        /// </summary>
        /// <returns></returns>
        private List<DbfField> MakeDbfFields()
        {
            // Each call builds a fresh list with one 20-character text column and no decimals.
            return new List<DbfField>()
            {
                new DbfField("NAME", DbfFieldTypes.Character, 20, 0),
            };
        }

        /// <summary>
        /// コンストラクタ
        /// </summary>
        public GtpMapSource()
        {
        }

        /// <summary>
        /// 新規作成
        /// </summary>
        /// <param name="type">新規作成するファイルのタイプ</param>
        /// <returns>マップID</returns>
        public int Create(ShapeTypes type)
        {
            base.Create(type);

            SetDbfHeader(MakeDbfFields());

            bool isjp = GIS.IsLangJp;
            GeoLayer layer = m_layers.GetLayer(ctLayerID);
            layer.Name = (isjp) ? "新規目的地" : "NewFile";
            m_lastNewFileNo++;

            this.Pinned = false;
            this.MapFile = "";
            this.MapName = ((isjp) ? "新規目的地" : "NewFile") + m_lastNewFileNo.ToString();
            // New maps start in the JGD2000 world coordinate system.
            this.MapCoord = GeoCoords.WorldJGD2000;

            // 凡例を作成する
            GeoLegend legend = m_layers.GetLayer(ctLayerID).GetLegendByIndex(0);
            // Any type other than PolyLine or Polygon, for example Point, gets the point legend.
            if(type == ShapeTypes.PolyLine)
            {
                legend.LegendType = GeoObjTypes.Lin;
                legend.PenColor = Color.LightGreen;
            }
            else if(type == ShapeTypes.Polygon)
            {
                legend.LegendType = GeoObjTypes.Pgn;
                legend.PenColor = Color.LightGreen;
                legend.BrushColor = Color.LightGreen;
                legend.BrushStyle = "Solid";
                // An alpha of 0.3 keeps the fill partly transparent.
                legend.BrushAlpha = 0.3;
            }
            else
            {
                legend.LegendType = GeoObjTypes.Pnt;
                legend.PointSize = 5;
                legend.PointColor = Color.LightGreen;
            }

            return base.MapID;
        }

        /// <summary>
        /// ファイルを開いて初期化する
        /// </summary>
        /// <param name="filename">オープンするファイル名</param>
        /// <param name="options">オープンオプション</param>
        /// <returns>マップID</returns>
        public override int Open(string filename, MapOpenOptions options)
        {
            base.Open(filename, options);

            return base.MapID;
        }

        /// <summary>
        /// 内容部分を描画
        /// </summary>
        /// <param name="node">描画するノード</param>
        /// <param name="g">描画用グラフィックオブジェクト</param>
        /// <param name="top">描画するエリアの一番上Y座標</param>
        /// <param name="width">幅</param>
        public override void DrawContentsNode(MapSourceNode node, Graphics g, int top, int width)
        {
            // The generated Resources property creates a new Bitmap on each access, so disposing
            // it after drawing does not affect later calls.
            Bitmap image = Properties.Resources.PlaceFile32;

            base.DrawContentsNode(node, g, top, width, image);

            image.Dispose();
        }

        /// <summary>
        /// 編集する多角形を切り替える
        /// </summary>
        public override void EditEntity()
        {
            // Editing state lives in the handler; this class only swaps it onto the active view.
            MapView.ActiveMapView.EventHandler = new TargetPlaceOperationHandler();
        }

        /// <summary>
        /// マップファイルを保存
        /// </summary>
        /// <returns>保存ダイアログでキャンセルされたかどうか</returns>
        public override DialogResult SaveUI()
        {
            SaveFileDialog dialog = new SaveFileDialog();
            // New maps propose MapName as the file name, while saved ones reopen in their current
            // folder with their current file name.
            if (base.MapState.IsNewFile)
                dialog.FileName = base.MapName;
            else
            {
                dialog.InitialDirectory = Path.GetDirectoryName(base.MapFile);
                dialog.FileName = Path.GetFileName(base.MapFile);
            }
            bool isjp = GIS.IsLangJp;
            dialog.Filter = (isjp) ? "shapeファイル(*.shp)|*.shp" : "shape file(*.shp)|*.shp";
            DialogResult result = dialog.ShowDialog();
                
            if(result == DialogResult.OK)
            {
                // A negative error number from Save turns OK into Cancel, so the caller sees the
                // save as not done.
                if (Save(dialog.FileName) < 0)
                    result = DialogResult.Cancel;
            }
            dialog.Dispose();

            return result;
        }

        /// <summary>
        /// 保存する
        /// </summary>
        /// <param name="filename">保存するファイル名(既に保存しているものもあえてファイル名を指定)</param>
        /// <returns>エラー番号(0:正常終了)</returns>
        public override int Save(string filename)
        {
            int result = base.Save(filename);
            
            // Legend and GMI updates run only after the base write reports 0.
            if(result == 0)
            {
                base.SaveLegend();
                GmiFile gmi = new GmiFile(filename);
                // The GMI file is written again only when its intention differs, so an already
                // marked file is not rewritten.
                if (gmi.Intention != GtpMapSource.ctIntention)
                {
                    gmi.Intention = GtpMapSource.ctIntention;
                    gmi.Save(filename);
                }
            }

            return result;
        }
    }
}
