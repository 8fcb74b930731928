/*
 * Reads and writes the three companion files of a shapefile that share one base path: .shp
 * geometry, .shx index and .dbf attributes. ShapeFileReader opens all three and reads their
 * headers. It then walks the .shx index, whose big-endian entries give each record's offset in
 * 16-bit words, to seek into .shp, while .dbf rows are found by record number times a fixed row
 * size. ShapeFileWriter writes placeholder headers first and appends shape, index entry and
 * attribute row together for each entity. Flush and Close then rewrite the headers with final
 * sizes, bounds and counts. Stream positions are shared state, so methods seek before reading, and
 * some restore positions afterwards.
 */
using System;
using System.IO;
using System.Collections;
using System.Data;

namespace AlnoRex.DataConvert.Shape
{
	/// <summary>
	/// shpファイル専用の入力ストリームクラスです。
	/// </summary>
	public class ShapeFileReader
	{
		/// <summary>
		/// Shpファイルを削除します。ファイルが存在しない場合は例外をスローせず無視します。
		/// </summary>
		public static void RemoveShpFile(string filename)
		{
			// Each companion file is checked and deleted on its own, so a set with only some of
			// the three files present is still removed.
			string[] exts = {".shp", ".shx", ".dbf"};
			// The base path is rebuilt from directory and name without extension, so passing any
			// of the three extensions selects the same set; C:\d\roads.dbf becomes C:\d\roads.
			string rootfilename = Path.GetDirectoryName(filename) + "\\" + Path.GetFileNameWithoutExtension(filename);
			foreach (string ext in exts)
				if (File.Exists(rootfilename + ext)) File.Delete(rootfilename + ext);
		}

		/// <summary>
		/// Shpファイルの名前を変更します。ファイルが存在しない場合は例外をスローせず無視します。
		/// </summary>
		public static void RenameShpFile(string orgfile, string newfile)
		{
			string[] exts = {".shp", ".shx", ".dbf"};
			string orgrootfilename = Path.GetDirectoryName(orgfile) + "\\" + Path.GetFileNameWithoutExtension(orgfile);
			string newrootfilename = Path.GetDirectoryName(newfile) + "\\" + Path.GetFileNameWithoutExtension(newfile);

			// Same base path means nothing to do; without this check the target delete below would
			// remove the source file before the move.
			if (orgrootfilename != newrootfilename)
			{
				foreach (string ext in exts)
				{
					// File.Move throws when the destination exists, so an existing target file is
					// deleted first.
					if (File.Exists(newrootfilename + ext)) File.Delete(newrootfilename + ext);
					File.Move(orgrootfilename + ext, newrootfilename + ext);
				}
			}
		}


		protected ShpFileHeader m_shpHeader = null;
		protected DbfFileHeader m_dbfHeader = null;
		protected BinaryReader m_shpReader = null;
		protected BinaryReader m_shxReader = null;
		protected BinaryReader m_dbfReader = null;
		/// <summary>
		/// Set only once all three files are open and their headers read; reading methods check it
		/// and report through m_error rather than throwing.
		/// </summary>
		protected bool m_ready = false;
		private string m_error = "";

		/// <summary>
		/// Record number that maps to the first .dbf row: 0 when the first .shp record header
		/// carries 0, otherwise 1. ReadDbfRecord subtracts it, so either numbering lands on the
		/// right row.
		/// </summary>
		private int m_dbfRecordOrigin = 1;
		/// <summary>
		/// Encoding used to decode and encode .dbf field text.
		/// </summary>
		protected System.Text.Encoding m_encoder = GIS.Localizer.CurrentEncoding;

