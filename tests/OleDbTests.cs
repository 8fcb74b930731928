/*
 * Tests reading databases and workbooks through DbInfo. From the shipped database come the mesh
 * lookups and the height colour ramp; from workbooks written with NPOI come the sheet, field and
 * value lists; from small database files written as text come the column settings and distinct
 * values. Every test instance gets its own temporary folder, made by the constructor and removed
 * with its contents by Dispose. Tests that open a DbInfo close its connection before they end.
 */
using System;
using System.Collections;
using System.Drawing;
using System.IO;
using System.Linq;
using System.Reflection;
using AlnoRex;
using AlnoRex.Coordinate;
using AlnoRex.Database;
using AlnoRex.DataConvert.FGD;
using AlnoRex.DataConvert.Grid;
using NPOI.SS.UserModel;
using Xunit;

namespace AlnoRex.Tests
{
	// DbInfo and its callers over the OleDb stand-in (stubs/OleDb): the shipped LanvinexDB.mdb and
	// workbooks written here. The OleDb types are not named: the test project also sees the framework's.
	public class OleDbTests : IDisposable
	{
		/// <summary>
		/// A new GUID per instance keeps tests that run at the same time out of each other's files.
		/// </summary>
		private readonly string m_dir = Path.Combine(Path.GetTempPath(), "OleDbTests_" + Guid.NewGuid().ToString("N"));

		public OleDbTests()
		{
			Directory.CreateDirectory(m_dir);
		}

		public void Dispose()
		{
			Directory.Delete(m_dir, true);
		}

		// JpGrid and FGJPSDem10Reader open GIS.ModulePath + "\\LanvinexDB.mdb"
		private static void InitGis()
		{
			// The check and the creation happen under one lock, so two tests cannot both find no
			// main form and each build one.
			lock (typeof(GIS))
			{
				if (AlnoRex.StdCtrls.GrmMainForm.MainForm == null)
					new AlnoRex.StdCtrls.GrmMainForm();
			}
		}

		// degrees (JGD2000) to the system coordinates JpGrid keeps its meshes in
		private static double[] ToSystem(params double[] lonLat)
		{
			// Converts in place: the count passed is the number of lon, lat pairs, and the same
			// array, now in system coordinates, is returned. ToSystem(139.8125, 35.708333) yields
			// one x, y point.
			new GeoTransrator(AlnoRex.Coordinate.GeoCoords.WorldJGD2000, GIS.SystemCoord).Convert(lonLat.Length / 2, lonLat);
			return lonLat;
		}

		// A survey workbook as plug-in 003 reads it: sheets 入力 (item, property, value) and 測量結果
		private string WriteSurveyBook(string ext)
		{
			IWorkbook book = ext == ".xls" ? (IWorkbook)new NPOI.HSSF.UserModel.HSSFWorkbook() : new NPOI.XSSF.UserModel.XSSFWorkbook();
			ISheet input = book.CreateSheet("入力");
			string[][] rows = {
				new[] { "項目", "属性", "値" },
				new[] { "位置決め", "緯度", "35.68" },
				new[] { "位置決め", "経度", "139.76" },
			};
			for (int r = 0; r < rows.Length; r++)
			{
				IRow row = input.CreateRow(r);
				for (int c = 0; c < 3; c++)
					row.CreateCell(c).SetCellValue(rows[r][c]);
			}
			ISheet results = book.CreateSheet("測量結果");
			IRow head = results.CreateRow(0);
			string[] names = { "No", "Direction", "Slope", "Distance" };
			for (int c = 0; c < names.Length; c++)
				head.CreateCell(c).SetCellValue(names[c]);
			// Rows P1 to P3 hold Direction 90.5·r, Slope −r and Distance 10 + r, so P2 has a
			// distance of 12 stored as a numeric cell.
			for (int r = 1; r <= 3; r++)
			{
				IRow row = results.CreateRow(r);
				row.CreateCell(0).SetCellValue("P" + r);
				row.CreateCell(1).SetCellValue(90.5 * r);
				row.CreateCell(2).SetCellValue(-r);
				row.CreateCell(3).SetCellValue(10 + r);
			}
			string path = Path.Combine(m_dir, "survey" + ext);
			using (FileStream fs = File.Create(path))
				book.Write(fs);
			return path;
		}

