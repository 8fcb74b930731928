/*
 * Reads a gridded elevation text file line by line. Open parses the header for the mesh code, the
 * west/south/east/north bounds and the grid extent, and leaves the stream at the first data line.
 * Read then pulls every row of heights into memory. The loaded rows feed three outputs: a
 * colour-ramped bitmap, a contour shapefile built from per-cell line segments that are merged row
 * by row, and a binary elevation file. Calls must go Open, then Read, then any output method;
 * Close releases the stream and the rows.
 */
#define DEBUG
using System;
using System.Collections.Generic;
using System.Collections;
using System.IO;
using System.Collections;
using AlnoRex.Coordinate;

namespace AlnoRex.DataConvert.FGD
{
	public class FGJPSDem10Reader
	{
		/// <summary>
		/// Height used to pad a row that ends before ColCount values were read.
		/// </summary>
		private double NoDepth = -9999;

		public FGJPSDem10Reader()
		{

		}

		#region プロパティ
		private System.IO.StreamReader m_reader = null;
		private bool					m_ready = false;
		private string					m_filename = "";
		private string					m_meshCode = "";
		/// <summary>
		/// Indexed 0 west, 1 south, 2 east, 3 north, matching the tags parsed in Open.
		/// </summary>
		private double[]				m_bounds = new double[4];
		private int						m_colCount = 0;
		private int						m_rowCount = 0;
		/// <summary>
		/// One array of ColCount heights per grid row, in file order; it is filled only by Read and
		/// stays null until then.
		/// </summary>
		private List<double[]>			m_data = null;

		public double[] Bounds
		{
			get
			{
				return m_bounds;
			}
		}
		public int RowCount
		{
			get
			{
				return m_rowCount;
			}
		}
		public int ColCount
		{
			get
			{
				return m_colCount;
			}
		}
		public double[] GetRow(int row)
		{
			return m_data[row];
		}

		#endregion

		/// <summary>
		/// Returns 0 on success and -1 when any parse or I/O step throws. A return of 0 does not
		/// mean the DEM section was found; only m_ready shows that.
		/// </summary>
		public int Open(string filename)
		{
			Close();
			try
			{
				m_filename = filename;
				m_ready = false;
				m_reader = new StreamReader(filename, GIS.SystemEncoding);
				int minX = -1, minY = -1;
				int maxX = -1, maxY = -1;
				// Header values are recognised by how each trimmed line starts, so every tag must
				// sit on its own line.
				while (m_reader.Peek() >= 0)
				{
					string line = m_reader.ReadLine().Trim();
					// m_ready marks that parsing is inside the DEM element; tags outside it are
					// ignored.
					if (line.StartsWith("<DEM"))
					{
						m_ready = true;
					}
					else if (line.StartsWith("</DEM>"))
					{
						m_ready = false;
						break;
					}
					else if (m_ready)
					{
						if (line.StartsWith("<mesh>"))
						{
							m_meshCode = line.Replace("<mesh>", "").Replace("</mesh>", "");
						}
						else if (line.StartsWith("<jps:westBoundLongitude>"))
						{
							string wk = line.Replace("<jps:westBoundLongitude>", "").Replace("</jps:westBoundLongitude>", "");
							m_bounds[0] = Convert.ToDouble(wk, System.Globalization.CultureInfo.InvariantCulture);
						}
						else if (line.StartsWith("<jps:eastBoundLongitude>"))
						{
							string wk = line.Replace("<jps:eastBoundLongitude>", "").Replace("</jps:eastBoundLongitude>", "");
							m_bounds[2] = Convert.ToDouble(wk, System.Globalization.CultureInfo.InvariantCulture);
						}
						else if (line.StartsWith("<jps:southBoundLatitude>"))
						{
							string wk = line.Replace("<jps:southBoundLatitude>", "").Replace("</jps:southBoundLatitude>", "");
							m_bounds[1] = Convert.ToDouble(wk, System.Globalization.CultureInfo.InvariantCulture);
						}
						else if (line.StartsWith("<jps:northBoundLatitude>"))
						{
							string wk = line.Replace("<jps:northBoundLatitude>", "").Replace("</jps:northBoundLatitude>", "");
							m_bounds[3] = Convert.ToDouble(wk, System.Globalization.CultureInfo.InvariantCulture);
						}
						else if (line.StartsWith("<jps:low>"))
						{
							// The grid index pair is on the line after the opening tag, as two
							// space-separated integers.
							line = m_reader.ReadLine().Trim();
							string wk = line.Replace("<jps:coordValues>", "").Replace("</jps:coordValues>", "");
							string[] val = wk.Split(new char[] { ' ' });
							minX = Convert.ToInt32(val[0]);
							minY = Convert.ToInt32(val[1]);
						}
						else if (line.StartsWith("<jps:high>"))
						{
							line = m_reader.ReadLine().Trim();
							string wk = line.Replace("<jps:coordValues>", "").Replace("</jps:coordValues>", "");
							string[] val = wk.Split(new char[] { ' ' });
							maxX = Convert.ToInt32(val[0]);
							maxY = Convert.ToInt32(val[1]);
						}
						else if( line.StartsWith( "</jps:extent>" ) )
						{
							// Extents are inclusive, so low 0 0 and high 224 149 give 225 columns
							// and 150 rows. Breaking here leaves the reader on the first data
							// line, with m_ready still true for Read.
							m_colCount = maxX - minX + 1;
							m_rowCount = maxY - minY + 1;
							break;
						}
					}
				}
				return 0;
			}
			catch
			{
				Close();
				m_ready = false;
				return -1;
			}
		}

