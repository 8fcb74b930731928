/*
 * Looks up ground elevation at a point and builds and maintains the tile files this lookup reads.
 * GetHeight finds the minute-grid tile for a coordinate through EarthGrid and reads it through a
 * small least-recently-used cache of GroundFileReader objects. In Detail mode it samples a 4×4
 * cell neighbourhood, reaching into the eight surrounding tiles at tile edges, and blends the
 * samples with a spline. The conversion methods cut indexed source .gdm files into one-minute
 * 150×150 .dmx tiles and then sample GetHeight to write coarser .gdx files. A background thread
 * can fetch missing tile files over HTTP from a queue. Shared state is all static and set up
 * lazily by Initialize, which each public entry point calls first or reaches through GetGdxFile.
 */
using System;
using System.Collections.Generic;
using System.Collections;
using System.IO;
using System.Threading;
using System.Diagnostics;
using System.Drawing;
using System.Windows.Forms;
using System.Net;

using AlnoRex.DataConvert.Grid;
using AlnoRex.Coordinate;

namespace AlnoRex.DataConvert.DEM
{
	public class DemBase
	{
		#region [列挙定義]

		/// <summary>メッシュ内相対位置</summary>
		enum MeshPositions
		{
			/// <summary>
			/// Values run 0 to 8 down each column of a 3×3 block, west column first; Current is the
			/// centre and no switch in GetAroundDmxReader moves it.
			/// </summary>
			LeftTop = 0, Left, LeftBottom, Top,
			Current,
			Bottom, RightTop, Right, RightBottom,
		}

		/// <summary>
		/// Simple returns the raw value of the cell holding the point; Detail interpolates over the
		/// 4×4 surrounding cells.
		/// </summary>
		public enum CalcHeightModes
		{
			Simple,
			Detail,
		}

		#endregion [/列挙定義]

		#region [定数・変数定義]

		private static GeoTransrator m_tr = null;		///<座標変換機

		/// <summary>
		/// An empty string here doubles as the "not yet initialised" flag that Initialize tests.
		/// </summary>
		private static string m_rootJpDem10 = "";
		private static string m_rootJpGround10 = "";

		/// <summary>
		/// Open DMX readers in most-recently-used order, front first; GetDmxReader caps the list at
		/// ctCashMax entries. It stays null until Initialize runs, so GetDmxReader must not be
		/// reached before that.
		/// </summary>
		private static List<DmxFileReader> m_cash = null;
		/// <summary>
		/// Serialises GetHeight, GetCashHeights and GetTenderMapImage. The GDX cache below has no
		/// lock of its own and relies on callers holding this one.
		/// </summary>
		private static Object m_lockObj = new Object();

		private static bool m_threadAlive = false;
		private static Thread m_downloadThread = null;
		/// <summary>
		/// Queue of local paths waiting for download, guarded by locking the list itself. The
		/// worker consumes it from the front.
		/// </summary>
		private static List<string> m_downLoadFiles = new List<string>();
		/// <summary>
		/// Open GDX readers keyed by grid ID. m_cacheKeys holds the same keys in use order, oldest
		/// first, and both collections must change together.
		/// </summary>
		private static Dictionary<string, GroundFileReader> m_caches = new Dictionary<string, GroundFileReader>();
		private static List<string> m_cacheKeys = new List<string>();

		/// <summary>
		/// Besides capping m_cash, this value is also used as the worker's sleep in milliseconds
		/// and as CnvDemFiles' search margin in seconds.
		/// </summary>
		private const int ctCashMax = 100;
		private const string ctDownLoadURL = "http://downloads.example/pdf/";
		private const int ctCacheFileMax = 20;

		#endregion [/定数・変数定義]

		#region [初期化/終了処理]

		/// <summary>コンストラクタ</summary>
		/// <remarks>なにもしない</remarks>
		private DemBase()
		{
		}

		/// <summary>初期化処理(プライベート)</summary>
		/// <remarks>内部変数を初期化する</remarks>
		private static void Initialize()
		{
			// The body runs only on the first call, because it sets m_rootJpDem10 to a non-empty
			// path. The method takes no lock itself.
			if (m_rootJpDem10 == "")
			{
				m_rootJpDem10 = GIS.ModulePath + @"\BaseMaps\JpDem10";
				m_rootJpGround10 = GIS.ModulePath + @"\BaseMaps\JpGround10";

				m_tr = new GeoTransrator(GIS.SystemCoord, GeoCoords.WorldJGD2000);

				//キャッシュリストを生成
				m_cash = new List<DmxFileReader>();
			}
		}

		/// <summary>終了処理(プライベート)</summary>
		/// <remarks>内部変数を終了処理を行う</remarks>
		private static void Terminate()
		{
			//キャッシュファイルを閉じる
			if (m_cash != null)
			{
				foreach (DmxFileReader dmx in m_cash) dmx.Close();
				m_cash.Clear();
			}

			//ダウンロード用のスレッドを終了させる
			if (m_downloadThread != null)
			{
				// The flag is cleared before Abort so the worker loop exits even if the abort
				// lands between iterations. Join then waits for the thread to finish before the
				// queue is cleared.
				m_threadAlive = false;
				m_downloadThread.Abort();
				m_downloadThread.Join();
				m_downloadThread = null;
				m_downLoadFiles.Clear();
			}

			//キャッシュファイルを閉じる
			if (m_caches != null)
			{
				// GDX readers are closed before the dictionary and the key list are cleared
				// together, keeping the pair consistent.
				foreach (string key in m_caches.Keys) m_caches[key].Close();
				m_caches.Clear();
				m_cacheKeys.Clear();
			}
		}

