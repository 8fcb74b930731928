/*
 * Writes an MDX file as a header followed by entities. The constructor writes a header to reserve
 * its space and moves to the data section. Each WriteEntity then appends at the current position,
 * records that position as the section offset for the first entity of its kind, and widens the
 * header's bounding box. Close returns to the start and writes the header again, so the offsets
 * and bounds reach the file only when Close is called.
 */
using System;
using System.Text;
using System.IO;

namespace AlnoRex.DataConvert.MDX
{
  public class MdxFileWriter
  {
    protected MdxFileHeader m_mdxHeader = null;//ヘッダ
    protected System.IO.BinaryWriter m_mdxWriter = null;//バイナリライター
    protected bool m_ready = false;//準備完了
    private string m_error = "";
    /// <summary>
    /// Stays true until the first successful write, so the first entity's bounds replace the
    /// header's box instead of being merged into it.
    /// </summary>
    private bool m_isFirst = true;//最初の書込み
    protected System.Text.Encoding m_encoder = GIS.Localizer.CurrentEncoding;//エンコーディング

    public MdxFileWriter(string filename)
    {
      // FileMode.Create truncates any existing file of the same name.
      FileStream  writer = new FileStream(filename,FileMode.Create,FileAccess.Write);
      m_mdxWriter = new BinaryWriter(writer);

      m_mdxHeader = new MdxFileHeader();
      // This first header write only reserves the header area; Close rewrites it with the gathered
      // offsets and bounds.
      m_mdxHeader.Write(m_mdxWriter);

      //dataセクション開始位置に移動
      m_mdxWriter.BaseStream.Seek(m_mdxHeader.DataHead,SeekOrigin.Begin);

      m_ready = true;
      m_isFirst = true;
    }

    /// <summary>
    /// MDXファイルヘッダ
    /// </summary>
    public MdxFileHeader Header
    {
      get{return m_mdxHeader;}
      // The setter hands the value to Copy on the writer's own header instead of replacing the
      // reference, so later offsets and bounds are recorded in that same header object.
      set{m_mdxHeader.Copy(value);}
    }

    /// <summary>
    /// 最終処理エラーメッセージ
    /// </summary>
    public string LastError
    {
      get{return m_error;}
    }

    public void Close()
    {
      // Rewriting the header at offset 0 after all entities are written is what stores the section
      // offsets and bounds that WriteEntity gathered.
      if (m_mdxWriter != null)
      {
        //ファイルポインタ（先頭にもどる）
        m_mdxWriter.BaseStream.Seek(0, SeekOrigin.Begin);
        //ヘッダ書き出し
        m_mdxHeader.Write(m_mdxWriter);

        m_mdxWriter.Flush();
        m_mdxWriter.Close();
        m_mdxWriter = null;
      }
      m_mdxHeader = null;
      m_ready = false;
    }

    /// <summary>
    /// 書込み
    /// </summary>
    /// <param name="entity">書込みエンティティ</param>
    /// <returns>成功すれば０を返す</returns>
    public int WriteEntity(MdxEntity entity)
    {
      // The position before the write is where this entity begins.
      long fileptr = m_mdxWriter.BaseStream.Position;

      //各座標が初めてなら、ファイルポインタを登録　
      if (entity.ObjCode == MdxObjCodes.Polyline40 || entity.ObjCode == MdxObjCodes.Polyline41 ||
          entity.ObjCode == MdxObjCodes.Polyline42 || entity.ObjCode == MdxObjCodes.Polyline43 ||
          entity.ObjCode == MdxObjCodes.Polyline44)
      {
        // Only the first entity of a kind sets the offset, so the head points at the earliest
        // entity of that kind.
        if (m_mdxHeader.PolylineHead == 0) m_mdxHeader.PolylineHead = fileptr;
      }
      else if (entity.ObjCode == MdxObjCodes.Polygon50 || entity.ObjCode == MdxObjCodes.Polygon53)
      {
        if (m_mdxHeader.PolygonHead == 0) m_mdxHeader.PolygonHead = fileptr;
      }
      else if (entity.ObjCode == MdxObjCodes.Symbol60)
      {
        if (m_mdxHeader.SymbolHead == 0) m_mdxHeader.SymbolHead = fileptr;
      }
      else if (entity.ObjCode == MdxObjCodes.Text70)
      {
        if (m_mdxHeader.TextHead == 0) m_mdxHeader.TextHead = fileptr;
      }
      else if (entity.ObjCode == MdxObjCodes.GroupLine91 || entity.ObjCode == MdxObjCodes.GroupLine92)
      {
        if (m_mdxHeader.GroupHead == 0) m_mdxHeader.GroupHead = fileptr;
      }
      else if (entity.ObjCode == MdxObjCodes.Kukuri151)
      {
        if (m_mdxHeader.KukuriHead == 0) m_mdxHeader.KukuriHead = fileptr;
      }
      else
      {
        m_error = "対応していないMdxObjCode型が指定されました。";
        // A rejected code returns -1 before anything is written or recorded.
        return -1;
      }

      //ファイル書込み
      int ret = m_ready && entity != null ? entity.Write(m_mdxWriter) : -1;

      //ファイル書込みが成功したらヘッダのXY座標範囲を更新する
      if (ret >= 0)
      {
        // The four bounds are used as lower X, lower Y, upper X and upper Y, and each is cast to
        // long, which truncates toward zero. For example, a first entity with (10.7, 20.2, 30.9,
        // 40.1) sets SW (10, 20) and NE (30, 40); a second with (5, 25, 35, 38) widens them to SW
        // (5, 20) and NE (35, 40).
        double[] bound = entity.Bounds;
        if (m_isFirst)
        {
          m_mdxHeader.SouthWestX = (long)bound[0];
          m_mdxHeader.SouthWestY = (long)bound[1];
          m_mdxHeader.NorthEastX = (long)bound[2];
          m_mdxHeader.NorthEastY = (long)bound[3];
          m_isFirst = false;
        }
        else
        {
          m_mdxHeader.SouthWestX = Math.Min(m_mdxHeader.SouthWestX,(long)bound[0]);
          m_mdxHeader.SouthWestY = Math.Min(m_mdxHeader.SouthWestY,(long)bound[1]);
          m_mdxHeader.NorthEastX = Math.Max(m_mdxHeader.NorthEastX,(long)bound[2]);
          m_mdxHeader.NorthEastY = Math.Max(m_mdxHeader.NorthEastY,(long)bound[3]);
        }
      }
      return ret;
    }
  }
}