		/// <summary>
		/// 指定したファイルを開きます。
		/// </summary>
		public ShapeFileReader(string filename)
		{
			string rootfilename = Path.GetDirectoryName(filename) + "\\" + Path.GetFileNameWithoutExtension(filename);
			string shpfile = rootfilename + ".shp";
			string dbffile = rootfilename + ".dbf";
			string shxfile = rootfilename + ".shx";

			// If any of the three files is missing, the reader stays not ready with the reason in
			// LastError instead of throwing.
			if (!File.Exists(shpfile) || !File.Exists(dbffile) || !File.Exists(shxfile))
			{
				bool isJp = GIS.IsLangJp;
				m_error = isJp ? "ファイル" + rootfilename + "は shp,shx,dbf がそろっていません。" : "File " + rootfilename + " does not contain shp, shx, dbf.";
				return;
			}
			//開く
			m_shpReader = new BinaryReader(new FileStream(shpfile, FileMode.Open, FileAccess.Read));
			m_shpHeader = new ShpFileHeader();
			m_shpHeader.Read(m_shpReader);
			m_shxReader = new BinaryReader(new FileStream(shxfile, FileMode.Open, FileAccess.Read));
			// The .shx header is read only to consume it; its values are not kept.
			ShpFileHeader shx_header = new ShpFileHeader();
			shx_header.Read(m_shxReader);
			m_dbfReader = new BinaryReader(new FileStream(dbffile, FileMode.Open, FileAccess.Read));
			m_dbfHeader = new DbfFileHeader();
			m_dbfHeader.Read(m_dbfReader);

			//レコード番号原点判定
			//	1:shpレコードは1から、0:shpレコードは0から
			if (m_dbfHeader.RecordCount > 0)
			{
				// Positions are saved so the probe read of the first record leaves every stream
				// where its header ended.
				long shppos = m_shpReader.BaseStream.Position;
				long shxpos = m_shxReader.BaseStream.Position;
				ShapeEntity entity = CreateShapeEntity();
				if (entity != null)
				{
					// The first .shx entry holds the first record's offset in 16-bit words;
					// doubling gives bytes, e.g. 50 becomes 100, just past the 100-byte main
					// header.
					long offset = ShpFileHeader.ReadInt32AsBig(m_shxReader) * 2;
					entity.Read((int)offset, m_shpReader);
					m_dbfRecordOrigin = entity.RecordNo == 0 ? 0 : 1;
					// Restored so sequential reads through ReadEntity start at the first index
					// entry.
					m_shpReader.BaseStream.Seek(shppos, SeekOrigin.Begin);
					m_shxReader.BaseStream.Seek(shxpos, SeekOrigin.Begin);
				}
			}

			m_ready = true;
		}

		/// <summary>
		/// Shpファイルのヘッダーを取得します。
		/// </summary>
		public ShpFileHeader Header{get{return m_shpHeader;}}
		/// <summary>
		/// Dbfファイルのヘッダーを取得します。
		/// </summary>
		public DbfFileHeader DbfHeader{get{return m_dbfHeader;}}
		/// <summary>
		/// Shpファイルのファイルポインタを取得します。
		/// </summary>
		public long ShpSeekPos  {get{return m_shpReader != null ? m_shpReader.BaseStream.Position : 0;}}
		/// <summary>
		/// Dbfファイルのファイルポインタを取得します。
		/// </summary>
		public long DbfSeekPos  {get{return m_dbfReader != null ? m_dbfReader.BaseStream.Position : 0;}}

