/*
 * Reads a fixed-width text elevation file, made of one header line and then records of 200 heights
 * each, and renders it as a 200×200 bitmap. Open reads the header, which holds the record count
 * and a presence flag for each record. ReadStart rewinds past the header, and ReadRecord then
 * returns records in sequence, filling absent ones with a sea value. CreateImage combines these
 * with a height-to-colour table and converts the header's corner fields from degrees, minutes and
 * seconds to seconds.
 */
using System;
using System.Collections;
using System.Drawing;
using System.Drawing.Imaging;
using System.IO;

using AlnoRex;

namespace ZenmeFen.DataConverter.DEM
{
	public class Dem50FileReader
	{
		/// <summary>
		/// Height written for every point of a record that the header marks as absent.
		/// </summary>
		private const double ctSeaDepth = -999;

		protected string m_header = "";
		protected StreamReader m_reader = null;
		protected int m_recCount = 0;
		protected int m_currRec = 0;
		protected bool m_ready = false;

		private long m_dataHead = 0;
		private string m_error = "";

		public Dem50FileReader()
		{
		}

		public string FileHeader
		{
			get{ return m_header; }
			set{ m_header = value; }
		}

		public int Open(Stream input)
		{
			m_reader = new StreamReader(input, GIS.Localizer.CurrentEncoding);
			// The position of the header is kept so that ReadStart can rewind and skip it to
			// reach the first record.
			m_dataHead = m_reader.BaseStream.Position;
			m_header = m_reader.ReadLine();
			// The record count comes from header columns 102 to 104.
			m_recCount = Convert.ToInt32(m_header.Substring(102, 3));
			m_ready = true;

			return 0;
		}

		public void Close()
		{
			m_header = "";
			if (m_reader != null)
			{
				m_reader.Close();
				m_reader = null;
			}
			m_ready = false;
		}

		public string LastError
		{
			get{ return m_error; }
		}

		/// <summary>
		/// Must run before the first ReadRecord after Open, because it resets the record counter
		/// that indexes the presence flags.
		/// </summary>
		public int ReadStart()
		{
			if (m_ready)
			{
				m_reader.BaseStream.Seek(m_dataHead, SeekOrigin.Begin);
				// After the base stream is moved, the reader's buffer must be dropped, or it would
				// go on returning text read before the seek.
				m_reader.DiscardBufferedData();
				m_reader.ReadLine();
				m_currRec = 0;
				return 0;
			}
			else
			{
				bool isJp = GIS.IsLangJp;
				m_error = isJp ? "Demファイルが開かれていません。" : "Dem file not open.";
				return -1;
			}
		}

		/// <summary>
		/// heights needs room for 200 values. Header character 145+n flags record n: '1' means a
		/// line is read, and anything else consumes no line and sets all 200 heights to -999. A
		/// line holds a 6-digit mesh code, a 3-digit record number and then 200 five-character
		/// heights in tenths, so "00123" becomes 12.3. Returns 200 on success.
		/// </summary>
		public int ReadRecord(ref int meshCode, ref int recordNo, double[] heights)
		{
			if (!m_ready)
			{
				bool isJp = GIS.IsLangJp;
				m_error = isJp ? "ファイルが開かれていません。" : "File is not open.";
				return -1;
			}

			string line ;
			if (m_header[145 + m_currRec] == '1')
			{
				line = m_reader.ReadLine();
				meshCode = Convert.ToInt32(line.Substring(0, 6));
				recordNo = Convert.ToInt32(line.Substring(6, 3));
				for(int i = 0; i < 200; i ++)
				{
					double height = Convert.ToDouble(line.Substring(9 + i * 5, 5));
					heights[i] = height / 10.0;
				}
			}
			else
			{
				for(int i = 0; i < 200; i ++)
					heights[i] = ctSeaDepth;
			}

			m_currRec ++;
			return 200;
		}

		/// <summary>
		/// colorTable is a flat list of (threshold, r, g, b) groups. Scanning stops at the first
		/// threshold above height and returns the previous group's colour. With thresholds 0, 100
		/// and 500, a height of 250 gets the 100 group's colour. The first group covers anything
		/// below the second threshold, and the last group covers anything at or above its own.
		/// </summary>
		private Color CnvHeightToColor(ArrayList colorTable, double height)
		{
			double hHeight = (double)colorTable[0];
			int r = (int)colorTable[1];
			int g = (int)colorTable[2];
			int b = (int)colorTable[3];
			for(int i = 1; i < colorTable.Count / 4; i ++)
			{
				hHeight = (double)colorTable[4 * i];
				if (height < hHeight)
					return Color.FromArgb(r, g, b);
				
				r = (int)colorTable[4 * i + 1];
				g = (int)colorTable[4 * i + 2];
				b = (int)colorTable[4 * i + 3];
			}

			return Color.FromArgb(r, g, b);
		}

		/// <summary>
		/// bounds needs at least 8 elements. Row r takes the next record in sequence, and column c
		/// takes heights[c].
		/// </summary>
		public Bitmap CreateImage(ArrayList colorTable, double[] bounds)
		{
			if (!m_ready)
				return null;

			const int imgW = 200;
			const int imgH = 200;
			int meshCode = 0;
			int recordNo = 0;
			double[] heights = new double[200];
			Color color = Color.LightSkyBlue;

			Bitmap img = new Bitmap(imgW, imgH);

			ReadStart();
			for(int r = 0; r < imgH; r ++)
			{
				ReadRecord(ref meshCode, ref recordNo, heights);
				for(int c = 0; c < imgW; c ++)
				{
					color = CnvHeightToColor(colorTable, heights[c]);
					img.SetPixel(c, r, color);
				}
			}
			
			// Each header field is degrees (3 digits), minutes (2) and seconds (2), turned into
			// seconds: 135, 30, 15 gives 3600×135 + 60×30 + 15 = 487815.
			double db = Convert.ToDouble(m_header.Substring(29, 3));
			double mb = Convert.ToDouble(m_header.Substring(32, 2));
			double sb = Convert.ToDouble(m_header.Substring(34, 2));
			bounds[1] = 3600.0 * db + 60.0 * mb + sb;
			db = Convert.ToDouble(m_header.Substring(36, 3));
			mb = Convert.ToDouble(m_header.Substring(39, 2));
			sb = Convert.ToDouble(m_header.Substring(41, 2));
			bounds[0] = 3600.0 * db + 60.0 * mb + sb;
			db = Convert.ToDouble(m_header.Substring(43, 3));
			mb = Convert.ToDouble(m_header.Substring(46, 2));
			sb = Convert.ToDouble(m_header.Substring(48, 2));
			bounds[5] = 3600.0 * db + 60.0 * mb + sb;
			db = Convert.ToDouble(m_header.Substring(50, 3));
			mb = Convert.ToDouble(m_header.Substring(53, 2));
			sb = Convert.ToDouble(m_header.Substring(55, 2));
			bounds[4] = 3600.0 * db + 60.0 * mb + sb;
			// The four values are spread into four corner pairs, (0,1), (2,3), (4,5) and (6,7),
			// which hold (b0,b1), (b4,b1), (b4,b5) and (b0,b5).
			bounds[2] = bounds[4];
			bounds[3] = bounds[1];
			bounds[6] = bounds[0];
			bounds[7] = bounds[5];

			return img;
		}
	}
}