		/// <summary>ファイル付きエリアをダウンロードリストへ登録する</summary>
		/// <param name="filename">ファイル名</param>
		private static void EntryDownLoadFile(string filename)
		{
			//リストへファイルを登録
			lock (m_downLoadFiles)
			{
				m_downLoadFiles.Add(filename);
			}

			//ダウンロードスレッドを起動
			if (m_downloadThread == null)
			{
				// The thread is created only once. A later call just queues the file, and the
				// thread is restarted only after Terminate has reset the field to null.
				m_downloadThread = new Thread(DownLoadWorker);
				m_downloadThread.Priority = ThreadPriority.BelowNormal;
				m_downloadThread.Start();
			}
		}

		/// <summary>ダウンロード用ワーカースレッド</summary>
		/// <remarks>ダウンロード要求が発生すると指定されたエリアをダウンロードして作業リストへ登録する</remarks>
		private static void DownLoadWorker()
		{
			// The worker sets its own run flag, so Terminate stopping it depends on the flag being
			// cleared afterwards.
			m_threadAlive = true;

			while (m_threadAlive)
			{
				//ダウンロードリストからファイル名を取得
				string filename = "";
				// Only the dequeue happens under the lock. The download itself runs unlocked, so
				// EntryDownLoadFile is not blocked by network time.
				lock (m_downLoadFiles)
				{
					if (m_downLoadFiles.Count > 0)
					{
						filename = m_downLoadFiles[0];
						m_downLoadFiles.RemoveAt(0);
					}
				}

				//ローカルファイルが存在したら次へ
				if (File.Exists(filename))
				{
					// Paths already on disk are dropped without a download. An empty name falls
					// through, because File.Exists returns false for an empty path.
					continue;
				}

				//リストが無い場合は一定時間待機
				if (filename == "")
				{
					// The queue was empty, so the worker polls once a second.
					Thread.Sleep(1000);
					continue;
				}

				//Httpのダウンロードを行う
				WebClient client = new WebClient();
				// The remote name is only the file name part of the local path appended to the
				// base address.
				string src = ctDownLoadURL + Path.GetFileName(filename);
				// Downloading to a ".tmp" sibling and renaming afterwards means the final name
				// appears only once the download has completed.
				string dest = filename + ".tmp";
				try
				{
					//ファイルをダウンロードしたら、正規名にリネームする
					client.DownloadFile(src, dest);
					// If the rename fails because another copy appeared, the catch removes the
					// temporary file.
					File.Move(dest, filename);
				}
				catch
				{
					// On any failure the temporary file is deleted and the entry is not re-queued,
					// so that file is skipped until it is requested again.
					if (File.Exists(dest)) File.Delete(dest);
				}
				client.Dispose();

				//ファイルアクセスを減らすため100msスリープ
				Thread.Sleep(ctCashMax);
			}
		}

		/// <summary>周辺メッシュのDMXファイルを取得する</summary>
		/// <param name="id">DMXファイルID</param>
		/// <param name="pos">呼び出しもと基準位置</param>
		/// <returns>呼び出したDMXファイルクラス</returns>
		private static DmxFileReader GetAroundDmxReader(string id, MeshPositions pos)
		{
			//対象ファイルと同じフォルダ流のファイルかを判定する
			string hemi = id.Substring(0, 1);
			// The ID is parsed at fixed positions in the form written by CnvDemFiles, e.g.
			// "E139N35_0559". Here hemi="E", hemiX=139, zone="N", zoneX=35, hemiSec=5 and
			// zoneSec=59.
			string zone = id.Substring(4, 1);
			int hemiX = Convert.ToInt32(id.Substring(1, 3));
			int zoneX = Convert.ToInt32(id.Substring(5, 2));
			int hemiSec = Convert.ToInt32(id.Substring(8, 2));
			int zoneSec = Convert.ToInt32(id.Substring(10, 2));

			//経度方向（西隣を対象）
			switch (pos)
			{
				// Each axis is adjusted separately, so corner positions shift both counters. The
				// counters wrap at 60 into the degree part: a west step from "_00xx" moves to the
				// previous degree with counter 59.
				case MeshPositions.LeftTop:
				case MeshPositions.Left:
				case MeshPositions.LeftBottom:
					hemiSec--;
					if (hemiSec < 0) { hemiX--; hemiSec = 59; }
					break;
			}

			//経度方向（東隣を対象）
			switch (pos)
			{
				case MeshPositions.RightTop:
				case MeshPositions.Right:
				case MeshPositions.RightBottom:
					hemiSec++;
					if (hemiSec >= 60) { hemiX++; hemiSec = 0; }
					break;
			}

			//緯度方向（南隣を対象）
			switch (pos)
			{
				case MeshPositions.LeftBottom:
				case MeshPositions.Bottom:
				case MeshPositions.RightBottom:
					zoneSec--;
					if (zoneSec < 0) { zoneX--; zoneSec = 59; }
					break;
			}

			//緯度方向（北隣を対象）
			switch (pos)
			{
				case MeshPositions.LeftTop:
				case MeshPositions.Top:
				case MeshPositions.RightTop:
					zoneSec++;
					if (zoneSec >= 60) { zoneX++; zoneSec = 0; }
					break;
			}

			// Example: the ID "E139N35_0559" moved Top makes zoneSec 60. That wraps into zoneX 36
			// and gives the path JpDem10\E139N36\E139N36_0500.dmx.
			string areaName = hemi + hemiX.ToString().PadLeft(3, '0') + zone + zoneX.ToString().PadLeft(2, '0');
			string filename = areaName + "_" + hemiSec.ToString().PadLeft(2, '0') + zoneSec.ToString().PadLeft(2, '0');
			string path = m_rootJpDem10 + "\\" + areaName + "\\" + filename + ".dmx";
			return GetDmxReader(path);
		}