		public void Close()
		{
			if (m_reader != null)
			{
				m_reader.Close();
				m_reader = null;
			}
			if (m_data != null)
			{
				m_data.Clear();
				m_data = null;
				GC.Collect();
			}
			m_ready = false;
		}

		public double[] GetBoundPoints()
		{
			// Corners as x,y pairs going clockwise from the north-west: NW, NE, SE, SW.
			double[] ret = new double[]
			{
				m_bounds[0],m_bounds[3],
				m_bounds[2],m_bounds[3],
				m_bounds[2],m_bounds[1],
				m_bounds[0],m_bounds[1],
			};
			return ret;
		}

		/// <summary>
		/// Reads exactly RowCount rows from where Open stopped. The stream is not rewound, so a
		/// second call needs a new Open first.
		/// </summary>
		public bool Read(bool showProgress)
		{
			if (!m_ready) return false;

			if (m_data == null) m_data = new List<double[]>();
			m_data.Clear();

			double[] heights = new double[m_colCount];
			if (showProgress) GIS.AppMainForm.OpenProgressBar();
			string shortname = Path.GetFileName(m_filename);
			for (int row = 0; row < m_rowCount; row ++)
			{
				if (showProgress) GIS.AppMainForm.DoProgress(this, row + 1, m_rowCount, shortname + "を読み込んでいます...");
				ReadNextRow(heights);
				// The buffer is reused for every row, so each row is stored as a copy.
				m_data.Add((double[])heights.Clone());
			}
			if (showProgress) GIS.AppMainForm.CloseProgressBar();
			return true;
		}

