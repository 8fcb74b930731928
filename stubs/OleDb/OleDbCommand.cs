// Stands in for System.Data.OleDb.OleDbCommand (System.Data.dll) over the Jet/ACE stand-in
// (OleDbConnection beside it). ExecuteReader evaluates the statements the program builds:
//   SELECT [DISTINCT] * | col[,col...] FROM table | [table] | [Sheet$]
//          [WHERE col = ? | 'text' | number] [ORDER BY col [ASC|DESC]] [;]
// Names may stand in [brackets] and are matched without regard to case, as is text in WHERE,
// DISTINCT and ORDER BY (Jet compares text that way). NULL matches no WHERE and sorts first.
// Any other statement (INSERT, DELETE, ...) is not handled and throws NotSupportedException.
using System.Collections.Generic;
using System.Globalization;
using System.Linq;
using System.Text.RegularExpressions;

namespace System.Data.OleDb
{
	public sealed class OleDbCommand : IDisposable
	{
		private const string ctName = @"\[[^\]]+\]|[^\s,=;\[\]]+";
		private static readonly Regex s_select = new Regex(
			@"^\s*SELECT\s+(?<dist>DISTINCT\s+)?(?<cols>\*|(?:" + ctName + @")(?:\s*,\s*(?:" + ctName + @"))*)" +
			@"\s+FROM\s+(?<tab>" + ctName + @")" +
			@"(?:\s+WHERE\s+(?<wcol>" + ctName + @")\s*=\s*(?<wval>\?|'(?:[^']|'')*'|[-+]?[0-9.]+))?" +
			@"(?:\s+ORDER\s+BY\s+(?<ocol>" + ctName + @")(?:\s+(?<odir>ASC|DESC))?)?\s*;?\s*$",
			RegexOptions.IgnoreCase | RegexOptions.Singleline);

		private OleDbConnection m_con;
		private readonly OleDbParameterCollection m_params = new OleDbParameterCollection();

		public OleDbCommand(string cmdText, OleDbConnection connection)
		{
			CommandText = cmdText;
			m_con = connection;
		}

		public string CommandText { get; set; }

		public OleDbParameterCollection Parameters
		{
			get { return m_params; }
		}

		/// <summary>
		/// Unlike System.Data.OleDb, which throws InvalidOperationException when the connection is
		/// not open, this stub never checks the connection's state before reading.
		/// </summary>
		public OleDbDataReader ExecuteReader()
		{
			Match m = s_select.Match(CommandText ?? "");
			if (!m.Success)
				throw new NotSupportedException("Statement not handled by the OleDb stand-in: " + CommandText);
			OleDbConnection.Table tab = m_con.GetTable(Unbracket(m.Groups["tab"].Value));

			int[] cols;
			if (m.Groups["cols"].Value == "*")
				cols = Enumerable.Range(0, tab.Columns.Length).ToArray();
			else
				cols = m.Groups["cols"].Value.Split(',').Select(c => tab.IndexOf(Unbracket(c))).ToArray();

			IEnumerable<object[]> rows = tab.Rows;
			if (m.Groups["wcol"].Success)
			{
				int wcol = tab.IndexOf(Unbracket(m.Groups["wcol"].Value));
				object wval = Literal(m.Groups["wval"].Value);
				rows = rows.Where(r => !(r[wcol] is DBNull) && !(wval is DBNull) && Compare(r[wcol], wval) == 0);
			}
			if (m.Groups["ocol"].Success)
			{
				int ocol = tab.IndexOf(Unbracket(m.Groups["ocol"].Value));
				Comparer<object> cmp = Comparer<object>.Create(Compare);
				rows = m.Groups["odir"].Value.ToUpperInvariant() == "DESC" ?
					rows.OrderByDescending(r => r[ocol], cmp) : rows.OrderBy(r => r[ocol], cmp);
			}

			List<object[]> result = new List<object[]>();
			HashSet<string> seen = new HashSet<string>();
			foreach (object[] r in rows)
			{
				object[] row = cols.Select(c => r[c]).ToArray();
				if (m.Groups["dist"].Success && !seen.Add(string.Join("\u0001",
						row.Select(v => v is DBNull ? "\u0000" : Convert.ToString(v, CultureInfo.InvariantCulture).ToUpperInvariant()))))
					continue;
				result.Add(row);
			}
			return new OleDbDataReader(result);
		}

		/// <summary>
		/// Throws for every statement, SELECT included. System.Data.OleDb instead runs the command
		/// through the provider and returns the count of rows affected.
		/// </summary>
		public int ExecuteNonQuery()
		{
			throw new NotSupportedException("Statement not handled by the OleDb stand-in: " + CommandText);
		}

		public void Dispose()
		{
			m_con = null;
		}

		private static string Unbracket(string name)
		{
			name = name.Trim();
			return name.StartsWith("[") && name.EndsWith("]") ? name.Substring(1, name.Length - 2) : name;
		}

		private object Literal(string text)
		{
			if (text == "?")
			{
				if (m_params.m_values.Count == 0)
					throw new InvalidOperationException("No value given for one or more required parameters.");
				return m_params.m_values[0];
			}
			if (text.StartsWith("'"))
				return text.Substring(1, text.Length - 2).Replace("''", "'");
			return double.Parse(text, CultureInfo.InvariantCulture);
		}

		private static int Compare(object a, object b)
		{
			if (a is DBNull || b is DBNull)
				return (a is DBNull ? 0 : 1) - (b is DBNull ? 0 : 1);
			double x, y;
			if (!(a is string && b is string) && Number(a, out x) && Number(b, out y))
				return x.CompareTo(y);
			return string.Compare(Convert.ToString(a), Convert.ToString(b), StringComparison.CurrentCultureIgnoreCase);
		}

		private static bool Number(object v, out double d)
		{
			if (v is string)
				return double.TryParse((string)v, NumberStyles.Float, CultureInfo.InvariantCulture, out d);
			if (v is DateTime)
			{
				d = ((DateTime)v).ToOADate();
				return true;
			}
			d = Convert.ToDouble(v, CultureInfo.InvariantCulture);
			return true;
		}
	}
}