		/// <summary>DMXファイルを取得する</summary>
		/// <param name="dmxFile">Dmxファイル名（パス付き）</param>
		/// <returns>取得したDmxファイル</returns>
		private static DmxFileReader GetDmxReader(string dmxFile)
		{
			//キャッシュのチェック
			lock (m_cash)
			{
				// The cache key is the bare file name, so two paths with the same file name share
				// one cache entry.
				string id = Path.GetFileNameWithoutExtension(dmxFile);
				for(int i=0;i<m_cash.Count;i++)
				{
					if((string)m_cash[i].ID == id)
					{
						DmxFileReader dmx = m_cash[i];
						// A hit moves the reader to the front, so the least recently used reader
						// sits at the end.
						m_cash.RemoveAt(i);
						m_cash.Insert(0, dmx);
						return dmx;
					}
				}

				//キャッシュに存在しない場合はファイル読み込み
				if (File.Exists(dmxFile))
				{
					DmxFileReader dmx = new DmxFileReader(dmxFile);
					dmx.ID = id;
					m_cash.Insert(0, dmx);

					// When the insert pushes the count past ctCashMax, the reader at the end is
					// closed and dropped.
					if (m_cash.Count > ctCashMax)
					{
						m_cash[m_cash.Count - 1].Close();
						m_cash.RemoveAt(m_cash.Count - 1);
					}
					return dmx;
				}
				else
				{
					// A missing file is not cached, so later requests check the disk again.
					return null;
				}
			}
		}

		#endregion [/初期化/終了処理]

		#region [標高情報取得]

		public static double GetHeight(double lonSys, double latSys, CalcHeightModes mode)
		{
			// All lookups run under one lock. Initialize therefore runs once before any GDX cache
			// access on this path.
			lock (m_lockObj)
			{
				Initialize();

				// A coordinate with no grid ID, or whose tile file is missing, yields 0.0 rather
				// than an error.
				string gridID = EarthGrid.GetGridID(EarthGrid.GridTypes.GridMinute, lonSys, latSys);
				if (gridID == null || gridID == "") return 0.0;
				GroundFileReader gdx = GetCachedGdxReader(gridID);
				if (gdx == null) return 0.0;
				int col = 0, row = 0;
				double xUnit = 0.0, yUnit = 0.0;
				// GetCellPosition returns the cell index and the fractional position of the point
				// inside that cell (xUnit, yUnit).
				if (!gdx.GetCellPosition(lonSys, latSys, ref col, ref row, ref xUnit, ref yUnit))
				{
					Debug.Assert(false);
				}

				//簡易モードの場合はメッシュ標高値をそのまま使う
				if (mode == CalcHeightModes.Simple)
					return gdx.GetCellHeight(col, row);

				//スプライン補間値
				int startCol = (xUnit < 0.5) ? col - 2 : col - 1;
				// The four samples start one or two cells back, and the fraction is shifted by 0.5
				// to match. This measures the point from the centre of the second sample. Example:
				// xUnit 0.3 gives columns col-2..col+1 and a fraction of 0.8, while xUnit 0.7
				// gives col-1..col+2 and 0.2.
				xUnit = (xUnit < 0.5) ? xUnit + 0.5 : xUnit - 0.5;
				int offsetRow = (yUnit < 0.5) ? row - 2 : row - 1;
				yUnit = (yUnit < 0.5) ? yUnit + 0.5 : yUnit - 0.5;

				LanvinexMath.Spline spline = new LanvinexMath.Spline();
				double[] values = new double[4];
				// The outer loop walks columns and the inner loop walks the four rows of each
				// column. Each column is reduced to one value at yUnit, then the four column
				// values are reduced at xUnit.
				for (int i = 0, colist = startCol; i < 4; i++, colist++)
				{
					double[] temps = new double[4];
					for (int j = 0, rowist = offsetRow; j < 4; j++, rowist++)
					{
						GroundFileReader s_gdx = null;
						double s_height = 0.0;

						// Negative rows are taken from the tiles listed as Bottom, so row 0 is the
						// southern edge. Indices past the last row or column go to the tiles to
						// the north and east.
						if (rowist < 0)
						{
							//下部の枠外メッシュファイル
							if (colist < 0)
							{
								//下部の左側
								s_gdx = GetCachedGdxReader(EarthGrid.GetAroundID(gridID, EarthGrid.GridPositions.LeftBottom));
								// A missing neighbour tile leaves the sample at 0.0, which pulls
								// edge interpolation toward zero.
								if (s_gdx != null)
									s_height = s_gdx.GetCellHeight(s_gdx.Header.ColCount + colist, s_gdx.Header.RowCount + rowist);
							}
							else if (colist >= gdx.Header.ColCount)
							{
								//下部の右側
								s_gdx = GetCachedGdxReader(EarthGrid.GetAroundID(gridID, EarthGrid.GridPositions.RightBottom));
								if (s_gdx != null) s_height = s_gdx.GetCellHeight(colist - s_gdx.Header.ColCount, s_gdx.Header.RowCount + rowist);
							}
							else
							{
								//下部の中央
								s_gdx = GetCachedGdxReader(EarthGrid.GetAroundID(gridID, EarthGrid.GridPositions.Bottom));
								if (s_gdx != null) s_height = s_gdx.GetCellHeight(colist, gdx.Header.RowCount + rowist);
							}
						}
						else if (rowist >= gdx.Header.RowCount)
						{
							//上部の枠外メッシュファイル
							if (colist < 0)
							{
								//上部の左側
								s_gdx = GetCachedGdxReader(EarthGrid.GetAroundID(gridID, EarthGrid.GridPositions.LeftTop));
								if (s_gdx != null) s_height = s_gdx.GetCellHeight(s_gdx.Header.ColCount + colist, rowist - gdx.Header.RowCount);
							}
							else if (colist >= gdx.Header.ColCount)
							{
								//上部の右側
								s_gdx = GetCachedGdxReader(EarthGrid.GetAroundID(gridID, EarthGrid.GridPositions.RightTop));
								if (s_gdx != null) s_height = s_gdx.GetCellHeight(colist - gdx.Header.ColCount, rowist - gdx.Header.RowCount);
							}
							else
							{
								//上部の中央
								s_gdx = GetCachedGdxReader(EarthGrid.GetAroundID(gridID, EarthGrid.GridPositions.Top));
								if (s_gdx != null) s_height = s_gdx.GetCellHeight(colist, rowist - gdx.Header.RowCount);
							}
						}
						else
						{
							//行は現在のメッシュファイル
							if (colist < 0)
							{
								s_gdx = GetCachedGdxReader(EarthGrid.GetAroundID(gridID, EarthGrid.GridPositions.Left));
								if (s_gdx != null) s_height = s_gdx.GetCellHeight(s_gdx.Header.ColCount + colist, rowist);
							}
							else if (colist >= gdx.Header.ColCount)
							{
								s_gdx = GetCachedGdxReader(EarthGrid.GetAroundID(gridID, EarthGrid.GridPositions.Right));
								if (s_gdx != null) s_height = s_gdx.GetCellHeight(colist - gdx.Header.ColCount, rowist);
							}
							else
							{
								// An in-range sample is read directly from the central tile.
								s_height = gdx.GetCellHeight(colist, rowist);
							}
						}

						temps[j] = s_height;
					}
					// Spline over the four row samples of one column, evaluated at the vertical
					// fraction.
					spline.SetValues(temps[0], temps[1], temps[2], temps[3]);
					values[i] = spline.GetValue(yUnit);
				}
				// Final spline across the four column results at the horizontal fraction.
				spline.SetValues(values[0], values[1], values[2], values[3]);
				return spline.GetValue(xUnit);
			}
		}