		[Fact]
		public void JpGrid_FindsSecondMeshOfPointInShippedDatabase()
		{
			InitGis();
			// centre of mesh 533946 (35°40'-35°45' N, 139°45'-139°52'30" E)
			double[] p = ToSystem(139.8125, 35.708333);
			// First mesh 5339 and second mesh 46 make 533946; asking for level 1 at the same point
			// gives only the first mesh.
			Assert.Equal(533946, JpGrid.SearchMesh(2, p[0], p[1]));
			Assert.Equal(5339, JpGrid.SearchMesh(1, p[0], p[1]));
			Assert.Equal("533946", JpGrid.GetMeshName(533946));
			// These are the lower-left and upper-right corners. A second mesh spans 7'30" of
			// longitude (0.125 degrees) and 5' of latitude, so the centre used above lies half of
			// each from the lower-left corner. Bounds are compared to three decimals.
			double[] expected = ToSystem(139.75, 35.0 + 40.0 / 60, 139.875, 35.75);
			double[] bounds = JpGrid.GetMeshBounds(533946);
			for (int i = 0; i < 4; i++)
				Assert.Equal(expected[i], bounds[i], 3);
		}

		[Fact]
		public void JpGrid_SearchesSecondMeshesOverViewArea()
		{
			InitGis();
			// from the centre of 533946 to the centre of 533957: the four meshes it overlaps
			double[] view = ToSystem(139.8125, 35.708333, 139.9375, 35.791667);
			ArrayList list = new ArrayList();
			JpGrid.SearchMesh(2, view, list);
			// Second meshes 46 and 57 differ by one row and one column, so the rectangle between
			// their centres covers 46, 47, 56 and 57. The list is sorted because its order is not
			// part of the result.
			Assert.Equal(new[] { 533946, 533947, 533956, 533957 }, list.Cast<int>().OrderBy(id => id).ToArray());
		}

		[Fact]
		public void HeightColour_InterpolatesShippedRamp()
		{
			// Worked numbers for 100 m: red 40 + 80 × 99/199 = 79.8, green 140 + 40 × 99/199 =
			// 159.9 and blue 60 + 10 × 99/199 = 64.97 come out as 79, 159 and 64. The channels are
			// truncated, not rounded.
			InitGis();
			// ramp entries 1 m (40,140,60) and 200 m (120,180,70): 100 m lies 99/199 of the way
			Assert.Equal(Color.FromArgb(255, 79, 159, 64), FGJPSDem10Reader.CnvHeightToColor(100));
			// the first two entries give solid colours
			Assert.Equal(Color.FromArgb(255, 64, 160, 255), FGJPSDem10Reader.CnvHeightToColor(-500));
		}

		[Theory]
		[InlineData(".xls")]
		[InlineData(".xlsx")]
		public void DbInfo_ReadsSurveyWorkbookSheets(string ext)
		{
			DbInfo db = new DbInfo(WriteSurveyBook(ext));
			Assert.Equal(new[] { "入力$", "測量結果$" }, db.TableNames());
			Assert.Equal(new[] { "No", "Direction", "Slope", "Distance" }, db.FieldNames("測量結果$"));
			// the header row names the columns; the rows below are the data
			Hashtable input = db.LoadMasterTable("[入力$]", "属性", "値");
			// The header row is not a record, so the two data rows give two entries keyed by 属性.
			Assert.Equal(2, input.Count);
			Assert.Equal("35.68", input["緯度"]);
			Assert.Equal("139.76", input["経度"]);
			Hashtable distances = db.LoadMasterTable("[測量結果$]", "No", "Distance");
			// The numeric cell 12 comes back as the string "12", not as 12.0.
			Assert.Equal("12", distances["P2"]);
			db.DbCon.Close();
		}