		/// <summary>
		/// 直近のエラーメッセージを取得します。
		/// </summary>
		/// <returns>エラーメッセージ</returns>
		public string LastError{get{return m_error;}}
		/// <summary>
		/// ファイルを閉じ、シェイプリーダを終了します。
		/// </summary>
		public void Close()
		{
			m_shpHeader = null;
			m_dbfHeader = null;
			if(m_shpReader != null)
			{
				m_shpReader.Close();
				m_shpReader = null;
			}
			if(m_shxReader != null)
			{
				m_shxReader.Close();
				m_shxReader = null;
			}
			if(m_dbfReader != null)
			{
				m_dbfReader.Close();
				m_dbfReader = null;
			}
			// Reset to the default so a closed reader keeps no numbering from the last file.
			m_dbfRecordOrigin = 1;
			m_ready = false;
		}
		/// <summary>
		/// Dbfの内容からデータテーブルを作成します。
		/// </summary>
		/// <returns>作成したデータテーブル 失敗時はnull</returns>
		public DataTable CreateDataTableFromDbf()
		{
			// Returns null with LastError set when the files were not opened successfully.
			if(!m_ready)
			{
				bool isJp = GIS.IsLangJp;
				m_error = isJp ? "Dbfファイルが開かれていません。" : "Dbf file is not open.";
				return null;
			}
			DataTable dt = new DataTable();
			//DTテーブル作成
			//Dbfを読んで設定
			foreach (DbfField field in m_dbfHeader.Fields)
			{
				// Decimal fields become double columns, Float fields float columns, and every
				// other type stays string.
				Type typ = typeof(string);
				if (field.Type == DbfFieldTypes.Decimal)
					typ = typeof(double);
				else if (field.Type == DbfFieldTypes.Float)
					typ = typeof(float);
				dt.Columns.Add(field.Name, typ);
			}
			// ObjID follows the attribute columns and holds each row's .shp byte offset, the same
			// key CreateBDTree inserts.
			dt.Columns.Add("ObjID", typeof(long));

			//DTレコード作成
			object[] rownew = new object[dt.Columns.Count];
			ArrayList row = new ArrayList();
			//Dbfから読んで設定
			m_shxReader.BaseStream.Seek(m_shpHeader.DataHead, SeekOrigin.Begin);
			// Iterates by the .dbf row count, reading one 8-byte .shx entry per row.
			for (int i = 0; i < m_dbfHeader.RecordCount; i++)
			{
				int offset = ShpFileHeader.ReadInt32AsBig(m_shxReader) * 2;//レコードシーク位置
				// Read only to advance to the next 8-byte index entry.
				int contentlength = ShpFileHeader.ReadInt32AsBig(m_shxReader) * 2;//レコードサイズ
				// Record numbers follow the file's own numbering; with origin 1, i = 0 asks for
				// record 1, which ReadDbfRecord maps back to row 0.
				ReadDbfRecord(i + m_dbfRecordOrigin, row);
				for (int j = 0; j < m_dbfHeader.Fields.Count; j++)
				{
					DbfFieldTypes type = m_dbfHeader.Fields[j].Type;
					if (type == DbfFieldTypes.Decimal) rownew[j] = ((string)row[j] != "") ? Convert.ToDouble(row[j]) : 0.0;
					else if (type == DbfFieldTypes.Float) rownew[j] = ((string)row[j] != "") ? Convert.ToSingle(row[j]) : 0.0f;
					else rownew[j] = (string)row[j];
				}
				rownew[m_dbfHeader.Fields.Count] = offset;
				dt.Rows.Add(rownew);
			}
			return dt;
		}

		/// <summary>
		/// 属性データテーブルを取得します。
		/// </summary>
		/// <returns></returns>
		public DataTable GetAttributeTable()
		{
			if(!m_ready)
			{
				bool isJp = GIS.IsLangJp;
				m_error = isJp ? "Dbfファイルが開かれていません。" : "Dbf file is not open.";
				return null;
			}

			// Same column layout as CreateDataTableFromDbf but with no rows, and Decimal fields
			// typed int instead of double.
			DataTable dt = new DataTable();
			//DTテーブル作成
			//Dbfを読んで設定
			foreach (DbfField field in m_dbfHeader.Fields)
			{
				Type typ = typeof(string);
				if (field.Type == DbfFieldTypes.Decimal)
					typ = typeof(int);
				else if (field.Type == DbfFieldTypes.Float)
					typ = typeof(float);
				dt.Columns.Add(field.Name, typ);
			}
			dt.Columns.Add("ObjID", typeof(long));
			return dt;
		}

		/// <summary>
		/// Dbfレコードを読み込みます。
		/// </summary>
		/// <param name="recordNo">レコード番号</param>
		/// <param name="record">レコードフィールド配列</param>
		/// <returns>-1:エラー 1:削除されていないレコード 2:それ以外のレコード</returns>
		public int ReadDbfRecord(int recordNo, ArrayList record)
		{
			if(!m_ready)
			{
				bool isJp = GIS.IsLangJp;
				m_error = isJp ? "Dbfファイルが開かれていません。" : "Dbf file is not open.";
				return -1;
			}
			if(recordNo < 0)
			{
				bool isJp = GIS.IsLangJp;
				m_error = isJp ? "レコード番号に負の値が指定されました。" : "Negative value was specified for record number.";
				return -1;
			}
			//ファイルポインタを移動
			int seekp = m_dbfHeader.HeaderBytes + (recordNo - m_dbfRecordOrigin) * m_dbfHeader.RecordBytes;
			m_dbfReader.BaseStream.Seek(seekp, SeekOrigin.Begin);
			// In dBASE files the first byte of each row is the deletion flag, and 0x1A marks end
			// of file.
			byte last = m_dbfReader.ReadByte();
			if(last == 0x1A)
			{
				bool isJp = GIS.IsLangJp;
				m_error = isJp ? "ファイルの終端に達しました。" : "Reached the end of file.";
				return -1;
			}
			//レコード作成
			record.Clear();
			for(int i = 0; i < m_dbfHeader.Fields.Count; i++)
			{
				DbfField field = (DbfField)m_dbfHeader.Fields[i];
				//1フィールドのデータバッファ
				byte[] buffer = m_dbfReader.ReadBytes(field.Length);
				// Each field is decoded with m_encoder and trimmed, removing the space padding the
				// writer adds.
				string value = m_encoder.GetString(buffer, 0, buffer.Length);
				record.Add(value.Trim());
			}
			// 1 when the flag is a space (active row); any other flag byte gives 2.
			return last == 0x20 ? 1 : 2;
		}