		/// <summary>
		/// Fills one row of ColCount heights from the next "&lt;alti&gt;" lines; "&lt;type&gt;"
		/// lines are read and ignored. Hitting "&lt;/DEM&gt;" ends the row, and the rest of it is
		/// padded.
		/// </summary>
		public bool ReadNextRow(double[] heights)
		{
			if (!m_ready) return false;

			int wcol = 0;
			while (m_reader.Peek() >= 0)
			{
				string line = m_reader.ReadLine().Trim();
				string wsHeight;
				if (line.StartsWith("<type>"))
				{
					wsHeight = line.Replace("<type>", "").Replace("</type>", "");
				}
				else if (line.StartsWith("<alti>"))
				{
					wsHeight = line.Replace("<alti>", "").Replace("</alti>", "");
					heights[wcol] = Convert.ToDouble(wsHeight, System.Globalization.CultureInfo.InvariantCulture);
					wcol++;
					// Stops as soon as the row is full, so the next call starts on the next row's
					// first value.
					if (wcol == heights.Length)
					{
						break;
					}
				}
				else if (line.StartsWith("</DEM>"))
				{
					break;
				}
			}
			// Pads any cells left over when the file ran out or reached the DEM end tag.
			for (; wcol < m_colCount; wcol++)
			{
				heights[wcol] = NoDepth;
			}
			return true;
		}

		/// <summary>
		/// Rows of {height, R, G, B}, loaded once from the database table and shared by all
		/// instances. The lookup uses the first entry whose height is at or above the value, so the
		/// table order decides the result.
		/// </summary>
		private static ArrayList colorMap = null;

		public static System.Drawing.Color CnvHeightToColor(double height)
		{
			if (colorMap == null)
			{
				string dbfilename = GIS.ModulePath + "\\LanvinexDB.mdb";
				Database.DbInfo info = new Database.DbInfo(dbfilename);
				info.DbCon.Open();

				System.Data.OleDb.OleDbCommand cmd = new System.Data.OleDb.OleDbCommand("SELECT Height,R,G,B FROM MHeightColorMap", info.DbCon);
				System.Data.OleDb.OleDbDataReader data = cmd.ExecuteReader();

				colorMap = new ArrayList();
				while (data.HasRows && data.Read())
				{
					int h = Convert.ToInt32(data.GetValue(0).ToString());
					int r = Convert.ToInt32(data.GetValue(1).ToString());
					int g = Convert.ToInt32(data.GetValue(2).ToString());
					int b = Convert.ToInt32(data.GetValue(3).ToString());
					colorMap.Add(new int[] { h, r, g, b });
				}
				data.Close();
				cmd.Dispose();
				info.DbCon.Close();
            }
			if (colorMap != null)
			{
				// The first two entries return their colour as is, and later ones blend linearly
				// from the previous entry. For example, entries 100→(0,100,0) and 200→(100,200,0)
				// with height 150 give rate 0.5 and colour (50,150,0). Heights above every entry,
				// or an empty table, fall through to AliceBlue.
				for (int i = 0; i < colorMap.Count; i++)
				{
					int[] cm = (int[])colorMap[i];
					if (height <= cm[0])
					{
						if (i <= 1)
						{
							return System.Drawing.Color.FromArgb(255, cm[1], cm[2], cm[3]);
						}
						else
						{
							int[] cm0 = (int[])colorMap[i - 1];
							double rate = (height - cm0[0]) / (cm[0] - cm0[0]);

							int r = cm0[1] + (int)((cm[1] - cm0[1]) * rate);
							int g = cm0[2] + (int)((cm[2] - cm0[2]) * rate);
							int b = cm0[3] + (int)((cm[3] - cm0[3]) * rate);

							return System.Drawing.Color.FromArgb(255, r, g, b);
						}
					}
				}
			}
			return System.Drawing.Color.AliceBlue;
		}

