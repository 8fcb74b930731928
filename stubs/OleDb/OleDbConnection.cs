// Stands in for System.Data.OleDb.OleDbConnection (System.Data.dll) with the Jet/ACE engine behind it,
// which Mono lacks. Open reads the whole data source named by the connection string the program builds
// ("Provider=Microsoft.Jet.OLEDB.4.0|Microsoft.ACE.OLEDB.12.0; Data source=FILE[; Extended Properties=..]"):
// - Extended Properties "Excel 8.0" / "Excel 12.0" (.xls / .xlsx, read with NPOI): each sheet is a table
//   named "Sheet$"; its first used row holds the column names (Jet's HDR=Yes; an empty one is F1, F2, ..),
//   the rows below up to the last used one are the rows. A cell gives a double (DateTime where the cell
//   is date-formatted), string or bool, an empty cell DBNull.
// - no Extended Properties (.mdb / .accdb): no served package reads or writes Access files, so the file
//   under that name is a plain table file of this stand-in's own, UTF-8 text:
//     # a comment line (lines starting with '#' and blank lines are skipped)
//     [TableName]
//     Col1<TAB>Col2<TAB>...          <- the line after [TableName] names the columns
//     v1<TAB>v2<TAB>...              <- each further line is a row, one value per column
//   An empty value is NULL. A column whose values all read as integers (invariant culture) gives Int32,
//   else one whose values all read as numbers gives Double, else String. Values hold no tab or line break.
//   The database password of the connection string is not checked (the file holds none).
// Any other provider or Extended Properties (e.g. dBase IV) makes Open throw.
using System.Collections.Generic;
using System.Globalization;
using System.IO;
using System.Linq;
using System.Text;
using NPOI.SS.UserModel;

namespace System.Data.OleDb
{
	public sealed class OleDbConnection : IDisposable
	{
		// 開いている間のテーブル（閉じているときは null）
		private List<Table> m_tables = null;

		public string ConnectionString { get; set; } = "";

		public ConnectionState State
		{
			get { return m_tables == null ? ConnectionState.Closed : ConnectionState.Open; }
		}

		public void Open()
		{
			if (m_tables != null)
				throw new InvalidOperationException("The connection was not closed. The connection's current state is open.");
			string provider = "", source = "", ext = "";
			foreach (string part in ConnectionString.Split(';'))
			{
				int eq = part.IndexOf('=');
				if (eq < 0)
					continue;
				string key = part.Substring(0, eq).Trim().ToLowerInvariant();
				string val = part.Substring(eq + 1).Trim();
				if (key == "provider") provider = val;
				else if (key == "data source") source = val;
				else if (key == "extended properties") ext = val;
			}
			if (!provider.Equals("Microsoft.Jet.OLEDB.4.0", StringComparison.OrdinalIgnoreCase) &&
				!provider.Equals("Microsoft.ACE.OLEDB.12.0", StringComparison.OrdinalIgnoreCase))
				throw new InvalidOperationException(String.Format("The '{0}' provider is not registered on the local machine.", provider));
			if (ext.StartsWith("Excel", StringComparison.OrdinalIgnoreCase))
				m_tables = ReadWorkbook(source);
			else if (ext == "")
				m_tables = ReadTableFile(source);
			else
				throw new NotSupportedException("Could not find installable ISAM: " + ext);
		}

		public void Close()
		{
			m_tables = null;
		}

		public void Dispose()
		{
			Close();
		}