		private static string GetFirstFolder(double lonDeg, double latDeg)
		{
			// Truncates toward zero after taking the magnitude. Example: 139.7, 35.6 gives
			// "E139N35", and -0.5 gives "W000".
			return
					((lonDeg >= 0) ? "E" : "W") + ((int)Math.Abs(lonDeg)).ToString().PadLeft(3, '0')
					+ ((latDeg >= 0) ? "N" : "S") + ((int)Math.Abs(latDeg)).ToString().PadLeft(2, '0');
		}

		private static string GetDemMeshFileName(double lonDeg, double latDeg)
		{
			string lonHard = (lonDeg >= 0) ? "E" : "W";
			// Converts to seconds, then splits them into whole degrees and whole minutes. Example:
			// 139.75, 35.5 gives lonSec 503100, so xHard 139 and xMin 45; for latitude yHard is 35
			// and yMin 30. The result is "E139N35_4530".
			double lonSec = Math.Abs(lonDeg) * 3600.0;
			int xHard = (int)(lonSec / 3600);
			int xMin = (int)((lonSec - xHard * 3600) / 60);
			string latHard = (latDeg >= 0) ? "N" : "S";
			double latSec = Math.Abs(latDeg) * 3600.0;
			int yHard = (int)(latSec / 3600);
			int yMin = (int)((latSec - yHard * 3600) / 60);

			return lonHard + xHard.ToString().PadLeft(3, '0') + latHard + yHard.ToString().PadLeft(2, '0') + "_" + xMin.ToString().PadLeft(2, '0') + yMin.ToString().PadLeft(2, '0');
		}

		#endregion [/標高情報取得]

		#region [標高ファイル生成メソッド]

		/// <summary>国土地理院ファイル出力</summary>
		/// <param name="demFile">国土地理院DEMデータ</param>
		/// <returns>生成結果</returns>
		public static bool AddDemFile(string demFile)
		{
			Initialize();

			//DEMファイルが無い場合
			if (!File.Exists(demFile))
			{
				return false;
			}

			//ヘッダから中心座標をもとめる
			DmxFileReader reader = new DmxFileReader(demFile);
			// The header is read only to find the bounding-box centre, which is truncated to whole
			// degrees to choose the folder.
			int lonDeg = (int)((reader.Header.Xmin + reader.Header.Xmax) / 2.0);
			int latDeg = (int)((reader.Header.Ymin + reader.Header.Ymax) / 2.0);
			reader.Close();

			//出力先フォルダを生成
			string rootPath = GIS.ModulePath + @"\BaseMaps\JpDem10";
			// Builds the same "E139N35"-style folder name as GetFirstFolder, but from the
			// truncated integer centre.
			string dayo = rootPath + @"\" + ((lonDeg >= 0) ? "E" : "W") + Math.Abs(lonDeg).ToString().PadLeft(3, '0') + ((latDeg >= 0) ? "N" : "S") + Math.Abs(latDeg).ToString().PadLeft(2, '0');
			if (!Directory.Exists(dayo)) Directory.CreateDirectory(dayo);

			//ファイルをコピー
			string filename = dayo + @"\" + Path.GetFileName(demFile);
			// An existing file of the same name is overwritten.
			File.Copy(demFile, filename, true);
			return true;
		}