		/// <summary>
		/// Draws one pixel per grid point, so the bitmap is one smaller than the grid in each
		/// direction and the last row and column are left out. Needs Read to have filled m_data.
		/// </summary>
		public unsafe System.Drawing.Bitmap CreateImage(bool showProgress)
		{
			if(!m_ready) return null;

			System.Drawing.Bitmap bitmap = new System.Drawing.Bitmap(m_colCount - 1, m_rowCount - 1);
			string shortname = Path.GetFileName(m_filename);

			if (showProgress) GIS.AppMainForm.OpenProgressBar();

			System.Drawing.Rectangle size = new System.Drawing.Rectangle(0, 0, bitmap.Width, bitmap.Height);
			System.Drawing.Imaging.BitmapData bmpData = bitmap.LockBits(size, System.Drawing.Imaging.ImageLockMode.WriteOnly, bitmap.PixelFormat);
			try
			{
				byte* bmpPtr = (byte*)bmpData.Scan0.ToPointer();

				int sy = Math.Abs(bmpData.Stride);
				// Bytes per pixel: for example, a stride of 896 over 224 pixels gives 4.
				int sx = sy / bitmap.Width;

				for (int row = 0; row < m_rowCount - 1; row++)
				{
					if (showProgress) GIS.AppMainForm.DoProgress(this, row + 1, m_rowCount, shortname + "から画像を生成しています...");
					double[] zsrcPtr = m_data[row];
					for (int col = 0; col < m_colCount - 1; col++)
					{
						System.Drawing.Color color = CnvHeightToColor(zsrcPtr[col]);
						int idx = row * sy + sx * col;
						// Bytes are written in B, G, R order with alpha last; other pixel formats
						// leave the pixel untouched. A bitmap created with only a size uses 32bpp
						// ARGB.
						if (bitmap.PixelFormat == System.Drawing.Imaging.PixelFormat.Format24bppRgb)
						{
							bmpPtr[idx] = color.B;
							bmpPtr[idx + 1] = color.G;
							bmpPtr[idx + 2] = color.R;
						}
						else if (bitmap.PixelFormat == System.Drawing.Imaging.PixelFormat.Format32bppArgb)
						{
							bmpPtr[idx] = color.B;
							bmpPtr[idx + 1] = color.G;
							bmpPtr[idx + 2] = color.R;
							bmpPtr[idx + 3] = 255;
						}
					}
				}
			}
			catch (Exception e)
			{
				// The error is only shown; the lock is still released below and the partly drawn
				// bitmap is returned.
				System.Windows.Forms.MessageBox.Show(e.Message);
			}
			bitmap.UnlockBits(bmpData);

			if (showProgress) GIS.AppMainForm.CloseProgressBar();
			return bitmap;
		}