		public DataTable GetOleDbSchemaTable(Guid schema, object[] restrictions)
		{
			bool columns = schema == OleDbSchemaGuid.Columns;
			if (!columns && schema != OleDbSchemaGuid.Tables)
				throw new NotSupportedException("Schema row set not handled by the OleDb stand-in: " + schema);
			List<Table> tables = OpenTables();
			// The OLE DB row set columns up to those the program reads (TABLE_NAME 2, COLUMN_NAME 3, DATA_TYPE 11)
			string[] names = columns ?
				new string[] { "TABLE_CATALOG", "TABLE_SCHEMA", "TABLE_NAME", "COLUMN_NAME", "COLUMN_GUID", "COLUMN_PROPID",
					"ORDINAL_POSITION", "COLUMN_HASDEFAULT", "COLUMN_DEFAULT", "COLUMN_FLAGS", "IS_NULLABLE", "DATA_TYPE" } :
				new string[] { "TABLE_CATALOG", "TABLE_SCHEMA", "TABLE_NAME", "TABLE_TYPE" };
			DataTable dt = new DataTable(columns ? "Columns" : "Tables");
			foreach (string name in names)
				dt.Columns.Add(name, name == "DATA_TYPE" || name == "ORDINAL_POSITION" ? typeof(int) : typeof(string));
			// restrictions: catalog, schema, table name, table type (Tables) or column name (Columns)
			string tableName = Restriction(restrictions, 2), last = Restriction(restrictions, 3);
			foreach (Table t in tables)
			{
				if (tableName != null && !tableName.Equals(t.Name, StringComparison.OrdinalIgnoreCase))
					continue;
				if (!columns)
				{
					if (last == null || last == "TABLE")
						dt.Rows.Add(null, null, t.Name, "TABLE");
					continue;
				}
				for (int c = 0; c < t.Columns.Length; c++)
				{
					if (last == null || last.Equals(t.Columns[c], StringComparison.OrdinalIgnoreCase))
						dt.Rows.Add(null, null, t.Name, t.Columns[c], null, null, c + 1, "False", null, null, "True", t.DataType(c));
				}
			}
			return dt;
		}

		private static string Restriction(object[] restrictions, int index)
		{
			return restrictions != null && index < restrictions.Length && restrictions[index] != null ?
				restrictions[index].ToString() : null;
		}

		private List<Table> OpenTables()
		{
			if (m_tables == null)
				throw new InvalidOperationException("The operation requires an open and available Connection. The connection's current state is closed.");
			return m_tables;
		}

		internal Table GetTable(string name)
		{
			Table t = OpenTables().FirstOrDefault(x => x.Name.Equals(name, StringComparison.OrdinalIgnoreCase));
			if (t == null)
				throw new InvalidOperationException(String.Format("The database engine cannot find the input table or query '{0}'.", name));
			return t;
		}

		private static List<Table> ReadWorkbook(string path)
		{
			List<Table> tables = new List<Table>();
			using (FileStream fs = new FileStream(path, FileMode.Open, FileAccess.Read, FileShare.ReadWrite))
			{
				IWorkbook book = WorkbookFactory.Create(fs);
				for (int s = 0; s < book.NumberOfSheets; s++)
				{
					ISheet sheet = book.GetSheetAt(s);
					Table t = new Table(sheet.SheetName + "$");
					// 使用範囲（値のある最初の行が列名、最後の行まで）
					int top = -1, bottom = -1, first = int.MaxValue, end = 0;
					for (int r = sheet.FirstRowNum; r <= sheet.LastRowNum; r++)
					{
						IRow row = sheet.GetRow(r);
						if (row == null || row.LastCellNum <= 0)
							continue;
						if (top < 0)
							top = r;
						bottom = r;
						first = Math.Min(first, row.FirstCellNum);
						end = Math.Max(end, row.LastCellNum);
					}
					t.Columns = new string[] { "F1" };
					for (int r = top; top >= 0 && r <= bottom; r++)
					{
						IRow row = sheet.GetRow(r);
						object[] vals = new object[end - first];
						for (int c = first; c < end; c++)
							vals[c - first] = CellValue(row == null ? null : row.GetCell(c));
						if (r > top)
						{
							t.Rows.Add(vals);
							continue;
						}
						t.Columns = new string[vals.Length];
						for (int c = 0; c < vals.Length; c++)
						{
							string name = vals[c] is DBNull ? "" : Convert.ToString(vals[c]);
							t.Columns[c] = name == "" || t.Columns.Contains(name) ? "F" + (c + 1) : name;
						}
					}
					tables.Add(t);
				}
			}
			return tables;
		}