		/// <summary>国土地理院の10mメッシュデータを基盤地図情報レイアウトへ変更する</summary>
		/// <returns>生成結果</returns>
		public static bool ValidateDemFiles()
		{
			Initialize();

			//全フォルダを取得
			string[] dirs = Directory.GetDirectories(m_rootJpDem10);

			//フォルダ毎に
			foreach (string dir in dirs)
			{
				//全dmx,エリアファイルを取得
				string[] files = Directory.GetFiles(dir, "*.dmx");

				//ファイル毎に
				foreach (string file in files)
				{
					//対象ファイルを読み込む
					DmxFileReader reader0 = new DmxFileReader(file);
					// The header is cloned before the reader closes, so it survives while the same
					// file is reopened for writing.
					DmxFileHeader header = reader0.Header.Clone();
					reader0.Close();

					//ファイルがの標高データを含まない場合
					if (header.IsEmpty)
					{
						// Only files whose header reports no elevation data are rewritten, through
						// a writer that carries just the copied header.
						DmxFileWriter writer0 = new DmxFileWriter(file);
						writer0.Header.Copy(header);
						writer0.Close();
					}
				}
			}

			return true;
		}

		#endregion [/標高ファイル生成メソッド]

		#region [標高ファイル生成メソッド]

		/// <summary>1次メッシュDMXファイル群を10秒単位のファイルへ変換する</summary>
		/// <returns>生成状況</returns>
		public static bool CnvDemFiles()
		{
			Initialize();

			//一次メッシュDEMファイル検索インデック存在ファイル名を生成する
			string srcPath = m_rootJpDem10 + "src";
			// Sources are read from a sibling folder whose name is the JpDem10 root with "src"
			// appended. The spatial index is kept there as index.trx.
			string indexFile = srcPath + @"\index.trx";

			//座標検索インデック
			GeoBDSearch bdSearch = new GeoBDSearch();

			//存在ファイルが無い場合は生成
			if (File.Exists(indexFile))
			{
				// An existing index is reused as is, so .gdm files added later are not indexed
				// until index.trx is deleted.
				bdSearch.Load(indexFile);
			}
			else
			{
				//ファイル一覧を読み込む
				string[] srcs = Directory.GetFiles(srcPath, "*.gdm");
				foreach (string srcFile in srcs)
				{
					LanvinexDemFileReader mdx = new LanvinexDemFileReader(srcFile);
					// Each source file name must be a plain integer, since it becomes the index
					// key and is used later to rebuild the path.
					long id = Convert.ToInt64(Path.GetFileNameWithoutExtension(srcFile));
					double[] bounds = new double[] { mdx.Header.Xmin, mdx.Header.Ymin, mdx.Header.Xmax, mdx.Header.Ymax };
					bdSearch.Insert(bounds, id);
					mdx.Close();
				}

				//出力
				bdSearch.Save(indexFile);
			}

			//初期化
			double[] bd = bdSearch.DataBounds;
			ArrayList ids = new ArrayList();
			// Every output tile is a fixed 150×150 grid. Both buffers are allocated once and reset
			// for each tile.
			int colMax = 150;
			int rowMax = 150;
			double[][] values = new double[rowMax][];
			bool[][] setFlags = new bool[rowMax][];
			for (int R = 0; R < rowMax; R++)
			{
				values[R] = new double[colMax];
				setFlags[R] = new bool[colMax];
			}

			//全範囲を対象に
			int hardLonMin = (int)bd[0];
			// Whole-degree range of the indexed data, with one extra degree on the upper side of
			// each axis.
			int hardLonMax = (int)bd[2] + 1;
			int hardLatMin = (int)bd[1];
			int hardLatMax = (int)bd[3] + 1;
			for (int y = hardLatMin; y <= hardLatMax; y++)
			{
				for (int x = hardLonMin; x <= hardLonMax; x++)
				{
					// Each degree is split into 60×60 one-minute tiles: u steps east and v steps
					// north.
					for(int v=0;v<60;v++)
					{
						for (int u = 0; u < 60;u++)
						{
							#region [逐次出力]

							// Tile edges are in whole arc-seconds. Example: x=139, u=45 gives
							// 502200 to 502260 seconds.
							int lonSecMin = 3600 * x + 60 * u;
							int lonSecMax = 3600 * x + 60 * (u + 1);
							int latSecMin = 3600 * y + 60 * v;
							int latSecMax = 3600 * y + 60 * (v + 1);

							//検索枠を生成する
							ids.Clear();
							int slide = ctCashMax;
							// The search box is widened by ctCashMax (100) seconds on each side,
							// so sources that only touch the tile are also found.
							double[] searchBounds = new double[] { (lonSecMin - slide) / 3600.0, (latSecMin - slide) / 3600.0, (lonSecMax + slide) / 3600.0, (latSecMax + slide) / 3600.0 };
							bdSearch.Search(searchBounds, ids);

							//該当ファイルが無い場合は次へ
							if (ids.Count == 0) continue;

							//結果属性を作成
							for (int R = 0; R < rowMax; R++)
							{
								for (int C = 0; C < colMax; C++)
								{
									// Cleared per tile, so cells not covered by any source are
									// written as 0.0.
									values[R][C] = 0.0;
									setFlags[R][C] = false;
								}
							}

							//既定ファイルを反映
							foreach (long id in ids)
							{
								//Dmxファイルを読み込む
								string filename = srcPath + @"\" + id.ToString() + ".gdm";
								LanvinexDemFileReader mdx = new LanvinexDemFileReader(filename);
								// Source bounds are rounded to whole seconds, which makes the edge
								// comparisons below exact.
								int firstLonSec = (int)(3600.0 * mdx.Header.Xmin + 0.5);
								int firstLonEnd = (int)(3600.0 * mdx.Header.Xmax + 0.5);
								int firstLatSec = (int)(3600.0 * mdx.Header.Ymin + 0.5);
								int firstLatEnd = (int)(3600.0 * mdx.Header.Ymax + 0.5);

								//抽出方向が秒対象
								int colStart = 0;
								int colEnd = 0;
								int col = 0;
								// Three cases are handled: the tile lies wholly inside the source
								// east–west, straddles its west edge, or straddles its east edge.
								// In any other case the source is skipped.
								if (lonSecMin >= firstLonSec && lonSecMax <= firstLonEnd)
								{
									col = 0;
									colStart = (int)(((double)mdx.Header.ColCount * (lonSecMin - firstLonSec)) / (double)(firstLonEnd - firstLonSec) + 0.5);
									// Offsets one cell off a multiple of 75 snap onto it. Example:
									// 151 becomes 150 and 224 becomes 225. For a source of 9000
									// columns spanning 3600 seconds, a tile 120 seconds in gives
									// 300 and copies columns 300 to 449.
									if (colStart % 75 == 1) colStart--;
									else if (colStart % 75 == 74) colStart++;
									colEnd = colStart + 150;
								}
								else if (lonSecMin < firstLonSec && lonSecMax > firstLonSec)
								{
									// Straddling the west edge, the source's first 75 columns fill
									// output columns 75 to 149.
									col = 75;
									colStart = 0;
									colEnd = 75;
								}
								else if (lonSecMin < firstLonEnd && lonSecMax > firstLonEnd)
								{
									col = 0;
									// Straddling the east edge, the source's last 75 columns fill
									// output columns 0 to 74.
									colStart = mdx.Header.ColCount - 75;
									colEnd = mdx.Header.ColCount;
								}
								else
								{
									mdx.Close();
									continue;
								}

								//抽出方向が秒対象
								int rowStart = 0;
								int rowEnd = 0;
								int row = 0;
								if (latSecMin >= firstLatSec && latSecMax <= firstLatEnd)
								{
									// Rows count from the north, since the offset is measured down
									// from the source's northern edge to the tile's northern edge.
									rowStart = (int)(((double)mdx.Header.RowCount * (firstLatEnd - latSecMax)) / (double)(firstLatEnd - firstLatSec) + 0.5);
									if (rowStart % 75 == 1) rowStart--;
									else if (rowStart % 75 == 74) rowStart++;
									rowEnd = rowStart + 150;
								}
								else if (latSecMin < firstLatSec && latSecMax > firstLatSec)
								{
									// Straddling the source's south edge, its last 75 rows fill
									// output rows 0 to 74.
									rowStart = mdx.Header.RowCount - 75;
									rowEnd = mdx.Header.RowCount;
								}
								else if (latSecMin < firstLatEnd && latSecMax > firstLatEnd)
								{
									// Straddling the source's north edge, its first 75 rows fill
									// output rows 75 onward.
									row = 75;
									rowStart = 0;
									rowEnd = 75;
								}
								else
								{
									mdx.Close();
									continue;
								}

								//情報を読み直す
								double[] cols = new double[mdx.Header.ColCount];
								for (int R = rowStart; R < rowEnd; R++)
								{
									mdx.ReadRow(R, cols);
									int c = col;
									for (int C = colStart; C < colEnd; C++, c++)
									{
										// Later sources overwrite cells already set by earlier
										// ones in ids order.
										values[row][c] = cols[C];
										setFlags[row][c] = true;
									}
									row++;
								}

								mdx.Close();
							}

							// Tiles no source touched are not written, so no empty files are
							// created.
							int setCount = 0;
							for (int R = 0; R < rowMax; R++)
							{
								for (int C = 0; C < colMax; C++)
								{
									if (setFlags[R][C]) setCount++;
								}
							}

							//標高情報が存在しない場合は保存しない
							if (setCount == 0)
							{
								continue;
							}

							//ファイルを保存する
							if (setCount > 0)
							{
								// x and y are whole degrees, so the folder is the degree folder
								// and baseID has the form "E139N35_4530".
								string firstFolder = GetFirstFolder(x + u / 60.0, y + v / 60.0);
								string baseID = firstFolder + "_" + u.ToString().PadLeft(2, '0') + v.ToString().PadLeft(2, '0');
								string layoutPath = m_rootJpDem10 + "\\" + firstFolder;
								if (!Directory.Exists(layoutPath)) Directory.CreateDirectory(layoutPath);
								string outputFile = layoutPath + "\\" + baseID + ".dmx";

								DmxFileWriter dmx = new DmxFileWriter(outputFile);

								//ヘッダ部
								dmx.Header.MapCoord = GeoCoords.WorldJGD2000;
								// The header is set to the exact one-minute box of the tile, in
								// JGD2000.
								dmx.Header.Xmin = x + u / 60.0;
								dmx.Header.Xmax = x + (u + 1) / 60.0;
								dmx.Header.Ymin = y + v / 60.0;
								dmx.Header.Ymax = y + (v + 1) / 60.0;
								// Writes the 150 rows from north to south, in the order they were
								// filled.
								for (int R = 0; R < rowMax; R++) dmx.WriteRow(values[R]);
								dmx.Close();
							}

							#endregion [/逐次出力]
						}
					}
				}
			}

			return true;
		}

