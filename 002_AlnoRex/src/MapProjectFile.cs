/*
 * Reads and writes a map project XML file. The file has a MapProject root holding an optional
 * HomeView element and Map elements, each with attributes and optional CornerCoords, Legend and
 * AttrLegends children. Open fills MapFiles and HomeView and records FileName; Save writes them
 * back to FileName, so Open or an assignment to FileName must come first. Each MapFileInfo keeps
 * RootPath as the project's folder and MapPath as written in the file, and GetFiles expands
 * wildcard paths to real files. IsMapProjectFile is a quick text scan that does not parse the XML.
 */
using System;
using System.Collections.Generic;
using System.Text;
using System.Xml;
using System.IO;
using System.Windows.Forms;

using AlnoRex.Coordinate;

namespace AlnoRex
{
	/// <summary>
	/// マッププロジェクトファイルのアクセスクラス
	/// </summary>
	public class MapProjectFile
	{
		/// <summary>
		/// ファイル形式が、マッププロジェクトファイル形式か判定する
		/// </summary>
		/// <param name="filename">判定するファイル</param>
		/// <returns>判定結果。True:マッププロジェクトファイル</returns>
		public static bool IsMapProjectFile(string filename)
		{
			// ファイルを読み込んで"<MapProject"で始まる行があるか調べる
			StreamReader reader = null;
			bool IsProjectFile = false;
			try
			{
				// Any read or open error is caught, and the result stays false.
				reader = new StreamReader(filename, GIS.Localizer.CurrentEncoding);
				int lineCount = 1;
				while (reader.Peek() >= 0)
				{
					// Trimming lets an indented root element still match. The scan stops at the
					// first match.
					string text = reader.ReadLine().Trim();
					if (text.StartsWith("<MapProject"))
					{
						IsProjectFile = true;
						break;
					}
					lineCount++;
				}
				reader.Close();
			}
			catch
			{
				if (reader != null) reader.Close();
			}
			return IsProjectFile;
		}

		//---------------------------------------------------------------
		#region プロパティ/メソッド定義
		/// <summary>
		/// ファイル名
		/// </summary>
		public string FileName = "";
		//---------------------------------------------------------------
		/// <summary>
		/// 地図情報
		/// </summary>
		public class MapFileInfo
		{
			public string MapType = "";
			public string RootPath = "";
			public string MapName = "";
			public string MapPath = "";
			public bool Visible = true;
			public GeoCoord MapCoord = null;
			/// <summary>
			/// Eight values in the order ltx, lty, rtx, rty, rbx, rby, lbx, lby: x/y pairs for
			/// left-top, right-top, right-bottom and left-bottom, read and written in this order by
			/// Open and Save.
			/// </summary>
			public double[] CornerCoords = null;

			public GeoLegend Legend = null;
			/// <summary>
			/// Null unless the file had an AttrLegends element; Save writes the element only when
			/// this is non-null.
			/// </summary>
			public List<GeoLegend> AttrLegends = null;

			/// <summary>
			/// 引数無しのコンストラクタも準備しておく
			/// </summary>
			public MapFileInfo()
			{ }

			public MapFileInfo(
				 string type
				,string root
				,string name
				,string path
				,GeoCoord coord)
			{
				MapType = type;
				MapName = name;
				RootPath = root;		// フルパスにせず、マッププロジェクトファイルのディレクトリからの相対パスにする（プロジェクトファイルは移動したりしてしまいがちだから）
				MapPath = path;
				MapCoord = coord;
				Visible = true;
			}
			/// <summary>
			/// フルパス取得
			/// </summary>
			public string FullPath
			{
				// Example: RootPath "proj" and MapPath "maps\a.gi4" give "proj\maps\a.gi4".
				get { return RootPath + @"\" + MapPath; }
			}

			/// <summary>
			/// 地図ファイルを取得する
			/// </summary>
			public string [] GetFiles()
			{
				if (MapPath.IndexOf('*') >= 0)
				{	// ワイルドカードパス指定されている場合
					string folder = RootPath;
					string pattern = MapPath;
					// Text before the first '*' is added to the folder and the rest becomes the
					// search pattern. Example: "tiles\*.gi4" searches "proj\tiles\" for "*.gi4". A
					// MapPath that starts with '*' searches RootPath itself with the whole MapPath
					// as the pattern.
					int idx_aster = MapPath.IndexOf('*');
					if (idx_aster > 0)
					{
						if (!MapPath.StartsWith("\\")) folder += "\\";
						folder += MapPath.Substring(0, idx_aster);
						pattern = MapPath.Substring(idx_aster);
					}
					string[] files = Directory.GetFiles(folder, pattern);

					if (files == null || files.Length == 0)
					{	// 見つかんなかったら拡張子補完してみる（gi4ファイルを探す）
						// If nothing matched, the search is retried with ".gi4" appended, so a
						// pattern "*" becomes "*.gi4".
						files = Directory.GetFiles(folder, pattern + ".gi4");
					}
					return files;
				}
				else
				{	// ワイルドカード指定のない場合
					// Without a wildcard, the single path is returned without checking that the
					// file exists.
					return new string[] { FullPath };
				}
			}
		}
		//---------------------------------------------------------------
		/// <summary>
		/// 地図ファイルのリスト
		/// </summary>
		public List<MapFileInfo> MapFiles = new List<MapFileInfo>();
		//---------------------------------------------------------------
		/// <summary>
		/// ホームビューの設定
		/// </summary>
		public ViewArea HomeView = null;
		#endregion

