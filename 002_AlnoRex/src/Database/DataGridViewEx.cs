using System.Windows.Forms;

namespace AlnoRex.Database {
	/// <summary>
	/// 属性検索結果の一覧表（行が多くてもちらつかないようダブルバッファで描く）
	/// </summary>
	public class DataGridViewEx : DataGridView {
		private bool m_rowHeaderDoubleClicked = false;

		public DataGridViewEx() {
			DoubleBuffered = true;
		}

		protected override void OnRowHeaderMouseDoubleClick(DataGridViewCellMouseEventArgs e) {
			m_rowHeaderDoubleClicked = true;
			base.OnRowHeaderMouseDoubleClick(e);
		}

		/// <summary>
		/// Mono's grid raises no RowHeaderMouseDoubleClick; a double click on a row header raises
		/// it here unless the base class already did.
		/// </summary>
		protected override void OnMouseDoubleClick(MouseEventArgs e) {
			m_rowHeaderDoubleClicked = false;
			base.OnMouseDoubleClick(e);
			HitTestInfo hit = HitTest(e.X, e.Y);
			if (!m_rowHeaderDoubleClicked && hit.Type == DataGridViewHitTestType.RowHeader && hit.RowIndex >= 0)
				OnRowHeaderMouseDoubleClick(new DataGridViewCellMouseEventArgs(-1, hit.RowIndex, e.X - hit.ColumnX, e.Y - hit.RowY, e));
		}
	}
}