		#endregion [/標高ファイル生成メソッド]

		#region [標高地物情報取得]

		/// <summary>キャッシュ上のGdxReaderを取得する</summary>
		/// <param name="gridID">グリッドID</param>
		/// <returns>キャッシュ上のGdxReader</returns>
		private static GroundFileReader GetCachedGdxReader(string gridID)
		{
			// Missing files return null before any cache change, so absent tiles are never cached.
			string gdxFile = GetGdxFile(gridID);
			if (gdxFile == null) return null;

			// A hit moves the key to the end of the key list, keeping the oldest key at index 0.
			if (m_caches.ContainsKey(gridID))
			{
				m_cacheKeys.Remove(gridID);
				m_cacheKeys.Add(gridID);
				return m_caches[gridID];
			}

			//キャッシュの上限に達したら制限
			if (m_caches.Count > ctCacheFileMax)
			{
				// The oldest entry is evicted only when the count already exceeds ctCacheFileMax.
				// Because of this check, the cache can hold ctCacheFileMax + 1 readers.
				string firstGridID = m_cacheKeys[0];
				m_caches[firstGridID].Close();
				m_caches.Remove(firstGridID);
				m_cacheKeys.RemoveAt(0);
			}

			//新規ファイルの追加
			GroundFileReader gdx = new GroundFileReader(gdxFile);
			// The dictionary and the key list are updated together.
			m_caches.Add(gridID, gdx);
			m_cacheKeys.Add(gridID);

			return gdx;
		}

