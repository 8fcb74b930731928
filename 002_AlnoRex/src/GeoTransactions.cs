/*
 * Keeps undo/redo history as a list of groups, where each group is a List<GeoTransaction>.
 * m_currIndex points at the current group, and -1 means no group. AddTransaction appends to the
 * current group and creates the first group when there is none. NewTransaction discards any redo
 * groups and opens a new empty group only when the current one holds edits. Undo returns the
 * current group and steps back. Redo steps forward and returns that group.
 */
using System;
using System.Collections.Generic;
using System.Collections;

namespace AlnoRex
{
	/// <summary>
	/// シェープＧＩＳのトランザクション履歴
	/// </summary>
	public class GeoTransactions
	{
		private ArrayList m_transactions = new ArrayList();
		private int m_currIndex = -1;

		public GeoTransactions() { }

		public void Clear()
		{
			m_transactions.Clear();
			m_currIndex = -1;
		}

		public bool CanUndo
		{
			get
			{
				return m_currIndex >= 0;
			}
		}

		public bool CanRedo
		{
			get
			{
				// False when no group lies after the current one.
				return m_currIndex + 1 < m_transactions.Count;
			}
		}

		public List<GeoTransaction> GetNextUndoTransactions()
		{
			if (m_transactions.Count == 0 || m_currIndex < 0) return null;			// 編集操作がない
			List<GeoTransaction> trans = (List<GeoTransaction>)m_transactions[m_currIndex];

			// 最後のグループ
			if(trans.Count == 0 && m_currIndex == m_transactions.Count - 1)
			{
				m_currIndex--;
				trans = (List<GeoTransaction>)m_transactions[m_currIndex];
			}
			
			m_currIndex--;
			
			return trans;
		}

		public List<GeoTransaction> GetNextRedoTransactions()
		{
			if (m_transactions.Count == 0) return null;								// 編集操作がない
			if (m_currIndex + 1 >= m_transactions.Count) return null;				// 最後のグループを超える

			m_currIndex++;
			List<GeoTransaction> trans = (List<GeoTransaction>)m_transactions[m_currIndex];
			
			return trans;
		}

		public void NewTransaction()
		{
			// この時点以降の操作を取り消して、新しい履歴とする
			while (m_currIndex + 1 < m_transactions.Count)
			{
				m_transactions.RemoveAt(m_currIndex + 1);
			}

			if (m_transactions.Count == 0) return;

			List<GeoTransaction> trans = (List<GeoTransaction>)m_transactions[m_currIndex];
			if (trans.Count > 0)									// 編集がない場合は追加しない
			{
				m_transactions.Add(new List<GeoTransaction>());
				m_currIndex++;
			}
		}

		public void AddTransaction(GeoTransaction transaction)
		{
			if (m_currIndex < 0)
			{
				m_transactions.Add(new List<GeoTransaction>());
				m_currIndex = 0;
			}

			List<GeoTransaction> trans = (List<GeoTransaction>)m_transactions[m_currIndex];
			trans.Add(transaction);
		}
	}
}