		/// <summary>
		/// 次のエンティティを読み込みます。
		/// </summary>
		/// <param name="entity">読み込み対象のエンティティ</param>
		/// <returns></returns>
		public int ReadEntity(ShapeEntity entity)
		{
			return ReadEntity(entity, 0);
		}

		/// <summary>
		/// 指定したファイルポインタからエンティティを読み込みます。
		/// </summary>
		/// <param name="entity">読み込み対象のエンティティ</param>
		/// <param name="seekPos">ファイルポインタ 0以下の場合はインデックスの次の位置</param>
		/// <returns>-1:エラー それ以外:エンティティの読み込み結果</returns>
		public int ReadEntity(ShapeEntity entity, long seekPos)
		{
			//ファイルポインタを移動
			if (seekPos <= 0)
			{
				//ファイル終端に達している場合は無視
				if (m_shxReader.BaseStream.Position >= m_shxReader.BaseStream.Length)
					return -1;
				// Reading the entry advances .shx, so repeated calls with seekPos 0 walk the index
				// in order from its current position.
				seekPos = ShpFileHeader.ReadInt32AsBig(m_shxReader) * 2;//レコードシーク位置
				int contentlength = ShpFileHeader.ReadInt32AsBig(m_shxReader) * 2;//レコードサイズ
			}
			if(m_ready && entity != null)
			{
				// Attributes are fetched by the record number stored in the .shp record header;
				// the return value of entity.Read is passed back.
				int ret = entity.Read((int)seekPos, m_shpReader);
				ReadDbfRecord(entity.RecordNo, entity.Attrs);
				return ret;
			}
			return -1;
		}

		/// <summary>
		/// 指定した位置からレコード番号を取得します
		/// </summary>
		/// <returns></returns>
		public int ReadRecordNoOfEntity(long seekPos)
		{
			if(m_ready)
			{
				// seekPos is a byte offset to a record header, whose first big-endian int is the
				// record number; -1 means past end or not ready.
				m_shpReader.BaseStream.Seek(seekPos, SeekOrigin.Begin);
				if(m_shpReader.BaseStream.Position >= m_shpReader.BaseStream.Length)
					return -1;
				return ShpFileHeader.ReadInt32AsBig(m_shpReader);
			}
			return -1;
		}