		#region 等高線作成
		/// <summary>
		/// One grid square in arc-second coordinates, with its four corner heights and an estimated
		/// centre height. Lines maps each contour height to its list of coordinate arrays.
		/// </summary>
		private class DemCell
		{
			public double XS;
			public double YS;
			public double XE;
			public double YE;
			public double LTH = 0;	//左上
			public double RTH = 0;	//右上
			public double RBH = 0;	//右下
			public double LBH = 0;	//左下
			public double CTH = 0;	//中心
			public Hashtable Lines = null;
			public DemCell(double xs, double ys, double xe, double ye)
			{
				XS = xs;
				YS = ys;
				XE = xe;
				YE = ye;
			}
			private void RegistLine(int h, double[] line)
			{
				if (Lines == null) Lines = new Hashtable();
				if (!Lines.Contains(h))
					Lines.Add(h, new ArrayList());
				((ArrayList)Lines[h]).Add(line);
			}
			/// <summary>
			/// Finds where each contour level at a multiple of d crosses the four edges and stores
			/// the resulting segments. Negative heights count as 0, and a cell with nothing above 0
			/// gets no lines.
			/// </summary>
			public void MakeConta(int d)
			{
				double minh = Math.Min(Math.Min(LTH, RTH), Math.Min(RBH, LBH));
				double maxh = Math.Max(Math.Max(LTH, RTH), Math.Max(RBH, LBH));
				minh = Math.Max(minh, 0);
				maxh = Math.Max(maxh, 0);
				if (maxh == 0) return;

				// Levels run from the step at or below the minimum to one step past the maximum;
				// for example, heights 12 to 37 with d=10 try 10, 20, 30 and 40.
				int laststep = (int)(minh / d);
				int endstep = (int)(maxh / d) + 1;

				List<double> poss = new List<double>();
				for (int step = laststep; step <= endstep; step ++)
				{
					int curh = (int)(d * step);
					poss.Clear();
					// Edges are tested top, left, bottom, right, so points appear in that order in
					// poss. A crossing needs unequal ends, a lower end strictly below the level,
					// and the level between both ends. Interpolation then places the point: for
					// example, LTH 5, RTH 15, level 10 between XS 0 and XE 1 gives x 0.5.
					if (RTH != LTH && Math.Min(RTH, LTH) < curh && (LTH - curh) * (RTH - curh) <= 0.0)
					{
						poss.Add(XS + (XE - XS) * (curh - LTH) / (RTH - LTH));
						poss.Add(YE);
					}
					if (LTH != LBH && Math.Min(LTH, LBH) < curh && (LTH - curh) * (LBH - curh) <= 0.0)
					{
						poss.Add(XS);
						poss.Add(YS + (YE - YS) * (curh - LBH) / (LTH - LBH));
					}
					if (RBH != LBH && Math.Min(RBH, LBH) < curh && (LBH - curh) * (RBH - curh) <= 0.0)
					{
						poss.Add(XS + (XE - XS) * (curh - LBH) / (RBH - LBH));
						poss.Add(YS);
					}
					if (RTH != RBH && Math.Min(RTH, RBH) < curh && (RTH - curh) * (RBH - curh) <= 0.0)
					{
						poss.Add(XE);
						poss.Add(YS + (YE - YS) * (curh - RBH) / (RTH - RBH));
					}
					#region 同じ点を抹消
					// A level equal to a corner height is found on both edges that meet there, so
					// repeated points are dropped.
					if (poss.Count > 2)
					{
						for (int i = 0; i < poss.Count / 2 - 1; i++)
						{
							for (int j = i + 1; j < poss.Count / 2; j++)
							{
								if (poss[2 * i] == poss[2 * j] && poss[2 * i + 1] == poss[2 * j + 1])
								{
									poss.RemoveAt(2 * j);
									poss.RemoveAt(2 * j);
									j--;
								}
							}
						}
					}
					#endregion
					// Three points mean one of them is a corner; corners are removed to leave a
					// single segment.
					if (poss.Count == 6)
					{
						for (int i = 0; i < poss.Count / 2; i++)
						{
							double x = poss[2 * i];
							double y = poss[2 * i + 1];
							if ((x == XS && y == YS) || (x == XS && y == YE) || (x == XE && y == YS) || (x == XE && y == YE))
							{
								poss.RemoveAt(2 * i);
								poss.RemoveAt(2 * i);
								i--;
							}
						}
						if (poss.Count != 4)
						{
							System.Diagnostics.Debug.Assert(false);
						}
					}
					if (poss.Count == 4)
					{
						// A segment running corner to corner along a diagonal is kept only when
						// the level also crosses that diagonal's end heights.
						bool isReg = true;
						if(	poss[0] == XS && poss[1] == YS &&
							poss[2] == XE && poss[3] == YE
						 || poss[2] == XS && poss[3] == YS &&
							poss[0] == XE && poss[1] == YE)
						{
							isReg = RBH != LTH && Math.Min(RBH, LTH) < curh && (LTH - curh) * (RBH - curh) <= 0.0;
						}
						else if( poss[0] == XS && poss[1] == YE &&
								 poss[2] == XE && poss[3] == YS
							  || poss[2] == XS && poss[3] == YE &&
								 poss[0] == XE && poss[1] == YS)
						{
							isReg = RTH != LBH && Math.Min(RTH, LBH) < curh && (LBH - curh) * (RTH - curh) <= 0.0;
						}
						if (isReg)
						{
							RegistLine(curh, new double[] { poss[0], poss[1], poss[2], poss[3] });
						}
					}
					else if (poss.Count == 8)
					{
						// Four points form the saddle case, and the centre height decides the
						// pairing. If the level lies between top-left and centre, top joins left
						// and bottom joins right; otherwise top joins right and left joins bottom.
						if (LTH != CTH && Math.Min(LTH, CTH) < curh && (LTH - curh) * (CTH - curh) <= 0.0)
						{
							RegistLine(curh, new double[] { poss[0], poss[1], poss[2], poss[3] });
							RegistLine(curh, new double[] { poss[4], poss[5], poss[6], poss[7] });
						}
						else if (RTH != CTH && Math.Min(RTH, CTH) < curh && (RTH - curh) * (CTH - curh) <= 0.0)
						{
							RegistLine(curh, new double[] { poss[0], poss[1], poss[6], poss[7] });
							RegistLine(curh, new double[] { poss[2], poss[3], poss[4], poss[5] });
						}
						else
						{
							System.Diagnostics.Debug.Assert(false);
						}
					}
				}
			}
			/// <summary>
			/// Merges another cell's lines into this one, height by height. Each line is tried with
			/// LanvinexMath.JoinLine against every existing line, and the first non-null result
			/// replaces that line. Lines that join nothing are stored as copies.
			/// </summary>
			public void Join(DemCell cell)
			{
				if (cell.Lines == null) return;
				if (Lines == null) Lines = new Hashtable();
				IDictionaryEnumerator enmr = cell.Lines.GetEnumerator();
				while (enmr.MoveNext())
				{
					int curH = (int)enmr.Key;
					ArrayList lines = (ArrayList)enmr.Value;
					//既存のリストに追加する
					if (Lines.Contains(curH))
					{
						ArrayList curlines = (ArrayList)Lines[curH];
						foreach (object obj in lines)
						{
							double[] line = (double[])obj;
							bool isReg = false;
							for (int i = 0; i < curlines.Count; i++)
							{
								double[] curline = (double[])curlines[i];
								double[] newline = LanvinexMath.JoinLine(curline, line);
								if (newline != null)
								{
									curlines[i] = newline;
									isReg = true;
									break;
								}
							}
							if (!isReg) RegistLine(curH, (double[])line.Clone());
						}
						//無理やりくっつける
						for (int i = 0; i < curlines.Count - 1; i ++)
						{
							double[] curline = (double[])curlines[i];
							for (int j = i + 1; j < curlines.Count; j++)
							{
								double[] svline = (double[])curlines[j];
								double[] newline = LanvinexMath.JoinLine(svline, curline);
								if (newline != null)
								{
									curlines[i] = newline;
									curlines.RemoveAt(j);
									j--;
									break;
								}
							}
						}
					}
					//新規に追加する
					else
					{
						foreach (object obj in lines)
						{
							double[] line = (double[])obj;
							RegistLine(curH, (double[])line.Clone());
						}
					}
				}
			}
		}
		
