/*
 * Opens an MDX file for reading, reads its header once in the constructor, and then serves
 * entities from one shared BinaryReader. ReadStart seeks that reader to the section offset the
 * header records for an object code. The ReadEntity overloads hand the same reader to the entity's
 * own Read, so a caller calls ReadStart for a kind before reading entities of that kind. Failures
 * come back as a false or -1 return with the message left in LastError; only errors raised by the
 * stream itself surface as exceptions. Close releases the stream and puts the reader back in the
 * not-ready state.
 */
using System.Text;
using System.IO;

namespace AlnoRex.DataConvert.MDX
{
  /// <summary>
  /// MDXファイルリーダークラス
  /// </summary>
  public class MdxFileReader
  {
    /// <summary>
    /// Null when the file was missing or after Close, so every read path checks m_ready before
    /// using it.
    /// </summary>
    protected MdxFileHeader m_mdxHeader = null;//ヘッダ
    protected System.IO.BinaryReader m_mdxReader = null;//バイナリリーダー
    /// <summary>
    /// True only between a successful constructor and Close; while it is false, all ReadStart and
    /// ReadEntity calls fail.
    /// </summary>
    protected bool m_ready = false;//ファイル読み込み準備完了
    /// <summary>
    /// Holds the message of the most recent failure and is never cleared on success, so read it
    /// only after a false or -1 return.
    /// </summary>
    private string m_error = "";
    /// <summary>
    /// Taken from GIS.Localizer.CurrentEncoding when the instance is created, so a later change of
    /// that setting does not reach an existing reader.
    /// </summary>
    protected System.Text.Encoding m_encoder = GIS.Localizer.CurrentEncoding;//エンコーディング


    /// <summary>
    /// MDXファイル読み込みクラスコンストラクタ
    /// </summary>
    /// <param name="filename">ファイル名</param>
    public MdxFileReader(string filename)
    {
      //ファイル存在チェック
      if (!File.Exists(filename))
      {
        // A missing file does not throw: the constructor returns early, leaving m_ready false and
        // the header null, and the caller learns of it through LastError.
        m_error = "ファイル" + filename + "は存在していません。";
        return;
      }
      //ストリーム作成
      FileStream reader = new FileStream(filename,FileMode.Open,FileAccess.Read);
      // The stream is opened read-only and stays open for the life of the reader; only Close
      // releases it.
      m_mdxReader = new BinaryReader(reader);

      //ヘッダ読み込み
      m_mdxHeader = new MdxFileHeader();
      // The header is read from the start of the stream, and every later ReadStart seek relies on
      // the offsets it supplies.
      m_mdxHeader.Read(m_mdxReader);

      m_ready = true;
    }

    /// <summary>
    /// MDXファイルヘッダ
    /// </summary>
    public MdxFileHeader Header
    {
      get{return m_mdxHeader;}
    }
    /// <summary>
    /// ファイル位置
    /// </summary>
    public long SeekPos
    {
      get
      {
        // Returns 0 after Close or when the file was missing, instead of throwing.
        return m_mdxReader != null ? m_mdxReader.BaseStream.Position : 0;
      }
    }
    /// <summary>
    /// 最終処理エラーメッセージ
    /// </summary>
    public string LastError
    {
      get{return m_error;}
    }

    /// <summary>
    /// ファイルを閉じる
    /// </summary>
    public void Close()
    {
      // A second call does nothing more because the reader is already null; after Close, ReadStart
      // reports the file as not open.
      m_mdxHeader = null;
      if (m_mdxReader != null)
      {
        m_mdxReader.Close();
        m_mdxReader = null;
      }
      m_ready = false;
    }

    /// <summary>
    /// 読み出し開始
    /// </summary>
    /// <param name="mdxObjCode">オブジェクトコード</param>
    /// <returns>開始できたらtrueを返す</returns>
    public bool ReadStart(MdxObjCodes mdxObjCode)
    {
      if (m_ready)
      {
        long pos = 0;
        // Several object codes share one section: the five polyline codes map to PolylineHead, and
        // the two polygon codes and the two group-line codes map to their own heads. For example,
        // Polyline42 seeks to the same place as Polyline40.
        switch (mdxObjCode)
        {
          case MdxObjCodes.Polyline40:
          case MdxObjCodes.Polyline41:
          case MdxObjCodes.Polyline42:
          case MdxObjCodes.Polyline43:
          case MdxObjCodes.Polyline44:
            pos = m_mdxHeader.PolylineHead;
            break;
          case MdxObjCodes.Polygon50:
          case MdxObjCodes.Polygon53:
            pos = m_mdxHeader.PolygonHead;
            break;
          case MdxObjCodes.Symbol60:
            pos = m_mdxHeader.SymbolHead;
            break;
          case MdxObjCodes.Text70:
            pos = m_mdxHeader.TextHead;
            break;
          case MdxObjCodes.GroupLine91:
          case MdxObjCodes.GroupLine92:
            pos = m_mdxHeader.GroupHead;
            break;
          case MdxObjCodes.Kukuri151:
            pos = m_mdxHeader.KukuriHead;
            break;
          default:
            // An unsupported code leaves the stream position unchanged.
            m_error = "対応していないMdxObjCode型が指定されました。";
            return false;
        }
        // Offsets are absolute, counted from the start of the file.
        m_mdxReader.BaseStream.Seek(pos,System.IO.SeekOrigin.Begin);
        return true;
      }
      else
      {
        m_error = "ファイルが開かれていません。";
        return false;
      }
    }
    /// <summary>
    /// エンティティ読み込み
    /// </summary>
    /// <param name="entity">読み込みエンティティ格納バッファ</param>
    /// <returns>成功すれば０を返す</returns>
    public int ReadEntity(MdxPolyline entity)
    {
      // The one-argument overloads pass a seek position of 0 to the entity's Read.
      return ReadEntity(entity,0);
    }
    /// <summary>
    /// エンティティ読み込み
    /// </summary>
    /// <param name="entity">読み込みエンティティ格納バッファ</param>
    /// <param name="seekPos">検索位置</param>
    /// <returns>成功すれば０を返す</returns>
    public int ReadEntity(MdxPolyline entity,long seekPos)
    {
      // Returns -1 without reading when the reader is not ready, the buffer is null or the
      // header's polyline offset is not positive; otherwise it returns whatever the entity's Read
      // returns. The method does not seek by itself, so the stream must already be placed, for
      // example by ReadStart(Polyline40). The long position is narrowed to int.
      return m_ready && entity != null && m_mdxHeader.PolylineHead > 0 ?
        entity.Read((int)seekPos,m_mdxReader) : -1;
    }