		private static object CellValue(ICell cell)
		{
			if (cell == null)
				return DBNull.Value;
			CellType type = cell.CellType == CellType.Formula ? cell.CachedFormulaResultType : cell.CellType;
			if (type == CellType.Numeric)
				return DateUtil.IsCellDateFormatted(cell) ? (object)cell.DateCellValue : cell.NumericCellValue;
			if (type == CellType.Boolean)
				return cell.BooleanCellValue;
			if (type == CellType.String && cell.StringCellValue != "")
				return cell.StringCellValue;
			return DBNull.Value;
		}

		private static List<Table> ReadTableFile(string path)
		{
			List<Table> tables = new List<Table>();
			Table t = null;
			foreach (string line in File.ReadAllLines(path, Encoding.UTF8))
			{
				if (line.Trim() == "" || line.StartsWith("#"))
					continue;
				if (line.StartsWith("[") && line.TrimEnd().EndsWith("]"))
				{
					t = new Table(line.Trim().Substring(1, line.Trim().Length - 2));
					tables.Add(t);
					continue;
				}
				if (t == null)
					throw new InvalidDataException("Unrecognized database format '" + path + "'.");
				string[] cells = line.Split('\t');
				if (t.Columns == null)
				{
					t.Columns = cells;
					continue;
				}
				if (cells.Length != t.Columns.Length)
					throw new InvalidDataException(String.Format("{0}: a row of table {1} has {2} values for {3} columns.",
						path, t.Name, cells.Length, t.Columns.Length));
				t.Rows.Add(cells.Select(v => v == "" ? (object)DBNull.Value : v).ToArray());
			}
			// 列ごとに型を決める（整数 → Int32、数値 → Double、その他 → String）
			foreach (Table tab in tables)
			{
				if (tab.Columns == null)
					tab.Columns = new string[0];
				for (int c = 0; c < tab.Columns.Length; c++)
				{
					IEnumerable<string> vals = tab.Rows.Where(r => !(r[c] is DBNull)).Select(r => (string)r[c]);
					if (vals.All(v => int.TryParse(v, NumberStyles.Integer, CultureInfo.InvariantCulture, out _)))
						tab.Rows.ForEach(r => { if (!(r[c] is DBNull)) r[c] = int.Parse((string)r[c], CultureInfo.InvariantCulture); });
					else if (vals.All(v => double.TryParse(v, NumberStyles.Float, CultureInfo.InvariantCulture, out _)))
						tab.Rows.ForEach(r => { if (!(r[c] is DBNull)) r[c] = double.Parse((string)r[c], CultureInfo.InvariantCulture); });
				}
			}
			return tables;
		}

		// 1テーブル（列名と行）
		internal sealed class Table
		{
			public readonly string Name;
			public string[] Columns = null;
			public readonly List<object[]> Rows = new List<object[]>();

			public Table(string name)
			{
				Name = name;
			}

			public int IndexOf(string column)
			{
				for (int c = 0; c < Columns.Length; c++)
				{
					if (Columns[c].Equals(column, StringComparison.OrdinalIgnoreCase))
						return c;
				}
				throw new InvalidOperationException("No value given for one or more required parameters.");
			}

			// OLE DB DATA_TYPE of a column: DBTYPE_I4 3, DBTYPE_R8 5, DBTYPE_DATE 7, DBTYPE_BOOL 11,
			// DBTYPE_WSTR 130 (text, mixed or all NULL)
			public int DataType(int column)
			{
				Type[] types = Rows.Where(r => !(r[column] is DBNull)).Select(r => r[column].GetType()).Distinct().ToArray();
				if (types.Length != 1)
					return 130;
				return types[0] == typeof(int) ? 3 : types[0] == typeof(double) ? 5 :
					types[0] == typeof(DateTime) ? 7 : types[0] == typeof(bool) ? 11 : 130;
			}
		}
	}
}