		/// <summary>
		/// Estimates the centre height of the cell whose top-left point is (row, col). Splines
		/// through rows row-1 to row+2 are sampled at 0.5 for columns col-1 to col+2, then a spline
		/// across those four results is sampled at 0.5. Indices past the grid edge are clamped to
		/// the first or last row or column.
		/// </summary>
		private double GetCellCenterH(int row, int col)
		{
			int cRow = m_rowCount;
			int cCol = m_colCount;
			double[] v0 = row > 0 ? m_data[row - 1] : m_data[0];
			double[] v1 = m_data[row];
			double[] v2 = row < cRow - 1 ? m_data[row + 1] : m_data[cRow - 1];
			double[] v3 = row < cRow - 2 ? m_data[row + 2] : m_data[cRow - 1];

			LanvinexMath.Spline spline = new LanvinexMath.Spline();
			int iCol = col;
			spline.SetValues(v0[iCol], v1[iCol], v2[iCol], v3[iCol]);
			double val0 = spline.GetValue(0.5);

			iCol = col + 1 < cCol ? col + 1 : cCol - 1;
			spline.SetValues(v0[iCol], v1[iCol], v2[iCol], v3[iCol]);
			double val1 = spline.GetValue(0.5);

			iCol = col > 0 ? col - 1 : 0;
			spline.SetValues(v0[iCol], v1[iCol], v2[iCol], v3[iCol]);
			double val2 = spline.GetValue(0.5);

			iCol = col + 2 < cCol ? col + 2 : cCol - 1;
			spline.SetValues(v0[iCol], v1[iCol], v2[iCol], v3[iCol]);
			double val3 = spline.GetValue(0.5);

			spline.SetValues(val2, val0, val1, val3);
			return spline.GetValue(0.5);
		}