		/// <summary>グリッドIDのGDXファイル名を取得する</summary>
		/// <param name="gridID">グリッドID</param>
		/// <returns>GDXファイル名（パス付き）。該当なしはnull。</returns>
		public static string GetGdxFile(string gridID)
		{
			// Initialize runs after the argument check, so m_rootJpGround10 is set before it is
			// used below.
			if (gridID == null || gridID == "") return null;

			Initialize();

			//グリッドIDからメッシュ名を取得
			string dummyID = "";
			// The grid type decides which parts of the ID form the folder name. For a type not
			// listed, meshName stays empty.
			EarthGrid.GridTypes type = EarthGrid.GetGridType(gridID, ref dummyID);
			string meshName = "";
			string parentName = "";
			switch (type)
			{
				case EarthGrid.GridTypes.GridDegree10:
				case EarthGrid.GridTypes.GridDegree:
					meshName = gridID.Substring(0, 7);
					break;

				case EarthGrid.GridTypes.GridMinute10:
				case EarthGrid.GridTypes.GridMinute6:
				case EarthGrid.GridTypes.GridMinute:
					// Minute grids use the first four characters plus characters 6 to 8 as the
					// folder, and the first six characters as a subfolder.
					meshName = gridID.Substring(0, 4) + gridID.Substring(6, 3);
					parentName = @"\" + gridID.Substring(0, 6);
					break;

				case EarthGrid.GridTypes.GridSecond10:
				case EarthGrid.GridTypes.GridSecond6:
				case EarthGrid.GridTypes.GridSecond:
					meshName = gridID.Substring(0, 4) + gridID.Substring(8, 3);
					parentName = @"\" + gridID.Substring(0, 6);
					break;
			}

			//ファイル名が存在するか
			string filename = m_rootJpGround10 + @"\" + meshName + @"\" + gridID + ".gdx";
			// The flat layout (folder\ID.gdx) is tried first.
			if (File.Exists(filename)) return filename;

			// Then the nested layout with the parent subfolder. For degree grids parentName is
			// empty, so this repeats the first path.
			filename = m_rootJpGround10 + @"\" + meshName + parentName + @"\" + gridID + ".gdx";
			if (File.Exists(filename)) return filename;

			return null;
		}

		/// <summary>指定されたグリッドIDの地物データが存在するか</summary>
		/// <param name="gridID">グリッドID</param>
		/// <returns>存在フラグ（true:存在する）</returns>
		public static bool IsExistGdxFile(string gridID)
		{
			return GetGdxFile(gridID) != null;
		}

		/// <summary>指定グリッドIDの標高情報を取得する</summary>
		/// <param name="gridID">グリッドID</param>
		/// <returns>標高情報</returns>
		public static double[][] GetCashHeights(string gridID)
		{
			double[][] heights = null;

			lock (m_lockObj)
			{
				// Takes the shared lock because it goes through the GDX cache.
				GroundFileReader gdx = GetCachedGdxReader(gridID);
				if (gdx == null)
				{
					// A missing tile yields a 1×1 array holding 0.0, so callers receive an array
					// either way.
					heights = new double[1][];
					heights[0] = new double[1];
					heights[0][0] = 0.0;
				}
				else
				{
					heights = gdx.GetAllHeights();
				}
				return heights;
			}
		}

