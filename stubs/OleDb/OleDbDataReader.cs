// Stands in for System.Data.OleDb.OleDbDataReader (System.Data.dll): a forward-only reader over the
// rows an OleDbCommand of the OleDb stand-in selected. A NULL value is DBNull.Value.
using System.Collections.Generic;

namespace System.Data.OleDb
{
	public sealed class OleDbDataReader : IDisposable
	{
		private readonly List<object[]> m_rows;
		private int m_index = -1;
		private bool m_closed = false;

		internal OleDbDataReader(List<object[]> rows)
		{
			m_rows = rows;
		}

		public bool HasRows
		{
			get { return m_rows.Count > 0; }
		}

		public bool Read()
		{
			if (m_closed)
				throw new InvalidOperationException("Invalid attempt to call Read when reader is closed.");
			if (m_index < m_rows.Count)
				m_index++;
			return m_index < m_rows.Count;
		}

		public object GetValue(int ordinal)
		{
			if (m_closed || m_index < 0 || m_index >= m_rows.Count)
				throw new InvalidOperationException("No data exists for the row/column.");
			return m_rows[m_index][ordinal];
		}

		public void Close()
		{
			m_closed = true;
		}

		public void Dispose()
		{
			Close();
		}
	}
}