		/// <summary>
		/// Needs Read first. Returns -1 if Open did not succeed and 0 otherwise, including when no
		/// contour is found and no file is written.
		/// </summary>
		public int CreateContourFile(string shpfile, bool showProgress)
		{
			if (!m_ready) return -1;

			string shortname = Path.GetFileName(m_filename);
			if (showProgress) GIS.AppMainForm.OpenProgressBar();

			// Works in arc-seconds (degrees times 3600); row 0 starts at the north bound and rows
			// step southward.
			double dSX = 3600 * (m_bounds[2] - m_bounds[0]);
			double dSY = 3600 * (m_bounds[3] - m_bounds[1]);
			// For example, a tile 0.0125 degrees wide with 225 columns gives 45 / 224 ≈ 0.2009
			// arc-seconds per step.
			double dStepX = dSX / (m_colCount - 1);
			double dStepY = dSY / (m_rowCount - 1);

			// Contour interval in height units; every fifth level is marked as a main contour
			// below.
			int contStep = 10;
			int cRow = m_rowCount;
			int cCol = m_colCount;
			DemCell mainCell = null;
			for (int row = 0; row < cRow - 1; row++)
			{
				if (showProgress) GIS.AppMainForm.DoProgress(this, row + 1, cRow, shortname + "から等高線を生成しています...");
				double[] szrcPtr1 = m_data[row];
				double[] szrcPtr2 = row < m_rowCount - 1 ? m_data[row + 1] : m_data[m_rowCount - 1];
				DemCell rowCell = null;
				for (int col = 0; col < cCol - 1; col++)
				{
					double curXS = 3600 * m_bounds[0] + col * dStepX;
					double curXE = curXS + dStepX;
					double curYE = 3600 * m_bounds[3] - row * dStepY;
					double curYS = curYE - dStepY;
					DemCell cell = new DemCell(curXS, curYS, curXE, curYE);
					cell.LTH = szrcPtr1[col];
					cell.RTH = szrcPtr1[col + 1];
					cell.LBH = szrcPtr2[col];
					cell.RBH = szrcPtr2[col + 1];

					cell.CTH = GetCellCenterH(row, col);

					cell.MakeConta(contStep);
					// Cells are joined left to right into the row's first cell, then whole rows
					// into the first row's cell, so lines crossing cell borders are merged as they
					// are built.
					if (rowCell == null) rowCell = cell;
					else rowCell.Join(cell);
				}
				//全体に追加する
				if (mainCell == null) mainCell = rowCell;
				else mainCell.Join(rowCell);
			}

			//ラインを繋げる
			int nMinPos = 100;
			if (mainCell != null && mainCell.Lines != null && mainCell.Lines.Count > 0)
			{
				AlnoRex.DataConvert.Shape.ShapeFileWriter writer = new AlnoRex.DataConvert.Shape.ShapeFileWriter(shpfile);

				writer.Header.ShapeType = DataConvert.Shape.ShapeTypes.PolyLine;
				writer.DbfHeader.Fields.Add(new DataConvert.Shape.DbfField("標高", AlnoRex.DataConvert.Shape.DbfFieldTypes.NUMBER, 8, 0));
				writer.DbfHeader.Fields.Add(new DataConvert.Shape.DbfField("主曲線", AlnoRex.DataConvert.Shape.DbfFieldTypes.NUMBER, 1, 0));

				IDictionaryEnumerator contaEnmr = mainCell.Lines.GetEnumerator();
				while (contaEnmr.MoveNext())
				{
					int curH = (int)contaEnmr.Key;
					ArrayList lines = (ArrayList)contaEnmr.Value;
					foreach (double[] line in lines)
					{
						// Converts back to degrees in place, which changes the arrays held in
						// mainCell.
						for (int i = 0; i < line.Length; i++)
							line[i] = line[i] / 3600.0;
						//列を纏める
						List<double> pos = new List<double>();
						for (int i = 0; i < line.Length / 2; i++)
						{
							pos.Add(line[2 * i]);
							pos.Add(line[2 * i + 1]);
							// Lines are written in pieces of at most 100 points, and each new
							// piece starts with the last point of the previous one so the pieces
							// stay connected.
							if (pos.Count == nMinPos * 2 ||
								(i == line.Length / 2 - 1 && pos.Count > 1))
							{
								DataConvert.Shape.ShpPolyLine shline = new DataConvert.Shape.ShpPolyLine();
								double[] arr = pos.ToArray();
								shline.AddPoints(arr.Length / 2, arr);
								shline.Attrs.Add(curH.ToString());
								//主曲線のとき
								int nMain = curH % (contStep * 5) == 0 ? 1 : 0;
								shline.Attrs.Add(nMain.ToString());
								writer.WriteEntity(shline);

								pos.Clear();
								pos.Add(line[2 * i]);
								pos.Add(line[2 * i + 1]);
							}
						}
					}
				}
				writer.Close();
				//gmiファイルを作る
				GmiFile gmiFile = new GmiFile(shpfile);
				gmiFile.MapName = Path.GetFileName(shpfile);
				gmiFile.MapCoord = GeoCoords.WorldJGD2000;
				GeoLegend leg = new GeoLegend( GeoObjTypes.Line );
				leg.MaxScale = 1;
				leg.MinScale = 10001;
				leg.PenColor = System.Drawing.Color.Gray;
				gmiFile.Legend = leg;
				gmiFile.Save(shpfile);
			}

			if (showProgress) GIS.AppMainForm.CloseProgressBar();
			return 0;
		}