		/// <summary>
		/// B-Dツリーを作成します。
		/// </summary>
		/// <returns>完成したB-Dツリー(GeoBDSearch型)</returns>
		public GeoBDSearch CreateBDTree()
		{
			//座標系情報つき
			GeoBDSearch ret = new GeoBDSearch(m_shpHeader.Xmin, m_shpHeader.Ymin, m_shpHeader.Xmax, m_shpHeader.Ymax);
			// Slot 0 of the extended data stores the file's shape type as an int.
			ret.SetExtendData(0, (int)m_shpHeader.ShapeType);
			ShapeEntity entity = CreateShapeEntity();
			double[] bounds = new double[4];
			m_shxReader.BaseStream.Seek(m_shpHeader.DataHead, SeekOrigin.Begin);
			int cnt = 0;
			int max = m_dbfHeader.RecordCount;
			// With no .dbf rows the tree stays empty, holding only the header bounds.
			if (max > 0)
			{
				//プログレスバー計算用
				var mainform = AlnoRex.StdCtrls.GrmMainForm.MainForm;
				// The first entry is read before the loop and the next at its bottom, so the loop
				// ends right after the last entry once .shx is exhausted.
				int offset = ShpFileHeader.ReadInt32AsBig(m_shxReader) * 2;//レコードシーク位置
				int contentlength = ShpFileHeader.ReadInt32AsBig(m_shxReader) * 2;//レコードサイズ
				while (true)
				{
					// Progress is reported every 100 records when a main form exists.
					if (mainform != null && ((cnt % 100) == 0))
					{
						bool isJp = GIS.IsLangJp;
						mainform.DoProgress(this, cnt, max, isJp ? "ツリーを生成しています..." : "Creating tree...");
					}
					entity.Read(offset, m_shpReader);
					// Null shapes are skipped for the tree but still counted.
					if (entity.ShapeType != ShapeTypes.NullShape)
					{
						// ShpPolyLine has UpdateBounds called before its Bounds are read.
						if (entity is ShpPolyLine) ((ShpPolyLine)entity).UpdateBounds();
						// The key is the record's byte offset, which ReadEntity(entity, seekPos)
						// accepts to reload the shape.
						ret.Insert(entity.Bounds, (long)offset);
					}
					if (m_shxReader.BaseStream.Position >= m_shxReader.BaseStream.Length) break;
					offset = ShpFileHeader.ReadInt32AsBig(m_shxReader) * 2;//レコードシーク位置
					contentlength = ShpFileHeader.ReadInt32AsBig(m_shxReader) * 2;//レコードサイズ
					cnt++;
				}
			}
			return ret;
		}
		
		/// <summary>
		/// ShapeEntityを生成します。
		/// </summary>
		/// <returns>生成したShapeEntity 未対応のシェイプタイプはnull</returns>
		public ShapeEntity CreateShapeEntity()
		{
			return CreateShapeEntity(m_shpHeader.ShapeType);
		}

		/// <summary>
		/// 指定したシェイプタイプのShapeEntityを生成します。
		/// </summary>
		public static ShapeEntity CreateShapeEntity(ShapeTypes shapeType)
		{
			// Only these five types are handled; any other shape type yields null.
			switch (shapeType)
			{
				case ShapeTypes.NullShape:
					return new ShpNullShape();
				case ShapeTypes.Point:
					return new ShpPoint();
				case ShapeTypes.PointZ:
					return new ShpPointZ();
				case ShapeTypes.PolyLine://折れ線２D
					return new ShpPolyLine();
				case ShapeTypes.Polygon://面積
					return new ShpPolygon();
				default:
					return null;
			}
		}

		/// <summary>
		/// CSVファイルに書き込みます。
		/// </summary>
		/// <returns>0:成功 0以下:失敗</returns>
		public int SaveAsCSV(string filename, System.Text.Encoding encoding)
		{
			// -1 when the files were not opened successfully.
			if (!m_ready) return -1;
			//全レコードを出力
			m_shpReader.BaseStream.Seek(m_shpHeader.DataHead, SeekOrigin.Begin);
			m_shxReader.BaseStream.Seek(m_shpHeader.DataHead, SeekOrigin.Begin);
			m_dbfReader.BaseStream.Seek(m_dbfHeader.DataHead, SeekOrigin.Begin);
			string line = "";
			StreamWriter str = null;
			try
			{
				// A null encoding falls back to the current localizer encoding.
				if (encoding == null) encoding = GIS.Localizer.CurrentEncoding;
				//書き込みストリーム開く
				str = new StreamWriter(filename, false, encoding);
				//フィールド名書き込む
				for (int i = 0; i < m_dbfHeader.Fields.Count; i++)
				{
					DbfField field = (DbfField)m_dbfHeader.Fields[i];
					// The header line lists field names joined by commas.
					line += field.Name + ",";
				}
				str.WriteLine(line.TrimEnd(','));
				//すべてのレコードを読んで書く
				ArrayList rec = new ArrayList();
				int len = m_dbfHeader.RecordCount;
				for (int i = 0; i < len; i++)
				{
					rec.Clear();
					// Rows are read by record number, shifted by the origin as in
					// CreateDataTableFromDbf.
					ReadDbfRecord(i + m_dbfRecordOrigin, rec);
					line = "";
					foreach (string val in rec) line += val + ",";
					str.WriteLine(line.TrimEnd(','));
				}
			}
			catch
			{
				return -1;
			}
			finally
			{
				if (str != null)
				{
					str.Flush();
					str.Close();
				}
				// Every stream is rewound to its data start whether the export succeeded or not;
				// exceptions from writing are caught and -1 is returned.
				m_shpReader.BaseStream.Seek(m_shpHeader.DataHead, SeekOrigin.Begin);
				m_shxReader.BaseStream.Seek(m_shpHeader.DataHead, SeekOrigin.Begin);
				m_dbfReader.BaseStream.Seek(m_dbfHeader.DataHead, SeekOrigin.Begin);
			}
			return 0;
		}
	}


