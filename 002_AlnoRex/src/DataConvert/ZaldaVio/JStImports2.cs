/*
 * Reads and writes binary geometry files that begin with a JStFileHeaderV3. The reader reads the
 * header once to learn its endian byte, then either loads the whole file into memory and converts
 * it with JStFileEndianV3 or reads the input directly. Callers then call ReadStart to jump to the
 * data head, and ReadRecord once per object. The writer collects records in a memory buffer, and
 * WriteFlush or WriteEnd copy that buffer to the output, rewriting the header at offset 0 on the
 * first copy; WriteEnd also stores the final length in the header and closes everything. The Ent
 * subclasses open with file type 1 and accept only object type 1.
 */
using System.Diagnostics;
using System.IO;
using AlnoRex;
using AlnoRex.Markers;


namespace AlnoRex.DataConvert.ZaldaVio
{
    #region --------------==< JStBaseFileReaderV3 >==-----------------------
    /// <summary>既存データ読込みクラスのベースクラス</summary>
    /// <remarks>endian対応</remarks>
    public class JStBaseFileReaderV3
    {
        // メンバ変数 ---------- 
        protected JStFileHeaderV3 m_header = null;		//ヘッダ情報
        /// <summary>
        /// Holds the whole converted file when the endian byte requires conversion; it stays null
        /// when the reader works on the caller's stream directly, so Close only closes it in the
        /// converted case.
        /// </summary>
        protected System.IO.MemoryStream	m_stream = null;	// 入力ストリーム
        protected System.IO.BinaryReader	m_reader = null;	// 入力ファイル
        protected bool 		m_ready = false;		// ready フラグ

        /// <summary>Constructor</summary>
        public JStBaseFileReaderV3()
        {

        }

        /// <summary>ヘッダ情報</summary>
        public JStFileHeaderV3 Header
        {
            get { return m_header; }
            set { m_header = value; }
        }

        /// <summary>現在のシーク位置</summary>
        public long CurrSeekPos
        {
            // Returns 0 before Open or after Close, because m_ready guards every use of the
            // reader.
            get { return m_ready ? m_reader.BaseStream.Position : 0; }
        }

        /// <summary>ファイルサイズ</summary>
        public long FileSize
        {
            get { return m_ready ? m_reader.BaseStream.Length : 0; }
        }

        /// <summary>読み込む前の準備</summary>
        /// <param name="input">読み込みファイル</param>
        /// <param name="fileType">引き込むファイルの種類</param>
        /// <returns>処理結果 0:成功</returns>
        protected int Open(Stream input, byte fileType)
        {
            // readerの作成
            m_reader = new System.IO.BinaryReader(input);

            // ヘッダ情報
            m_header = new JStFileHeaderV3(fileType);

            // ヘッダ情報を読む
            m_header.Read(m_reader);

            // 戻す
            input.Seek(0, SeekOrigin.Begin);

            // endian に対応
            if (m_header.m_endian ==  (byte)'l' || m_header.m_endian ==  (byte)'b')
            {
                // 全てを読み込む
                byte[] buffer = new byte[input.Length];
                // The header was read only to learn the endian byte. After the seek back to 0 the
                // whole file, header included, is loaded and converted, so ReadStart must later
                // skip ahead to m_dataHead.
                input.Read(buffer, 0, (int)input.Length);

                // ローカルエンディアンに変更
                JStFileEndianV3.Read((int)buffer.Length, buffer);

                // メモリストリームに
                m_stream = new System.IO.MemoryStream(buffer);

                // 改めて、このメモリストリームで reader を作成
                m_reader = new System.IO.BinaryReader(m_stream);
            }
            else
            {
                // ファイルストリームで
                m_stream = null;
                // Without conversion the reader works on the caller's stream as it is, starting
                // from position 0 after the seek above.
                m_reader = new System.IO.BinaryReader(input);
            }

            // レディ
            m_ready = true;

            return 0;
        }

        /// <summary>Close関数</summary>
        public void Close()
        {
            // 初期化
            m_header = null;

            if (m_reader != null)
            {
                // Closing the BinaryReader also closes the stream under it, which in the direct
                // case is the caller's input.
                m_reader.Close();
                m_reader = null;
            }

            if (m_stream != null)
            {
                m_stream.Close();
                m_stream = null;
            }

            m_ready = false;
        }

        /// <summary>読み込み開始</summary>
        public int ReadStart()
        {
            // Returns -1 until Open has run, and again after Close.
            if (m_ready)
            {
                // データを読む前にシーク位置を戻す
                m_reader.BaseStream.Seek(m_header.m_dataHead, SeekOrigin.Begin);
                return 0;
            }
            else
                return -1;
        }

        /// <summary>一つのジオメトリを読む(継承して使用する)</summary>
        public virtual int ReadRecord(JStGeoObject rec)
        {
            // Passes through whatever the record's own Read returns, or returns -1 when the reader
            // is not open or rec is null.
            return (m_ready && rec != null) ? rec.Read(m_reader) : -1;
        }