		//---------------------------------------------------------------
		#region コンストラクタ
		/// <summary>
		/// コンストラクタ
		/// </summary>
		public MapProjectFile()
		{ }

		/// <summary>
		/// コンストラクタ
		/// </summary>
		public MapProjectFile(string filename)
		{
			Open(filename);
		}
		#endregion

		//---------------------------------------------------------------
		#region マッププロジェクトファイルフォーマット定義

		private const string ctExt = ".xml";
		private const string ctDefaultFileName = "MapProject.xml";
		#endregion

		//---------------------------------------------------------------
		#region ファイルオープン（マッププロジェクトファイル）

		/// <summary>
		/// ファイル読み込み
		/// </summary>
		/// <param name="filename">ファイル名</param>
		/// <returns></returns>
		public bool Open(string filename)
		{
			// ファイル存在確認
			if (!File.Exists(filename)) return false;

			// XMLファイルを読み込んでツリー構造にする
			XmlDocument doc = new XmlDocument();
			// A malformed file makes Load throw, and that exception is not caught here.
			XmlTextReader reader = new XmlTextReader(filename);
			doc.Load(reader);
			reader.Close();

			// ツリーのトップ取得
			XmlNodeList list = doc.GetElementsByTagName("MapProject");
			// On this early return, MapFiles, FileName and HomeView keep their previous values.
			if (list.Count <= 0)
			{	// ファイル内にMapProjectタグがないならファイル形式が違う
				return false;
			}

			// Only the first MapProject element is read.
			XmlNode mapProj = list[0];

			// ファイル名
			FileName = filename;

			// ドキュメントのある場所
			string curDoc = System.IO.Path.GetDirectoryName(filename);

			// 地図ファイルノード取得
			MapFiles.Clear();
			MapView mapView = MapView.ActiveMapView;
			foreach (XmlNode childNode in mapProj.ChildNodes)
			{
				if (childNode.Name == "Map")
				{
					// type and path are required, and a missing one throws when .Value is read.
					// name, coordinate and visible are optional.
					string type = childNode.Attributes["type"].Value;
					string name = "";
					try { name = childNode.Attributes["name"].Value; } catch { }
					string path = childNode.Attributes["path"].Value;

					// 地図座標情報取得
					GeoCoord coord = null;
					try { coord = GeoCoord.FromString(childNode.Attributes["coordinate"].Value); } catch { coord = null; }
					// The coordinate is read from the "coordinate" attribute first, then from the
					// "coord" plus "unit" pair. If both fail, it stays null.
					try { if (coord == null) coord = GeoCoord.FromStringOldVer(childNode.Attributes["coord"].Value, childNode.Attributes["unit"].Value); } catch { coord = null; }

					// 地図表示フラグ取得
					bool visible = true;
					// visible defaults to true when the attribute is absent or unparsable,
					// matching Save, which writes it only when it is false.
					try { visible = Convert.ToBoolean(childNode.Attributes["visible"].Value); } catch { }

					// 地図情報登録
					MapFileInfo info = new MapFileInfo(type, curDoc, name, path, coord);
					info.Visible = visible;

					// コーナー座標
					foreach (XmlNode subNode in childNode.ChildNodes)
					{
						// Child names are compared without case. A repeated CornerCoords or Legend
						// element replaces the earlier one, and a repeated AttrLegends element
						// starts a new list.
						if (subNode.Name.ToLower() == "CornerCoords".ToLower())
						{
							double[] arr = new double[8];
							// All eight corner attributes are required. Values are parsed with the
							// current culture, the same culture Save uses when formatting them.
							arr[0] = Convert.ToDouble(subNode.Attributes["ltx"].Value);
							arr[1] = Convert.ToDouble(subNode.Attributes["lty"].Value);
							arr[2] = Convert.ToDouble(subNode.Attributes["rtx"].Value);
							arr[3] = Convert.ToDouble(subNode.Attributes["rty"].Value);
							arr[4] = Convert.ToDouble(subNode.Attributes["rbx"].Value);
							arr[5] = Convert.ToDouble(subNode.Attributes["rby"].Value);
							arr[6] = Convert.ToDouble(subNode.Attributes["lbx"].Value);
							arr[7] = Convert.ToDouble(subNode.Attributes["lby"].Value);

							info.CornerCoords = arr;
						}

						if (subNode.Name.ToLower() == "Legend".ToLower())
						{
							GeoLegend legend = new GeoLegend();
							legend.Load(subNode);
							info.Legend = legend;
						}

						if (subNode.Name.ToLower() == "AttrLegends".ToLower())
						{
							info.AttrLegends = new List<GeoLegend>();
							foreach (XmlNode legNode in subNode.ChildNodes)
							{
								if (legNode.Name.ToLower() == "Legend".ToLower())
								{
									GeoLegend legend = new GeoLegend();
									legend.Load(legNode);
									info.AttrLegends.Add(legend);
								}
							}
						}
					}

					// リスト登録
					MapFiles.Add(info);
				}
				else if (childNode.Name == "HomeView")
				{
					// Each HomeView element replaces the previous one, so the last one wins.
					HomeView = new ViewArea();

					// 時間は今日にしておく
					HomeView.Time = DateTime.Today;

					// センター座標
					if (childNode.Attributes["x"].Value != "" && childNode.Attributes["y"].Value != "")
					{
						HomeView.X = Convert.ToDouble(childNode.Attributes["x"].Value);
						HomeView.Y = Convert.ToDouble(childNode.Attributes["y"].Value);

						// A coordinate attribute means x and y are in that coordinate, and they
						// are converted here into the system coordinate. Save never writes this
						// attribute, so a saved home view is read back as already in system
						// coordinates.
						if (childNode.Attributes["coordinate"] != null)
						{
							GeoCoord coord = GeoCoord.FromString(childNode.Attributes["coordinate"].Value);

							// 表示中のメイン地図のシステム座標に変換
							GeoTransrator tr = new GeoTransrator(coord, GIS.SystemCoord);
							tr.AxisSwap = coord.IsAxisSwap;
							tr.Convert(ref HomeView.X, ref HomeView.Y);
						}
					}

					// 縮尺
					if (childNode.Attributes["scale"].Value != "")
					{
						// An empty scale leaves ViewArea's default.
						HomeView.Scale = Convert.ToDouble(childNode.Attributes["scale"].Value);
					}
				}
			}
			return true;
		}
		#endregion