	/// <summary>
	/// shpファイル専用の出力ストリームクラスです。
	/// </summary>
	public class ShapeFileWriter
	{
		protected ShpFileHeader m_shpHeader = null;
		protected DbfFileHeader m_dbfHeader = null;
		protected BinaryWriter m_shpWriter = null;
		protected BinaryWriter m_dbfWriter = null;
		protected BinaryWriter m_shxWriter = null;
		protected bool m_ready = false;
		private string m_error = "";

		/// <summary>
		/// Next record number to assign, starting at 1; a value of 1 means no shape has been
		/// written, so the header bounds start from the first shape.
		/// </summary>
		private int m_dataCount = 1;
		protected System.Text.Encoding m_encoder = GIS.Localizer.CurrentEncoding;

		/// <summary>
		/// 指定したファイルに書き込むshpファイルストリームを生成します。
		/// </summary>
		public ShapeFileWriter(string filename)
		{
			string rootfilename = Path.GetDirectoryName(filename) + "\\" + Path.GetFileNameWithoutExtension(filename);
			string shpfile = rootfilename + ".shp";
			string dbffile = rootfilename + ".dbf";
			string shxfile = rootfilename + ".shx";
			//ストリーム作成
			m_shpWriter = new BinaryWriter(new FileStream(shpfile, FileMode.Create, FileAccess.Write));
			m_shxWriter = new BinaryWriter(new FileStream(shxfile, FileMode.Create, FileAccess.Write));
			m_dbfWriter = new BinaryWriter(new FileStream(dbffile, FileMode.Create, FileAccess.Write));
			//ヘッダー作成
			m_shpHeader = new ShpFileHeader();
			m_dbfHeader = new DbfFileHeader();
			//ヘッダー書き込み
			m_shpHeader.Write(m_shpWriter);
			m_shpHeader.Write(m_shxWriter);
			m_dbfHeader.Write(m_dbfWriter);
			//ファイルポインタをデータ長末尾に移動
			m_shpWriter.BaseStream.Seek(m_shpHeader.DataHead, SeekOrigin.Begin);
			m_shxWriter.BaseStream.Seek(m_shpHeader.DataHead, SeekOrigin.Begin);
			m_dbfWriter.BaseStream.Seek(m_dbfHeader.DataHead, SeekOrigin.Begin);
			m_dataCount = 1;
			//書き込み準備完了
			m_ready = true;
		}