		#endregion

		#region 標高ファイル作成
		/// <summary>
		/// Writes the rows loaded by Read, in read order, to a binary elevation file whose header
		/// carries the geographic bounds. Returns -1 if Open did not succeed and 0 otherwise.
		/// </summary>
		public int CreateLanvinexDemFile(string demfile, bool showProgress)
		{
			if (!m_ready) return -1;

			string shortname = Path.GetFileName(m_filename);
			if (showProgress) GIS.AppMainForm.OpenProgressBar();

			//Grm標高ファイル作成
			AlnoRex.DataConvert.DEM.LanvinexDemFileWriter demWriter = new AlnoRex.DataConvert.DEM.LanvinexDemFileWriter(demfile);
			demWriter.Header.MapCoord = GeoCoords.WorldJGD2000;
			demWriter.Header.Xmin = m_bounds[0];
			demWriter.Header.Ymin = m_bounds[1];
			demWriter.Header.Xmax = m_bounds[2];
			demWriter.Header.Ymax = m_bounds[3];
			for (int row = 0; row < m_rowCount; row++)
			{
				if (showProgress) GIS.AppMainForm.DoProgress(this, row + 1, m_rowCount, shortname + "からDEMデータを生成しています...");
				demWriter.WriteRow(m_data[row]);
			}
			demWriter.Close();

			if (showProgress) GIS.AppMainForm.CloseProgressBar();
			return 0;
		}
		#endregion

	}
}
