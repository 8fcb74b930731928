// Stands in for System.Data.OleDb.OleDbSchemaGuid (System.Data.dll): the two schema row sets
// OleDbConnection.GetOleDbSchemaTable answers (the OLE DB DBSCHEMA_TABLES and DBSCHEMA_COLUMNS GUIDs).
namespace System.Data.OleDb
{
	public sealed class OleDbSchemaGuid
	{
		public static readonly Guid Tables = new Guid("c8b52229-5cf3-11ce-ade5-00aa0044773d");
		public static readonly Guid Columns = new Guid("c8b52214-5cf3-11ce-ade5-00aa0044773d");
	}
}