		/// <summary>
		/// Shpファイルのヘッダーを取得Setします。
		/// </summary>
		public ShpFileHeader Header{get{return m_shpHeader;} set{m_shpHeader.Copy(value);}}
		/// <summary>
		/// Dbfファイルのヘッダーを取得Setします。
		/// </summary>
		public DbfFileHeader DbfHeader{get{return m_dbfHeader;} set{m_dbfHeader.Copy(value);}}
		/// <summary>
		/// 直近のエラーメッセージを取得します。
		/// </summary>
		/// <returns>エラーメッセージ</returns>
		public string LastError{get{return m_error;}}
		/// <summary>
		/// ファイルポインタを保持してファイルをフラッシュします。
		/// </summary>
		public void Flush()
		{
			long seekp;
			if(m_shxWriter != null)
			{
				// Each stream's position is saved, its header rewritten at offset 0, and the
				// position restored so appending can continue.
				seekp = m_shxWriter.BaseStream.Seek(0, SeekOrigin.Current);
				// FileSize counts 16-bit words, so the byte length is halved (1,000 bytes gives
				// 500); the shared header is set per file just before each write.
				m_shpHeader.FileSize = (int)(m_shxWriter.BaseStream.Length / 2);
				m_shxWriter.BaseStream.Seek(0, SeekOrigin.Begin);
				m_shpHeader.Write(m_shxWriter);
				m_shxWriter.Flush();
				m_shxWriter.BaseStream.Seek(seekp, SeekOrigin.Begin);
			}
			if(m_shpWriter != null)
			{
				seekp = m_shpWriter.BaseStream.Seek(0, SeekOrigin.Current);
				m_shpHeader.FileSize = (int)(m_shpWriter.BaseStream.Length / 2);
				m_shpWriter.BaseStream.Seek(0, SeekOrigin.Begin);
				m_shpHeader.Write(m_shpWriter);
				m_shpWriter.Flush();
				m_shpWriter.BaseStream.Seek(seekp, SeekOrigin.Begin);
			}
			if(m_dbfWriter != null)
			{
				seekp = m_dbfWriter.BaseStream.Seek(0, SeekOrigin.Current);
				// Rewrites the .dbf header with the current RecordCount.
				m_dbfWriter.BaseStream.Seek(0, SeekOrigin.Begin);
				m_dbfHeader.Write(m_dbfWriter);
				m_dbfWriter.Flush();
				m_dbfWriter.BaseStream.Seek(seekp, SeekOrigin.Begin);
			}
		}