    /// <summary>
    /// エンティティ読み込み
    /// </summary>
    /// <param name="entity">読み込みエンティティ格納バッファ</param>
    /// <returns>成功すれば０を返す</returns>
    public int ReadEntity(MdxPolygon entity)
    {
      return ReadEntity(entity, 0);
    }
    /// <summary>
    /// エンティティ読み込み
    /// </summary>
    /// <param name="entity">読み込みエンティティ格納バッファ</param>
    /// <param name="seekPos">検索位置</param>
    /// <returns>成功すれば０を返す</returns>
    public int ReadEntity(MdxPolygon entity,long seekPos)
    {
      // Same rules as the polyline overload, but gated on PolygonHead.
      return m_ready && entity != null && m_mdxHeader.PolygonHead > 0 ?
        entity.Read((int)seekPos,m_mdxReader) : -1;
    }

    /// <summary>
    /// エンティティ読み込み
    /// </summary>
    /// <param name="entity">読み込みエンティティ格納バッファ</param>
    /// <returns>成功すれば０を返す</returns>
    public int ReadEntity(MdxSymbol entity)
    {
      return ReadEntity(entity, 0);
    }
    /// <summary>
    /// エンティティ読み込み
    /// </summary>
    /// <param name="entity">読み込みエンティティ格納バッファ</param>
    /// <param name="seekPos">検索位置</param>
    /// <returns>成功すれば０を返す</returns>
    public int ReadEntity(MdxSymbol entity,long seekPos)
    {
      // Same rules as the polyline overload, but gated on SymbolHead.
      return m_ready && entity != null && m_mdxHeader.SymbolHead > 0 ?
        entity.Read((int)seekPos,m_mdxReader) : -1;
    }

    /// <summary>
    /// エンティティ読み込み
    /// </summary>
    /// <param name="entity">読み込みエンティティ格納バッファ</param>
    /// <returns>成功すれば０を返す</returns>
    public int ReadEntity(MdxText entity)
    {
      return ReadEntity(entity, 0);
    }
    /// <summary>
    /// エンティティ読み込み
    /// </summary>
    /// <param name="entity">読み込みエンティティ格納バッファ</param>
    /// <param name="seekPos">検索位置</param>
    /// <returns>成功すれば０を返す</returns>
    public int ReadEntity(MdxText entity, long seekPos)
    {
      // Same rules as the polyline overload, but gated on TextHead.
      return m_ready && entity != null && m_mdxHeader.TextHead > 0 ?
        entity.Read((int)seekPos, m_mdxReader) : -1;
    }

    /// <summary>
    /// オブジェクトコードからオブジェクトを作成
    /// </summary>
    /// <param name="mdxObjCode">MDXコード</param>
    /// <returns>生成エンティティ</returns>
    public static MdxEntity CreateMdxEntity(MdxObjCodes mdxObjCode)
    {
      // Maps an object code to an empty entity of its kind, for use as a ReadEntity buffer.
      // GroupLine91, GroupLine92, Kukuri151 and any other code fall through to the final return
      // and yield null, so callers must check the result.
      switch (mdxObjCode)
      {
        case MdxObjCodes.Polyline40:
          return new MdxPolyline();
        case MdxObjCodes.Polyline41:
          return new MdxPolyline();
        case MdxObjCodes.Polyline42:
          return new MdxPolyline();
        case MdxObjCodes.Polyline43:
          return new MdxPolyline();
        case MdxObjCodes.Polyline44:
          return new MdxPolyline();
        case MdxObjCodes.Polygon50:
          return new MdxPolygon();
        case MdxObjCodes.Polygon53:
          return new MdxPolygon();
        case MdxObjCodes.Symbol60:
          return new MdxSymbol();
        case MdxObjCodes.Text70:
          return new MdxText();
      }
      return null;
    }
  }
}