        /// <summary>ジオメトリオブジェクト作成（継承して使用する）</summary>
        public virtual JStGeoObject CreateGeoObject()
        {
            // Subclasses must override this; the base version stops in debug builds and returns
            // null.
            Debug.Assert(false);
            return null;
        }

    }
    #endregion -----------=< JStBaseFileReaderV3 >=-----------------------

    #region ====================< JStEntFileReaderV3 >=======================
    /// <summary> *.ent 形式の差分データを読込むクラスです。</summary>
    public class JStEntFileReaderV3 : JStBaseFileReaderV3
    {
        /// <summary>Constructor</summary>
        public JStEntFileReaderV3(Stream input)
        {
            // Opens with file type 1 and reads the header here, so the object is ready for
            // ReadStart as soon as it is built.
            int result = Open(input, 1);
        }

        /// <summary>線又はポリゴンオブジェクトを読む</summary>
        public override int ReadRecord(JStGeoObject rec)
        {
            // Only records whose ObjType is 1 are read; any other kind gets -1 without touching
            // the stream.
            return rec.ObjType == 1 ? base.ReadRecord(rec) : -1;
        }

        /// <summary>線オブジェクトの作成</summary>
        public override JStGeoObject CreateGeoObject()
        {
            // Creates the line object type that ReadRecord accepts.
            return new JStLineObject();
        }
    }
    #endregion

    #region -------------=< JStBaseFileWriterV3 >=----------------------------
    /// <summary>新形式データ出力のベースクラス</summary>
    public class JStBaseFileWriterV3
    {
        // メンバ変数 ---------- 
        protected JStFileHeaderV3 m_header = null;		//ヘッダ情報
        protected Stream m_input = null;					// 入力ストリーム
        /// <summary>
        /// Backs m_dataWriter and is replaced with a fresh, empty stream after each flush.
        /// </summary>
        protected MemoryStream m_stream = null;			// メモリストリーム
        protected BinaryWriter m_writer = null;			// 出力ファイル
        /// <summary>
        /// Records are written here into memory, not to the file; WriteFlush and WriteEnd copy them
        /// out.
        /// </summary>
        protected BinaryWriter m_dataWriter = null;		// データ書き込み用
        protected bool m_ready = false;							// ready フラグ

        // 関数 -----
        /// <summary>Constructor</summary>
        public JStBaseFileWriterV3()
        {
        }

        /// <summary>新形式 Header</summary>
        public JStFileHeaderV3 Header
        {
            get { return m_header; }
            set { m_header = value; }
        }

        /// <summary>データを書く前の準備</summary>
        /// <param name="input">書き込みファイル</param>
        /// <param name="fileType">出力するファイルの種類</param>
        /// <returns>処理結果 0:成功</returns>
        protected int Open(Stream input, byte fileType)
        {
            // Writerの作成
            m_input = input;
            // m_writer writes straight to the caller's stream. The header written below is
            // provisional and is rewritten at offset 0 by the first flush or by WriteEnd.
            m_writer = new System.IO.BinaryWriter(m_input);

            // ヘッダ情報
            m_header = new JStFileHeaderV3(fileType);
            m_header.Write(m_writer);       // Flushは最後

            // メモリストリームからバイナリーライターを作成
            m_stream = new System.IO.MemoryStream();
            m_dataWriter = new System.IO.BinaryWriter(m_stream);

            // レディ
            m_ready = true;

            // カウントクリア
            m_flushCount = 0;

            return 0;
        }

        /// <summary>Close関数</summary>
        public void Close()
        {
            // 初期化
            m_header = null;
            // m_input is only dropped here; the stream itself is closed through m_writer below,
            // since closing a BinaryWriter closes its base stream.
            m_input = null;

            if (m_dataWriter != null)
            {
                m_dataWriter.Close();
                m_dataWriter = null;
            }

            if (m_writer != null)
            {
                m_writer.Close();
                m_writer = null;
            }

            if (m_stream != null)
            {
                m_stream.Close();
                m_stream = null;
            }

            m_ready = false;
        }

        /// <summary>現在のシーク位置 - データ部分</summary>
        public long CurrSeekPos
        {
            // Measures only the buffered data not yet flushed, so it falls back to 0 after each
            // WriteFlush.
            get { return m_ready ? m_dataWriter.BaseStream.Position : 0; }
        }

        /// <summary>ファイルサイズ - データ部分</summary>
        public long FileSize
        {
            get { return m_ready ? m_dataWriter.BaseStream.Length : 0; }
        }

        /// <summary>書き込み開始</summary>
        public virtual int WriteStart()
        {
            // Seeking the buffer to 0 and clearing the flush count makes the next flush rewrite
            // the header at the file start, so the same writer can write again.
            if (m_ready)
            {
                // データを書いてしまった後にシーク位置を戻す（複数回書き込めるように変更）
                m_dataWriter.BaseStream.Seek(0, SeekOrigin.Begin);

                // カウントクリア
                m_flushCount = 0;

                return 0;
            }
            else
                return -1;
        }

