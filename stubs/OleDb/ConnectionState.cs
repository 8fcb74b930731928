// Stands in for System.Data.ConnectionState (System.Data.dll): the states the OleDb stand-in's
// OleDbConnection.State reports. It sits in AlnoRex so that a plug-in which references System.Data
// under an alias sees this one together with the OleDb stand-in.
namespace System.Data
{
	public enum ConnectionState
	{
		Closed = 0,
		Open = 1,
	}
}