		/// <summary>
		/// ファイルを閉じ、シェイプライタを終了します。
		/// </summary>
		public void Close()
		{
			if(m_shxWriter != null)
			{
				// Same header rewrite as Flush, but the streams are then closed rather than
				// repositioned.
				m_shpHeader.FileSize = (int)(m_shxWriter.BaseStream.Length / 2);
				m_shxWriter.BaseStream.Seek(0, SeekOrigin.Begin);
				m_shpHeader.Write(m_shxWriter);
				m_shxWriter.Flush();
				m_shxWriter.Close();
				m_shxWriter = null;
			}
			if(m_shpWriter != null)
			{
				m_shpHeader.FileSize = (int)(m_shpWriter.BaseStream.Length / 2);
				m_shpWriter.BaseStream.Seek(0, SeekOrigin.Begin);
				m_shpHeader.Write(m_shpWriter);
				m_shpWriter.Flush();
				m_shpWriter.Close();
				m_shpWriter = null;
			}
			if(m_dbfWriter != null)
			{
				m_dbfWriter.BaseStream.Seek(0, SeekOrigin.Begin);
				m_dbfHeader.Write(m_dbfWriter);
				m_dbfWriter.Flush();
				m_dbfWriter.Close();
				m_dbfWriter = null;
			}
			m_shpHeader = null;
			m_dbfHeader = null;
			m_ready = false;
		}
		/// <summary>
		/// Dbfレコードを書き込みます。
		/// </summary>
		/// <param name="recordNo">レコード番号</param>
		/// <param name="record">レコードフィールド配列</param>
		/// <returns>0:成功 -1:エラー</returns>
		private int WriteDbfRecord(int recordNo, ArrayList record)
		{
			if(!m_ready || record == null)
			{
				bool isJp = GIS.IsLangJp;
				m_error = isJp ? "書き込み先のDbfファイルが開かれていません。" : "Dbf file to write is not open.";
				return -1;
			}
			// The record must supply exactly one value per header field.
			if(record.Count != m_dbfHeader.Fields.Count)
			{
				bool isJp = GIS.IsLangJp;
				m_error = isJp ? "指定されたフィールド数(" + m_dbfHeader.Fields.Count.ToString() + ")とファイルヘッダのフィールド数が異なります。" : "Specified field number is different from that in file header.";
				return -1;
			}
			//強制的に末尾に配置
			if (m_dbfHeader.RecordCount == 0)
			{
				m_dbfWriter.BaseStream.Seek(0, SeekOrigin.Begin);
				m_dbfHeader.Write(m_dbfWriter);
				m_dbfWriter.BaseStream.Seek(m_dbfHeader.DataHead, SeekOrigin.Begin);
			}
			//削除していないマークを書く
			byte mark = 0x20;
			// Space marks the row as not deleted, matching what ReadDbfRecord reports as 1.
			m_dbfWriter.Write(mark);
			//フィールドを書く
			for(int i = 0; i < m_dbfHeader.Fields.Count; i++)
			{
				DbfField field = (DbfField)m_dbfHeader.Fields[i];
				byte[] val = m_encoder.GetBytes(record[i].ToString());
				byte[] buf = new byte[field.Length];
				// Fields are padded with the encoder's space byte.
				byte[] blank = m_encoder.GetBytes(" ");
				for (int j = 0; j < buf.Length; j++) buf[j] = blank[0];//空白で埋める
				//長さオーバーなら切り捨てて書き込んでエラー
				if (val.Length > buf.Length)
				{
					bool isJp = GIS.IsLangJp;
					m_error = isJp ? "指定されたデータ(" + record[i].ToString() + ")のデータ長が定義されたデータ長(" + field.Length.ToString() + ")を超えています。" : "Specified data length exceeds defined data length.";
					Array.Copy(val, 0, buf, 0, buf.Length);
				}
				else
				{
					// Character fields are left-aligned and others right-aligned; e.g. 42 in a
					// numeric field of width 5 is written as three spaces then 42.
					if (field.Type == DbfFieldTypes.Character)//文字列型は左詰め
						Array.Copy(val, 0, buf, 0, val.Length);
					else//数値型は右詰め
						Array.Copy(val, 0, buf, buf.Length - val.Length, val.Length);
				}
				m_dbfWriter.Write(buf);
			}
			//書き込んだ分だけ加算
			m_dbfHeader.RecordCount++;
			return 0;
		}
		/// <summary>
		/// 書き込みストリームにエンティティを書き込みます。
		/// </summary>
		/// <param name="entity">出力対象のエンティティ</param>
		/// <returns>0:成功 0以下 失敗</returns>
		public int WriteEntity(ShapeEntity entity)
		{
			//シェイプタイプの登録
			if (m_shpHeader.ShapeType == ShapeTypes.Unknown) m_shpHeader.ShapeType = entity.ShapeType;
			// Null shapes are accepted in a file of any type.
			if (entity.ShapeType != ShapeTypes.NullShape && entity.ShapeType != m_shpHeader.ShapeType)
			{
				bool isJp = GIS.IsLangJp;
				m_error = isJp ? "異なるシェイプタイプを登録できません。" : "Unable to register different shape type.";
				return -1;
			}
			entity.RecordNo = m_dataCount;
			//shpレコード開始位置
			long recordpos = m_shpWriter.BaseStream.Position;
			//シェイプ書き込み	ノードIDの取得
			int nodeID = (m_ready && entity != null) ? entity.Write(m_shpWriter) : -1;
			//0以上はノードIDを返す
			if (nodeID >= 0)
			{
				//範囲を取得
				double[] bounds = entity.Bounds;
				//レコード1は初期値設定
				if (m_dataCount == 1)
				{
					m_shpHeader.Xmin = bounds[0];
					m_shpHeader.Ymin = bounds[1];
					m_shpHeader.Xmax = bounds[2];
					m_shpHeader.Ymax = bounds[3];
				}
				else
				{
					m_shpHeader.Xmin = Math.Min(m_shpHeader.Xmin, bounds[0]);
					m_shpHeader.Ymin = Math.Min(m_shpHeader.Ymin, bounds[1]);
					m_shpHeader.Xmax = Math.Max(m_shpHeader.Xmax, bounds[2]);
					m_shpHeader.Ymax = Math.Max(m_shpHeader.Ymax, bounds[3]);
				}
				//インデックス書き込み
				int reclen = entity.GetRecordContentsSize() / 2;//このエンティティのステータスコードなどレコードヘッダを除くシェイプサイズ
				// The offset is also in words; a record at byte 100 is stored as 50.
				ShpFileHeader.WriteInt32AsBig(m_shxWriter, (int)(recordpos / 2));//このエンティティのシェイプ先頭までのサイズ
				ShpFileHeader.WriteInt32AsBig(m_shxWriter, reclen);
				//属性を書き込む
				WriteDbfRecord(m_dataCount, entity.Attrs);
				m_dataCount++;
			}
			//ノードID又は-1が返る
			return nodeID;
		}
	}
}