        /// <summary>一つのジオメトリを書く</summary>
        public virtual int WriteRecord(JStGeoObject rec)
        {
            return (m_ready && rec != null) ? rec.Write(m_dataWriter) : -1;
        } 

        /// <summary>格納（初回はヘッダを書いてから出力しています）</summary>
        public virtual int WriteFlush()
        {
            // Only the first flush rewrites the header at offset 0. Later flushes append after the
            // data already flushed, because m_writer's position is left at its end. Example:
            // header, then 100 bytes on the first flush, then 50 more bytes on the second.
            if (m_flushCount == 0)
            {
                // ファイルの先頭
                m_writer.BaseStream.Seek(0, SeekOrigin.Begin);

                // ヘッダ情報
                m_header.Write(m_writer);       // Flushは最後
            }

            //     書き込むデータの長さ
            long bufSize = m_stream.Length;

            // メモリストリームからバッファへ
            byte[] buffer = m_stream.GetBuffer();

            // リトルエンディアンでないときは変換
            if (m_header.m_endian == (byte)'l' || m_header.m_endian == (byte)'b')
                JStFileEndianV3.Write(bufSize, buffer);

            // バッファをファイルへ
            m_writer.Write(buffer, 0, (int)bufSize);

            // 書き込む
            m_writer.Flush();

            // メモリストリームを開放して、初期化
            m_dataWriter.Close();
            m_stream.Close();

            // GetBuffer's array can be longer than Length, which is why only bufSize bytes were
            // written. The old buffer is then discarded and a new, empty one takes its place.
            m_stream = new System.IO.MemoryStream();
            m_dataWriter = new System.IO.BinaryWriter(m_stream);

            // データを書いてしまった後にシーク位置を戻す（複数回書き込めるように変更）
            m_dataWriter.BaseStream.Seek(0, SeekOrigin.Begin);

            // カウントアップ
            m_flushCount++;

            return 0;
        }

        /// <summary>
        /// Counts flushes since Open or WriteStart; zero means the header has not yet been
        /// rewritten at the file start.
        /// </summary>
        private int m_flushCount = 0;		// Flush回数

        /// <summary>書き込み終了（ファイルサイズをヘッダに書き込んでいます）</summary>
        public virtual int WriteEnd()
        {
            // Repeats WriteFlush's copy of the remaining buffer. It then returns to offset 0,
            // stores the final stream length in m_hiwaterMark, rewrites the header and closes
            // everything, so the writer cannot be used afterwards.
            if (m_flushCount == 0)
            {
                // ファイルの先頭
                m_writer.BaseStream.Seek(0, SeekOrigin.Begin);

                // ヘッダ情報
                m_header.Write(m_writer);       // Flushは最後
            }

            //     書き込むデータの長さ
            long bufSize = m_stream.Length;

            // メモリストリームからバッファへ
            byte[] buffer = m_stream.GetBuffer();

            // リトルエンディアンでないときは変換
            if (m_header.m_endian == (byte)'l' || m_header.m_endian == (byte)'b')
                JStFileEndianV3.Write(bufSize, buffer);

            // バッファをファイルへ
            m_writer.Write(buffer, 0, (int)bufSize);

            // ファイルの先頭
            m_writer.BaseStream.Seek(0, SeekOrigin.Begin);

            // ファイルの大きさ
            m_header.m_hiwaterMark = m_writer.BaseStream.Length;

            // ヘッダ情報
            m_header.Write(m_writer);       // Flushは最後

            // きちんと書き込まれるように
            m_writer.Flush();

            // クローズ
            Close();

            return 0;
        }

        /// <summary>ジオメトリオブジェクト作成（継承して使用する）</summary>
        public virtual JStGeoObject CreateGeoObject()
        {
            // Subclasses must override this; the base version stops in debug builds and returns
            // null.
            Debug.Assert(false);
            return null;
        }
    }
    #endregion

    #region ========< JStEntFileWriterV3 >========================================
    /// <summary>新形式路線（差分）作成クラス</summary>
    public class JStEntFileWriterV3 : JStBaseFileWriterV3
    {
        #region --- ctr / dtr ---
        /// <summary> コンストラクタ </summary>
        public JStEntFileWriterV3(Stream input)
        {
          // Opens with file type 1 and writes the first provisional header immediately.
          int result = Open(input, 1);
        }
        #endregion ---- ctr / dtr ---

        #region --- メソッド ---
        /// <summary>線オブジェクトを書く</summary>
        public override int WriteRecord(JStGeoObject rec)
        {
            // Refuses any record whose ObjType is not 1 and returns -1 for it.
            return rec.ObjType == 1 ? base.WriteRecord(rec) : -1;
        }

        /// <summary>ジオメトリオブジェクト作成</summary>
        public override JStGeoObject CreateGeoObject()
        {
            return new JStLineObject();
        }
        #endregion ---- メソッド ---

    }
    #endregion----->
}