		[Fact]
		public void DbInfo_TellsTextColumnsOfWorkbook()
		{
			DbInfo db = new DbInfo(WriteSurveyBook(".xlsx"));
			Assert.Equal(new[] { true, false, false, false }, db.IsFieldTypeText("測量結果$"));
			db.DbCon.Close();

			// a column of date cells is a date column, not text
			IWorkbook book = new NPOI.XSSF.UserModel.XSSFWorkbook();
			ISheet visits = book.CreateSheet("Visits");
			visits.CreateRow(0).CreateCell(0).SetCellValue("Day");
			visits.GetRow(0).CreateCell(1).SetCellValue("Note");
			ICellStyle date = book.CreateCellStyle();
			date.DataFormat = book.CreateDataFormat().GetFormat("yyyy-mm-dd");
			ICell day = visits.CreateRow(1).CreateCell(0);
			day.SetCellValue(new DateTime(2024, 5, 1));
			day.CellStyle = date;
			visits.GetRow(1).CreateCell(1).SetCellValue("rain");
			string path = Path.Combine(m_dir, "visits.xlsx");
			using (FileStream fs = File.Create(path))
				book.Write(fs);
			db = new DbInfo(path);
			Assert.Equal(new[] { false, true }, db.IsFieldTypeText("Visits$"));
			db.DbCon.Close();
		}

		[Fact]
		public void DbInfo_LoadsColumnInfosOfOneGridInColumnOrder()
		{
			string mdb = Path.Combine(m_dir, "attr.mdb");
			// Written as text: a bracketed table name, a tab-separated header, then one record per
			// line. Grid g1 has two rows, written with ColumnOrder 2 before 1; the g2 row belongs
			// to another grid.
			File.WriteAllText(mdb,
				"[Zフィールド情報]\n" +
				"GridName\tTableName\tFieldName\tDispText\tVisible\tWidth\tType\tComment\tColumnOrder\tSumState\n" +
				"g1\t水田\t面積\tArea\t1\t50\tDouble\t\t2\t1\n" +
				"g2\t水田\t地番\tLot\t1\t40\tText\t\t1\t0\n" +
				"g1\t水田\t地番\tLot\t0\t40\tText\tlot no\t1\t0\n");
			DbInfo db = new DbInfo(mdb);
			DbColumnInfo[] infos = db.LoadDbColumnInfos("g1").ToArray();
			// Only g1's rows come back, named table.field and sorted by ColumnOrder, not by the
			// order they were written.
			Assert.Equal(new[] { "水田.地番", "水田.面積" }, infos.Select(i => i.FullName).ToArray());
			Assert.False(infos[0].Visible);
			Assert.True(infos[1].Visible);
			Assert.Equal("lot no", infos[0].Comment);
			// A grid with no rows gives null, not an empty list.
			Assert.Null(db.LoadDbColumnInfos("g9"));
			db.DbCon.Close();
		}

		[Fact]
		public void DbInfo_ListsDistinctFieldValues()
		{
			string mdb = Path.Combine(m_dir, "vals.mdb");
			File.WriteAllText(mdb, "[T]\nKind\tN\nrice\t1\nwheat\t2\nrice\t3\n\t4\n");
			DbInfo db = new DbInfo(mdb);
			// The result keeps first-seen order: rice, wheat, the repeated rice dropped, then the
			// empty Kind of the last row as an empty string.
			Assert.Equal(new[] { "rice", "wheat", "" }, db.GetFieldValueList("T", "Kind").Cast<string>().ToArray());
			db.DbCon.Close();
		}

		[Fact]
		public void DbInfo_RefusesFileOfUnknownKind()
		{
			string txt = Path.Combine(m_dir, "notes.txt");
			File.WriteAllText(txt, "x");
			DbInfo db = new DbInfo(txt);
			// A file that is neither a workbook nor a database leaves DbCon null instead of
			// throwing.
			Assert.Null(db.DbCon);
		}

		[Fact]
		public void AttrSearchForm_GetFieldsListsColumnsOfTable()
		{
			DbInfo db = new DbInfo(WriteSurveyBook(".xlsx"));
			db.DbCon.Open();
			using (AttrSearchFormBase form = new AttrSearchFormBase())
			{
				// GetFields is private, so it is called by reflection with the open connection and
				// a sheet name. It returns the header cells in column order.
				MethodInfo getFields = typeof(AttrSearchFormBase).GetMethod("GetFields", BindingFlags.Instance | BindingFlags.NonPublic);
				ArrayList fields = (ArrayList)getFields.Invoke(form, new object[] { db.DbCon, "入力$" });
				Assert.Equal(new[] { "項目", "属性", "値" }, fields.Cast<string>().ToArray());
			}
			db.DbCon.Close();
		}
	}
}