		/// <summary>指定したグリッドIDの標高差画像を描画する</summary>
		/// <param name="gridID">グリッドID</param>
		/// <param name="img">取得画像バッファ</param>
		public static void GetTenderMapImage(string gridID, Bitmap img)
		{
			Initialize();

			lock (m_lockObj)
			{
				string filename = GetGdxFile(gridID);

				if (filename != null)
				{
					// Opens a separate reader that is closed right away, outside the GDX cache.
					GroundFileReader gdx = new GroundFileReader(filename);
					// Counts of intervals between samples. Each drawn cell spans two adjacent
					// samples in each direction.
					int colCount = gdx.Header.ColCount - 1;
					int rowCount = gdx.Header.RowCount - 1;
					double[][] heights = gdx.GetAllHeights();
					gdx.Close();

					double dx = (double)img.Width / (double)colCount;
					double dy = (double)img.Height / (double)rowCount;

					Graphics g = Graphics.FromImage(img);
					g.FillRectangle(Brushes.White, 0, 0, colCount, rowCount);
					for (int R = 1; R <= rowCount; R++)
					{
						for (int C = 0; C < colCount; C++)
						{
							// The relief of a cell is the max minus the min of its four corner
							// samples.
							double min = heights[R][C];
							double max = min;
							double chkValue = heights[R][C + 1];
							min = Math.Min(chkValue, min);
							max = Math.Max(chkValue, max);

							chkValue = heights[R - 1][C];
							min = Math.Min(chkValue, min);
							max = Math.Max(chkValue, max);

							chkValue = heights[R - 1][C + 1];
							min = Math.Min(chkValue, min);
							max = Math.Max(chkValue, max);

							double cha = max - min;

							Color color = Color.White;
							// Example: corners 10, 12, 11 and 14.5 give a range of 4.5, which is
							// Orange (at least 3, below 5).
							if (cha >= 7) color = Color.DarkRed;
							else if (cha >= 5) color = Color.Red;
							else if (cha >= 3) color = Color.Orange;
							else if (cha >= 1) color = Color.Yellow;
							else color = Color.Green;

							// Alpha 64 makes each cell a translucent overlay on the existing
							// image.
							Brush brush = new SolidBrush(Color.FromArgb(64, color));
							// Sample row R pairs with R-1, and the cell is drawn at screen row
							// R-1, so heights row 0 lies at the top of the image.
							RectangleF rect = new RectangleF((float)(dx * C), (float)(dy * (R - 1)), (float)dx, (float)dy);
							g.FillRectangle(brush, rect);
							brush.Dispose();
						}
					}
					g.Dispose();
				}
				else
				{
					//色を緑色に
					Graphics g = Graphics.FromImage(img);
					// Without a tile file, the whole image gets the translucent green used for the
					// lowest relief.
					Brush brush = new SolidBrush(Color.FromArgb(64, Color.Green));
					g.FillRectangle(brush, 0, 0, img.Width, img.Height);
					brush.Dispose();
					g.Dispose();
				}
			}
		}

		/// <summary>キャッシュファイルを生成する</summary>
		/// <returns>生成結果</returns>
		public static bool CreateGroundCashFiles()
		{
			Initialize();

			string srcPath = m_rootJpDem10;
			string layoutPath = m_rootJpGround10;

			//全レイアウトを取得
			string[] layouts = Directory.GetDirectories(srcPath);

			foreach (string layout in layouts)
			{
				//出力フォルダの存在を確認する
				if (Directory.Exists(layoutPath + @"\" + Path.GetFileName(layout))) continue;
			}

			//一定範囲のキャッシュを生成する
			int cols, rows;
			// Six longitudes (120 to 150) by four latitudes (24 to 42) in 6-degree steps give 24
			// output files, each named like "E120N24D6".
			for (int xLon = 120; xLon <= 150; xLon += 6)
			{
				for (int yLat = 24; yLat <= 42; yLat += 6)
				{
					string meshID = "E" + xLon.ToString().PadLeft(3, '0')
					+ "N" + yLat.ToString().PadLeft(2, '0') + "D6";
					// Bounds are rounded to whole degrees before they go into the header.
					double[] bounds = EarthGrid.GetGridBounds(meshID);
					int minX = (int)(bounds[0] + 0.5);
					int minY = (int)(bounds[1] + 0.5);
					int maxX = (int)(bounds[2] + 0.5);
					int maxY = (int)(bounds[3] + 0.5);

					//出力先ファイル
					string file = layoutPath + @"\" + meshID + @".gdx";
					GroundFileWriter gdx = new GroundFileWriter(file);
					gdx.Header.Xmin = minX;
					gdx.Header.Ymin = minY;
					gdx.Header.Xmax = maxX;
					gdx.Header.Ymax = maxY;

					//取得幅
					int xTotal = maxX - minX;
					int yTotal = maxY - minY;
					cols = 150;
					rows = 150;
					// 151 samples per row, so both edges of the box are included.
					double[] lines = new double[cols + 1];
					for (int row = 0; row <= rows; row++)
					{
						// Rows run from the northern edge south, and columns from west to east. If
						// the bounds span 6 degrees, samples are 0.04 degrees apart.
						double yDegree = maxY - ((double)(yTotal * row) / (double)rows);
						for (int col = 0; col <= cols; col++)
						{
							double xDegree = minX + (double)(xTotal * col) / (double)cols;
							// Each sample goes through GetHeight in Detail mode, which takes
							// m_lockObj for every point.
							lines[col] = DemBase.GetHeight(xDegree, yDegree, DemBase.CalcHeightModes.Detail);
						}
						gdx.WriteRow(lines);
					}
					gdx.Close();
				}
			}
			return true;
		}

		#endregion [/標高地物情報取得]
	}
}
