using System.Drawing;

namespace AlnoRex
{
	/// <summary>
	/// ラバーバンド描画のアイテム用抽象クラス
	/// </summary>
	public abstract class RubberItem
	{
		/// <summary>
		/// DrawRubber does nothing here, so an item draws only if a subclass overrides it.
		/// </summary>
		public bool Enable = true;
		public Color Color = Color.Green;
		public double X = 0;
		public double Y = 0;

		/// <summary>
		/// ラバーバンドを描画する。
		/// </summary>
		/// <param name="view">描画先の地図ビュー</param>
		/// <param name="g">描画先のグラフィック</param>
		/// <param name="cursorPos">カーソル位置</param>
		public virtual void DrawRubber(MapView view, Graphics g, Point cursorPos)
		{
			
		}
	}
}
