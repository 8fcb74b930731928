using System.Windows.Forms;

namespace AlnoRex.Database {
	/// <summary>
	/// 属性検索結果の一覧表（行が多くてもちらつかないようダブルバッファで描く）
	/// </summary>
	public class DataGridViewEx : DataGridView {
		public DataGridViewEx() {
			DoubleBuffered = true;
		}
	}
}
