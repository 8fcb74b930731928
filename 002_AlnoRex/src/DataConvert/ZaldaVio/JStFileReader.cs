using System.Collections.Generic;
using System.IO;

namespace AlnoRex.DataConvert.ZaldaVio
{
	/// <summary>
	/// Reads the records of one J-STIMS map, whose objects lie in one file per kind beside each
	/// other (dataFile + .ent, .img, .str, .sym, .cnt, .mmd; any may be missing). ReadRecord reads
	/// the next record of the kind of the object it is given; CurrSeekPos and CurrFileSize refer
	/// to the file of the last read.
	/// </summary>
	public class JStFileReader
	{
		/// <summary>
		/// One kind's file, positioned at its first record after Open.
		/// </summary>
		private class KindReader : JStBaseFileReaderV3
		{
			public KindReader(Stream input, byte fileType)
			{
				Open(input, fileType);
				ReadStart();
			}
		}

		private Dictionary<byte, KindReader> m_readers = new Dictionary<byte, KindReader>();
		private List<Stream> m_streams = new List<Stream>();
		private KindReader m_curr = null;
		private JStFileHeaderV3 m_header = null;

		public JStFileReader(string dataFile)
		{
			OpenKind(dataFile + ".ent", JStConstantsV3.FileType.Ent, GeoObjTypes.Lin);
			OpenKind(dataFile + ".img", JStConstantsV3.FileType.Img, GeoObjTypes.Img);
			OpenKind(dataFile + ".str", JStConstantsV3.FileType.Str, GeoObjTypes.Str);
			OpenKind(dataFile + ".sym", JStConstantsV3.FileType.Sym, GeoObjTypes.Sym);
			OpenKind(dataFile + ".cnt", JStConstantsV3.FileType.Cnt, GeoObjTypes.Cnt);
			OpenKind(dataFile + ".mmd", JStConstantsV3.FileType.Mmd, GeoObjTypes.Mmd);
		}

		private void OpenKind(string file, byte fileType, GeoObjTypes objType)
		{
			if (!File.Exists(file)) return;
			Stream input = new FileStream(file, FileMode.Open, FileAccess.Read);
			m_streams.Add(input);
			KindReader reader = new KindReader(input, fileType);
			m_readers[(byte)objType] = reader;
			// The header of the first file found (.ent, else .img, ...) describes the map.
			if (m_header == null) m_header = reader.Header;
		}

		/// <summary>
		/// 地図のヘッダ
		/// </summary>
		public JStFileHeaderV3 Header
		{
			get { return m_header; }
		}

		/// <summary>
		/// Reads the next record of rec's kind into rec. Returns -1 at the end of that kind's file,
		/// or when the map has no file of that kind.
		/// </summary>
		public int ReadRecord(JStGeoObject rec)
		{
			if (!m_readers.TryGetValue(rec.ObjType, out m_curr)) return -1;
			return m_curr.ReadRecord(rec);
		}

		public long CurrSeekPos
		{
			get { return m_curr != null ? m_curr.CurrSeekPos : 0; }
		}

		public long CurrFileSize
		{
			get { return m_curr != null ? m_curr.FileSize : 0; }
		}

		public void Close()
		{
			foreach (KindReader reader in m_readers.Values) reader.Close();
			m_readers.Clear();
			foreach (Stream input in m_streams) input.Close();
			m_streams.Clear();
			m_curr = null;
		}
	}
}
