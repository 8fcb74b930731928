/*
 * Records one undoable edit: a checkpoint, or an insert, delete or update of an object together
 * with its old and new data. Each setter stores the result of Clone() instead of the passed
 * reference. A null value stays null.
 */
using System;

namespace AlnoRex
{
	/// <summary>
	/// シェープＧＩＳのトランザクション情報
	/// </summary>
	public class GeoTransaction
	{
		public enum TransactionType : byte { CheckPoint = 0, Insert = 1, Delete = 2, Update = 3 }
		public TransactionType Type = TransactionType.CheckPoint;
		private GeoObjID m_objID = null;
		private GeoObject m_orgData = null;
		private GeoObject m_newData = null;

		public GeoTransaction() { }

		public GeoTransaction(TransactionType type, GeoObjID objID, GeoObject orgData, GeoObject newData)
		{
			Type = type;
			// A checkpoint keeps ObjID, OrgData and NewData null whatever arguments are passed.
			if(type != TransactionType.CheckPoint)
			{
				ObjID = objID;
				OrgData = orgData;
				NewData = newData;
			}
		}

		public GeoObjID ObjID
		{
			get { return m_objID; }
			set { m_objID = value != null ? value.Clone() : null; }				// Clone しておく
		}

		public GeoObject OrgData
		{
			get { return m_orgData; }
			set { m_orgData = value != null ? value.Clone() : null; }			// Clone しておく
		}

		public GeoObject NewData
		{
			get { return m_newData; }
			set { m_newData = value != null ? value.Clone() : null; }			// Clone しておく
		}
	}
}