		//---------------------------------------------------------------
		#region ファイル保存（マッププロジェクトファイル）

		/// <summary>
		/// ファイル保存
		/// </summary>
		/// <returns></returns>
		public bool Save()
		{
			try
			{
				// XMLファイルをツリー構造的に保存する
				XmlTextWriter writer = new XmlTextWriter(FileName, GIS.Localizer.CurrentEncoding);
				writer.Indentation = 4;
				writer.Formatting = Formatting.Indented;

				// ドキュメント開始
				writer.WriteStartDocument();

				// プロジェクト
				writer.WriteStartElement("MapProject");

				// ホームビュー保存
				if (HomeView != null)
				{
					writer.WriteStartElement("HomeView");
					// Written in system coordinates without a coordinate attribute, which Open
					// reads back unchanged.
					writer.WriteAttributeString("x", HomeView.X.ToString());
					writer.WriteAttributeString("y", HomeView.Y.ToString());
					writer.WriteAttributeString("scale", HomeView.Scale.ToString());
					writer.WriteEndElement();
				}

				// 登録されている地図ファイルは全て書きだす
				foreach (MapFileInfo info in MapFiles)
				{
					// Per map, type, name, path, visibility, coordinate, corners and legends are
					// written.
					writer.WriteStartElement("Map");
					writer.WriteAttributeString("type", info.MapType);
					writer.WriteAttributeString("name", info.MapName);
					writer.WriteAttributeString("path", info.MapPath);
					// Only false is written, since Open treats a missing attribute as true.
					if (!info.Visible) writer.WriteAttributeString("visible", info.Visible.ToString());
					if (info.MapCoord != null) writer.WriteAttributeString("coordinate", info.MapCoord.ToFileSaveString());
					if (info.CornerCoords != null)
					{
						writer.WriteStartElement("CornerCoords");
						string[] names = { "ltx", "lty", "rtx", "rty", "rbx", "rby", "lbx", "lby" };
						// Requires CornerCoords to hold at least eight values, written under the
						// same names Open reads.
						for (int i = 0; i < names.Length; i++) writer.WriteAttributeString(names[i], info.CornerCoords[i].ToString());
						writer.WriteEndElement();
					}
					if (info.Legend != null) info.Legend.Save(writer);
					if (info.AttrLegends != null)
					{
						writer.WriteStartElement("AttrLegends");
						foreach (GeoLegend legend in info.AttrLegends) legend.Save(writer);
						writer.WriteEndElement();
					}

					writer.WriteEndElement();
				}

				// プロジェクト
				writer.WriteEndElement();

				// ドキュメント終了
				writer.WriteEndDocument();

				// 保存
				writer.Flush();
				writer.Close();
				return true;
			}
			catch(Exception eee)
			{
				// Errors are shown to the user and reported through the false result rather than
				// thrown.
				MessageBox.Show(eee.Message);
				return false;
			}
		}

		#endregion
	}
}
