// Stands in for System.Data.OleDb.OleDbParameterCollection (System.Data.dll): positional parameters,
// bound to the '?' marks of a statement in the order they were added (as OLE DB does; names are ignored).
using System.Collections.Generic;

namespace System.Data.OleDb
{
	public sealed class OleDbParameterCollection
	{
		internal readonly List<object> m_values = new List<object>();

		public void AddWithValue(string parameterName, object value)
		{
			m_values.Add(value ?? DBNull.Value);
		}

		public void Clear()
		{
			m_values.Clear();
		}
	}
}
